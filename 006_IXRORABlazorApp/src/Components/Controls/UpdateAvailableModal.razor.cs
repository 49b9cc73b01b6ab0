/*
 * Shows a modal announcing a newer version, with a download button that navigates to the external
 * update link and a close button. Callers keep a reference to this component and call Open. The
 * inner ModalDialog reference is captured only during rendering, so Open works only after the
 * component has rendered once. Confirm looks up the "toolUpdate" link for the current locale and
 * navigates there; the close button hides the same captured dialog.
 */
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Common;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace IXRORA.BlazorApp.Components.Controls;

public class UpdateAvailableModal : LocalizedComponentBase
{
    private const string CssScope = "b-87r0yzrt7o";

    /// <summary>
    /// Inserted at the {0} placeholder of the localized title text; a title text without that
    /// placeholder shows no version.
    /// </summary>
    [Parameter, EditorRequired]
    public Revision NewVersion { get; set; } = null!;

    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    private ModalDialog ModalDialog { get; set; } = null!;
    private string ModalContents { get; set; } = string.Empty;

    string ModalTitle => string.Format(GetLocalizedUiElement("UI_Modal_Update_Available_Title", "Update Available"), $"{NewVersion}");

    public void Open()
    {
        ModalDialog.Open();
    }

    public void Confirm()
    {
        // The link comes from product configuration and depends on the current locale.
        var downloadLink = ProductConfigService.GetExternalLink(LocaleManager.CurrentLocale, "toolUpdate");
        NavigationManager.NavigateTo(downloadLink, false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModalDialog>(0);
        builder.AddComponentParameter(1, "Title", "");
        // The dialog's body is passed as a render fragment, so it is built whenever the dialog
        // renders and reads the current title and localized texts at that time.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "wrapper");
            content.AddAttribute(5, CssScope);
            content.AddMarkupContent(6, "<img src=\"images/IXRORA-logo.svg\" alt=\"NORNETIX Logo\" b-87r0yzrt7o>\r\n\r\n        ");
            content.OpenElement(7, "span");
            content.AddAttribute(8, CssScope);
            content.AddContent(9, ModalTitle);
            content.CloseElement();
            content.AddMarkupContent(10, "\r\n\r\n        ");
            content.OpenElement(11, "p");
            content.AddAttribute(12, CssScope);
            content.AddContent(13, GetLocalizedUiElement("UI_Update_Available", "Update Available"));
            content.CloseElement();
            content.AddMarkupContent(14, "\r\n\r\n        ");
            content.OpenElement(15, "div");
            content.AddAttribute(16, "class", "btn-wrapper");
            content.AddAttribute(17, CssScope);
            content.OpenElement(18, "button");
            content.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
            content.AddAttribute(20, CssScope);
            content.AddContent(21, GetLocalizedUiElement("UI_Download", "Download"));
            content.CloseElement();
            content.AddMarkupContent(22, "\r\n            ");
            content.OpenElement(23, "button");
            content.AddAttribute(24, "class", "grey-btn");
            // Closes the same dialog instance that Open shows, without navigating anywhere.
            content.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModalDialog.Close));
            content.AddAttribute(26, CssScope);
            content.AddContent(27, GetLocalizedUiElement("UI_Skip_Close", "Close"));
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        // Stores the rendered dialog instance, which is the only way Open and the close button can
        // reach it.
        builder.AddComponentReferenceCapture(28, value => ModalDialog = (ModalDialog)value);
        builder.CloseComponent();
    }
}
