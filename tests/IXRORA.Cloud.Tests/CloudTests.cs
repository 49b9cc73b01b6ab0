using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using IXRORA.Authentication;
using IXRORA.Authentication.Configuration;
using IXRORA.Authentication.Models;
using IXRORA.Common.Configuration;
using IXRORA.Common.Models;
using IXRORA.Common.NetworkMonitor;
using IXRORA.Storage;
using IXRORA.Storage.Configuration;
using IXRORA.Storage.Logging;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// The tests share one stand-in port, the process environment and the app data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRORA.Cloud.Tests;

/// <summary>
/// The app's authentication and installer API services against the cloud stand-in
/// (stubs/CloudStandIn), which each test starts with its own settings and stops again.
/// </summary>
public sealed class CloudTests : IDisposable
{
    /// <summary>
    /// Box serial the upload test looks its project up by; the first lookup is expected to answer
    /// 404, so the project starts out unknown to the cloud.
    /// </summary>
    private const string Serial = "RS0000000001";
    /// <summary>
    /// Read from an assembly metadata attribute; Single throws when the key is absent or appears
    /// twice.
    /// </summary>
    private static readonly string RepoRoot = Metadata("RepoRoot");
    /// <summary>
    /// Static, so every test and every NewApp in the run share this one port.
    /// </summary>
    private static readonly int Port = FreePort();
    /// <summary>
    /// The process started by StartStandIn, or null when none is running.
    /// </summary>
    private Process? _standIn;

    public CloudTests()
    {
        // MSAL opens the sign-in page with xdg-open: the stand-in's one in stubs/bin.
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        var bin = Path.Combine(RepoRoot, "stubs", "bin");
        // Without this check each new test instance would prepend the same folder again and PATH
        // would grow by one entry per test.
        if (!path.StartsWith(bin))
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        // A new empty folder per test, so each test sees a fresh store; it has to be set before
        // the migrations run on the next line.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        new AppDbContext().ApplyMigrations();
    }

    /// <summary>
    /// Kills a process the test left running, for instance when an assertion failed before
    /// StopStandIn was reached.
    /// </summary>
    public void Dispose() => StopStandIn();

