/*
 * Drives the service page and its intervention views in bUnit against a simulator process reached
 * over a serial by-id link, checking both the rendered markup and the command lines the simulator
 * prints on its standard output. ViewUnit starts that process once for the whole class through
 * xUnit's class fixture, and every test shares it; the hung-unit test also starts processes on a
 * link name of its own. OpenServicePage stores a project, discovers the device and renders the
 * page the way the app leads up to it, and ClickNode waits until a chosen node has finished
 * loading, so most tests call these before acting. Work on the simulator side is judged by noting
 * Received's count before an action and looking only at the lines after that mark.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using IXRORA.BlazorApp.Components.Controls;
using IXRORA.BlazorApp.Components.Pages;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Helper;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Models;
using IXRORA.Terminal;
using IXRORA.Terminal.Models;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.BlazorApp.Tests;

/// <summary>
/// The unit stand-in (stubs/DeviceSimulator) on a by-id link of these tests' own.
/// </summary>
public sealed class ViewUnit : IDisposable
{
    /// <summary>
    /// Each class uses its own link name, so one simulator's link file, which Dispose deletes,
    /// never clashes with another's.
    /// </summary>
    public const string LinkName = "usb-IXRORA_Ventilation_Unit_ViewTests-if00-port0";
    private readonly string _link;
    /// <summary>
    /// The simulator runs as a child dotnet process; its output lines arrive on the process's
    /// reader thread, which is why Received is a concurrent queue.
    /// </summary>
    private readonly Process _unit;

    /// <summary>The command lines the unit received.</summary>
    public ConcurrentQueue<string> Received { get; } = new();

    /// <summary>
    /// xUnit builds the class fixture through this parameterless constructor, so the shared
    /// instance always uses LinkName.
    /// </summary>
    public ViewUnit() : this(LinkName)
    {
    }

    /// <summary>A unit on a link of its own.</summary>
    internal ViewUnit(string linkName)
    {
        _link = "/dev/serial/by-id/" + linkName;
        // RepoRoot must appear exactly once among the assembly's metadata attributes; Single
        // throws otherwise, failing the fixture before any process starts.
        string repoRoot = typeof(ViewUnit).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "RepoRoot").Value!;
        // The simulator must already be built into its Debug output, since nothing here builds it.
        string simulator = Path.Combine(repoRoot, "stubs", "DeviceSimulator", "bin", "Debug", "net10.0", "DeviceSimulator.dll");
        _unit = new Process { StartInfo = new ProcessStartInfo("dotnet") { ArgumentList = { simulator, _link }, RedirectStandardOutput = true } };
        // Process raises a null Data when the stream closes; it is queued as an empty string so
        // the queue never holds null.
        _unit.OutputDataReceived += (_, line) => Received.Enqueue(line.Data ?? "");
        _unit.Start();
        _unit.BeginOutputReadLine();
        // Startup counts as done once any output line names the link path; after 20 seconds
        // without one the assert fails the constructor.
        Assert.True(SpinWait.SpinUntil(() => Received.Any(line => line.Contains(_link)), 20000), "The unit stand-in did not start");
    }

    /// <summary>The unit stops answering, as one that hangs (SIGSTOP).</summary>
    public void Hang() => kill(_unit.Id, 19);

    /// <summary>
    /// Hang relies on libc's kill, so it needs a platform where that library resolves.
    /// </summary>
    [DllImport("libc")]
    private static extern int kill(int pid, int signal);

    /// <summary>
    /// Kill and WaitForExit come first so the process is gone before its link file is removed.
    /// </summary>
    public void Dispose()
    {
        _unit.Kill();
        _unit.WaitForExit();
        File.Delete(_link);
    }
}

/// <summary>
/// The one ViewUnit is shared by every test here, so tests note Received's count before acting
/// instead of expecting an empty queue.
/// </summary>
public class DeviceViewTests : AppTestContext, IClassFixture<ViewUnit>
{
    private const string BoxSerial = "P102030-251105-017";
    /// <summary>
    /// Upper bound for each wait on the page or the simulator; the waits return as soon as their
    /// condition holds.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
    private readonly ViewUnit unit;

    public DeviceViewTests(ViewUnit unit)
    {
        this.unit = unit;
    }

    /// <summary>
    /// Each access asks the factory for a fresh client, which tests use to read values from the
    /// unit independently of the page's own views.
    /// </summary>
    private IDeviceClient Client => Services.GetRequiredService<IDeviceClientFactory>().CreateClient(17000);

    /// <summary>
    /// Finds the unit on this class's own port, as the connect page does, and opens the service page
    /// for a stored project, as the project page leaves it.
    /// </summary>
    private async Task<IRenderedComponent<ServicePage>> OpenServicePage()
    {
        // The project carries the same serial as AppState, so the two match as the project page
        // would leave them.
        AppState.NornetixBoxSerial = BoxSerial;
        Services.GetRequiredService<IProjectService>().StoreProject(new ProjectDetails { ProjectReference = "Ref", Street = "Main", HouseNumber = "1", PostalCode = "1000", City = "Brussels", Country = "BE", NornetixBoxSerialNumber = BoxSerial });
        // Discovery is limited to this class's single link name, so the page connects to the
        // shared simulator and no other.
        AppState.DiscoveredDevice = await Services.GetRequiredService<ITerminalDeviceDiscoveryService>().DiscoverDeviceAsync(BoxSerial, [ViewUnit.LinkName], CancellationToken.None);
        var cut = Render<ServicePage>();
        // The first settings card marks the page as loaded with its intervention started; callers
        // act only after it.
        cut.WaitForElement(".nodesettings-card", Wait);
        return cut;
    }

    private static void ClickNode<T>(IRenderedComponent<T> cut, int nodeId) where T : Microsoft.AspNetCore.Components.IComponent
    {
        // Node labels carry the id in parentheses; Single throws if none or several match.
        cut.FindAll(".nodeContent").Single(node => node.TextContent.Contains($"({nodeId})")).Click();
        // The node is marked busy while it loads, selected once its cards are in.
        cut.WaitForAssertion(() => Assert.Contains($"({nodeId})", cut.Find("li:not([disabled]) > .nodeContent.selected").TextContent), Wait);
        // Waits again for the cards, which render anew after the selection.
        cut.WaitForElement(".nodesettings-card", Wait);
    }

    [Fact]
    public async Task ServicePage_StoresTheInitialSnapshot_AndRestoresTheVisitAfterARefresh()
    {
        var cut = await OpenServicePage();

        var intervention = AppState.Intervention!;
        // The snapshot is stored as JSON text; its system info, four node infos with ids 1 to 4
        // and four node configs are checked.
        using var snapshot = JsonDocument.Parse(intervention.InitialSnapshot!);
        Assert.Equal(BoxSerial, snapshot.RootElement.GetProperty("systemInfo").GetProperty("boxSerial").GetString());
        // Order sorts the ids, so the order of nodes inside the snapshot does not matter.
        Assert.Equal([1, 2, 3, 4], snapshot.RootElement.GetProperty("nodeInfos").EnumerateArray().Select(node => node.GetProperty("nodeId").GetInt32()).Order());
        Assert.Equal(4, snapshot.RootElement.GetProperty("nodeConfigs").GetArrayLength());
        // A fresh context reads the stored row, showing the snapshot reached the database and is
        // not only held in memory.
        using (var db = Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext())
            Assert.Equal(intervention.InitialSnapshot, db.Interventions.Find(intervention.Id)?.InitialSnapshot);

        // A refresh finds the port closed and the visit under way: it reconnects and resumes it.
        var commandService = Services.GetRequiredService<ITerminalCommandService>();
        // Closing the connection and disposing the component mimic a page reload; the next render
        // must reconnect on its own.
        commandService.CloseDeviceConnection();
        cut.Dispose();
        Render<ServicePage>().WaitForElement(".nodesettings-card", Wait);

        Assert.True(commandService.IsDeviceConnected);
        // Same instance, not merely equal: the resumed visit keeps its intervention rather than
        // creating a new one.
        Assert.Same(intervention, AppState.Intervention);
        Assert.Null(AppState.ErrorMessage);
    }

    [Fact]
    public async Task InterventionView_ShowsTreeBoxNodeAndSettings_RefreshRereadsTheUnit()
    {
        var cut = await OpenServicePage();

        // Component tree: every node with its icon; the box has a warning, the valve an error.
        var nodes = cut.FindAll(".nodeContent");
        // The simulator reports four nodes, one tree entry each.
        Assert.Equal(4, nodes.Count);
        Assert.All(nodes, node => Assert.False(string.IsNullOrEmpty(node.QuerySelector("img")!.GetAttribute("src"))));
        // Status returns the src of a node's titled status icon, or an empty string when it has
        // none, as node 2 here.
        string Status(int nodeId) => nodes.Single(node => node.TextContent.Contains($"({nodeId})")).QuerySelector(".node-status-icon img[title]")?.GetAttribute("src") ?? "";
        Assert.Equal(("icons/Warning.svg", "", "icons/Error.svg"), (Status(1), Status(2), Status(4)));

        // Box info: image, description, the unit's errors and parameters.
        var box = cut.FindComponent<SystemView>();
        Assert.StartsWith("images/master/", box.Find(".info-image img").GetAttribute("src"));
        // Errors of other nodes show up in the box view tagged with their node id.
        Assert.Contains("[Node 4] E0323.05", box.Markup);
        Assert.Contains("COMFORT", box.Markup);
        Assert.Contains("21.5", box.Markup);
        // Taken before the refresh and checked at the end, so the description first shown is a
        // real value.
        string boxDescription = box.FindAll(".info-table td")[0].TextContent;

        // Node info and settings follow the node chosen in the tree.
        ClickNode(cut, 2);
        Assert.Contains("650", cut.FindComponent<NodeInfoView>().Markup);
        Assert.Contains("CO2 setpoint", cut.FindComponent<SettingsView>().Markup);
        // System actions are not shown while node 2 is selected.
        Assert.Empty(cut.FindComponents<SystemActionsView>());

        // The count marks where to start, so only lines sent after the refresh are searched.
        int received = unit.Received.Count;
        await cut.Find(".treeview-refresh").ClickAsync(new MouseEventArgs());
        // A new line starting with network shows the refresh went back to the unit rather than
        // redrawing held data.
        cut.WaitForAssertion(() => Assert.Contains(unit.Received.Skip(received), line => line.StartsWith("network")), Wait);
        cut.WaitForElement(".nodesettings-card", Wait);
        Assert.Equal(4, cut.FindAll(".nodeContent").Count);
        Assert.Null(AppState.ErrorMessage);
        Assert.NotEqual("n/a", boxDescription);
    }

    /// <summary>
    /// Each row gives the node, the parameter, the amount added to its current value, the key
    /// pressed and whether the unit should end up with the new value; Enter and NumpadEnter commit,
    /// Escape cancels, and adding 5000 is expected to fall outside the range and be refused.
    /// </summary>
    [Theory]
    [InlineData(1, "Ventilation.Ctrl.FlowLvlMan1", 5, "Enter", true)]
    [InlineData(1, "Ventilation.Ctrl.FlowLvlMan1", 5, "Escape", false)]
    [InlineData(1, "Ventilation.Ctrl.FlowLvlMan1", 5000, "Enter", false)]
    [InlineData(2, "Sensor.Co2SetPoint", 50, "NumpadEnter", true)]
    public async Task ConfigParameterView_SavesAValidEditToTheUnit_CancelAndOutOfRangeLeaveIt(int nodeId, string apiBody, long step, string key, bool saved)
    {
        var cut = await OpenServicePage();
        if (nodeId != 1)
            ClickNode(cut, nodeId);
        // Node 1's parameters are read from the system config, the others from that node's config,
        // both straight from the unit rather than from the page.
        async Task<long> UnitValue() => Convert.ToInt64(nodeId == 1
            ? (await Client.GetSystemConfigAsync()).GetApiParameter(apiBody)!.Value
            : (await Client.GetNodeConfigAsync(nodeId)).GetApiParameter(apiBody)!.Value);
        long before = await UnitValue();
        var row = cut.FindComponents<ConfigParameterView>().Single(view => view.Instance.LocalizedParameter.ApiBody == apiBody);

        row.Find("img[title='Edit value']").Click();
        // Example: a unit value of 2 with step 5 types 7; the saved rows expect 7 afterwards, the
        // others keep 2.
        row.Find("input").Input((before + step).ToString());
        row.Find("input").KeyDown(new KeyboardEventArgs { Code = key });

        long expected = saved ? before + step : before;
        // Only a save sets a status message; cancel and refusal are checked by the value alone.
        if (saved)
            cut.WaitForAssertion(() => Assert.StartsWith(nodeId == 1 ? "System config updated" : "Node config updated", AppState.StatusMessage), Wait);
        row.WaitForAssertion(() => Assert.Equal(expected.ToString(), row.Find(".param-input").TextContent.Trim()), Wait);
        // The editor closes in every case, leaving no input in the row.
        Assert.Empty(row.FindAll("input"));
        Assert.Equal(expected, await UnitValue());
        Assert.Null(AppState.ErrorMessage);
    }

    [Fact]
    public async Task ActionViews_RebootTheBox_AndIdentifyAndRebootANode()
    {
        var cut = await OpenServicePage();
        var commandService = Services.GetRequiredService<ITerminalCommandService>();
        // Node 2's boot counter before any action; the end checks it rose by exactly one.
        long boots = Convert.ToInt64((await Client.GetNodeInfoAsync(2)).GetApiParameter("General.BootCtr")!.Value);
        int received = unit.Received.Count;

        // Found and clicked in one dispatch: the page may still re-render in between.
        await cut.InvokeAsync(() => cut.FindAll(".nodesettings-action-button").Single(button => button.TextContent == "Restart box").ClickAsync(new MouseEventArgs()));
        Assert.Equal("System Action 'RebootBox' executed successfully", AppState.StatusMessage);
        Assert.True(commandService.IsDeviceConnected);

        ClickNode(cut, 2);
        foreach (string action in new[] { "Identify on", "Identify off", "Restart component" })
        {
            await cut.InvokeAsync(() => cut.FindAll(".nodesettings-action-button").Single(button => button.TextContent == action).ClickAsync(new MouseEventArgs()));
            Assert.Null(AppState.ErrorMessage);
        }

        // Filtered to the action commands, the lines after the mark must be exactly these four in
        // this order, one per click.
        Assert.Equal(["reset", "nodeshow 2 1", "nodeshow 2 0", "nodereset 2"], unit.Received.Skip(received).Where(line => line.Split(' ')[0] is "nodeshow" or "nodereset" or "reset"));
        Assert.Equal(boots + 1, (await Client.GetNodeInfoAsync(2)).GetApiParameter("General.BootCtr")?.Value);
    }

    [Fact]
    public async Task ServicePage_AUnitThatStopsAnswering_LeavesTheCacheOff_AndARetryTakesTheSnapshot()
    {
        // A link of its own, so the hung simulators never touch the shared one.
        const string linkName = "usb-IXRORA_Ventilation_Unit_Hung-if00-port0";
        // The cache is checked after each failed pass; the page opened and disposed next leaves an
        // intervention in AppState for the first, resumed pass.
        var cache = Services.GetRequiredService<ICacheManager>();
        (await OpenServicePage()).Dispose();

        // A refresh resumes the visit; a new visit creates an intervention; both read the unit.
        foreach (bool resumed in new[] { true, false })
        {
            // Clearing the intervention makes the second pass a new visit, which creates one.
            if (!resumed)
                AppState.Intervention = null;
            AppState.ErrorMessage = null;
            // Disposed at the end of each pass, which kills the stopped process and deletes its
            // link.
            using var hung = new ViewUnit(linkName);
            AppState.DiscoveredDevice = await Services.GetRequiredService<ITerminalDeviceDiscoveryService>().DiscoverDeviceAsync(BoxSerial, [linkName], CancellationToken.None);
            // Discovery happens before the hang, so the page finds the device but gets no answers
            // when it reads.
            hung.Hang();

            Render<ServicePage>().WaitForAssertion(() => Assert.Equal("Intervention failed. Try again", AppState.ErrorMessage), Wait);
            Assert.False(cache.IsEnabled);
            // The connection to the hung unit is closed so the next pass and the retry open a
            // fresh one.
            Services.GetRequiredService<ITerminalCommandService>().CloseDeviceConnection();
        }

        // Connecting again to the unit plugged in takes the snapshot for that same visit.
        var intervention = AppState.Intervention!;
        // Reconnecting to the shared, answering simulator resumes that visit and stores its
        // snapshot.
        await OpenServicePage();
        Assert.Same(intervention, AppState.Intervention);
        Assert.NotNull(intervention.InitialSnapshot);
    }

    /// <summary>
    /// The intervention view on the unit's data, as the service page hands it over.
    /// </summary>
    private async Task<IRenderedComponent<InterventionView>> RenderInterventionView(bool disconnected = false)
    {
        var commandService = Services.GetRequiredService<ITerminalCommandService>();
        // Connects directly, skipping discovery and the service page.
        await commandService.OpenDeviceConnectionAsync("/dev/serial/by-id/" + ViewUnit.LinkName);
        // System info and config plus node 1's info and config are read up front, as the service
        // page would pass them.
        var startData = new InterventionStartData { SystemInfo = await Client.GetSystemInfoAsync(), SystemConfig = await Client.GetSystemConfigAsync(), RootInfoNode = await Client.GetNodeInfoAsync(1), RootConfigNode = await Client.GetNodeConfigAsync(1) };
        // Closing after the reads leaves the view's own first load without a connection while the
        // start data is already in hand.
        if (disconnected)
            commandService.CloseDeviceConnection();
        return Render<InterventionView>(p => p.Add(v => v.DeviceClient, Client).Add(v => v.StartData, startData));
    }

    [Fact]
    public async Task InterventionView_AFailedFirstLoad_ShowsTheStartDataWithTheError()
    {
        var cut = await RenderInterventionView(disconnected: true);

        // The spinner going away marks the first load as over, here by failing.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponents<SpinnerComponent>()), Wait);
        Assert.Equal("Start intervention failed", AppState.ErrorMessage);
        // The start data stays on screen despite the error, with node 1 shown.
        Assert.Contains("COMFORT", cut.FindComponent<SystemView>().Markup);
        Assert.Equal(1, cut.FindComponent<NodeInfoView>().Instance.NodeInfo.NodeId);
    }

    [Fact]
    public async Task InterventionView_ANodeClickedDuringTheFirstLoad_StopsThatLoad()
    {
        var cut = await RenderInterventionView();
        // Waits only for the tree, so the click lands while the first load may still be running.
        cut.WaitForElement(".nodeContent", Wait);

        ClickNode(cut, 2);
        // Once the node is in, nothing reads the unit any more.
        int received = unit.Received.Count;
        // With no new lines after 1.5 seconds, no reading from the unit is left running.
        await Task.Delay(1500);

        Assert.Equal(received, unit.Received.Count);
        Assert.Equal(2, cut.FindComponent<NodeInfoView>().Instance.NodeInfo.NodeId);
    }

    [Fact]
    public async Task InterventionView_ARefreshWhileANodeLoads_SelectsThatNode()
    {
        var cut = await OpenServicePage();

        // The box is refreshed while node 2 loads: both clicks in one dispatch, so the refresh
        // comes before node 2's first answer from the unit.
        await cut.InvokeAsync(() =>
        {
            cut.FindAll(".nodeContent").Single(node => node.TextContent.Contains("(2)")).Click();
            cut.FindComponent<SystemView>().Find(".info-refresh").Click();
        });

        cut.WaitForAssertion(() => Assert.Contains("(2)", cut.Find("li:not([disabled]) > .nodeContent.selected").TextContent), Wait);
        cut.WaitForElement(".nodesettings-card", Wait);
        // A node-info refresh afterwards must also stay on node 2.
        await cut.InvokeAsync(() => cut.FindComponent<NodeInfoView>().Find(".nodeinfo-refresh").Click());
        cut.WaitForElement(".nodesettings-card", Wait);
        Assert.Equal(2, cut.FindComponent<NodeInfoView>().Instance.NodeInfo.NodeId);
    }
}
