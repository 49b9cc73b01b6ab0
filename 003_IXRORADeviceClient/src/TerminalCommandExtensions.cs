/*
 * Maps flat lists of terminal parameters, named with dot-separated segments, into nested system
 * and node models. Each mapper walks the parameters once and optionally drops null values. It then
 * splits the name with a regex where needed, applies the filter lists, and creates containers on
 * first use. In every filter, an empty list means no filtering, while a non-empty list keeps only
 * the names it contains. Passing ignoreNullValues as false keeps null-valued parameters, stored
 * with a null value.
 */
using IXRORA.Common.Models;
using IXRORA.Terminal.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXRORA.DeviceClient
{
    public static partial class TerminalCommandExtensions
    {
        /// <summary>
        /// This pattern is anchored and \w excludes '.', so 'Mod.Sub.Param' gives module Mod,
        /// subModule Sub and parameter Param, while names with two or four segments fail to match.
        /// </summary>
        [GeneratedRegex(@"^(?<module>\w+)\.(?<subModule>\w+)\.(?<parameter>\w+)$")]
        private static partial Regex SystemParameterPattern();

        /// <summary>
        /// The two-segment counterpart, used for node info; a three-segment name such as
        /// 'Mod.Sub.Param' does not match it.
        /// </summary>
        [GeneratedRegex(@"^(?<module>\w+)\.(?<parameter>\w+)$")]
        private static partial Regex InfoParameterPattern();

        /// <summary>
        /// Starts from a SystemInfo seeded with the box details and errors, then fills module, then
        /// submodule, then parameter entries. Parameters whose names do not fit the three-segment
        /// pattern are skipped without notice.
        /// </summary>
        public static SystemInfo MapToSystemInfo
        (
            this IEnumerable<ITerminalDeviceParameter> terminalParameters,
            IEnumerable<string> modules,
            IEnumerable<string> subModules,
            IEnumerable<string> parameters,
            string? boxName = null,
            string? boxSubTypeName = null,
            string? boxSerial = null,
            IEnumerable<SystemInfo.SystemError>? errors = null,
            bool ignoreNullValues = true
        )
        {
            var systemInfo = new SystemInfo(boxName, boxSubTypeName, boxSerial, errors);

            foreach (var parameter in terminalParameters)
            {
                // Exclude null values from system info
                if (ignoreNullValues && parameter.Value is null) continue;

                // Capture three names (module, submodule and parameter) if exists
                var match = SystemParameterPattern().Match(parameter.Name);
                if (!match.Success) continue;

                var module = match.Groups["module"].Value;
                var subModule = match.Groups["subModule"].Value;
                var parameterName = match.Groups["parameter"].Value;

                // Exclude parameters by recieved module, subModule and parameter name
                var isValidModule = modules.Contains(module) || !modules.Any();
                if (!isValidModule) continue;

                // The filters are checked separately and a kept parameter must pass all three;
                // e.g. modules [Mod] with the other two lists empty keeps every Mod.*.* name.
                var isValidSubModule = subModules.Contains(subModule) || !subModules.Any();
                if (!isValidSubModule) continue;

                var isValidParameterName = parameters.Contains(parameterName) || !parameters.Any();
                if (!isValidParameterName) continue;

                // Containers are created only when a parameter reaches them, so modules or
                // submodules with no surviving parameters never appear in the result.
                if (!systemInfo.TryGetValue(module, out var systemInfoSubModules))
                {
                    systemInfoSubModules = new Dictionary<string, InfoParameterSet>();
                    systemInfo.Add(module, systemInfoSubModules);
                }

                if (!systemInfoSubModules.TryGetValue(subModule, out var systemInfoParameters))
                {
                    systemInfoParameters = new InfoParameterSet();
                    systemInfoSubModules.Add(subModule, systemInfoParameters);
                }

                // Add parameter content
                systemInfoParameters.Add(parameterName, new InfoParameter(parameter.Value));
            }

            return systemInfo;
        }

        /// <summary>
        /// Same walk as MapToSystemInfo, but with no box details; each entry is a ConfigParameter
        /// that also carries the terminal's Inc, Min and Max.
        /// </summary>
        public static SystemConfig MapToSystemConfig
        (
            this IEnumerable<ITerminalDeviceParameter> terminalParameters,
            IEnumerable<string> modules,
            IEnumerable<string> subModules,
            IEnumerable<string> parameters,
            bool ignoreNullValues = true
        )
        {
            var config = new SystemConfig();

            foreach (var parameter in terminalParameters)
            {
                // Exclude null values from system config
                if (ignoreNullValues && parameter.Value is null) continue;

                // Capture three names (module, submodule and parameter) if exists
                var match = SystemParameterPattern().Match(parameter.Name);
                if (!match.Success) continue;

                var module = match.Groups["module"].Value;
                var subModule = match.Groups["subModule"].Value;
                var parameterName = match.Groups["parameter"].Value;

                // Exclude parameters by recieved module, subModule and parameter name
                var isValidModule = modules.Contains(module) || !modules.Any();
                if (!isValidModule) continue;

                var isValidSubModule = subModules.Contains(subModule) || !subModules.Any();
                if (!isValidSubModule) continue;

                var isValidParameterName = parameters.Contains(parameterName) || !parameters.Any();
                if (!isValidParameterName) continue;

                if (!config.TryGetValue(module, out var systemConfigSubModules))
                {
                    systemConfigSubModules = [];
                    config.Add(module, systemConfigSubModules);
                }

                if (!systemConfigSubModules.TryGetValue(subModule, out var systemConfigParameters))
                {
                    systemConfigParameters = [];
                    systemConfigSubModules.Add(subModule, systemConfigParameters);
                }

                // Add parameter content
                systemConfigParameters.Add(parameterName, new ConfigParameter(parameter.Value) { Inc = parameter.Inc, Max = parameter.Max, Min = parameter.Min });
            }

            return config;
        }

        /// <summary>
        /// Node variant using two-segment names and no submodule level; the given errors are set on
        /// the node's Diag section before any parameter is read.
        /// </summary>
        public static NodeInfo MapToInfoNode
        (
            this IEnumerable<ITerminalDeviceParameter> terminalDeviceParameters,
            int nodeId,
            IEnumerable<string> errors,
            IEnumerable<string> modules,
            IEnumerable<string> parameters,
            bool ignoreNullValues = true
        )
        {
            var nodeInfo = new NodeInfo(nodeId);

            nodeInfo.Diag.Errors = errors;
            foreach (var parameter in terminalDeviceParameters)
            {
                // Exclude null values from node info
                if (ignoreNullValues && parameter.Value is null) continue;

                // Capture two names (module and parameter) if exists
                var match = InfoParameterPattern().Match(parameter.Name);
                if (!match.Success) continue;

                var module = match.Groups["module"].Value;
                var parameterName = match.Groups["parameter"].Value;

                // Exclude parameters by recieved module and parameter name
                var isValidModule = modules.Contains(module) || !modules.Any();
                if (!isValidModule) continue;

                var isValidParameterName = parameters.Contains(parameterName) || !parameters.Any();
                if (!isValidParameterName) continue;

                if (!nodeInfo.TryGetValue(module, out var infoParameters))
                {
                    infoParameters = [];
                    nodeInfo.Add(module, infoParameters);
                }

                infoParameters.Add(parameterName, new InfoParameter(parameter.Value));
            }

            // Add to 'General' parameters: SubType, SerialBoard and SwVersion if not present on terminal response
            nodeInfo["General"].TryAdd("SubType", new InfoParameter(0));
            nodeInfo["General"].TryAdd("SerialBoard", new InfoParameter("n/a"));
            nodeInfo["General"].TryAdd("SwVersion", new InfoParameter("n/a"));

            return nodeInfo;
        }

        /// <summary>
        /// Config for a single node: names are not split, the filter is compared with the full
        /// parameter name, and entries are stored flat under that name, so filter lists must hold
        /// complete names.
        /// </summary>
        public static NodeConfig MapToConfigNode
        (
            this IEnumerable<ITerminalDeviceParameter> terminalDeviceParameters,
            int nodeId,
            IEnumerable<string> parameters,
            bool ignoreNullValues = true
        )
        {
            var nodeConfig = new NodeConfig(nodeId);

            foreach (var parameter in terminalDeviceParameters)
            {
                // Exclude null values from node config
                if (ignoreNullValues && parameter.Value is null) continue;

                var isValidParameterName = parameters.Contains(parameter.Name) || !parameters.Any();
                if (!isValidParameterName) continue;

                nodeConfig[parameter.Name] = new ConfigParameter(parameter.Value) { Inc = parameter.Inc, Min = parameter.Min, Max = parameter.Max };
            }

            return nodeConfig;
        }
    }
}
