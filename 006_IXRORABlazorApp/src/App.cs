using IXRORA.Authentication;
using IXRORA.Common.NetworkMonitor;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace IXRORA.BlazorApp;

/// <summary>
/// The application: one window showing MainPage, which the sign-in uses as its parent window.
/// </summary>
public class App : Application
{
    private readonly IAuthenticationService _authenticationService;
    private readonly INetworkMonitorService _networkMonitorService;

    public App(IAuthenticationService authenticationService, INetworkMonitorService networkMonitorService)
    {
        _authenticationService = authenticationService;
        _networkMonitorService = networkMonitorService;
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = new Window(new MainPage()) { Title = "Installer Service Tool" };

        // Sign-in and sign-out need the client this creates; it also restores a cached account.
        _ = _authenticationService.Initialize(window);

        if (SynchronizationContext.Current is { } synchronizationContext)
            _networkMonitorService.RegisterContext(synchronizationContext);

        return window;
    }
}
