/*
 * Reads fan calibration configuration values from terminal text, mapping fixed numeric IDs to
 * names for exhaust and four supply zones. A row must fill a whole line, and each matched row with
 * a known ID yields value, minimum, step and maximum. The command takes no arguments.
 */
using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public partial class FanCalibCfgParaGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// "new" hides the inherited field. Code in this class, including SupportedParameterList
        /// and the parse below, uses this fixed table, while code in the base class still sees its
        /// own field.
        /// </summary>
        protected new Dictionary<int, string> ParameterNameIdMap = new()
        {
            { 1100, "Ventilation.Calibration.PressEhaCfg" },
            { 1101, "Ventilation.Calibration.FlowEhaCfg" },
            { 1200, "Ventilation.Calibration.PressSupCfgZone1" },
            { 1201, "Ventilation.Calibration.FlowSupCfgZone1" },
            { 2200, "Ventilation.Calibration.PressSupCfgZone2" },
            { 2201, "Ventilation.Calibration.FlowSupCfgZone2" },
            { 3200, "Ventilation.Calibration.PressSupCfgZone3" },
            { 3201, "Ventilation.Calibration.FlowSupCfgZone3" },
            { 4201, "Ventilation.Calibration.PressSupCfgZone4" },
            { 4200, "Ventilation.Calibration.FlowSupCfgZone4" },
        };

        public FanCalibCfgParaGetCommand() : base(null) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.FanCalibCfgParaGet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        /// <summary>
        /// Anchored to the whole line. For example, "1100. Press eha cfg 250Pa [0:1:500]" gives id
        /// 1100, value 250, min 0, inc 1 and max 500. The [m3h|Pa]* part is a character set that
        /// skips any run of the characters m, 3, h, P, a or a pipe directly after the value.
        /// </summary>
        [GeneratedRegex(@"^(?<id>\d+)\.[\w\s]+\s+(?<value>\d+)[m3h|Pa]*\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$")]
        public static partial Regex ParameterMatch();

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            IEnumerable<string> lines = GetLines(terminalOutput);

            foreach (string line in lines)
            {
                Match match = ParameterMatch().Match(line);

                if (match.Success)
                {
                    int id = int.Parse(match.Groups["id"].Value);

                    // IDs outside the table are skipped, so the result can list fewer entries than
                    // the table holds.
                    if (ParameterNameIdMap.TryGetValue(id, out string? parameterName))
                    {
                        long value = long.Parse(match.Groups["value"].Value);
                        long min = long.Parse(match.Groups["min"].Value);
                        long inc = long.Parse(match.Groups["inc"].Value);
                        long max = long.Parse(match.Groups["max"].Value);

                        parameters.Add(new()
                        {
                            Name = parameterName,
                            Value = value,
                            Min = min,
                            Inc = inc,
                            Max = max
                        });
                    }
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Any())
            {
                throw new ArgumentException("Arg count must be zero!");
            }
        }
    }
}
