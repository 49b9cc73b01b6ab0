namespace IXRORA.Common.Models;

public class InfoParameter(object? value) : IInfoParameter
{
    public object? Val { get; set; } = value;
}

/// <summary>
/// Info parameters of one (sub)module, keyed by parameter name.
/// </summary>
public class InfoParameterSet : Dictionary<string, InfoParameter>
{
}
