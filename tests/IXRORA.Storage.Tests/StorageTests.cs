/*
 * Integration tests for the storage layer. Each test first calls NewStorage, which gives it a
 * fresh app data folder holding a migrated database file and builds the storage services through
 * the same host configuration calls the app uses. AppDbContext instances opened directly in a test
 * find their file through the environment variable NewStorage sets, so they read exactly what the
 * services wrote. The tests cover migrations, the offline project and intervention flow, queue
 * upload through a canned HTTP handler, binding of the embedded configuration, product config
 * lookups, locale ordering, update checks and error code conversion.
 */
using System.Net;
using System.Text.Json.Nodes;
using IXRORA.Authentication;
using IXRORA.Authentication.Configuration;
using IXRORA.Common;
using IXRORA.Common.Configuration;
using IXRORA.Common.Models;
using IXRORA.Common.NetworkMonitor;
using IXRORA.Storage.Configuration;
using IXRORA.Storage.Logging;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

// Every test points the app data folder (XDG_DATA_HOME) at its own new folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRORA.Storage.Tests;

public class StorageTests
{
    /// <summary>
    /// Box serial shared by the tests; the upload test adds a second box so it can check that
    /// uploading one box's queue leaves the other's data alone.
    /// </summary>
    private const string Serial = "RS0000000001";

    /// <summary>
    /// Network monitor whose event accessors drop every handler, so no network change ever reaches
    /// a subscriber, and whose context registration does nothing.
    /// </summary>
    private sealed class NoNetworkMonitor : INetworkMonitorService
    {
        public event Action? OnNetworkChange { add { } remove { } }
        public void RegisterContext(SynchronizationContext synchronizationContext) { }
    }

    /// <summary>
    /// A cloud that knows no project and takes every upload.
    /// </summary>
    private sealed class AcceptingCloud : HttpMessageHandler
    {
        /// <summary>
        /// Answers 404 to every GET and 200 to every other method, with no body either way, so
        /// lookups find nothing while sends succeed.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(request.Method == HttpMethod.Get ? HttpStatusCode.NotFound : HttpStatusCode.OK));
    }

    /// <summary>
    /// A new app data folder, migrated as at app start, and the storage services wired as the app
    /// wires them; nothing listens on localhost:1, so the cloud is unreachable.
    /// </summary>
    private static ServiceProvider NewStorage()
    {
        // The variable is process-wide and must be set before any AppDbContext is created, because
        // contexts built later, including the bare new AppDbContext() calls in the tests, place
        // their file under it; a new temp subdirectory per call means each test starts with its
        // own database.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        // Migrating here mirrors app start, so services resolved afterwards find every table
        // already present.
        new AppDbContext().ApplyMigrations();

        var services = new ServiceCollection().AddLogging();
        CommonHostConfiguration.AddServiceConfiguration(services);
        AuthenticationHostConfiguration.AddServiceConfiguration(services);
        StorageHostConfiguration.AddServiceConfiguration(services);
        // PostConfigure runs after every Configure registered above, so it replaces the dev host
        // name from the shipped config and points cloud calls at a port nothing listens on.
        services.PostConfigure<CloudConfig>(c => c.Dev.ApimHostName = "localhost:1");
        AuthenticationServiceFactory.RegisterAuthenticationService(services);
        services.AddDbContextFactory<AppDbContext>();
        services.AddHttpClient();
        services.AddSingleton<INetworkMonitorService, NoNetworkMonitor>();
        services.AddSingleton<IInstallerApiService, InstallerApiService>();
        services.AddSingleton<IProductConfigManager, ProductConfigManager>();
        services.AddSingleton<IProductConfigService, ProductConfigService>();
        services.AddSingleton<IErrorConversionService, ErrorConversionService>();
        services.AddSingleton<ProjectService>();
        services.AddSingleton<DbLogger>();
        return services.BuildServiceProvider();
    }

