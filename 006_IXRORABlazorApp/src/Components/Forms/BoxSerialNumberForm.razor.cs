/*
 * Lets a user type in or discover a box serial number and checks it against three accepted
 * formats. On submit it stores the serial in ApplicationState and navigates to /project.
 * StartDiscovery asks the discovery service for devices under a 30-second cancellation token. One
 * result fills the serial directly, several are offered in a drop-down, and none leaves the
 * free-text input. IsSearching, AvailableDevices and Model.SerialNumber together choose which
 * input variant the render tree shows, while IsSerialValid enables the submit button.
 */
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using IXRORA.Common;
using IXRORA.DeviceClient.Helper;
using IXRORA.BlazorApp.Components.Shared;

namespace IXRORA.BlazorApp.Components.Forms
{
    public partial class BoxSerialNumberForm : LocalizedComponentBase
    {
        /// <summary>
        /// Timeout for each discovery token: 30000 ms is 30 seconds. The timer starts when the
        /// CancellationTokenSource is constructed, not when a search begins.
        /// </summary>
        private const int DISCOVERY_TIMEOUT_MS = 30000;
        /// <summary>
        /// Scope attribute for CSS isolation. It is added to every element and also written
        /// literally inside the inline markup strings, so both places must change together.
        /// </summary>
        private const string CssScope = "b-7xpp1c02tq";

        /// <summary>
        /// Matches P, six digits, a hyphen, six digits, a hyphen and three digits, for example
        /// "P123456-654321-001". The anchors reject any leading or trailing characters.
        /// </summary>
        [GeneratedRegex(@"^P\d{6}-\d{6}-\d{3}$")]
        private static partial Regex PatternP();
        /// <summary>
        /// Matches RS followed by exactly ten digits, for example "RS0123456789". An eleven-digit
        /// tail fails because of the end anchor.
        /// </summary>
        [GeneratedRegex(@"^RS\d{10}$")]
        private static partial Regex PatternRS();
        /// <summary>
        /// Same shape as PatternRS with the PS prefix. Matching is case-sensitive, so
        /// "ps0123456789" fails.
        /// </summary>
        [GeneratedRegex(@"^PS\d{10}$")]
        private static partial Regex PatternPS();

        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private ITerminalDeviceDiscoveryService DiscoveryService { get; set; } = null!;

        /// <summary>
        /// Model that defines the user input.
        /// </summary>
        private Models.BoxSerialUserInput Model { get; set; } = new();
        private string? LabelName { get; set; } = null!;
        private bool IsSearching { get; set; } = false;
        /// <summary>
        /// When this list is non-empty and no search is running, the render tree replaces the text
        /// input with a drop-down of these devices' serials.
        /// </summary>
        private List<DiscoveredDevice> AvailableDevices { get; set; } = [];
        /// <summary>
        /// True only when the serial is non-blank and fully matches one of the three patterns. It
        /// gates both the submit button and Submit itself, and is re-evaluated on every render.
        /// </summary>
        private bool IsSerialValid => !string.IsNullOrWhiteSpace(Model?.SerialNumber)
            && (PatternP().IsMatch(Model.SerialNumber) || PatternRS().IsMatch(Model.SerialNumber)
                || PatternPS().IsMatch(Model.SerialNumber));
        /// <summary>
        /// Shared by all discovery runs. CancelDiscovery cancels it and puts a new one in its
        /// place, so the CancellationToken property always reads the current source's token.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource = new CancellationTokenSource(DISCOVERY_TIMEOUT_MS);
        private CancellationToken CancellationToken => CancellationTokenSource.Token;

        protected override void OnParametersSet()
        {
            var projectDetailsForm = ProductConfigService.GetFormLocalization(LocaleManager.CurrentLocale, "ProjectDetails");
            // If the localized ProjectDetails form is not found, the label falls back to the
            // literal key name.
            LabelName = projectDetailsForm?.FormFields["NornetixBoxSerialNumber"] ?? "NornetixBoxSerialNumber";
            base.OnParametersSet();
        }

