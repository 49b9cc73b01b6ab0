namespace IXRORA.BlazorApp.Components.Controls;

using Blazicons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Node settings card.
/// </summary>
public class SettingsView : LocalizedComponentBase
{
    private const string CssScope = "b-yutb03yfp6";

    #region Operating Parameters
    /// <summary>
    /// Connected device client.
    /// </summary>
    [Parameter, EditorRequired]
    public IDeviceClient DeviceClient { get; set; } = null!;

    /// <summary>
    /// Most recently retrieved system configuration.
    /// </summary>
    [Parameter, EditorRequired]
    public SystemConfig SystemConfig { get; set; } = null!;

    /// <summary>
    /// Most recently retrieved node info.
    /// </summary>
    [Parameter, EditorRequired]
    public NodeInfo NodeInfo { get; set; } = null!;

    /// <summary>
    /// Most recently retrieved node configuration.
    /// </summary>
    [Parameter, EditorRequired]
    public NodeConfig NodeConfig { get; set; } = null!;

    /// <summary>
    /// Configuration package dependencies (product)
    /// </summary>
    [Parameter, EditorRequired]
    public required RuleCondition ApiMatch { get; set; }

    /// <summary>
    /// Invokes a refresh of the current node information when the refresh icon is clicked
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback OnClickRefresh { get; set; }

    /// <summary>
    /// Collection of System Actions available on a Controller board.
    /// </summary>
    [Parameter, EditorRequired]
    public IEnumerable<ApiAction> SystemActions { get; set; } = [];

    /// <summary>
    /// Collection of Node Actions available on the current node.
    /// </summary>
    [Parameter, EditorRequired]
    public IEnumerable<ApiAction> NodeActions { get; set; } = [];
    #endregion

    #region Protected Members
    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nodesettings-card");
        builder.AddAttribute(2, CssScope);

        // Header with title and refresh button
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "nodesettings-header");
        builder.AddAttribute(5, CssScope);
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "nodesettings-title");
        builder.AddAttribute(8, CssScope);
        // A null default means the raw result of the lookup is shown if the key has no
        // translation.
        builder.AddContent(9, GetLocalizedUiElement("UI_Settings", null));
        builder.CloseElement();
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "nodesettings-refresh");
        builder.AddAttribute(13, "title", "Refresh");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickRefresh.InvokeAsync()));
        builder.AddAttribute(15, CssScope);
        builder.OpenComponent<Blazicon>(16);
        builder.AddComponentParameter(17, "Svg", FontAwesomeSolidIcon.ArrowsRotate);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Settings image
        builder.AddMarkupContent(19,
            $"<div class=\"nodesettings-image\" {CssScope}><img src=\"images/icons/Settings.svg\" alt=\"Settings Image\" {CssScope}></div>");

        // System config and node config are always rendered, whatever the node.
        builder.OpenComponent<SystemConfigView>(20);
        builder.AddComponentParameter(21, "DeviceClient", DeviceClient);
        builder.AddComponentParameter(22, "NodeInfo", NodeInfo);
        builder.AddComponentParameter(23, "SystemConfig", SystemConfig);
        builder.AddComponentParameter(24, "ApiMatch", ApiMatch);
        builder.CloseComponent();

        builder.OpenComponent<NodeConfigView>(26);
        builder.AddComponentParameter(27, "DeviceClient", DeviceClient);
        builder.AddComponentParameter(28, "NodeConfig", NodeConfig);
        builder.AddComponentParameter(29, "ApiMatch", ApiMatch);
        builder.CloseComponent();

        // System actions are only available on the controller node
        if (NodeInfo?.NodeId == 1)
        {
            builder.OpenComponent<SystemActionsView>(30);
            builder.AddComponentParameter(31, "DeviceClient", DeviceClient);
            builder.AddComponentParameter(32, "SystemActions", SystemActions);
            builder.CloseComponent();
        }

        // The pattern match both null-checks NodeInfo and pulls out its id. An empty action list
        // renders no actions block at all.
        if (NodeInfo?.NodeId is int nodeId && NodeActions.Any())
        {
            // NodeActionsView leaves out its own heading for node 1, so on the controller its
            // buttons follow the system actions block directly.
            builder.OpenComponent<NodeActionsView>(33);
            builder.AddComponentParameter(34, "DeviceClient", DeviceClient);
            builder.AddComponentParameter(35, "NodeId", nodeId);
            builder.AddComponentParameter(36, "NodeActions", NodeActions);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }
    #endregion
}
