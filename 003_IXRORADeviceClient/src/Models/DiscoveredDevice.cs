using System;

namespace IXRORA.DeviceClient.Models;

/// <summary>
/// Represents a discovered device.
/// </summary>
public class DiscoveredDevice : IComparable<DiscoveredDevice>
{
    /// <summary>
    /// The port the device is connected to.
    /// </summary>
    public required string PortName;

    /// <summary>
    /// Only the presence of a box serial is compared: devices with one sort before those without,
    /// and any two with serials compare equal. A null other sorts after this one.
    /// </summary>
    public int CompareTo(DiscoveredDevice? other)
    {
        if (other == null)
            return -1;

        if (SerialNornetixBox == null)
            return other.SerialNornetixBox == null ? 0 : 1;

        return other.SerialNornetixBox == null ? -1 : 0;
    }

    /// <summary> Gets the product ID </summary>
    public int? ProductId { get; set; }
    /// <summary> The current software version </summary>
    public string? SwVersion { get; set; }
    /// <summary> The serial number of the nornetix box </summary>
    public string? SerialNornetixBox { get; set; }
    /// <summary> The serial number of the board </summary>
    public string? SerialBoardBox { get; set; }
    /// <summary> Then boards subtype </summary>
    public int? BoxSubType { get; set; }
}
