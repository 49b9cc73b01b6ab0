/*
 * Serves the /start screen: it closes the device connection, resets the shared application state
 * and runs three steps in order before the box serial form is shown. The product config is updated
 * only while IsProductConfigUpdateChecked is unset and the cloud is reachable. Queued reports are
 * then uploaded, with a spinner that counts progress through the ReportUploaded event. Last, an
 * update modal is opened when a newer app version is available. The spinner stays until the queue
 * step sets IsLoadingFinished; the event handler is attached on init and removed in Dispose.
 */
using IXRORA.BlazorApp.Components.Controls;
using IXRORA.BlazorApp.Components.Forms;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Common;
using IXRORA.Storage;
using IXRORA.Storage.Logging;
using IXRORA.Storage.Models;
using IXRORA.Terminal.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IXRORA.BlazorApp.Components.Pages;

[Route("/start")]
[StreamRendering]
public class StartPage : LocalizedComponentBase, IDisposable
{
    [Inject]
    private ITerminalCommandService TerminalCommandService { get; set; } = null!;

    [Inject]
    private IProjectService ProjectService { get; set; } = null!;

    [Inject]
    private DbLogger DbLogger { get; set; } = null!;

    private UpdateAvailableModal? UpdateModal { get; set; } = null;
    private Revision? NewAppVersion { get; set; }
    private bool IsLoadingFinished { get; set; } = false;
    /// <summary>
    /// Queue size before any upload, used as the total in the spinner message and as the base for
    /// counting finished reports.
    /// </summary>
    private int _uploadStartCount = 0;

    private string? SpinnerMessage { get; set; } = null;

    /// <summary>
    /// Read live from the service, so it shrinks as reports leave the queue.
    /// </summary>
    private int QueueCount => ProjectService.ReportQueueCount;

    protected override async Task OnInitializedAsync()
    {
        ProjectService.ReportUploaded += ProjectService_ReportUploaded;

        TerminalCommandService.CloseDeviceConnection();
        ApplicationState.Reset();
        // The visit is over: the terminal log belongs to no intervention until the next one.
        DbLogger.Intervention = null;

        // Taken before HandleReportQueue uploads anything, so the total shown stays fixed while
        // the queue drains.
        _uploadStartCount = ProjectService.ReportQueueCount;

        await HandleProductConfigUpdate();

        await HandleReportQueue();

        await HandleToolUpdate();

        // Set even when the update was skipped or threw, so the state carries the config version
        // currently loaded.
        ApplicationState.ProductConfigVersion = ProductConfigService.ConfigVersion;

        await base.OnInitializedAsync();
    }

    private void ProjectService_ReportUploaded(InterventionReport report)
    {
        // The index is the start count minus the current queue size plus one: with 3 queued at
        // start and 2 left, it shows 2 of 3.
        SpinnerMessage = string.Format(GetLocalizedUiElement("UI_StartScreen_Uploading_Intervention", "Uploading Intervention"), _uploadStartCount - QueueCount + 1, _uploadStartCount);
        StateHasChanged();
    }

    private async Task HandleProductConfigUpdate()
    {
        if (ApplicationState.IsCloudAvailable && !ApplicationState.IsProductConfigUpdateChecked)
        {
            SpinnerMessage = GetLocalizedUiElement("UI_StartScreen_Updating_ProductConfig", "Updating Product Config");
            StateHasChanged();

            try
            {
                await ProductConfigService.UpdateProductConfig();
                ApplicationState.ProductConfigVersion = ProductConfigService.ConfigVersion;
            }
            catch (Exception)
            {
                ApplicationState.ErrorMessage = "Failed to update the product config!";
            }
            // Set after a failure too, so the update is not tried again while this flag holds.
            ApplicationState.IsProductConfigUpdateChecked = true;
        }
    }

    private async Task HandleReportQueue()
    {
        // The earlier product config step used the availability from before this refresh.
        await ProjectService.UpdateCloudAvailability();

        if (ApplicationState.IsCloudAvailable)
        {
            if (QueueCount > 0)
            {
                IsLoadingFinished = false;
                SpinnerMessage = string.Format(GetLocalizedUiElement("UI_StartScreen_Uploading_Intervention", "Uploading Intervention"), 1, _uploadStartCount);
                StateHasChanged();

                try
                {
                    await ProjectService.UploadQueue();
                }
                catch
                {
                    ApplicationState.ErrorMessage = "Failed to upload the reports in queue!";
                }
            }
        }

        // Reached on every path, including no cloud or a failed upload, so the form always
        // replaces the spinner.
        IsLoadingFinished = true;
    }

    private async Task HandleToolUpdate()
    {
        var newAppVersion = ProductConfigService.LatestAvailableAppVersion;
        // With no newer version published it falls back to the running revision, so the modal may
        // still render; only IsUpdateAvailable decides whether it opens.
        NewAppVersion = newAppVersion != null ? new Revision(newAppVersion) : ApplicationState.AppRevision;
        StateHasChanged();

        if (!ApplicationState.IsToolUpdateChecked && NewAppVersion != null && ProductConfigService.IsUpdateAvailable(ApplicationState.AppRevision))
        {
            // Yields so the render queued by StateHasChanged above creates the modal and captures
            // its reference before Open.
            await Task.Yield();
            UpdateModal!.Open();
        }

        ApplicationState.IsToolUpdateChecked = true;
    }

    /// <summary>
    /// Unsubscribes so the service stops calling StateHasChanged on this page once it is gone.
    /// </summary>
    public new void Dispose()
    {
        ProjectService.ReportUploaded -= ProjectService_ReportUploaded;

        base.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsLoadingFinished)
        {
            builder.OpenComponent<SpinnerComponent>(0);
            builder.AddComponentParameter(1, "LoadingMessage", SpinnerMessage);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<BoxSerialNumberForm>(2);
            builder.CloseComponent();
        }

        if (NewAppVersion != null)
        {
            builder.OpenComponent<UpdateAvailableModal>(3);
            builder.AddComponentParameter(4, "NewVersion", NewAppVersion);
            // This capture sets the UpdateModal reference that HandleToolUpdate opens; it exists
            // only after a render with NewAppVersion set.
            builder.AddComponentReferenceCapture(5, modal => UpdateModal = (UpdateAvailableModal)modal);
            builder.CloseComponent();
        }
    }
}
