/*
 * Reads night boost settings from terminal output in either of two layouts and emits one parameter
 * for each numbered line whose ID is listed in ParameterNameIdMap. Each setting has its own Parse
 * method that tries layout 1 first, then layout 2. Layout 1 lines carry the value and a
 * "[min:inc:max]" range that is copied into the parameter. Layout 2 lines carry only a readable
 * value, which is converted to a number and given fixed ranges. All values are stored as long, and
 * no node Key is set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

public partial class NightBoostParaGetCommand : AbstractTerminalCommand
{
    /// <summary>
    /// Invariant English month names with January at index 0. ConvertMonthName adds 1 to an index
    /// to get month numbers 1 to 12.
    /// </summary>
    public static readonly IList<string> MonthNames = [.. DateTimeFormatInfo.InvariantInfo.MonthNames];

    public NightBoostParaGetCommand(Dictionary<int, string> parameterNameIdMap) : base(parameterNameIdMap) {}

    /// <summary>
    /// Layout 1 patterns share the trailing "[min:inc:max]" groups that SetPattern1Constraints
    /// reads. An example line is "1. ENABLE 1 [0:1:1]". Every pattern anchors on its own leading
    /// number, so a line can only satisfy the pattern meant for its ID.
    /// </summary>
    [GeneratedRegex(@"^1\.\s+ENABLE\s+(?<isenabled>\d)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.IgnoreCase)]
    public static partial Regex EnablePattern1();
    [GeneratedRegex(@"^2\.\s+TEMP\s+START\s+(?<temp>\d+)\w+\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.IgnoreCase)]
    public static partial Regex TempStartPattern1();
    [GeneratedRegex(@"^3\.\s+MONTH\s+START\s+(?<month>\d+)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.IgnoreCase)]
    public static partial Regex MonthStartPattern1();
    [GeneratedRegex(@"^4\.\s+MONTH\s+STOP\s+(?<month>\d+)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.IgnoreCase)]
    public static partial Regex MonthStopPattern1();
    /// <summary>
    /// The parenthesised "(NNuNN)" part must be present but is not captured. Only the plain number
    /// before it becomes the value, stored unchanged.
    /// </summary>
    [GeneratedRegex(@"^5\.\s+TIME\s+START\s+(?<time>\d+)\s+\(\s*\d+u\d+\)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.IgnoreCase)]
    public static partial Regex TimeStartPattern1();
    [GeneratedRegex(@"^6\.\s+TIME\s+STOP\s+(?<time>\d+)\s+\(\s*\d+u\d+\)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$", RegexOptions.IgnoreCase)]
    public static partial Regex TimeStopPattern1();
    /// <summary>
    /// Unlike the other patterns this one and FlowLvlReqMaxPattern2 are case-sensitive, so "cutoff
    /// request" in lowercase is not matched.
    /// </summary>
    [GeneratedRegex(@"^7\.\s+CUTOFF\s+REQUEST\s+(?<percent>\d+)%\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$")]
    public static partial Regex FlowLvlReqMaxPattern1();
    /// <summary>
    /// Matching ignores case, but ParseIsEnabled compares with "TRUE" exactly. So only upper-case
    /// TRUE gives 1, and any other accepted spelling gives 0.
    /// </summary>
    [GeneratedRegex(@"^1\.\s+ACTIVE\s+:\s+(?<isenabled>FALSE|TRUE)$", RegexOptions.IgnoreCase)]
    public static partial Regex EnablePattern2();
    /// <summary>
    /// This pattern has no end anchor, so text after the digits, such as a unit, is allowed and
    /// ignored.
    /// </summary>
    [GeneratedRegex(@"^2\.\s+TEMPERATURE\s+SETPOINT\s+:\s+(?<temp>\d+)", RegexOptions.IgnoreCase)]
    public static partial Regex TempStartPattern2();
    /// <summary>
    /// The month is captured as a word such as "MAY" and later turned into a number by
    /// ConvertMonthName.
    /// </summary>
    [GeneratedRegex(@"^3\.\s+START\s+MONTH\s+:\s+(?<month>\w+)$", RegexOptions.IgnoreCase)]
    public static partial Regex MonthStartPattern2();
    [GeneratedRegex(@"^4\.\s+STOP\s+MONTH\s+:\s+(?<month>\w+)$", RegexOptions.IgnoreCase)]
    public static partial Regex MonthStopPattern2();
    /// <summary>
    /// Hours and minutes are captured separately and combined into minutes after midnight by the
    /// Parse methods.
    /// </summary>
    [GeneratedRegex(@"^5\.\s+START\s+TIME\s+:\s+(?<hours>\d+):(?<minutes>\d+)", RegexOptions.IgnoreCase)]
    public static partial Regex TimeStartPattern2();
    [GeneratedRegex(@"^6\.\s+STOP\s+TIME\s+:\s+(?<hours>\d+):(?<minutes>\d+)", RegexOptions.IgnoreCase)]
    public static partial Regex TimeStopPattern2();
    [GeneratedRegex(@"^7\.\s+CUTOFF\s+REQUEST\s+:\s+(?<percent>\d+)")]
    public static partial Regex FlowLvlReqMaxPattern2();
    public override TerminalCommandType TerminalCommandType => TerminalCommandType.NightBoostParaGet;

    public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

    public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
    {
        var parameters = new List<TerminalDeviceParameter>();
        // Matches:
        // *) NIGHTBOOST SETTINGS PARAMETER [NB]: 5 Apr 2019 - v1.3.7

        // 1. ACTIVE                    : FALSE
        // 2. TEMPERATURE SETPOINT      : 24
        // 3. START MONTH               : MAY
        // 4. STOP MONTH                : NOVEMBER
        // 5. START TIME                : 22:00
        // 6. STOP TIME                 : 06:00
        // 7. CUTOFF REQUEST            : 50
        // ==============================================================
        // Query Done

        IEnumerable<string> lines = GetLines(terminalOutput);
        foreach (string line in lines)
        {
            // Lines without a parameter ID are skipped. Lines whose ID is not a key of
            // ParameterNameIdMap are also skipped, so the map decides which settings are returned.
            Match idMatch = ParameterIdPattern().Match(line);
            if (idMatch.Success)
            {
                int id = int.Parse(idMatch.Groups["id"].Value);
                if (!ParameterNameIdMap.ContainsKey(id))
                {
                    continue; //We are only interested in the provided parameter id's
                }

                // A mapped ID outside 1 to 7 falls through the switch and adds nothing. A known ID
                // whose line fits neither layout also adds nothing, and no error is raised.
                switch (id)
                {
                    case 1:
                        ParseIsEnabled(line, parameters);
                        break;
                    case 2:
                        ParseTempStart(line, parameters);
                        break;
                    case 3:
                        ParseMonthStart(line, parameters);
                        break;
                    case 4:
                        ParseMonthStop(line, parameters);
                        break;
                    case 5:
                        ParseTimeStart(line, parameters);
                        break;
                    case 6:
                        ParseTimeStop(line, parameters);
                        break;
                    case 7:
                        ParseFlowLvlReqMax(line, parameters);
                        break;
                }
            }
        }
        return parameters;
    }

    /// <summary>
    /// Sets the range on the given instance and returns that same instance, so callers can build
    /// and add it in one expression.
    /// </summary>
    private static TerminalDeviceParameter SetPattern1Constraints(TerminalDeviceParameter parameter, Match match)
    {
        parameter.Min = long.Parse(match.Groups["min"].Value);
        parameter.Inc = long.Parse(match.Groups["inc"].Value);
        parameter.Max = long.Parse(match.Groups["max"].Value);
        return parameter;
    }

    public static void ParseIsEnabled(string line, List<TerminalDeviceParameter> parameters)
    {
        string name = "NightBoost.General.Enable";
        // Both layouts are tried on the line. Layout 1 wins if it matches; otherwise layout 2 is
        // used; if neither matches, the list is left unchanged.
        Match match1 = EnablePattern1().Match(line);
        Match match2 = EnablePattern2().Match(line);
        if (match1.Success)
        {
            var enabled = long.Parse(match1.Groups["isenabled"].Value);
            var parameter = new TerminalDeviceParameter { Name = name, Value = enabled };
            parameters.Add(SetPattern1Constraints(parameter, match1));
        }
        else if (match2.Success)
        {
            // Convert.ToInt64 on the bool gives 1 for "TRUE" and 0 otherwise, matching the fixed
            // 0..1 range.
            var enabled = Convert.ToInt64(match2.Groups["isenabled"].Value == "TRUE");
            // Values explicitly taken from V4.56 MMI code
            parameters.Add(new TerminalDeviceParameter
            {
                Name = name,
                Value = enabled,
                Min = 0,
                Inc = 1,
                Max = 1,
            });
        }
    }

    public static void ParseTempStart(string line, List<TerminalDeviceParameter> parameters)
    {
        string name = "NightBoost.General.TempStart";
        Match match1 = TempStartPattern1().Match(line);
        Match match2 = TempStartPattern2().Match(line);
        if (match1.Success)
        {
            var temp = long.Parse(match1.Groups["temp"].Value);
            var parameter = new TerminalDeviceParameter { Name = name, Value = temp };
            parameters.Add(SetPattern1Constraints(parameter, match1));
        }
        else if (match2.Success)
        {
            var temp = long.Parse(match2.Groups["temp"].Value);
            // Values explicitly taken from V4.56 MMI code
            parameters.Add(new TerminalDeviceParameter
            {
                Name = name,
                Value = temp,
                Min = 0,
                Inc = 1,
                Max = 60,
            });
        }
    }

    public static void ParseMonthStart(string line, List<TerminalDeviceParameter> parameters)
    {
        string name = "NightBoost.General.MonthStart";
        Match match1 = MonthStartPattern1().Match(line);
        Match match2 = MonthStartPattern2().Match(line);
        if (match1.Success)
        {

            // The month number is taken as printed, with no check against the captured range.
            var month = long.Parse(match1.Groups["month"].Value);
            var parameter = new TerminalDeviceParameter { Name = name, Value = month };
            parameters.Add(SetPattern1Constraints(parameter, match1));
        }
        else if (match2.Success)
        {
            // "MAY" gives 5 and "NOVEMBER" gives 11. A name that is not a full English month, such
            // as "NOV", gives 0, which lies below the Min of 1.
            var month = ConvertMonthName(match2.Groups["month"].Value);
            // Values explicitly taken from V4.56 MMI code
            parameters.Add(new TerminalDeviceParameter
            {
                Name = name,
                Value = month,
                Min = 1,
                Inc = 1,
                Max = 12,
            });
        }
    }

    public static void ParseMonthStop(string line, List<TerminalDeviceParameter> parameters)
    {
        string name = "NightBoost.General.MonthStop";
        Match match1 = MonthStopPattern1().Match(line);
        Match match2 = MonthStopPattern2().Match(line);
        if (match1.Success)
        {
            var month = long.Parse(match1.Groups["month"].Value);
            var parameter = new TerminalDeviceParameter { Name = name, Value = month };
            parameters.Add(SetPattern1Constraints(parameter, match1));
        }
        else if (match2.Success)
        {
            var month = ConvertMonthName(match2.Groups["month"].Value);
            // Values explicitly taken from V4.56 MMI code
            parameters.Add(new TerminalDeviceParameter
            {
                Name = name,
                Value = month,
                Min = 1,
                Inc = 1,
                Max = 12,
            });
        }
    }

    public static void ParseTimeStart(string line, List<TerminalDeviceParameter> parameters)
    {
        string name = "NightBoost.General.TimeStart";
        Match match1 = TimeStartPattern1().Match(line);
        Match match2 = TimeStartPattern2().Match(line);
        if (match1.Success)
        {
            var time = long.Parse(match1.Groups["time"].Value);
            var parameter = new TerminalDeviceParameter { Name = name, Value = time };
            parameters.Add(SetPattern1Constraints(parameter, match1));
        }
        else if (match2.Success)
        {
            var hours = long.Parse(match2.Groups["hours"].Value);
            var minutes = long.Parse(match2.Groups["minutes"].Value);
            // Converts to minutes after midnight: "22:00" gives 22*60+0 = 1320 and "06:00" gives
            // 360. Max 1439 is 23:59.
            long timeInMin = hours * 60 + minutes;
            // Values explicitly taken from V4.56 MMI code
            parameters.Add(new TerminalDeviceParameter
            {
                Name = name,
                Value = timeInMin,
                Min = 0,
                Inc = 1,
                Max = 1439,
            });
        }
    }

    public static void ParseTimeStop(string line, List<TerminalDeviceParameter> parameters)
    {
        string name = "NightBoost.General.TimeStop";
        Match match1 = TimeStopPattern1().Match(line);
        Match match2 = TimeStopPattern2().Match(line);
        if (match1.Success)
        {
            var time = long.Parse(match1.Groups["time"].Value);
            var parameter = new TerminalDeviceParameter { Name = name, Value = time };
            parameters.Add(SetPattern1Constraints(parameter, match1));
        }
        else if (match2.Success)
        {
            var hours = long.Parse(match2.Groups["hours"].Value);
            var minutes = long.Parse(match2.Groups["minutes"].Value);
            long timeInMin = hours * 60 + minutes;
            // Values explicitly taken from V4.56 MMI code
            parameters.Add(new TerminalDeviceParameter
            {
                Name = name,
                Value = timeInMin,
                Min = 0,
                Inc = 1,
                Max = 1439,
            });
        }
    }

    public static void ParseFlowLvlReqMax(string line, List<TerminalDeviceParameter> parameters)
    {
        string name = "NightBoost.General.FlowLvlReqMax";
        Match match1 = FlowLvlReqMaxPattern1().Match(line);
        Match match2 = FlowLvlReqMaxPattern2().Match(line);
        if (match1.Success)
        {
            var req = long.Parse(match1.Groups["percent"].Value);
            var parameter = new TerminalDeviceParameter { Name = name, Value = req };
            parameters.Add(SetPattern1Constraints(parameter, match1));
        }
        else if (match2.Success)
        {
            // The cutoff percentage keeps its printed value. Its fixed range runs from 10 to 100
            // in steps of 5.
            var req = long.Parse(match2.Groups["percent"].Value);
            // Values explicitly taken from V4.56 MMI code
            parameters.Add(new TerminalDeviceParameter
            {
                Name = name,
                Value = req,
                Min = 10,
                Inc = 5,
                Max = 100,
            });
        }
    }

    public static long ConvertMonthName(string monthName)
    {
        // Lower-casing and then MakePascal turns "NOVEMBER" into "November" so it matches
        // MonthNames exactly. IndexOf returns -1 for no match, so unknown names come out as 0.
        var fixedCase = CodeIdentifier.MakePascal(monthName.ToLower());
        return MonthNames.IndexOf(fixedCase) + 1;
    }

    public override void ValidateArgs()
    {
        if (Args.Any())
        {
            throw new ArgumentException("Arg count must be 0");
        }
    }
}
