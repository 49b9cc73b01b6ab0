/*
 * Declares a source-generated, case-insensitive regex that matches a whole "6. TIME STOP" line.
 */
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands;

public partial class NightBoostRegex
{
    /// <summary>
    /// Captures time, min, inc and max; the parenthesized digits-u-digits part must match but isn't
    /// captured.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^6\.\s+TIME\s+STOP\s+(?<time>\d+)\s+\(\s*\d+u\d+\)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.IgnoreCase)]
    public static partial Regex TimeStopPattern1();
}
