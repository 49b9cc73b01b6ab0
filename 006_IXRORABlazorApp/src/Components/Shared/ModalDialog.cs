/*
 * Visibility is one private flag, changed only by Open and Close; while it is false the render
 * tree is empty, so ChildContent is not rendered at all. Owners call Open and Close through a
 * component reference, and the header's × button also calls Close.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace IXRORA.BlazorApp.Components.Shared;

/// <summary>
/// A dialog over the page; renders its content only while open.
/// </summary>
public class ModalDialog : ComponentBase
{
    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Raised after the dialog closed.
    /// </summary>
    [Parameter]
    public EventCallback OnClosed { get; set; }

    private bool IsOpen { get; set; }

    public void Open()
    {
        // Open and Close request a render themselves, because a parent calling them through a
        // reference does not trigger one.
        IsOpen = true;
        StateHasChanged();
    }

    public void Close()
    {
        IsOpen = false;
        StateHasChanged();
        // The callback is started after the render request but not awaited, so Close returns
        // before the owner's handler finishes.
        _ = OnClosed.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-backdrop");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "modal-dialog");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "modal-header");
        builder.OpenElement(6, "h3");
        builder.AddContent(7, Title);
        builder.CloseElement();
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "modal-close");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(11, "×");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "modal-body");
        builder.AddContent(14, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
