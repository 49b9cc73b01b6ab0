/*
 * Pulls the software version and product id from the first text made of five digits, a dot, then
 * three dot-separated numbers. Both values are reported twice: under the General.Board names
 * without a key, and under the General names with Key 1. With no such text the list is empty.
 */
using System;
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace IXRORA.Terminal.Commands
{
    public partial class SwVersionCommand : AbstractTerminalCommand
    {
        [GeneratedRegex(@"(?<productId>\d{5})\.(?<revision>\d+\.\d+\.\d+)")]
        private static partial Regex SwVersionPattern();

        public SwVersionCommand() : base(null)
        {
        }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.SwVersion;

        public override IEnumerable<string> SupportedParameterList => ["General.Board.SwVersionBox", "General.Board.ProductIdBox", "General.SwVersion", "General.ProductId"];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var list = new List<TerminalDeviceParameter>();

            if (SwVersionPattern().IsMatch(terminalOutput))
            {
                // Only the first match is used, and group 0 is the whole match. '12345.1.20.3'
                // gives '12345.1.20.3' for both version entries and 12345 as an int for both
                // product id entries. A leading zero is lost, so '01234' becomes 1234.
                var groups = SwVersionPattern().Matches(terminalOutput)[0].Groups;

                if (!int.TryParse(groups["productId"].Value, out var productId))
                    throw new IOException("failed to parse product id");

                list.Add(new TerminalDeviceParameter() { Name = "General.Board.SwVersionBox", Value = groups[0].Value });
                list.Add(new TerminalDeviceParameter() { Name = "General.Board.ProductIdBox", Value = productId });
                list.Add(new TerminalDeviceParameter() { Key = 1, Name = "General.SwVersion", Value = groups[0].Value });
                list.Add(new TerminalDeviceParameter() { Key = 1, Name = "General.ProductId", Value = productId });
            }

            return list;
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) { throw new ArgumentException("Arg count must be 0"); }
        }
    }
}
