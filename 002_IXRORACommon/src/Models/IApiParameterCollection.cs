namespace IXRORA.Common.Models;

/// <summary>
/// Parameters are addressed by their body string rather than by an index.
/// </summary>
public interface IApiParameterCollection
{
    /// <summary>
    /// Update the value of a method to the send body to the server 
    /// </summary>
    void UpdateApiParameter(string apiBody, object value);

    /// <summary>
    /// Returns Api Parameter by Body
    /// </summary>
    ApiParameter? GetApiParameter(string apiBody);
}
