/*
 * Page at /connect that finds a device by the serial stored in ApplicationState.NornetixBoxSerial,
 * which BoxSerialNumberForm sets. The serial is shown in a disabled input, so submitting uses that
 * stored value. Submit discovers the device under a 30-second token and rejects a missing device,
 * a missing product ID or an unsupported one. Otherwise it stores the device in ApplicationState
 * and navigates to /service. Error text lives in ApplicationState, and IsConnecting swaps the
 * whole page for a spinner while discovery runs.
 */
using IXRORA.Authentication;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.DeviceClient.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using System.ComponentModel.DataAnnotations;
using IXRORA.BlazorApp.Services;
using IXRORA.BlazorApp.Components.Shared;

namespace IXRORA.BlazorApp.Components.Forms
{
    [Route("/connect")]
    public class DeviceDiscoveryForm : LocalizedComponentBase
    {
        private const string CssScope = "b-3ho2n9743t";

        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private ITerminalDeviceDiscoveryService DiscoveryService { get; set; } = null!;
        private string LabelName { get; set; } = null!;
        private Models.BoxSerialUserInput DeviceSearch { get; set; } = new();
        /// <summary>
        /// While true, BuildRenderTree emits only the spinner. Submit sets it before its first
        /// await, so Blazor shows the spinner during discovery.
        /// </summary>
        private bool IsConnecting = false;
        /// <summary>
        /// Reads and writes ApplicationState.ErrorMessage, so messages set here and those set on
        /// ApplicationState directly are the same value.
        /// </summary>
        private string? ErrorMessage
        {
            get { return ApplicationState.ErrorMessage; }
            set { ApplicationState.ErrorMessage = value; }
        }
        private string? StatusMessage
        {
            get => ApplicationState.StatusMessage;
            set => ApplicationState.StatusMessage = value;
        }

        protected override void OnInitialized()
        {
            // Copies the serial once at initialization. Later changes to
            // ApplicationState.NornetixBoxSerial are not picked up by this instance.
            DeviceSearch.SerialNumber = ApplicationState.NornetixBoxSerial;
            base.OnInitialized();
        }

        protected override void OnParametersSet()
        {
            var projectDetailsForm = GetFormLocalization("ProjectDetails");
            LabelName = projectDetailsForm.FormFields["NornetixBoxSerialNumber"];
        }

