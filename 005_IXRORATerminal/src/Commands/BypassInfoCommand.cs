/*
 * Reads the heat-recovery bypass position and the requested supply temperature from a device's
 * terminal text, and takes no arguments. Each line is tried against two layouts: a long "- Label :
 * value" form and a short "Pos" / "TempReq" form. Every hit becomes a named whole-number
 * parameter.
 */
using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public partial class BypassInfoCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Long layout, case-insensitive and anchored at the line start. For example, "- Bypass
        /// position : 85" yields pos 85, and any text after the digits is ignored.
        /// </summary>
        [GeneratedRegex(@"^-\s+Bypass\s+position\s+:\s+(?<pos>\d+)", RegexOptions.IgnoreCase)]
        public static partial Regex PositionPattern1();

        [GeneratedRegex(@"^-\s+Requested\s+temperature\s+:\s+(?<temp>\d+)", RegexOptions.IgnoreCase)]
        public static partial Regex TemperaturePattern1();

        /// <summary>
        /// Short layout, so "pos 85" or "Pos 85 %" yields 85. The label must begin the line.
        /// </summary>
        [GeneratedRegex(@"^Pos\s+(?<pos>\d+)", RegexOptions.IgnoreCase)]
        public static partial Regex PositionPattern2();

        [GeneratedRegex(@"^TempReq\s+(?<temp>\d+)", RegexOptions.IgnoreCase)]
        public static partial Regex TemperaturePattern2();

        public BypassInfoCommand() : base(null) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.BypassInfo;

        public override IEnumerable<string> SupportedParameterList => [
            "HeatRecovery.Bypass.Pos",
            "HeatRecovery.Bypass.TempSupTgt"
        ];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            IEnumerable<string> lines = GetLines(terminalOutput);
            // All four patterns run on every line, but the else-if chain below adds at most one
            // parameter per line, with the long forms checked first. Output holding both layouts
            // gives two entries with the same name, in line order.
            foreach (string line in lines)
            {
                Match positionMatch1 = PositionPattern1().Match(line);
                Match temperatureMatch1 = TemperaturePattern1().Match(line);
                Match positionMatch2 = PositionPattern2().Match(line);
                Match temperatureMatch2 = TemperaturePattern2().Match(line);

                if (positionMatch1.Success)
                {
                    // The captured groups hold only digits, so long.Parse fails only when the
                    // number overflows a long.
                    parameters.Add(new()
                    {
                        Name = "HeatRecovery.Bypass.Pos",
                        Value = long.Parse(positionMatch1.Groups["pos"].Value),
                    });
                }
                else if (temperatureMatch1.Success)
                {
                    parameters.Add(new()
                    {
                        Name = "HeatRecovery.Bypass.TempSupTgt",
                        Value = long.Parse(temperatureMatch1.Groups["temp"].Value),
                    });
                }
                else if (positionMatch2.Success)
                {
                    parameters.Add(new()
                    {
                        Name = "HeatRecovery.Bypass.Pos",
                        Value = long.Parse(positionMatch2.Groups["pos"].Value),
                    });
                }
                else if (temperatureMatch2.Success)
                {
                    parameters.Add(new()
                    {
                        Name = "HeatRecovery.Bypass.TempSupTgt",
                        Value = long.Parse(temperatureMatch2.Groups["temp"].Value),
                    });
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            // Any argument at all is rejected.
            if (Args.Any())
            {
                throw new ArgumentException("Arg count must be 0!");
            }
        }
    }
}
