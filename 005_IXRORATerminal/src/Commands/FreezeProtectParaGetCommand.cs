/*
 * Reads whether an external outdoor air heater is present from the freeze protect parameter
 * listing. Each line is checked against a case-sensitive pattern for the "HEATER EXTERNAL PRESENT"
 * entry. Every match adds a boolean parameter with value 1 or 0 and a fixed range of 0 to 1 in
 * steps of 1. The command accepts no arguments.
 */
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public partial class FreezeProtectParaGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// The \W+ run covers the colon and spaces between the label and the value. The pattern has
        /// no anchors and ignores the id. Only uppercase TRUE or FALSE matches, so other values add
        /// nothing.
        /// </summary>
        [GeneratedRegex(@"(?<id>\d+)\.\s+HEATER EXTERNAL PRESENT\W+(?<value>TRUE|FALSE)")]
        public static partial Regex HeaterExternalPresentPattern();

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.FreezeProtectParaGet;

        public override IEnumerable<string> SupportedParameterList => new[] { "HeatRecovery.ProtectFrost.HeaterOdaExtPresent" };

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var params_ = new List<TerminalDeviceParameter>();

            IEnumerable<string> lines = GetLines(terminalOutput);
            foreach (string line in lines)
            {
                var heaterExternalPresentMatch = HeaterExternalPresentPattern().Match(line);
                if (heaterExternalPresentMatch.Success)
                {
                    // The regex allows only TRUE or FALSE, so a value that is not TRUE is FALSE
                    // and becomes 0.
                    var heaterExternalPresentValue = heaterExternalPresentMatch.Groups["value"].Value == "TRUE" ? 1L : 0L;
                    params_.Add(new TerminalDeviceParameter
                    {
                        Name = "HeatRecovery.ProtectFrost.HeaterOdaExtPresent",
                        Value = heaterExternalPresentValue,
                        Min = 0,
                        Inc = 1,
                        Max = 1
                    });
                }
            }

            return params_;
        }

        public override void ValidateArgs()
        {
            // Any argument causes an ArgumentException.
            if (Args.Any())
            {
                throw new ArgumentException($"Arg count must be zero!");
            }
        }
    }
}
