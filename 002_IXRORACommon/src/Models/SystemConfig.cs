/*
 * Holds the box config in three nested maps and resolves three-part API bodies to stored
 * parameters for reads, writes and snapshots.
 */
using IXRORA.Common.Factories;

namespace IXRORA.Common.Models;

/// <summary>
/// Config of the box, keyed by module and submodule; addressed as "Module.Sub.Param".
/// </summary>
public class SystemConfig : Dictionary<string, Dictionary<string, Dictionary<string, ConfigParameter>>>, IApiParameterCollection, ISnapshotSerializable
{
    private ConfigParameter? Find(string apiBody)
    {
        // A split count of 3 keeps further dots in the last part, e.g. "A.B.C.D" looks up
        // parameter "C.D" under A and B.
        var names = apiBody.Split('.', 3);
        // Fewer than three parts, or any missing level, gives null.
        return names.Length == 3 && TryGetValue(names[0], out var subModules) && subModules.TryGetValue(names[1], out var set) && set.TryGetValue(names[2], out var parameter) ? parameter : null;
    }

    public ApiParameter? GetApiParameter(string apiBody) => ApiParameter.From(Find(apiBody));

    public void UpdateApiParameter(string apiBody, object value)
    {
        if (Find(apiBody) is { } parameter) parameter.Val = value;
    }

    /// <summary>
    /// Only the outer map is new; the inner maps and the ConfigParameter objects, bounds included,
    /// go in as they are.
    /// </summary>
    public Dictionary<string, object?> ToSnapshotDictionary() => new()
    {
        ["parameters"] = this.ToDictionary(m => m.Key, m => m.Value)
    };
}
