/*
 * Renders a card for one node. The card holds a header with the node id and a refresh button, the
 * node's image, a component description, any active diagnostic errors with localized descriptions,
 * and categories of read-only name/value rows. All derived state is recomputed in OnParametersSet:
 * the view configuration, the error map, ViewData built from NodeInfo under "info/nodes", and the
 * image path from AssetService. BuildRenderTree only reads that state, except the component
 * description, which is looked up on each render. Refreshing is left to the parent through
 * OnClickRefresh; this view never fetches data itself.
 */
namespace IXRORA.BlazorApp.Components.Controls;

using Blazicons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Detailed view of node info.
/// </summary>
public class NodeInfoView : LocalizedComponentBase
{
    /// <summary>
    /// Value-less attribute added to every element so that styles scoped to this component match
    /// its markup.
    /// </summary>
    private const string CssScope = "b-bdjk8a5b3m";

    #region Injects
    [Inject]
    private IViewDataFactory ViewDataFactory { get; set; } = null!;

    /// <summary>
    /// Used only by SetNodeImage to turn node and product identifiers into an image path.
    /// </summary>
    [Inject]
    private IAssetService AssetService { get; set; } = null!;
    #endregion

    #region Operating Parameters
    /// <summary>
    /// Event invoked to refresh information when the refresh icon is clicked.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback OnClickRefresh { get; set; }

    /// <summary>
    /// Most recent node info retrieved.
    /// </summary>
    [Parameter, EditorRequired]
    public required NodeInfo NodeInfo { get; set; }

    /// <summary>
    /// Configuration package dependencies (product).
    /// </summary>
    [Parameter, EditorRequired]
    public required RuleCondition ApiMatch { get; set; }
    #endregion

    #region Private Fields
    /// <summary>
    /// View configuration dependencies.
    /// </summary>
    private ViewConfig ViewConfig { get; set; } = null!;

    /// <summary>
    /// View configuration data.
    /// </summary>
    private Dictionary<string, LocalizedViewCategory> ViewData { get; set; } = [];

    /// <summary>
    /// Currently active node errors.
    /// </summary>
    private Dictionary<string, string> NodeErrors { get; set; } = [];

    /// <summary>
    /// Path to the image of the node.
    /// </summary>
    private string NodeImageFilePath { get; set; } = "images/placeholder.png";

    /// <summary>
    /// Name of the node image file.
    /// </summary>
    private string NodeImageFileName => Path.GetFileNameWithoutExtension(NodeImageFilePath);

    /// <summary>
    /// Localized component description for this node.
    /// </summary>
    private string ComponentDescription => ProductConfigService
        .GetComponentDescription(LocaleManager.CurrentLocale, NodeImageFileName) ?? "n/a";
    #endregion

    #region Protected Methods
    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Get the new view configuration for this node
        ViewConfig = ProductConfigService.GetViewConfig("NodeInfo");

        // Update the node errors display
        NodeErrors.Clear();
        // NodeErrors is cleared just above and refilled here on every parameter set, so errors
        // from an earlier NodeInfo do not linger. The map is keyed by error code, so a code listed
        // twice yields a single row.
        foreach (string e in NodeInfo.Diag.Errors)
        {
            // The "device" source is searched in the current locale. When no description is found
            // the value is "", so the row shows only the code.
            NodeErrors[e] = ProductConfigService.GetLocalizedErrorDescription("device", LocaleManager.CurrentLocale, e) ?? "";
        }

        // Only NodeInfo is passed, under the key "info/nodes", together with the freshly loaded
        // view configuration and ApiMatch.
        ViewData = ViewDataFactory.BuildParameterViewData(LocaleManager.CurrentLocale, new Dictionary<string, IApiParameterCollection>() 
            { { "info/nodes", NodeInfo } }, ViewConfig, ApiMatch);

        // The image path also drives ComponentDescription, which looks up the image file name
        // without its extension. With the default "images/placeholder.png" the lookup key is
        // "placeholder". When the lookup returns null the text "n/a" is shown.
        SetNodeImage();

        base.OnParametersSet();
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The card is laid out top to bottom as header, image, and a table holding the component,
        // error and parameter sections.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nodeinfo-card");
        builder.AddAttribute(2, CssScope);

