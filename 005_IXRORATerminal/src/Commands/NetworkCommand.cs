/*
 * Reads the node table printed by the network query and emits thirteen parameters per node row,
 * keyed by node ID, plus a "Diag.Errors" list for every node except ID 1. Rows are chosen by a
 * leading "digits|" pattern, split on '|', trimmed, and read by fixed column position.
 * ConvertNodeType renames some node types before storage, but only on "VIRT" networks. The error
 * text in column 22 has "E."/"W." prefixes collapsed by OldErrorPattern. That text is then dropped
 * when it contains ".00.".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands;

    public partial class NetworkCommand : AbstractTerminalCommand
    {
        public NetworkCommand() : base(null) {}

        /// <summary>
        /// Matches "E." or "W." anywhere in the text, case-sensitively. Replacing with "$1" removes
        /// only the dot, so "E.0323.05 --&gt; x(E.03.23.05)" becomes "E0323.05 --&gt;
        /// x(E03.23.05)". A capital E or W followed by a dot inside free text is shortened the same
        /// way.
        /// </summary>
        [GeneratedRegex("(E|W)\\.")]
        private static partial Regex OldErrorPattern();

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.Network;

        public override IEnumerable<string> SupportedParameterList => new string[]
        {
            "General.NetworkType",
            "General.Addr",
            "General.SubAddr",
            "General.Type",
            "NetworkNornetix.CommErrorCtr",
            "General.Parent",
            "General.Asso",
            "Ventilation.State",
            "Ventilation.TimeStateRemain",
            "Ventilation.FlowLvlTgt",
            "Ventilation.Pos",
            "Ventilation.FlowLvlReqSensor",
            "Ventilation.FlowLvlOvrl"
        };

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var parameters = new List<TerminalDeviceParameter>();
            // Matches: id|netw|addr|sub|type|   |node|  comm|errd|mlfc|flags|  par|  asl|state| remt|  reqh|  reql|sens|pos|flt|xflt|  ovrl| lrxs|  ref|flags | err

            // When the actual data exists, it uses the following structure
            // 1|EXTR|  1|  0|      DEVC|  0|NORM|VTVSV1L||  8|   0|  0|DAY|  21|    0|VTVSV1L|    0|    0|  0|   0|000|   0|  0|    0|  0|0|000|   OK|. E.0323.05 --> SVBNETIO_DnLnk_EC -- 07-1107 IO_Link Device: Communication Error --> 07-1114 IO_Link Valve: Error State --> 07-12 Device:Error Message-->ValveCallibrationFail(E.03.23.05)
            // 12|AREA|  2|  0|UCRH_DWG|  5|NORM|    AUTO|  5|   8|112| 113|103|OFF|   0|    71|    0|   71|   69|000|      2|  1|    0|100|1|000|0000|: S.0642.00 -->UseAsBackUpRHSensor(S.06.42.00)
            // 52|AREA|  1|  0|      UC|  0|NORM|    AUTO| 15|  27|000|   0|  0|PVTO|   0|    71|    0|   71|   69|000|      0|  0|    0|100|1|000|0101|

            IEnumerable<string> lines = GetLines(terminalOutput);
            var filteredLineProps = lines
                .Where(l => Regex.IsMatch(l, @"^\d+\s*\|")) // line starts with id|
                .ToArray();

            foreach (string line in filteredLineProps)
            {

                // A row that passed the digit filter but still contains "node|netw|addr" is
                // treated as a header and skipped before any cell is parsed.
                if (line.Contains(@"node|netw|addr"))
                {
                    continue;
                }

                // Cells are read by index up to 16, so a row with fewer than 17 cells throws.
                // Cells 5, 9 and 13 are never read. Columns read with int.Parse throw on
                // non-numeric text and end the whole parse. Columns read with TryParse become null
                // instead.
                List<string> lineProps = line.Split('|').Select(val => val.Trim()).ToList();
                int nodeId = int.Parse(lineProps[0]);
                string networkType = lineProps[1];
                int addr = int.Parse(lineProps[2]);
                int subAddr = int.Parse(lineProps[3]);
                string nodeType = ConvertNodeType(nodeId, lineProps[4], networkType);
                int commErrorCtr = int.Parse(lineProps[6]);
                int parent = int.Parse(lineProps[7]);
                int asso = int.Parse(lineProps[8]);
                // A lone "-" marks no state and is stored as null. Any other text, including an
                // empty cell, is kept as is.
                string? ventilationState = lineProps[10].Equals("-") ? null : lineProps[10];
                int timeStateRemainLeft = int.Parse(lineProps[11]);
                // Non-numeric cells such as "-" or "" give null rather than an exception, so the
                // target, position and override levels may be absent.
                int? flowLvlTgt = int.TryParse(lineProps[12], out int flowLvlTgtValue) ? flowLvlTgtValue : null;
                int? pos = int.TryParse(lineProps[14], out int posValue) ? posValue : null;
                int flowLvlReqSensor = int.Parse(lineProps[15]);
                int? flowLvlOvrl = int.TryParse(lineProps[16], out int flowLvlOvrlValue) ? flowLvlOvrlValue : null;
                // The error cell is used only for nodes other than 1, only when a 23rd cell
                // exists, and only when it is not "-". An empty cell is not "-", so it yields an
                // empty string rather than null.
                string? error = (nodeId != 1) && (lineProps.Count > 22) && !lineProps[22].Equals("-")
                    ? OldErrorPattern().Replace(lineProps[22], "$1")
                    : null;

                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.NetworkType",
                    Value = networkType
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.Addr",
                    Value = addr
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.SubAddr",
                    Value = subAddr
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.Type",
                    Value = nodeType
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "NetworkNornetix.CommErrorCtr",
                    Value = commErrorCtr
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.Parent",
                    Value = parent
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "General.Asso",
                    Value = asso
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "Ventilation.State",
                    Value = ventilationState
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "Ventilation.TimeStateRemain",
                    Value = timeStateRemainLeft
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "Ventilation.FlowLvlTgt",
                    Value = flowLvlTgt
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "Ventilation.Pos",
                    Value = pos
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "Ventilation.FlowLvlReqSensor",
                    Value = flowLvlReqSensor,
                });
                parameters.Add(new TerminalDeviceParameter
                {
                    Key = nodeId,
                    Name = "Ventilation.FlowLvlOvrl",
                    Value = flowLvlOvrl,
                });

                // Node 1 never gets a "Diag.Errors" entry. Every other node gets one, as an empty
                // list when no error is present.
                if (nodeId != 1) {
                    // Errors whose text contains ".00." are discarded. For example, "E.03.00.01"
                    // becomes "E03.00.01" and produces an empty list, while "E.0323.05" becomes
                    // "E0323.05" and is kept as a one-item list.
                    List<string>? errors = error is not null && !error.Contains(".00.")
                        ? [error] : [];
                    parameters.Add(new TerminalDeviceParameter
                    {
                        Key = nodeId,
                        Name = "Diag.Errors",
                        Value = errors,
                    });
                }
            }
            return parameters;
        }

        /// <summary>
        /// Special cases where we want to change the type name
        /// </summary>
        private static string ConvertNodeType(int nodeId, string nodeType, string networkType)
        {
            // Renaming happens only on "VIRT" networks, with case-sensitive comparisons checked in
            // this order. Node 52 "UC" becomes "PERILEX". "IAVRH" and "IAVCO2" become "BSRH" and
            // "BSCO2" except on node 1, so node 1 keeps "IAVRH" while node 12 gets "BSRH". "UCRH"
            // and "UCCO2" are renamed on any node. Unmatched types pass through unchanged.
            if (networkType.Equals("VIRT"))
            {
                // In this case we change the UC node type from 'UC' to 'PERILEX'
                if (nodeId.Equals(52) && nodeType.Equals("UC"))
                {
                    return "PERILEX";
                }
                // Tech wants IAVRH from 'UCRH' to 'BSRH' - unless on node_id
                if ( !nodeId.Equals(1) && nodeType.Equals("IAVRH"))
                {
                    return "BSRH";
                }
                // Tech wants IAVCO2 from 'IAVCO2' to 'BSCO2'
                if ( !nodeId.Equals(1) && nodeType.Equals("IAVCO2"))
                {
                    return "BSCO2";
                }
                // Tech wants BSREMOTERH from 'UCRH' to 'BSRH'
                if (nodeType.Equals("UCRH"))
                {
                    return "BSRH";
                }
                // Tech wants BSREMOTECO2 from 'UCCO2' to 'BSCO2'
                if (nodeType.Equals("UCCO2"))
                {
                    return "BSCO2";
                }
            }
            return nodeType;
        }

        public override void ValidateArgs()
        {
            if (Args.Any())
            {
                throw new ArgumentException("Arg count must be 0");
            }
        }

    }
