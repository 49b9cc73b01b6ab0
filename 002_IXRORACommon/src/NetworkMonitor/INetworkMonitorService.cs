namespace IXRORA.Common.NetworkMonitor;

/// <summary>
/// Interface for monitoring network availability and signaling UI/ViewModel reconnect logic.
/// </summary>
public interface INetworkMonitorService
{
    /// <summary>
    /// Fires when network availability changes (connected &lt;-&gt; disconnected).
    /// Subscribe in ViewModel to trigger reconnect.
    /// </summary>
    event Action? OnNetworkChange;

    /// <summary>
    /// Register the UI synchronization context for event marshaling.
    /// </summary>
    void RegisterContext(SynchronizationContext synchronizationContext);
}
