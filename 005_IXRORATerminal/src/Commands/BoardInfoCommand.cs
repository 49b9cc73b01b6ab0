/*
 * Turns the text a device terminal prints for a board-info query into named parameters.
 * ParseTerminalOutput splits the output into trimmed lines and tests each against four generated
 * regexes. A matched board serial, subtype or second serial is stored under both its box name and
 * its node name, while the Wi-Fi key gets only a box entry. The command accepts no arguments.
 */
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

public partial class BoardInfoCommand()
    : AbstractTerminalCommand(null)
{
    /// <summary>
    /// Box and node names that parsed values are reported under; SupportedParameterList advertises
    /// all seven.
    /// </summary>
    private const string BOX_SUBTYPE = "General.Board.BoxSubType";
    private const string BOX_SERIAL_DUCO = "General.Board.SerialNornetixBox";
    private const string BOX_SERIAL_BOARD = "General.Board.SerialBoardBox";
    private const string BOX_WIFI_KEY = "General.Lan.WifiApKey";
    private const string NODE_SUBTYPE = "General.SubType";
    private const string NODE_SERIAL_BOARD = "General.SerialBoard";
    private const string NODE_SERIAL_DUCO = "General.SerialNornetix";
    #region AbstractTerminalCommand implementation

    public override TerminalCommandType TerminalCommandType { get; } = TerminalCommandType.BoardInfo;

    public override IEnumerable<string> SupportedParameterList { get; } =
    [BOX_SUBTYPE, BOX_SERIAL_DUCO, BOX_SERIAL_BOARD, NODE_SUBTYPE, NODE_SERIAL_BOARD, NODE_SERIAL_DUCO, BOX_WIFI_KEY];

    public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
    {
        var result = new List<TerminalDeviceParameter>();
        // Each line is trimmed, so leading or trailing whitespace cannot block a match; lines
        // matching no pattern add nothing.
        var lines = NewLinePattern().Split(terminalOutput).Select(line => line.Trim());
        foreach (var line in lines)
        {
            // All four patterns run on each line, but the else-if chain below keeps only the first
            // success in this order. Repeated lines add duplicate entries.
            var serialBoardBoxMatch = SerialBoardBoxPattern().Match(line);
            var subTypeMatch = SubTypePattern().Match(line);
            var serialDucoBoxMatch = SerialDucoBoxPattern().Match(line);
            var wifiKeyMatch = WifiKeyPattern().Match(line);

            if (serialBoardBoxMatch.Success)
            {
                var serialBoardBox = serialBoardBoxMatch.Groups["SerialBoardBox"].Value;
                result.AddRange(
                    [
                    new() {Name = BOX_SERIAL_BOARD, Value = serialBoardBox},
                    new() {Name = NODE_SERIAL_BOARD, Value = serialBoardBox},
                    ]);
            }
            else if (subTypeMatch.Success)
            {
                // The group is all digits, so parsing fails only when the number exceeds the int
                // range, which throws OverflowException.
                var subType = int.Parse(subTypeMatch.Groups["SubType"].Value);
                result.AddRange(
                    [
                         new() { Name = BOX_SUBTYPE, Value = subType },
                         new() { Name = NODE_SUBTYPE, Value = subType },

                    ]);
            }
            else if (serialDucoBoxMatch.Success)
            {
                var serialDucoBox = serialDucoBoxMatch.Groups["SerialDucoBox"].Value;
                result.AddRange(
                    [
                        new() { Name = BOX_SERIAL_DUCO, Value = serialDucoBox },
                        new() { Name = NODE_SERIAL_DUCO, Value = serialDucoBox },
                    ]);
            }
            else if (wifiKeyMatch.Success)
            {
                result.Add(new TerminalDeviceParameter()
                {
                    Name = BOX_WIFI_KEY,
                    Value = wifiKeyMatch.Groups["WifiKey"].Value
                });
            }

        }

        return result;
    }

    public override void ValidateArgs()
    {
        // Any argument at all is rejected, since the query takes none.
        if (Args.Any()) throw new ArgumentException("Arg count must be 0");
    }

    #endregion
    /// <summary>
    /// Needs whitespace before and after the colon, so "DUCO Serial: X" is left to the later
    /// pattern.
    /// </summary>
    [GeneratedRegex(@"Serial\s+:\s+(?<SerialBoardBox>[^\s]+)")]
    private static partial Regex SerialBoardBoxPattern();
    [GeneratedRegex(@"SubType:\s+(?<SubType>\d+)")]
    private static partial Regex SubTypePattern();
    /// <summary>
    /// One whitespace then zero or more non-space characters, so a bare label yields an empty
    /// value.
    /// </summary>
    [GeneratedRegex(@"DUCO Serial:\s(?<SerialDucoBox>[\S]*)")]
    private static partial Regex SerialDucoBoxPattern();
    [GeneratedRegex(@"Wifi key:\s(?<WifiKey>[\S]*)")]
    private static partial Regex WifiKeyPattern();
}
