/*
 * Renders a localized list of system actions as clickable list items and runs the chosen action on
 * the device. OnInitialized loads the "BoxActions" view configuration once. OnParametersSet then
 * rebuilds the grouped, localized actions from SystemActions on every parameter change, so it
 * relies on that configuration already being loaded. A click goes through OnClickSystemAction,
 * which reports success or failure through the status and error messages held in ApplicationState,
 * where other components can read them.
 */
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Threading.Tasks;

namespace IXRORA.BlazorApp.Components.Controls;

public class SystemActionsView : LocalizedComponentBase
{
    /// <summary>
    /// Added as an attribute on every element this component renders, so that styles scoped to this
    /// component match those elements.
    /// </summary>
    private const string CssScope = "b-ojj9iwbukk";

    [Parameter, EditorRequired]
    public required IDeviceClient DeviceClient { get; set; }

    [Parameter, EditorRequired]
    public required IEnumerable<ApiAction> SystemActions { get; set; }

    [Inject] private IViewDataFactory ViewDataFactory { get; set; } = null!;

    private ViewConfig ViewConfig { get; set; } = null!;
    private Dictionary<string, IEnumerable<LocalizedViewApiAction>> ViewData { get; set; } = [];

    /// <summary>
    /// Reads and writes go straight to ApplicationState, so the message is shared application-wide
    /// rather than kept per component; StatusMessage below works the same way.
    /// </summary>
    private string? ErrorMessage { 
        get => ApplicationState.ErrorMessage;
        set => ApplicationState.ErrorMessage = value;
    }

    private string? StatusMessage { 
        get => ApplicationState.StatusMessage;
        set => ApplicationState.StatusMessage = value;
    }

    protected override void OnInitialized()
    {
        ViewConfig = ProductConfigService.GetViewConfig("BoxActions");
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        // Rebuilt on each parameter set so a changed SystemActions collection or locale is picked
        // up; keys are category names, values the localized actions listed under them.
        ViewData = ViewDataFactory.BuildApiActionsViewData(LocaleManager.CurrentLocale, SystemActions, ViewConfig);
        base.OnParametersSet();
    }

    async Task OnClickSystemAction(ApiAction systemAction)
    {
        // Both messages are cleared first, so only the outcome of this click stays visible.
        ErrorMessage = null;
        StatusMessage = null;

        try
        {
            await DeviceClient.ExecuteSystemActionAsync(systemAction);
            StatusMessage = "System Action '" + systemAction.Action + "' executed successfully";
        }
        catch (Exception e)
        {
            ErrorMessage = "System Action '" + systemAction.Action + "' failed: " + e.Message;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", "nodesettings-section");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "th");
        builder.AddAttribute(4, "class", "action-title");
        builder.AddAttribute(5, "colspan", "2");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, GetLocalizedUiElement("UI_Actions", "Actions"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n");
        builder.OpenElement(9, "tr");
        builder.AddAttribute(10, CssScope);
        builder.OpenElement(11, "td");
        builder.AddAttribute(12, "colspan", "2");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "ul");
        builder.AddAttribute(15, "class", "nodesettings-actions");
        builder.AddAttribute(16, CssScope);
        // Categories are flattened into one list; the category key itself is never rendered, only
        // the order of the groups carries over.
        foreach (var category in ViewData)
        {
            foreach (var localizedSystemAction in category.Value)
            {
                builder.OpenElement(17, "li");
                builder.AddAttribute(18, "class", "nodesettings-action-button");
                // The lambda captures this iteration's action, so each list item runs its own
                // action when clicked.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickSystemAction(localizedSystemAction.ApiAction)));
                builder.AddAttribute(20, CssScope);
                builder.AddContent(21, localizedSystemAction.LocalizedName);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
