using IXRORA.BlazorApp.Components.Controls;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Logging;
using IXRORA.Storage.Models;
using IXRORA.Terminal;
using IXRORA.Terminal.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IXRORA.BlazorApp.Components.Pages;

/// <summary>
/// Shows a spinner until the intervention snapshot is ready, then hands the device client and start
/// data to InterventionView.
/// </summary>
[Route("/service")]
public class ServicePage : ComponentBase
{
    [Inject]
    private ApplicationState AppState { get; set; } = null!;

    [Inject]
    private IDeviceClientFactory ClientFactory { get; set; } = null!;

    [Inject]
    private ITerminalCommandService CommandService { get; set; } = null!;

    [Inject]
    private IProjectService ProjectService { get; set; } = null!;

    [Inject]
    private ICacheManager CacheManager { get; set; } = null!;

    [Inject]
    private DbLogger DbLogger { get; set; } = null!;
    private IDeviceClient DeviceClient { get; set; } = null!;
    private InterventionStartData StartData { get; set; } = null!;
    public string SpinnerMessage { get; set; } = "UI_Intervention_Initializing";

    private Intervention? Intervention
    {
        get => AppState.Intervention;
        set => AppState.Intervention = value;
    }

    /// <summary>
    /// Throws before any device work if no discovered device with a product id exists; any failure
    /// while creating or restoring an intervention is swallowed into AppState.ErrorMessage, leaving
    /// StartData null so the spinner stays.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Set the device client
        if (AppState.DiscoveredDevice?.ProductId is int productId)
        {
            DeviceClient = ClientFactory.CreateClient(productId);
            // The terminal's traffic is kept with the intervention, for the report's terminal log.
            CommandService.Logger = DbLogger;

            // Connect to the device if this page is loaded after clicking refresh or accessing it directly
            if (!CommandService.IsDeviceConnected)
            {
                SpinnerMessage = "Opening Device Connection...";
                await CommandService.OpenDeviceConnectionAsync(AppState.DiscoveredDevice.PortName);
            }
        }
        else
        {
            // This happens when the device is null .. or device product id is null
            throw new InvalidOperationException("Device client can not be initialized without a valid product id!");
        }

        try
        {
            // An intervention without its initial snapshot means a fresh visit, or a retry after
            // the snapshot failed; otherwise the visit is resumed after a refresh or direct
            // navigation.
            if (Intervention?.InitialSnapshot == null)
            {
                await CreateNewIntervention();
            }
            else
            {
                await RestoreIntervention();
            }
        }
        catch
        {
            // A failed device read skips the DisableCache after it, so it is done here.
            CacheManager.DisableCache();
            AppState.ErrorMessage = "Intervention failed. Try again";
        }

        await base.OnInitializedAsync();
    }

    private async Task RestoreIntervention()
    {
        SpinnerMessage = "UI_Intervention_Restoring";
        DbLogger.Intervention = Intervention;
        // Called mid-initialisation so the new spinner message renders before the slow device
        // reads.
        StateHasChanged();

        // Clearing first keeps reads from an earlier snapshot out of this one; the cache is only
        // enabled around the device reads and disabled afterwards.
        CacheManager.ClearCache();
        CacheManager.EnableCache();

        var systemInfo = await DeviceClient.GetSystemInfoAsync();
        var systemConfig = await DeviceClient.GetSystemConfigAsync();
        // Only the root node (id 1) is read when restoring, since the snapshot was stored when the
        // intervention was created.
        var rootInfoNode = await DeviceClient.GetNodeInfoAsync(1);
        var rootConfigNode = await DeviceClient.GetNodeConfigAsync(1);

        CacheManager.DisableCache();

        StartData = new InterventionStartData
        {
            SystemInfo = systemInfo,
            SystemConfig = systemConfig,
            RootInfoNode = rootInfoNode,
            RootConfigNode = rootConfigNode
        };
    }

    private async Task CreateNewIntervention()
    {
        string boxSerial = AppState.NornetixBoxSerial;
        // The intervention is created before the device is read, so a failed read still leaves it
        // set in the shared state; a retry takes the snapshot for that same intervention.
        Intervention ??= ProjectService.CreateIntervention(boxSerial);
        DbLogger.Intervention = Intervention;

        SpinnerMessage = "UI_Intervention_CreatingSnapshot";
        StateHasChanged();

        CacheManager.ClearCache();
        CacheManager.EnableCache();

        var systemInfo = await DeviceClient.GetSystemInfoAsync();
        var systemConfig = await DeviceClient.GetSystemConfigAsync();
        // Unlike restoring, every info and config node is read here because all of them go into
        // the initial snapshot.
        var allInfoNodes = await DeviceClient.GetAllInfoNodesAsync();
        var allConfigNodes = await DeviceClient.GetAllConfigNodesAsync();

        CacheManager.DisableCache();

        ProjectService.StoreInitialSnapshot(
            Intervention,
            systemInfo,
            systemConfig,
            allInfoNodes,
            allConfigNodes,
            AppState.NornetixBoxSerial,
            AppState.AppName,
            AppState.AppVersion,
            AppState.ProductConfigVersion);

        // Ensure that the position changes are (in)/visible
        AppState.Intervention = Intervention;

        StartData = new InterventionStartData
        {
            SystemInfo = systemInfo,
            SystemConfig = systemConfig,
            RootInfoNode = allInfoNodes.Single(node => node.NodeId.Equals(1)),
            RootConfigNode = allConfigNodes.Single(node => node.NodeId.Equals(1))
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // StartData is only assigned after all device reads succeed, so it doubles as the loading
        // flag.
        if (StartData == null)
        {
            builder.OpenComponent<SpinnerComponent>(0);
            builder.AddComponentParameter(1, "LoadingMessage", SpinnerMessage);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<InterventionView>(2);
            builder.AddComponentParameter(3, "DeviceClient", DeviceClient);
            builder.AddComponentParameter(4, "StartData", StartData);
            builder.CloseComponent();
        }
    }
}
