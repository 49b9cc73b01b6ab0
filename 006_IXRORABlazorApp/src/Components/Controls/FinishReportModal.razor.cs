using AppConstants;
using IXRORA.BlazorApp.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace IXRORA.BlazorApp.Components.Controls;

public class FinishReportModal : LocalizedComponentBase
{
    private const string ScopeAttribute = "b-xd7dwq55ns";

    private ModalDialog ModalDialog { get; set; } = null;

    [Parameter, EditorRequired]
    public EventCallback ModalClosed { get; set; }

    private string ModalContents { get; set; } = string.Empty;

    public void Open(UploadStatus uploadStatus)
    {
        ModalDialog.Open();
        ModalContents = Enum.GetName(uploadStatus) ?? "Finished!";
        StateHasChanged();
    }

    public void Close()
    {
        _ = ModalClosed.InvokeAsync();
    }

    private string StatusTitle => ModalContents switch
    {
        "ONLINE_UPLOAD_SUCCESS" => GetLocalizedUiElement("UI_Upload_Success", "Upload Success"),
        "ONLINE_UPLOAD_SKIPPED" => GetLocalizedUiElement("UI_Upload_Skipped", "Upload Skipped"),
        _ => GetLocalizedUiElement("UI_Upload_Failed", "Upload Failed")
    };

    private string StatusText => ModalContents switch
    {
        "ONLINE_UPLOAD_SUCCESS" => GetLocalizedUiElement("UI_Upload_Success_Text", "Upload Success"),
        "ONLINE_UPLOAD_SKIPPED" => GetLocalizedUiElement("UI_Upload_Skipped_Text", "Upload Skipped"),
        _ => GetLocalizedUiElement("UI_Upload_Failed_Text", "Upload Failed")
    };

    private string StatusIcon => ModalContents switch
    {
        "ONLINE_UPLOAD_SUCCESS" => "upload_succeeded.svg",
        "ONLINE_UPLOAD_SKIPPED" => "upload_Offline.svg",
        _ => "upload_failed.svg"
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModalDialog>(0);
        builder.AddComponentParameter(1, "Title", "");
        builder.AddComponentParameter(2, "OnClosed", EventCallback.Factory.Create(this, () => ModalClosed.InvokeAsync()));
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "div");
            content.AddAttribute(5, "class", "wrapper");
            content.AddAttribute(6, ScopeAttribute);

            content.OpenElement(7, "span");
            content.AddAttribute(8, ScopeAttribute);
            content.AddContent(9, StatusTitle);
            content.CloseElement();
            content.AddMarkupContent(10, "\r\n        ");

            content.OpenElement(11, "img");
            content.AddAttribute(12, "src", "icons/" + StatusIcon);
            content.AddAttribute(13, "alt", ModalContents);
            content.AddAttribute(14, ScopeAttribute);
            content.CloseElement();
            content.AddMarkupContent(15, "\r\n\r\n        ");

            content.OpenElement(16, "p");
            content.AddAttribute(17, ScopeAttribute);
            content.AddContent(18, StatusText);
            content.CloseElement();
            content.AddMarkupContent(19, "\r\n\r\n        ");

            content.OpenElement(20, "button");
            content.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            content.AddAttribute(22, ScopeAttribute);
            content.AddContent(23, GetLocalizedUiElement("UI_Close", "Close"));
            content.CloseElement();

            content.CloseElement();
        }));
        builder.AddComponentReferenceCapture(24, value => ModalDialog = (ModalDialog)value);
        builder.CloseComponent();
    }
}
