/*
 * Checks the app's shell around the device pages: the MAUI window hosting Routes, the header's
 * user, queue and cloud state, the language choice, the footer's feedback link and database
 * clearing, the layout's error display and route guarding. xUnit creates a new instance per test,
 * and its constructor installs an in-memory secure storage through reflection before anything
 * reads SecureStorage. Tests sign in and render inside CascadingAuthenticationState so components
 * see the signed-in user; QueueReport adds a stored report for tests that need one in the queue.
 * NextStart gives a second test context, as on a later app start, and LinkRecorder keeps the raw
 * navigation target.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Claims;
using Bunit.TestDoubles;
using IXRORA.Authentication;
using IXRORA.BlazorApp.Components;
using IXRORA.BlazorApp.Components.Layout;
using IXRORA.Common.Options;
using IXRORA.Storage;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace IXRORA.BlazorApp.Tests;

public class ShellTests : AppTestContext
{
    /// <summary>
    /// The platform's secure storage (it throws on plain net10.0), installed as the MAUI host does.
    /// </summary>
    private sealed class MemorySecureStorage : Dictionary<string, string>, ISecureStorage
    {
        /// <summary>
        /// Missing keys read as null, which GetValueOrDefault gives for a reference type.
        /// </summary>
        public Task<string?> GetAsync(string key) => Task.FromResult(this.GetValueOrDefault(key));
        /// <summary>
        /// Stores or overwrites the value; the returned task carries it, though callers through
        /// ISecureStorage see a plain Task.
        /// </summary>
        public Task SetAsync(string key, string value) => Task.FromResult(this[key] = value);
        bool ISecureStorage.Remove(string key) => Remove(key);
        public void RemoveAll() => Clear();
    }

    /// <summary>
    /// A second, separate test context, used as the app's next start: anything it sees from the
    /// first must have been kept outside that context.
    /// </summary>
    private sealed class NextStart : AppTestContext;

    /// <summary>
    /// Keeps the address the app navigates to as given: bUnit's own navigation parses it with
    /// System.Uri, which refuses a mailto with an escaped "@".
    /// </summary>
    private sealed class LinkRecorder : NavigationManager
    {
        /// <summary>
        /// Base and current address both start at the root; NavigateToCore only records the target
        /// and never changes Uri.
        /// </summary>
        public LinkRecorder() => Initialize("http://localhost/", "http://localhost/");
        public string Target { get; private set; } = "";
        protected override void NavigateToCore(string uri, NavigationOptions options) => Target = uri;
    }

    /// <summary>
    /// Each test thus starts with an empty in-memory storage installed through the non-public
    /// SetDefault.
    /// </summary>
    public ShellTests() =>
        typeof(SecureStorage).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new MemorySecureStorage()]);

    /// <summary>
    /// Wraps T so components reading the authentication state get the signed-in user.
    /// </summary>
    private IRenderedComponent<CascadingAuthenticationState> RenderWithAuthState<T>() where T : IComponent =>
        Render<CascadingAuthenticationState>(p => p.AddChildContent<T>());

    [Fact]
    public void Start_TheAppWindowHostsRoutes_WhichShowsTheLoginCardAtRoot()
    {
        using var app = MauiProgram.CreateMauiApp();
        // Builds the real window and finds its single BlazorWebView, whose only root component
        // must be Routes mounted on #app.
        var window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(null);
        var root = window.Page!.GetVisualTreeDescendants().OfType<BlazorWebView>().Single().RootComponents.Single();
        Assert.Equal(("#app", typeof(Routes)), (root.Selector, root.ComponentType));

        var cut = Render<Routes>();

        // At the root, with no one signed in, routing shows the login card with one login button.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".login-card .btn-login")));
    }

    [Fact]
    public async Task Header_ShowsInitialsQueueAndOfflineDays_AndTheCloudIconRefreshes()
    {
        // Picks a free port for the cloud and points the config there before anything listens, so
        // the header starts offline.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Services.PostConfigure<CloudConfig>(c => c.Dev.ApimHostName = $"localhost:{port}");
        // The issued-at claim set two days back goes with the 4 days of offline use shown below.
        SignIn();
        ((ClaimsIdentity)Services.GetRequiredService<IAuthenticationService>().CurrentUser.Identity!)
            .AddClaim(new("iat", DateTimeOffset.UtcNow.AddDays(-2).ToUnixTimeSeconds().ToString()));
        var cut = RenderWithAuthState<HeaderComponent>();
        // Queued inside the renderer's dispatcher, so the header can take up the change while
        // rendered.
        await cut.InvokeAsync(QueueReport);
        // The badge must match the number of stored reports, whatever earlier tests left behind;
        // Count() runs again on each retry.
        using (var db = new AppDbContext())
            cut.WaitForAssertion(() => Assert.Equal($"{db.InterventionReports.Count()}", cut.Find(".queue-count").TextContent));

        Assert.Equal("AL", cut.Find(".user-circle").TextContent.Trim());
        Assert.EndsWith("cloudoffline.svg", cut.Find(".cloud-status-icon").GetAttribute("src"));
        Assert.Contains("queue-count-offline", cut.Find(".queue-count").ClassName);
        Assert.Equal("4 days offline use remaining", cut.Find(".dropdown-item").TextContent);

        string standInDir = AppContext.BaseDirectory.Replace("tests/IXRORA.BlazorApp.Tests", "stubs/CloudStandIn");
        using var standIn = Process.Start(new ProcessStartInfo("dotnet", [Path.Combine(standInDir, "CloudStandIn.dll"), $"--Urls=https://localhost:{port}"]) { WorkingDirectory = standInDir, RedirectStandardOutput = true })!;
        try
        {
            using var http = new HttpClient();
            // Waits up to about 10 seconds for the cloud process to answer any request before
            // clicking.
            for (int i = 0; i < 100 && !await http.GetAsync($"https://localhost:{port}/").ContinueWith(t => t.IsCompletedSuccessfully); i++)
                await Task.Delay(100);

            // Clicking the cloud icon checks the connection again; online, the offline badge, the
            // days notice and the status message go away.
            cut.Find(".cloud-status-icon").Click();

            cut.WaitForAssertion(() => Assert.EndsWith("cloudonline.svg", cut.Find(".cloud-status-icon").GetAttribute("src")), TimeSpan.FromSeconds(10));
            Assert.DoesNotContain("queue-count-offline", cut.Find(".queue-count").ClassName);
            Assert.DoesNotContain("offline use", cut.Markup);
            cut.WaitForAssertion(() => Assert.Null(AppState.StatusMessage));
        }
        finally
        {
            // Ends the cloud process even when an assertion above fails.
            standIn.Kill();
        }
    }

    [Fact]
    public void Language_SwitchesTheTexts_AndIsKeptForTheNextStart()
    {
        SignIn();
        var cut = RenderWithAuthState<HeaderComponent>();
        cut.WaitForAssertion(() => Assert.Contains("Connect", cut.Find(".header-center").TextContent));

        // nl switches the header text from Connect to Verbinden.
        cut.Find("#localization").Change("nl");
        cut.WaitForAssertion(() => Assert.Contains("Verbinden", cut.Find(".header-center").TextContent));

        // A new context reads the choice back, so it must persist outside the first context, and
        // its select shows nl as chosen.
        using var next = new NextStart();
        var again = next.Render<CascadingAuthenticationState>(p => p.AddChildContent<HeaderComponent>());
        again.WaitForAssertion(() => Assert.Contains("Verbinden", again.Find(".header-center").TextContent));
        Assert.True(again.Find("option[value=nl]").HasAttribute("selected"));
    }

    [Fact]
    public void Feedback_SendsAMailtoCarryingTheUsersTextWhole()
    {
        // Registered as the NavigationManager so the mailto lands in Target unparsed.
        var links = new LinkRecorder();
        Services.AddSingleton<NavigationManager>(links);
        SignIn();
        var cut = RenderWithAuthState<FooterComponent>();
        cut.FindAll("button").Single(b => b.TextContent == "Feedback").Click();
        // The text area starts with a line naming the signed-in user.
        Assert.Contains("user: ada@example.com", cut.Find("textarea").TextContent);

        // The text holds &, ?, = and a line break; any of them left unescaped would make the
        // splits on ?, & and = below give extra fields or cut the body, so equality with the
        // original shows it was escaped whole.
        const string text = "Fan loud & noisy?\r\nbody=x";
        cut.Find("textarea").Input(text);
        cut.FindAll("button").Single(b => b.TextContent == "Send").Click();

        string[] mailto = links.Target.Split('?');
        Assert.Equal("mailto:installersupport@vendor.example", Uri.UnescapeDataString(mailto[0]));
        var fields = mailto[1].Split('&').Select(f => f.Split('=')).ToDictionary(f => f[0], f => Uri.UnescapeDataString(f[1]));
        // Exactly two fields are allowed: subject and body.
        Assert.Equal(new Dictionary<string, string> { ["subject"] = "Installer Service Tool 2.1.0", ["body"] = text }, fields);
    }

    [Theory]
    [InlineData("dev", true)]
    [InlineData("prd", false)]
    public void ClearLocalDb_EmptiesTheLocalDatabase_OutsideProduction(string stage, bool offered)
    {
        // The button is offered for dev and missing for prd, where the test ends after checking
        // its absence.
        Services.PostConfigure<GlobalConfig>(g => g.Environment = stage);
        SignIn();
        // Puts a project, an intervention and a report in the database so clearing has something
        // to remove.
        QueueReport();
        AppState.NornetixBoxSerial = "P123456-251231-123";
        var cut = RenderWithAuthState<FooterComponent>();

        var clear = cut.FindAll("button").SingleOrDefault(b => b.TextContent == "Clear Local DB");
        Assert.Equal(offered, clear is not null);
        if (clear is null)
            return;
        clear.Click();
        // Clearing needs a second, confirming click.
        cut.FindAll("button").Single(b => b.TextContent == "CLEAR DB").Click();

        using var db = new AppDbContext();
        Assert.False(db.Projects.Any() || db.Interventions.Any() || db.InterventionReports.Any());
        Assert.EndsWith("/start", Navigation.Uri);
        Assert.Empty(AppState.NornetixBoxSerial);
    }

    [Theory]
    [InlineData(typeof(UnauthorizedAccessException), "Access denied")]
    [InlineData(typeof(InvalidOperationException), "Something went wrong.")]
    public void MainLayout_ShowsTheError_AndClearRecovers(Type exceptionType, string shown)
    {
        SignIn();
        bool fail = true;
        // The body throws while fail is true; both exception types carry the text Access denied,
        // so the shown text tells whether the layout uses the message or a generic one, and only
        // UnauthorizedAccessException gets its message shown.
        RenderFragment body = b =>
        {
            if (fail)
                throw (Exception)Activator.CreateInstance(exceptionType, "Access denied")!;
            b.AddMarkupContent(0, "<p id=\"page\">Page</p>");
        };
        var cut = Render<CascadingAuthenticationState>(p => p.AddChildContent<MainLayout>(l => l.Add(m => m.Body, body)));
        cut.WaitForAssertion(() => Assert.Equal("Error: " + shown, cut.Find(".error-message").TextContent));

        fail = false;
        // The same fragment renders the page once fail is false, so the layout's button in main
        // must render the body again.
        cut.Find("main button").Click();

        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("main #page")));
        Assert.Empty(cut.FindAll(".error-message"));
    }

    [Fact]
    public async Task NotFound_ShowsThePageWithItsGoBackLink()
    {
        var cut = Render<Routes>();

        // Sign-in and navigation run in one dispatch, so the router sees both together.
        await cut.InvokeAsync(() =>
        {
            SignIn();
            Navigation.NavigateTo("/not-found");
        });

        cut.WaitForAssertion(() => Assert.Contains("Oops, seems like that page does not exist!", cut.Markup));
        // Go Back uses the browser history rather than a fixed route.
        Assert.Equal("history.back();", cut.FindAll("a").Single(a => a.TextContent == "Go Back").GetAttribute("onclick"));
    }

    [Theory]
    [InlineData("/", false, true)]
    [InlineData("/start", false, false)]
    [InlineData("/service", true, false)]
    public async Task Routes_JudgesAnAbsoluteAddressInTheApp_ByItsPath(string path, bool signedIn, bool allowed)
    {
        // Signed out, / is allowed and /start prevented; signed in, /service is still prevented,
        // with no device or project set up by this test.
        var cut = Render<Routes>();

        // As back and forward give it.
        await cut.InvokeAsync(() =>
        {
            if (signedIn)
                SignIn();
            Navigation.NavigateTo(Navigation.ToAbsoluteUri(path).AbsoluteUri);
        });

        var history = Services.GetRequiredService<BunitNavigationManager>().History;
        // The recorded navigation's state tells whether the app let it through.
        cut.WaitForAssertion(() => Assert.Equal(allowed ? NavigationState.Succeeded : NavigationState.Prevented, history.First().State));
    }

    /// <summary>
    /// A finished visit's report, stored the way the report form stores it.
    /// </summary>
    private void QueueReport()
    {
        // The report points at both the intervention and its project, the ids the report form
        // stores, so it counts among the stored reports the header shows.
        var projects = Services.GetRequiredService<IProjectService>();
        const string serial = "P123456-251231-001";
        projects.StoreProject(new ProjectDetails { NornetixBoxSerialNumber = serial, ProjectReference = "R", Street = "S", HouseNumber = "1", PostalCode = "1000", City = "C", Country = "BE" });
        var intervention = projects.CreateIntervention(serial);
        projects.SaveReport(new InterventionReport { InterventionId = intervention.Id, ProjectDetailsId = intervention.ProjectDetailsId, ReportMessage = "done" });
    }
}
