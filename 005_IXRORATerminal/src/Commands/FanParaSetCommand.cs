/*
 * Sends one fan parameter write and treats any reply containing "Done" as success. It reports no
 * parameters back.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Writes one fan parameter. Arguments: parameter id and value; the configured map names the
    /// parameters it can write.
    /// </summary>
    public class FanParaSetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// The map comes from the caller, so the names this command reports depend on the
        /// configuration passed in.
        /// </summary>
        public FanParaSetCommand(IEnumerable<object> args, Dictionary<int, string> parameterConfig) : base(args, parameterConfig) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.FanParaSet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            // The match is case-insensitive and may occur anywhere in the reply, so "done" inside
            // a longer line also counts.
            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{CommandName} failed");

            // A successful write yields an empty list.
            return [];
        }

        public override void ValidateArgs()
        {
            if (Args.Count() != 2) throw new ArgumentException("Arg count must be 2");
            // Arguments are held as text, so both checks parse them. For example, "7" and "-3"
            // pass, but "1.5" fails the value check.
            if (!int.TryParse(Args.ElementAt(0), out int _)) throw new ArgumentException("Arg 0 must be integer");
            if (!long.TryParse(Args.ElementAt(1), out long _)) throw new ArgumentException("Arg 1 must be Int64");
        }
    }
}