        private async Task Submit()
        {
            var serialNumber = DeviceSearch!.SerialNumber;
            IsConnecting = true;
            // Clears the previous error and device before searching, so a failed attempt never
            // leaves an older device in ApplicationState.
            ErrorMessage = null;
            ApplicationState.DiscoveredDevice = null;
            // The token times out after 30000 ms (30 seconds). The using declaration disposes the
            // source when Submit returns.
            using var discoveryTokenSource = new CancellationTokenSource(30000);
            CancellationToken discoveryToken = discoveryTokenSource.Token;
            try
            {
                var device = await DiscoveryService!.DiscoverDeviceAsync(serialNumber, discoveryToken);
                // Reset right after the await and before the result checks, so each early return
                // below renders the form with its error instead of the spinner.
                IsConnecting = false;

                if (device is null)
                {
                    // Writes ApplicationState directly, which is the same storage the ErrorMessage
                    // property uses.
                    ApplicationState.ErrorMessage = "No device found!";
                    return;
                }

                if (device.ProductId is null)
                {
                    ErrorMessage = "Failed to determine the product ID of detected device!";
                    return;
                }
                // The cast is valid because a null ProductId has already returned above.
                if (ProductConfigService.IsSupportedProductId((int)device.ProductId) is false)
                {
                    ErrorMessage = $"Detected product ID '{device.ProductId}' is not supported!";
                    return;
                }
                ApplicationState.DiscoveredDevice = device;
                NavigationManager.NavigateTo("/service", false, false);
            }
            catch {
                ApplicationState.ErrorMessage = "Discovery Failed!";
                IsConnecting = false;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The spinner replaces the whole card. Its sequence numbers 0 and 1 are kept distinct
            // from the form's, which start at 2.
            if (IsConnecting)
            {
                builder.OpenComponent<SpinnerComponent>(0);
                builder.AddComponentParameter(1, "LoadingMessage", GetLocalizedUiElement("UI_Connect_DeviceConnecting", "Device Connecting"));
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-container");
            builder.AddAttribute(4, CssScope);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "connect-card");
            builder.AddAttribute(7, CssScope);

            builder.OpenElement(8, "h2");
            builder.AddAttribute(9, "class", "connect-title");
            builder.AddAttribute(10, CssScope);
            builder.AddContent(11, GetLocalizedUiElement("UI_Connect_Title", "Connect"));
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n            ");

            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "connect-instructions");
            builder.AddAttribute(15, CssScope);
            builder.AddContent(16, GetLocalizedUiElement("UI_Connect_Instructions_Top", ""));
            builder.AddMarkupContent(17, "<br b-3ho2n9743t>\r\n                ");
            builder.AddContent(18, GetLocalizedUiElement("UI_Connect_Instructions_Middle", ""));
            builder.AddMarkupContent(19, "<br b-3ho2n9743t>\r\n                ");
            builder.AddContent(20, GetLocalizedUiElement("UI_Connect_Instructions_Bottom", ""));
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n\r\n            ");
            builder.AddMarkupContent(22, "<div class=\"connect-image\" b-3ho2n9743t><img src=\"images/icons/connect_vector.svg\" alt=\"Connect Cable\" b-3ho2n9743t></div>\r\n\r\n            ");

            builder.OpenComponent<EditForm>(23);
            builder.AddComponentParameter(24, "Model", DeviceSearch);
            builder.AddComponentParameter(25, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            builder.AddComponentParameter(26, "FormName", "SearchDevice");
            builder.AddAttribute(27, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(28);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(29, "\r\n\r\n                ");

                formBuilder.OpenElement(30, "div");
                formBuilder.AddAttribute(31, "class", "form-group");
                formBuilder.AddAttribute(32, CssScope);
                formBuilder.OpenElement(33, "label");
                formBuilder.AddAttribute(34, "for", "ducoserial");
                formBuilder.AddAttribute(35, CssScope);
                formBuilder.AddContent(36, GetLocalizedUiElement("UI_Connect_DBSerial", "Nornetix Serial"));
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(37, "\r\n                    ");

                formBuilder.OpenElement(38, "input");
                formBuilder.AddAttribute(39, "type", "text");
                formBuilder.AddAttribute(40, "id", "ducoserial");
                formBuilder.AddAttribute(41, "name", "ducoserial");
                formBuilder.AddAttribute(42, "placeholder", "Pxxxxxx-xxxxxx-xxx");
                // The input is disabled, so the user cannot edit it and the submitted serial is
                // the one loaded in OnInitialized.
                formBuilder.AddAttribute(43, "disabled");
                formBuilder.AddAttribute(44, "value", BindConverter.FormatValue(DeviceSearch.SerialNumber, null));
                formBuilder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, value => DeviceSearch.SerialNumber = value, DeviceSearch.SerialNumber, null));
                formBuilder.SetUpdatesAttributeName("value");
                formBuilder.AddAttribute(46, CssScope);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(47, "\r\n                    ");

                // Shows DataAnnotations messages for the serial. A stored serial that fails
                // validation blocks OnValidSubmit and therefore Submit.
                formBuilder.OpenComponent<ValidationMessage<string>>(48);
                formBuilder.AddComponentParameter(49, "For", (Expression<Func<string>>)(() => DeviceSearch.SerialNumber));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(50, "\r\n\r\n                ");

                formBuilder.OpenElement(51, "button");
                formBuilder.AddAttribute(52, "type", "submit");
                formBuilder.AddAttribute(53, "class", "connect-button");
                formBuilder.AddAttribute(54, CssScope);
                formBuilder.AddContent(55, GetLocalizedUiElement("UI_Connect_Device", "Connect"));
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
