/*
 * Reports the weather station subtype as exactly one General.SubType parameter. The value is the
 * number after the CONFIGURATION heading, or SubTypeConstants.WX_PAPOUCH when the pattern finds no
 * match.
 */
using System;
using IXRORA.Common;
using IXRORA.Terminal.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public partial class WeatherStationParaGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Runs over the whole output, not line by line. Singleline lets '.' match newlines, and
        /// the dot after 0 matches any character. [\W]+ skips non-word characters, so '0.
        /// CONFIGURATION: 2' gives subtype 2.
        /// </summary>
        [GeneratedRegex(@"0.\s+CONFIGURATION[\W]+(?<subtype>\d+)", RegexOptions.Singleline)]
        private static partial Regex SubTypePattern();

        public WeatherStationParaGetCommand() : base(null)
        {
        }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.WeatherStationParaGet;

        public override IEnumerable<string> SupportedParameterList => ["General.SubType"];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var match = SubTypePattern().Match(terminalOutput);

            List<TerminalDeviceParameter> deviceParameterList =
            [
                new TerminalDeviceParameter()
                {
                    Name = "General.SubType",
                    Value = match.Success ? long.Parse(match.Groups["subtype"].Value) : SubTypeConstants.WX_PAPOUCH
                }
            ];

            return deviceParameterList;
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) { throw new ArgumentException("Arg count must be zero"); }
        }
    }
}
