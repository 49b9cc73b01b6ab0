using IXRORA.Terminal.Models;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    /// <summary>
    /// Reads the box's IO board parameters: Modbus and LAN settings and the comm board's data.
    /// </summary>
    public partial class IoParaGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Line ids and names; the settable ones take the same ids in IoParaSet.
        /// </summary>
        private static readonly Dictionary<int, string> IoParameterMap = new()
        {
            { 0, "General.Modbus.Addr" },
            { 1, "General.Modbus.Offset" },
            { 2, "General.Modbus.Speed" },
            { 3, "General.Modbus.Parity" },
            { 4, "General.Modbus.StopBits" },
            { 5, "General.Lan.Dhcp" },
            { 6, "General.Lan.StaticIp" },
            { 7, "General.Lan.StaticNetMask" },
            { 8, "General.Lan.StaticDefaultGateway" },
            { 9, "General.Lan.Ip" },
            { 10, "General.Lan.DefaultGateway" },
            { 11, "General.Lan.Mac" },
            { 12, "General.Board.ProductIdComm" },
            { 13, "General.Board.SwVersionComm" },
            { 14, "General.Board.UpTime" },
            { 15, "General.Board.SerialBoardComm" },
        };

        /// <summary>
        /// Id, label, value and an optional range, e.g. "5. LAN DHCP : 1 [0:1:1]" or
        /// "11. LAN MAC : 02:00:00:00:00:01".
        /// </summary>
        [GeneratedRegex(@"^(?<id>\d+)\.\s+[^:]+:\s+(?<value>\S+)(\s+\[(?<min>\d+):(?<inc>\d+):(?<max>\d+)\])?")]
        public static partial Regex ParameterPattern();

        public IoParaGetCommand() : base(IoParameterMap) { }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.IoParaGet;

        public override IEnumerable<string> SupportedParameterList => ParameterNameIdMap.Values;

        /// <summary>
        /// Numbers come out as numbers, addresses and versions as text; a range is kept when printed.
        /// </summary>
        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            List<TerminalDeviceParameter> parameters = [];

            foreach (string line in GetLines(terminalOutput))
            {
                Match match = ParameterPattern().Match(line);
                if (match.Success && ParameterNameIdMap.TryGetValue(int.Parse(match.Groups["id"].Value), out string? name))
                {
                    string value = match.Groups["value"].Value;
                    bool hasRange = match.Groups["min"].Success;
                    parameters.Add(new()
                    {
                        Name = name,
                        Value = long.TryParse(value, out long number) ? number : value,
                        Min = hasRange ? long.Parse(match.Groups["min"].Value) : null,
                        Inc = hasRange ? long.Parse(match.Groups["inc"].Value) : null,
                        Max = hasRange ? long.Parse(match.Groups["max"].Value) : null
                    });
                }
            }

            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) throw new ArgumentException("Arg count must be 0");
        }
    }
}
