/*
 * Renders the intervention report form and keeps its three text fields in browser sessionStorage,
 * so typed text survives a reload of the tab. OnInitializedAsync builds a new InterventionReport
 * from the intervention held in ApplicationState, then applies any cached field values over it.
 * Each input's oninput binder writes the typed text to the model and passes it through
 * OnFieldChanged to storage. A valid submit hands the report to OnClickFinishIntervention and then
 * deletes the cached entries. Storage goes through a sessionStorageHelper object that this
 * component's own render emits as an inline script, and every storage failure is swallowed so the
 * form keeps working without storage.
 */
namespace IXRORA.BlazorApp.Components.Forms
{
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.JSInterop;
    using IXRORA.BlazorApp.Components.Shared;
    using IXRORA.Storage.Models;

    /// <summary>
    /// A localized form component for reporting intervention details.
    /// </summary>
    public class InterventionReportForm : LocalizedComponentBase
    {
        // SessionStorage keys
        private const string InterventionReferenceKey = "InterventionReference";
        /// <summary>
        /// These key names are shared by the read, write and remove paths, and sessionStorage keeps
        /// their values per browser tab and across reloads of that tab.
        /// </summary>
        private const string InterventionRequesterNameKey = "InterventionRequesterName";
        private const string ReportMessageKey = "ReportMessage";

        /// <summary>
        /// Scope attribute of the component's isolated styles
        /// </summary>
        private const string CssScope = "b-zd4rqx1ala";

        #region UI

        /// <summary>
        /// Component ID
        /// </summary>
        private readonly string FormName = "InterventionReport";

        /// <summary>
        /// JavaScript interoperability service for accessing browser sessionStorage.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = null!;

        /// <summary>
        /// The intervention model
        /// </summary>
        private Intervention Intervention { get; set; } = null!;

        #endregion

        #region API

        /// <summary>
        /// Triggered when the user finishes the intervention with a valid report
        /// </summary>
        [Parameter, EditorRequired]
        public EventCallback<InterventionReport> OnClickFinishIntervention { get; set; }

        /// <summary>
        /// A form model that holds values submitted by the user
        /// </summary>
        [SupplyParameterFromForm]
        public required InterventionReport Report { get; set; }

        #endregion

        /// <summary>
        /// Initializes the Report model with default values.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Initialization cannot proceed without an active intervention: a null
            // ApplicationState.Intervention throws ArgumentNullException here, before any model or
            // storage work.
            ArgumentNullException.ThrowIfNull(ApplicationState.Intervention);

            Intervention = ApplicationState.Intervention;

            // Each initialization replaces Report with a fresh model that carries only the
            // intervention and project-details ids, so the text fields keep their model defaults
            // until the cached values below are applied.
            Report = new InterventionReport()
            {
                InterventionId = Intervention.Id,
                ProjectDetailsId = Intervention.ProjectDetailsId
            };

            // If the helper object is not defined in the page or JS interop is unavailable, an
            // InvokeAsync call throws; because all three reads happen before any assignment, a
            // failed read leaves all three fields at their defaults.
            try
            {
                // sessionStorage.getItem returns null for a key that was never written, and the
                // helper also returns null when the read fails inside the browser.
                string? reference = await JS.InvokeAsync<string?>("sessionStorageHelper.get", InterventionReferenceKey);
                string? requester = await JS.InvokeAsync<string?>("sessionStorageHelper.get", InterventionRequesterNameKey);
                string? message = await JS.InvokeAsync<string?>("sessionStorageHelper.get", ReportMessageKey);

                // Empty strings are skipped as well as null: OnFieldChanged stores a cleared field
                // as "", so a field the user emptied reads back as "" and the model default stays
                // in place.
                if (!string.IsNullOrEmpty(reference))
                    Report.InterventionReference = reference;

                if (!string.IsNullOrEmpty(requester))
                    Report.InterventionRequesterName = requester;

                if (!string.IsNullOrEmpty(message))
                    Report.ReportMessage = message;
            }
            catch
            {
                // ignore storage errors (e.g. not available in web context)
            }

            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Sets a session storage value using browser's sessionStorage API
        /// </summary>
        /// <param name="key">The session storage key</param>
        /// <param name="value">The value to cache</param>
        private async Task OnFieldChanged(string key, string? value)
        {
            // Reached on every keystroke through the After*Bind methods; a storage failure is
            // swallowed so typing is never interrupted, and that value simply goes uncached.
            try
            {
                // A null value is written as an empty string, which the restore step in
                // OnInitializedAsync treats the same as a missing entry.
                await JS.InvokeVoidAsync("sessionStorageHelper.set", key, value ?? "");
            }
            catch
            {
                // ignore storage errors
            }
        }

        /// <summary>
        /// On reference input changed
        /// </summary>
        private async Task AfterInterventionReferenceBind()
        {
            // Runs after the binder has assigned the new input value to
            // Report.InterventionReference, so the value stored is the one just typed.
            await OnFieldChanged(InterventionReferenceKey, Report.InterventionReference);
        }