    [Fact]
    public void ApplyMigrations_NewAppDataFolder_CreatesEveryTable()
    {
        using var services = NewStorage();
        using var context = new AppDbContext();

        Assert.StartsWith(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, context.DbFilePath);
        Assert.Equal(["20251014081248_InitialCreate", "20251014081649_InterventionLogEventTable"], context.Database.GetAppliedMigrations());
        // SqlQueryRaw<string> maps a scalar result only from a column named Value, hence the
        // alias.
        var tables = context.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToHashSet();
        // Superset rather than equality, because sqlite_master also lists tables outside the
        // model, such as the migration history table.
        Assert.Superset(new HashSet<string> { "Projects", "Interventions", "InterventionReports", "ProductConfigRecords", "LogEvents" }, tables);

        // The next start finds the migrated file and leaves it as it is.
        context.ApplyMigrations();
        // Still two after a second call: migrations already recorded are not applied again.
        Assert.Equal(2, context.Database.GetAppliedMigrations().Count());
    }

    [Fact]
    public async Task ProjectService_OfflineProject_Intervention_Report_Queue_Cleanup()
    {
        using var services = NewStorage();
        var api = services.GetRequiredService<IInstallerApiService>();
        // With the host name pointed at localhost:1 the probe cannot connect, so the rest of this
        // test runs offline.
        await api.UpdateCloudAvailability();
        Assert.False(api.IsCloudAvailable);

        var projects = services.GetRequiredService<ProjectService>();
        var queueCounts = new List<int>();
        // Collects every count the event raises, in order, so the test can check both how often it
        // fired and with what value.
        projects.ReportQueueCountChanged += queueCounts.Add;

        // An unknown serial yields a new project carrying that serial; IsExistingCloudProject
        // stays null because the cloud could not be asked.
        var project = await projects.GetProjectByNornetixBoxSerial(Serial);
        Assert.Equal((Serial, null), (project.NornetixBoxSerialNumber, project.IsExistingCloudProject));
        (project.ProjectReference, project.Street, project.HouseNumber, project.PostalCode, project.City, project.Country) =
            ("P-1", "Main Street", "1", "1000", "Brussels", "BE");
        projects.StoreProject(project);
        // The second lookup returns the stored row with the same Id instead of creating another
        // project.
        Assert.Equal(project.Id, (await projects.GetProjectByNornetixBoxSerial(Serial)).Id);

        var intervention = projects.CreateIntervention(Serial);
        Assert.Equal(intervention.Id, projects.GetUnfinishedInterventionForProject(Serial)?.Id);

        var systemInfo = new SystemInfo("BOX", "Standard", Serial, []);
        // Initial snapshot, report and final snapshot are stored in this order; storing the final
        // snapshot is what moves the intervention from unfinished to finished.
        projects.StoreInitialSnapshot(intervention, systemInfo, new SystemConfig(), [new NodeInfo(2)], [new NodeConfig(2)], Serial, "IXRORA", "2.1.0", "1.0.0");
        projects.SaveReport(new InterventionReport { InterventionId = intervention.Id, ProjectDetailsId = intervention.ProjectDetailsId, ReportMessage = "Filter replaced" });
        projects.StoreFinalSnapshot(intervention, systemInfo, new SystemConfig(), [new NodeInfo(2)], [new NodeConfig(2)], Serial, "IXRORA", "2.1.0", "1.0.0");

        var finished = Assert.Single(projects.GetFinishedInterventionsForProject(project));
        Assert.Contains("\"initial\"", finished.InitialSnapshot);
        Assert.Contains("\"final\"", finished.FinalSnapshot);
        Assert.Null(projects.GetUnfinishedInterventionForProject(Serial));
        // The event fired exactly once, reporting one queued item after the intervention was
        // finished.
        Assert.Equal([1], queueCounts);
        Assert.Equal(0, projects.ReportQueueCount); // shown only to a signed-in user

        // A restarted service counts the stored queue again.
        var restarted = ActivatorUtilities.CreateInstance<ProjectService>(services);
        restarted.ReportQueueCountChanged += queueCounts.Add;
        restarted.Initialize();
        Assert.Equal([1, 1], queueCounts);

        // A discarded intervention goes with its terminal log.
        var discarded = projects.CreateIntervention(Serial);
        var dbLogger = services.GetRequiredService<DbLogger>();
        // Binding the logger to the intervention ties the next log line to it, so the stored log
        // event belongs to that intervention.
        dbLogger.Intervention = discarded;
        dbLogger.LogInformation("boardinfo");
        projects.RemoveIntervention(discarded);
        using (var context = new AppDbContext())
            Assert.Equal((0, 1), (context.LogEvents.Count(), context.Interventions.Count()));

        projects.ClearLocalDb();
        using (var context = new AppDbContext())
            Assert.Equal((0, 0, 0), (context.Projects.Count(), context.Interventions.Count(), context.InterventionReports.Count()));
    }

