/*
 * Drives a four-panel intervention screen for a device: a node tree, box-level system data, node
 * info and node settings, all fetched through the device client. Each click handler cancels the
 * running load by swapping the cancellation source, clears and enables the cache manager, then
 * runs loaders that cascade from tree to box to node to settings. As each loader finishes, it
 * turns off its panel's loading flag and re-renders. The loaders share the current token, the
 * selected and busy node and the fetched data fields, which BuildRenderTree reads on every render.
 * Cancellation is swallowed, while any other failure sets an error message and drops all spinners.
 */
namespace IXRORA.BlazorApp.Components.Controls;

using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Terminal;
using IXRORA.Storage.Options;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;

using System.Collections.Concurrent;


public class InterventionView : LocalizedComponentBase, IDisposable
{
    /// <summary>
    /// The device client that is used for communication.
    /// </summary>
    [Parameter, EditorRequired]
    public IDeviceClient DeviceClient { get; set; }

    /// <summary>
    /// The data the intervention starts with.
    /// </summary>
    [Parameter, EditorRequired]
    public InterventionStartData StartData { get; set; }

    /// <summary>
    /// Every load path starts with GetNodeTree, so the check of whether a node is still in the tree
    /// always runs against a freshly fetched tree.
    /// </summary>
    [Inject]
    private ITreeBuilder TreeBuilder { get; set; }

    /// <summary>
    /// Each handler clears it, enables it and disables it when finished, so cached entries never
    /// carry over from an earlier run.
    /// </summary>
    [Inject]
    private ICacheManager CacheManager { get; set; }

    private SystemConfig SystemConfig { get; set; }

    private SystemInfo SystemInfo { get; set; }

    private string? BoxName { get; set; }

    private string? BoxSubTypeName { get; set; }

    /// <summary>
    /// Empty defaults mean the settings panel is never handed null actions before the first
    /// settings load.
    /// </summary>
    private IEnumerable<ApiAction> SystemActions { get; set; } = Array.Empty<ApiAction>();

    private IEnumerable<ApiAction> NodeActions { get; set; } = Array.Empty<ApiAction>();

    /// <summary>
    /// CancelFetch replaces this on every user action, and the CancellationToken field mirrors its
    /// current token.
    /// </summary>
    private CancellationTokenSource CancellationTokenSource = new();

    /// <summary>
    /// All four flags start true so the first render shows spinners. The loader that fills a panel
    /// or ResetViews sets its flag to false.
    /// </summary>
    private bool IsNetworkViewLoading = true;

    private bool IsBoxViewLoading = true;

    private bool IsNodeViewLoading = true;

    private bool IsSettingsViewLoading = true;

    /// <summary>
    /// Loaders read this field on each call, so after CancelFetch swaps it, every later call uses
    /// the new token.
    /// </summary>
    private CancellationToken CancellationToken;

    private NodeInfo NodeInfo { get; set; }

    private NodeConfig NodeConfig { get; set; }

    /// <summary>
    /// A new condition is built on each access. A missing parameter interpolates to an empty
    /// string, and a null NodeInfo gives node id 1, so a panel rendered before any node data
    /// arrives still gets a complete condition.
    /// </summary>
    private RuleCondition ApiMatch => new()
    {
        BoxName = BoxName,
        BoxSubTypeName = BoxSubTypeName,
        BoxProductId = this.BoxProductId,
        NodeId = NodeInfo?.NodeId ?? 1,
        NodeType = $"{NodeInfo?.GetApiParameter("General.Type")?.Value}",
        NetworkType = $"{NodeInfo?.GetApiParameter("General.NetworkType")?.Value}"
    };

    private ComponentTreeNode RootNode { get; set; }

    /// <summary>
    /// Set to null while a click is loading, so only BusyNodeId marks a node in the tree during
    /// that time.
    /// </summary>
    private ComponentTreeNode? SelectedNode { get; set; }

    /// <summary>
    /// The node whose click load is running, or null when no click is in progress.
    /// </summary>
    private int? BusyNodeId { get; set; }

    /// <summary>
    /// Both messages are held on ApplicationState rather than in a field of this component.
    /// </summary>
    private string? ErrorMessage
    {
        get => this.ApplicationState.ErrorMessage;
        set => this.ApplicationState.ErrorMessage = value;
    }

    private string? StatusMessage
    {
        get => this.ApplicationState.StatusMessage;
        set => this.ApplicationState.StatusMessage = value;
    }