    /// <summary>
    /// Value is taken as non-null; a missing key fails here during static initialization rather
    /// than later in a test.
    /// </summary>
    private static string Metadata(string key) =>
        typeof(CloudTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private async Task StartStandIn(params string[] settings)
    {
        var dir = Metadata("StandInDir");
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(dir, "CloudStandIn.dll"));
        start.ArgumentList.Add($"--Urls=https://localhost:{Port}");
        foreach (var setting in settings)
            start.ArgumentList.Add(setting);
        _standIn = Process.Start(start)!;
        // Output is redirected and read asynchronously, so the child process never blocks on a
        // full output pipe.
        _standIn.BeginOutputReadLine();

        using var http = new HttpClient();
        // Polls up to 100 times with 100 ms pauses, about ten seconds in all. Any HTTP answer,
        // whatever its status code, counts as started, because GetAsync throws
        // HttpRequestException only when no response comes back.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                await http.GetAsync($"https://localhost:{Port}/");
                return;
            }
            catch (HttpRequestException)
            {
                await Task.Delay(100);
            }
        }
        throw new TimeoutException("The cloud stand-in did not start");
    }

    /// <summary>
    /// Kill followed by WaitForExit ensures the port is released before the next step. The null
    /// checks make a second call, such as the one from Dispose after a test already stopped the
    /// process, do nothing.
    /// </summary>
    private void StopStandIn()
    {
        _standIn?.Kill();
        _standIn?.WaitForExit();
        _standIn = null;
    }

    /// <summary>
    /// Never raises OnNetworkChange: add and remove discard every handler.
    /// </summary>
    private sealed class NoNetworkMonitor : INetworkMonitorService
    {
        public event Action? OnNetworkChange { add { } remove { } }
        public void RegisterContext(SynchronizationContext synchronizationContext) { }
    }

    /// <summary>Writes down every request the installer API service sends, with its answer.</summary>
    private sealed class Recorder() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// Each entry reads "METHOD path?query status", e.g. "PUT /installer-app/api/v1/projects
        /// 200".
        /// </summary>
        public List<string> Requests { get; } = [];

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Recorded only after the response arrives, so entries follow completion order, and a
            // request that throws is not recorded.
            var response = await base.SendAsync(request, cancellationToken);
            Requests.Add($"{request.Method} {request.RequestUri!.PathAndQuery} {(int)response.StatusCode}");
            return response;
        }
    }

    /// <summary>The services wired as the app wires them, with the dev stage pointed at the stand-in's port.</summary>
    private ServiceProvider NewApp(Recorder? recorder = null)
    {
        // Each call returns a new provider, so singletons such as the authentication service do
        // not carry over between providers; only the app data folder does.
        var services = new ServiceCollection().AddLogging();
        CommonHostConfiguration.AddServiceConfiguration(services);
        AuthenticationHostConfiguration.AddServiceConfiguration(services);
        StorageHostConfiguration.AddServiceConfiguration(services);
        // PostConfigure runs after every Configure from the host configurations, so these port
        // overrides win over the values those configurations set.
        services.PostConfigure<AuthConfig>(c => c.B2cEnvironments.Dev.Instance = $"https://localhost:{Port}");
        services.PostConfigure<CloudConfig>(c => c.Dev.ApimHostName = $"localhost:{Port}");
        AuthenticationServiceFactory.RegisterAuthenticationService(services);
        services.AddDbContextFactory<AppDbContext>();
        // The one HttpClient all services get; without a recorder from the caller a private one is
        // used, and its list is never read.
        services.AddSingleton(new HttpClient(recorder ?? new Recorder()));
        services.AddSingleton<INetworkMonitorService, NoNetworkMonitor>();
        services.AddSingleton<IInstallerApiService, InstallerApiService>();
        services.AddSingleton<IProductConfigManager, ProductConfigManager>();
        services.AddSingleton<IProductConfigService, ProductConfigService>();
        services.AddSingleton<ProjectService>();
        services.AddSingleton<DbLogger>();
        return services.BuildServiceProvider();
    }

    [Theory]
    [InlineData("Installer", true)]
    [InlineData("InstallerAdmin", true)]
    [InlineData("guest", false)]
    public async Task SignIn_AdmitsOnlyInstallerRoles_SignOutForgetsTheUser(string role, bool admitted)
    {
        await StartStandIn($"--StandIn:Role={role}");
        using var app = NewApp();
        var auth = app.GetRequiredService<IAuthenticationService>();
        var users = new List<System.Security.Claims.ClaimsPrincipal>();
        auth.UserChanged += users.Add;
        // Null is expected because nothing has signed in yet in this test's app data folder.
        Assert.Null(await auth.Initialize(new object()));

        if (!admitted)
        {
            // A refused role throws, raises no UserChanged and leaves no access token.
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => auth.SignInAsync());
            Assert.Empty(users);
            Assert.Null(auth.AccessToken);
            return;
        }

        await auth.SignInAsync();
        var user = Assert.Single(users);
        Assert.Same(user, auth.CurrentUser);
        Assert.True(user.IsInRole(role));
        Assert.Equal(("Sam Stand-in", AuthenticationService.AUTHENTICATIONTYPE_ONLINE), (user.Identity!.Name, user.Identity.AuthenticationType));
        Assert.False(string.IsNullOrEmpty(auth.AccessToken));
        // The token has just been issued, so the remaining offline time lies between 6.9 and 7
        // days, leaving a margin for the seconds the test takes.
        Assert.InRange(auth.OfflineTimeRemaining, TimeSpan.FromDays(6.9), TimeSpan.FromDays(7));

        await auth.SignOutAsync();
        // After sign-out the current user is unauthenticated and Initialize again answers null, so
        // the cached account is gone as well.
        Assert.False(auth.CurrentUser.Identity?.IsAuthenticated ?? false);
        Assert.Null(auth.AccessToken);
        Assert.Null(await auth.Initialize(new object()));
    }

    [Theory]
    [InlineData(0, true)]
    [InlineData(6.9, true)]
    [InlineData(7.1, false)]
    public async Task SignIn_CloudGone_CachedAccountSignsInOfflineForSevenDaysAfterIssue(double issuedDaysAgo, bool admitted)
    {
        // Short-lived tokens, so the next sign-in has to ask the cloud again.
        await StartStandIn("--StandIn:ExpiresIn=60", $"--StandIn:IssuedDaysAgo={issuedDaysAgo}");
        // The online app is disposed before the offline one is built; both use the same app data
        // folder, which is what carries the cached account across.
        using (var online = NewApp())
        {
            var auth = online.GetRequiredService<IAuthenticationService>();
            await auth.Initialize(new object());
            await auth.SignInAsync();
        }
        // From here on the cloud is unreachable, so the next sign-in has to be decided offline.
        StopStandIn();

        using var app = NewApp();
        var offline = app.GetRequiredService<IAuthenticationService>();
        // Not null: the account cached by the online sign-in is still found.
        Assert.NotNull(await offline.Initialize(new object()));
        if (admitted)
        {
            await offline.SignInAsync();
            Assert.Equal(AuthenticationService.AUTHENTICATIONTYPE_OFFLINE, offline.CurrentUser.Identity!.AuthenticationType);
            Assert.True(offline.CurrentUser.IsInRole("Installer"));
            // Worked example: issued 6.9 days ago, the remaining time must lie between 0 and 0.1
            // days.
            Assert.InRange(offline.OfflineTimeRemaining.TotalDays, 6.9 - issuedDaysAgo, 7 - issuedDaysAgo);
        }
        else
        {
            // Issued 7.1 days ago, past the seven-day limit: sign-in throws with this message, and
            // Initialize then answers null as well.
            var refused = await Assert.ThrowsAsync<UnauthorizedAccessException>(() => offline.SignInAsync());
            Assert.Equal("Login Expired. Please login online.", refused.Message);
            Assert.Null(await offline.Initialize(new object()));
        }
    }

    [Fact]
    public async Task CloudAvailability_FollowsTheHealthCall()
    {
        await StartStandIn();
        using var app = NewApp();
        var api = app.GetRequiredService<IInstallerApiService>();
        var changes = new List<bool>();
        api.OnCloudAvailabilityChange += changes.Add;

        // Two calls while the cloud answers record one event, so the event fires only when
        // availability flips. The first recorded value is true, so the service starts out
        // unavailable.
        await api.UpdateCloudAvailability();
        await api.UpdateCloudAvailability();
        Assert.True(api.IsCloudAvailable);
        StopStandIn();
        await api.UpdateCloudAvailability();

        Assert.False(api.IsCloudAvailable);
        Assert.Equal([true, false], changes);
    }

    /// <summary>Signs the stand-in user in, after the installer API service has been built.</summary>
    private async Task<ServiceProvider> SignedInApp(Recorder? recorder = null)
    {
        // The installer API service is resolved before sign-in, as the summary requires; the
        // health call at the end leaves IsCloudAvailable set before the caller uses the app. The
        // caller owns and disposes the returned provider.
        await StartStandIn();
        var app = NewApp(recorder);
        var api = app.GetRequiredService<IInstallerApiService>();
        var auth = app.GetRequiredService<IAuthenticationService>();
        await auth.Initialize(new object());
        await auth.SignInAsync();
        await api.UpdateCloudAvailability();
        return app;
    }

    [Fact]
    public async Task UploadQueue_SendsProjectDeviceSnapshotsReportAndLog_ThenTheCloudKnowsTheProject()
    {
        var recorder = new Recorder();
        using var app = await SignedInApp(recorder);
        var projects = app.GetRequiredService<ProjectService>();

        var project = await projects.GetProjectByNornetixBoxSerial(Serial);
        // A project the cloud does not yet know, built locally for this serial.
        Assert.False(project.IsExistingCloudProject);
        (project.ProjectReference, project.Street, project.HouseNumber, project.PostalCode, project.City, project.Country) =
            ("P-1", "Main Street", "1", "1000", "Brussels", "BE");
        projects.StoreProject(project);
        var intervention = projects.CreateIntervention(Serial);
        var systemInfo = new SystemInfo("BOX", "Standard", Serial, []);
        // The intervention gets an initial snapshot, a log line tied to it through
        // DbLogger.Intervention, a final snapshot and a report; these become the uploads asserted
        // below.
        projects.StoreInitialSnapshot(intervention, systemInfo, new SystemConfig(), [new NodeInfo(2)], [new NodeConfig(2)], Serial, "IXRORA", "2.1.0", "1.0.0");
        var dbLogger = app.GetRequiredService<DbLogger>();
        dbLogger.Intervention = intervention;
        dbLogger.LogInformation("boardinfo");
        projects.StoreFinalSnapshot(intervention, systemInfo, new SystemConfig(), [new NodeInfo(2)], [new NodeConfig(2)], Serial, "IXRORA", "2.1.0", "1.0.0");
        projects.SaveReport(new InterventionReport { InterventionId = intervention.Id, ProjectDetailsId = project.Id, ReportMessage = "Filter replaced" });
        var uploaded = new List<InterventionReport>();
        projects.ReportUploaded += uploaded.Add;
        // Cleared so that only the upload's own requests are checked, not those from sign-in and
        // the health call.
        recorder.Requests.Clear();

        await projects.UploadQueue();

        // After the upload one report was announced, the queue is empty and every local table the
        // upload drains is empty again.
        Assert.Single(uploaded);
        Assert.Equal(0, projects.ReportQueueCount);
        using (var context = new AppDbContext())
            Assert.Equal((0, 0, 0, 0), (context.Projects.Count(), context.Interventions.Count(), context.InterventionReports.Count(), context.LogEvents.Count()));
        var api = $"/installer-app/api/v1/projects";
        // The expected order: project lookup (404), project PUT, device PUT, initial and final
        // snapshots, the report, then the terminal log. Each id in the path is matched as 36
        // characters of hex digits and dashes, the shape of a GUID.
        Assert.Collection(recorder.Requests,
            r => Assert.Equal($"GET {api}?ducoboxSerialNumber={Serial} 404", r),
            r => Assert.Equal($"PUT {api} 200", r),
            r => Assert.Matches($@"^PUT {api}/[-0-9a-f]{{36}}/devices/[-0-9a-f]{{36}} 200$", r),
            r => Assert.Matches($@"^POST {api}/[-0-9a-f]{{36}}/uploadData\?installationId={intervention.Id}&mediaType=DNT&fileName=initial\.json 200$", r),
            r => Assert.Matches($@"^POST {api}/[-0-9a-f]{{36}}/uploadData\?installationId={intervention.Id}&mediaType=DNT&fileName=final\.json 200$", r),
            r => Assert.Matches($@"^POST {api}/[-0-9a-f]{{36}}/interventionReport 200$", r),
            r => Assert.Matches($@"^POST {api}/[-0-9a-f]{{36}}/uploadData\?installationId={intervention.Id}&mediaType=Unknown&fileName=TerminalLog\.txt 200$", r));

        // A second lookup now comes from the cloud and returns the reference and city stored
        // above.
        var fromCloud = await projects.GetProjectByNornetixBoxSerial(Serial);
        Assert.Equal((true, "P-1", "Brussels"), (fromCloud.IsExistingCloudProject, fromCloud.ProjectReference, fromCloud.City));
    }

    [Fact]
    public async Task UpdateProductConfig_StoresTheServedConfig()
    {
        // The provider is disposed when the test ends; the stored record is read through a
        // separate AppDbContext on the same folder.
        using var app = await SignedInApp();
        await app.GetRequiredService<IProductConfigService>().UpdateProductConfig();

        using var context = new AppDbContext();
        // The expected text is the repository's ProductConfig.json, read fresh; the stored record
        // must be the only one and match it exactly.
        var served = File.ReadAllText(Path.Combine(RepoRoot, "004_IXRORAStorage", "src", "Configuration", "ProductConfig.json"));
        Assert.Equal(served, context.ProductConfigRecords.Single().JsonFile);
    }
}
