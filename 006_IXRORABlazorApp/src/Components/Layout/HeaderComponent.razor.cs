/*
 * Shows the signed-in user's initials, the pending report queue count and cloud availability in
 * the header. OnInitialized subscribes to events from the project service, authentication state
 * provider and installer API service, and Dispose removes the same three handlers. Each handler
 * updates a field and calls StateHasChanged to re-render. Logout signs out first and only then
 * notifies the parent through LoggedOutSuccess.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Authentication;
using IXRORA.Storage;

namespace IXRORA.BlazorApp.Components.Layout;

public partial class HeaderComponent : LocalizedComponentBase, IDisposable
{
    [Parameter]
    [EditorRequired]
    public EventCallback LoggedOutSuccess { get; set; }

    private string UserInitials { get; set; }

    public async Task Logout()
    {
        await AuthenticationService.SignOutAsync();
        await LoggedOutSuccess.InvokeAsync();
    }

    protected override void OnInitialized()
    {
        // Every subscription here must be removed in Dispose, or the services keep the component
        // reachable and keep calling it after disposal.
        ProjectService.ReportQueueCountChanged += ProjectService_ReportQueueCountChanged;
        AuthenticationStateProvider.AuthenticationStateChanged += AuthenticationStateProvider_AuthenticationStateChanged;
        InstallerApiService.OnCloudAvailabilityChange += InstallerApiService_OnCloudAvailabilityChange;
        // Seeds the count at startup, since the handler only runs on later changes.
        ReportQueueCount = ProjectService.ReportQueueCount;
        UpdateView();
        base.OnInitialized();
    }

    protected override async Task OnInitializedAsync()
    {
        await InstallerApiService.UpdateCloudAvailability();
    }

    private void InstallerApiService_OnCloudAvailabilityChange(bool isAvailable)
    {
        IsOnline = isAvailable;
        StateHasChanged();
    }

    /// <summary>
    /// The task argument is ignored; UpdateView rereads AuthenticationService.CurrentUser instead.
    /// </summary>
    private void AuthenticationStateProvider_AuthenticationStateChanged(Task<AuthenticationState> task)
    {
        UpdateView();
    }

    private void ProjectService_ReportQueueCountChanged(int count)
    {
        ReportQueueCount = count;
        StateHasChanged();
    }

    private void UpdateView()
    {
        if (AuthenticationService.CurrentUser.Identity?.IsAuthenticated == true)
        {
            var claims = AuthenticationService.CurrentUser.Claims;
            // Takes the first character of each name claim, and a missing claim falls back to 'F'
            // or 'L'. For example, given_name "Ana" with no family_name gives "AL".
            var first = claims.FirstOrDefault(c => c.Type == "given_name")?.Value[0] ?? 'F';
            var last = claims.FirstOrDefault(c => c.Type == "family_name")?.Value[0] ?? 'L';
            UserInitials = $"{first}{last}";
            OfflineTimeRemaining = AuthenticationService.OfflineTimeRemaining;
        }
        else
        {
            UserInitials = null;
            OfflineTimeRemaining = TimeSpan.Zero;
        }

        StateHasChanged();
    }

    private async Task RefreshNetworkStatus()
    {
        // The message stays visible while the availability check is awaited and is cleared once it
        // completes.
        ApplicationState.StatusMessage = "Refreshing network status...";
        await InstallerApiService.UpdateCloudAvailability();
        ApplicationState.StatusMessage = null;
    }

    /// <summary>
    /// The new keyword hides the base Dispose. Handlers are detached before base.Dispose runs.
    /// </summary>
    public new void Dispose()
    {
        InstallerApiService.OnCloudAvailabilityChange -= InstallerApiService_OnCloudAvailabilityChange;
        AuthenticationStateProvider.AuthenticationStateChanged -= AuthenticationStateProvider_AuthenticationStateChanged;
        ProjectService.ReportQueueCountChanged -= ProjectService_ReportQueueCountChanged;
        base.Dispose();
    }
}