    [Fact]
    public async Task UploadQueue_RemovesWhatItUploaded_AnotherBoxsUnfinishedVisitStays()
    {
        using var services = NewStorage();
        // The API service gets an HttpClient backed by AcceptingCloud instead of the provider's,
        // and ProjectService is built around that API service, so uploads reach the handler.
        var api = ActivatorUtilities.CreateInstance<InstallerApiService>(services, new HttpClient(new AcceptingCloud()));
        var projects = ActivatorUtilities.CreateInstance<ProjectService>(services, api);
        var systemInfo = new SystemInfo("BOX", "Standard", Serial, []);
        // Each box gets a stored project and an intervention with only an initial snapshot, so
        // both start out unfinished.
        foreach (var serial in new[] { Serial, "RS0000000002" })
        {
            var project = await projects.GetProjectByNornetixBoxSerial(serial);
            (project.ProjectReference, project.Street, project.HouseNumber, project.PostalCode, project.City, project.Country) =
                ("P-1", "Main Street", "1", "1000", "Brussels", "BE");
            projects.StoreProject(project);
            projects.StoreInitialSnapshot(projects.CreateIntervention(serial), systemInfo, new SystemConfig(), [new NodeInfo(2)], [new NodeConfig(2)], serial, "IXRORA", "2.1.0", "1.0.0");
        }
        // Only the first box's intervention gets a report and a final snapshot; the second box's
        // stays unfinished.
        var finished = projects.GetUnfinishedInterventionForProject(Serial)!;
        projects.SaveReport(new InterventionReport { InterventionId = finished.Id, ProjectDetailsId = finished.ProjectDetailsId, ReportMessage = "Filter replaced" });
        projects.StoreFinalSnapshot(finished, systemInfo, new SystemConfig(), [new NodeInfo(2)], [new NodeConfig(2)], Serial, "IXRORA", "2.1.0", "1.0.0");

        await projects.UploadQueue();

        // One project, one intervention and no report remain: the first box's project, finished
        // intervention and report were removed after the upload, while the second box's project
        // and unfinished intervention stayed.
        using (var context = new AppDbContext())
            Assert.Equal((1, 1, 0), (context.Projects.Count(), context.Interventions.Count(), context.InterventionReports.Count()));
        Assert.NotNull(projects.GetUnfinishedInterventionForProject("RS0000000002")?.InitialSnapshot);
    }

    [Fact]
    public void ShippedConfiguration_Binds_AndNamesEveryCountryInEveryLocale()
    {
        using var services = NewStorage();
        var cloud = services.GetRequiredService<IOptions<CloudConfig>>().Value;
        var product = services.GetRequiredService<IOptions<ProductConfig>>().Value;
        var countries = services.GetRequiredService<IOptions<CountriesConfig>>().Value;

        Assert.Equal("installer-app", cloud.GetCloudEnvironmentConfig("dev").InstallerAppApiPath);
        Assert.Equal(["en", "nl"], product.Locales);
        Assert.Equal(["BoxInfo", "BoxConfig", "BoxActions", "NodeInfo", "NodeConfig", "NodeActions"], product.Views.Select(v => v.Name));
        foreach (var locale in product.Locales)
        {
            Assert.All(countries.Countries, c => Assert.False(string.IsNullOrEmpty(countries.Localizations[locale][c])));
            Assert.Contains("NornetixBoxSerialNumber", product.Localizations[locale].Forms["projectDetails"].FormFields.Keys);
            Assert.Superset(new HashSet<string> { "help", "toolUpdate" }, product.Localizations[locale].ExternalLinks.Keys.ToHashSet());
        }
    }

