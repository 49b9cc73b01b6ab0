/*
 * One handler, given to the report form as its finish callback, carries the whole flow. The render
 * tree lays out the read-only project details, the form, a spinner while SpinnerMessage is set,
 * and the finish modal. SpinnerMessage is the only render state the handler changes, and the
 * modal's close callback navigates to the start page.
 */
using AppConstants;
using IXRORA.BlazorApp.Components.Controls;
using IXRORA.BlazorApp.Components.Forms;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.DeviceClient;
using IXRORA.Storage;
using IXRORA.Storage.Models;
using IXRORA.Terminal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IXRORA.BlazorApp.Components.Pages;

/// <summary>
/// Ends a visit: the project read-only and the report form. Finishing saves the report, stores the
/// final snapshot, uploads the queue when the cloud is available and shows how the upload went.
/// </summary>
[Route("/report")]
public class ReportPage : LocalizedComponentBase
{
    [Inject]
    private IDeviceClientFactory ClientFactory { get; set; } = null!;

    [Inject]
    private IProjectService ProjectService { get; set; } = null!;

    [Inject]
    private ICacheManager CacheManager { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    private FinishReportModal FinishReportModal { get; set; } = null!;
    private string? SpinnerMessage { get; set; }

    private async Task OnClickFinishIntervention(InterventionReport report)
    {
        // Saved before the device reads, so a read that throws below leaves the report saved but
        // no final snapshot stored and no modal shown.
        ProjectService.SaveReport(report);

        // This is a UI text key, not text: SpinnerComponent looks it up and shows the key itself
        // when the product config has no entry. StateHasChanged requests a render so the spinner
        // is up during the reads.
        SpinnerMessage = "UI_Intervention_CreatingSnapshot";
        StateHasChanged();

        // Read as the service page reads the initial snapshot: a fresh cache, enabled only around
        // the device reads.
        var deviceClient = ClientFactory.CreateClient(ApplicationState.DiscoveredDevice!.ProductId!.Value);
        CacheManager.ClearCache();
        CacheManager.EnableCache();

        var systemInfo = await deviceClient.GetSystemInfoAsync();
        var systemConfig = await deviceClient.GetSystemConfigAsync();
        var allInfoNodes = await deviceClient.GetAllInfoNodesAsync();
        var allConfigNodes = await deviceClient.GetAllConfigNodesAsync();

        CacheManager.DisableCache();

        // ApplicationState.Intervention must be set, since the ! only silences the compiler; the
        // serial, app name, version and product config version are taken from the shared state as
        // they are now.
        ProjectService.StoreFinalSnapshot(
            ApplicationState.Intervention!,
            systemInfo,
            systemConfig,
            allInfoNodes,
            allConfigNodes,
            ApplicationState.NornetixBoxSerial,
            ApplicationState.AppName,
            ApplicationState.AppVersion,
            ApplicationState.ProductConfigVersion);

        // Offline the report stays in the queue; the start page uploads it once the cloud is back.
        UploadStatus uploadStatus = UploadStatus.ONLINE_UPLOAD_SKIPPED;
        // Awaited first because IsCloudAvailable passes straight through to the installer API
        // service's flag.
        await ProjectService.UpdateCloudAvailability();
        if (ApplicationState.IsCloudAvailable)
        {
            // Any exception from the upload is caught and only recorded as ONLINE_UPLOAD_FAILED,
            // so the modal still opens; the exception itself is neither logged nor shown.
            try
            {
                await ProjectService.UploadQueue();
                uploadStatus = UploadStatus.ONLINE_UPLOAD_SUCCESS;
            }
            catch
            {
                uploadStatus = UploadStatus.ONLINE_UPLOAD_FAILED;
            }
        }

        // The spinner disappears on the re-render Blazor runs when this callback's task completes;
        // Open shows the modal with the chosen status.
        SpinnerMessage = null;
        FinishReportModal.Open(uploadStatus);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "projectDetail-wrapper");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "project-info-wrapper");
        builder.OpenComponent<ProjectDetailsForm>(4);
        builder.AddComponentParameter(5, "IsReadOnly", true);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<InterventionReportForm>(6);
        builder.AddComponentParameter(7, "OnClickFinishIntervention", EventCallback.Factory.Create<InterventionReport>(this, OnClickFinishIntervention));
        builder.CloseComponent();

        builder.CloseElement();

        if (SpinnerMessage != null)
        {
            builder.OpenComponent<SpinnerComponent>(8);
            builder.AddComponentParameter(9, "LoadingMessage", SpinnerMessage);
            builder.CloseComponent();
        }

        builder.OpenComponent<FinishReportModal>(10);
        builder.AddComponentParameter(11, "ModalClosed", EventCallback.Factory.Create(this, () => NavigationManager.NavigateTo("/start")));
        // Fills FinishReportModal after the first render; the handler depends on it, which holds
        // because the finish button only exists once the page has rendered.
        builder.AddComponentReferenceCapture(12, modal => FinishReportModal = (FinishReportModal)modal);
        builder.CloseComponent();
    }
}
