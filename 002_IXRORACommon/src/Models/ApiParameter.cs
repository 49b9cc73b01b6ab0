namespace IXRORA.Common.Models;

/// <summary>
/// A parameter as the API addresses it: its value and, for config parameters, its bounds.
/// </summary>
public class ApiParameter
{
    public object? Value { get; set; }
    public long? Min { get; set; }
    public long? Max { get; set; }
    public long? Inc { get; set; }

    /// <summary>
    /// Copies a stored parameter; null when there is none.
    /// </summary>
    internal static ApiParameter? From(InfoParameter? parameter)
    {
        if (parameter is null) return null;
        var config = parameter as ConfigParameter;
        return new ApiParameter { Value = parameter.Val, Min = config?.Min, Max = config?.Max, Inc = config?.Inc };
    }
}
