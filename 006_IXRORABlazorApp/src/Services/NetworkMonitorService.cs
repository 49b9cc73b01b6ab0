using System.Net.NetworkInformation;
using IXRORA.Common.NetworkMonitor;

namespace IXRORA.BlazorApp.Services;

/// <summary>
/// Raises OnNetworkChange when the machine's network comes or goes, on the registered UI context
/// when there is one.
/// </summary>
public class NetworkMonitorService : INetworkMonitorService
{
    private SynchronizationContext? _synchronizationContext;

    public event Action? OnNetworkChange;

    public NetworkMonitorService()
    {
        NetworkChange.NetworkAvailabilityChanged += (_, _) =>
        {
            if (_synchronizationContext is null)
                OnNetworkChange?.Invoke();
            else
                _synchronizationContext.Post(_ => OnNetworkChange?.Invoke(), null);
        };
    }

    public void RegisterContext(SynchronizationContext synchronizationContext)
    {
        _synchronizationContext = synchronizationContext;
    }
}
