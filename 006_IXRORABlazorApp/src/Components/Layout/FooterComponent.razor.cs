/*
 * Renders the application footer: a left area with the error and status messages from the shared
 * application state, and a right area with the environment badge, config version, installer
 * portal, feedback, help and app version. OnInitialized subscribes to application-state property
 * changes and access-token changes, and Dispose removes both handlers. Each handler refreshes the
 * cached config version or cloud environment name and then re-renders. The feedback and
 * clear-local-DB modals exist only inside an AuthorizeView, and their fields are filled by
 * reference capture, so their Open calls depend on that render having happened. In the PRD
 * environment the badge text, the clear-DB button and the config version are hidden.
 */
using IXRORA.Authentication;
using IXRORA.BlazorApp.Components.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.ComponentModel;

namespace IXRORA.BlazorApp.Components.Layout
{
    /// <summary>
    /// IDisposable lets Dispose unhook the two event subscriptions made in OnInitialized, so the
    /// long-lived services do not keep calling into a removed component.
    /// </summary>
    public class FooterComponent : LocalizedComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        [Inject]
        private IAuthenticationService AuthenticationService { get; set; } = null!;

        /// <summary>
        /// Holds the null! placeholder until the reference capture in the Authorized fragment
        /// assigns it; the Feedback button is also only rendered for authorized users.
        /// </summary>
        private Controls.FeedbackModal FeedbackModal { get; set; } = null!;

        private Controls.ClearLocalDbModal ClearLocalDbModal { get; set; } = null!;

        private string ProductConfigVersion = string.Empty;

        private string HelpUrl = string.Empty;

        private string InstallerPortalUrl = string.Empty;

        /// <summary>
        /// Holds UNKNOWN until UpdateCloudEnvironment replaces it with the upper-cased environment
        /// from the authentication service; every PRD comparison below relies on this upper-casing.
        /// </summary>
        private string CloudEnvironmentName = UNKNOWN;

        private const string UNKNOWN = "UNKNOWN";

        private string Version => ApplicationState.AppVersion;

        private string ErrorMessage => ApplicationState.ErrorMessage;

        private string StatusMessage => ApplicationState.StatusMessage;

        protected override void OnInitialized()
        {
            ApplicationState.PropertyChanged += OnAppStateChange;
            ProductConfigVersion = ProductConfigService.ConfigVersion;
            UpdateCloudEnvironment();
            // Evaluated only here; any name other than the four listed, including UNKNOWN, yields
            // an empty URL. For example, an environment of "tst" becomes "TST" and selects the
            // second entry.
            InstallerPortalUrl = CloudEnvironmentName.ToUpper() switch
            {
                "PRD" => "https://installer.vendor-portal.example",
                "TST" => "https://installer-tst.vendor-portal.example",
                "DEV" => "https://installer-dev.vendor-portal.example",
                "INT" => "https://installer-int.vendor-portal.example",
                _ => string.Empty
            };

            // The access token can change the reported cloud environment, so the handler
            // recomputes the name and re-renders the badge.
            AuthenticationService.AccessTokenChanged += AuthenticationService_AccessTokenChangedHandler;

            base.OnInitialized();
        }

        protected override void OnParametersSet()
        {
            // Recomputed on every parameter set rather than once at init, so the help link follows
            // the current locale.
            HelpUrl = ProductConfigService.GetExternalLink(LocaleManager.CurrentLocale, "help");
            base.OnParametersSet();
        }

        public void Dispose()
        {
            ApplicationState.PropertyChanged -= OnAppStateChange;
            AuthenticationService.AccessTokenChanged -= AuthenticationService_AccessTokenChangedHandler;
            base.Dispose();
        }

        private void OnClickHelp()
        {
            // Passes forceLoad false and replace false, so navigation goes through the router and
            // adds a history entry.
            NavigationManager.NavigateTo(HelpUrl, false, false);
        }

        private void OnClickFeedback()
        {
            FeedbackModal.Open();
        }

        private void OnClickInstallerPortal()
        {
            NavigationManager.NavigateTo(InstallerPortalUrl, false, false);
        }

        private void OnClickClearLocalDB()
        {
            ClearLocalDbModal.Open();
        }

        /// <summary>
        /// Ignores which property changed: any change refreshes the cached config version and
        /// re-renders, which also refreshes the Version, ErrorMessage and StatusMessage getters.
        /// </summary>
        private void OnAppStateChange(object? sender, PropertyChangedEventArgs args)
        {
            ProductConfigVersion = ProductConfigService.ConfigVersion;
            StateHasChanged();
        }

        private void UpdateCloudEnvironment()
        {
            // Null-conditionals fall back to UNKNOWN when either the service or its
            // CloudEnvironment is null.
            CloudEnvironmentName = AuthenticationService?.CloudEnvironment?.ToUpperInvariant() ?? UNKNOWN;
        }

