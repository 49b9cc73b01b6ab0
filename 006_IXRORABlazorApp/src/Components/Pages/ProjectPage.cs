/*
 * Routable page at /project that renders ProjectDetailsForm inside two nested wrapper divs, with
 * no parameters or state of its own.
 */
using IXRORA.BlazorApp.Components.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace IXRORA.BlazorApp.Components.Pages
{
    [Route("/project")]
    public class ProjectPage : ComponentBase
    {
        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can diff successive renders
        /// reliably.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "projectDetail-wrapper");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "project-info-wrapper");
            builder.OpenComponent<ProjectDetailsForm>(4);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
