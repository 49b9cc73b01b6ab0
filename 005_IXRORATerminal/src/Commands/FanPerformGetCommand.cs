/*
 * Collects pressure and power readings from the fan performance terminal output. Each line is
 * tested against six unanchored patterns, and only the first that matches, in the order of the
 * if/else chain, adds a parameter for that line. The total and exhaust pressures and the power
 * readings get fixed names. Valve pressures get a zone name built from the valve number. The
 * command accepts no arguments.
 */
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public partial class FanPerformGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// These patterns are case-sensitive and have no anchors, so the label can appear anywhere
        /// in the line. Only the first occurrence on a line is read.
        /// </summary>
        [GeneratedRegex(@"Press\s+Total\s+:\s+(?<total>\d+)")]
        public static partial Regex TotalPattern();

        [GeneratedRegex(@"Press\s+Out\s+:\s+(?<eha>\d+)")]
        public static partial Regex EhaPattern();

        [GeneratedRegex(@"Press\s+Valve\s+(?<valve>\d+)\s+:\s+(?<pressure>\d+)")]
        public static partial Regex ValvePattern();

        [GeneratedRegex(@"Power\s+Now\s+:\s+(?<now>\d+)")]
        public static partial Regex PowerNowPattern();

        [GeneratedRegex(@"Power\s+Avg\s+:\s+(?<avg>\d+)")]
        public static partial Regex PowerAvgPattern();

        [GeneratedRegex(@"Power\s+Max\s+:\s+(?<max>\d+)")]
        public static partial Regex PowerMaxPattern();

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.FanPerformGet;

        /// <summary>
        /// The zone entry is only a prefix. Real names have a zero-based zone index added, as done
        /// in ParseTerminalOutput.
        /// </summary>
        public override IEnumerable<string> SupportedParameterList =>
        [
            "Ventilation.Calibration.PressDeltaTotal",
            "Ventilation.Calibration.PressEha",
            "Ventilation.Calibration.PressEtaZone"
        ];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var params_ = new List<TerminalDeviceParameter>();

            IEnumerable<string> lines = GetLines(terminalOutput);
            foreach (string line in lines)
            {
                var totalMatch = TotalPattern().Match(line);
                // All six patterns are run on every line, even though at most one result is used.
                var ehaPaternMatch = EhaPattern().Match(line);
                var valvePatternMatch = ValvePattern().Match(line);
                var powerNowPatternMatch = PowerNowPattern().Match(line);
                var powerAvgPatternMatch = PowerAvgPattern().Match(line);
                var powerMaxPatternMatch = PowerMaxPattern().Match(line);

                if (totalMatch.Success)
                {
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "Ventilation.Calibration.PressDeltaTotal",
                        Value = long.Parse(totalMatch.Groups["total"].Value),
                    });
                }
                else if (ehaPaternMatch.Success)
                {
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "Ventilation.Calibration.PressEha",
                        Value = long.Parse(ehaPaternMatch.Groups["eha"].Value),
                    });
                }
                else if (valvePatternMatch.Success)
                {
                    // Valve numbers in the output start at 1 and zone indices start at 0. Example:
                    // "Press Valve 2 : 35" gives PressEtaZone1 with value 35. Valve 0 would give
                    // the suffix -1.
                    var valve = long.Parse(valvePatternMatch.Groups["valve"].Value) - 1;
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "Ventilation.Calibration.PressEtaZone" + valve,
                        Value = long.Parse(valvePatternMatch.Groups["pressure"].Value),
                    });
                }
                else if (powerNowPatternMatch.Success)
                {
                    // The power readings keep their raw values with no unit conversion. Each one
                    // is added whenever its line appears, so a repeated line adds a repeated
                    // parameter.
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Power.PowerNow",
                        Value = long.Parse(powerNowPatternMatch.Groups["now"].Value),
                    });
                }else if (powerAvgPatternMatch.Success)
                {
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Power.PowerAvg",
                        Value = long.Parse(powerAvgPatternMatch.Groups["avg"].Value),
                    });
                }else if (powerMaxPatternMatch.Success)
                {
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Power.PowerMax",
                        Value = long.Parse(powerMaxPatternMatch.Groups["max"].Value),
                    });
                }
            }

            return params_;
        }

        public override void ValidateArgs()
        {
            // The command takes no terminal arguments. Any given argument causes an
            // ArgumentException.
            if (Args.Any())
            {
                throw new ArgumentException($"Arg count must be 0!");
            }
        }
    }
}
