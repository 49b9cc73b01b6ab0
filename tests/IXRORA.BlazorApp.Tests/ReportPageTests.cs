/*
 * Runs the report page's finish flow end to end against a simulator process and, when online, a
 * CloudStandIn process, both started as child dotnet processes. The test stores a project and an
 * intervention with an initial snapshot, opens the device connection and routes terminal traffic
 * to the intervention's log before rendering, since submitting the form is expected to record the
 * final snapshot and then queue or upload the report. Online, the cloud process's log must show
 * the report and both files uploaded and the queue left empty; offline, the report stays queued
 * and no upload appears. The finally block closes the connection, stops the processes and removes
 * the link file even when an assertion fails.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using IXRORA.Authentication;
using IXRORA.BlazorApp.Components.Pages;
using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Logging;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using IXRORA.Terminal.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

// The tests share the process environment and the app data folder with its database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRORA.BlazorApp.Tests;

/// <summary>
/// The report page with the unit stand-in on its own link and the cloud stand-in on a free port.
/// </summary>
public class ReportPageTests : AppTestContext
{
    private const string Serial = "P102030-251105-017";
    private const string Link = "/dev/serial/by-id/usb-IXRORA_Ventilation_Unit_ReportPageTests-if00-port0";

    private static Process StartStandIn(string name, ConcurrentQueue<string> output, params string[] args)
    {
        // The stub's output folder is found by swapping the test project's path segment in the
        // base directory for stubs/name, so both must share the same build layout below it.
        string dir = AppContext.BaseDirectory.Replace("tests/IXRORA.BlazorApp.Tests", "stubs/" + name);
        var process = new Process { StartInfo = new ProcessStartInfo("dotnet", [Path.Combine(dir, name + ".dll"), .. args]) { WorkingDirectory = dir, RedirectStandardOutput = true } };
        process.OutputDataReceived += (_, line) => output.Enqueue(line.Data ?? "");
        process.Start();
        process.BeginOutputReadLine();
        return process;
    }

    [Theory]
    [InlineData(true, "ONLINE_UPLOAD_SUCCESS", 0)]
    [InlineData(false, "ONLINE_UPLOAD_SKIPPED", 1)]
    public async Task Finish_StoresTheFinalSnapshot_UploadsTheQueueOnlyWhenOnline(bool online, string status, int queued)
    {
        // Binding port 0 lets the OS pick a free port; the listener stops right away so the cloud
        // process can bind it, and offline nothing listens there.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        ConcurrentQueue<string> unitOutput = new(), cloudLog = new();
        using var unit = StartStandIn("DeviceSimulator", unitOutput, Link);
        using var cloud = online ? StartStandIn("CloudStandIn", cloudLog, $"--Urls=https://localhost:{port}") : null;
        try
        {
            Assert.True(SpinWait.SpinUntil(() => unitOutput.Any(line => line.Contains(Link)), 20000), "The unit stand-in did not start");
            // Polls up to 100 times, 100 ms apart, about 10 seconds at most; a refused connection
            // faults the task and keeps the loop going, while any HTTP response ends it. Offline,
            // the condition is false from the start and no request is sent.
            using (var http = new HttpClient())
                for (int i = 0; online && i < 100 && !await http.GetAsync($"https://localhost:{port}/").ContinueWith(t => t.IsCompletedSuccessfully); i++)
                    await Task.Delay(100);
            // The cloud client points at the chosen port in both cases; offline nothing answers
            // there.
            Services.PostConfigure<CloudConfig>(c => c.Dev.ApimHostName = $"localhost:{port}");
            SignIn();
            ((AuthenticationService)Services.GetRequiredService<IAuthenticationService>()).AccessToken = "token";
            var projects = Services.GetRequiredService<IProjectService>();
            // Starts from an empty local store so the exact counts below reflect this run only.
            projects.ClearLocalDb();
            var project = new ProjectDetails { NornetixBoxSerialNumber = Serial, ProjectReference = "P-1", Street = "Main Street", HouseNumber = "1", PostalCode = "1000", City = "Brussels", Country = "BE" };
            projects.StoreProject(project);
            var intervention = projects.CreateIntervention(Serial);
            projects.StoreInitialSnapshot(intervention, new SystemInfo(null, null, Serial, []), new SystemConfig(), [], [], Serial, "IXRORA", "2.1.0", "1.0.0");
            (AppState.NornetixBoxSerial, AppState.Project, AppState.Intervention) = (Serial, project, intervention);
            // The discovered device names the same link that is opened next.
            AppState.DiscoveredDevice = new DiscoveredDevice { PortName = Link, ProductId = 17000 };
            await Services.GetRequiredService<ITerminalCommandService>().OpenDeviceConnectionAsync(Link);
            // As the service page does: the terminal's traffic goes to the intervention's log.
            var dbLogger = Services.GetRequiredService<DbLogger>();
            (dbLogger.Intervention, Services.GetRequiredService<ITerminalCommandService>().Logger) = (intervention, dbLogger);
            var cut = Render<ReportPage>();

            cut.WaitForElement("#reportMessage").Input("Filter replaced");
            cut.Find("#InterventionReport").Submit();

            // The alt text of the result image names the outcome; uploads may take up to 60
            // seconds.
            cut.WaitForAssertion(() => Assert.Equal(status, cut.Find(".modal-body img").GetAttribute("alt")), TimeSpan.FromSeconds(60));
            Assert.Equal(queued, projects.ReportQueueCount);
            // AsEnumerable moves the filter into memory after the reports and their interventions
            // are loaded; a counted report must carry the typed message and a final snapshot
            // containing RS2511050017.
            using (var context = new AppDbContext())
                Assert.Equal(queued, context.InterventionReports.Include(r => r.Intervention).AsEnumerable()
                    .Count(r => r.ReportMessage == "Filter replaced" && r.Intervention!.FinalSnapshot!.Contains("RS2511050017")));
            Assert.Equal(online, cloudLog.Any(line => line.Contains("/interventionReport -> 200")));
            Assert.Equal(online, cloudLog.Any(line => line.Contains("fileName=final.json -> 200")));
            Assert.Equal(online, cloudLog.Any(line => line.Contains("fileName=TerminalLog.txt -> 200")));
            cut.Find(".modal-body button").Click();
            // Closing the result dialog returns to the start page.
            cut.WaitForAssertion(() => Assert.EndsWith("/start", Navigation.Uri));
        }
        finally
        {
            Services.GetRequiredService<ITerminalCommandService>().CloseDeviceConnection();
            unit.Kill();
            cloud?.Kill();
            unit.WaitForExit();
            File.Delete(Link);
        }
    }
}
