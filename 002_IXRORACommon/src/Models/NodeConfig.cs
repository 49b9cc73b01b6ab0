/*
 * Holds one node's config parameters in a flat map keyed by the whole API body, so lookups need no
 * dotted splitting.
 */
using IXRORA.Common.Factories;

namespace IXRORA.Common.Models;

/// <summary>
/// Config of one node, keyed by the full parameter name.
/// </summary>
public class NodeConfig(int nodeId) : Dictionary<string, ConfigParameter>, IApiParameterCollection, ISnapshotSerializable
{
    public int NodeId { get; } = nodeId;

    public ApiParameter? GetApiParameter(string apiBody) => ApiParameter.From(TryGetValue(apiBody, out var parameter) ? parameter : null);

    public void UpdateApiParameter(string apiBody, object value)
    {
        // An unknown name is ignored, and no parameter is added.
        if (TryGetValue(apiBody, out var parameter)) parameter.Val = value;
    }

    /// <summary>
    /// The snapshot keeps the ConfigParameter objects themselves, not just their Val as NodeInfo
    /// does.
    /// </summary>
    public Dictionary<string, object?> ToSnapshotDictionary() => new()
    {
        ["nodeId"] = NodeId,
        ["parameters"] = this.ToDictionary(p => p.Key, p => p.Value)
    };
}
