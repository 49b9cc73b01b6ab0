/*
 * Edits the project linked to the serial held in ApplicationState, with a type-ahead country
 * picker, then stores the project and navigates to /connect. On initialization it prefers the
 * project of an unfinished intervention over the stored project. It then builds the country lists
 * from CountriesConfig for the current locale and fills the search box with the country's
 * localized name. Typing, focus and the arrow and Enter keys all go through FilterCountries,
 * CountryInputKeyDown and SelectCountry, which share CountrySearch, FilteredCountries,
 * SelectedCountryIndex and ShowCountryDropdown; only SelectCountry writes ProjectDetails.Country.
 * The render tree is built by hand: a spinner shows until loading ends, then an EditForm whose
 * valid submit stores the project and either makes it current or restores the pending
 * intervention.
 */
using System.Linq.Expressions;
using Blazicons;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.Storage;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;

namespace IXRORA.BlazorApp.Components.Forms;

/// <summary>
/// The render tree is written out in C#, so each sequence number below must be a literal that is
/// unique within its builder method or region; renumbering carelessly breaks Blazor's diffing.
/// </summary>
public class ProjectDetailsForm : LocalizedComponentBase
{
    /// <summary>
    /// The two global functions that ScrollSelectedIntoViewAsync calls by name. Rendered as markup
    /// this script never runs: js/app.js, which index.html loads, defines them, so the names here,
    /// there and in the calls must match. The list variant clamps the index into range: index 7 in
    /// a 5-item list scrolls to item 4.
    /// </summary>
    private const string ScrollScript = @"<script>
    window.scrollIntoViewIfNeeded = (el) => {
        try {
            if (!el) return;
            el.scrollIntoView({ block: 'nearest', behavior: 'instant' });
        } catch (e) {  }
    };

    window.blazorScrollListToIndex = (listEl, index) => {
        try {
            if (!listEl) return;
            var children = listEl.children;
            if (!children || children.length === 0) return;
            var idx = Math.max(0, Math.min(index, children.length - 1));
            var el = children[idx];
            if (!el) return;
            el.scrollIntoView({ block: 'nearest' });
        } catch (e) { }
    };
</script>";

    /// <summary>
    /// Stays true until OnInitializedAsync has loaded the project, and while it is true only the
    /// spinner renders, so BuildFormContent never runs against the initial empty ProjectDetails.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// Whether the suggestion list is open; it is also checked by the arrow keys, which open the
    /// list instead of moving when it is closed.
    /// </summary>
    private bool ShowCountryDropdown = false;
    /// <summary>
    /// Index into FilteredCountries of the highlighted entry; -1 means none is highlighted, and
    /// Enter then falls back to the first entry.
    /// </summary>
    private int SelectedCountryIndex = -1;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private IProjectService ProjectService { get; set; } = null!;

    [Inject]
    private IOptions<CountriesConfig> CountriesConfigOptions { get; set; } = null!;

    [SupplyParameterFromForm]
    private ProjectDetails ProjectDetails { get; set; } = new();

    [Parameter]
    public bool IsReadOnly { get; set; } = false;

    /// <summary>
    /// Set by UpdateFormLocalization before any render; GetLocalizedField and
    /// GetLocalizedFieldOption read it without a null check.
    /// </summary>
    private FormLocalization FormLocalization { get; set; } = null!;

    /// <summary>
    /// Holds the text in the country box, which is a localized name rather than a code, so it can
    /// differ from ProjectDetails.Country until a country is picked or focus leaves the box.
    /// </summary>
    private string CountrySearch { get; set; } = string.Empty;
    /// <summary>
    /// True when non-empty search text matches no localized name; it adds the error style and icon,
    /// and it disables the restore button.
    /// </summary>
    private bool InvalidCountry { get; set; } = false;

    /// <summary>
    /// The entries currently offered in the dropdown; SelectedCountryIndex and the rendered list
    /// items both index into this list.
    /// </summary>
    private List<CountryWithCountryCode> FilteredCountries { get; set; } = new List<CountryWithCountryCode>();
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Captured while the list renders and left at its default until the list first appears;
    /// ScrollSelectedIntoViewAsync checks for that default.
    /// </summary>
    private ElementReference countryListRef;
    private ElementReference selectedCountryRef;

