using IXRORA.Common.Models;
using IXRORA.Terminal.Models;

namespace IXRORA.DeviceClient.Models;

/// <summary>
/// Provides async methods for calling DeviceClient of Palette 
/// </summary>
public interface ITerminalDeviceClient
{
    #region Terminal Functionality

    /// <summary>
    /// Fetches network mode command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetNetworkCommandResult(
        string endpoint,
        string httpMethod,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches sw-version command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetSwVersionCmdResult(
        string endpoint,
        string httpMethod,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches netw serial command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetNetwSerialCommandResult(
        string endpoint,
        string httpMethod,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches comm nl info command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetCommNlInfoCommandResult(
        string endpoint,
        string httpMethod,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches board info command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetBoardInfoCommandResult(
        string endpoint,
        string httpMethod,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches status monitor info command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetStatusMonitorInfoCommandResult(
        string endpoint,
        string httpMethod,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches node info command execution result from the device
    /// synchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes a synchronous call to the device serial port.</para>
    /// </summary>
    /// <param name="nodeId">Node Id to fetch the data</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetNodeInfoCommandResult(
        int nodeId,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches sensor info command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="nodeId">Node Id to fetch the data</param>
    /// <param name="nodeType">Type of device to fetch the data</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetSensorInfoCommandResult(
        string endpoint,
        string httpMethod,
        int nodeId,
        string nodeType,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches node para get command execution result from the device
    /// asynchronously and returns the result as an enumerable collection
    /// of <see cref="ITerminalDeviceParameter"/>.
    /// <para>This method makes an asynchronous call to the device API endpoint.</para>
    /// </summary>
    /// <param name="endpoint">Command endpoint</param>
    /// <param name="httpMethod">HTTP method</param>
    /// <param name="nodeId">Node Id to fetch the data</param>
    /// <param name="nodeType">Type of device to fetch the data</param>
    /// <param name="moduleNames">A module name to lookup the result from</param>
    /// <param name="subModuleNames">A sub-module name to lookup the result from</param>
    /// <param name="parameterNames">A parameter name to lookup the result from</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>an enumerable collection of <see cref="ITerminalDeviceParameter"/></returns>
    Task<IEnumerable<ITerminalDeviceParameter>> GetNodeParaGetCommandResult(
        string endpoint,
        string httpMethod,
        int nodeId,
        string nodeType,
        IEnumerable<string> moduleNames,
        IEnumerable<string> subModuleNames,
        IEnumerable<string> parameterNames,
        CancellationToken cancellationToken);

    /// <summary>
    /// Fetches the node info of the specified nodeId
    /// </summary>
    Task<NodeInfo> GetNodeInfoAsync(
        int nodeId,
        IEnumerable<ITerminalDeviceParameter> networkCmdResult,
        IEnumerable<ITerminalDeviceParameter> swVersionCmdResult,
        IEnumerable<ITerminalDeviceParameter> commNlInfoCmdResult,
        IEnumerable<ITerminalDeviceParameter> statusMonitorInfoCmdResult,
        IEnumerable<ITerminalDeviceParameter> boardInfoCmdResult,
        IEnumerable<string> modules,
        IEnumerable<string> parameters,
        CancellationToken cancellationToken);

    #endregion Terminal Functionality
}
