namespace IXRORA.Common.Factories;

/// <summary>
/// Marker + serializer: give me a snapshot dictionary of your runtime state.
/// </summary>
public interface ISnapshotSerializable
{
    /// <summary>
    /// Values may be null, so readers must handle a missing value for a key that is present.
    /// </summary>
    Dictionary<string, object?> ToSnapshotDictionary();
}
