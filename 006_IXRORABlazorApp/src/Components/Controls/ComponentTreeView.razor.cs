/*
 * Renders the network tree card. A header holds a localized title and a refresh button that raises
 * OnClickRefresh, and below it a list whose single top item is a ComponentTreeViewNode built from
 * RootNode. The root's icon path is resolved from IAssetService on each parameter update and
 * passed down as Icon, so the root node uses it instead of looking up its own. Selection id, busy
 * id, box names and the node-click callback pass through to the node tree, and the child nodes
 * forward them further down.
 */
using Blazicons;

using IXRORA.BlazorApp.Components.Shared;

using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace IXRORA.BlazorApp.Components.Controls;


public class ComponentTreeView : LocalizedComponentBase
{
    [Parameter][EditorRequired] public int? SelectedNodeId { get; set; }
    [Parameter][EditorRequired] public int? BusyNodeId { get; set; }
    [Parameter][EditorRequired] public required string BoxName { get; set; }
    [Parameter][EditorRequired] public required string BoxSubTypeName { get; set; }
    [Parameter][EditorRequired] public required ComponentTreeNode RootNode { get; set; }
    [Parameter][EditorRequired] public EventCallback<ComponentTreeNode> OnClickNode { get; set; }
    [Parameter][EditorRequired] public EventCallback OnClickRefresh { get; set; }

    [Inject] private IAssetService AssetService { get; set; } = null!;

    /// <summary>
    /// Icon path for the root only. It is not set while RootNode is null and keeps its previous
    /// value in that case.
    /// </summary>
    private string BoxIconFileName { get; set; } = null!;

    protected override void OnParametersSet()
    {

        // The guard avoids a lookup on a missing root. The icon is recomputed from the root's id,
        // type, network type and sub type id together with the box names, so changing any of these
        // parameters changes the image.
        if (RootNode is not null)
        {
            BoxIconFileName = AssetService.GetNodeIcon(RootNode.NodeId, RootNode.NodeType, RootNode.NetworkType, BoxName, BoxSubTypeName, RootNode.SubTypeId);
        }

        // The base lifecycle call comes after the icon is set, so the icon is ready before
        // rendering.
        base.OnParametersSet();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "treeview-card");
        builder.AddAttribute(2, "b-9dh7v2pxov");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "treeview-header");
        builder.AddAttribute(5, "b-9dh7v2pxov");

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "treeview-title");
        builder.AddAttribute(8, "b-9dh7v2pxov");
        builder.AddContent(9, GetLocalizedUiElement("UI_Intervention_DeviceTreeView", "Network"));
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n\r\n        ");

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "treeview-refresh");
        builder.AddAttribute(13, "title", "Refresh");
        // The lambda forwards the click to OnClickRefresh without passing any arguments. The mouse
        // event data is dropped.
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickRefresh.InvokeAsync()));
        builder.AddAttribute(15, "b-9dh7v2pxov");
        // Draws the rotate-arrows glyph as the refresh button's only content, with the "Refresh"
        // title acting as its tooltip.
        builder.OpenComponent<Blazicon>(16);
        builder.AddComponentParameter(17, "Svg", FontAwesomeSolidIcon.ArrowsRotate);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n\r\n    ");

        builder.OpenElement(19, "ul");
        builder.AddAttribute(20, "class", "treeview-tree");
        builder.AddAttribute(21, "b-9dh7v2pxov");
        builder.OpenComponent<ComponentTreeViewNode>(22);
        builder.AddComponentParameter(23, "DeviceNode", RootNode);
        // The parent's node-click callback is handed to the root node. Each node passes it on to
        // its children, so a click at any depth reaches the same parent handler.
        builder.AddComponentParameter(24, "OnClickNode", EventCallback.Factory.Create<ComponentTreeNode>(this, OnClickNode));
        // Supplying Icon here makes the root node skip its own AssetService lookup.
        builder.AddComponentParameter(25, "Icon", BoxIconFileName);
        // Both ids go to every node unchanged. Each node compares them with its own id to decide
        // its highlight and whether it accepts clicks.
        builder.AddComponentParameter(26, "SelectedNodeId", SelectedNodeId);
        builder.AddComponentParameter(27, "BusyNodeId", BusyNodeId);
        builder.AddComponentParameter(28, "BoxName", BoxName);
        builder.AddComponentParameter(29, "BoxSubTypeName", BoxSubTypeName);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

}
