/*
 * Renders a fixed page at /not-found: a heading, a message and a link back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IXRORA.BlazorApp.Components.Pages;

[Route("/not-found")]
public class NotFoundPage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>NotFound</h3>\r\n\r\n");
        builder.AddMarkupContent(1, "<p>Oops, seems like that page does not exist!</p>\r\n\r\n");
        // The link has no href; its onclick runs history.back() in the browser.
        builder.AddMarkupContent(2, "<a onclick=\"history.back();\">Go Back</a>");
    }
}
