/*
 * Shows a node's configuration as a table of categories whose rows are ConfigParameterView
 * editors, and writes edited values back to the device. OnInitialized loads the "NodeConfig" view
 * configuration. OnParametersSet and each successful edit rebuild ViewData from the current
 * NodeConfig through UpdateViewData. BuildRenderTree draws one header row per category and one
 * editor per parameter, wiring each editor's OnUpdate to OnClickUpdate together with its category
 * key. OnClickUpdate sends the value, replaces NodeConfig with the device's reply, rebuilds the
 * view and reports through the shared ApplicationState messages.
 */
namespace IXRORA.BlazorApp.Components.Controls;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Node Configuration page.
/// </summary>
public class NodeConfigView : LocalizedComponentBase
{
    /// <summary>
    /// Value-less attribute added to every element so that styles scoped to this component match
    /// its markup.
    /// </summary>
    private const string CssScope = "b-payayt9jb1";

    #region Injects
    [Inject]
    private IViewDataFactory ViewDataFactory { get; set; } = null!;
    #endregion

    #region Operating Parameters

    /// <summary>
    /// Most recently retrieved node configuration (device).
    /// </summary>
    [Parameter, EditorRequired]
    public required NodeConfig NodeConfig { get; set; } = null!;

    /// <summary>
    /// Connected device client.
    /// </summary>
    [Parameter, EditorRequired]
    public required IDeviceClient DeviceClient { get; set; } = null!;

    /// <summary>
    /// Configuration package dependencies (product)
    /// </summary>
    [Parameter, EditorRequired]
    public required RuleCondition ApiMatch { get; set; }

    #endregion // Operating Parameters

    #region Private Fields

    /// <summary>
    /// View Configuration data container
    /// </summary>
    private ViewConfig ViewConfig { get; set; } = null!;

    /// <summary>
    /// View Data container
    /// </summary>
    private Dictionary<string, LocalizedViewCategory> ViewData { get; set; } = [];

    /// <summary>
    /// Both message properties forward to ApplicationState, so the text is held outside this
    /// component.
    /// </summary>
    private string ErrorMessage 
    { 
        get => ApplicationState.ErrorMessage; 
        set => ApplicationState.ErrorMessage = value; 
    }
    
    private string StatusMessage 
    { 
        get => ApplicationState.StatusMessage; 
        set => ApplicationState.StatusMessage = value; 
    }
    #endregion // Private Fields

    #region Protected Members

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        // Get the view configuration for this element
        ViewConfig = ProductConfigService.GetViewConfig("NodeConfig");

        base.OnInitialized();
    }

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // 'NodeConfig' will be null until the page requests it
        if (NodeConfig is not null)
        {
            // When NodeConfig is null, ViewData keeps its previous contents, which is an empty
            // dictionary at first, so only an empty table renders.
            UpdateViewData();
        }

        base.OnParametersSet();
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "nodesettings-table");
        builder.AddAttribute(2, CssScope);

        // Each category yields a header row followed by its editors, in dictionary enumeration
        // order.
        foreach (KeyValuePair<string, LocalizedViewCategory> category in ViewData)
        {
            builder.OpenElement(3, "tr");
            builder.AddAttribute(4, "class", "nodesettings-section");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "th");
            builder.AddAttribute(7, "colspan", "3");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, category.Value.LocalizedViewCategoryName);

            // The info icon appears only when the category has info text. That text becomes the
            // image's title attribute, which browsers show as a tooltip.
            if (category.Value.ViewCategoryInfo.Length > 0)
            {
                builder.OpenElement(10, "img");
                builder.AddAttribute(11, "src", "icons/info_icon.svg");
                builder.AddAttribute(12, "class", "infohover");
                builder.AddAttribute(13, "title", category.Value.ViewCategoryInfo);
                builder.AddAttribute(14, CssScope);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            foreach (LocalizedViewParameter parameter in category.Value.ViewParameters)
            {
                // Each parameter gets its own ConfigParameterView instance, which receives the
                // localized parameter and raises OnUpdate with the edit.
                builder.OpenComponent<ConfigParameterView>(15);
                builder.AddComponentParameter(16, "LocalizedParameter", parameter);
                // The lambda captures category.Key so OnClickUpdate can look up the category's
                // display name and find the parameter again after ViewData is rebuilt.
                builder.AddComponentParameter(17, "OnUpdate",
                    EventCallback.Factory.Create<ConfigViewUpdateEvent>(this, update => OnClickUpdate(update, category.Key)));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }
    #endregion // Protected Members

    #region Private Methods

    /// <summary>
    /// Rebuild the view data model with the current node configuration.
    /// </summary>
    private void UpdateViewData()
    {
        // NodeConfig is the only collection passed, under the key "config/nodes", together with
        // the view configuration and ApiMatch.
        ViewData = ViewDataFactory.BuildParameterViewData(LocaleManager.CurrentLocale, new Dictionary<string, IApiParameterCollection>() 
            { { "config/nodes", NodeConfig } }, ViewConfig, ApiMatch);
    }
    #endregion // Private Methods

    #region Event Handling

    /// <summary>
    /// Callback for node configuration editor 'done' events.
    /// </summary>
    /// <param name="update">Update raised by the parameter editor.</param>
    /// <param name="category">Key of the category holding the parameter.</param>
    /// <returns><see cref="Task"/></returns>
    private async Task OnClickUpdate(ConfigViewUpdateEvent update, string category)
    {
        // Clears both messages so a result from an earlier edit does not stay on screen.
        ErrorMessage = null;
        StatusMessage = null;

        // The category name is read before the device call so the catch block can still use it.
        // The category comes from the same ViewData that rendered the editor.
        string localizedCategoryName = ViewData[category].LocalizedViewCategoryName;

        try
        {
            // The device's returned configuration replaces the parameter value here. This local
            // replacement lasts until the parent passes a new NodeConfig.
            NodeConfig = await DeviceClient.UpdateNodeAsync(NodeConfig.NodeId, update.ApiBody, update.Value);

            // Rebuilding from the reply makes the status message show the value the device
            // reports, not the value that was typed.
            UpdateViewData();

            // The parameter is matched by ApiBody inside the rebuilt category. If it is no longer
            // there, no status message is set and StatusMessage stays null. For example, a match
            // could give "Node config updated: (Network) Rate => 9600".
            LocalizedViewParameter? updatedParameter = ViewData[category].ViewParameters
                .FirstOrDefault(c => c.ApiBody == update.ApiBody);

            if (updatedParameter is not null)
            {
                // Display the result message
                StatusMessage = $"Node config updated: ({localizedCategoryName}) {updatedParameter.LocalizedName} => {updatedParameter.LocalizedValue}";
            }
        }
        catch (Exception)
        {
            // On failure there is no rebuilt parameter, so the message uses the names and value
            // carried by the editor's event. The exception is then rethrown, so it still reaches
            // whoever invoked the callback.
            ApplicationState.ErrorMessage = $"Update failed: ({localizedCategoryName}) {update.LocalizedParameterName} => " +
                $"'{update.LocalizedParameterValue}'.";

            throw;
        }
    }
    #endregion // Event Handling
}
