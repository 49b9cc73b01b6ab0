using IXRORA.Storage.Options;
using Microsoft.Extensions.Logging;
using System.Collections;
using IXRORA.Common;
using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Terminal;
using IXRORA.Terminal.Commands;
using IXRORA.Terminal.Models;
using IXRORA.Terminal.Options;

namespace IXRORA.DeviceClient
{
    public partial class TerminalDeviceClient : IDeviceClient, ITerminalDeviceClient
    {
        /// <summary>
        /// These path keys select the command mappings in _apiConversion.UrlMapping and also name
        /// the rule set passed to ApplyTerminalRules; the bare path serves the box itself and the
        /// "/nodes" path its network nodes.
        /// </summary>
        const string INFO = "info";
        const string INFO_NODES = "info/nodes";
        const string CONFIG = "config";
        const string CONFIG_NODES = "config/nodes";
        const string ACTION = "action";
        const string ACTION_NODES = "action/nodes";

        /// <summary>
        /// Method keys for the second level of UrlMapping: GET entries serve reads, POST entries
        /// name the available actions and PATCH entries carry writes.
        /// </summary>
        const string GET = "GET";
        const string POST = "POST";
        const string PATCH = "PATCH";

        private readonly ILogger<IDeviceClient> _logger;
        private readonly ITerminalCommandFactory _terminalCommandFactory;
        private readonly ITerminalCommandService _terminalCommandService;
        private readonly IErrorConversionService _errorConversionService;
        private readonly IApiRuleService _apiRuleService;
        /// <summary>
        /// The product id conversion supplies the box name and product id placed in rule
        /// conditions; the subtype conversion maps the subtype id read from the board to the name
        /// placed there too.
        /// </summary>
        private readonly ProductIdConversion _productIdConversion;
        private readonly BoxSubTypeConversion _boxSubTypeConversion;
        /// <summary>
        /// The mapping decides which commands may be sent for each path and method, supplies each
        /// command's timeout and retry count, and holds the API names that become actions.
        /// </summary>
        private readonly ApiConversion _apiConversion;

        public TerminalDeviceClient(
            ILogger<IDeviceClient> logger,
            ITerminalCommandFactory terminalCommandFactory,
            ITerminalCommandService terminalCommandService,
            IErrorConversionService errorConversionService,
            IApiRuleService terminalApiRuleService,
            ProductIdConversion productIdConversion,
            BoxSubTypeConversion boxSubTypeConversion,
            ApiConversion apiConversion)
        {
            _logger = logger;
            _terminalCommandFactory = terminalCommandFactory;
            _terminalCommandService = terminalCommandService;
            _errorConversionService = errorConversionService;
            _apiRuleService = terminalApiRuleService;
            _productIdConversion = productIdConversion;
            _boxSubTypeConversion = boxSubTypeConversion;
            _apiConversion = apiConversion;
        }

        private string BoxName => _productIdConversion.BoxName;
        /// <summary>
        /// Setting the id also refreshes the cached name: null becomes 0, and an id with no entry
        /// in SubTypeMap gives "n/a". For example, a board that reports no BoxSubType stores 0 and
        /// takes the name SubTypeMap holds for 0, or "n/a" if it holds none.
        /// </summary>
        private int? BoxSubTypeId
        {
            get => _boxSubTypeId;
            set
            {
                _boxSubTypeId = value ?? 0;
                _boxSubTypeName = _boxSubTypeConversion.SubTypeMap.TryGetValue(_boxSubTypeId ?? 0, out var result) ? result : "n/a";
            }
        }
        private string? BoxSubTypeName => _boxSubTypeName;
        
        /// <summary>
        /// Both fields are written only through the BoxSubTypeId setter, which keeps id and name in
        /// step.
        /// </summary>
        private int? _boxSubTypeId;
        private string? _boxSubTypeName;


        /// <summary>
        /// Only "RebootBox" is handled; any other action name throws NotImplementedException, and
        /// true is returned once the reboot sequence has run, without looking at the command's
        /// reply.
        /// </summary>
        public async Task<bool> ExecuteSystemActionAsync(ApiAction systemAction, CancellationToken cancellationToken = default)
        {
            switch (systemAction.Action)
            {
                case "RebootBox":
                {
                    // Reset runs with CancellationToken.None, so the caller's token cannot stop
                    // it; if InvokeCommandAsync finds the command unsupported it sends nothing,
                    // and the connection reset below still happens.
                    await InvokeCommandAsync(ACTION, POST, _terminalCommandFactory.CreateCommand(TerminalCommandType.Reset), [], [], [], CancellationToken.None);
                    
                    // The connection is reset only after Reset has been sent and a 500 ms pause
                    // has passed; this pause takes no token and cannot be cancelled.
                    await Task.Delay(500);
                    await _terminalCommandService.ResetDeviceConnectionAsync();
                    break;
                }

                default:
                    throw new NotImplementedException();
            }
            return true;
        }

        /// <summary>
        /// Box actions come from the GET entries under the action path and are then filtered by the
        /// rule service for this box.
        /// </summary>
        public Task<IEnumerable<ApiAction>> GetAllSystemActionsAsync(CancellationToken cancellationToken = default)
        {
            // Only entries that have an ApiName become actions. The ?? [] never applies, because
            // ToList does not return null. The list holds the objects the rules remove.
            var commands = _apiConversion.UrlMapping[ACTION][GET].Where(cmd => cmd.ApiName != null).Select(cmd => new ApiAction { Action = cmd.ApiName! }).ToList() ?? [];
            
            // The box is described as node 1 of type "BOX" on network "VIRT", so rules keyed on
            // node fields can match it as well; the subtype name here is null until system info or
            // config has been read.
            var ruleCondition = new RuleCondition
            {
                BoxName = BoxName,
                BoxProductId = _productIdConversion.ProductId,
                BoxSubTypeName = BoxSubTypeName,
                NetworkType = "VIRT",
                NodeId = 1,
                NodeType = "BOX"
            };
            
            // The rules run synchronously, and the filtered list is wrapped in a completed task.
            return Task.FromResult(_apiRuleService.ApplyTerminalRules(ACTION, commands, ruleCondition));
        }

        /// <summary>
        /// Maps an API action name to a node command; only "SetIdentify" and "Reboot" are handled,
        /// and any other name throws NotImplementedException.
        /// </summary>
        public async Task<bool> ExecuteNodeActionAsync(int nodeId, ApiAction nodeAction, CancellationToken cancellationToken = default)
        {
            switch (nodeAction.Action)
            {
                case "SetIdentify":
                {
                    // The payload is turned into text, trimmed and compared without case, so "
                    // True " gives 1, while "false", "yes" or a null payload give 0; that 1 or 0
                    // is the second NodeShow argument after the node id.
                    var value = $"{nodeAction.Payload}".Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;

                    await InvokeCommandAsync(ACTION_NODES, POST,
                        _terminalCommandFactory.CreateCommand(TerminalCommandType.NodeShow, [nodeId, value]), [], [], [], cancellationToken);
                    break;
                }

                case "Reboot":
                {
                    // NodeReset takes only the node id; true is returned without checking the
                    // reply, and also when the command is unsupported and nothing was sent.
                    await InvokeCommandAsync(ACTION_NODES, POST,
                        _terminalCommandFactory.CreateCommand(TerminalCommandType.NodeReset, [nodeId]), [], [], [], cancellationToken);
                    break;
                }

                default:
                    throw new NotImplementedException();
            }
            
            return true;
        }

        /// <summary>
        /// Computes the actions of every node and picks this one; a node missing from the network,
        /// or left with no action after the rules, yields an empty sequence.
        /// </summary>
        public async Task<IEnumerable<ApiAction>> GetNodeActionsAsync(int nodeId, CancellationToken cancellationToken = default)
        {
            var allNodeActions = await GetAllNodeActionsAsync(cancellationToken);
            allNodeActions.TryGetValue(nodeId, out var actions);
            return actions ?? [];
        }

