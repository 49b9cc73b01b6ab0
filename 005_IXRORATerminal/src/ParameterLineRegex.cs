/*
 * Source-generated regexes that split numbered parameter lines into named groups, such as hours
 * and minutes or a value with a min:inc:max range.
 */
using System.Text.RegularExpressions;

partial class ParameterLineRegex
{
    private static readonly Regex NumberedConstraintPattern = NumberedConstraintRegex();

    [GeneratedRegex(@"^5\.\s+START\s+TIME\s+:\s+(?<hours>\d+):(?<minutes>\d+)", RegexOptions.IgnoreCase, "en-CA")]
    private static partial Regex TimeStartPattern2();

    [GeneratedRegex(@"^6\.\s+STOP\s+TIME\s+:\s+(?<hours>\d+):(?<minutes>\d+)", RegexOptions.IgnoreCase, "en-CA")]
    private static partial Regex TimeStopPattern2();

    /// <summary>
    /// Unlike the time patterns, this one is case-sensitive and must reach the end of the line.
    /// </summary>
    [GeneratedRegex(@"^7\.\s+CUTOFF\s+REQUEST\s+:\s+(?<percent>\d+)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.None, "en-CA")]
    private static partial Regex FlowLvlReqMaxPattern2();

    /// <summary>
    /// Unanchored, and the bracketed range is optional, so "3. GAIN : 12" still yields id 3 and
    /// value 12.
    /// </summary>
    [GeneratedRegex(@"(?<id>\d+)\.\s+[A-Z\s\d+]+\W+(?<value>\d+)(?<constraint>[^\[]+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)){0,1}")]
    internal static partial Regex NumberedConstraintRegex();
}
