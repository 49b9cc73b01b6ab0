/*
 * Reads live fan readings for the exhaust and supply sides from terminal output: speed, measured
 * pressure, pressure target, PWM percent and PWM level. Five patterns are each matched once
 * against the whole text. Each successful match adds an exhaust and a supply parameter, and a
 * pattern that does not match leaves its pair out. The command takes no arguments.
 */
using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public partial class FanCtrlInfoCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// \W+ skips spaces, pipes and line breaks alike. The row holds four numbers and only the
        /// second and fourth are kept, so "act | filt | rpm | 1500 | 1480 | 1600 | 1590" gives
        /// exhaust 1480 and supply 1590.
        /// </summary>
        [GeneratedRegex(@"act\W+filt\W+rpm\W+\d+\W+(?<eha>\d+)\W+\d+\W+(?<sup>\d+)")]
        public static partial Regex SpeedPattern();

        /// <summary>
        /// Takes the first number after the label as exhaust, skips to the next pipe, then takes
        /// the number after it as supply. For example, "fb | filt | dPa | 120 Pa | 135 Pa" gives
        /// 120 and 135.
        /// </summary>
        [GeneratedRegex(@"fb\W+filt\W+dPa\W+(?<eha>\d+)[^|]+\|\s+(?<sup>\d+)")]
        public static partial Regex PressPattern();

        /// <summary>
        /// Same shape as the pressure pattern, applied to the line labelled "fan com dPa".
        /// </summary>
        [GeneratedRegex(@"fan\W+com\W+dPa\W+(?<eha>\d+)[^|]+\|\s+(?<sup>\d+)")]
        public static partial Regex PressTgtPattern();

        /// <summary>
        /// Each kept number must be followed directly by "%", and the number before each is
        /// skipped. For example, "pwm | perc | 30 | 42% | 35 | 53%" gives 42 and 53.
        /// </summary>
        [GeneratedRegex(@"pwm\W+perc\W+\d+\W+(?<eha>\d+)%\W+\d+\W+(?<sup>\d+)%")]
        public static partial Regex PwmPattern();

        /// <summary>
        /// Matches the row whose first cell is "---", so it cannot match at the same place as the
        /// percent pattern, which needs digits there.
        /// </summary>
        [GeneratedRegex(@"pwm\W+perc\W+---\W+(?<eha>\d+)[^|]+\|\s+(?<sup>\d+)")]
        public static partial Regex PwmLvlPattern();

        public FanCtrlInfoCommand() : base(null) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.FanCtrlInfo;

        public override IEnumerable<string> SupportedParameterList => [
            "Ventilation.Fan.SpeedEha",
            "Ventilation.Fan.SpeedSup",
            "Ventilation.Fan.PressEha",
            "Ventilation.Fan.PressSup",
            "Ventilation.Fan.PressEhaTgt",
            "Ventilation.Fan.PressSupTgt",
            "Ventilation.Fan.PwmEha",
            "Ventilation.Fan.PwmSup",
            "Ventilation.Fan.PwmLvlEha",
            "Ventilation.Fan.PwmLvlSup",
        ];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            // Matching the full text rather than line by line lets a row's separators span line
            // breaks. Only the first match of each pattern counts.
            Match speedPatternMatch = SpeedPattern().Match(terminalOutput);
            Match pressPatternMatch = PressPattern().Match(terminalOutput);
            Match pressTgtPatternMatch = PressTgtPattern().Match(terminalOutput);
            Match pwmPatternMatch = PwmPattern().Match(terminalOutput);
            Match pwmLvlPatternMatch = PwmLvlPattern().Match(terminalOutput);

            // The five blocks are independent, so the list order follows the block order rather
            // than the order in the output. Groups hold only digits, so long.Parse fails only on
            // overflow.
            if (speedPatternMatch.Success)
            {
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.SpeedEha",
                    Value = long.Parse(speedPatternMatch.Groups["eha"].Value)
                });
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.SpeedSup",
                    Value = long.Parse(speedPatternMatch.Groups["sup"].Value)
                });
            }

            if (pressPatternMatch.Success)
            {
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PressEha",
                    Value = long.Parse(pressPatternMatch.Groups["eha"].Value)
                });
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PressSup",
                    Value = long.Parse(pressPatternMatch.Groups["sup"].Value)
                });
            }

            if (pressTgtPatternMatch.Success)
            {
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PressEhaTgt",
                    Value = long.Parse(pressTgtPatternMatch.Groups["eha"].Value)
                });
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PressSupTgt",
                    Value = long.Parse(pressTgtPatternMatch.Groups["sup"].Value)
                });
            }

            if (pwmPatternMatch.Success)
            {
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PwmEha",
                    Value = long.Parse(pwmPatternMatch.Groups["eha"].Value)
                });
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PwmSup",
                    Value = long.Parse(pwmPatternMatch.Groups["sup"].Value)
                });
            }


            if (pwmLvlPatternMatch.Success)
            {
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PwmLvlEha",
                    Value = long.Parse(pwmLvlPatternMatch.Groups["eha"].Value)
                });
                parameters.Add(new()
                {
                    Name = "Ventilation.Fan.PwmLvlSup",
                    Value = long.Parse(pwmLvlPatternMatch.Groups["sup"].Value)
                });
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