    private int BoxProductId { get; set; }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        this.ErrorMessage = null;
        this.StatusMessage = null;

        // Box identity comes from the start data rather than a fresh fetch and is not reloaded by
        // any refresh.
        ApiParameter? boxNameParam = this.StartData.SystemInfo.GetApiParameter("General.Board.BoxName");
        ApiParameter? boxSubTypeNameParam = this.StartData.SystemInfo.GetApiParameter("General.Board.BoxSubTypeName");
        ApiParameter? boxProductIdParam = this.StartData.SystemInfo.GetApiParameter("General.Board.ProductIdBox");

        // Interpolation turns a missing parameter into an empty string, not null.
        this.BoxName = $"{boxNameParam?.Value}";
        this.BoxSubTypeName = $"{boxSubTypeNameParam?.Value}";
        // A missing product id converts to 0.
        this.BoxProductId = Convert.ToInt32(boxProductIdParam?.Value);

        this.CacheManager.EnableCache();
        // The first load takes the source's token too, so a click cancels it like any other load.
        this.CancellationToken = this.CancellationTokenSource.Token;

        // These run before the load, so the panels hold the start data until the load replaces
        // it, and keep it where a failure or cancellation stops the load.
        this.SystemInfo = this.StartData.SystemInfo;
        this.SystemConfig = this.StartData.SystemConfig;
        this.NodeInfo = this.StartData.RootInfoNode;
        this.NodeConfig = this.StartData.RootConfigNode;

        try
        {
            // The network flag is cleared here directly because LoadNetworkView is not used on the
            // first load.
            this.RootNode = await this.TreeBuilder.GetNodeTree(this.DeviceClient, this.CancellationToken);
            this.SelectedNode = this.RootNode;

            this.IsNetworkViewLoading = false;

            // SelectedNode is the root at this point, so LoadBoxView loads the root's node id
            // after the system data.
            await this.LoadBoxView();
        }
        catch (OperationCanceledException)
        {
            // NOP
        }
        catch (Exception)
        {
            // ResetViews lets the panels show the start data instead of spinners.
            this.ErrorMessage = "Start intervention failed";
            await this.ResetViews();
        }

        // Unlike the click handlers, which only disable the cache, the first load also clears it
        // on the way out.
        this.CacheManager.ClearCache();
        this.CacheManager.DisableCache();

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// If the current token is already cancelled, this throws to its caller before anything is
    /// cancelled or replaced. Otherwise it cancels the old source, so any pending call that holds
    /// the old token stops, and installs a fresh source and token for the next run.
    /// </summary>
    private async Task CancelFetch()
    {
        this.CancellationToken.ThrowIfCancellationRequested();
        await this.CancellationTokenSource.CancelAsync();
        this.CancellationTokenSource = new CancellationTokenSource();
        this.CancellationToken = this.CancellationTokenSource.Token;
    }

    private async Task OnClickTreeViewNode(ComponentTreeNode treeNode)
    {
        // Kept so a failed load can restore the previous selection.
        ComponentTreeNode lastNode = this.SelectedNode;

        this.BusyNodeId = treeNode.NodeId;
        this.ErrorMessage = null;
        // Cleared while loading so the tree marks only the busy node; a run cancelled by a newer
        // click leaves it cleared for that click to set.
        this.SelectedNode = null;

        // Renders the busy mark before the cancel and fetches begin.
        await InvokeAsync(StateHasChanged);
        await CancelFetch();

        this.CacheManager.ClearCache();
        this.CacheManager.EnableCache();

        try
        {
            // Example: a click on node 5 leaves the box panel showing, spins the node and settings
            // panels and loads only node 5's data. A click on node 1 also reloads the box data.
            this.IsBoxViewLoading = treeNode.NodeId == 1;
            this.IsNodeViewLoading = true;
            this.IsSettingsViewLoading = true;
            // The tree is reloaded without a spinner, so it stays visible with the busy mark while
            // the new tree is fetched.
            await this.LoadNetworkView(false);

            if (treeNode.NodeId == 1)
            {
                await this.LoadBoxView();
            }
            else if (!ITreeBuilder.IsChildNode(this.RootNode, treeNode.NodeId))
            {
                // The clicked node is gone from the refreshed tree, so the load falls back to the
                // root. BusyNodeId is set to 1 because SelectedNode is null, and LoadBoxView picks
                // the busy id first.
                this.BusyNodeId = 1;
                treeNode = this.RootNode;
                await this.LoadBoxView();
            }
            else
            {
                // Loads node data only; the box data is left as it was.
                await this.LoadNodeView(treeNode.NodeId);
            }

            this.SelectedNode = treeNode;
            this.BusyNodeId = null;
        }
        catch (OperationCanceledException)
        {
            // A newer click has set its own busy node; otherwise a refresh took over, which loads
            // the busy node, so the clicked node becomes the selection.
            if (this.BusyNodeId == treeNode.NodeId)
            {
                this.SelectedNode = treeNode;
                this.BusyNodeId = null;
            }
        }
        catch (Exception)
        {
            // Restores the last selection and drops the spinners so the panels keep the data from
            // before the click.
            this.ErrorMessage = $"Failed to fetch node '{treeNode.NodeId}'!";
            this.SelectedNode = lastNode;
            this.BusyNodeId = null;
            await this.ResetViews();
        }

        this.CacheManager.DisableCache();
    }