    /// <summary>
    /// Stores a downloaded product config: the shipped one plus an enumeration, a mapping and a
    /// range, so the stored record (not the bundled default) is what the service reads.
    /// </summary>
    private static IProductConfigService DownloadedProductConfig(ServiceProvider services)
    {
        // Reads the product config embedded in the storage assembly; the null-forgiving operator
        // is there because the call returns null when no resource has that name.
        using var stream = typeof(StorageHostConfiguration).Assembly.GetManifestResourceStream("IXRORA.Storage.Configuration.ProductConfig.json")!;
        var json = JsonNode.Parse(stream)!;
        // The raised version is what the test checks to see that the stored record, not the
        // bundled file, was read.
        json["Version"] = "1.0.1";
        var en = json["Localizations"]!["en"]!;
        // Only the en localization gets the enumeration, mapping and ranges, so the same lookups
        // in nl return null.
        en["Enums"]!["BoxMode"] = JsonNode.Parse("""{ "0": "Auto", "1": "Manual" }""");
        en["Mappings"]!["BoxModel"] = JsonNode.Parse("""{ "7": "Box 7", "*": "Other box" }""");
        // The first range ends at 1000 and the second begins there with no End; the test shows
        // 1000 falling into the second.
        en["RangeMappings"]!["BoxCo2"] = JsonNode.Parse("""[ { "Text": "Good", "Begin": 0, "End": 1000 }, { "Text": "Poor", "Begin": 1000 } ]""");
        // Sets RetryCount to 5 on the first GET entry under the info URL of the first API
        // conversion.
        json["ApiConversions"]![0]!["UrlMapping"]!["info"]!["GET"]![0]!["RetryCount"] = 5;
        using (var context = new AppDbContext())
        {
            // Saved and committed through a context of its own before the service is resolved
            // below.
            context.ProductConfigRecords.Add(new ProductConfigRecord { JsonFile = json.ToJsonString() });
            context.SaveChanges();
        }
        return services.GetRequiredService<IProductConfigService>();
    }

    [Fact]
    public void ProductConfigService_StoredConfig_MapsEnumerationsMappingsAndRanges()
    {
        using var services = NewStorage();
        var config = DownloadedProductConfig(services);

        Assert.Equal("1.0.1", config.ConfigVersion);
        Assert.Equal(["en", "nl"], config.LocaleMap.Keys);
        // The first API conversion is the one found for Energy, and its retry count reads back as
        // 5.
        Assert.Equal(5, config.GetApiConversion("Energy").UrlMapping["info"]["GET"][0].RetryCount);
        // A value present in the enumeration returns the whole enumeration, keyed by number.
        Assert.Equal(new Dictionary<long, string> { [0] = "Auto", [1] = "Manual" }, config.GetLocalizedEnumeration("en", "BoxMode", new ApiParameter { Value = 1L }));
        // For a value missing from the enumeration the returned map still holds an entry for it,
        // with its digits as text: 5 gives "5".
        Assert.Equal("5", config.GetLocalizedEnumeration("en", "BoxMode", new ApiParameter { Value = 5 })![5]);
        Assert.Null(config.GetLocalizedEnumeration("nl", "BoxMode", new ApiParameter { Value = 1 }));
        // Mappings are keyed by the value as text; 7 hits its own key, while 9 has none and gets
        // the "*" text under key "9".
        Assert.Equal("Box 7", config.GetLocalizedMapping("en", "BoxModel", new ApiParameter { Value = 7 })["7"]);
        Assert.Equal("Other box", config.GetLocalizedMapping("en", "BoxModel", new ApiParameter { Value = 9 })["9"]);
        // 999 lies in [0, 1000) and reads Good, 1000 is the second range's Begin and reads Poor,
        // and -1 lies before both ranges and reads undefined.
        Assert.Equal(["Good", "Poor", "undefined"], new long[] { 999, 1000, -1 }.Select(v => config.GetRangeMapping("en", "BoxCo2", new ApiParameter { Value = v })!.Text));
        Assert.Null(config.GetRangeMapping("nl", "BoxCo2", new ApiParameter { Value = 1 }));
    }

