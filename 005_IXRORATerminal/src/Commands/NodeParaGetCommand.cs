/*
 * Reads one parameter from a node's reply and names it through the id map the constructor
 * receives, which TerminalCommandFactory fills from the ids configured for NodeParaGet. Each reply
 * line is matched against ParameterPattern. Only matched lines whose id is in the map become
 * parameters, so a reply with nothing known yields an empty list.
 */
using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Reads one parameter of a node. Arguments: node id and parameter id; the configured map names
    /// the id.
    /// </summary>
    public partial class NodeParaGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Id, label and value, e.g. "3. CO2 : 650".
        /// </summary>
        [GeneratedRegex(@"^(?<id>\d+)\.\s+[^:]+:\s+(?<value>-?\d+)")]
        public static partial Regex ParameterPattern();

        public NodeParaGetCommand(IEnumerable<object> args, Dictionary<int, string> parameterConfig) : base(args, parameterConfig) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.NodeParaGet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            foreach (string line in GetLines(terminalOutput))
            {
                Match match = ParameterPattern().Match(line);
                // Ids missing from the map are dropped.
                if (match.Success && ParameterNameIdMap.TryGetValue(int.Parse(match.Groups["id"].Value), out string? name))
                {
                    // With the map {3: name}, "3. CO2 : 650" gives that name and 650. The pattern
                    // is not anchored at the end, so text after the number is ignored, and a
                    // negative value keeps its sign.
                    parameters.Add(new()
                    {
                        Name = name,
                        Value = long.Parse(match.Groups["value"].Value)
                    });
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            // ProcessCommandAsync calls this before anything is sent, so a wrong count or a
            // non-numeric id fails without touching the port.
            if (Args.Count() != 2) throw new ArgumentException("Arg count must be 2");
            if (!int.TryParse(Args.ElementAt(0), out int _)) throw new ArgumentException("Arg 0 must be integer");
            if (!int.TryParse(Args.ElementAt(1), out int _)) throw new ArgumentException("Arg 1 must be integer");
        }
    }
}
