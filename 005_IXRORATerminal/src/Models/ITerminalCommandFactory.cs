/*
 * Maps module, submodule and parameter names to a command type. It looks up per-parameter
 * configuration, numeric ids and id-to-name mappings for a command type, and creates commands with
 * or without arguments.
 */
using IXRORA.Terminal.Options;
using System.Collections.Generic;

namespace IXRORA.Terminal.Models
{
    public interface ITerminalCommandFactory
    {
        TerminalCommandType GetSystemUpdateCommandType(string moduleName, string subModuleName, string parameterName);
        
        /// <summary>
        /// Both lookups return nullable types, so callers must handle a missing config or id.
        /// </summary>
        CommandParameterConfig? GetCommandParameterConfig(TerminalCommandType commandType, string parameterName);
        
        int? GetCommandParameterId(TerminalCommandType commandType, string parameterName);  

        ITerminalCommand CreateCommand(TerminalCommandType type);

        ITerminalCommand CreateCommand(TerminalCommandType type, IEnumerable<object> args);

        ITerminalCommand CreateRandomCommand(string? boxName = null);

        Dictionary<int, string> GetParameterIdMapping(TerminalCommandType commandType);
    }
}
