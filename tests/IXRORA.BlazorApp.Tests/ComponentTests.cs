using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Claims;
using IXRORA.Authentication;
using IXRORA.Authentication.Models;
using IXRORA.BlazorApp.Components;
using IXRORA.BlazorApp.Components.Controls;
using IXRORA.BlazorApp.Components.Forms;
using IXRORA.BlazorApp.Components.Layout;
using IXRORA.BlazorApp.Components.Pages;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Storage;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;

namespace IXRORA.BlazorApp.Tests;

public class ComponentTests : AppTestContext
{
    [Theory]
    [InlineData("p123456-123456-123", true)]
    [InlineData("RS0123456789", true)]
    [InlineData("PS012345678", false)]
    [InlineData("P123456-12345-123", false)]
    [InlineData("XX0123456789", false)]
    public void BoxSerialNumberForm_SubmitsOnlyAWellFormedSerial(string serial, bool accepted)
    {
        var cut = Render<BoxSerialNumberForm>();

        cut.Find("#ducoserial").Input(serial);
        // The submit button is disabled exactly when the serial is rejected, but the form is still
        // submitted so the submit handler's own refusal is checked as well.
        Assert.Equal(!accepted, cut.Find("button[type=submit]").HasAttribute("disabled"));
        cut.Find("form").Submit();

        Assert.Equal(accepted, Navigation.Uri.EndsWith("/project"));
        // Only the first character is upper-cased: "p123456-123456-123" is expected to be stored
        // as "P123456-123456-123", while a rejected serial is expected to leave the stored serial
        // as "".
        Assert.Equal(accepted ? char.ToUpper(serial[0]) + serial[1..] : "", AppState.NornetixBoxSerial);
        Assert.Equal(!accepted, cut.Markup.Contains("Serial number is not valid"));
    }

    [Fact]
    public void ProjectDetailsForm_ValidatesFieldsAndFiltersCountries()
    {
        AppState.NornetixBoxSerial = "P123456-251231-123";
        var cut = Render<ProjectDetailsForm>();
        // The country field may not be in the first render, so the test waits for it before
        // submitting.
        cut.WaitForElement("#country");

        // Submitting the empty form must show validation messages and must store no project.
        cut.Find("form").Submit();
        Assert.NotEmpty(cut.FindAll(".validation-message"));
        Assert.Null(AppState.Project);

        // Typing "sw" is expected to list only Sweden and Switzerland, in that order, and to mark
        // the field as an error while no country has been picked.
        cut.Find("#country").Input("sw");
        Assert.Equal(["Sweden", "Switzerland"], cut.FindAll(".country-dropdown li").Select(li => li.TextContent));
        Assert.Contains("input-error", cut.Find("#country").ClassName);

        // MouseDown on the first entry picks Sweden, and the stored project is expected to hold
        // its code "SE". The other fields get Change events rather than Input events.
        cut.Find(".country-dropdown li").MouseDown();
        foreach (var (id, value) in new[] { ("reference", "Ref 1"), ("street", "Main"), ("housenumber", "1"), ("postalcode", "1000"), ("city", "Brussels") })
            cut.Find("#" + id).Change(value);
        cut.Find("form").Submit();

        Assert.Equal("SE", AppState.Project?.Country);
        Assert.EndsWith("/connect", Navigation.Uri);
    }

    [Theory]
    [InlineData("P123456-251231-124", "be", "Belgium")]
    [InlineData("P123456-251231-125", "", "")]
    public void ProjectDetailsForm_ReadOnly_ShowsTheCountryAsTheEditableFormDoes(string serial, string country, string shown)
    {
        // The project is stored before rendering so the read-only form loads it. In the second
        // case the empty stored country is expected to show as an empty value.
        Services.GetRequiredService<IProjectService>().StoreProject(new ProjectDetails { NornetixBoxSerialNumber = serial, ProjectReference = "R", Street = "S", HouseNumber = "1", PostalCode = "1000", City = "C", Country = country });
        AppState.NornetixBoxSerial = serial;
        var cut = Render<ProjectDetailsForm>(p => p.Add(f => f.IsReadOnly, true));

        cut.WaitForAssertion(() => Assert.Equal(shown, cut.Find("#country").GetAttribute("value")));
    }

