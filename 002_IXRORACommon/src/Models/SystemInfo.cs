/*
 * Holds box-level info parameters together with the box's identity and reported errors. Reads and
 * writes share one three-part resolver. Reads fall back to the constructor's names when nothing is
 * stored, and the snapshot combines identity, errors and plain parameter values.
 */
using IXRORA.Common.Factories;

namespace IXRORA.Common.Models;

/// <summary>
/// Info of the box, keyed by module and submodule; addressed as "Module.Sub.Param".
/// The box name and subtype name given at construction answer General.Board.BoxName and
/// General.Board.BoxSubTypeName.
/// </summary>
public class SystemInfo(string? boxName, string? boxSubTypeName, string? boxSerial, IEnumerable<SystemInfo.SystemError>? errors)
    : Dictionary<string, Dictionary<string, InfoParameterSet>>, IApiParameterCollection, ISnapshotSerializable
{
    public string? BoxName { get; } = boxName;
    public string? BoxSubTypeName { get; } = boxSubTypeName;
    public string? BoxSerial { get; } = boxSerial;

    /// <summary>
    /// A null error list becomes empty, so the snapshot starts with an empty list rather than null.
    /// </summary>
    public SystemDiag Diag { get; } = new() { Errors = errors ?? [] };

    public class SystemDiag
    {
        public IEnumerable<SystemError> Errors { get; set; } = [];
    }

    /// <summary>
    /// An error reported by the box for one of its nodes.
    /// </summary>
    public class SystemError
    {
        public int Node { get; set; }
        public string Error { get; set; } = string.Empty;
    }

    private InfoParameter? Find(string apiBody)
    {
        // A split count of 3 leaves any extra dots in the parameter part.
        var names = apiBody.Split('.', 3);
        return names.Length == 3 && TryGetValue(names[0], out var subModules) && subModules.TryGetValue(names[1], out var set) && set.TryGetValue(names[2], out var parameter) ? parameter : null;
    }

    /// <summary>
    /// A stored parameter wins. Only when none is found are the constructor names used, and a null
    /// name still gives null, as does any other unknown body.
    /// </summary>
    public ApiParameter? GetApiParameter(string apiBody) => ApiParameter.From(Find(apiBody)) ?? apiBody switch
    {
        ParameterConstants.GENERAL_BOARD_BOX_NAME when BoxName != null => new ApiParameter { Value = BoxName },
        ParameterConstants.GENERAL_BOARD_BOX_SUBTYPE_NAME when BoxSubTypeName != null => new ApiParameter { Value = BoxSubTypeName },
        _ => null
    };

    public void UpdateApiParameter(string apiBody, object value)
    {
        // Only stored parameters are updated, because BoxName and BoxSubTypeName are read-only, so
        // writing their bodies does nothing unless they are also stored.
        if (Find(apiBody) is { } parameter) parameter.Val = value;
    }

    /// <summary>
    /// BoxSerial is exposed here but not through GetApiParameter.
    /// </summary>
    public Dictionary<string, object?> ToSnapshotDictionary() => new()
    {
        ["boxName"] = BoxName,
        ["boxSubTypeName"] = BoxSubTypeName,
        ["boxSerial"] = BoxSerial,
        ["errors"] = Diag.Errors,
        ["parameters"] = this.ToDictionary(m => m.Key, m => m.Value.ToDictionary(s => s.Key, s => s.Value.ToDictionary(p => p.Key, p => p.Value.Val)))
    };
}