        // Header with title and refresh button
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "nodeinfo-header");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "nodeinfo-title");
        builder.AddAttribute(8, CssScope);
        builder.AddContent(9, "Node ");
        // The id is added as separate content after the literal text, so node 3 reads "Node 3".
        builder.AddContent(10, NodeInfo.NodeId);
        builder.CloseElement();
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "nodeinfo-refresh");
        builder.AddAttribute(14, "title", "Refresh");
        // The button only invokes the parent's callback. New data reaches this view as fresh
        // parameters, which OnParametersSet then processes.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickRefresh.InvokeAsync()));
        builder.AddAttribute(16, CssScope);
        builder.OpenComponent<Blazicon>(17);
        builder.AddComponentParameter(18, "Svg", FontAwesomeSolidIcon.ArrowsRotate);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Node image
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "nodeinfo-image");
        builder.AddAttribute(22, CssScope);
        builder.OpenElement(23, "img");
        // The value is the path chosen by SetNodeImage, or the placeholder path until it has run.
        builder.AddAttribute(24, "src", NodeImageFilePath);
        builder.AddAttribute(25, "alt", "Node Image");
        builder.AddAttribute(26, CssScope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "table");
        builder.AddAttribute(29, "class", "nodeinfo-table");
        builder.AddAttribute(30, CssScope);

        // Component description
        builder.OpenElement(31, "tr");
        builder.AddAttribute(32, "class", "nodeinfo-section");
        builder.AddAttribute(33, CssScope);
        builder.OpenElement(34, "th");
        builder.AddAttribute(35, "colspan", "2");
        builder.AddAttribute(36, CssScope);
        builder.AddContent(37, GetLocalizedUiElement("UI_CategoryHeader_Component", "Component"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(39, "tr");
        builder.AddAttribute(40, CssScope);
        builder.OpenElement(41, "td");
        builder.AddAttribute(42, "colspan", "2");
        builder.AddAttribute(43, CssScope);
        // ComponentDescription is a computed property, so the description lookup runs again on
        // each render using the current locale.
        builder.AddContent(44, ComponentDescription);
        builder.CloseElement();
        builder.CloseElement();

        // Active errors
        if (NodeErrors.Any())
        {
            // The errors heading and rows are rendered only when at least one error was collected.
            builder.OpenElement(45, "tr");
            builder.AddAttribute(46, "class", "nodeinfo-section");
            builder.AddAttribute(47, CssScope);
            builder.OpenElement(48, "th");
            builder.AddAttribute(49, "colspan", "2");
            builder.AddAttribute(50, CssScope);
            builder.AddContent(51, GetLocalizedUiElement("UI_CategoryHeader_Errors", "Errors"));
            builder.CloseElement();
            builder.CloseElement();

            foreach (KeyValuePair<string, string> error in NodeErrors)
            {
                builder.OpenElement(52, "tr");
                builder.AddAttribute(53, CssScope);
                builder.OpenElement(54, "td");
                builder.AddAttribute(55, "colspan", "2");
                builder.AddAttribute(56, CssScope);
                // Each error row shows the code, a space, then the localized description in
                // italics. For example, a code "E12" renders as "E12 " followed by its italic
                // text.
                builder.AddContent(57, error.Key);
                builder.AddContent(58, " ");
                builder.OpenElement(59, "i");
                builder.AddAttribute(60, CssScope);
                builder.AddContent(61, error.Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // Parameter categories
        foreach (KeyValuePair<string, LocalizedViewCategory> category in ViewData)
        {
            builder.OpenElement(62, "tr");
            builder.AddAttribute(63, "class", "nodeinfo-section");
            builder.AddAttribute(64, CssScope);
            builder.OpenElement(65, "th");
            builder.AddAttribute(66, "colspan", "2");
            builder.AddAttribute(67, CssScope);
            builder.AddContent(68, category.Value.LocalizedViewCategoryName);

            // The info icon appears only when the category has info text, which is shown as the
            // image's title tooltip.
            if (category.Value.ViewCategoryInfo.Length > 0)
            {
                builder.OpenElement(69, "img");
                builder.AddAttribute(70, "src", "icons/info_icon.svg");
                builder.AddAttribute(71, "class", "infohover");
                builder.AddAttribute(72, "title", category.Value.ViewCategoryInfo);
                builder.AddAttribute(73, CssScope);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            foreach (LocalizedViewParameter parameter in category.Value.ViewParameters)
            {
                builder.OpenElement(74, "tr");
                builder.AddAttribute(75, CssScope);
                builder.OpenElement(76, "td");
                // Name and value cells are split 60/40 across the row.
                builder.AddAttribute(77, "style", "width: 60%");
                builder.AddAttribute(78, CssScope);
                builder.AddContent(79, parameter.LocalizedName);
                builder.CloseElement();
                builder.OpenElement(81, "td");
                builder.AddAttribute(82, "style", "width: 40%");
                builder.AddAttribute(83, CssScope);
                builder.AddContent(84, parameter.LocalizedValue);
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // Closes the table, then the card's root div.
        builder.CloseElement();
        builder.CloseElement();
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Set the node image path based on the current node info.
    /// </summary>
    private void SetNodeImage()
    {
        // The node id and sub-type, together with the product fields of ApiMatch, select the
        // image.
        int nodeId = NodeInfo.NodeId;
        // If "General.SubType" is missing, the null-conditional gives null and Convert.ToInt32
        // turns null into 0. A value that cannot be converted to an integer throws.
        int nodeSubTypeId = Convert.ToInt32(NodeInfo.GetApiParameter("General.SubType")?.Value);

        // Any null ApiMatch field is passed as "", so AssetService always receives strings.
        NodeImageFilePath = AssetService.GetNodeImage(
            nodeId,
            ApiMatch.NodeType ?? "",
            ApiMatch.NetworkType ?? "",
            ApiMatch.BoxName ?? "",
            ApiMatch.BoxSubTypeName ?? "",
            nodeSubTypeId
        );
    }
    #endregion
}
