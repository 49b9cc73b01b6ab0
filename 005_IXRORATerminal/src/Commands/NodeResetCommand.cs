/*
 * Sends a node reset and accepts any reply that contains "Done" in any case. The reply carries no
 * values, so parsing yields an empty list.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Reboots one node; the single argument is the node id.
    /// </summary>
    public class NodeResetCommand : AbstractTerminalCommand
    {
        public NodeResetCommand(IEnumerable<object> args) : base(args) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.NodeReset;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            // The thrown exception lets ProcessCommandAsync send the command again while retries
            // remain.
            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{CommandName} failed");

            return [];
        }

        public override void ValidateArgs()
        {
            // Checked before sending: exactly one argument, and it must parse as an integer.
            if (Args.Count() != 1) throw new ArgumentException("Arg count must be 1");
            if (!int.TryParse(Args.ElementAt(0), out int _)) throw new ArgumentException("Arg 0 must be integer");
        }
    }
}
