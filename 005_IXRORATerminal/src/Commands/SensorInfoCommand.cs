using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Reads the sensor values of a node. Arguments: node type, node id and box name.
    /// </summary>
    public partial class SensorInfoCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// A sensor and its value, e.g. "Co2 : 650"; temperatures are in tenths of a degree.
        /// </summary>
        [GeneratedRegex(@"^(?<sensor>Temp|Rh|Co2)\s*:\s*(?<value>-?\d+)$")]
        public static partial Regex SensorPattern();

        public SensorInfoCommand(IEnumerable<object> args) : base(args) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.SensorInfo;

        public override IEnumerable<string> SupportedParameterList => ["Sensor.Temp", "Sensor.Rh", "Sensor.Co2"];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            foreach (string line in GetLines(terminalOutput))
            {
                Match match = SensorPattern().Match(line);
                if (match.Success)
                {
                    parameters.Add(new()
                    {
                        Name = $"Sensor.{match.Groups["sensor"].Value}",
                        Value = long.Parse(match.Groups["value"].Value)
                    });
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Count() != 3) throw new ArgumentException("Arg count must be 3");
            if (!int.TryParse(Args.ElementAt(1), out int _)) throw new ArgumentException("Arg 1 must be integer");
        }
    }
}