        /// <summary>
        /// The result maps node id to the actions the rules allow for that node; nodes left with
        /// none get no key, and an empty dictionary is returned when the mapping has no node action
        /// path.
        /// </summary>
        public async Task<Dictionary<int, IEnumerable<ApiAction>>> GetAllNodeActionsAsync(CancellationToken cancellationToken = default)
        {
            var result = new Dictionary<int, IEnumerable<ApiAction>>();
            
            // Get commands from API conversion config
            if (!_apiConversion.UrlMapping.TryGetValue(ACTION_NODES, out var methods))
            {
                return result;
            }

            // Entries without an ApiName become actions with an empty name. They are listed once,
            // so the rules remove the same objects they were given.
            var availableActions = methods[GET].Select(cmd => new ApiAction { Action = cmd.ApiName ?? "" }).ToList();
            
            // Extract node IDs from network
            var networkCmdResult = await GetNetworkCommandResult(CONFIG_NODES, GET, [], [], [], cancellationToken) ?? [];
            // The network result holds many parameters per node, so distinct keys give one entry
            // per node; every parameter here must carry a node id, since Key!.Value is read
            // without a check.
            var uniqueNodeIds = networkCmdResult.DistinctBy(tp => tp.Key).Select(tp => tp.Key!.Value);
            var applicableRuleConditions = new List<RuleCondition>();
            foreach (var nodeId in uniqueNodeIds)
            {
                // Network type and node type come from the node's General parameters and reach the
                // rule service as they are, null included when the node does not report them.
                var nodeNetworkType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.NetworkType");
                var nodeType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.Type");
                applicableRuleConditions.Add(new RuleCondition
                {
                    BoxName = BoxName,
                    BoxSubTypeName = BoxSubTypeName,
                    BoxProductId = _productIdConversion.ProductId,
                    NodeId = nodeId,
                    NetworkType = nodeNetworkType,
                    NodeType = nodeType
                });
            }

            foreach (var cond in applicableRuleConditions)
            {
                if (cond.NodeId != null)
                {
                    // Every node is checked against the same availableActions list. For example,
                    // if the rules allow only Reboot for a wired node, that node maps to one
                    // action, and a node with no allowed action gets no entry.
                    var filteredActions = _apiRuleService.ApplyTerminalRules(ACTION_NODES, availableActions, cond);
                    if (filteredActions.Any())
                    {
                        result[cond.NodeId.Value] = filteredActions;
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Lists node ids from the Network command and reads each node's configuration in turn;
        /// each GetNodeConfigAsync call runs its own Network command and rule pass, so the number
        /// of device calls grows with the node count.
        /// </summary>
        public async Task<IEnumerable<NodeConfig>> GetAllConfigNodesAsync(IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default)
        {
            parameters ??= [];
            var configNodes = new List<NodeConfig>();
            
            var networkCmdResult = await GetNetworkCommandResult(CONFIG_NODES, GET, [], [], [], cancellationToken) ?? [];
            // Only keys that hold an int count, and the HashSet drops repeats, so each node
            // appears once however many parameters it has.
            var nodeIds = networkCmdResult.Where(x => x.Key is int).Select(x => x.Key!.Value).ToHashSet();
            
            foreach (var nodeId in nodeIds)
            {
                configNodes.Add(await GetNodeConfigAsync(nodeId, parameters, cancellationToken));
            }
            
            return configNodes;
        }

        /// <summary>
        /// The shared commands run once for the whole network and their results are handed to the
        /// per-node overload, so a node does not repeat them.
        /// </summary>
        public async Task<IEnumerable<NodeInfo>> GetAllInfoNodesAsync(IEnumerable<string>? modules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default)
        {
            modules ??= [];
            parameters ??= [];
            // Errors are wanted when no modules are given or one of them equals "Diag" ignoring
            // case; for example ["diag"] and [] both include them, ["Ventilation"] does not.
            var isErrorsIncluded = modules.Contains("Diag", StringComparer.OrdinalIgnoreCase) || !modules.Any();
            var infoNodes = new List<NodeInfo>();
            
            // Every command gets the same module and parameter filter, so one that covers none of
            // them is not sent and yields an empty list; the commands are awaited one after
            // another.
            var networkCmdResult       = await GetNetworkCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
            var swVersionCmdResult     = await GetSwVersionCmdResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
            var commNlInfoCmdResult    = await GetCommNlInfoCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
            var boardInfoCmdResult     = await GetBoardInfoCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
            // StatusMonitorInfo carries the box diagnostic errors and is skipped when errors are
            // not wanted.
            var statusMonitorInfoCmdResult = isErrorsIncluded ? await GetStatusMonitorInfoCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) : [];
            
            var nodeIds = networkCmdResult.Where(x => x.Key is int).Select(x => x.Key!.Value).ToHashSet();
            
            foreach (var nodeId in nodeIds)
            {
                infoNodes.Add(await GetNodeInfoAsync(nodeId, networkCmdResult, swVersionCmdResult, commNlInfoCmdResult, 
                    statusMonitorInfoCmdResult, boardInfoCmdResult, modules, parameters, cancellationToken));
            }
            
            return infoNodes;
        }

        /// <summary>
        /// Builds one node's info from results the caller fetched for the whole network, querying
        /// only node-specific extras here. Node 1 takes the box board, software version, global
        /// diagnostic errors and sensor info; other nodes take their own errors and, depending on
        /// node type and network type, detail queries.
        /// </summary>
        public async Task<NodeInfo> GetNodeInfoAsync(
            int nodeId, 
            IEnumerable<ITerminalDeviceParameter> networkCmdResult, 
            IEnumerable<ITerminalDeviceParameter> swVersionCmdResult, 
            IEnumerable<ITerminalDeviceParameter> commNlInfoCmdResult, 
            IEnumerable<ITerminalDeviceParameter> statusMonitorInfoCmdResult, 
            IEnumerable<ITerminalDeviceParameter> boardInfoCmdResult, 
            IEnumerable<string> modules, 
            IEnumerable<string> parameters, 
            CancellationToken cancellationToken)
        {
            // Recomputed from modules with the same test as GetAllInfoNodesAsync, so both agree on
            // whether errors are included.
            var isErrorsIncluded = modules.Contains("Diag", StringComparer.OrdinalIgnoreCase) || !modules.Any();
            var terminalParameters = new List<ITerminalDeviceParameter>();
            var errors = new List<string>();

            // Fetch node-specific parameters
            var addr = networkCmdResult.GetParameterValue<int?>(nodeId, "General.Addr");
            var subAddr = networkCmdResult.GetParameterValue<int?>(nodeId, "General.SubAddr");
            var nodeType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.Type");
            var networkType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.NetworkType");
            var commErrorCtr = networkCmdResult.GetParameterValue<int?>(nodeId, "NetworkNornetix.CommErrorCtr") ?? 0;
            // These type checks decide which extra commands run: a "BS" prefix adds sensor info,
            // "RF" adds CommNlInfo data, "RF" or "WI" allows the detail queries, and "WXSENSOR"
            // adds the subtype lookup.
            var isBoxSensor = (nodeType ?? "").StartsWith("BS");
            var isRfNode = (networkType ?? "").Equals("RF");
            var isWiredNode = (networkType ?? "").Equals("WI");
            // Any type that starts with "UCBAT" counts.
            var isUcBat = (nodeType ?? "").StartsWith("UCBAT");
            var isWeatherStation = (nodeType ?? "").Equals("WXSENSOR");

            // Add all parameters for this node
            terminalParameters.AddRange(networkCmdResult.Where(p => p.Key.Equals(nodeId)));

            // Node 1 takes the board and software version results whole, without filtering by key.
            if (nodeId.Equals(1))
            {
                terminalParameters.AddRange(boardInfoCmdResult);
                terminalParameters.AddRange(swVersionCmdResult);
                // Node errors are global diag errors. Only 1 node will return the errors
                if (isErrorsIncluded)
                {
                    foreach (var error in statusMonitorInfoCmdResult.GetParameterValue<IEnumerable<string>>("Diag.Errors") ?? [])
                    {
                        errors.Add(error ?? "");
                    }
                }
                    
                // Box sensor added as WS100 (same processing as BS100)
                var sensorInfoResult = await GetSensorInfoCommandResult(INFO_NODES, GET, nodeId, nodeType ?? "", modules, [], parameters, cancellationToken);
                terminalParameters.AddRange(sensorInfoResult);
            }
            else
            {
                // When errors are not wanted the empty list is used; a missing Diag.Errors also
                // falls back to empty, and any null entries are added as they are.
                var nodeErrors = (isErrorsIncluded ? networkCmdResult.GetParameterValue<List<string?>>(nodeId, "Diag.Errors") : []) ?? [];
                errors.AddRange(nodeErrors);
                //Ok for versions with bug CommErrorCtr
                //UC-Bat not tested for cnt
                if (!isUcBat && (isWiredNode || isRfNode))
                {
                    // A missing counter counts as 0, so the detail queries run; for example a
                    // counter of 9 runs NodeInfo and NodeParaGet, while a counter of 10 or more
                    // skips both and leaves only network data for the node.
                    if (commErrorCtr < 10)
                    {
                        //Not possible to do in previous command, because the api Network/Serial only returns values with asso
                        var nodeInfoCmdResult = await GetNodeInfoCommandResult(nodeId, modules, [], parameters, cancellationToken);
                        terminalParameters.AddRange(nodeInfoCmdResult);
                        
                        var nodeParaGetResult = await GetNodeParaGetCommandResult(INFO_NODES, GET, nodeId, nodeType ?? "", modules, [], parameters, cancellationToken);
                        terminalParameters.AddRange(nodeParaGetResult);
                    }
                }

                if (isRfNode)
                {
                    // CommNlInfo entries are keyed by the node's address, not its node id, so they
                    // are matched on addr.
                    terminalParameters.AddRange(commNlInfoCmdResult.Where(x => x.Key.Equals(addr)));
                }
                
                // Box sensor nodes get the same sensor info command that node 1 uses.
                if (isBoxSensor)
                {
                    var sensorInfoResult = await GetSensorInfoCommandResult(INFO_NODES, GET, nodeId, nodeType ?? "", modules, [], parameters, cancellationToken);
                    terminalParameters.AddRange(sensorInfoResult);
                }
                
                // The subtype lookup needs both address parts, so a weather station lacking either
                // one gets no General.SubType entry.
                if (isWeatherStation && addr is int && subAddr is int)
                {
                    var wxSubType = await GetWeatherStationSubType(nodeId, addr.Value, subAddr.Value, cancellationToken);
                    terminalParameters.Add(wxSubType);
                }
            }

            // The info rules see box name, subtype name, node id and node type only; product id
            // and network type stay unset here, unlike the config rules.
            terminalParameters = _apiRuleService.ApplyTerminalRules(INFO_NODES, terminalParameters, new RuleCondition
            {
                BoxName = BoxName, 
                BoxSubTypeName = BoxSubTypeName, 
                NodeId = nodeId,
                NodeType = nodeType
            }).ToList();

            // The version is read after the rules, so it comes from what the rules kept: node 1
            // uses the box version, other nodes their own, and ConvertErrorCodes receives it
            // together with the raw codes.
            var nodeSwVersion = nodeId == 1
                ? $"{terminalParameters.GetParameterValue("General.Board.SwVersionBox")}"
                : $"{terminalParameters.GetParameterValue("General.SwVersion")}";
            // The module and parameter filters are passed on to MapToInfoNode with
            // ignoreNullValues set.
            return terminalParameters.MapToInfoNode(nodeId, _errorConversionService.ConvertErrorCodes(nodeSwVersion, errors), modules, parameters, ignoreNullValues: true);
        }

        /// <summary>
        /// Serves a single node, so it fetches only what this node needs: Network and NetwSerial
        /// for every node, the box commands only for node 1, and CommNlInfo only for RF nodes.
        /// Unlike the overload used by GetAllInfoNodesAsync, it also adds the node's NetwSerial
        /// parameters.
        /// </summary>
        public async Task<NodeInfo> GetNodeInfoAsync(int nodeId, IEnumerable<string>? modules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default)
        {
            modules ??= [];
            parameters ??= [];
            // Only fetch information that for executing depending commands is required.
            var terminalParameters = new List<ITerminalDeviceParameter>();
            var errors = new List<string>();
            var isErrorsIncluded = modules.Contains("Diag", StringComparer.OrdinalIgnoreCase) || !modules.Any();
            
            var networkCmdResult = await GetNetworkCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
            var netwSerialCmdResult = await GetNetwSerialCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
            
            var addr = networkCmdResult.GetParameterValue<int?>(nodeId, "General.Addr");
            var subAddr = networkCmdResult.GetParameterValue<int?>(nodeId, "General.SubAddr");
            var nodeType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.Type");
            var networkType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.NetworkType");
            var commErrorCtr = networkCmdResult.GetParameterValue<int?>(nodeId, "NetworkNornetix.CommErrorCtr") ?? 0;
            var isBoxSensor = (nodeType ?? "").StartsWith("BS");
            var isRfNode = (networkType ?? "").Equals("RF");
            var isWiredNode = (networkType ?? "").Equals("WI");
            var isUcBat = (nodeType ?? "").StartsWith("UCBAT");
            var isWeatherStation = (nodeType ?? "").Equals("WXSENSOR");
            
            terminalParameters.AddRange(networkCmdResult.Where(p => p.Key.Equals(nodeId)));
            // NetwSerial entries are keyed by node id like the network ones; this source appears
            // only in the single-node path.
            terminalParameters.AddRange(netwSerialCmdResult.Where(p => p.Key.Equals(nodeId)));

            if (nodeId.Equals(1))
            {
                var swVersionCmdResult = await GetSwVersionCmdResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
                var boardInfoCmdResult = await GetBoardInfoCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
                // Each box command still passes the module and parameter filter and returns an
                // empty list when filtered out; StatusMonitorInfo is not even attempted when
                // errors are not wanted.
                var statusMonitorInfoCmdResult = isErrorsIncluded ? await GetStatusMonitorInfoCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) : [];
                var sensorInfoResult = await GetSensorInfoCommandResult(INFO_NODES, GET, nodeId, nodeType ?? "", modules, [], parameters, cancellationToken) ?? [];
                terminalParameters.AddRange(boardInfoCmdResult);
                terminalParameters.AddRange(swVersionCmdResult);
                terminalParameters.AddRange(sensorInfoResult);
                // Node errors are global diag errors. Only 1 node will return the errors
                foreach (var error in statusMonitorInfoCmdResult.GetParameterValue<IEnumerable<string>>("Diag.Errors") ?? [])
                {
                    errors.Add(error ?? "");            
                }
            }
            else
            {
                var nodeErrors = (isErrorsIncluded ? networkCmdResult.GetParameterValue<List<string?>>(nodeId, "Diag.Errors") : []) ?? [];
                errors.AddRange(nodeErrors);
                //Ok for versions with bug CommErrorCtr
                //UC-Bat not tested for cnt
                if (!isUcBat && (isWiredNode || isRfNode))
                {
                    // The same counter rule as the multi-node path applies: below 10, or missing,
                    // the detail queries run.
                    if (commErrorCtr < 10)
                    {
                        //Not possible to do in previous command, because the api Network/Serial only returns values with asso
                        var nodeInfoCmdResult = await GetNodeInfoCommandResult(nodeId, modules, [], parameters, cancellationToken);
                        terminalParameters.AddRange(nodeInfoCmdResult);
                        
                        var nodeParaGetResult = await GetNodeParaGetCommandResult(INFO_NODES, GET, nodeId, nodeType ?? "", modules, [], parameters, cancellationToken);
                        terminalParameters.AddRange(nodeParaGetResult);
                    }
                }

                if (isRfNode)
                {
                    // CommNlInfo is fetched only for an RF node and then matched by address.
                    var commNlInfoCmdResult = await GetCommNlInfoCommandResult(INFO_NODES, GET, modules, [], parameters, cancellationToken) ?? [];
                    terminalParameters.AddRange(commNlInfoCmdResult.Where(x => x.Key.Equals(addr)));
                }
                
                if (isBoxSensor)
                {
                    var sensorInfoResult = await GetSensorInfoCommandResult(INFO_NODES, GET, nodeId, nodeType ?? "", modules, [], parameters, cancellationToken) ?? [];
                    terminalParameters.AddRange(sensorInfoResult);
                }

                if (isWeatherStation && addr is int && subAddr is int)
                {
                    var wxSubType = await GetWeatherStationSubType(nodeId, addr.Value, subAddr.Value, cancellationToken);
                    terminalParameters.Add(wxSubType);
                }
            }

            terminalParameters = _apiRuleService.ApplyTerminalRules(INFO_NODES, terminalParameters, new RuleCondition
            {
                BoxName = BoxName, 
                BoxSubTypeName = BoxSubTypeName, 
                NodeId = nodeId,
                NodeType = nodeType
            }).ToList();
            
            var nodeSwVersion = nodeId == 1 ? $"{terminalParameters.GetParameterValue("General.Board.SwVersionBox")}" : $"{terminalParameters.GetParameterValue("General.SwVersion")}";
            return terminalParameters.MapToInfoNode(nodeId, _errorConversionService.ConvertErrorCodes(nodeSwVersion, errors), modules, parameters, ignoreNullValues: true);
        }

        /// <summary>
        /// The box name, node id and node type decide which commands hold the node's configuration;
        /// the config rules then see product id and network type as well as the fields the info
        /// rules use.
        /// </summary>
        public async Task<NodeConfig> GetNodeConfigAsync(int nodeId, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default)
        {
            parameters ??= [];
            var networkCmdResult = await GetNetworkCommandResult(INFO_NODES, GET, [], [], parameters, cancellationToken) ?? [];
            var nodeType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.Type");
            var networkType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.NetworkType");
            var terminalParameters = new List<ITerminalDeviceParameter>();
            // For the IAV box node 1, the four humidity and CO2 control values come from
            // CentralHumCtrlParaGet rather than SensorCtrlParaGet: an IAVRH node gets only the
            // central set, an IAVCO2 node gets both sets with the four names removed from the
            // sensor set, and any other type gets the sensor set without those four.
            if (BoxName == "IAV" && nodeId == 1)
            {
                if (nodeType != "IAVRH")
                {
                    var nodeConfigParameters = await InvokeCommandAsync(CONFIG_NODES, GET,
                        _terminalCommandFactory.CreateCommand(TerminalCommandType.SensorCtrlParaGet, [nodeId]), [], [], parameters,
                        cancellationToken);
                    
                    // Any of the four names found in the sensor set is dropped, so their values
                    // come only from the central command, the same command family UpdateNodeAsync
                    // writes them with.
                    foreach (var item in nodeConfigParameters)
                    {
                        if (item.Parameter != "RhSetPoint"
                            && item.Parameter != "RhDetMode"
                            && item.Parameter != "Co2SetPoint"
                            && item.Parameter != "TempDepEnable") 
                        {
                            terminalParameters.Add(item);
                        }
                    }
                }
                if (nodeType == "IAVRH" || nodeType == "IAVCO2")
                {
                    terminalParameters.AddRange(await InvokeCommandAsync(CONFIG_NODES, GET,
                        _terminalCommandFactory.CreateCommand(TerminalCommandType.CentralHumCtrlParaGet), [], [], parameters,
                        cancellationToken));
                }
            }
            else if (BoxName == "IAV" && (nodeType == "BSRH" || nodeType == "BSCO2"))
            {
                // IAV box sensors of type BSRH or BSCO2 on any node id read only the central set,
                // with no SensorCtrlParaGet call.
                terminalParameters.AddRange(await InvokeCommandAsync(CONFIG_NODES, GET,
                    _terminalCommandFactory.CreateCommand(TerminalCommandType.CentralHumCtrlParaGet), [], [], parameters,
                    cancellationToken));
            }
            else if (BoxName != "IAV" || nodeId != 1)
            {
                // Every remaining case, including all nodes of boxes other than IAV, reads the
                // node's SensorCtrlParaGet set.
                terminalParameters.AddRange(await InvokeCommandAsync(CONFIG_NODES, GET,
                    _terminalCommandFactory.CreateCommand(TerminalCommandType.SensorCtrlParaGet, [nodeId]), [], [], parameters,
                    cancellationToken));
            }

            terminalParameters = _apiRuleService.ApplyTerminalRules(CONFIG_NODES, terminalParameters, new RuleCondition
            {
                BoxProductId = _productIdConversion.ProductId,
                BoxName = BoxName,
                BoxSubTypeName = BoxSubTypeName,
                NodeId = nodeId,
                NodeType = nodeType,
                NetworkType = networkType
            }).ToList();

            return terminalParameters.MapToConfigNode(nodeId, parameters, ignoreNullValues: true);
        }

        /// <summary>
        /// Gathers box-level info (software version, board, fan, IO, filter, frost, temperature,
        /// bypass and fan control data) and an error list for the box and each node, then runs the
        /// INFO rules on the parameters; the error list goes to MapToSystemInfo without rule
        /// filtering.
        /// </summary>
        public async Task<SystemInfo> GetSystemInfoAsync(IEnumerable<string>? modules = null, IEnumerable<string>? subModules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default)
        {
            modules ??= [];
            subModules ??= [];
            parameters ??= [];
            var isErrorsIncluded = modules.Contains("Diag", StringComparer.OrdinalIgnoreCase) || !modules.Any();

            var swVersion = await GetSwVersionCmdResult(INFO, GET, modules, subModules, parameters, cancellationToken) ?? [];
            var boardInfo = await GetBoardInfoCommandResult(INFO, GET, modules, subModules, parameters, cancellationToken) ?? [];
            // Network and StatusMonitorInfo feed only the error list, so both are skipped when
            // errors are not wanted, which also leaves the node loop below with no ids.
            var networkCmdResult = isErrorsIncluded ? await GetNetworkCommandResult(INFO, GET, modules, subModules, parameters, cancellationToken) : [];
            var statusMonitorInfo = isErrorsIncluded ? await GetStatusMonitorInfoCommandResult(INFO, GET, modules, subModules, parameters, cancellationToken) : [];
            var fanParaGet = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FanParaGet), modules, subModules, parameters, cancellationToken);
            var ioParaGet = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.IoParaGet), modules, subModules, parameters, cancellationToken);
            var fanPerformGet = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FanPerformGet), modules, subModules, parameters, cancellationToken);
            var filterInfo = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FilterInfo), modules, subModules, parameters, cancellationToken);
            var frostProtection = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FreezeProtectInfo), modules, subModules, parameters, cancellationToken);
            var temperatureInfo = await GetTemperatureInfoCommandResult(INFO, GET, modules, subModules, parameters, cancellationToken);
            var fanInfo = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FanInfo), modules, subModules, parameters, cancellationToken);
            var bypassInfo = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.BypassInfo), modules, subModules, parameters, cancellationToken);
            var fanCtrlInfo = await InvokeCommandAsync(INFO, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FanCtrlInfo), modules, subModules, parameters, cancellationToken);

            var ventilationCalibration = new List<TerminalDeviceParameter>();
            // The calibration flag is read from FanParaGet as a number and stored as a bool: 1
            // gives true, any other value such as 0 or 2 gives false, and a missing flag adds
            // nothing.
            var ventilationCalibrationValidValue = fanParaGet.GetParameterValue<long?>("Ventilation.Calibration.Valid");
            if (ventilationCalibrationValidValue != null)
            {
                ventilationCalibration.Add(new TerminalDeviceParameter
                {
                    Name = "Ventilation.Calibration.Valid",
                    Value = ventilationCalibrationValidValue == 1
                });
            }
            
            // Reading the board subtype here refreshes BoxSubTypeName before the rule condition
            // below uses it.
            BoxSubTypeId = boardInfo.GetParameterValue<int?>("General.Board.BoxSubType");
     
            var terminalParametersList = new List<ITerminalDeviceParameter>();
            terminalParametersList.AddRange(swVersion);
            terminalParametersList.AddRange(boardInfo);
            foreach (var ventilationCalibrationItem in ventilationCalibration)
            {
                terminalParametersList.Add(ventilationCalibrationItem);
            }
            // IoParaGet serves both info and config; only the names in IoParaGetInfoParameters go
            // into the info.
            terminalParametersList.AddRange(ioParaGet.Where(par => IoParaGetInfoParameters.Contains(par.Name)));
            terminalParametersList.AddRange(fanPerformGet);
            terminalParametersList.AddRange(filterInfo);
            terminalParametersList.AddRange(frostProtection);
            terminalParametersList.AddRange(temperatureInfo);
            terminalParametersList.AddRange(fanInfo);
            terminalParametersList.AddRange(bypassInfo);
            terminalParametersList.AddRange(fanCtrlInfo);
            
            var terminalParameters = terminalParametersList.AsEnumerable();
            
            var errors = new List<SystemInfo.SystemError>();
            
            // The serial and box version are taken before the rules run: the version feeds error
            // conversion and the serial goes straight to MapToSystemInfo.
            var boxName = _productIdConversion.BoxName;
            var boxSerial = boardInfo.GetParameterValue<string?>("General.Board.SerialNornetixBox");
            var boxSwVersion = swVersion.GetParameterValue("General.Board.SwVersionBox");

            // Box errors are reported as node 1 and converted against the box software version,
            // one SystemError per code.
            foreach (var errorCode in statusMonitorInfo.GetParameterValue<IEnumerable<string>>("Diag.Errors") ?? [])
            {
                errors.Add(new SystemInfo.SystemError
                {
                    Node = 1,
                    Error = _errorConversionService.ConvertErrorCode($"{boxSwVersion}", errorCode)
                });    
            }

            var nodeIds = networkCmdResult.Where(x => x.Key is int).Select(x => x.Key!.Value).ToHashSet();
            foreach (var nodeId in nodeIds)
            {
                // Node 1 is skipped because its errors come from StatusMonitorInfo above, not from
                // the network result.
                if (nodeId != 1)
                {
                    var nodeType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.Type");
                    var networkType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.NetworkType");
                    var commErrorCtr = networkCmdResult.GetParameterValue<int?>(nodeId, "NetworkNornetix.CommErrorCtr") ?? 0;
                    var nodeErrors = networkCmdResult.GetParameterValue<List<string?>>(nodeId, "Diag.Errors") ?? [];
                    var isRfNode = (networkType ?? "").Equals("RF");
                    var isWiredNode = (networkType ?? "").Equals("WI");
                    var isUcBat = (nodeType ?? "").StartsWith("UCBAT");
                    
                    string? nodeSwVersion = null;
                    //Ok for versions with bug CommErrorCtr
                    //UC-Bat not tested for cnt
                    if (isUcBat == false && (isWiredNode || isRfNode) && nodeErrors.Count > 0 && _errorConversionService.HasExistingConversion(nodeErrors[0]))
                    {
                        if (commErrorCtr < 10)
                        {
                            // NodeInfo runs with the caller's module and parameter filters, so a
                            // filter that excludes it leaves the version null.
                            var nodeInfoCmdResult = await GetNodeInfoCommandResult(nodeId, modules, [], parameters, cancellationToken);
                            nodeSwVersion = nodeInfoCmdResult.GetParameterValue<string?>("General.SwVersion");
                        }

                    }
                    
                    foreach (var nodeError in nodeErrors)
                    {
                        errors.Add(new SystemInfo.SystemError
                        {
                            Node = nodeId,
                            Error = _errorConversionService.ConvertErrorCode(nodeSwVersion ?? "", nodeError)
                        }); 
                    }
                }
            }
            
            // The condition names only box and subtype, so system-level rules cannot depend on
            // node fields.
            terminalParameters = _apiRuleService.ApplyTerminalRules(INFO, terminalParameters, new RuleCondition
            {
                BoxName = BoxName,
                BoxSubTypeName = BoxSubTypeName
            });

            return terminalParameters.MapToSystemInfo(modules, subModules, parameters, boxName, BoxSubTypeName, boxSerial, errors, ignoreNullValues: true);
        }

        /// <summary>
        /// Reads the box's writable settings from the config commands and returns them after the
        /// CONFIG rules; UpdateSystemAsync calls it to return the state after a write.
        /// </summary>
        public async Task<SystemConfig> GetSystemConfigAsync(IEnumerable<string>? modules = null, IEnumerable<string>? subModules = null, IEnumerable<string>? parameters = null, CancellationToken cancellationToken = default)
        {
            modules ??= [];
            subModules ??= [];
            parameters ??= [];
            // Board info is queried under the INFO path to refresh the box subtype before the
            // rules run; its parameters are not added to the result.
            var boardInfo = await GetBoardInfoCommandResult(INFO, GET, modules, subModules, parameters, cancellationToken) ?? [];
            BoxSubTypeId = boardInfo.GetParameterValue<int?>("General.Board.BoxSubType");
            
            var fanParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FanParaGet), modules, subModules, parameters, cancellationToken);
            var centralHumCtrlParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.CentralHumCtrlParaGet), modules, subModules, parameters, cancellationToken);
            var fanCalib = await InvokeCommandAsync(CONFIG , GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FanCalib), modules, subModules, parameters, cancellationToken);
            var ioParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.IoParaGet), modules, subModules, parameters, cancellationToken);
            var settingsParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.SettingsParaGet), modules, subModules, parameters, cancellationToken);
            var nightBoostParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.NightBoostParaGet), modules, subModules, parameters, cancellationToken);
            var modbusParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.ModbusParaGet), modules, subModules, parameters, cancellationToken);
            var fanCalibCfgParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FanCalibCfgParaGet), modules, subModules, parameters, cancellationToken);
            var freezeProtectionParaGet = await InvokeCommandAsync(CONFIG, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.FreezeProtectParaGet), modules, subModules, parameters, cancellationToken);
            
            var terminalParametersList = new List<ITerminalDeviceParameter>();
            // Filter out Valid parameter as a workaround, because firmware has bug that returns incorrect validity while calibration is correct
            terminalParametersList.AddRange(fanParaGet.Where(tp => tp.Name != "Ventilation.Calibration.Valid")); 
            terminalParametersList.AddRange(centralHumCtrlParaGet);
            terminalParametersList.AddRange(fanCalib);
            // Only the names in IoParaGetConfigParameters are kept, so the LAN and board values
            // listed for info stay out of the config.
            terminalParametersList.AddRange(ioParaGet.Where(par => IoParaGetConfigParameters.Contains(par.Name)));
            terminalParametersList.AddRange(settingsParaGet);
            terminalParametersList.AddRange(nightBoostParaGet);
            terminalParametersList.AddRange(modbusParaGet);
            terminalParametersList.AddRange(fanCalibCfgParaGet);
            terminalParametersList.AddRange(freezeProtectionParaGet);

            var terminalParameters = terminalParametersList.AsEnumerable();
            
            terminalParameters = _apiRuleService.ApplyTerminalRules(CONFIG, terminalParameters, new RuleCondition
            {
                BoxName = BoxName,
                BoxSubTypeName = BoxSubTypeName
            });
            
            return terminalParameters.MapToSystemConfig(modules, subModules, parameters, ignoreNullValues: true);
        }
        
        /// <summary>
        /// Writes one node parameter, waits 500 ms and reads the node's configuration back, so the
        /// returned values come from the device rather than from the request.
        /// </summary>
        public async Task<NodeConfig> UpdateNodeAsync(int nodeId, string parameterName, object parameterValue, CancellationToken cancellationToken = default)
        {
            var commandType = TerminalCommandType.SensorCtrlParaGet;
            // The parameter id is looked up in the SensorCtrlParaGet definition and reused for the
            // SensorCtrlParaSet write below; if the lookup returns null, the id argument becomes
            // an empty string.
            var parameterConfig = _terminalCommandFactory.GetCommandParameterConfig(commandType, parameterName);
            
            var networkCmdResult = await GetNetworkCommandResult(INFO_NODES, GET, [], [], [], cancellationToken);
            var nodeType = networkCmdResult.GetParameterValue<string?>(nodeId, "General.Type");
            
            //Workaround necessary for these boxes, because only v2.03+ has these PARAM_SENSORCTRL_PARAMETER_SET exceptions.
            //The customer doesn't have to update the firmware to v2.03+ using this workaround.
            //Using the PARAM_PARA_SET command was a settings command that restarts the box. It is advised to not use that (German warning).
            if (BoxName == "IAV" &&
                (nodeId == 1 && (nodeType == "IAVRH" || nodeType == "IAVCO2") ||
                                    (nodeType == "BSRH" || nodeType == "BSCO2")) &&
                      (parameterName == "RhSetPoint" ||
                       parameterName == "RhDetMode" ||
                       parameterName == "Co2SetPoint" ||
                       parameterName == "TempDepEnable"))
            {
                // The condition groups as: IAV box, one of the four names, and either node 1 of
                // type IAVRH or IAVCO2 or any node of type BSRH or BSCO2, since && binds tighter
                // than ||. These writes go to CentralHumCtrlParaSet with no node id.
                const TerminalCommandType command = TerminalCommandType.CentralHumCtrlParaSet;
                // The value must convert to a whole number; RhSetPoint is scaled by 100, so 55 is
                // sent as 5500, while the other three names are sent unscaled.
                var value = Convert.ToInt64(parameterValue);
                if (parameterName == "RhSetPoint")
                {
                    value *= 100;
                }

                // The first argument is the key whose entry in
                // SensorCtrlParaGetCommand.ParameterNameIdMap has the parameter name as its value,
                // found by reverse lookup; the second is the scaled value. The parameter filter is
                // the name alone, so the command is sent only if it supports that name.
                await InvokeCommandAsync(CONFIG_NODES, PATCH,
                    _terminalCommandFactory.CreateCommand(command,
                    [
                        // ILX->PC Communication - Parameter Set June v1.9
                        // CentralHumidityControl Parameter Set:
                        // <Para.Index> <Para.Value>
                        // 1 	 WarmBlowTargetTempSetpoint 
                        // 2	 HumiditySetPoint (percentage) 
                        // 3	 Co2SetPoint
                        // 4	 ExceedingHumidityTemperatures
                        // 5	 TemperatureDependentEnable
                        // 6	 SummerCompDeltaT0 
                        // 7	 SummerCompDeltaTe
                        // 8	 SummerCompTmaxOda 
                        // 9	 SummerCompDeltaTmax
                        // 10	 SummerCompTminOda 
                        // 11	 SummerCompDeltaTmin

                        $"{SensorCtrlParaGetCommand.ParameterNameIdMap.FirstOrDefault(kvp => kvp.Value.Equals(parameterName)).Key}",
                        $"{value}"
                    ]), [], [], [parameterName], cancellationToken);
            }
            else
            {
                // Other writes use SensorCtrlParaSet with node id, parameter id and value as text;
                // for example writing 21 to node 4 sends "4", the id and "21".
                await InvokeCommandAsync(CONFIG_NODES, PATCH,
                    _terminalCommandFactory.CreateCommand(TerminalCommandType.SensorCtrlParaSet,
                    [
                        $"{nodeId}",
                        $"{parameterConfig?.Id}",
                        $"{parameterValue}"
                    ]), [], [], [parameterName], cancellationToken);
            }

            // This pause honours the token; the read-back passes no parameter filter, so the whole
            // node configuration is returned.
            await Task.Delay(500, cancellationToken);
            return await GetNodeConfigAsync(nodeId, null, cancellationToken);
        }

        /// <summary>
        /// Routes a system write to a set command chosen from module, submodule and parameter, then
        /// returns the full system config read after 500 ms; an unsupported combination is only
        /// logged and the config is still returned.
        /// </summary>
        public async Task<SystemConfig> UpdateSystemAsync(string moduleName, string subModuleName, string parameterName, object parameterValue, CancellationToken cancellationToken = default)
        {
            // The dotted id is the lookup key, for example "General.Modbus.Speed" for module
            // General, submodule Modbus and parameter Speed.
            var cmdId = $"{moduleName}.{subModuleName}.{parameterName}";

            // For the IQDIN box every General.Modbus write uses ModbusParaSet, whatever the
            // factory would choose.
            var isTronicCtrlBoard = BoxName == "IQDIN" && moduleName == "General" && subModuleName == "Modbus";

            var commandType = isTronicCtrlBoard
                ? TerminalCommandType.ModbusParaSet
                : _terminalCommandFactory.GetSystemUpdateCommandType(moduleName, subModuleName, parameterName);
            var parameterConfig = _terminalCommandFactory.GetCommandParameterConfig(commandType, cmdId);
            
            switch (commandType)
            {
                // FanParaSet takes parameter id and value, while SettingsParaSet and IoParaSet put
                // the module from the parameter config first; each write is filtered by the
                // module, submodule and parameter it targets.
                case TerminalCommandType.FanParaSet:
                    await InvokeCommandAsync(CONFIG, PATCH,
                        _terminalCommandFactory.CreateCommand(commandType,
                        [
                            $"{parameterConfig?.Id}",
                            $"{parameterValue}"
                        ]), [moduleName], [subModuleName], [parameterName], cancellationToken);
                    break;

                case TerminalCommandType.SettingsParaSet:
                    await InvokeCommandAsync(CONFIG, PATCH,
                        _terminalCommandFactory.CreateCommand(commandType,
                        [
                            $"{parameterConfig?.Module}",
                            $"{parameterConfig?.Id}",
                            $"{parameterValue}"
                        ]), [moduleName], [subModuleName], [parameterName], cancellationToken);
                    break;

                case TerminalCommandType.IoParaSet:
                    await InvokeCommandAsync(CONFIG, PATCH,
                        _terminalCommandFactory.CreateCommand(commandType,
                        [
                            $"{parameterConfig?.Module}",
                            $"{parameterConfig?.Id}",
                            $"{parameterValue}"
                        ]), [moduleName], [subModuleName], [parameterName], cancellationToken);
                    break;

                case TerminalCommandType.ModbusParaSet:
                    // ModbusParaSet uses a fixed index per name: Addr 0, Offset 1, Speed 2, Parity
                    // 3, StopBits 4, and any other id keeps 255. For example a
                    // General.Modbus.Parity write sends "3" and the value.
                    var parameter = 255;
                    switch (cmdId)
                    {
                        case "General.Modbus.Addr":
                            parameter = 0;
                            break;
                        case "General.Modbus.Offset":
                            parameter = 1;
                            break;
                        case "General.Modbus.Speed":
                            parameter = 2;
                            break;
                        case "General.Modbus.Parity":
                            parameter = 3;
                            break;
                        case "General.Modbus.StopBits":
                            parameter = 4;
                            break;
                    }

                    await InvokeCommandAsync(CONFIG, PATCH,
                        _terminalCommandFactory.CreateCommand(commandType,
                            [
                                $"{parameter}",
                                $"{parameterValue}"
                            ]), [moduleName], [subModuleName], [parameterName],
                            cancellationToken);
                    break;
                
                default:
                    // The id is logged at information level and nothing is sent.
                    _logger.LogInformation("CONFIG PATCH {prm} not supported", cmdId);
                    break;
            }

            await Task.Delay(500, cancellationToken);
            
            // All filters are null, so the complete config is returned whatever was written.
            return await GetSystemConfigAsync(null, null, null, cancellationToken);
        }

        /// <summary>
        /// Sends one command when the mapping and the filters allow it, otherwise returns an empty
        /// list without contacting the device; the matching mapping entry supplies the timeout and
        /// retry count.
        /// </summary>
        public async Task<IEnumerable<ITerminalDeviceParameter>> InvokeCommandAsync(string path, string httpMethod,
            ITerminalCommand command, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames,
            IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            //When a command is not object of the expected result, then the expected result has to be added to the ApiConversion yaml file first.
            if (!IsSupportedCommand(path, httpMethod, command, moduleNames, subModuleNames, parameterNames))
                return [];

            // Single needs exactly one entry with this command name under the path and method;
            // IsSupportedCommand already proved there is at least one, so a duplicate entry makes
            // Single throw InvalidOperationException.
            var config = _apiConversion.UrlMapping[path][httpMethod].Single(sc => sc.Command.Equals(command.CommandName));
            var timeOut = config.TimeOut;
            var retryCount = config.RetryCount;
            return await ProcessCommand(command, retryCount, timeOut, cancellationToken);
        }

        /// <summary>
        /// Runs a command under a timeout linked to the caller's token and tells the two
        /// cancellations apart: the caller's is logged and rethrown, while the timeout becomes a
        /// TimeoutException.
        /// </summary>
        private async Task<IEnumerable<ITerminalDeviceParameter>> ProcessCommand(ITerminalCommand command, int retryCount, int timeOut, CancellationToken cancellationToken)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            // CancelAfter takes milliseconds, so a TimeOut of 5000 cancels the linked source 5
            // seconds from here; the source is disposed when the method ends.
            cts.CancelAfter(timeOut);

            var task = _terminalCommandService.ProcessCommandAsync(command, retryCount, cts);
            try
            {
                await task;
            }
            catch (OperationCanceledException ex)
            {
                // The caller's token is checked first, so when both have fired the caller's
                // cancellation wins.
                if (cancellationToken.IsCancellationRequested)
                {
                    _logger.LogInformation("User cancelled {cmd}", command);
                    throw;
                }

                // Only a cancellation raised with the linked token counts as a timeout; one raised
                // with any other token is rethrown unchanged.
                if (ex.CancellationToken == cts.Token)
                {
                    throw new TimeoutException($"Command '{command}' Timeout", ex);
                }

                throw;
            }

            // The task has completed without an exception here, so Result returns without
            // blocking.
            return task.Result;
        }

        /// <summary>
        /// A command is sent only when the ApiConversion lists it for this path and method and it
        /// reports at least one of the wanted modules, submodules and parameters (parameters by
        /// name or full dotted name); an empty filter wants everything.
        /// </summary>
        public bool IsSupportedCommand(string path, string httpMethod, ITerminalCommand command,
            IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames)
        {
            // For example, with modules ["Diag"] and no submodule or parameter filter, a command
            // passes only if the mapping lists it and it supports the Diag module.
            return _apiConversion.UrlMapping.TryGetValue(path, out var methods)
                && methods.TryGetValue(httpMethod, out var commands)
                && commands.Any(cmd => cmd.Command.Equals(command.CommandName))
                && (!moduleNames.Any() || moduleNames.Any(command.IsSupportedModule))
                && (!subModuleNames.Any() || subModuleNames.Any(command.IsSupportedSubModule))
                && (!parameterNames.Any() || parameterNames.Any(name => command.IsSupportedParameter(name) || command.IsSupportedApiParameter(name)));
        }

        /// <summary>
        /// Check whether it is NodeAction or SystemAction
        /// </summary>
        public bool IsSupportedAction(string endpoint, string actionName)
        {
            // The name is matched against the POST entries' ApiName ignoring case, so "reboot"
            // finds "Reboot", and entries without an ApiName never match; the path and POST keys
            // are read with the indexer, so both must exist in the mapping.
            return _apiConversion.UrlMapping[endpoint][POST]
                               .Any(cmd => cmd.ApiName?.Equals(actionName, StringComparison.OrdinalIgnoreCase) == true);
        }

        /// <summary>
        /// NodeInfo is always requested under the node info path with GET, whatever path the caller
        /// is serving.
        /// </summary>
        public async Task<IEnumerable<ITerminalDeviceParameter>> GetNodeInfoCommandResult(int nodeId, IEnumerable<string> moduleNames,
            IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            return await InvokeCommandAsync(INFO_NODES, GET, _terminalCommandFactory.CreateCommand(TerminalCommandType.NodeInfo, [nodeId]),
                moduleNames, subModuleNames, parameterNames, cancellationToken);
        }

        /// <summary>
        /// Asks NodeParaGet for one value per call by parameter id: always General.SubType, then
        /// the sensor readings the node type implies. Matching is by case-sensitive substring, so
        /// "UCRH" gets subtype, temperature and humidity in three calls, and a type with none of
        /// the markers gets only the subtype.
        /// </summary>
        public async Task<IEnumerable<ITerminalDeviceParameter>> GetNodeParaGetCommandResult(string endpoint, string httpMethod, int nodeId,
            string nodeType, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames,
            IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            var nodeParameters = new List<ITerminalDeviceParameter>();
            
            var commandType = TerminalCommandType.NodeParaGet;
            var generalSubTypeId = _terminalCommandFactory.GetCommandParameterId(commandType, "General.SubType");
            var subTypeResult = await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(commandType, [nodeId, $"{generalSubTypeId}"]), moduleNames,
                subModuleNames, parameterNames, cancellationToken);
            nodeParameters.AddRange(subTypeResult);
            
            // Any type containing "UC", "CO2", "RH", "CLIMA" or "TRONIC" gets a temperature read;
            // "CO2" and "RH" types also get their own readings below.
            if (nodeType.Contains("UC") || nodeType.Contains("CO2") || nodeType.Contains("RH")
                || nodeType.Contains("CLIMA") || nodeType.Contains("TRONIC"))
            {
                var sensorTempId = _terminalCommandFactory.GetCommandParameterId(commandType, "Sensor.Temp");
                var temperatureResult = await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(commandType, [nodeId, $"{sensorTempId}"]), moduleNames,
                subModuleNames, parameterNames, cancellationToken);
                nodeParameters.AddRange(temperatureResult);
            }

            if (nodeType.Contains("CO2"))
            {
                var sensorCo2Id = _terminalCommandFactory.GetCommandParameterId(commandType, "Sensor.Co2");
                var co2result = await InvokeCommandAsync(endpoint, httpMethod,
                    _terminalCommandFactory.CreateCommand(commandType, [nodeId, $"{sensorCo2Id}"]), moduleNames,
                subModuleNames, parameterNames, cancellationToken);
                nodeParameters.AddRange(co2result);
            }
            
            if (nodeType.Contains("RH"))
            {
                var sensorRhId = _terminalCommandFactory.GetCommandParameterId(commandType, "Sensor.Rh");
                var rhResult = await InvokeCommandAsync(endpoint, httpMethod,
                    _terminalCommandFactory.CreateCommand(commandType, [nodeId, $"{sensorRhId}"]), moduleNames,
                    subModuleNames, parameterNames, cancellationToken);
                nodeParameters.AddRange(rhResult);
            }

            return nodeParameters;
        }

        public async Task<IEnumerable<ITerminalDeviceParameter>> GetSensorInfoCommandResult(string endpoint, string httpMethod, int nodeId, string nodeType, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            return await InvokeCommandAsync(endpoint, httpMethod,
                        _terminalCommandFactory.CreateCommand(TerminalCommandType.SensorInfo, [nodeType ?? "", nodeId, _productIdConversion.BoxName]),
                        moduleNames, subModuleNames, parameterNames, cancellationToken);
        }

        public async Task<IEnumerable<ITerminalDeviceParameter>> GetNetworkCommandResult(string endpoint, string httpMethod, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            // The raw Network reply is passed through SetVentilationStates before any caller sees
            // it.
            var terminalParameters = await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(TerminalCommandType.Network), moduleNames, subModuleNames, parameterNames, cancellationToken);
            return SetVentilationStates(terminalParameters);
        }

        public async Task<IEnumerable<ITerminalDeviceParameter>> GetNetwSerialCommandResult(string endpoint, string httpMethod, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            return await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(TerminalCommandType.NetwSerial), moduleNames, subModuleNames, parameterNames, cancellationToken);
        }
        
        public async Task<IEnumerable<ITerminalDeviceParameter>> GetCommNlInfoCommandResult(string endpoint, string httpMethod, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            return await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(TerminalCommandType.CommNlInfo), moduleNames, subModuleNames, parameterNames, cancellationToken);
        }

        public async Task<IEnumerable<ITerminalDeviceParameter>> GetSwVersionCmdResult(string endpoint, string httpMethod, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            return await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(TerminalCommandType.SwVersion), moduleNames, subModuleNames, parameterNames, cancellationToken);
        }
        
        public async Task<IEnumerable<ITerminalDeviceParameter>> GetBoardInfoCommandResult(string endpoint, string httpMethod, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            return await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(TerminalCommandType.BoardInfo), moduleNames, subModuleNames, parameterNames, cancellationToken);
        }
        
        public async Task<IEnumerable<ITerminalDeviceParameter>> GetStatusMonitorInfoCommandResult(string endpoint, string httpMethod, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            return await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(TerminalCommandType.StatusMonitorInfo), moduleNames, subModuleNames, parameterNames, cancellationToken);
        }
        
        public async Task<IEnumerable<ITerminalDeviceParameter>> GetTemperatureInfoCommandResult(string endpoint, string httpMethod, IEnumerable<string> moduleNames, IEnumerable<string> subModuleNames, IEnumerable<string> parameterNames, CancellationToken cancellationToken)
        {
            var result = await InvokeCommandAsync(endpoint, httpMethod,
                _terminalCommandFactory.CreateCommand(TerminalCommandType.TemperatureInfo), moduleNames, subModuleNames, parameterNames, cancellationToken);

            // Temperatures in Celsius are multiplied by 10
            foreach (var deviceParameter in result)
            {
                // Each value is read as a double, multiplied by 10 and rounded to a long, so 21.3
                // becomes 213 and -4.5 becomes -45; a null value converts to 0, and a non-numeric
                // string makes Convert throw FormatException.
                var doubleValue = Convert.ToDouble(deviceParameter.Value);     
                var longValue = Convert.ToInt64(doubleValue * 10);     
                deviceParameter.Value = longValue;
            }
            return result;
        }

        /// <summary>
        /// Retrieves the ventilation state for all nodes from the network command result.
        /// Firmware bug: Associated nodes return false zeros for the manual and timer ventilation states.
        /// </summary>
        /// <param name="terminalDeviceParameters">The result of the network command</param>
        /// <returns>A list of ventilation state parameters for all nodes including corrected values for associated nodes</returns>
        private static List<ITerminalDeviceParameter> SetVentilationStates(IEnumerable<ITerminalDeviceParameter> terminalDeviceParameters)
        {
            var copy = terminalDeviceParameters.ToList();
            // nodeIds holds one entry per parameter, not per node, so each node's chain is walked
            // once for every parameter it has, writing the same values each time; every key must
            // be non-null for Key!.Value.
            var nodeIds = terminalDeviceParameters.Select(tp => tp.Key!.Value).ToList();
            // HVAC-Terminal-V3-29092024 page 70
            foreach (var nodeId in nodeIds)
            {
                int currentNodeId = nodeId;
                int lastNodeIdInChain;
                var visitedNodeIds = new HashSet<int> { nodeId };
                // Follows General.Asso links until a node reports 0 or points to itself or to a
                // node already passed; that last node's state is copied onto the starting node. For
                // example, with 5 -> 3 -> 0, node 5 gets node 3's Ventilation.State and
                // TimeStateRemain; with 5 -> 3 -> 4 -> 3, node 5 gets node 4's.
                while (true)
                {
                    lastNodeIdInChain = currentNodeId;
                    currentNodeId = terminalDeviceParameters.GetParameterValue<int>(lastNodeIdInChain, "General.Asso");
                    if (currentNodeId == 0 || !visitedNodeIds.Add(currentNodeId))
                        break;
                }

                // A node with General.Asso 0 ends at itself, so its own state and remaining time
                // are written back unchanged.
                string ventilationState = terminalDeviceParameters.GetParameterValue<string>(lastNodeIdInChain, "Ventilation.State");
                int ventilationTimeRemain = terminalDeviceParameters.GetParameterValue<int>(lastNodeIdInChain, "Ventilation.TimeStateRemain");
                
                copy.SetParameterValue(nodeId, "Ventilation.State", ventilationState);
                copy.SetParameterValue(nodeId, "Ventilation.TimeStateRemain", ventilationTimeRemain);
            }

            return copy;
        }
        
        /// <summary>
        /// A weather station's subtype comes first from fixed box and node-id rules, then from
        /// fixed address pairs, and only otherwise from the device.
        /// </summary>
        public async Task<ITerminalDeviceParameter> GetWeatherStationSubType(int nodeId, int addr, int subAddr, CancellationToken cancellationToken)
        {
            var parameter = new TerminalDeviceParameter
            {
                Name = "General.SubType"
            };

            // The box name checks come first, so node 60 on ENERGY, or node 107 on FOCUS or
            // SILENT_CONNECT, is WX_IOT whatever its address; after that, address 2/2 gives
            // WX_ELSNER and 3/3 gives WX_PAPOUCH.
            if (BoxName == "ENERGY" && nodeId == 60)
            {
                parameter.Value = SubTypeConstants.WX_IOT;
            }
            else if ((BoxName == "FOCUS" || BoxName == "SILENT_CONNECT") && nodeId == 107)
            {
                parameter.Value = SubTypeConstants.WX_IOT;
            }
            else if (addr == 2 && subAddr == 2)
            {
                parameter.Value = SubTypeConstants.WX_ELSNER;
            }
            else if (addr == 3 && subAddr == 3)
            {
                parameter.Value = SubTypeConstants.WX_PAPOUCH;
            }
            else
            {
                // The fallback calls ProcessCommand directly, bypassing the mapping and filter
                // checks, with 3 retries and a 30000 ms timeout; a reply without General.SubType
                // leaves Value null.
                var weatherStationParaGet = await ProcessCommand(_terminalCommandFactory.CreateCommand(TerminalCommandType.WeatherStationParaGet), 3, 30000, cancellationToken);
                parameter.Value = weatherStationParaGet.GetParameter("General.SubType")?.Value;
            }

            return parameter;
        }

        /// <summary>
        /// IoParaGet returns both sets; these names form its view in GetSystemConfigAsync and the
        /// info list below its view in GetSystemInfoAsync, so a name in neither list appears in
        /// neither result.
        /// </summary>
        private static readonly IEnumerable<string> IoParaGetConfigParameters = [
            "General.Modbus.Addr",
            "General.Modbus.Offset",
            "General.Modbus.Speed",
            "General.Modbus.Parity",
            "General.Modbus.StopBits",
            "General.Lan.StaticIp",
            "General.Lan.StaticNetMask",
            "General.Lan.StaticDefaultGateway",
            "General.Lan.Dhcp"
        ];

        private static readonly IEnumerable<string> IoParaGetInfoParameters = [
            "General.Lan.Ip",
            "General.Lan.DefaultGateway",
            "General.Lan.Mac",
            "General.Board.ProductIdComm",
            "General.Board.SwVersionComm",
            "General.Board.UpTime",
            "General.Board.SerialBoardComm"
        ];
    }
}
