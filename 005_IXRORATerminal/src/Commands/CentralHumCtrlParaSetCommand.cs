/*
 * Writes one humidity control parameter from an ID and a value, and treats the reply as success
 * only if it mentions "Done". It returns no parameters.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public class CentralHumCtrlParaSetCommand : AbstractTerminalCommand
    {
        public CentralHumCtrlParaSetCommand(IEnumerable<object> args, Dictionary<int, string> parameterConfig) : base(args, parameterConfig)
        {
        }

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.CentralHumCtrlParaSet;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            // This is a case-insensitive substring test anywhere in the output, so "done" inside
            // other text also counts as success.
            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(CommandName + " failed");

            return [];
        }

        public override void ValidateArgs()
        {
            // Checks run in order: exactly two arguments, both integers, then the ID must be a key
            // of the configured table. Only the ID is checked against the table; the value only
            // has to parse as an integer.
            if (!(Args.Count() == 2)) throw new ArgumentException("Arg count must be 2");
            if (!int.TryParse(Args.ElementAt(0), out int id)) throw new ArgumentException("Arg 0 must be integer");
            if (!int.TryParse(Args.ElementAt(1), out int value)) throw new ArgumentException("Arg 1 must be integer");
            if (!ParameterNameIdMap.ContainsKey(id)) throw new ArgumentException($"parameter ID '{id}' is invalid");
        }
    }
}