    /// <summary>
    /// The only refresh that shows the network spinner, since it passes true to LoadNetworkView.
    /// </summary>
    private async Task OnClickRefreshTreeView()
    {
        await this.CancelFetch();

        this.CacheManager.ClearCache();
        this.CacheManager.EnableCache();
        this.ErrorMessage = null;

        try
        {
            this.IsBoxViewLoading = true;
            this.IsNodeViewLoading = true;
            this.IsSettingsViewLoading = true;
            await this.LoadNetworkView(true);

            // A selection that is still in the tree, or node 1, is kept. Only a vanished node
            // falls back to the root.
            if (this.SelectedNode?.NodeId is { } selectedNodeId && selectedNodeId != 1 && !ITreeBuilder.IsChildNode(this.RootNode, selectedNodeId))
            {
                this.SelectedNode = RootNode;
            }

            // Reloads the box data and then the selected node, because BusyNodeId is normally null
            // here.
            await this.LoadBoxView();
        }
        catch (OperationCanceledException)
        {
            // NOP
        }
        catch
        {
            this.ErrorMessage = "Refresh Network Failed!";
            await this.ResetViews();
        }

        this.CacheManager.DisableCache();
    }

    /// <summary>
    /// Does the same work as the tree refresh, except that the tree panel shows no spinner while it
    /// reloads.
    /// </summary>
    private async Task OnClickRefreshSystemView()
    {
        await this.CancelFetch();

        this.CacheManager.ClearCache();
        this.CacheManager.EnableCache();
        this.ErrorMessage = null;

        try
        {
            this.IsBoxViewLoading = true;
            this.IsNodeViewLoading = true;
            this.IsSettingsViewLoading = true;
            await this.LoadNetworkView(false);

            if (this.SelectedNode?.NodeId is { } selectedNodeId && selectedNodeId != 1 && !ITreeBuilder.IsChildNode(this.RootNode, selectedNodeId))
            {
                this.SelectedNode = this.RootNode;
            }

            await this.LoadBoxView();
        }
        catch (OperationCanceledException)
        {
            // NOP
        }
        catch
        {
            this.ErrorMessage = "Refresh System View Failed!";
            await this.ResetViews();
        }

        this.CacheManager.DisableCache();
    }

    /// <summary>
    /// Leaves the box panel visible and reloads the node and settings panels for the current
    /// selection.
    /// </summary>
    private async Task OnClickRefreshNodeInfoView()
    {
        this.ErrorMessage = null;

        await this.CancelFetch();

        this.CacheManager.ClearCache();
        this.CacheManager.EnableCache();

        try
        {
            this.IsNodeViewLoading = true;
            this.IsSettingsViewLoading = true;
            await this.LoadNetworkView(false);

            if (this.SelectedNode?.NodeId is { } selectedNodeId && selectedNodeId != 1 && !ITreeBuilder.IsChildNode(this.RootNode, selectedNodeId))
            {
                // If the selection has vanished, the box data is reloaded as well, since the node
                // panels switch to the root.
                this.SelectedNode = this.RootNode;
                await this.LoadBoxView();
            }
            else
            {
                // A null selection defaults to node 1.
                await this.LoadNodeView(this.SelectedNode?.NodeId ?? 1);
            }
        }
        catch (OperationCanceledException)
        {
            // NOP
        }
        catch
        {
            this.ErrorMessage = "Refresh Node Info Failed!";
            await this.ResetViews();
        }

        this.CacheManager.DisableCache();
    }

