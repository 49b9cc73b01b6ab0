/*
 * Renders one device node as a list item, then renders a ComponentTreeViewNode for each child in
 * DeviceNode.Nodes, passing down the selection id, busy id, click callback and box names. Each
 * item shows an icon, its id in parentheses, its node type and at most one visible status icon.
 * The icon comes from the Icon parameter when the parent supplied one, otherwise from
 * IAssetService. Children are never given Icon, so they always look up their own. Clicks go to
 * OnClickNode only when this node is not the busy one.
 */
using System.Linq;

using IXRORA.BlazorApp.Components.Shared;

using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace IXRORA.BlazorApp.Components.Controls;

public class ComponentTreeViewNode : LocalizedComponentBase
{
    [Parameter][EditorRequired] public required ComponentTreeNode DeviceNode { get; set; }
    [Parameter][EditorRequired] public int? SelectedNodeId { get; set; }
    [Parameter][EditorRequired] public required int? BusyNodeId { get; set; }
    [Parameter][EditorRequired] public EventCallback<ComponentTreeNode> OnClickNode { get; set; }
    [Parameter][EditorRequired] public string BoxName { get; set; }
    [Parameter][EditorRequired] public string BoxSubTypeName { get; set; }


    [Parameter] public string? Icon { get; set; } = null;

    [Inject] private IAssetService AssetService { get; set; } = null!;

    private string AssetPath { get; set; } = null!;
    /// <summary>
    /// The node id is compared by value. For example, the node with id 7 is highlighted when
    /// SelectedNodeId is 7.
    /// </summary>
    private bool IsSelected => DeviceNode.NodeId.Equals(SelectedNodeId);
    private bool IsBusy => DeviceNode.NodeId.Equals(BusyNodeId);
    private bool IsErrorStatus => DeviceNode.Status.IsError;
    private bool IsWarningStatus => DeviceNode.Status.IsWarning;
    /// <summary>
    /// A node outside its valid tree location gets the tree-error icon, unless it also has an error
    /// status, which takes priority.
    /// </summary>
    private bool IsTreeErrorStatus => !DeviceNode.IsValidTreeLocation;

    protected override void OnParametersSet()
    {
        if (DeviceNode is not null)
        {
            // A parent-supplied Icon wins. Otherwise the icon is resolved from this node's own id,
            // type, network type and sub type id plus the box names.
            AssetPath = Icon ?? AssetService.GetNodeIcon(DeviceNode.NodeId, DeviceNode.NodeType, DeviceNode.NetworkType, BoxName, BoxSubTypeName, DeviceNode.SubTypeId);

        }
    }

    private void OnClicked()
    {
        // A busy node ignores clicks. The callback is started without being awaited.
        if (!IsBusy)
            OnClickNode.InvokeAsync(DeviceNode);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered without a DeviceNode, which matches the guard in OnParametersSet.
        if (DeviceNode is null)
            return;

        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "node");
        // Blazor leaves out a boolean attribute whose value is false, so "disabled" appears only
        // while the node is busy.
        builder.AddAttribute(2, "disabled", IsBusy);
        builder.AddAttribute(3, "b-nlk5orc6xh");

        builder.OpenElement(4, "div");
        // The busy node gets the same highlight as the selected one. When neither applies, the
        // class value ends in a trailing space.
        builder.AddAttribute(5, "class", "nodeContent " + (IsSelected || IsBusy ? "selected" : ""));
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClicked));
        builder.AddAttribute(7, "b-nlk5orc6xh");

        builder.OpenElement(8, "img");
        builder.AddAttribute(9, "src", AssetPath);
        builder.AddAttribute(10, "b-nlk5orc6xh");
        builder.CloseElement();

        builder.AddMarkupContent(11, "\r\n            ");

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "label");
        builder.AddAttribute(14, "b-nlk5orc6xh");
        builder.AddContent(15, "(");
        builder.AddContent(16, DeviceNode.NodeId);
        builder.AddContent(17, ")");
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n            ");

        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "label");
        builder.AddAttribute(21, "b-nlk5orc6xh");
        builder.AddContent(22, DeviceNode.NodeType);
        builder.CloseElement();

        builder.AddMarkupContent(23, "\r\n\r\n            ");

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "node-status-icon");
        builder.AddAttribute(26, "b-nlk5orc6xh");
        // Status icons exclude each other and are checked in order: error, then tree-location
        // error, then warning. A node that is both in error and warning shows only the error icon.
        if (IsErrorStatus)
        {
            builder.OpenElement(27, "img");
            builder.AddAttribute(28, "src", "icons/Error.svg");
            builder.AddAttribute(29, "title", GetLocalizedUiElement("UI_NodeErrorStatusToolTip", ""));
            builder.AddAttribute(30, "b-nlk5orc6xh");
            builder.CloseElement();
        }
        else if (IsTreeErrorStatus)
        {
            builder.OpenElement(31, "img");
            builder.AddAttribute(32, "src", "icons/Tree-Error.svg");
            builder.AddAttribute(33, "title", GetLocalizedUiElement("UI_NodeTreeErrorStatusToolTip", ""));
            builder.AddAttribute(34, "b-nlk5orc6xh");
            builder.CloseElement();
        }
        else if (IsWarningStatus)
        {
            builder.OpenElement(35, "img");
            builder.AddAttribute(36, "src", "icons/Warning.svg");
            builder.AddAttribute(37, "title", GetLocalizedUiElement("UI_NodeWarningStatusToolTip", ""));
            builder.AddAttribute(38, "b-nlk5orc6xh");
            builder.CloseElement();
        }
        else
        {
            // A fully transparent placeholder image keeps the status column the same width when
            // the node has no status to show.
            builder.AddMarkupContent(39, "<img src=\"icons/Error.svg\" style=\"opacity: 0;\" b-nlk5orc6xh>");
        }
        builder.CloseElement();

        builder.CloseElement();

        // A nested list is opened only when there is at least one child, so leaf nodes render no
        // empty ul.
        if (DeviceNode.Nodes.Any())
        {
            builder.OpenElement(40, "ul");
            builder.AddAttribute(41, "class", "children");
            builder.AddAttribute(42, "b-nlk5orc6xh");
            foreach (var childNode in DeviceNode.Nodes)
            {
                // Every child reuses sequence number 43 and has no key. The diff therefore matches
                // child components by their position in the loop, not by node identity.
                builder.OpenComponent<ComponentTreeViewNode>(43);
                builder.AddComponentParameter(44, "DeviceNode", childNode);
                builder.AddComponentParameter(45, "SelectedNodeId", SelectedNodeId);
                builder.AddComponentParameter(46, "BusyNodeId", BusyNodeId);
                // Each level re-wraps the same OnClickNode, so a click deep in the tree still
                // reaches the handler given to the top node.
                builder.AddComponentParameter(47, "OnClickNode", EventCallback.Factory.Create<ComponentTreeNode>(this, OnClickNode));
                builder.AddComponentParameter(48, "BoxName", BoxName);
                builder.AddComponentParameter(49, "BoxSubTypeName", BoxSubTypeName);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

}
