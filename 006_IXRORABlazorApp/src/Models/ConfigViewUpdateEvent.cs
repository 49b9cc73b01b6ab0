namespace IXRORA.BlazorApp.Models;

/// <summary>
/// A value the user saved in a config parameter row, for the view that sends it to the unit.
/// </summary>
public class ConfigViewUpdateEvent
{
    public object? Value { get; init; }
    public required string ApiBody { get; init; }
    public string? LocalizedParameterName { get; init; }
    public string? LocalizedParameterValue { get; init; }
}
