/*
 * Writes a sensor control setting and reports success only through a reply containing "Done", with
 * no values returned. It shares SensorCtrlParaGetCommand's static id map, so both accept the same
 * four setting ids.
 */
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Writes one sensor control setting of a node. Arguments: node id, setting id and value, with
    /// the ids of <see cref="SensorCtrlParaGetCommand.ParameterNameIdMap"/>.
    /// </summary>
    public class SensorCtrlParaSetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// TerminalCommandFactory calls this constructor with the arguments only, since it has no
        /// Dictionary&lt;int, string&gt; parameter, so the configured ids are not used.
        /// </summary>
        public SensorCtrlParaSetCommand(IEnumerable<object> args) : base(args, SensorCtrlParaGetCommand.ParameterNameIdMap) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.SensorCtrlParaSet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            if (!terminalOutput.Contains("Done", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{CommandName} failed");

            return [];
        }

        public override void ValidateArgs()
        {
            // For example, node 12, setting 3 and value 800 sets Sensor.Co2SetPoint to 800. The
            // value is checked as Int64.
            if (Args.Count() != 3) throw new ArgumentException("Arg count must be 3");
            if (!int.TryParse(Args.ElementAt(0), out int _)) throw new ArgumentException("Arg 0 must be integer");
            if (!int.TryParse(Args.ElementAt(1), out int _)) throw new ArgumentException("Arg 1 must be integer");
            if (!long.TryParse(Args.ElementAt(2), out long _)) throw new ArgumentException("Arg 2 must be Int64");
        }
    }
}
