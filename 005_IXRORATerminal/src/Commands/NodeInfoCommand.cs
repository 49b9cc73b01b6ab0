using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Reads a node's own board data; the single argument is the node id.
    /// </summary>
    public partial class NodeInfoCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Terminal labels and the names they are reported under.
        /// </summary>
        private static readonly Dictionary<string, string> LabelNames = new()
        {
            { "Serial board", "General.SerialBoard" },
            { "Sw version", "General.SwVersion" },
            { "Week counter", "General.WeekCtr" },
            { "Boot counter", "General.BootCtr" },
        };

        /// <summary>
        /// A label, a colon and one value, e.g. "Boot counter : 3".
        /// </summary>
        [GeneratedRegex(@"^(?<label>\w+(\s\w+)*)\s*:\s*(?<value>\S+)$")]
        public static partial Regex LabelValuePattern();

        public NodeInfoCommand(IEnumerable<object> args) : base(args) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.NodeInfo;

        public override IEnumerable<string> SupportedParameterList => LabelNames.Values;

        /// <summary>
        /// Counters come out as numbers, serial and version as text; unknown labels are skipped.
        /// </summary>
        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            foreach (string line in GetLines(terminalOutput))
            {
                Match match = LabelValuePattern().Match(line);
                if (match.Success && LabelNames.TryGetValue(match.Groups["label"].Value, out string? name))
                {
                    string value = match.Groups["value"].Value;
                    parameters.Add(new()
                    {
                        Name = name,
                        Value = long.TryParse(value, out long number) ? number : value
                    });
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Count() != 1) throw new ArgumentException("Arg count must be 1");
            if (!int.TryParse(Args.ElementAt(0), out int _)) throw new ArgumentException("Arg 0 must be integer");
        }
    }
}
