/*
 * Turns the fan parameter listing from the terminal into named device parameters. The listing is
 * read one line at a time. The calibration line "12. Q OUT" is handled on its own with a fixed API
 * name, and every other line is looked up by its terminal name in the injected config map. Lines
 * with a name that is not in the map are skipped. A mapped line is parsed with its [min:inc:max]
 * range when it has one, and otherwise as a bare value with a range fixed to that value.
 */
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;
using IXRORA.Terminal.Options;

namespace IXRORA.Terminal.Commands;

public partial class FanParaGetCommand(FanParaGetConfig fanParaGetConfig) : AbstractTerminalCommand
{
    /// <summary>
    /// The keys are terminal parameter names as they appear after "n." on a line and before any
    /// colon or bracket, trimmed. The values give the API name used in the result.
    /// </summary>
    private readonly Dictionary<string, FanParameterConfigOptions> _parameterMap = fanParaGetConfig.ParameterMap;

    /// <summary>
    /// Anchored at both ends, so the line must hold nothing beyond the value and its [min:inc:max]
    /// range.
    /// </summary>
    [GeneratedRegex(@"^12\.\s+Q\s+OUT\s+(?<value>\d+)\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]$")]
    private static partial Regex FlowEhaCfgPattern();

    /// <summary>
    /// The name stops at the first colon or bracket and may keep trailing spaces.
    /// GetApiParameterName trims them before the lookup.
    /// </summary>
    [GeneratedRegex(@"^(?<id>\d+)\.\s+(?<name>[^\:\[]*)")]
    private static partial Regex ParameterNamePattern();

    /// <summary>
    /// Example: "3. Q SUP: 150 m3/h [50:5:300]" gives value 150, min 50, inc 5 and max 300. The
    /// name captured here is not used. The API name comes from the map instead.
    /// </summary>
    [GeneratedRegex(@"(?<id>\d+)\.\s+(?<name>[^\:]+):[^\d]+(?<value>\d+)([^\d]+|m3/h).*\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\]")]
    private static partial Regex OutputLinePattern();

    /// <summary>
    /// Used when a line has no bracketed range. The value is the first run of non-space characters
    /// after the colon, so it can be text such as ON.
    /// </summary>
    [GeneratedRegex(@"^(?<id>\d+)\.\s+(?<name>[^\:]+):\s+(?<value>\S+)")]
    private static partial Regex OutputLinePatternNoConstraints();

    public override TerminalCommandType TerminalCommandType => TerminalCommandType.FanParaGet;

    public override IEnumerable<string> SupportedParameterList =>
        _parameterMap.Values.Select(prm => prm.Name);

    public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
    {
        IEnumerable<string> lines = GetLines(terminalOutput);
        var params_ = new List<TerminalDeviceParameter>();

        foreach (var line in lines)
        {
            // This check runs first and ends with continue, so the line never reaches the map
            // lookup even when its name is also a map key.
            var flowEhaCfgMatch = FlowEhaCfgPattern().Match(line);
            if (flowEhaCfgMatch.Success)
            {
                params_.Add(new TerminalDeviceParameter
                {
                    Name = "Ventilation.Calibration.FlowEhaCfg",
                    Value = long.Parse(flowEhaCfgMatch.Groups["value"].Value),
                    Min = long.Parse(flowEhaCfgMatch.Groups["min"].Value),
                    Inc = long.Parse(flowEhaCfgMatch.Groups["inc"].Value),
                    Max = long.Parse(flowEhaCfgMatch.Groups["max"].Value)
                });
                continue;
            }

            Match paramNameMatch = ParameterNamePattern().Match(line);
            // GetApiParameterName does not check whether the name pattern matched. A failed match
            // supplies an empty name group to the lookup.
            string? paramName = GetApiParameterName(paramNameMatch);
            if (paramName is null)
            {
                continue;
            }

            var outputLinePatternMatch = OutputLinePattern().Match(line);
            // Both patterns are matched up front, but the unconstrained result is used only when
            // the constrained pattern fails. A mapped line that matches neither adds nothing.
            var outputLinePatternMatchNoConstrains = OutputLinePatternNoConstraints().Match(line);
            if (outputLinePatternMatch.Success)
            {
                TerminalDeviceParameter param = ParseOutputLine(outputLinePatternMatch, paramName);
                params_.Add(param);
            }
            else if (outputLinePatternMatchNoConstrains.Success)
            {
                TerminalDeviceParameter param = ParseSilentOutputLine(outputLinePatternMatchNoConstrains, paramName);
                params_.Add(param);
            }
        }

        return params_;
    }

    /// <summary>
    /// Returns corresponding API parameter name for the given paramNameMatch.
    /// If API parameter name wasn't found, null is returned.
    /// </summary>
    public string? GetApiParameterName(Match parameterNameMatch)
    {
        // The lookup uses the map's own key comparer. A key that maps to a null entry is treated
        // like a missing one.
        string terminalParamName = parameterNameMatch.Groups["name"].Value.Trim();
        return _parameterMap.TryGetValue(terminalParamName, out var fanParameter) && fanParameter != null
            ? fanParameter.Name
            : null;
    }

    /// <summary>
    /// Parses output line that has constraints.
    /// </summary>
    public static TerminalDeviceParameter ParseOutputLine(Match match, string apiParameterName)
    {
        // long.Parse throws if a digit run is too long for a long. The regex ensures the groups
        // hold digits only.
        var value = long.Parse(match.Groups["value"].Value);
        var min = long.Parse(match.Groups["min"].Value);
        var max = long.Parse(match.Groups["max"].Value);
        var inc = long.Parse(match.Groups["inc"].Value);
        
        return new TerminalDeviceParameter
        {
            Name = apiParameterName,
            Value = value,
            Inc = inc,
            Max = max,
            Min = min,
        };
    }

    /// <summary>
    /// Parses output line that is not limited by constraints.
    /// This method creates fake constraints (min = max, inc = 0).
    /// </summary>
    public static TerminalDeviceParameter ParseSilentOutputLine(Match match, string apiParameterName)
    {
        string stringValue = match.Groups["value"].Value;
        long value;
        // Numbers, negative ones included, are kept as they are. Any other text becomes 1 only if
        // it is exactly "ON" or "TRUE" in that case, so "on" or "OFF" becomes 0.
        if (!long.TryParse(stringValue, out value))
        {
            value = stringValue.Equals("ON") || stringValue.Equals("TRUE") ? 1 : 0;
        }
        
        // Min and Max both equal the value and Inc is 0, so the parameter has no room to change.
        return new TerminalDeviceParameter
        {
            Name = apiParameterName,
            Value = value,
            Inc = 0,
            Max = value,
            Min = value,
        };
    }

    public override void ValidateArgs()
    {
        if (Args.Any())
            throw new ArgumentException("This command does not have terminal arguments");
    }
}
