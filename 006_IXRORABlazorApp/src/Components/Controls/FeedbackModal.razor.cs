/*
 * Lets the user write feedback and hands it to their mail client through a mailto link.
 * OnInitialized reads the recipient address from product config and the user's email claim, and
 * builds the subject from app name and version. Open shows the dialog and fills the text area with
 * a template that includes the current config version. Edits flow back through HandleOnChange, and
 * OnClickSend escapes recipient, subject and body into the link.
 */
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Services;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Security.Claims;

namespace IXRORA.BlazorApp.Components.Controls
{
    public partial class FeedbackModal : LocalizedComponentBase
    {
        [Parameter]
        public ClaimsPrincipal ClaimsPrincipal { get; set; }

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null;

        private ModalDialog ModalDialog { get; set; } = null;

        private string TextAreaContent { get; set; } = string.Empty;
        private string UserFeedbackEmailAddress = string.Empty;
        private string UserFeedbackSubject = string.Empty;
        private string UserEmail = string.Empty;
        private string ProductConfigVersion = string.Empty;

        private string AppName => ApplicationState.AppName;
        private string AppVersion => ApplicationState.AppVersion;

        protected override void OnInitialized()
        {
            UserFeedback userFeedbackSettings = ProductConfigService.GetUserFeedbackSettings();

            // ClaimsPrincipal must be supplied before initialization or this throws. A missing
            // email claim gives an empty string, so the template then reads "user: " with nothing
            // after it.
            UserEmail = ClaimsPrincipal.Claims.FirstOrDefault(c => c.Type == "email")?.Value ?? "";
            UserFeedbackEmailAddress = userFeedbackSettings.EmailAddress;
            UserFeedbackSubject = $"{AppName} {AppVersion}";

            base.OnInitialized();
        }

        private void OnClickSend()
        {
            // Each part is escaped so that characters such as & or ? and the body's line breaks
            // cannot break the query; for example, "a&b" becomes "a%26b".
            string escapedEmailTo = Uri.EscapeDataString(UserFeedbackEmailAddress);
            string escapedSubject = Uri.EscapeDataString(UserFeedbackSubject);
            string escapedBody = Uri.EscapeDataString(TextAreaContent);
            NavigationManager.NavigateTo($"mailto:{escapedEmailTo}?subject={escapedSubject}&body={escapedBody}");
        }

        public void Open()
        {
            ModalDialog.Open();
            // Read on every open rather than at init, so the template shows the config version
            // current at that moment.
            ProductConfigVersion = ProductConfigService.ConfigVersion;
            // Reseeding here throws away any unsent text from an earlier opening.
            InitTextArea();
            StateHasChanged();
        }

        public void Close()
        {
            ModalDialog.Close();
            StateHasChanged();
        }

        private void InitTextArea()
        {
            TextAreaContent =
                 $"<Feedback>\r\n\r\n" +
                 $"****************************************\r\n" +
                 $"user: {UserEmail}\r\n" +
                 $"application: {AppName}\r\n" +
                 $"version: {AppVersion}\r\n" +
                 $"config: {ProductConfigVersion}";
        }

        private void HandleOnChange(ChangeEventArgs e)
        {
            // Interpolation turns a null value into an empty string.
            TextAreaContent = $"{e.Value}";
        }
    }
}
