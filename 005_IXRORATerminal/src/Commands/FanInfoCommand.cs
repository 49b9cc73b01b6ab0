/*
 * Reads the exhaust and supply fan speeds out of the fan info terminal output. One pattern splits
 * the whole output into an exhaust block and a supply block, and a second pattern pulls the first
 * "Actual" RPM figure from each block. Each speed that is found becomes a parameter named after
 * the first or last entry of SupportedParameterList, so that list's order decides which name goes
 * with which fan. The command accepts no arguments.
 */
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

public partial class FanInfoCommand : AbstractTerminalCommand
{
    /// <summary>
    /// Singleline lets the groups span line breaks. The greedy eha group runs to the last "FanSpeed
    /// Supply:" in the output, and sup takes everything after it.
    /// </summary>
    [GeneratedRegex("FanSpeed Exhaust:(?<eha>.*)FanSpeed Supply:(?<sup>.*)",
        RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    public static partial Regex FanInfoPattern();

    [GeneratedRegex("-\\s+Actual\\s+:\\s+(?<rpm>\\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    public static partial Regex ActualSpeedPattern();

    public override TerminalCommandType TerminalCommandType => TerminalCommandType.FanInfo;
    public override IEnumerable<string> SupportedParameterList => ["Ventilation.Fan.SpeedEha", "Ventilation.Fan.SpeedSup"];

    public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
    {
        var params_ = new List<TerminalDeviceParameter>();
        var match = FanInfoPattern().Match(terminalOutput);

        if (!match.Success) return params_;
        // Output line #1 should be EHA
        var ehaBlock = match.Groups["eha"].Value.Trim();
        // Output line #2 should be SUP
        var supBlock = match.Groups["sup"].Value.Trim();

        // Match returns only the first "- Actual : n" in each block, so any later Actual lines in
        // the same block are ignored.
        var ehaSpeed = ActualSpeedPattern().Match(ehaBlock);
        var supSpeed = ActualSpeedPattern().Match(supBlock);

        if (ehaSpeed.Success)
        {
            // Each fan is added on its own, so the result can hold zero, one or two parameters.
            params_.Add(new TerminalDeviceParameter
            {
                Name = $"{SupportedParameterList.First()}",
                Value = long.Parse(ehaSpeed.Groups["rpm"].Value)
            });
        }

        if (supSpeed.Success)
        {
            params_.Add(new TerminalDeviceParameter
            {
                Name = $"{SupportedParameterList.Last()}",
                Value = long.Parse(supSpeed.Groups["rpm"].Value)
            });
        }

        return params_;
    }

    public override void ValidateArgs()
    {
        // Any argument at all is rejected before the command runs.
        if (Args.Any())
        {
            throw new ArgumentException($"Arg count must be 0!");
        }
    }
}
