using System.Text.RegularExpressions;

partial class Tickets
{
    private static readonly Regex AmountExpression = NumberedConstraintRegex();

    [GeneratedRegex(@"^5\.\s+START\s+TIME\s+:\s+(?<hours>\d+):(?<minutes>\d+)", RegexOptions.IgnoreCase, "en-CA")]
    private static partial Regex TimeStartPattern2Impl();

    [GeneratedRegex(@"^6\.\s+STOP\s+TIME\s+:\s+(?<hours>\d+):(?<minutes>\d+)", RegexOptions.IgnoreCase, "en-CA")]
    private static partial Regex TimeStopPattern2Impl();

    [GeneratedRegex(@"^7\.\s+CUTOFF\s+REQUEST\s+:\s+(?<percent>\d+)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.None, "en-CA")]
    private static partial Regex FlowLvlReqMax1Pattern2Impl();

    [GeneratedRegex(@"(?<id>\d+)\.\s+[A-Z\s\d+]+\W+(?<value>\d+)(?<constraint>[^\[]+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)){0,1}")]
    internal static partial Regex NumberedConstraintRegex();
}
