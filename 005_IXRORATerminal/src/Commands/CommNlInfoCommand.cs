/*
 * Reads the per-node radio table that follows the "NL Network :" heading in terminal output. Each
 * row yields three parameters keyed by the node address: two signal readings given in hex and a
 * hop count. Output without the heading gives an empty list.
 */
using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public class CommNlInfoCommand : AbstractTerminalCommand
    {
        public CommNlInfoCommand() : base(null) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.CommNlInfo;

        public override IEnumerable<string> SupportedParameterList => [
            "NetworkNornetix.RssiN2M",
            "NetworkNornetix.RssiN2H",
            "NetworkNornetix.HopRf",
        ];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            // Matched exactly, including the run of spaces before the colon.
            string marker = "NL Network     :";

            if (terminalOutput.Contains(marker))
            {
                // Index 1 is the segment right after the first heading, so only the text up to any
                // second occurrence of the marker is parsed.
                string[] outputParts = terminalOutput.Split(marker);
                string textAfterMarker = outputParts[1];
                IEnumerable<string> lines = GetLines(textAfterMarker);
                // Hex digits must be upper-case because no IgnoreCase option is set. For example,
                // "5 - 0xC4 ( 2 - 0xB0" gives address 5, n2m C4, hop count 2 and n2h B0.
                string rowPattern = @"^(?<addr>\d+)\s+-\s+0x(?<n2m>([A-F]|[0-9])+)\s+\(\s+(?<hoprf>\d+)\s+-\s+0x(?<n2h>([A-F]|[0-9])+)";

                foreach (string line in lines)
                {
                    Match match = Regex.Match(line, rowPattern);

                    if (!match.Success)
                        continue;

                    int address = int.Parse(match.Groups["addr"].Value);
                    // FromHexString needs an even number of digits and throws otherwise. Only the
                    // first byte is kept, so "C4" gives 196 and "1A2B" gives 26.
                    byte rssiN2M = Convert.FromHexString(match.Groups["n2m"].Value)[0];
                    byte rssiN2H = Convert.FromHexString(match.Groups["n2h"].Value)[0];
                    int hopCntRf = int.Parse(match.Groups["hoprf"].Value);

                    // The three entries share Key = address, so entries with the same name from
                    // different nodes differ only by Key.
                    parameters.Add(new()
                    {
                        Key = address,
                        Name = "NetworkNornetix.RssiN2M",
                        Value = rssiN2M
                    });
                    parameters.Add(new()
                    {
                        Key = address,
                        Name = "NetworkNornetix.RssiN2H",
                        Value = rssiN2H
                    });
                    parameters.Add(new()
                    {
                        Key = address,
                        Name = "NetworkNornetix.HopRf",
                        Value = hopCntRf
                    });
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) throw new ArgumentException("Arg count must be 0");
        }
    }
}