    /// <summary>
    /// The platform's secure storage with its keystore unavailable.
    /// </summary>
    private sealed class UnavailableSecureStorage : ISecureStorage
    {
        public Task<string?> GetAsync(string key) => throw new InvalidOperationException("Keystore unavailable");
        public Task SetAsync(string key, string value) => throw new InvalidOperationException("Keystore unavailable");
        public bool Remove(string key) => false;
        public void RemoveAll() { }
    }

    [Fact]
    public void LocalizationsView_KeepsThePickedLocaleForTheSession_WhenTheKeystoreIsUnavailable()
    {
        // SetDefault is not public in MAUI, so reflection makes the throwing storage
        // SecureStorage.Default for the whole process.
        typeof(SecureStorage).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new UnavailableSecureStorage()]);
        var cut = Render<LocalizationsView>();
        Assert.True(cut.Find("option[value=en]").HasAttribute("selected"));

        // On the test's own context, which fails the test on an exception leaving an async void
        // method, as the platform's UI thread ends the app on one.
        cut.Instance.LocaleChanged(new ChangeEventArgs { Value = "nl" });

        // Although the storage throws, the picked locale "nl" must end up selected, because it is
        // kept for the session.
        cut.WaitForAssertion(() => Assert.True(cut.Find("option[value=nl]").HasAttribute("selected")));
    }

    [Fact]
    public async Task ModalDialog_OpensAndCloses()
    {
        bool closed = false;
        // The dialog starts closed, so its child content is not rendered until Open is called.
        var cut = Render<ModalDialog>(p => p.Add(m => m.Title, "Title").AddChildContent("<p id=\"content\">Body</p>").Add(m => m.OnClosed, () => closed = true));
        Assert.Empty(cut.FindAll("#content"));

        // Open runs through cut.InvokeAsync so that the state change happens on the renderer's
        // dispatcher.
        await cut.InvokeAsync(cut.Instance.Open);
        Assert.Single(cut.FindAll("#content"));

        // The close button must remove the content and raise OnClosed.
        cut.Find(".modal-close").Click();
        Assert.Empty(cut.FindAll("#content"));
        Assert.True(closed);
    }

    [Theory]
    [InlineData("/start", false, false, false)]
    [InlineData("/not-found", true, false, true)]
    [InlineData("/project", true, false, false)]
    [InlineData("/project", true, true, true)]
    [InlineData("/connect", true, true, false)]
    [InlineData("/service", true, true, false)]
    [InlineData("/report", true, true, false)]
    public async Task Routes_RefusesPagesWithoutTheirPrerequisites(string path, bool signedIn, bool withSerial, bool allowed)
    {
        ComponentFactories.AddStub<LocalizationsView>();
        var cut = Render<Routes>();

        // Sign-in, serial and navigation happen in one dispatcher call, so the router sees the
        // state before the navigation starts.
        await cut.InvokeAsync(() =>
        {
            if (signedIn)
                SignIn();
            if (withSerial)
                AppState.NornetixBoxSerial = "P123456-251231-123";
            Navigation.NavigateTo(path);
        });

        var history = Services.GetRequiredService<BunitNavigationManager>().History;
        // BunitNavigationManager.History is a stack, so First() is the latest navigation, which is
        // Prevented when the router cancels it.
        cut.WaitForAssertion(() => Assert.Equal(allowed ? NavigationState.Succeeded : NavigationState.Prevented, history.First().State));
    }

    [Fact]
    public void FooterComponent_ShowsStageBadgeVersionAndLinks()
    {
        SignIn();
        // The footer is wrapped in CascadingAuthenticationState so that it receives the signed-in
        // user.
        var cut = Render<CascadingAuthenticationState>(p => p.AddChildContent<FooterComponent>());

        Assert.Equal("DEV", cut.Find(".badge").TextContent);
        Assert.Contains("2.1.0", cut.Markup);

        cut.FindAll("button").Single(b => b.TextContent == "Installer Portal").Click();
        // The buttons navigate to external addresses for the DEV stage, which the test reads back
        // from Navigation.Uri.
        Assert.StartsWith("https://installer-dev.vendor-portal.example", Navigation.Uri);
        cut.FindAll("button").Single(b => b.TextContent == "Help").Click();
        Assert.StartsWith("https://support.vendor.example/installer-tool/help", Navigation.Uri);
    }

    [Fact]
    public void StartPage_OffersANewerToolVersionOnce()
    {
        // A latest version of 9.9.9 is assumed to be above the tool's own, so the update offer
        // appears. The check is asynchronous, which is why the assertion waits up to 10 seconds.
        // IsToolUpdateChecked is what stops the offer from being repeated.
        Services.PostConfigure<ProductConfig>(c => c.ToolInfo.LatestVersion = "9.9.9");
        var cut = Render<StartPage>();

        cut.WaitForAssertion(() =>
        {
            Assert.Contains("Update 9.9.9 available", cut.Markup);
            Assert.True(AppState.IsToolUpdateChecked);
        }, TimeSpan.FromSeconds(10));
    }

    [Theory]
    [InlineData("Installer", true)]
    [InlineData("guest", false)]
    public async Task LoginForm_SignsInThroughTheCloudStandIn_OnlyAnAllowedRole(string role, bool admitted)
    {
        // The repository root comes from the RepoRoot assembly metadata of the test assembly.
        string repoRoot = typeof(ComponentTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "RepoRoot").Value!;
        // MSAL opens the sign-in page with xdg-open: the stand-in's one in stubs/bin.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(repoRoot, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string standInDir = Path.Combine(repoRoot, "stubs", "CloudStandIn", "bin", "Debug", "net10.0");
        using var standIn = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(standInDir, "CloudStandIn.dll"), $"--Urls=https://localhost:{port}", $"--StandIn:Role={role}"]) { WorkingDirectory = standInDir, RedirectStandardOutput = true })!;
        Services.PostConfigure<AuthConfig>(c => c.B2cEnvironments.Dev.Instance = $"https://localhost:{port}");
        Services.PostConfigure<CloudConfig>(c => c.Dev.ApimHostName = $"localhost:{port}");
        var authenticationService = Services.GetRequiredService<IAuthenticationService>();
        try
        {
            using var http = new HttpClient();
            // The test polls up to 100 times at 100 ms, about 10 seconds in all. ContinueWith
            // turns a refused connection into false instead of an exception, and any HTTP
            // response, even an error status, ends the wait.
            for (int i = 0; i < 100 && !await http.GetAsync($"https://localhost:{port}/").ContinueWith(t => t.IsCompletedSuccessfully); i++)
                await Task.Delay(100);
            await authenticationService.Initialize(new object());
            ClaimsPrincipal? user = null;
            string? refusal = null;
            var cut = Render<LoginForm>(p => p.Add(f => f.LoginSuccess, u => user = u).Add(f => f.LoginFailed, e => refusal = e));

            cut.Find(".btn-login").Click();

            // The test waits up to 30 seconds for either the success callback or the failure
            // callback.
            cut.WaitForAssertion(() => Assert.True(user != null || refusal != null), TimeSpan.FromSeconds(30));
            // For "Installer" the user must be in the role with no refusal. For "guest" the
            // refusal must be set and no user returned.
            Assert.Equal(admitted, user?.IsInRole(role) == true);
            Assert.Equal(admitted, refusal is null);
        }
        finally
        {
            await authenticationService.SignOutAsync();
            standIn.Kill();
        }
    }
}
