/*
 * Reads the central humidity control parameter table from terminal text and keeps only rows whose
 * numeric ID is a key of the ID-to-name table given at construction. Each kept row yields value,
 * minimum, step and maximum.
 */
using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public class CentralHumCtrlParaGetCommand : AbstractTerminalCommand
    {
        public CentralHumCtrlParaGetCommand(Dictionary<int, string> parameterConfig) : base(parameterConfig)
        {
        }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.CentralHumCtrlParaGet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            IEnumerable<string> lines = GetLines(terminalOutput);

            foreach (string line in lines)
            {
                // The pattern is unanchored. For example, "12. Target level : 45 % [30:1:70]"
                // gives id 12, value 45, min 30, inc 1 and max 70. At least one non-digit must
                // follow the value, and the bracket is read as [min:inc:max], so inc is the middle
                // number.
                Match match = Regex.Match(line, @"(?<id>\d+)\.\s+(?<name>[^\:]+):[^\d]+(?<value>\d+)([^\d]+|m3/h).*\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]");

                if (!match.Success) continue;

                int id = int.Parse(match.Groups["id"].Value);

                // Rows with an unknown ID are dropped silently rather than failing the parse.
                if (!ParameterNameIdMap.TryGetValue(id, out string? paramName)) continue;

                long val = long.Parse(match.Groups["value"].Value);
                long min = long.Parse(match.Groups["min"].Value);
                long max = long.Parse(match.Groups["max"].Value);
                long inc = long.Parse(match.Groups["inc"].Value);

                parameters.Add(new()
                {
                    Name = paramName,
                    Value = val,
                    Inc = inc,
                    Max = max,
                    Min = min
                });
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) throw new ArgumentException("Arg count must be 0");
        }
    }
}
