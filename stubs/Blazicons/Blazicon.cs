// Stand-in for Blazicons' Blazicon component and its icons (package not served): every icon draws a blank placeholder, a filled square of its size and colour.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazicons
{
    /// <summary>An icon with its colour and size.</summary>
    public sealed record SvgIcon(string Color = "currentColor", string Size = "1em")
    {
        public SvgIcon WithColor(string color) => this with { Color = color };

        public SvgIcon WithSize(string size) => this with { Size = size };
    }

    /// <summary>Renders <see cref="Svg"/> as an svg element carrying the other attributes.</summary>
    public class Blazicon : ComponentBase
    {
        [Parameter] public SvgIcon? Svg { get; set; }

        [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Attributes { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var svg = Svg ?? new SvgIcon();
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "viewBox", "0 0 16 16");
            builder.AddAttribute(2, "width", svg.Size);
            builder.AddAttribute(3, "height", svg.Size);
            builder.AddAttribute(4, "fill", svg.Color);
            builder.AddMultipleAttributes(5, Attributes);
            builder.OpenElement(6, "rect");
            builder.AddAttribute(7, "width", "16");
            builder.AddAttribute(8, "height", "16");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

namespace Blazicons.FontAwesome
{
    public static class FontAwesomeSolidIcon
    {
        public static SvgIcon ArrowsRotate { get; } = new();
    }

    public static class FontAwesomeRegularIcon
    {
        public static SvgIcon TrashCan { get; } = new();
    }
}