        private void AuthenticationService_AccessTokenChangedHandler(string accessToken)
        {
            UpdateCloudEnvironment();

            // InvokeAsync runs StateHasChanged on the component's dispatcher, as required when the
            // event arrives from another thread; the returned task is discarded.
            _ = InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "footer");
            builder.AddAttribute(1, "class", "main-footer");

            // Modals are only available to signed-in users
            builder.OpenComponent<AuthorizeView>(2);
            // The Authorized fragment renders only for an authenticated user; each render re-runs
            // the reference captures, reassigning both modal fields.
            builder.AddComponentParameter(3, "Authorized", (RenderFragment<AuthenticationState>)(context => modals =>
            {
                modals.OpenComponent<Controls.FeedbackModal>(4);
                modals.AddComponentParameter(5, "ClaimsPrincipal", context.User);
                modals.AddComponentReferenceCapture(6, reference => FeedbackModal = (Controls.FeedbackModal)reference);
                modals.CloseComponent();

                modals.OpenComponent<Controls.ClearLocalDbModal>(7);
                modals.AddComponentReferenceCapture(8, reference => ClearLocalDbModal = (Controls.ClearLocalDbModal)reference);
                modals.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "footer-left");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "message");

            // Each message block is emitted only when its value is non-null; otherwise the message
            // div stays empty.
            if (ErrorMessage != null)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "error-message");
                builder.OpenElement(15, "b");
                builder.AddContent(16, GetLocalizedUiElement("UI_Footer_MessageError", "Error"));
                builder.AddContent(17, ": ");
                builder.CloseElement();
                builder.AddContent(18, ErrorMessage);
                builder.CloseElement();
            }

            if (StatusMessage != null)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "status-message");
                builder.OpenElement(21, "b");
                builder.AddContent(22, GetLocalizedUiElement("UI_Footer_MessageStatus", "Status"));
                builder.AddContent(23, ": ");
                builder.CloseElement();
                builder.AddContent(24, StatusMessage);
                builder.CloseElement();
            }

            // Closes the message div, then the footer-left div.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "footer-right");

            builder.OpenComponent<AuthorizeView>(27);
            builder.AddComponentParameter(28, "Authorized", (RenderFragment<AuthenticationState>)(context => badge =>
            {
                badge.OpenElement(29, "span");
                badge.AddAttribute(30, "class", "badge");
                // PRD shows an empty badge; any other value is shown as is, e.g. "DEV" or
                // "UNKNOWN".
                badge.AddContent(31, CloudEnvironmentName == "PRD" ? string.Empty : CloudEnvironmentName);
                badge.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(32);
            builder.AddComponentParameter(33, "Authorized", (RenderFragment<AuthenticationState>)(context => clearDb =>
            {
                clearDb.OpenElement(34, "span");
                // In PRD the empty span is still emitted and only the button is left out.
                if (CloudEnvironmentName != "PRD")
                {
                    clearDb.OpenElement(35, "button");
                    clearDb.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickClearLocalDB));
                    clearDb.AddContent(37, "Clear Local DB");
                    clearDb.CloseElement();
                }
                clearDb.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(38, "span");
            // Outside PRD this yields the localized label, a space and the version, e.g. "Config
            // 2.4"; in PRD the span is empty.
            builder.AddContent(39, CloudEnvironmentName == "PRD" ? "" : GetLocalizedUiElement("UI_Footer_Config", "Config") + " " + ProductConfigVersion);
            builder.CloseElement();

            builder.AddMarkupContent(40, "<span class=\"divider\"></span>");

            builder.OpenComponent<AuthorizeView>(41);
            builder.AddComponentParameter(42, "Authorized", (RenderFragment<AuthenticationState>)(context => portal =>
            {
                portal.OpenElement(43, "span");
                portal.OpenElement(44, "button");
                portal.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickInstallerPortal));
                portal.AddContent(46, "Installer Portal");
                portal.CloseElement();
                portal.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenComponent<AuthorizeView>(47);
            builder.AddComponentParameter(48, "Authorized", (RenderFragment<AuthenticationState>)(context => feedback =>
            {
                feedback.OpenElement(49, "span");
                feedback.OpenElement(50, "button");
                feedback.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickFeedback));
                feedback.AddContent(52, GetLocalizedUiElement("UI_ExternalLink_Feedback", "Feedback"));
                feedback.CloseElement();
                feedback.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(53, "span");
            builder.OpenElement(54, "button");
            // Wraps the handler in an EventCallback bound to this component, so the component
            // re-renders after the click.
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickHelp));
            builder.AddContent(56, GetLocalizedUiElement("UI_ExternalLink_Help", "Help"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "span");
            builder.AddContent(58, GetLocalizedUiElement("UI_Footer_Version", "Version"));
            builder.AddContent(59, " ");
            builder.AddContent(60, Version);
            builder.CloseElement();

            // Closes footer-right, then the footer element opened at the start.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
