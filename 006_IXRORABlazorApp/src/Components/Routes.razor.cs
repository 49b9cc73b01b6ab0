/*
 * Guards navigation in the app's router component. It tracks whether the user is signed in, and
 * before each navigation it blocks routes whose prerequisite app state is missing. Unauthenticated
 * users may reach only the root path and the locale's help link. After each completed navigation
 * it clears the error and status messages. Subscriptions made in OnInitialized and OnAfterRender
 * are undone in Dispose.
 */
using IXRORA.BlazorApp.Models;
using IXRORA.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;

namespace IXRORA.BlazorApp.Components;

public partial class Routes : IDisposable
{
    /// <summary>
    /// Starts false and is set only by the authentication-changed event, so it stays false until
    /// that event fires.
    /// </summary>
    private bool _isAuthenticated = false;
    private string _helpUri = string.Empty;

    [CascadingParameter]
    private LocaleManager LocaleManager { get; set; } = default!;

    protected override void OnInitialized()
    {
        NavigationManager.LocationChanged += OnLocationChanged;
        AuthenticationStateProvider.AuthenticationStateChanged += AuthenticationStateProvider_AuthenticationStateChanged;
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        // Recomputed on every parameter set so the help link follows the cascaded locale when it
        // changes.
        _helpUri = ProductConfigService.GetExternalLink(LocaleManager.CurrentLocale, "help");
        base.OnParametersSet();
    }

    private void AuthenticationStateProvider_AuthenticationStateChanged(Task<AuthenticationState> task)
    {
        task.Wait();
        var authenticationState = task.Result;
        _isAuthenticated = authenticationState.User?.Identity?.IsAuthenticated ?? false;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // Registered once, on the first render, so a handler is never added twice; the
            // returned registration is kept so Dispose can remove it.
            _locationChangingHandler = NavigationManager.RegisterLocationChangingHandler(OnLocationChanging);
        }
    }

    public void Dispose()
    { 
        NavigationManager.LocationChanged -= OnLocationChanged;
        AuthenticationStateProvider.AuthenticationStateChanged -= AuthenticationStateProvider_AuthenticationStateChanged;
        _locationChangingHandler?.Dispose();
    }

    private IDisposable? _locationChangingHandler;

    private ValueTask OnLocationChanging(LocationChangingContext context)
    {
        // Link clicks, back and forward give an absolute URI inside the app, so only its path is
        // kept to match the rules below; other navigations are compared as given.
        var path = context.TargetLocation.StartsWith(NavigationManager.BaseUri, StringComparison.Ordinal)
            ? new Uri(context.TargetLocation).AbsolutePath
            : context.TargetLocation;

        // Checked before the sign-in rule, so an unauthenticated user can open the help link even
        // though it isn't "/".
        if (!_isAuthenticated && path == _helpUri)
        {
            return ValueTask.CompletedTask;
        }

        // Only the first matching rule applies, and any unlisted path passes. For example, a
        // signed-in user going to "/report" with a discovered device but no intervention is
        // blocked.
        if (!path.Equals("/") && !_isAuthenticated)
        {
            context.PreventNavigation();
        }
        else if (path.Equals("/project") && string.IsNullOrWhiteSpace(AppState.NornetixBoxSerial))
        {
            context.PreventNavigation();
        }
        else if (path.Equals("/connect") && AppState.Project is null)
        {
            context.PreventNavigation();
        }
        else if (path.Equals("/service") && AppState.DiscoveredDevice is null)
        {
            context.PreventNavigation();
        }
        else if (path.Equals("/report") && (AppState.DiscoveredDevice is null || AppState.Intervention is null))
        {
            context.PreventNavigation();
        }
        else if (path.Equals("/finish") && (AppState.DiscoveredDevice is null || AppState.Intervention is null))
        {
            context.PreventNavigation();
        }

        return ValueTask.CompletedTask;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        // Runs after every completed navigation, so messages from one page don't show on the next.
        ClearMessages();
    }

    private void ClearMessages()
    {
        AppState.ErrorMessage = null;
        AppState.StatusMessage = null;
    }
}
