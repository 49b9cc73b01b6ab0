using IXRORA.Common.Models;

namespace IXRORA.Common.Factories;

/// <summary>
/// Describes a snapshot document: who made it, when, for which box and in which phase.
/// </summary>
public class SnapshotMetaData
{
    public string AppName { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    /// <summary>"initial" or "final".</summary>
    public string SnapshotType { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;
    public string ProductConfigVersion { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Builds the snapshot document of a box and all its nodes.
/// </summary>
public static class SnapshotFactory
{
    public static SnapshotMetaData CreateMetaData(string appName, string appVersion, string snapshotType, string serialNumber, string productConfigVersion) => new()
    {
        AppName = appName,
        AppVersion = appVersion,
        SnapshotType = snapshotType,
        SerialNumber = serialNumber,
        ProductConfigVersion = productConfigVersion,
        CreatedAt = DateTime.UtcNow
    };

    public static Dictionary<string, object> Create(SystemInfo systemInfo, SystemConfig systemConfig, IEnumerable<NodeInfo> allInfoNodes, IEnumerable<NodeConfig> allConfigNodes, SnapshotMetaData metaData) => new()
    {
        ["metaData"] = metaData,
        ["systemInfo"] = systemInfo.ToSnapshotDictionary(),
        ["systemConfig"] = systemConfig.ToSnapshotDictionary(),
        ["nodeInfos"] = allInfoNodes.Select(node => node.ToSnapshotDictionary()).ToList(),
        ["nodeConfigs"] = allConfigNodes.Select(node => node.ToSnapshotDictionary()).ToList()
    };
}