    /// <summary>
    /// Non-null when the serial has an unfinished intervention; it makes Submit restore that
    /// intervention and swaps the Connect Device button for the resume controls.
    /// </summary>
    private Intervention? LastIntervention { get; set; }

    private CountriesConfig CountriesConfig => CountriesConfigOptions.Value;

    /// <summary>
    /// These are deferred LINQ queries, so each enumeration reruns them, builds new entries and
    /// reads CurrentLanguage as it is at that moment.
    /// </summary>
    private IEnumerable<CountryWithCountryCode>? FavoriteCountries { get; set; } = null!;
    private IEnumerable<CountryWithCountryCode>? OtherCountries { get; set; } = null!;
    private string CurrentLanguage => LocaleManager.CurrentLocale;

    protected override async Task OnInitializedAsync()
    {
        string serialNumber = ApplicationState.NornetixBoxSerial;

        UpdateFormLocalization();

        // An unfinished intervention takes precedence, so its project is edited instead of the
        // stored one.
        LastIntervention = ProjectService.GetUnfinishedInterventionForProject(serialNumber);
        ProjectDetails = LastIntervention?.Project ?? await ProjectService.GetProjectByNornetixBoxSerial(serialNumber);

        // The lists must be filled before GetLocalizedCountryName runs, because ExistsInCountries
        // also searches FilteredCountries.
        UpdateFilteredCountries();
        CountrySearch = GetLocalizedCountryName(ProjectDetails?.Country);
        CheckInvalidCountry();

        _isLoading = false;

        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Blazor calls this after OnInitializedAsync has finished and again each time the parent
    /// supplies parameters, so the labels and country text are refreshed then. A blank country
    /// skips the refresh and keeps whatever search text is present.
    /// </summary>
    protected override void OnParametersSet()
    {
        UpdateFormLocalization();
        if (!string.IsNullOrWhiteSpace(ProjectDetails?.Country))
        {
            UpdateFilteredCountries();
            CountrySearch = GetLocalizedCountryName(ProjectDetails.Country);
            CheckInvalidCountry();
        }
        base.OnParametersSet();
    }

    private void UpdateFilteredCountries()
    {
        // The first six configured countries are the favorites and keep their config order. Every
        // code needs an entry in Localizations for the current language, or the indexer throws
        // when the query is enumerated.
        FavoriteCountries = CountriesConfig.Countries.Take(6).Select(c => new CountryWithCountryCode(c, CountriesConfig.Localizations[CurrentLanguage][c]));
        // The remaining countries are sorted with CountryWithCountryCode's own ordering.
        OtherCountries = CountriesConfig.Countries.Skip(6).Select(c => new CountryWithCountryCode(c, CountriesConfig.Localizations[CurrentLanguage][c])).OrderBy(c => c);
        // Favorites come first, so an empty search shows them above the sorted rest.
        FilteredCountries = new List<CountryWithCountryCode>();
        FilteredCountries.AddRange(FavoriteCountries);
        FilteredCountries.AddRange(OtherCountries);
    }

    private void UpdateFormLocalization()
    {
        // Throws when no "ProjectDetails" localization exists, since labels and options cannot be
        // produced without one.
        FormLocalization = GetFormLocalization("ProjectDetails") ?? throw new InvalidOperationException("This form has no localizations!");
    }

    /// <summary>
    /// Returns label text with a trailing colon; a field with no localization shows its key, so
    /// "City" becomes "City:".
    /// </summary>
    private string GetLocalizedField(string fieldName)
    {
        if (FormLocalization.FormFields.TryGetValue(fieldName, out string? localizedField))
            return localizedField + ":";

        return fieldName + ":";
    }

    /// <summary>
    /// Uses the same lookup for radio option labels, without a colon; a missing key such as
    /// "IsGroundBound_true" is shown as is.
    /// </summary>
    private string GetLocalizedFieldOption(string optionName)
    {
        if (FormLocalization.FormFields.TryGetValue(optionName, out string? localizedOption))
            return localizedOption ?? "";

        return optionName ?? "";
    }

    /// <summary>
    /// Runs only through EditForm's OnValidSubmit, after DataAnnotations validation has passed.
    /// Storing comes first so the saved project is in place before the next page loads.
    /// </summary>
    private void Submit()
    {
        ProjectService.StoreProject(ProjectDetails!);

        // Without an intervention, the edited form model becomes the current project; with one,
        // the intervention and its own project become current.
        if (LastIntervention == null)
        {
            ApplicationState.Project = ProjectDetails!;
        }
        else
        {
            RestoreIntervention(LastIntervention);
        }

        NavigationManager.NavigateTo("/connect");
    }

    private void RestoreIntervention(Intervention intervention)
    {
        ApplicationState.Intervention = intervention;
        ApplicationState.Project = intervention.Project;
    }

    /// <summary>
    /// Reachable only from the trash icon, which renders only while LastIntervention is set. A
    /// failed removal sets an error message instead of propagating, and LastIntervention is cleared
    /// in both cases, so the next render shows the Connect Device button.
    /// </summary>
    private void RemoveIntervention()
    {
        if (LastIntervention == null)
            throw new InvalidOperationException("There is no intervention to remove!");

        try
        {
            ProjectService.RemoveIntervention(LastIntervention);
        }
        catch
        {
            ApplicationState.ErrorMessage = "Failed to remove the last intervention!";
        }

        LastIntervention = null;
    }

    /// <summary>
    /// Turns a stored country value into its name in the current language. It returns empty for
    /// blank input, or for a value that is neither a configured code nor a name in
    /// FilteredCountries, both compared ignoring case. Example: with "FR" configured, "fr" passes
    /// the check and is upper-cased to "FR"; if the current language has that key, the localized
    /// name is returned. A longer value, such as a full name, is returned trimmed and unchanged.
    /// </summary>
    private string GetLocalizedCountryName(string? projectCountry)
    {
        if (string.IsNullOrWhiteSpace(projectCountry) || !ExistsInCountries(projectCountry!))
            return string.Empty;

        string trimmed = projectCountry.Trim();
        string upperCode = trimmed.ToUpperInvariant();

        if (trimmed.Length == 2 &&
            CountriesConfig.Localizations.TryGetValue(CurrentLanguage, out var dict) &&
            dict.TryGetValue(upperCode, out var localized))
        {
            return localized;
        }
        return trimmed;
    }

    private void CheckInvalidCountry()
    {
        // An empty search is not flagged; the required check reports a missing country.
        if (string.IsNullOrWhiteSpace(CountrySearch))
        {
            InvalidCountry = false;
            return;
        }

        // Matches only against the current language's names, ignoring case, so a typed code like
        // "FR" is flagged unless it happens to equal a name.
        InvalidCountry = !CountriesConfig.Localizations[CurrentLanguage].Values.Any(c => string.Equals(c, CountrySearch, StringComparison.OrdinalIgnoreCase));
    }

    private async Task FilterCountries(ChangeEventArgs e = null!)
    {
        // When called without an event, or the event has no value, it filters by the text already
        // in CountrySearch.
        string input = e?.Value?.ToString() ?? CountrySearch ?? string.Empty;

        CountrySearch = input;
        CheckInvalidCountry();

        // An empty search restores the full list. Otherwise it keeps names that start with the
        // text, ignoring case, with favorites still ahead; for example, "sw" keeps every name
        // beginning with "Sw".
        if (string.IsNullOrEmpty(CountrySearch))
        {
            FilteredCountries = new List<CountryWithCountryCode>();
            FilteredCountries.AddRange(FavoriteCountries);
            FilteredCountries.AddRange(OtherCountries);
        }
        else
        {
            FilteredCountries = FavoriteCountries.Concat(OtherCountries).Where(c => c.CountryName.StartsWith(CountrySearch, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        ShowCountryDropdown = true;
        // Reopens the list and highlights the first match, or sets -1 when nothing matches.
        SelectedCountryIndex = FilteredCountries.Count > 0 ? 0 : -1;
        // Re-renders before scrolling so the highlighted item exists and its reference has been
        // captured.
        await InvokeAsync(StateHasChanged);
        await ScrollSelectedIntoViewAsync();
    }

    /// <summary>
    /// This is the only place the country code is written. The box then shows the name, and the
    /// error state is cleared because the value came from the list.
    /// </summary>
    private async Task SelectCountry(CountryWithCountryCode countryWithCountryCode)
    {
        ProjectDetails!.Country = countryWithCountryCode.CountryCode;
        CountrySearch = countryWithCountryCode.CountryName;
        InvalidCountry = false;
        ShowCountryDropdown = false;
        SelectedCountryIndex = -1;
        await InvokeAsync(StateHasChanged);
    }

    private async Task ShowCountryList()
    {
        ShowCountryDropdown = true;
        // Passes the current text so the list reopens filtered by what was typed, with the first
        // match highlighted.
        await FilterCountries(new ChangeEventArgs { Value = CountrySearch });
    }

    /// <summary>
    /// The short delay lets a mousedown selection on a list item finish before the list hides. The
    /// text is then reset from the stored country, so typed text that was never picked is discarded
    /// and the box shows the last chosen name, or empty.
    /// </summary>
    private async void OnCountryFocusOut(FocusEventArgs e)
    {
        await Task.Delay(100);
        ShowCountryDropdown = false;

        CountrySearch = GetLocalizedCountryName(ProjectDetails?.Country);
        CheckInvalidCountry();

        await InvokeAsync(StateHasChanged);
    }

    private async Task CountryInputKeyDown(KeyboardEventArgs e)
    {
        if (e == null)
            return;

        if (e.Key == "ArrowDown")
        {
            if (!ShowCountryDropdown)
                await ShowCountryList();
            else if (FilteredCountries.Count > 0)
            {
                // ArrowDown moves from none to 0 and wraps at the end: with 5 entries, index 4
                // goes to 0.
                SelectedCountryIndex = SelectedCountryIndex < 0 ? 0 : (SelectedCountryIndex < FilteredCountries.Count - 1 ? SelectedCountryIndex + 1 : 0);
                await InvokeAsync(StateHasChanged);
                await ScrollSelectedIntoViewAsync();
            }
        }
        else if (e.Key == "ArrowUp")
        {
            if (!ShowCountryDropdown)
                await ShowCountryList();
            else if (FilteredCountries.Count > 0)
            {
                // ArrowUp moves from none to the last entry and wraps at the start: with 5
                // entries, index 0 goes to 4.
                SelectedCountryIndex = SelectedCountryIndex < 0 ? FilteredCountries.Count - 1 : (SelectedCountryIndex > 0 ? SelectedCountryIndex - 1 : FilteredCountries.Count - 1);
                await InvokeAsync(StateHasChanged);
                await ScrollSelectedIntoViewAsync();
            }
        }
        else if (e.Key == "Enter")
        {
            if (ShowCountryDropdown && FilteredCountries.Count > 0)
            {
                // Enter takes the highlighted entry, or the first entry when the index is -1 or
                // out of range.
                var pick = (SelectedCountryIndex >= 0 && SelectedCountryIndex < FilteredCountries.Count) ? FilteredCountries[SelectedCountryIndex] : FilteredCountries.First();
                await SelectCountry(pick);
            }
        }
    }

    /// <summary>
    /// Prefers the highlighted item's reference and falls back to the list plus the index. Both
    /// references come from the last render. Any exception from the JS call is swallowed, so a
    /// scroll that cannot run does not stop keyboard handling.
    /// </summary>
    private async Task ScrollSelectedIntoViewAsync()
    {
        try
        {
            if (SelectedCountryIndex >= 0)
            {
                if (!selectedCountryRef.Equals(default(ElementReference)))
                {
                    await JSRuntime.InvokeVoidAsync("scrollIntoViewIfNeeded", selectedCountryRef);
                }
                else if (!countryListRef.Equals(default(ElementReference)))
                {
                    await JSRuntime.InvokeVoidAsync("blazorScrollListToIndex", countryListRef, SelectedCountryIndex);
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Accepts either a configured code or a name currently in FilteredCountries. Because
    /// FilteredCountries follows the search filter, a name is found only if the list holds it at
    /// that moment.
    /// </summary>
    private bool ExistsInCountries(string projectCountry)
    {
        return CountriesConfig.Countries.Any(c => c.Equals(projectCountry, StringComparison.OrdinalIgnoreCase)) ||
               FilteredCountries.Any(c => c.CountryName.Equals(projectCountry, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The script markup is appended after the form wrapper on every render, whatever the loading
    /// state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-container");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "form-card");
        if (_isLoading)
        {
            builder.OpenComponent<SpinnerComponent>(4);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<EditForm>(5);
            builder.AddComponentParameter(6, "Model", ProjectDetails);
            // Submit runs only once validation has succeeded; an invalid submit just shows the
            // validation messages.
            builder.AddComponentParameter(7, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Submit));
            builder.AddComponentParameter(8, "FormName", "Project");
            // The EditContext is not used; BuildFormContent reads the component's fields directly.
            builder.AddComponentParameter(9, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, ScrollScript);
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // The validator must sit inside the EditForm so the ValidationMessage components below
        // receive the DataAnnotations results.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "form-header");
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "project-heading");
        builder.AddContent(5, GetLocalizedUiElement("UI_Project_ProjectInformation", "Project Information"));
        builder.CloseElement();
        // The badge depends on IsExistingCloudProject: null shows "unknown", true shows "found",
        // and false shows "not found" plus a prompt only for an empty project. False for a
        // non-empty project shows no badge.
        if (ProjectDetails.IsExistingCloudProject == null)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "status-cloud-missing");
            builder.AddContent(8, GetLocalizedUiElement("UI_Project_Cloud_Unknown", "Project unknown in the Cloud"));
            builder.CloseElement();
        }
        else if (ProjectDetails.IsExistingCloudProject == true)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "status-cloud-available");
            builder.AddContent(11, GetLocalizedUiElement("UI_Project_CloudFound", "Project found in the Cloud"));
            builder.CloseElement();
        }
        else if (ProjectDetails.IsEmptyProject)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "status-cloud-missing");
            builder.AddContent(14, GetLocalizedUiElement("UI_Project_CloudNotFound", "Project not found"));
            builder.AddMarkupContent(15, "<br>");
            builder.AddContent(16, GetLocalizedUiElement("UI_Project_CompleteForm", "Complete the form"));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(17, "fieldset");
        // The serial field is always disabled, whatever IsReadOnly says.
        AddTextField(builder, 18, "form-group", "ducoserial", "NornetixBoxSerialNumber", () => ProjectDetails.NornetixBoxSerialNumber, ProjectDetails.NornetixBoxSerialNumber, value => ProjectDetails.NornetixBoxSerialNumber = value, true);
        AddTextField(builder, 19, "form-group", "reference", "ProjectReference", () => ProjectDetails.ProjectReference, ProjectDetails.ProjectReference, value => ProjectDetails.ProjectReference = value, IsReadOnly);

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "form-group");
        // The validation message takes sequence numbers 22 and 23, so the label starts at 24.
        AddValidationMessage(builder, 22, () => ProjectDetails.IsGroundBound);
        builder.OpenElement(24, "label");
        builder.AddContent(25, GetLocalizedField("IsGroundBound"));
        builder.CloseElement();
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "checkbox-group");
        // The two radios share no name attribute. Each one's checked state comes from
        // IsGroundBound and its handler sets the flag, so the re-render unchecks the other.
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "id", "isGroundBound");
        builder.AddAttribute(30, "type", "radio");
        builder.AddAttribute(31, "checked", ProjectDetails.IsGroundBound);
        builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { ProjectDetails.IsGroundBound = true; }));
        builder.AddAttribute(33, "disabled", IsReadOnly);
        builder.CloseElement();
        builder.OpenElement(34, "label");
        builder.AddAttribute(35, "for", "isGroundBound");
        builder.AddContent(36, GetLocalizedFieldOption("IsGroundBound_true"));
        builder.CloseElement();
        builder.AddMarkupContent(37, "<br>");
        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "id", "isNotGroundBound");
        builder.AddAttribute(40, "type", "radio");
        builder.AddAttribute(41, "checked", !ProjectDetails.IsGroundBound);
        builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { ProjectDetails.IsGroundBound = false; }));
        builder.AddAttribute(43, "disabled", IsReadOnly);
        builder.CloseElement();
        builder.OpenElement(44, "label");
        builder.AddAttribute(45, "for", "isNotGroundBound");
        builder.AddContent(46, GetLocalizedFieldOption("IsGroundBound_false"));
        builder.CloseElement();
        builder.AddMarkupContent(47, "<br>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(48, "fieldset");
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "form-row");
        AddTextField(builder, 51, "form-group half", "street", "Street", () => ProjectDetails.Street, ProjectDetails.Street, value => ProjectDetails.Street = value, IsReadOnly);
        AddTextField(builder, 52, "form-group half", "housenumber", "HouseNumber", () => ProjectDetails.HouseNumber, ProjectDetails.HouseNumber, value => ProjectDetails.HouseNumber = value, IsReadOnly);
        builder.CloseElement();

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "form-row");
        AddTextField(builder, 55, "form-group half", "postalcode", "PostalCode", () => ProjectDetails.PostalCode, ProjectDetails.PostalCode, value => ProjectDetails.PostalCode = value, IsReadOnly);
        AddTextField(builder, 56, "form-group half", "city", "City", () => ProjectDetails.City, ProjectDetails.City, value => ProjectDetails.City = value, IsReadOnly);
        builder.CloseElement();

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "form-group");
        builder.AddAttribute(59, "style", "position:relative;");
        // The validation message uses 60 and 61, so the label starts at 62.
        AddValidationMessage(builder, 60, () => ProjectDetails.Country);
        builder.OpenElement(62, "label");
        builder.AddContent(63, GetLocalizedField("Country"));
        builder.CloseElement();
        if (!IsReadOnly)
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "country-wrapper");
            builder.AddAttribute(66, "tabindex", "-1");
            // focusout bubbles from the input to this wrapper, so leaving the input runs
            // OnCountryFocusOut.
            builder.AddAttribute(67, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnCountryFocusOut));
            builder.AddAttribute(68, "style", "position:relative;");
            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "type", "text");
            builder.AddAttribute(71, "id", "country");
            builder.AddAttribute(72, "name", "country");
            builder.AddAttribute(73, "autocomplete", "off");
            // oninput filters on every keystroke, while the onchange binder at 80 keeps
            // CountrySearch in step when the value is committed.
            builder.AddAttribute(74, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, FilterCountries));
            builder.AddAttribute(75, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, ShowCountryList));
            builder.AddAttribute(76, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, CountryInputKeyDown));
            builder.AddAttribute(77, "placeholder", GetLocalizedUiElement("UI_Project_Select_Country", "Select Country"));
            builder.AddAttribute(78, "class", "country-input " + (InvalidCountry ? "input-error" : null));
            builder.AddAttribute(79, "value", BindConverter.FormatValue(CountrySearch));
            builder.AddAttribute(80, "onchange", EventCallback.Factory.CreateBinder(this, value => CountrySearch = value, CountrySearch));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            if (InvalidCountry)
            {
                builder.AddMarkupContent(81, "<span class=\"invalid-icon\">!</span>");
            }
            // The list renders only while it is open and has entries; otherwise countryListRef
            // keeps its last captured value.
            if (ShowCountryDropdown && FilteredCountries.Any())
            {
                builder.OpenElement(82, "ul");
                builder.AddAttribute(83, "class", "country-dropdown");
                builder.AddElementReferenceCapture(84, reference => countryListRef = reference);
                for (int index = 0; index < FilteredCountries.Count; index++)
                {
                    var country = FilteredCountries[index];
                    if (index == SelectedCountryIndex)
                    {
                        // Only the highlighted item captures selectedCountryRef. Items use
                        // mousedown rather than click so the selection starts before the input
                        // loses focus.
                        builder.OpenElement(85, "li");
                        builder.AddAttribute(86, "class", "selected");
                        builder.AddAttribute(87, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCountry(country)));
                        builder.AddElementReferenceCapture(88, reference => selectedCountryRef = reference);
                        builder.AddContent(89, country.CountryName);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(90, "li");
                        builder.AddAttribute(91, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCountry(country)));
                        builder.AddContent(92, country.CountryName);
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(93, "input");
            builder.AddAttribute(94, "type", "text");
            builder.AddAttribute(95, "id", "country");
            builder.AddAttribute(96, "name", "country");
            builder.AddAttribute(97, "autocomplete", "on");
            builder.AddAttribute(98, "disabled");
            // Shows the localized name as the editable input does: empty for an unset or unknown
            // country.
            builder.AddAttribute(99, "value", BindConverter.FormatValue(GetLocalizedCountryName(ProjectDetails.Country)));
            builder.AddAttribute(100, "onchange", EventCallback.Factory.CreateBinder(this, value => CountriesConfig.Localizations[CurrentLanguage][ProjectDetails.Country] = value, GetLocalizedCountryName(ProjectDetails.Country)));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The action buttons appear only in editable mode; both submit buttons go through EditForm
        // validation and Submit.
        if (!IsReadOnly)
        {
            if (LastIntervention == null)
            {
                builder.OpenElement(101, "button");
                builder.AddAttribute(102, "type", "submit");
                builder.AddAttribute(103, "class", "btn-submit");
                builder.AddContent(104, GetLocalizedUiElement("UI_Project_ConnectDevice", "Connect Device"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(105, "span");
                builder.AddAttribute(106, "class", "resume-text");
                builder.AddContent(107, GetLocalizedUiElement("UI_Project_Resume", "Resume Intervention"));
                builder.OpenElement(108, "div");
                builder.AddAttribute(109, "class", "trashcan-wrap");
                builder.OpenComponent<Blazicon>(110);
                builder.AddComponentParameter(111, "class", "trash-icon-b");
                builder.AddComponentParameter(112, "Svg", FontAwesomeRegularIcon.TrashCan.WithColor("#f00").WithSize("18px"));
                builder.AddComponentParameter(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveIntervention));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(114, "button");
                builder.AddAttribute(115, "type", "submit");
                // The restore button stays disabled while the typed country is invalid.
                builder.AddAttribute(116, "class", "btn-submit " + (InvalidCountry ? "disabled" : null));
                builder.AddAttribute(117, "disabled", InvalidCountry);
                builder.AddContent(118, GetLocalizedUiElement("UI_Project_RestoreIntervention", "Restore Intervention"));
                builder.CloseElement();
            }
        }
    }

    /// <summary>
    /// OpenRegion gives each call its own sequence space, so a call needs only one outer number
    /// (18, 19, 51, ...), and the inner numbers 0 to 14 can repeat safely. The validation message
    /// uses 2 and 3, so the label starts at 4.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string groupClass, string id, string fieldName, Expression<Func<string>> field, string? value, Action<string?> setValue, bool disabled)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", groupClass);
        AddValidationMessage(builder, 2, field);
        builder.OpenElement(4, "label");
        builder.AddAttribute(5, "for", id);
        builder.AddContent(6, GetLocalizedField(fieldName));
        builder.CloseElement();
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "type", "text");
        builder.AddAttribute(9, "id", id);
        builder.AddAttribute(10, "name", id);
        builder.AddAttribute(11, "autocomplete", "on");
        builder.AddAttribute(12, "disabled", disabled);
        builder.AddAttribute(13, "value", BindConverter.FormatValue(value));
        // The binder writes the edited text back through setValue, while value supplies the text
        // shown.
        builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses both sequence and sequence + 1, so callers must leave the next number free.
    /// </summary>
    private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.CloseComponent();
    }
}
