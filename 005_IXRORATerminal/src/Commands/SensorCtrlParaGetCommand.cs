using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Reads the sensor control settings of a node; the single argument is the node id.
    /// </summary>
    public partial class SensorCtrlParaGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Setting ids and names; the ids are also those of the central humidity control set.
        /// </summary>
        public static new Dictionary<int, string> ParameterNameIdMap { get; } = new()
        {
            { 2, "Sensor.RhSetPoint" },
            { 3, "Sensor.Co2SetPoint" },
            { 4, "Sensor.RhDetMode" },
            { 5, "Sensor.TempDepEnable" },
        };

        /// <summary>
        /// Id, label, value with an optional unit and the range, e.g. "3. CO2 SETPOINT : 800 ppm [400:50:2000]".
        /// </summary>
        [GeneratedRegex(@"^(?<id>\d+)\.\s+[^:]+:\s+(?<value>\d+)\D*\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]")]
        public static partial Regex ParameterPattern();

        public SensorCtrlParaGetCommand(IEnumerable<object> args) : base(args, ParameterNameIdMap) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.SensorCtrlParaGet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            foreach (string line in GetLines(terminalOutput))
            {
                Match match = ParameterPattern().Match(line);
                if (match.Success && ParameterNameIdMap.TryGetValue(int.Parse(match.Groups["id"].Value), out string? name))
                {
                    parameters.Add(new()
                    {
                        Name = name,
                        Value = long.Parse(match.Groups["value"].Value),
                        Min = long.Parse(match.Groups["min"].Value),
                        Inc = long.Parse(match.Groups["inc"].Value),
                        Max = long.Parse(match.Groups["max"].Value)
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
