/*
 * Declares the device operations a client offers: reading node and system info and configuration,
 * updating one parameter at a time, and listing or executing system and node actions. It declares
 * every IDeviceApi signature again rather than inheriting from it, and adds three node-action
 * members. All methods are asynchronous and take an optional cancellation token.
 */
using IXRORA.Common.Models;

namespace IXRORA.DeviceClient.Models;

public interface IDeviceClient
{
    Task<NodeConfig> GetNodeConfigAsync(int nodeId, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<NodeInfo> GetNodeInfoAsync(int nodeId, IEnumerable<string>? modules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<SystemConfig> GetSystemConfigAsync(IEnumerable<string>? modules = null, IEnumerable<string>? subModules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<SystemInfo> GetSystemInfoAsync(IEnumerable<string>? modules = null, IEnumerable<string>? subModules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<bool> ExecuteSystemActionAsync(ApiAction systemAction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Node counterpart of ExecuteSystemActionAsync: it takes the node id together with the action
    /// and also returns a bool.
    /// </summary>
    Task<bool> ExecuteNodeActionAsync(int nodeId, ApiAction nodeAction, CancellationToken cancellationToken = default);
    Task<NodeConfig> UpdateNodeAsync(int nodeId, string parameterName, object parameterValue, CancellationToken cancellationToken = default);
    Task<SystemConfig> UpdateSystemAsync(string moduleName, string subModuleName, string parameterName, object parameterValue, CancellationToken cancellationToken = default);
    Task<IEnumerable<NodeInfo>> GetAllInfoNodesAsync(IEnumerable<string>? modules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<IEnumerable<NodeConfig>> GetAllConfigNodesAsync(IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default);
    Task<IEnumerable<ApiAction>> GetAllSystemActionsAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Lists the actions for one node, where GetAllSystemActionsAsync takes no id.
    /// </summary>
    Task<IEnumerable<ApiAction>> GetNodeActionsAsync(int nodeId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Keyed by node id; the value type is nullable, so an entry may hold null rather than an
    /// action list.
    /// </summary>
    Task<Dictionary<int, IEnumerable<ApiAction>?>> GetAllNodeActionsAsync(CancellationToken cancellationToken = default);
}
