/*
 * Turns a node table in terminal output into one "General.SerialBoard" parameter per row, keyed by
 * node ID. Rows are picked by a leading number and a pipe, then split on '|' and trimmed. Column 0
 * gives the ID and column 1 the serial. The command accepts no arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

    public class NetwSerialCommand : AbstractTerminalCommand
    {
        public NetwSerialCommand() : base(null) {}

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.NetwSerial;

        public override IEnumerable<string> SupportedParameterList => ["General.SerialBoard"];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var parameters = new List<TerminalDeviceParameter>();
            // id|  sb|        type

            IEnumerable<string> lines = GetLines(terminalOutput);
            // Only rows that open with digits, optional spaces and '|' pass. A header beginning
            // "id|", blank lines and divider lines are dropped here.
            var filteredLineProps = lines
                .Where(l => Regex.IsMatch(l, @"^\d+\s*\|")) // line starts with id|
                .ToArray();

            foreach (string line in filteredLineProps)
            {
                // The filter guarantees at least one '|', so Split yields two or more cells and
                // index 1 exists for every kept row.
                List<string> lineProps = line.Split('|').Select(val => val.Trim()).ToList();
                // The leading digits can still fail to parse if they overflow int, e.g.
                // "99999999999". That aborts the whole parse with an IOException.
                if (!int.TryParse(lineProps[0], out int nodeId)) // Line must start with ID
                    throw new IOException($"{CommandName}: Failed to parse node ID '{lineProps[0]}'");

                // A serial cell with no word character, such as blank or only dashes, is stored as
                // null.
                string? serialBoard = Regex.IsMatch(lineProps[1], @"\w+") ? lineProps[1] : null;

                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.SerialBoard",
                    Value = serialBoard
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
