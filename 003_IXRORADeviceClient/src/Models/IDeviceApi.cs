/*
 * Declares asynchronous reads, single-parameter updates and system actions against a device, at
 * node level and at system level. Read methods take optional lists of modules, sub-modules or
 * parameters, which default to null, and every method takes an optional cancellation token.
 */
using IXRORA.Common.Models;

namespace IXRORA.DeviceClient.Models;

/// <summary>
/// Unlike IDeviceClient, this interface has no node-action members.
/// </summary>
public interface IDeviceApi
{
    Task<NodeConfig> GetNodeConfigAsync(int nodeId, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<NodeInfo> GetNodeInfoAsync(int nodeId, IEnumerable<string>? modules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<SystemConfig> GetSystemConfigAsync(IEnumerable<string>? modules = null, IEnumerable<string>? subModules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<SystemInfo> GetSystemInfoAsync(IEnumerable<string>? modules = null, IEnumerable<string>? subModules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Reports the action's outcome as a bool rather than returning a configuration object.
    /// </summary>
    Task<bool> ExecuteSystemActionAsync(ApiAction systemAction, CancellationToken cancellationToken = default);
    /// <summary>
    /// The value is typed as object, so its runtime type is left to the implementation; the call
    /// returns a NodeConfig rather than nothing.
    /// </summary>
    Task<NodeConfig> UpdateNodeAsync(int nodeId, string parameterName, object parameterValue, CancellationToken cancellationToken = default);
    Task<SystemConfig> UpdateSystemAsync(string moduleName, string subModuleName, string parameterName, object parameterValue, CancellationToken cancellationToken = default);
    /// <summary>
    /// Bulk counterpart of GetNodeInfoAsync; it takes no node id and returns a collection.
    /// </summary>
    Task<IEnumerable<NodeInfo>> GetAllInfoNodesAsync(IEnumerable<string>? modules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<IEnumerable<NodeConfig>> GetAllConfigNodesAsync(IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<IEnumerable<ApiAction>> GetAllSystemActionsAsync(CancellationToken cancellationToken = default);
}
