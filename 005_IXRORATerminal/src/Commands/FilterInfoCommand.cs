/*
 * Finds the remaining filter lifetime in the filter info terminal output and returns it as one
 * parameter measured in days. Every line is checked against a case-insensitive pattern. Each line
 * that matches adds an entry, so repeated lines give repeated parameters, and output with no such
 * line gives an empty result.
 */
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

public partial class FilterInfoCommand : AbstractTerminalCommand
{
    public override TerminalCommandType TerminalCommandType => TerminalCommandType.FilterInfo;

    public override IEnumerable<string> SupportedParameterList =>
        new[] { "HeatRecovery.General.TimeFilterRemain" };

    /// <summary>
    /// The ^ anchor means the line must start with "Remaining" exactly as GetLines returns it.
    /// Anything after the leading digits, such as a unit, is ignored.
    /// </summary>
    [GeneratedRegex(@"^Remaining\s+lifetime\s+:\s+(?<days>\d+)", RegexOptions.IgnoreCase)]
    public static partial Regex RemainingLifetimePattern();

    public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
    {
        var params_ = new List<TerminalDeviceParameter>();

        IEnumerable<string> lines = GetLines(terminalOutput);
        foreach (var line in lines)
        {
            var remainingLifetimeMatch = RemainingLifetimePattern().Match(line);
            if (remainingLifetimeMatch.Success)
            {
                params_.Add(new TerminalDeviceParameter
                {
                    Name = "HeatRecovery.General.TimeFilterRemain",
                    Value = long.Parse(remainingLifetimeMatch.Groups["days"].Value)
                });
            }
        }

        return params_;
    }

    public override void ValidateArgs()
    {
        // Any argument causes an ArgumentException, since this command is sent without parameters.
        if (Args.Any())
            throw new ArgumentException($"Arg count must be 0!");
    }
}
