/*
 * Writes one settings parameter and treats a reply containing "Done", in any case, as success,
 * returning no values. Any other reply throws, so the command service can retry.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Writes one parameter of a settings module. Arguments: module, parameter id and value; the
    /// configured map names the parameters it can write.
    /// </summary>
    public class SettingsParaSetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// TerminalCommandFactory passes the ids configured for SettingsParaSet. When an id is
        /// listed under several names, it keeps the first name.
        /// </summary>
        public SettingsParaSetCommand(IEnumerable<object> args, Dictionary<int, string> parameterConfig) : base(args, parameterConfig) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.SettingsParaSet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{CommandName} failed");

            return [];
        }

        public override void ValidateArgs()
        {
            if (Args.Count() != 3) throw new ArgumentException("Arg count must be 3");
            // The module argument is only checked for being non-empty. The parameter id must parse
            // as an int and the value as an Int64.
            if (string.IsNullOrEmpty(Args.ElementAt(0))) throw new ArgumentException("Arg 0 must name a module");
            if (!int.TryParse(Args.ElementAt(1), out int _)) throw new ArgumentException("Arg 1 must be integer");
            if (!long.TryParse(Args.ElementAt(2), out long _)) throw new ArgumentException("Arg 2 must be Int64");
        }
    }
}