    [Fact]
    public void LocaleComparer_ListedLocalesFirst_ThenTheOthersByName()
    {
        // Locales in the list come first in list order, nl before en; the rest follow in name
        // order.
        var comparer = new LocaleComparer(["nl", "en"]);
        Assert.Equal((-1, 1, 0), (comparer.Compare("en", "fr"), comparer.Compare("fr", "en"), comparer.Compare("en", "en")));
        Assert.Equal(["nl", "en", "de", "fr"], new[] { "fr", "en", "de", "nl" }.Order(comparer));
    }

    /// <summary>
    /// fr has no localization and UI_NotThere has no entry; both give null rather than a fallback.
    /// </summary>
    [Theory]
    [InlineData("en", "UI_Close", "Close")]
    [InlineData("nl", "UI_Close", "Sluiten")]
    [InlineData("en", "UI_NotThere", null)]
    [InlineData("fr", "UI_Close", null)]
    public void ProductConfigService_UiElement_PerLocale_NullWhenMissing(string locale, string key, string? expected)
    {
        using var services = NewStorage();
        Assert.Equal(expected, services.GetRequiredService<IProductConfigService>().GetLocalizedUiElement(locale, key));
    }

    [Fact]
    public void ProductConfigService_FallsBackForFormFieldsAndHelpLink()
    {
        using var services = NewStorage();
        var config = services.GetRequiredService<IProductConfigService>();

        // A form field with no localization falls back to its own key, so Unknown comes back as
        // Unknown.
        Assert.Equal(("Postcode", "Unknown"), (config.GetLocalizedFormField("nl", "ProjectDetails", "PostalCode"), config.GetLocalizedFormField("nl", "ProjectDetails", "Unknown")));
        // For fr, which has no localization, the help link falls back to the one at the top of the
        // bound product config.
        Assert.Equal(config.GetExternalLink("fr", "help"), services.GetRequiredService<IOptions<ProductConfig>>().Value.ExternalLinks["help"]);
        // toolUpdate has no such fallback for fr and throws instead.
        Assert.Throws<InvalidOperationException>(() => config.GetExternalLink("fr", "toolUpdate"));
    }

    /// <summary>
    /// Only an app version below the latest, 2.1.0, reports an update; the same version or a newer
    /// one does not.
    /// </summary>
    [Theory]
    [InlineData("2.0.9", true)]
    [InlineData("2.1.0", false)]
    [InlineData("3.0.0", false)]
    public void ProductConfigService_IsUpdateAvailable_OnlyForOlderApp(string appVersion, bool expected)
    {
        using var services = NewStorage();
        var config = services.GetRequiredService<IProductConfigService>();
        Assert.Equal("2.1.0", config.LatestAvailableAppVersion);
        Assert.Equal(expected, config.IsUpdateAvailable(new Revision(appVersion)));
    }

    /// <summary>
    /// Codes convert per software version: E12 becomes E112 under 1.0.0 and W3 becomes W103 under
    /// 1.0.1, while E99 has no conversion and the unknown version 9.9.9 leaves E12 as it is.
    /// </summary>
    [Theory]
    [InlineData("1.0.0", "E12", "E112")]
    [InlineData("1.0.1", "W3", "W103")]
    [InlineData("1.0.0", "E99", "E99")]
    [InlineData("9.9.9", "E12", "E12")]
    public void ErrorConversionService_ConvertsPerSwVersion_ElsePassesThrough(string swVersion, string code, string expected)
    {
        using var services = NewStorage();
        var conversions = services.GetRequiredService<IErrorConversionService>();
        Assert.Equal(expected, conversions.ConvertErrorCode(swVersion, code));
        // In a list each code converts on its own, and E1 passes through unchanged in every case.
        Assert.Equal([expected, "E1"], conversions.ConvertErrorCodes(swVersion, [code, "E1"]));
        // HasExistingConversion takes no version, so E12 counts as convertible even in the 9.9.9
        // case where it came back unchanged.
        Assert.Equal(code != "E99", conversions.HasExistingConversion(code));
    }
}