        /// <summary>
        /// On requester name input changed
        /// </summary>
        private async Task AfterRequesterNameBind()
        {
            await OnFieldChanged(InterventionRequesterNameKey, Report.InterventionRequesterName);
        }

        /// <summary>
        /// On report message input changed
        /// </summary>
        private async Task AfterReportMessageBind()
        {
            await OnFieldChanged(ReportMessageKey, Report.ReportMessage);
        }

        /// <summary>
        /// Triggered when the form is successfully submitted and passes validation.
        /// </summary>
        private async Task Submit()
        {
            // The parent callback runs first; if it throws, the exception leaves Submit before the
            // removals, so the cached text stays available for another attempt.
            await OnClickFinishIntervention.InvokeAsync(Report);

            // remove session cached values
            try
            {
                // Clearing the three keys makes the next form opened in this tab start empty
                // instead of restoring the report that was just submitted.
                await JS.InvokeVoidAsync("sessionStorageHelper.remove", InterventionReferenceKey);
                await JS.InvokeVoidAsync("sessionStorageHelper.remove", InterventionRequesterNameKey);
                await JS.InvokeVoidAsync("sessionStorageHelper.remove", ReportMessageKey);
            }
            catch
            {
                // ignore storage errors
            }
        }

        /// <summary>
        /// Renders the report form and the sessionStorage helper script
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Every element gets the scope attribute next to its class so the component's isolated
            // CSS selectors, which are qualified by that attribute, match the rendered markup;
            // sequence numbers are fixed literals so the renderer can diff successive renders by
            // position.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-container");
            builder.AddAttribute(2, CssScope);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-card");
            builder.AddAttribute(5, CssScope);

