using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Reboots the box. The box restarts instead of reporting, so the reply is not read.
    /// </summary>
    public class ResetCommand : AbstractTerminalCommand
    {
        public ResetCommand() : base(null) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.Reset;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput) => [];

        public override void ValidateArgs()
        {
            if (Args.Any()) throw new ArgumentException("Arg count must be 0");
        }
    }
}
