/*
 * Reads a node table from terminal output and emits one "General.SwVersion" parameter per row,
 * keyed by node ID. Kept rows start with digits and a pipe and are split into trimmed cells. Cell
 * 0 is the ID and cell 1 the version text. Any argument makes ValidateArgs throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

    public class NetwVersionCommand : AbstractTerminalCommand
    {
        public NetwVersionCommand() : base(null) {}

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.NetwVersion;

        public override IEnumerable<string> SupportedParameterList => ["General.SwVersion"];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var parameters = new List<TerminalDeviceParameter>();
            // id|  sw |        type

            IEnumerable<string> lines = GetLines(terminalOutput);
            // Keeps rows such as "3 | 1.2.0 | ..."; the "id|" header and separator lines fail the
            // leading-digit test.
            var filteredLineProps = lines
                .Where(l => Regex.IsMatch(l, @"^\d+\s*\|")) // line starts with id|
                .ToArray();

            foreach (string line in filteredLineProps)
            {
                // Because a pipe is required by the filter, the split always produces a cell at
                // index 1.
                List<string> lineProps = line.Split('|').Select(val => val.Trim()).ToList();
                // Digits too long for int make TryParse fail, and the resulting IOException stops
                // parsing of all later rows.
                if (!int.TryParse(lineProps[0], out int nodeId)) // Line must start with ID
                    throw new IOException($"{CommandName}: Failed to parse node ID '{lineProps[0]}'");

                // A version cell with no word character is stored as null.
                string? swVersion = Regex.IsMatch(lineProps[1], @"\w+") ? lineProps[1] : null;

                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.SwVersion",
                    Value = swVersion
                });
            }
            return parameters;
        }

        public override void ValidateArgs()
        {
            if (Args.Any())
            {
                throw new ArgumentException("Arg count must be 0");
            }
        }

    }
