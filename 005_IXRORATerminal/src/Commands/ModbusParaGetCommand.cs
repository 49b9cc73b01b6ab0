using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public partial class ModbusParaGetCommand : AbstractTerminalCommand
    {
        public override TerminalCommandType TerminalCommandType => TerminalCommandType.ModbusParaGet;
        public override IEnumerable<string> SupportedParameterList =>
        [
            "General.Modbus.Addr",
            "General.Modbus.Offset",
            "General.Modbus.Speed",
            "General.Modbus.Parity",
            "General.Modbus.StopBits",
        ];
        
        /// <summary>
        /// "OFFFSET" with three Fs matches the device's own spelling in its output, so correcting
        /// it would stop offset lines from matching. The ^ and $ anchors require the whole line to
        /// match, including the fixed range text.
        /// </summary>
        [GeneratedRegex(@"^0\.\s+ADDRESS[\s:]+(?<addr>\d+)\s+\[1-253\]$")]
        public static partial Regex AddressPattern();
        
        [GeneratedRegex(@"^1\.\s+OFFFSET[\s:]+(?<offset>\d+)\s+\[0-1\]$")]
        public static partial Regex OffsetPattern();
        
        /// <summary>
        /// The list in angle brackets holds indexes such as 0..6, and the single-digit min and max
        /// groups take the first and last of them; a first entry without its index, as in the
        /// example below, counts as index 0. A list reaching index 10 or more would make max
        /// capture only its first digit.
        /// </summary>
        [GeneratedRegex(@"^2\.\s+BAUDRATE[\W]+\d+\s+\[bps\]\W+(?<value>\d+)<(?:(?<min>\d):)?\d+[^>]*,(?<max>\d):\d+>")]
        public static partial Regex SpeedPattern();
        
        /// <summary>
        /// The two words after PARITY (e.g. ON and) are skipped. The value kept is the index that
        /// follows them, and its range comes from the list in angle brackets.
        /// </summary>
        [GeneratedRegex(@"^3\.\s+PARITY[\W]+\w+\s+\w+\W+(?<value>\d+)<(?<min>\d):[^>]*,(?<max>\d):\w+>")]
        public static partial Regex ParityPattern();
        
        [GeneratedRegex(@"^4\.\s+STOPBIT[\W]+(?<value>\d+)\W+(?<min>\d)-(?<max>\d)")]
        public static partial Regex StopbitPattern();
        
        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            // example output
            // Now, The Parameters of IO Type are:
            // 0.  ADDRESS    : 1    [1-253]
            // 1.  OFFFSET    : 0    [0-1]
            // Input(0) or Holding(1) type register(Now Holding(1)), Give a option, Option default<0>:Done
            // Now, The Parameters of RS485 Type are:
            // 0.  ADDRESS    : 1    [1-253]
            // 1.  OFFFSET    : 0    [0-1]
            // 2.  BAUDRATE   : 9600 [bps] 0<2400,1:4800,2:9600,3:19200,4:38400,5:57600,6:115200>
            // 3.  PARITY     : ON and 0<0:OddParity,1:EvenParity> [Note:StopBit=1=>ON; StopBit=2=>None]
            // 4.  STOPBIT    : 1 [1-2]

            var result = new List<TerminalDeviceParameter>();

            // The reply includes both the IO block and the RS485 block, and each has its own
            // ADDRESS and OFFFSET lines. Address and offset therefore come out once per block they
            // appear in, so duplicates are expected.
            var lines = GetLines(terminalOutput);

            // Lines that match no pattern, such as headers and prompts, are skipped. An empty or
            // unrecognised reply gives an empty list, not an error.
            foreach (var line in lines)
            {
                var addressMatch = AddressPattern().Match(line);
                var offsetMatch = OffsetPattern().Match(line);
                var speedMatch = SpeedPattern().Match(line);
                var parityMatch = ParityPattern().Match(line);
                var stopbitMatch = StopbitPattern().Match(line);

                // The patterns are tested in order and each line yields at most one parameter. The
                // BAUDRATE, PARITY and STOPBIT patterns begin with different digits, so they cannot
                // overlap.
                if (addressMatch.Success)
                {
                    // Address and offset ranges are fixed here. Their patterns only match lines
                    // whose bracketed range is exactly [1-253] or [0-1].
                    result.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Modbus.Addr",
                        Value = long.Parse(addressMatch.Groups["addr"].Value),
                        Min = 1,
                        Inc = 1,
                        Max = 253
                    });
                }
                else if (offsetMatch.Success)
                {
                    result.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Modbus.Offset",
                        Value = long.Parse(offsetMatch.Groups["offset"].Value),
                        Min = 0,
                        Inc = 1,
                        Max = 1
                    });
                }
                else if (speedMatch.Success)
                {
                    // For speed, the stored value is the option index the device shows, e.g. 2 for
                    // 9600 bps, and not the bps figure itself.
                    result.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Modbus.Speed",
                        Value = long.Parse(speedMatch.Groups["value"].Value),
                        Min = speedMatch.Groups["min"].Success ? long.Parse(speedMatch.Groups["min"].Value) : 0,
                        Inc = 1,
                        Max = long.Parse(speedMatch.Groups["max"].Value)
                    });
                }
                else if (parityMatch.Success)
                {
                    result.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Modbus.Parity",
                        Value = long.Parse(parityMatch.Groups["value"].Value),
                        Min = long.Parse(parityMatch.Groups["min"].Value),
                        Inc = 1,
                        Max = long.Parse(parityMatch.Groups["max"].Value)
                    });
                }
                else if (stopbitMatch.Success)
                {
                    result.Add(new TerminalDeviceParameter
                    {
                        Name = "General.Modbus.StopBits",
                        Value = long.Parse(stopbitMatch.Groups["value"].Value),
                        Min = long.Parse(stopbitMatch.Groups["min"].Value),
                        Inc = 1,
                        Max = long.Parse(stopbitMatch.Groups["max"].Value)
                    });
                }
            }

                return result;
        }

        public override void ValidateArgs()
        {
            // This command takes no arguments, so any argument makes it fail.
            if (Args.Any())
            {
                throw new ArgumentException("Arg count must be 0!");
            }
        }
    }
}
