namespace IXRORA.DeviceClient.Models;

/// <summary>
/// Provides Discovery Service
/// </summary>
public interface ITerminalDeviceDiscoveryService
{
    /// <summary>
    /// Texts a port's description must contain to be scanned (the product config's ComPortWhiteList)
    /// </summary>
    IEnumerable<string> ComPortWhiteList { get; }

    /// <summary>
    /// Creates a Device and other devices if any are daisy chained by calling DiscoverDevicesAsync,
    /// returns the interim/selected device instance
    /// </summary>
    /// <param name="nornetixBoxSerial">nornetix box serial</param>
    /// <param name="comPortWhiteList">comma separated list of comport names</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task<DiscoveredDevice> DiscoverDeviceAsync(string nornetixBoxSerial, IEnumerable<string> comPortWhiteList, CancellationToken cancellationToken);

    /// <summary>
    /// Discover all currently connected Serial/USB/Ethernet devices and populates a list of Terminals
    /// </summary>
    /// <param name="nornetixBoxSerial">nornetix box serial</param>
    /// <param name="comPortWhiteList">comma separated list of com port names</param>
    /// <param name="cancellationToken">Cancellation Token</param>
    Task<List<DiscoveredDevice>> DiscoverDevicesAsync(string nornetixBoxSerial, IEnumerable<string> comPortWhiteList, CancellationToken cancellationToken);
}
