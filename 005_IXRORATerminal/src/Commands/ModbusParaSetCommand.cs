/*
 * Checks the two arguments for setting Modbus parameters and turns the device's reply into a pass
 * or fail result. Any reply without the word Done causes an InvalidOperationException, and a
 * successful reply yields no parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public class ModbusParaSetCommand : AbstractTerminalCommand
    {
        public override TerminalCommandType TerminalCommandType => TerminalCommandType.ModbusParaSet;

        public override IEnumerable<string> SupportedParameterList =>
        [
            "General.Modbus.Addr",
            "General.Modbus.Offset",
        ];

        public ModbusParaSetCommand(IEnumerable<object> args) : base(args) { }

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            // example output for successful case:
            // [0/2] To Setup Modbus address in 1~253: 1
            // [1/2] To Setup Modbus offset(0/1): 0
            // Fin,Command to setParas done.Restore isSetting

            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{CommandName} failed");
            // The sample reply contains only lowercase "done" in "setParas done", so it passes
            // only because the comparison ignores case.
            return [];
        }

        public override void ValidateArgs()
        {
            if (Args.Count() != 2)
                throw new ArgumentException("Arg count must be 2!");
            if (!int.TryParse(Args.ElementAt(0), out int _))
                throw new ArgumentException("Arg 0 must be integer");
            // The two arguments have different ranges: the first must fit an int, while the second
            // may be any Int64. For example, "3000000000" is accepted as argument 1 but rejected
            // as argument 0.
            if (!long.TryParse(Args.ElementAt(1), out long _))
                throw new ArgumentException("Arg 1 must be Int64");
        }
    }
}
