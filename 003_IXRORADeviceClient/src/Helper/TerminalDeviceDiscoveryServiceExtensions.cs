/*
 * Shortcut overloads that fill in the service's own ComPortWhiteList, so callers pass only the box
 * serial and a cancellation token.
 */
using IXRORA.DeviceClient.Models;

namespace IXRORA.DeviceClient.Helper;

/// <summary>
/// Discovery over the ports named in the product config's white list.
/// </summary>
public static class TerminalDeviceDiscoveryServiceExtensions
{
    public static Task<DiscoveredDevice> DiscoverDeviceAsync(this ITerminalDeviceDiscoveryService discoveryService, string nornetixBoxSerial, CancellationToken cancellationToken)
        => discoveryService.DiscoverDeviceAsync(nornetixBoxSerial, discoveryService.ComPortWhiteList, cancellationToken);

    /// <summary>
    /// Searches the same port list as the single-device form, but returns every match as a list.
    /// </summary>
    public static Task<List<DiscoveredDevice>> DiscoverDevicesAsync(this ITerminalDeviceDiscoveryService discoveryService, string nornetixBoxSerial, CancellationToken cancellationToken)
        => discoveryService.DiscoverDevicesAsync(nornetixBoxSerial, discoveryService.ComPortWhiteList, cancellationToken);
}
