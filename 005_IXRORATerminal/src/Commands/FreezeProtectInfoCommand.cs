/*
 * Reads the frost protection state and the outdoor air heater level from the freeze protect info
 * terminal output. Each line is checked first against the State pattern and then against the
 * Heater level pattern. A state line adds its text converted to a numeric code, and a heater line
 * adds its level parsed as a number. The command accepts no arguments.
 */
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public partial class FreezeProtectInfoCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// These constants are the exact state texts converted to codes 0 to 4 in
        /// ParseTerminalOutput. The switch compares them ordinally, so case and spacing must match.
        /// </summary>
        public const string STATE_INACTIVE = "INACTIVE";
        public const string STATE_HEATING = "HEATING";
        public const string STATE_PRESSURE_UNBALANCE = "PRESSURE UNBALANCE";
        public const string STATE_PH_FROST_PROTECT = "PH FROST PROTECT";
        public const string STATE_PH_FROST_PROTECT_ERROR = "PH FROST PROTECT ERROR";

        /// <summary>
        /// The state group takes everything to the end of the line, trailing characters included.
        /// Those characters then become part of the text compared in the switch.
        /// </summary>
        [GeneratedRegex(@"^State[\s:]+(?<state>.*)$", RegexOptions.IgnoreCase)]
        public static partial Regex StatePattern();

        /// <summary>
        /// The level must be a single token that ends the line. Example: "Heater level : 40" gives
        /// 40.
        /// </summary>
        [GeneratedRegex(@"^Heater\s+level[\s:]+(?<level>[\S]+)$", RegexOptions.IgnoreCase)]
        public static partial Regex HeaterLevelPattern();

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.FreezeProtectInfo;

        public override IEnumerable<string> SupportedParameterList =>
        [
            "HeatRecovery.ProtectFrost.State",
            "HeatRecovery.ProtectFrost.LvlHeaterOda"
        ];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var params_ = new List<TerminalDeviceParameter>();

            IEnumerable<string> lines = GetLines(terminalOutput);
            foreach (string line in lines)
            {
                var stateEntryMatch = StatePattern().Match(line);
                var heaterLevelEntryMatch = HeaterLevelPattern().Match(line);

                if (stateEntryMatch.Success)
                {
                    string stateValue = stateEntryMatch.Groups["state"].Value;
                    // The regex ignores case but the switch does not. Example: "Heating" or
                    // "HEATING " both map to 255, while "HEATING" maps to 1.
                    int stateValueMapped = stateValue switch
                    {
                        STATE_INACTIVE => 0,
                        STATE_HEATING => 1,
                        STATE_PRESSURE_UNBALANCE => 2,
                        STATE_PH_FROST_PROTECT => 3,
                        STATE_PH_FROST_PROTECT_ERROR => 4,
                        _ => 255
                    };

                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "HeatRecovery.ProtectFrost.State",
                        Value = stateValueMapped,
                    });
                }
                else if (heaterLevelEntryMatch.Success)
                {
                    // long.Parse throws a FormatException when the token is not a plain integer,
                    // such as "40%". That exception ends the whole parse.
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "HeatRecovery.ProtectFrost.LvlHeaterOda",
                        Value = long.Parse(heaterLevelEntryMatch.Groups["level"].Value),
                    });
                }
            }

            return params_;
        }

        public override void ValidateArgs()
        {
            // Any argument is rejected with an ArgumentException.
            if (Args.Any())
            {
                throw new ArgumentException($"Arg count must be 0!");
            }
        }
    }
}
