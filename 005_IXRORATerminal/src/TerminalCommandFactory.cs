using System.Reflection;
using IXRORA.Terminal.Commands;
using IXRORA.Terminal.Models;
using IXRORA.Terminal.Options;
using Microsoft.Extensions.Options;

namespace IXRORA.Terminal
{
    /// <summary>
    /// Builds commands by type: the class is the member name with "Command" appended, in
    /// IXRORA.Terminal.Commands, given the arguments, its configured parameter id map and the
    /// FanParaGet labels as its constructor asks for them.
    /// </summary>
    public class TerminalCommandFactory(
        IOptions<FanParaGetConfig> fanParaGetConfig,
        IOptions<Dictionary<TerminalCommandType, Dictionary<string, CommandParameterConfig>>> commandParameterConfig) : ITerminalCommandFactory
    {
        /// <summary>
        /// The commands that write box parameters, in the order they are looked up.
        /// </summary>
        private static readonly TerminalCommandType[] SystemUpdateCommandTypes =
            [TerminalCommandType.FanParaSet, TerminalCommandType.SettingsParaSet, TerminalCommandType.IoParaSet];

        private static readonly TerminalCommandType[] RandomCommandTypes =
            [TerminalCommandType.BoardInfo, TerminalCommandType.SwVersion, TerminalCommandType.Network, TerminalCommandType.StatusMonitorInfo];

        /// <summary>
        /// The first command type whose parameter config holds "module.subModule.parameter";
        /// the enum's default member when none does, which callers treat as not supported.
        /// </summary>
        public TerminalCommandType GetSystemUpdateCommandType(string moduleName, string subModuleName, string parameterName) =>
            SystemUpdateCommandTypes.FirstOrDefault(type => GetCommandParameterConfig(type, $"{moduleName}.{subModuleName}.{parameterName}") is not null);

        public CommandParameterConfig? GetCommandParameterConfig(TerminalCommandType commandType, string parameterName) =>
            commandParameterConfig.Value.GetValueOrDefault(commandType)?.GetValueOrDefault(parameterName);

        public int? GetCommandParameterId(TerminalCommandType commandType, string parameterName) =>
            GetCommandParameterConfig(commandType, parameterName)?.Id;

        public ITerminalCommand CreateCommand(TerminalCommandType type) => CreateCommand(type, []);

        public ITerminalCommand CreateCommand(TerminalCommandType type, IEnumerable<object> args)
        {
            Type commandClass = typeof(AbstractTerminalCommand).Assembly.GetType($"{typeof(AbstractTerminalCommand).Namespace}.{type}Command")
                ?? throw new NotSupportedException($"No command class for '{type}'");
            ConstructorInfo constructor = commandClass.GetConstructors().MaxBy(ctor => ctor.GetParameters().Length)!;
            object[] values = constructor.GetParameters().Select(parameter =>
                parameter.ParameterType == typeof(FanParaGetConfig) ? fanParaGetConfig.Value
                : parameter.ParameterType == typeof(Dictionary<int, string>) ? GetParameterIdMapping(type)
                : (object)args).ToArray();
            return (ITerminalCommand)constructor.Invoke(values);
        }

        /// <summary>
        /// One of a few read commands that take no arguments, picked at random.
        /// </summary>
        public ITerminalCommand CreateRandomCommand(string? boxName = null) =>
            CreateCommand(RandomCommandTypes[Random.Shared.Next(RandomCommandTypes.Length)]);

        /// <summary>
        /// Empty for a command type without configured parameters; an id listed under several
        /// modules is named by its first entry.
        /// </summary>
        public Dictionary<int, string> GetParameterIdMapping(TerminalCommandType commandType) =>
            commandParameterConfig.Value.GetValueOrDefault(commandType)?.DistinctBy(entry => entry.Value.Id).ToDictionary(entry => entry.Value.Id, entry => entry.Key) ?? [];
    }
}
