/*
 * Every terminal command follows this contract. It carries its name and arguments, checks the
 * arguments, and parses the device reply into named parameters. It also reports which modules,
 * submodules, parameters and API bodies it handles.
 */
using System.Collections.Generic;

namespace IXRORA.Terminal.Models
{
    public interface ITerminalCommand
    {
        string CommandName { get; }

        IEnumerable<string> Args { get; }

        void ValidateArgs();

        TerminalCommandType TerminalCommandType { get; }

        IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput);

        bool IsSupportedModule(string module);

        bool IsSupportedSubModule(string submodule);

        bool IsSupportedParameter(string parameter);

        bool IsSupportedApiParameter(string apiBody);
    }
}
