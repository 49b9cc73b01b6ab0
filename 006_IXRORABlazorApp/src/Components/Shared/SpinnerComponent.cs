using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IXRORA.BlazorApp.Components.Shared;

/// <summary>
/// A spinning wheel with a message; the message may be a UI text key, which is localized.
/// </summary>
public class SpinnerComponent : LocalizedComponentBase
{
    [Parameter]
    public string? LoadingMessage { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "spinner-container");
        builder.AddMarkupContent(2, "<div class=\"spinner-wheel\"></div>");
        if (!string.IsNullOrEmpty(LoadingMessage))
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "spinner-message");
            builder.AddContent(5, GetLocalizedUiElement(LoadingMessage, LoadingMessage));
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
