using IXRORA.Common.Models;
using IXRORA.Storage.Options;

namespace IXRORA.DeviceClient.Models;

/// <summary>
/// Defines model to pair a view action with its localized display name.
/// </summary>
public record LocalizedViewApiAction() {
    public required ViewAction ViewAction { get; set; }
    public required string LocalizedName { get; set; }
    public string ApiName => ViewAction.ApiName;
    /// <summary>
    /// Each read builds a new ApiAction, so it reflects the current ViewAction values.
    /// </summary>
    public ApiAction ApiAction => new ApiAction { Action = ViewAction.ApiName, Payload = ViewAction.ApiVal };
}
