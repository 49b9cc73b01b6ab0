/*
 * Sets a node's identify signal and checks only that the reply contains "Done", ignoring case.
 * Success returns no parameters.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Switches a node's identify signal on (1) or off (0). Arguments: node id and 1 or 0.
    /// </summary>
    public class NodeShowCommand : AbstractTerminalCommand
    {
        public NodeShowCommand(IEnumerable<object> args) : base(args) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.NodeShow;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            // A reply without "Done" throws. ProcessCommandAsync treats that as a failed attempt
            // and resends while retries remain, and the last failure reaches the caller.
            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{CommandName} failed");

            return [];
        }

        public override void ValidateArgs()
        {
            // Both the node id and the on/off value need only parse as integers.
            if (Args.Count() != 2) throw new ArgumentException("Arg count must be 2");
            if (!int.TryParse(Args.ElementAt(0), out int _)) throw new ArgumentException("Arg 0 must be integer");
            if (!int.TryParse(Args.ElementAt(1), out int _)) throw new ArgumentException("Arg 1 must be integer");
        }
    }
}
