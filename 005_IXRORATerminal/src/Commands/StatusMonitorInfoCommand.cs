/*
 * Collects active error codes from a status table in the device output and returns them in exactly
 * one Diag.Errors parameter. Its value is a list of strings, empty when no row qualifies. Only
 * lines that start with digits and then a '|' count as rows.
 */
using System;
using System.Linq;
using IXRORA.Terminal.Models;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public class StatusMonitorInfoCommand : AbstractTerminalCommand
    {
        public override TerminalCommandType TerminalCommandType => TerminalCommandType.StatusMonitorInfo;
        public override IEnumerable<string> SupportedParameterList => ["Diag.Errors"];

        public StatusMonitorInfoCommand() : base(null)
        {
        }
        
        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var errorCodes = new List<string>();
            var lines = GetLines(terminalOutput);

            var activeErrors = lines.Where(p => Regex.IsMatch(p, @"^\d+\s*\|"));

            foreach (var errorLine in activeErrors)
            {
                // A row needs at least five '|' cells and a non-empty fifth cell, or the indexing
                // and First() throw. For example, '3 | x | 105 | y | active' gives type 'A' and
                // code 'A105'. A fifth cell starting with '-' skips the row.
                var items = errorLine.Split('|').Select(val => val.Trim()).ToList();
                var type = items[4].First().ToString().ToUpper();

                if (type.Equals("-")) { continue; }

                var errorCode = $"{type}{items[2]}";

                errorCodes.Add(errorCode);
            }

            return
            [
                new TerminalDeviceParameter()
                {
                    Name = "Diag.Errors",
                    Value = errorCodes
                }
            ];
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) throw new ArgumentException("Arg count must be 0");
        }
    }
}
