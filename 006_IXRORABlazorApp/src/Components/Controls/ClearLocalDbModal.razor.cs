/*
 * Shows a confirmation dialog inside a ModalDialog child. On confirm it clears the local project
 * database through IProjectService, turns off the two update-check flags, resets ApplicationState
 * and navigates to /start. A parent calls Open and Close, which act on the ModalDialog instance
 * captured while rendering. Before that first render the instance is null, so both calls only
 * re-render this component.
 */
using IXRORA.BlazorApp.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using IXRORA.Storage;

namespace IXRORA.BlazorApp.Components.Controls;

public class ClearLocalDbModal : LocalizedComponentBase
{
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree and stays null until the first render
    /// has run.
    /// </summary>
    private ModalDialog? ModalDialog { get; set; } = null;

    [Inject] private IProjectService ProjectService { get; set; } = null!;


    private void OnClickConfirm()
    {
        // The dialog closes first, and only then are the database and state cleared. The
        // navigation is the last step, so it runs after all of these changes.
        ModalDialog.Close();
        ProjectService.ClearLocalDb();

        ApplicationState.IsProductConfigUpdateChecked = false;
        ApplicationState.IsToolUpdateChecked = false;
        ApplicationState.Reset();
        // With replace set to false, /start is pushed as a new history entry. With forceLoad set
        // to false, the app navigates in-process and the page is not reloaded.
        NavigationManager.NavigateTo("/start", replace:false, forceLoad:false);
    }

    public void Open()
    {
        ModalDialog?.Open();
        StateHasChanged();
    }
    public void Close()
    {
        ModalDialog?.Close();
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModalDialog>(0);
        builder.AddComponentParameter(1, "Title", "Clear LOCAL DB");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "model-content-wrapper");
            content.AddAttribute(5, "b-u5frv702fo");
            content.AddMarkupContent(6, "<div class=\"row\" b-u5frv702fo><p b-u5frv702fo>Are you sure you want to clear the database?</p></div>\r\n        ");

            content.OpenElement(7, "div");
            content.AddAttribute(8, "class", "buttons");
            content.AddAttribute(9, "b-u5frv702fo");

            content.OpenElement(10, "button");
            content.AddAttribute(11, "class", "left-btn");
            // The confirm button runs the whole clear sequence. The cancel button below only
            // closes the dialog and changes nothing.
            content.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickConfirm));
            content.AddAttribute(13, "b-u5frv702fo");
            content.AddContent(14, "CLEAR DB");
            content.CloseElement();

            content.AddMarkupContent(15, "\r\n            ");

            content.OpenElement(16, "button");
            content.AddAttribute(17, "class", "btn btn-primary");
            content.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            content.AddAttribute(19, "b-u5frv702fo");
            content.AddContent(20, "CANCEL");
            content.CloseElement();

            content.CloseElement();
            content.CloseElement();
        }));
        // Stores the rendered ModalDialog so Open, Close and OnClickConfirm can call it. Sequence
        // numbers here stay fixed literals so the render diff can match elements between renders.
        builder.AddComponentReferenceCapture(21, value => ModalDialog = (ModalDialog)value);
        builder.CloseComponent();
    }
}