        private void Submit()
        {
            // The same check also disables the button, and keeping it here as well means an
            // invalid serial is never written to ApplicationState however the form was submitted.
            if (IsSerialValid is false)
                return;

            ApplicationState.NornetixBoxSerial = Model.SerialNumber;
            NavigationManager.NavigateTo("/project", false, false);
        }

        private async Task CancelDiscovery()
        {
            // A cancelled source cannot be reset. Without the replacement on the next line, every
            // later search would start with an already-cancelled token.
            await CancellationTokenSource.CancelAsync();
            CancellationTokenSource = new CancellationTokenSource(DISCOVERY_TIMEOUT_MS);
        }

        private async Task StartDiscovery()
        {
            // Cancelling first stops any earlier search and gives this run a fresh token with a
            // full 30-second window. The field-initialized source may already have timed out if
            // the page has been open longer than that.
            await CancelDiscovery();
            ClearDevices();
            IsSearching = true;
            // Renders the spinner and the cancel area before the long await, so the searching
            // state is visible while discovery runs.
            await InvokeAsync(StateHasChanged);

            try
            {
                // Passes the shared token, so a click on the cancel area or the 30-second timeout
                // ends the wait.
                AvailableDevices = await DiscoveryService!.DiscoverDevicesAsync(string.Empty, CancellationToken);
                // With exactly one device, its serial is filled in and the drop-down shows it
                // preselected. With two or more, the serial stays empty and the user picks one.
                // With none, the text input returns.
                if (AvailableDevices?.Count == 1)
                {
                    Model.SerialNumber = GetSerialNumber(AvailableDevices[0]) ?? string.Empty;
                    IsSearching = false;
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (OperationCanceledException)
            {
            }
            // Reached after success or cancellation; any other exception propagates and skips it.
            // Blazor re-renders when the handler's task completes, which re-enables the search
            // button.
            IsSearching = false;
        }

        private void ClearDevices()
        {
            // With an empty list, the render tree falls back to the free-text input. Clearing the
            // serial also disables the submit button.
            AvailableDevices.Clear();
            Model.SerialNumber = string.Empty;
        }

        private void HandleSerialInput(ChangeEventArgs e)
        {
            if(e.Value is string input)
            {
                if(!string.IsNullOrEmpty(input))
                {
                    // Only the first character is upper-cased. "p123456-123456-123" therefore
                    // becomes valid, while "rs0123456789" becomes "Rs0123456789" and still fails
                    // PatternRS. Empty input is stored unchanged.
                    input = input[0].ToString().ToUpper() + input[1..];
                }
                Model.SerialNumber = input;
            }
        }

        /// <summary>
        /// The Nornetix box serial is preferred. The board serial is used when that value is null,
        /// empty or whitespace.
        /// </summary>
        private static string GetSerialNumber(DiscoveredDevice discoveredDevice) =>
            string.IsNullOrWhiteSpace(discoveredDevice.SerialNornetixBox) ?
             discoveredDevice.SerialBoardBox : discoveredDevice.SerialNornetixBox;

        /// <summary>
        /// Sequence numbers are fixed literals in source order, which Blazor uses to diff one
        /// render against the next. New nodes need their own unique numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-container");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-card");
            builder.AddAttribute(5, CssScope);
            builder.AddMarkupContent(6, "<img src=\"images/IXRORA-logo.svg\" alt=\"NORNETIX Logo\" class=\"logo\" b-7xpp1c02tq>\r\n\r\n        ");

            builder.OpenComponent<EditForm>(7);
            builder.AddComponentParameter(8, "Model", Model);
            builder.AddComponentParameter(9, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            builder.AddComponentParameter(10, "FormName", "SerialNumber");
            builder.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                formBuilder.OpenComponent<DataAnnotationsValidator>(12);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(13, "\r\n\r\n            ");

                formBuilder.OpenElement(14, "div");
                formBuilder.AddAttribute(15, "class", "form-group");
                formBuilder.AddAttribute(16, CssScope);

                formBuilder.OpenElement(17, "div");
                formBuilder.AddAttribute(18, "class", "title-row");
                formBuilder.AddAttribute(19, CssScope);
                formBuilder.OpenElement(20, "label");
                formBuilder.AddAttribute(21, "for", "ducoserial");
                formBuilder.AddAttribute(22, CssScope);
                formBuilder.AddContent(23, LabelName);
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(24, "\r\n                    ");
                formBuilder.OpenElement(25, "img");
                formBuilder.AddAttribute(26, "src", "icons/info_icon.svg");
                formBuilder.AddAttribute(27, "class", "infohover");
                formBuilder.AddAttribute(28, "title", GetLocalizedUiElement("UI_StartScreen_Allowed_Serial", "Allowed Serial") + ": PXXXXXX-XXXXXX-XXX, RSXXXXXXXXXX, PSXXXXXXXXXX");
                formBuilder.AddAttribute(29, CssScope);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(30, "\r\n\r\n                ");

                formBuilder.OpenElement(31, "div");
                formBuilder.AddAttribute(32, "class", "input-row");
                formBuilder.AddAttribute(33, CssScope);

                formBuilder.OpenElement(34, "div");
                formBuilder.AddAttribute(35, "class", "left-col");
                formBuilder.AddAttribute(36, CssScope);
                // Three mutually exclusive input variants: a cancel area during a search, a
                // drop-down when devices were found, otherwise the free-text input.
                if (IsSearching)
                {
                    formBuilder.OpenElement(37, "div");
                    formBuilder.AddAttribute(38, "class", "select-wrapper");
                    // A click anywhere in the wrapper cancels the running search. StartDiscovery
                    // then handles the cancellation and clears IsSearching.
                    formBuilder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDiscovery));
                    formBuilder.AddAttribute(40, CssScope);
                    formBuilder.AddMarkupContent(41, "<img src=\"icons/cancel_icon.svg\" class=\"cancel-inside\" title=\"Cancel\" b-7xpp1c02tq>\r\n                                ");
                    formBuilder.OpenElement(42, "p");
                    formBuilder.AddAttribute(43, CssScope);
                    formBuilder.AddContent(44, GetLocalizedUiElement("UI_StartScreen_Cancel_Search", "Cancel Search"));
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }
                else if (AvailableDevices.Any())
                {
                    formBuilder.OpenElement(45, "div");
                    formBuilder.AddAttribute(46, "class", "select-wrapper-found");
                    formBuilder.AddAttribute(47, CssScope);

                    formBuilder.OpenElement(48, "select");
                    formBuilder.AddAttribute(49, "class", "device-input select-dropdown");
                    formBuilder.AddAttribute(50, "id", "ducoserial");
                    // The current serial selects the matching option. An empty serial selects the
                    // placeholder, whose value is empty.
                    formBuilder.AddAttribute(51, "value", BindConverter.FormatValue(Model.SerialNumber, null));
                    // Each selection writes the option value into Model.SerialNumber. Choosing the
                    // placeholder sets it to empty, which disables submit.
                    formBuilder.AddAttribute(52, "oninput", EventCallback.Factory.CreateBinder(this, value => Model.SerialNumber = value, Model.SerialNumber, null));
                    formBuilder.SetUpdatesAttributeName("value");
                    formBuilder.AddAttribute(53, CssScope);
                    formBuilder.OpenElement(54, "option");
                    formBuilder.AddAttribute(55, "value");
                    formBuilder.AddAttribute(56, CssScope);
                    formBuilder.AddContent(57, GetLocalizedUiElement("UI_StartScreen_SelectDevice", "Select Device"));
                    formBuilder.CloseElement();
                    foreach (var device in AvailableDevices)
                    {
                        formBuilder.OpenElement(58, "option");
                        // GetSerialNumber prefers the box serial and falls back to the board
                        // serial. A serial matching no pattern can be selected but leaves submit
                        // disabled.
                        formBuilder.AddAttribute(59, "value", GetSerialNumber(device));
                        formBuilder.AddAttribute(60, CssScope);
                        formBuilder.AddContent(61, GetSerialNumber(device));
                        formBuilder.CloseElement();
                    }
                    formBuilder.CloseElement();
                    formBuilder.AddMarkupContent(62, "\r\n                                ");

                    formBuilder.OpenElement(63, "img");
                    formBuilder.AddAttribute(64, "src", "icons/Cancel.svg");
                    formBuilder.AddAttribute(65, "class", "cancel-inside-found");
                    formBuilder.AddAttribute(66, "title", "Cancel");
                    // Clears the found list and the serial, which switches the view back to the
                    // free-text input.
                    formBuilder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearDevices));
                    formBuilder.AddAttribute(68, CssScope);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }
                else
                {
                    formBuilder.OpenElement(69, "input");
                    formBuilder.AddAttribute(70, "class", "device-input");
                    formBuilder.AddAttribute(71, "type", "text");
                    formBuilder.AddAttribute(72, "id", "ducoserial");
                    formBuilder.AddAttribute(73, "name", "ducoserial");
                    formBuilder.AddAttribute(74, "autocomplete", "on");
                    // Uses a one-way value plus an oninput handler rather than a binder, so
                    // HandleSerialInput can upper-case the first character on each keystroke.
                    formBuilder.AddAttribute(75, "value", Model.SerialNumber);
                    formBuilder.AddAttribute(76, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleSerialInput));
                    formBuilder.AddAttribute(77, "placeholder", "PXXXXXX-XXXXXX-XXX");
                    formBuilder.AddAttribute(78, CssScope);
                    formBuilder.CloseElement();
                }
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(79, "\r\n\r\n                    ");

                formBuilder.OpenElement(80, "div");
                formBuilder.AddAttribute(81, "class", "right-col");
                formBuilder.AddAttribute(82, CssScope);
                formBuilder.OpenElement(83, "button");
                formBuilder.AddAttribute(84, "type", "button");
                formBuilder.AddAttribute(85, "class", "btn-find");
                formBuilder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartDiscovery));
                // Disabled while searching, so a second discovery cannot start on top of the
                // running one.
                formBuilder.AddAttribute(87, "disabled", IsSearching);
                formBuilder.AddAttribute(88, CssScope);
                if (IsSearching)
                {
                    formBuilder.OpenElement(89, "span");
                    formBuilder.AddAttribute(90, "class", "spinner");
                    formBuilder.AddAttribute(91, "aria-hidden", "true");
                    formBuilder.AddAttribute(92, CssScope);
                    formBuilder.OpenComponent<SpinnerComponent>(93);
                    formBuilder.AddComponentParameter(94, "LoadingMessage", string.Empty);
                    formBuilder.CloseComponent();
                    formBuilder.CloseElement();
                }
                else
                {
                    formBuilder.AddMarkupContent(95, "<img src=\"icons/search.svg\" b-7xpp1c02tq>");
                }
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(96, "\r\n\r\n                ");

                formBuilder.OpenComponent<ValidationMessage<string>>(97);
                formBuilder.AddComponentParameter(98, "For", (Expression<Func<string>>)(() => Model.SerialNumber));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(99, "\r\n\r\n            ");

                formBuilder.OpenElement(100, "button");
                formBuilder.AddAttribute(101, "type", "submit");
                // Adds the extra class only while the serial fails every pattern, together with
                // the disabled attribute set next.
                formBuilder.AddAttribute(102, "class", "btn-submit " + (IsSerialValid ? "" : "unknown-serial-btn"));
                formBuilder.AddAttribute(103, "disabled", !IsSerialValid);
                formBuilder.AddAttribute(104, CssScope);
                formBuilder.AddContent(105, GetLocalizedUiElement("UI_StartScreen_StartIntervention", "Start Intervention"));
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
