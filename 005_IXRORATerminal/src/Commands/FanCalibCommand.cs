/*
 * Reads the three manual fan PWM levels from a pipe-separated table in terminal text. It keeps the
 * lines containing '|', finds the header naming man_1, man_2 and man_3, and parses the pipe line
 * right after it as the values. The command takes no arguments.
 */
using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public partial class FanCalibCommand : AbstractTerminalCommand
    {
        public FanCalibCommand() : base(null) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.FanCalib;

        public override IEnumerable<string> SupportedParameterList =>
        [
            "Ventilation.Calibration.PwmLvlMan1",
            "Ventilation.Calibration.PwmLvlMan2",
            "Ventilation.Calibration.PwmLvlMan3"
        ];

        [GeneratedRegex(@"\s*man_1\s*\|\s*man_2\s*\|\s*man_3\s*")]
        private static partial Regex TableHeadersPattern();

        /// <summary>
        /// Anchored at both ends. For example, "40 (x) | 55 (y) | 70 (z)" gives levels 40, 55 and
        /// 70. Each number must be followed by a parenthesised word.
        /// </summary>
        [GeneratedRegex(@"^(?<level1>\d+)\s*\(\w+\)\s+\|\s*(?<level2>\d+)\s*\(\w+\)\s*\|\s*(?<level3>\d+)\s*\(\w+\)$")]
        private static partial Regex RowPattern();

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            // keep only lines with '|'
            IEnumerable<string> lines = GetLines(terminalOutput);
            // Filtering first means lines without a pipe between the header and the values do not
            // break the header-to-row pairing.
            IEnumerable<string> filteredLines = lines.Where(line => line.Contains('|'));

            // Detect headers
            for (int index = 0; index < filteredLines.Count() - 1; index++)
            {
                string line = filteredLines.ElementAt(index);

                if (TableHeadersPattern().IsMatch(line))
                {
                    string nextLine = filteredLines.ElementAt(index + 1);

                    // Match values
                    Match match = RowPattern().Match(nextLine);

                    if (match.Success)
                    {
                        long level1 = long.Parse(match.Groups["level1"].Value);
                        long level2 = long.Parse(match.Groups["level2"].Value);
                        long level3 = long.Parse(match.Groups["level3"].Value);

                        // Min and Max equal the read value and Inc is 0, so each entry describes a
                        // single fixed value rather than a range.
                        parameters.Add(new()
                        {
                            Name = "Ventilation.Calibration.PwmLvlMan1",
                            Value = level1,
                            Min = level1,
                            Inc = 0,
                            Max = level1,
                        });

                        parameters.Add(new()
                        {
                            Name = "Ventilation.Calibration.PwmLvlMan2",
                            Value = level2,
                            Min = level2,
                            Inc = 0,
                            Max = level2,
                        });

                        parameters.Add(new()
                        {
                            Name = "Ventilation.Calibration.PwmLvlMan3",
                            Value = level3,
                            Min = level3,
                            Inc = 0,
                            Max = level3,
                        });
                    }
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) throw new ArgumentException("This command does not support any arguments");
        }
    }
}
