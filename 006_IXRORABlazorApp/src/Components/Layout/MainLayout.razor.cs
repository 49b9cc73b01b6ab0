/*
 * Handles the layout's error, login and logout outcomes, routing error and status text through the
 * injected ApplicationState and navigating with NavigationManager.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using IXRORA.BlazorApp.Components.Forms;
using IXRORA.BlazorApp.Models;
using System.Security.Claims;

namespace IXRORA.BlazorApp.Components.Layout;

public partial class MainLayout : LayoutComponentBase
{
    /// <summary>
    /// Formats the roles for display, e.g. ["Admin", "Installer"] becomes "Admin, Installer".
    /// </summary>
    private string AllowedRoles => string.Join(", ", ApplicationState.AllowedRoles);

    private ErrorBoundary _errorBoundary;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private ApplicationState ApplicationState { get; set; } = null!;

    private void OnError(Exception exception)
    {
        // Only access errors show their own message; every other exception gets the generic text.
        if (exception is UnauthorizedAccessException)
            ApplicationState.ErrorMessage = exception.Message;
        else
            ApplicationState.ErrorMessage = "Something went wrong.";
    }

    private void ClearMessages()
    {
        ApplicationState.ErrorMessage = null;
        ApplicationState.StatusMessage = null;
        // Recover lets the error boundary render its child content again.
        _errorBoundary?.Recover();
    }

    private void OnLoginSuccess(ClaimsPrincipal claimsPrincipal)
    {
        NavigationManager.NavigateTo("/start");
    }

    private void OnLoginFailed(string error)
    {
        // Reset runs first so the error message set next is not cleared by it.
        ApplicationState.Reset();
        ApplicationState.ErrorMessage = error;
    }

    private void OnLogout()
    {
        NavigationManager.NavigateTo("/");
    }
}
