/*
 * Checks the arguments for setting IO parameters and turns the device's reply into a pass or fail
 * result, not into values. ValidateArgs requires exactly three arguments, of which the first two
 * must parse as integers. ParseTerminalOutput accepts a reply only if it contains the word Done;
 * otherwise it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public class IoParaSetCommand : AbstractTerminalCommand
    {
        public override TerminalCommandType TerminalCommandType => TerminalCommandType.IoParaSet;

        public override IEnumerable<string> SupportedParameterList =>
        [
            "General.Modbus.Addr",
            "General.Modbus.Offset",
            "General.Modbus.Speed",
            "General.Modbus.Parity",
            "General.Modbus.StopBits",
            "General.Lan.StaticIp",
            "General.Lan.StaticNetMask",
            "General.Lan.StaticDefaultGateway",
            "General.Lan.Dhcp"
        ];

        public IoParaSetCommand(IEnumerable<object> args) : base(args) { }

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            // example response for a successful case:
            // Now, The Parameters of IO Type are:
            // 0.  ADDRESS    : 1    [1-253]
            // 1.  OFFFSET    : 0    [0-1]
            // Input(0) or Holding(1) type register(Now Holding(1)), Give a option, Option default<0>:Done

            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{CommandName} failed");
            // A reply containing Done in any letter case counts as success, as in the sample's
            // final "Option default<0>:Done". The reply reports no parameter values, so the result
            // is empty.
            return [];
        }

        public override void ValidateArgs()
        {
            // Only the count and the first two arguments are checked. The third argument is
            // accepted as it stands.
            if (Args.Count() != 3)
                throw new ArgumentException("Arg count must be 3");
            if (!int.TryParse(Args.ElementAt(0), out int _))
                throw new ArgumentException("First argument must be an integer!");
            if (!int.TryParse(Args.ElementAt(1), out int _))
                throw new ArgumentException("Second argument must be an integer!");
        }
    }
}
