/*
 * Provides the login screen at "/" and "/login": a Start button runs a sign-in through
 * IAuthenticationService, and while that runs the component shows a spinner with a Cancel button.
 * Start and Cancel share one CancellationTokenSource, which Cancel cancels, disposes and replaces
 * with a fresh source that also cancels itself after a fixed timeout. Results are reported through
 * ApplicationState messages and the LoginSuccess and LoginFailed callbacks, and IsAuthenticating
 * chooses which of the two screens BuildRenderTree draws.
 */
namespace IXRORA.BlazorApp.Components.Forms
{
    using System.Security.Claims;
    using IXRORA.Authentication;
    using IXRORA.BlazorApp.Components.Shared;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    /// <summary>
    /// Login View
    /// </summary>
    [Route("/")]
    [Route("/login")]
    public class LoginForm : LocalizedComponentBase, IDisposable
    {
        // 3 minutes
        private const int LOGIN_TIMEOUT_MS = 180_000;

        /// <summary>
        /// Scope attribute of the component's isolated styles
        /// </summary>
        private const string CssScope = "b-84eyiwy2kp";

        /// <summary>
        /// The source cancels itself once LOGIN_TIMEOUT_MS has passed since it was created; because
        /// Start replaces it just before signing in, the 180_000 ms countdown in effect starts with
        /// each attempt.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource(LOGIN_TIMEOUT_MS);

        /// <summary>
        /// Read on each access, so it reflects whichever source Cancel installed last; SignInAsync
        /// keeps the token it was handed at call time.
        /// </summary>
        private CancellationToken CancelToken => _tokenSource.Token;

        #region Services UI

        /// <summary>
        /// authentication service
        /// </summary>
        [Inject]
        private IAuthenticationService AuthenticationService { get; set; } = null!;

        #endregion Services

        private bool IsAuthenticating { get; set; } = false;

        #region API

        /// <summary>
        /// Triggered after successful login
        /// </summary>
        [Parameter, EditorRequired]
        public EventCallback<ClaimsPrincipal> LoginSuccess { get; set; }

        /// <summary>
        /// Triggered if authentication fails
        /// </summary>
        [Parameter, EditorRequired]
        public EventCallback<string> LoginFailed { get; set; }

        /// <summary>
        /// Start asking for login
        /// </summary>
        public async Task Start()
        {
            // Start is an async onclick handler, so Blazor re-renders when it first yields,
            // showing the spinner while SignInAsync is pending, and renders again once the flag is
            // cleared at the end.
            ApplicationState.ErrorMessage = null;
            ApplicationState.StatusMessage = "Logging you in...";
            IsAuthenticating = true;

            // Cancelling first ends any earlier sign-in still holding the old token and gives this
            // attempt a new source whose timeout starts now.
            await Cancel();

            try
            {
                // A Cancel click or the timeout cancels this token and surfaces as
                // OperationCanceledException, which only updates the status message and raises
                // neither callback.
                await AuthenticationService.SignInAsync(CancelToken);
                await LoginSuccess.InvokeAsync(AuthenticationService.CurrentUser);
            }
            catch (OperationCanceledException)
            {
                ApplicationState.StatusMessage = "Authentication cancelled.";
            }
            catch (UnauthorizedAccessException invalidCredEx)
            {
                // On both failure paths the service signs out before LoginFailed is raised; an
                // UnauthorizedAccessException passes its own message, and any other exception
                // passes a fixed text.
                await AuthenticationService.SignOutAsync();
                await LoginFailed.InvokeAsync(invalidCredEx.Message);
            }
            catch (Exception)
            {
                await AuthenticationService.SignOutAsync();
                await LoginFailed.InvokeAsync("Authentication failed. Your credentials are now removed from the cache. Please try again.");
            }

            // Cleared after each caught outcome, which returns the view to the start screen.
            IsAuthenticating = false;
        }

        /// <summary>
        /// Cancel action, and terminates sign in request to server
        /// </summary>
        public async Task Cancel()
        {
            // Cancelling notifies any pending sign-in holding the old token; disposing then
            // releases its timer. The new source is ready for the next attempt.
            await _tokenSource.CancelAsync();
            _tokenSource.Dispose();
            _tokenSource = new CancellationTokenSource(LOGIN_TIMEOUT_MS);
        }

        /// <summary>
        /// Releases the timer of the last source.
        /// </summary>
        public new void Dispose()
        {
            // Only the current source needs disposing here, because Cancel disposed each earlier
            // one when it replaced it.
            _tokenSource.Dispose();
            base.Dispose();
        }

        #endregion API

        /// <summary>
        /// Renders the start screen, or a spinner with a cancel button while authenticating
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!IsAuthenticating)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "login-container");
                builder.AddAttribute(2, CssScope);
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "login-card");
                builder.AddAttribute(5, CssScope);
                builder.AddMarkupContent(6, "<img src=\"icons/logo-nornetix.svg\" alt=\"Nornetix Logo\" class=\"logo\" b-84eyiwy2kp> ");
                builder.AddMarkupContent(7, "<h2 b-84eyiwy2kp>Installer Service Tool</h2> ");

                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "class", "btn-login");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Start));
                builder.AddAttribute(11, CssScope);
                builder.AddContent(12, "Start");
                builder.CloseElement();
                builder.AddMarkupContent(13, " ");

                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "terms");
                builder.AddAttribute(16, CssScope);
                builder.AddContent(17, GetLocalizedUiElement("UI_StartScreen_TermsAndConditions", ""));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "loading-container");
                builder.AddAttribute(20, CssScope);

                builder.OpenComponent<SpinnerComponent>(21);
                builder.AddComponentParameter(22, "LoadingMessage", GetLocalizedUiElement("UI_LoginScreen_Authenticating", "Authenticating"));
                builder.CloseComponent();
                builder.AddMarkupContent(23, " ");

                builder.OpenElement(24, "button");
                // During a sign-in this cancels the token SignInAsync holds, and Start then
                // finishes through its OperationCanceledException branch.
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.AddAttribute(26, CssScope);
                builder.AddContent(27, GetLocalizedUiElement("UI_LoginScreen_Cancel", "Cancel"));
                builder.CloseElement();

                builder.CloseElement();
            }
        }
    }
}
