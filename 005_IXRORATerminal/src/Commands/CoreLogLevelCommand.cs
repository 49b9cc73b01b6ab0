/*
 * Issues a log-level command with the fixed argument "0x10" and ignores whatever the device prints
 * back.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public class CoreLogLevelCommand : AbstractTerminalCommand
    {
        public CoreLogLevelCommand() : base(["0x10"], null)
        {
        }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.CoreLogLevel;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput) => [];

        public override void ValidateArgs()
        {
            // This is an exact, case-sensitive string comparison. An empty Args makes ElementAt
            // throw before this message can be raised.
            if (!Args.ElementAt(0).Equals("0x10")) throw new ArgumentException("Arg 0 must be 0x10");
        }
    }
}
