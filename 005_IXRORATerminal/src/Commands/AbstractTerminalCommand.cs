using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

/// <summary>
/// Base of every terminal command. The line sent to the unit is <see cref="CommandName"/> followed
/// by <see cref="Args"/>, separated by single spaces.
/// </summary>
public abstract partial class AbstractTerminalCommand : ITerminalCommand
{
    protected AbstractTerminalCommand() : this(null, null) { }

    /// <summary>
    /// Takes the parameter id to name map of this command; null gives an empty map.
    /// </summary>
    protected AbstractTerminalCommand(Dictionary<int, string>? parameterConfig) : this(null, parameterConfig) { }

    /// <summary>
    /// Arguments are sent as their text, in the given order.
    /// </summary>
    protected AbstractTerminalCommand(IEnumerable<object>? args, Dictionary<int, string>? parameterConfig = null)
    {
        Args = (args ?? []).Select(arg => $"{arg}").ToList();
        ParameterNameIdMap = parameterConfig ?? [];
    }

    public IEnumerable<string> Args { get; }

    /// <summary>
    /// Parameter id to parameter name.
    /// </summary>
    protected Dictionary<int, string> ParameterNameIdMap { get; }

    /// <summary>
    /// The command's word on the terminal: the <see cref="TerminalCommandType"/> member name in
    /// lower case, e.g. "boardinfo".
    /// </summary>
    public string CommandName => TerminalCommandType.ToString().ToLowerInvariant();

    public abstract TerminalCommandType TerminalCommandType { get; }

    /// <summary>
    /// Dotted names (Module.Parameter or Module.SubModule.Parameter) this command reports.
    /// </summary>
    public abstract IEnumerable<string> SupportedParameterList { get; }

    /// <summary>
    /// Throws <see cref="ArgumentException"/> when the arguments do not fit the command.
    /// </summary>
    public abstract void ValidateArgs();

    public abstract IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput);

    public bool IsSupportedModule(string module) => SupportedParameterList.Any(name => name.Split('.')[0] == module);

    public bool IsSupportedSubModule(string submodule) => SupportedParameterList.Any(name => name.Split('.') is [_, var sub, _] && sub == submodule);

    public bool IsSupportedParameter(string parameter) => SupportedParameterList.Any(name => name.Split('.')[^1] == parameter);

    public bool IsSupportedApiParameter(string apiBody) => SupportedParameterList.Contains(apiBody);

    /// <summary>
    /// The reply's lines, without their line ends.
    /// </summary>
    protected static IEnumerable<string> GetLines(string text) => NewLinePattern().Split(text);

    [GeneratedRegex(@"\r?\n|\r")]
    protected static partial Regex NewLinePattern();

    /// <summary>
    /// The id that starts a numbered line, as in "12. NAME ...".
    /// </summary>
    [GeneratedRegex(@"^(?<id>\d+)\.")]
    protected static partial Regex ParameterIdPattern();
}