    /// <summary>
    /// Spins only the settings panel. The other panels keep showing their data unless the selected
    /// node has vanished.
    /// </summary>
    private async Task OnClickRefreshSettingsView()
    {
        this.ErrorMessage = null;

        await this.CancelFetch();

        this.CacheManager.ClearCache();
        this.CacheManager.EnableCache();

        try
        {
            this.IsSettingsViewLoading = true;
            await this.LoadNetworkView(false);

            if (this.SelectedNode?.NodeId is { } selectedNodeId && selectedNodeId != 1 && !ITreeBuilder.IsChildNode(this.RootNode, selectedNodeId))
            {
                this.SelectedNode = this.RootNode;
                await this.LoadBoxView();
            }
            else
            {
                await this.LoadSettingsView(this.SelectedNode?.NodeId ?? 1);
            }
        }
        catch (OperationCanceledException)
        {
            // NOP
        }
        catch
        {
            this.ErrorMessage = "Refresh Settings Failed!";
            await this.ResetViews();
        }

        this.CacheManager.DisableCache();
    }

    /// <summary>
    /// The first render shows whatever spinner flags the caller set before the tree fetch starts.
    /// </summary>
    private async Task LoadNetworkView(bool isSpinnerEnabled)
    {
        await InvokeAsync(StateHasChanged);

        if (isSpinnerEnabled)
        {
            this.IsNetworkViewLoading = true;
            await InvokeAsync(StateHasChanged);
        }

        // Replacing RootNode is what lets callers test afterwards whether their node still exists.
        this.RootNode = await this.TreeBuilder.GetNodeTree(this.DeviceClient, this.CancellationToken);

        if (isSpinnerEnabled)
        {
            this.IsNetworkViewLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Example: with node 3 selected and no click in progress, this fetches system info and config,
    /// shows the box panel, then loads node 3 and passes on the config it just fetched.
    /// </summary>
    private async Task LoadBoxView()
    {
        this.IsBoxViewLoading = true;
        this.IsNodeViewLoading = true;
        this.IsSettingsViewLoading = true;
        await InvokeAsync(StateHasChanged);

        this.SystemInfo = await this.DeviceClient.GetSystemInfoAsync(null, null, null, this.CancellationToken);

        this.SystemConfig = await this.DeviceClient.GetSystemConfigAsync(null, null, null, this.CancellationToken);

        this.IsBoxViewLoading = false;
        await InvokeAsync(StateHasChanged);

        // During a click the busy id wins, because SelectedNode is null then. During a refresh,
        // the selection is used, and node 1 is used when there is neither.
        await this.LoadNodeView(this.BusyNodeId ?? this.SelectedNode?.NodeId ?? 1, this.SystemConfig);
    }

    /// <summary>
    /// Passes its freshly fetched NodeInfo to LoadSettingsView so the settings step does not fetch
    /// it a second time.
    /// </summary>
    private async Task LoadNodeView(int nodeId, SystemConfig? systemConfig = null)
    {
        this.IsNodeViewLoading = true;
        this.IsSettingsViewLoading = true;
        await InvokeAsync(StateHasChanged);

        this.NodeInfo = await this.DeviceClient.GetNodeInfoAsync(nodeId, null, null, this.CancellationToken);

        this.IsNodeViewLoading = false;
        await InvokeAsync(StateHasChanged);

        await this.LoadSettingsView(nodeId, systemConfig, this.NodeInfo);
    }

    private async Task LoadSettingsView(int nodeId, SystemConfig? systemConfig = null, NodeInfo? nodeInfo = null)
    {
        this.IsSettingsViewLoading = true;
        await InvokeAsync(StateHasChanged);

        this.NodeConfig = await this.DeviceClient.GetNodeConfigAsync(nodeId, null, this.CancellationToken);
        // Node info and system config are fetched again only when the caller supplied none, as in
        // a settings-only refresh.
        this.NodeInfo = nodeInfo ?? await this.DeviceClient.GetNodeInfoAsync(nodeId, null, null, this.CancellationToken);
        this.SystemConfig = systemConfig ?? await this.DeviceClient.GetSystemConfigAsync(null, null, null, this.CancellationToken);

        this.SystemActions = await this.DeviceClient.GetAllSystemActionsAsync(this.CancellationToken);
        this.NodeActions = await this.DeviceClient.GetNodeActionsAsync(nodeId, this.CancellationToken);

        this.IsSettingsViewLoading = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Turns off every spinner so each panel shows its last data after a failure.
    /// </summary>
    private async Task ResetViews()
    {
        IsNetworkViewLoading = false;
        IsBoxViewLoading = false;
        IsNodeViewLoading = false;
        IsSettingsViewLoading = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Lays out four cards in a fixed order: tree, system, node info and settings. Each card
        // shows a spinner while its flag is set and its panel otherwise. Sequence numbers stay
        // fixed for each position so the renderer can diff the output between renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "intervention-grid");
        builder.AddAttribute(2, "b-z7f4xxu86d");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "intervention-card");
        builder.AddAttribute(5, "b-z7f4xxu86d");
        // While the tree panel shows a spinner, no tree is rendered, so the tree's click and
        // refresh callbacks are unavailable until the load finishes.
        if (this.IsNetworkViewLoading)
        {
            builder.OpenComponent<SpinnerComponent>(6);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<ComponentTreeView>(7);
            builder.AddComponentParameter(8, "RootNode", this.RootNode);
            builder.AddComponentParameter(9, "BoxName", this.BoxName);
            builder.AddComponentParameter(10, "BoxSubTypeName", this.BoxSubTypeName);
            builder.AddComponentParameter(11, "SelectedNodeId", this.SelectedNode?.NodeId);
            builder.AddComponentParameter(12, "BusyNodeId", this.BusyNodeId);
            // With this component as receiver, this component re-renders after each handler
            // completes.
            builder.AddComponentParameter(13, "OnClickNode", EventCallback.Factory.Create<ComponentTreeNode>(this, this.OnClickTreeViewNode));
            builder.AddComponentParameter(14, "OnClickRefresh", EventCallback.Factory.Create(this, this.OnClickRefreshTreeView));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(15, "\r\n\r\n    ");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "intervention-card");
        builder.AddAttribute(18, "b-z7f4xxu86d");
        if (this.IsBoxViewLoading)
        {
            builder.OpenComponent<SpinnerComponent>(19);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SystemView>(20);
            builder.AddComponentParameter(21, "SystemInfo", this.SystemInfo);
            builder.AddComponentParameter(22, "SystemConfig", this.SystemConfig);
            // ApiMatch is rebuilt on each render from the current box and node data, and each
            // panel that takes it gets its own instance.
            builder.AddComponentParameter(23, "ApiMatch", this.ApiMatch);
            builder.AddComponentParameter(24, "OnClickRefresh", EventCallback.Factory.Create(this, this.OnClickRefreshSystemView));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(25, "\r\n\r\n    ");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "intervention-card");
        builder.AddAttribute(28, "b-z7f4xxu86d");
        if (this.IsNodeViewLoading)
        {
            builder.OpenComponent<SpinnerComponent>(29);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<NodeInfoView>(30);
            builder.AddComponentParameter(31, "NodeInfo", this.NodeInfo);
            builder.AddComponentParameter(32, "ApiMatch", this.ApiMatch);
            builder.AddComponentParameter(33, "OnClickRefresh", EventCallback.Factory.Create(this, this.OnClickRefreshNodeInfoView));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(34, "\r\n\r\n    ");

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "intervention-card");
        builder.AddAttribute(37, "b-z7f4xxu86d");
        if (this.IsSettingsViewLoading)
        {
            builder.OpenComponent<SpinnerComponent>(38);
            builder.CloseComponent();
        }
        else
        {
            // The settings panel gets the device client itself, in addition to the loaded data.
            builder.OpenComponent<SettingsView>(39);
            builder.AddComponentParameter(40, "DeviceClient", this.DeviceClient);
            builder.AddComponentParameter(41, "NodeInfo", this.NodeInfo);
            builder.AddComponentParameter(42, "SystemConfig", this.SystemConfig);
            builder.AddComponentParameter(43, "NodeConfig", this.NodeConfig);
            builder.AddComponentParameter(44, "SystemActions", this.SystemActions);
            builder.AddComponentParameter(45, "NodeActions", this.NodeActions);
            builder.AddComponentParameter(46, "ApiMatch", this.ApiMatch);
            builder.AddComponentParameter(47, "OnClickRefresh", EventCallback.Factory.Create(this, this.OnClickRefreshSettingsView));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