            // EditForm creates an EditContext over Report, and OnValidSubmit calls Submit only
            // when validation of that context succeeds, so invalid input never reaches
            // OnClickFinishIntervention.
            builder.OpenComponent<EditForm>(6);
            builder.AddComponentParameter(7, nameof(EditForm.Model), Report);
            builder.AddComponentParameter(8, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, Submit));
            builder.AddComponentParameter(9, nameof(EditForm.FormName), FormName);
            // The same string becomes the rendered form element's id, which the textarea's form
            // attribute refers to.
            builder.AddComponentParameter(10, "id", FormName);
            // The child content ignores the EditContext argument and reads Report directly.
            builder.AddComponentParameter(11, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(_ => formBuilder =>
            {
                // Adds data-annotation validation of Report to the EditContext; its result on
                // submit decides whether Submit runs.
                formBuilder.OpenComponent<DataAnnotationsValidator>(12);
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(13, " ");

                formBuilder.OpenElement(14, "fieldset");
                formBuilder.AddAttribute(15, CssScope);

                formBuilder.OpenElement(16, "h1");
                formBuilder.AddAttribute(17, "class", "intervention-heading");
                formBuilder.AddAttribute(18, CssScope);
                formBuilder.AddContent(19, GetLocalizedUiElement("UI_Intervention_Report", "Report"));
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(20, " ");

                formBuilder.OpenElement(21, "div");
                formBuilder.AddAttribute(22, "class", "intervention-report-body");
                formBuilder.AddAttribute(23, CssScope);

                // reference
                formBuilder.OpenElement(24, "div");
                formBuilder.AddAttribute(25, "class", "form-group");
                formBuilder.AddAttribute(26, CssScope);
                formBuilder.OpenElement(27, "label");
                formBuilder.AddAttribute(28, "for", "interventionReference");
                formBuilder.AddAttribute(29, CssScope);
                formBuilder.AddContent(30, GetLocalizedUiElement("UI_Intervention_Reference", "Reference"));
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(31, " ");
                formBuilder.OpenElement(32, "input");
                formBuilder.AddAttribute(33, "type", "text");
                formBuilder.AddAttribute(34, "id", "interventionReference");
                formBuilder.AddAttribute(35, "name", "interventionReference");
                formBuilder.AddAttribute(36, "autocomplete", "on");
                formBuilder.AddAttribute(37, "placeholder", "ref");
                // The value attribute, the oninput binder and SetUpdatesAttributeName together
                // make a two-way binding that updates on every keystroke; the binder assigns the
                // string to the model before awaiting the After*Bind method, so the model is
                // always current before the value is cached.
                formBuilder.AddAttribute(38, "value", BindConverter.FormatValue(Report.InterventionReference));
                formBuilder.AddAttribute(39, "oninput", EventCallback.Factory.CreateBinder(this, async (string? value) =>
                {
                    Report.InterventionReference = value;
                    await AfterInterventionReferenceBind();
                }, Report.InterventionReference));
                // Tells the renderer that this event updates the value attribute, so the text in
                // the browser and the render tree stay in step instead of diffing overwriting what
                // the user typed.
                formBuilder.SetUpdatesAttributeName("value");
                formBuilder.AddAttribute(40, CssScope);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(41, " ");

                // requester
                formBuilder.OpenElement(42, "div");
                formBuilder.AddAttribute(43, "class", "form-group");
                formBuilder.AddAttribute(44, CssScope);
                formBuilder.OpenElement(45, "label");
                formBuilder.AddAttribute(46, "for", "requesterName");
                formBuilder.AddAttribute(47, CssScope);
                formBuilder.AddContent(48, GetLocalizedUiElement("UI_Intervention_Requester", "Requester"));
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(49, " ");
                formBuilder.OpenElement(50, "input");
                formBuilder.AddAttribute(51, "type", "text");
                formBuilder.AddAttribute(52, "id", "requesterName");
                formBuilder.AddAttribute(53, "name", "requesterName");
                formBuilder.AddAttribute(54, "autocomplete", "on");
                // Only this placeholder is localized; the reference input above uses a fixed
                // literal.
                formBuilder.AddAttribute(55, "placeholder", GetLocalizedUiElement("UI_Name", "Name"));
                formBuilder.AddAttribute(56, "value", BindConverter.FormatValue(Report.InterventionRequesterName));
                formBuilder.AddAttribute(57, "oninput", EventCallback.Factory.CreateBinder(this, async (string? value) =>
                {
                    Report.InterventionRequesterName = value;
                    await AfterRequesterNameBind();
                }, Report.InterventionRequesterName));
                formBuilder.SetUpdatesAttributeName("value");
                formBuilder.AddAttribute(58, CssScope);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(59, " ");

                // message
                formBuilder.OpenElement(60, "div");
                formBuilder.AddAttribute(61, "class", "form-group");
                formBuilder.AddAttribute(62, CssScope);
                // Only ReportMessage gets an inline validation message; the reference and
                // requester inputs show none.
                formBuilder.OpenComponent<ValidationMessage<string>>(63);
                formBuilder.AddComponentParameter(64, nameof(ValidationMessage<string>.For), (Expression<Func<string>>)(() => Report.ReportMessage));
                formBuilder.CloseComponent();
                formBuilder.AddMarkupContent(65, " ");
                formBuilder.OpenElement(66, "label");
                formBuilder.AddAttribute(67, "for", "reportMessage");
                formBuilder.AddAttribute(68, CssScope);
                formBuilder.AddContent(69, GetLocalizedUiElement("UI_Intervention_Message", "Message"));
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(70, " ");
                formBuilder.OpenElement(71, "textarea");
                formBuilder.AddAttribute(72, "rows", "15");
                // The form attribute ties the textarea to the element whose id is FormName, which
                // is the form that EditForm emits.
                formBuilder.AddAttribute(73, "form", FormName);
                formBuilder.AddAttribute(74, "id", "reportMessage");
                formBuilder.AddAttribute(75, "name", "reportMessage");
                formBuilder.AddAttribute(76, "placeholder", GetLocalizedUiElement("UI_Intervention_Message", "Message"));
                formBuilder.AddAttribute(77, "value", BindConverter.FormatValue(Report.ReportMessage));
                formBuilder.AddAttribute(78, "oninput", EventCallback.Factory.CreateBinder(this, async (string? value) =>
                {
                    Report.ReportMessage = value;
                    await AfterReportMessageBind();
                }, Report.ReportMessage));
                formBuilder.SetUpdatesAttributeName("value");
                formBuilder.AddAttribute(79, CssScope);
                formBuilder.CloseElement();
                formBuilder.CloseElement();

                // These two closes end the report-body div and the fieldset.
                formBuilder.CloseElement();
                formBuilder.CloseElement();
                formBuilder.AddMarkupContent(80, " ");

                formBuilder.OpenElement(81, "div");
                formBuilder.AddAttribute(82, "class", "btn-wrapper");
                formBuilder.AddAttribute(83, CssScope);
                formBuilder.OpenElement(84, "button");
                // A submit-type button triggers EditForm's submit handling, which validates before
                // calling Submit.
                formBuilder.AddAttribute(85, "type", "submit");
                formBuilder.AddAttribute(86, "class", "btn-submit");
                formBuilder.AddAttribute(87, CssScope);
                formBuilder.AddContent(88, GetLocalizedUiElement("UI_Intervention_FinishIntervention", "Finish Intervention"));
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(89, " ");
            // The helper script is emitted as raw markup after the form and defines
            // window.sessionStorageHelper with get, set and remove; each wraps its sessionStorage
            // call in try/catch and logs a console warning on failure, and get then returns null,
            // which the C# side treats as no cached value.
            builder.AddMarkupContent(90, """
                <script b-zd4rqx1ala>
                    window.sessionStorageHelper = {
                        set: function (key, value) {
                            try {
                                sessionStorage.setItem(key, value ?? "");
                            } catch (e) {
                                console.warn("sessionStorage set failed", e);
                            }
                        },
                        get: function (key) {
                            try {
                                return sessionStorage.getItem(key);
                            } catch (e) {
                                console.warn("sessionStorage get failed", e);
                                return null;
                            }
                        },
                        remove: function (key) {
                            try {
                                sessionStorage.removeItem(key);
                            } catch (e) {
                                console.warn("sessionStorage remove failed", e);
                            }
                        }
                    };
                </script>
                """);
        }
    }

}
