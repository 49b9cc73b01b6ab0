/*
 * Drives the device client, discovery, tree builder, asset and view-data services against a
 * simulated ventilation unit run as a separate process on a serial by-id link. UnitFixture is
 * created once for the test class: it starts the simulator, waits until it prints the link path,
 * prepares a new app data folder and database, wires the services into one scope and creates a
 * client for product id 17000. The tests share that one unit and connection. Tests that talk to it
 * call Connect first, since discovery closes the port, and read Received for the commands the unit
 * got. One test feeds a fixed network table through ReplyingCommandService with no port.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using IXRORA.Authentication;
using IXRORA.Authentication.Configuration;
using IXRORA.Common.Configuration;
using IXRORA.Common.Models;
using IXRORA.Common.NetworkMonitor;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Configuration;
using IXRORA.Storage.Options;
using IXRORA.Terminal;
using IXRORA.Terminal.Configuration;
using IXRORA.Terminal.Factories;
using IXRORA.Terminal.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace IXRORA.DeviceClient.Tests;

/// <summary>
/// The unit stand-in (stubs/DeviceSimulator) on its own by-id link, and the services wired as
/// BlazorAppHost wires them, in a new app data folder; the cloud is not needed.
/// </summary>
public sealed class UnitFixture : IDisposable
{
    /// <summary>
    /// LinkName is what the discovery whitelist holds; Link is the full path the simulator is told
    /// to create, deleted again in Dispose.
    /// </summary>
    public const string LinkName = "usb-IXRORA_Ventilation_Unit_DeviceClientTests-if00-port0";
    public const string Link = "/dev/serial/by-id/" + LinkName;

    private sealed class NoNetworkMonitor : INetworkMonitorService
    {
        public event Action? OnNetworkChange { add { } remove { } }
        public void RegisterContext(SynchronizationContext synchronizationContext) { }
    }

    private readonly Process _unit;
    private readonly ServiceProvider _services;

    /// <summary>The command lines the unit received.</summary>
    public ConcurrentQueue<string> Received { get; } = new();
    public IServiceProvider Services { get; }
    public IDeviceClient Client { get; }

    public UnitFixture()
    {
        // Found by swapping the test project's path segment for the simulator's in this test's
        // output folder, so both must be built under the same layout.
        string simulator = Path.Combine(AppContext.BaseDirectory.Replace("tests/IXRORA.DeviceClient.Tests", "stubs/DeviceSimulator"), "DeviceSimulator.dll");
        _unit = new Process { StartInfo = new ProcessStartInfo("dotnet") { ArgumentList = { simulator, Link }, RedirectStandardOutput = true } };
        // Every output line is queued; a null line, which marks the end of the stream, is queued
        // as an empty string.
        _unit.OutputDataReceived += (_, line) => Received.Enqueue(line.Data ?? "");
        _unit.Start();
        _unit.BeginOutputReadLine();
        // Waits up to 20 seconds for an output line mentioning the link path, the sign that the
        // link exists.
        Assert.True(SpinWait.SpinUntil(() => Received.Any(line => line.Contains(Link)), 20000), "The unit stand-in did not start");

        // Process-wide, like the cloud tests; it must be set before the migrations and before any
        // service opens the database.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
        new AppDbContext().ApplyMigrations();
        var services = new ServiceCollection().AddLogging();
        TerminalHostConfiguration.AddServiceConfiguration(services);
        CommonHostConfiguration.AddServiceConfiguration(services);
        AuthenticationHostConfiguration.AddServiceConfiguration(services);
        StorageHostConfiguration.AddServiceConfiguration(services);
        AuthenticationServiceFactory.RegisterAuthenticationService(services);
        services.AddScoped<ITerminalService, TerminalService>();
        services.AddScoped<ITerminalCommandFactory, TerminalCommandFactory>();
        services.AddScoped<ISerialPortFactory, SerialPortFactory>();
        services.AddScoped<ITerminalCommandService, TerminalCommandService>();
        services.AddScoped<ITerminalDeviceDiscoveryService, TerminalDeviceDiscoveryService>();
        services.AddScoped<IDeviceClientFactory, DeviceClientFactory>();
        services.AddScoped<ITreeBuilder, TreeBuilder>();
        services.AddScoped<IViewDataFactory, ViewDataFactory>();
        services.AddScoped<IApiRuleService, ApiRuleService>();
        services.AddDbContextFactory<AppDbContext>();
        services.AddHttpClient<IInstallerApiService>();
        services.AddSingleton<INetworkMonitorService, NoNetworkMonitor>();
        services.AddScoped<IInstallerApiService, InstallerApiService>();
        services.AddScoped<IProductConfigManager, ProductConfigManager>();
        services.AddScoped<IProductConfigService, ProductConfigService>();
        services.AddScoped<ICacheManager, TerminalCommandCacheManager>();
        services.AddScoped<IErrorConversionService, ErrorConversionService>();
        _services = services.BuildServiceProvider();
        // One scope kept for the fixture's whole life, so every test gets the same scoped command
        // service, factories and connection state.
        Services = _services.CreateScope().ServiceProvider;
        // The same product id the discovery test expects the unit to report.
        Client = Services.GetRequiredService<IDeviceClientFactory>().CreateClient(17000);
    }

    /// <summary>
    /// Resolves from the fixture's single scope, so repeated calls return the same scoped instance.
    /// </summary>
    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Opens the unit's port when it is not open (discovery closes it), as the service page does.
    /// </summary>
    public async Task<IDeviceClient> Connect()
    {
        var commandService = Get<ITerminalCommandService>();
        // Reopens the port only when it is closed, e.g. after a discovery test, so tests can run
        // in any order.
        if (!commandService.IsDeviceConnected)
            await commandService.OpenDeviceConnectionAsync(Link);
        return Client;
    }

    /// <summary>
    /// Disposes the services first, then kills the simulator and waits for it, then removes the
    /// link; File.Delete does nothing when the link is already gone.
    /// </summary>
    public void Dispose()
    {
        _services.Dispose();
        _unit.Kill();
        _unit.WaitForExit();
        File.Delete(Link);
    }
}

public class DeviceClientTests(UnitFixture unit) : IClassFixture<UnitFixture>
{
    /// <summary>
    /// The unit's two serials, box and board; discovery must find the unit by either one.
    /// </summary>
    private const string BoxSerial = "P102030-251105-017";
    private const string BoardSerial = "RS2511050017";

    [Theory]
    [InlineData(BoxSerial, true)]
    [InlineData(BoardSerial, true)]
    [InlineData("P999999-999999-999", false)]
    [InlineData("RS9999999999", false)]
    public async Task Discovery_BySerial_FindsOnlyTheUnitWithIt(string serial, bool isFound)
    {
        // The whitelist holds only the simulator's link, so no other serial port is probed.
        var device = await unit.Get<ITerminalDeviceDiscoveryService>().DiscoverDeviceAsync(serial, [UnitFixture.LinkName], CancellationToken.None);

        Assert.Equal(isFound, device is not null);
        if (isFound)
            Assert.Equal((UnitFixture.Link, 17000, BoxSerial, BoardSerial, 1), (device!.PortName, device.ProductId, device.SerialNornetixBox, device.SerialBoardBox, device.BoxSubType));
    }

    [Fact]
    public async Task Discovery_NoPortOnTheWhiteList_Throws()
    {
        // A whitelist that matches no port throws NoSerialPortsFoundException instead of returning
        // an empty result; the empty serial does not matter here.
        await Assert.ThrowsAsync<NoSerialPortsFoundException>(() =>
            unit.Get<ITerminalDeviceDiscoveryService>().DiscoverDevicesAsync("", ["NoSuchAdapter"], CancellationToken.None));
    }

    [Fact]
    public async Task GetSystemInfoAndConfig_ReportTheBox()
    {
        var client = await unit.Connect();

        var info = await client.GetSystemInfoAsync();
        var config = await client.GetSystemConfigAsync();

        Assert.Equal(("ENERGY", "COMFORT", BoxSerial), (info.GetApiParameter("General.Board.BoxName")?.Value, info.GetApiParameter("General.Board.BoxSubTypeName")?.Value, info.GetApiParameter("General.Board.SerialNornetixBox")?.Value));
        // Temperatures are kept in tenths of a degree.
        Assert.Equal(215L, info.GetApiParameter("Ventilation.Sensor.TempEta")?.Value);
        // Errors carry the node they belong to: a warning on the box's node 1 and an error on node
        // 4, which the tree test turns into states.
        Assert.Contains(info.Diag.Errors, error => error.Node == 1 && error.Error == "W0131");
        Assert.Contains(info.Diag.Errors, error => error.Node == 4 && error.Error == "E0323.05");
        var flowLevel = config.GetApiParameter("Ventilation.Ctrl.FlowLvlMan1");
        // These bounds are what the out-of-range update test relies on: 9999 is above the maximum
        // of 400.
        Assert.Equal((10L, 5L, 400L), (flowLevel?.Min, flowLevel?.Inc, flowLevel?.Max));
        Assert.Equal(2L, config.GetApiParameter("General.Modbus.Speed")?.Value);
    }

    [Fact]
    public async Task GetAllNodes_ReadEveryNode()
    {
        var client = await unit.Connect();

        // ToDictionary throws on a repeated node id, so this also checks that each node is listed
        // once.
        var info = (await client.GetAllInfoNodesAsync()).ToDictionary(node => node.NodeId);
        var config = (await client.GetAllConfigNodesAsync()).ToDictionary(node => node.NodeId);

        Assert.Equal([1, 2, 3, 4], info.Keys.Order());
        Assert.Equal([1, 2, 3, 4], config.Keys.Order());
        Assert.Equal((215L, 650L, 52L), (info[1].GetApiParameter("Sensor.Temp")?.Value, info[2].GetApiParameter("Sensor.Co2")?.Value, info[3].GetApiParameter("Sensor.Rh")?.Value));
        // The RSSI value comes back as a byte, not as a long like the sensor values.
        Assert.Equal(("RS2511050022", (byte)0x44), (info[3].GetApiParameter("General.SerialBoard")?.Value, info[3].GetApiParameter("NetworkNornetix.RssiN2M")?.Value));
        Assert.Equal(["E0323.05"], info[4].Diag.Errors);
        // The terminal rule keeps the valve position for valves only.
        Assert.Null(info[2].GetApiParameter("Ventilation.Pos"));
        Assert.Equal(50, info[4].GetApiParameter("Ventilation.Pos")?.Value);
        Assert.Equal((400L, 2000L), (config[2].GetApiParameter("Sensor.Co2SetPoint")?.Min, config[2].GetApiParameter("Sensor.Co2SetPoint")?.Max));
        // Node 4 has info but no configuration parameters.
        Assert.Empty(config[4]);
    }

    [Fact]
    public async Task Updates_ChangeTheUnit_OutOfRangeIsRefused()
    {
        var client = await unit.Connect();
        // The new value is the current one plus 5 (and plus 50 for the set point below), so the
        // write always differs from what the unit holds, whatever an earlier run left there.
        long flowLevel = Convert.ToInt64((await client.GetSystemConfigAsync()).GetApiParameter("Ventilation.Ctrl.FlowLvlMan1")!.Value) + 5;
        long setPoint = Convert.ToInt64((await client.GetNodeConfigAsync(2)).GetApiParameter("Sensor.Co2SetPoint")!.Value) + 50;

        await client.UpdateSystemAsync("Ventilation", "Ctrl", "FlowLvlMan1", flowLevel);
        await client.UpdateNodeAsync(2, "Sensor.Co2SetPoint", setPoint);

        Assert.Equal(flowLevel, (await client.GetSystemConfigAsync()).GetApiParameter("Ventilation.Ctrl.FlowLvlMan1")?.Value);
        Assert.Equal(setPoint, (await client.GetNodeConfigAsync(2)).GetApiParameter("Sensor.Co2SetPoint")?.Value);
        // 9999 lies above the maximum of 400, so the client refuses it with
        // InvalidOperationException, and the next read shows the value unchanged.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.UpdateSystemAsync("Ventilation", "Ctrl", "FlowLvlMan1", 9999));
        Assert.Equal(flowLevel, (await client.GetSystemConfigAsync()).GetApiParameter("Ventilation.Ctrl.FlowLvlMan1")?.Value);
    }

    [Fact]
    public async Task Actions_ReachTheUnit()
    {
        var client = await unit.Connect();
        // Node 3's boot counter before the reboot, compared after the actions.
        long boots = Convert.ToInt64((await client.GetNodeInfoAsync(3)).GetApiParameter("General.BootCtr")!.Value);

        Assert.Equal(["RebootBox"], (await client.GetAllSystemActionsAsync()).Select(action => action.Action));
        // The box's own node offers no node action.
        Assert.Equal([2, 3, 4], (await client.GetAllNodeActionsAsync()).Keys.Order());
        await client.ExecuteNodeActionAsync(2, new ApiAction { Action = "SetIdentify", Payload = "true" });
        await client.ExecuteNodeActionAsync(2, new ApiAction { Action = "SetIdentify", Payload = "false" });
        await client.ExecuteNodeActionAsync(3, new ApiAction { Action = "Reboot" });
        await client.ExecuteSystemActionAsync(new ApiAction { Action = "RebootBox" });

        // Worked mapping: SetIdentify "true" → "nodeshow 2 1", "false" → "nodeshow 2 0", Reboot on
        // node 3 → "nodereset 3", RebootBox → "reset". Received holds everything the unit got
        // during the fixture's life, so this exact list holds only while no other test sends these
        // commands.
        Assert.Equal(["nodeshow 2 1", "nodeshow 2 0", "nodereset 3", "reset"], unit.Received.Where(line => line.Split(' ')[0] is "nodeshow" or "nodereset" or "reset"));
        // The connection is still open after the box reset.
        Assert.True(unit.Get<ITerminalCommandService>().IsDeviceConnected);
        // The node reboot raised node 3's boot counter by exactly one.
        Assert.Equal(boots + 1, (await client.GetNodeInfoAsync(3)).GetApiParameter("General.BootCtr")?.Value);
    }

    [Fact]
    public async Task TreeBuilder_HangsTheNodesUnderTheBox_WithTheirStates()
    {
        var tree = await unit.Get<ITreeBuilder>().GetNodeTree(await unit.Connect());

        Assert.Equal(1, tree!.NodeId);
        var nodes = tree.Nodes.ToDictionary(node => node.NodeId);
        Assert.Equal([2, 3, 4], nodes.Keys.Order());
        Assert.True(nodes.Values.All(node => node.IsValidTreeLocation));
        // The box shows a warning but no error, matching W0131 on node 1; node 4 is the only node
        // in error, matching E0323.05.
        Assert.Equal((true, false), (tree.Status.IsWarning, tree.Status.IsError));
        Assert.Equal((false, false, true), (nodes[2].Status.IsError, nodes[3].Status.IsError, nodes[4].Status.IsError));
        Assert.Equal<(int?, int?, int?, int?)>((1, 1, 1, 0), (tree.SubTypeId, nodes[2].SubTypeId, nodes[3].SubTypeId, nodes[4].SubTypeId));
    }

    /// <summary>Answers every command with the same reply, without a port.</summary>
    private sealed class ReplyingCommandService(string reply) : ITerminalCommandService
    {
        public bool IsDeviceConnected => true;
        public ILogger? Logger { get; set; }
        public Task OpenDeviceConnectionAsync(string portName, CancellationToken cancellationToken = default) => Task.CompletedTask;
        public void CloseDeviceConnection() { }
        public Task ResetDeviceConnectionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        /// <summary>
        /// Hands the fixed reply to the command's own parser, so client-side parsing runs with no
        /// port; the retry count and cancellation source are not used.
        /// </summary>
        public Task<IEnumerable<ITerminalDeviceParameter>> ProcessCommandAsync(ITerminalCommand command, int retryCount, CancellationTokenSource cts) =>
            Task.FromResult(command.ParseTerminalOutput(reply));
        public void Dispose() { }
    }

    [Fact]
    public async Task NetworkStates_NodesAssociatedWithEachOther_AreStillRead()
    {
        // A node table in which node 2 is associated with node 3 and node 3 with node 2; the test
        // expects every node's state to be read anyway.
        const string network = "node|netw|addr|sub|type|-|comm|par|asso|-|state|remt|tgt|-|pos|sens|ovrl|-|-|-|-|-|err\n" +
            "1|VIRT|1|0|BOX|0|0|0|0|0|AUTO|0|20|0|0|0|0|0|0|0|0|0|-\n2|RF|2|0|UCCO2|0|0|1|3|0|MAN1|15|20|0|0|30|0|0|0|0|0|0|-\n" +
            "3|RF|3|0|UCRH|0|0|1|2|0|AUTO|0|20|0|0|10|0|0|0|0|0|0|-";
        // Built by hand so that the replying command service takes the place of the fixture's
        // port-backed one; the other services come from the fixture.
        var client = (TerminalDeviceClient)new DeviceClientFactory(unit.Get<ILogger<IDeviceClient>>(), unit.Get<ITerminalCommandFactory>(),
            new ReplyingCommandService(network), unit.Get<IProductConfigService>(), unit.Get<IApiRuleService>(), unit.Get<IErrorConversionService>()).CreateClient(17000);

        // Run on the thread pool with a ten-second limit, so the test fails instead of hanging
        // when reading does not finish.
        var states = await Task.Run(() => client.GetNetworkCommandResult("info/nodes", "GET", [], [], [], CancellationToken.None)).WaitAsync(TimeSpan.FromSeconds(10));

        // One Ventilation.State entry per node, keyed by node id 1, 2 and 3.
        Assert.Equal([1, 2, 3], states.Where(p => p.Name == "Ventilation.State").Select(p => p.Key!.Value).Order());
    }

    [Fact]
    public void LocalizedViewParameter_OffsetShiftsTheBoundsNotTheStep()
    {
        var parameter = new LocalizedViewParameter
        {
            LocalizedName = "Temperature",
            ViewParameter = new() { ApiPath = "config", ApiBody = "Sensor.Temp", ApiType = "numeric", ValueFactor = 0.5, ValueOffset = -10 },
            ApiParameter = new() { Min = 20, Inc = 2, Max = 100 }
        };

        // Worked numbers: minimum = 20 × 0.5 − 10 = 0, maximum = 100 × 0.5 − 10 = 40, and the step
        // = 2 × 0.5 = 1, with no offset applied.
        Assert.Equal<(double?, double?, double?)>((0, 1, 40), (parameter.Minimum, parameter.Increment, parameter.Maximum));
    }

    [Theory]
    [InlineData("en", "Sensors", "Wireless", "Normal", "Inactive", "Identify on")]
    [InlineData("nl", "Sensoren", "Draadloos", "Normaal", "Niet actief", "Identificatie aan")]
    public async Task ViewDataFactory_LocalizesTheUnitsData(string locale, string sensors, string wireless, string rhDetection, string frostState, string identifyOn)
    {
        var client = await unit.Connect();
        var views = unit.Get<IViewDataFactory>();
        var productConfig = unit.Get<IProductConfigService>();
        // A rule condition describing the simulated unit; only node id, node type and network type
        // change from one view to the next.
        RuleCondition Match(int nodeId, string nodeType, string networkType) => new() { BoxName = "ENERGY", BoxSubTypeName = "COMFORT", BoxProductId = 17000, NodeId = nodeId, NodeType = nodeType, NetworkType = networkType };

        var co2Sensor = views.BuildParameterViewData(locale, new() { ["info/nodes"] = await client.GetNodeInfoAsync(2) }, productConfig.GetViewConfig("NodeInfo"), Match(2, "UCCO2", "RF"));
        var box = views.BuildParameterViewData(locale, new() { ["info/nodes"] = await client.GetNodeInfoAsync(1) }, productConfig.GetViewConfig("NodeInfo"), Match(1, "BOX", "VIRT"));
        var rhSettings = views.BuildParameterViewData(locale, new() { ["config/nodes"] = await client.GetNodeConfigAsync(3) }, productConfig.GetViewConfig("NodeConfig"), Match(3, "UCRH", "RF"));
        var boxInfo = views.BuildParameterViewData(locale, new() { ["info"] = await client.GetSystemInfoAsync(), ["config"] = await client.GetSystemConfigAsync() }, productConfig.GetViewConfig("BoxInfo"), Match(1, "BOX", "VIRT"));
        var actions = views.BuildApiActionsViewData(locale, await client.GetNodeActionsAsync(2), productConfig.GetViewConfig("NodeActions"));

        // Single throws when the parameter is missing or appears twice in the category, so each
        // lookup also checks uniqueness.
        string Value(Dictionary<string, LocalizedViewCategory> view, string category, string parameter) => view[category].ViewParameters.Single(p => p.ViewParameter.Name == parameter).LocalizedValue;
        Assert.Equal(sensors, co2Sensor["NodeSensors"].LocalizedViewCategoryName);
        // Values are formatted as strings, and the network type is localized per locale.
        Assert.Equal(("20.8", "650", wireless), (Value(co2Sensor, "NodeSensors", "NodeTemp"), Value(co2Sensor, "NodeSensors", "NodeCo2"), Value(co2Sensor, "NodeGeneral", "NodeNetworkType")));
        // View rules: the box's own node shows neither ventilation nor radio data.
        Assert.Equal(["NodeGeneral", "NodeSensors"], box.Keys);
        // Keys are compared in order, so the category order of the view configuration is part of
        // what is checked.
        Assert.Equal(["BoxGeneral", "BoxTemperatures", "BoxFans", "BoxHeatRecovery", "BoxNetwork"], boxInfo.Keys);
        Assert.Equal(("8.5", "COMFORT", frostState), (Value(boxInfo, "BoxTemperatures", "BoxTempOda"), Value(boxInfo, "BoxGeneral", "BoxSubTypeName"), Value(boxInfo, "BoxHeatRecovery", "BoxFrostState")));
        Assert.Equal(rhDetection, Value(rhSettings, "NodeSensorSettings", "NodeRhDetMode"));
        Assert.Equal(identifyOn, actions["NodeActions"].First().LocalizedName);
        // Both SetIdentify actions (on and off) come before Reboot; the first one's localized name
        // is the "identify on" text for the locale.
        Assert.Equal(["SetIdentify", "SetIdentify", "Reboot"], actions["NodeActions"].Select(action => action.ApiName));
    }

    /// <summary>BlazorAppHost names the asset folders with backslashes: each of the unit's kinds still gets its own shipped picture.</summary>
    [Theory]
    [InlineData(1, "BOX", "icons/treeview/NodeIcon_BOX_ENERGY_COMFORT.svg", "images/master/BoxImage_ENERGY_COMFORT.png")]
    [InlineData(2, "UCCO2", "icons/treeview/NodeIcon_UCCO2.svg", "images/nodes/NodeImage_UCCO2.png")]
    [InlineData(5, "UNKNOWN", "icons/treeview/NodeIcon_FALLBACK.svg", "images/nodes/NodeImage_FALLBACK.png")]
    public void AssetService_FindsTheShippedPictures(int nodeId, string nodeType, string icon, string image)
    {
        // The app's wwwroot is found by cutting the output folder at "tests/". The folder names
        // use backslashes, as BlazorAppHost passes them.
        var assets = new AssetService(Path.Combine(AppContext.BaseDirectory.Split("tests/")[0], "006_IXRORABlazorApp/src/wwwroot"), "icons\\treeview", "images\\master", "images\\nodes");
        // A node type with no picture of its own, like UNKNOWN, gets the FALLBACK icon and image.
        Assert.EndsWith(icon, assets.GetNodeIcon(nodeId, nodeType, "RF", "ENERGY", "COMFORT", 1));
        Assert.EndsWith(image, assets.GetNodeImage(nodeId, nodeType, "RF", "ENERGY", "COMFORT", 1));
    }
}
