namespace IXRORA.Common.Models;

/// <summary>
/// An action the device API offers, with the value it is sent with.
/// </summary>
public class ApiAction
{
    public string Action { get; set; } = string.Empty;
    public object? Payload { get; set; }
}
