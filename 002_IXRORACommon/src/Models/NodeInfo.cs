/*
 * Holds one node's info parameters grouped by module, resolves a two-part API body to a stored
 * parameter for reads and writes, and flattens everything to plain values for a snapshot.
 */
using IXRORA.Common.Factories;

namespace IXRORA.Common.Models;

/// <summary>
/// Info of one node, keyed by module; addressed as "Module.Param".
/// </summary>
public class NodeInfo(int nodeId) : Dictionary<string, InfoParameterSet>, IApiParameterCollection, ISnapshotSerializable
{
    public int NodeId { get; } = nodeId;

    public NodeDiag Diag { get; } = new();

    public class NodeDiag
    {
        public IEnumerable<string> Errors { get; set; } = [];
    }

    private InfoParameter? Find(string apiBody)
    {
        // Splits at the first dot only, so "Fan.Speed.Max" looks up parameter "Speed.Max" in
        // module "Fan".
        var names = apiBody.Split('.', 2);
        // A body without a dot, or with an unknown module or parameter, yields null.
        return names.Length == 2 && TryGetValue(names[0], out var set) && set.TryGetValue(names[1], out var parameter) ? parameter : null;
    }

    public ApiParameter? GetApiParameter(string apiBody) => ApiParameter.From(Find(apiBody));

    public void UpdateApiParameter(string apiBody, object value)
    {
        // Unknown bodies change nothing.
        if (Find(apiBody) is { } parameter) parameter.Val = value;
    }

    /// <summary>
    /// Only each parameter's Val is written, next to the node's diagnostic errors.
    /// </summary>
    public Dictionary<string, object?> ToSnapshotDictionary() => new()
    {
        ["nodeId"] = NodeId,
        ["errors"] = Diag.Errors,
        ["parameters"] = this.ToDictionary(module => module.Key, module => module.Value.ToDictionary(p => p.Key, p => p.Value.Val))
    };
}
