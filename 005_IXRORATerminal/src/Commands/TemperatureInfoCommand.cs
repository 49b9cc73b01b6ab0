/*
 * Reads the ETA, EHA, ODA and SUP temperatures from the device's sensor listing and returns each
 * as a double under its Ventilation.Sensor name. ParseTerminalOutput splits the output with
 * GetLines and checks every line against the four patterns. Each matching line adds one parameter.
 * A sensor absent from the output is simply missing from the result, so the list can be empty.
 * ValidateArgs throws when any argument is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using IXRORA.Terminal.Models;

namespace IXRORA.Terminal.Commands
{
    public partial class TemperatureInfoCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Patterns are anchored at the line start, so a line must begin with '-', whitespace,
        /// 'SENSOR', the label and a colon. The capture allows leading minus signs and keeps
        /// exactly one decimal digit, so '- SENSOR ODA: -4.25' captures '-4.2'.
        /// </summary>
        [GeneratedRegex(@"^-\s+SENSOR\s+ETA:\s+(?<eta>-*\d+\.\d)", RegexOptions.IgnoreCase)]
        public static partial Regex EtaPattern();

        [GeneratedRegex(@"^-\s+SENSOR\s+EHA:\s+(?<eha>-*\d+\.\d)", RegexOptions.IgnoreCase)]
        public static partial Regex EhaPattern();

        [GeneratedRegex(@"^-\s+SENSOR\s+ODA:\s+(?<oda>-*\d+\.\d)", RegexOptions.IgnoreCase)]
        public static partial Regex OdaPattern();

        [GeneratedRegex(@"^-\s+SENSOR\s+SUP:\s+(?<sup>-*\d+\.\d)", RegexOptions.IgnoreCase)]
        public static partial Regex SupPattern();

        public TemperatureInfoCommand() : base(null)
        {
        }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.TemperatureInfo;

        public override IEnumerable<string> SupportedParameterList => ["Ventilation.Sensor.TempEta", "Ventilation.Sensor.TempEha", "Ventilation.Sensor.TempOda", "Ventilation.Sensor.TempSup"];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var deviceParameterList = new List<TerminalDeviceParameter>();

            var lines = GetLines(terminalOutput);
            foreach (var line in lines)
            {
                var eta = EtaPattern().Match(line);
                var eha = EhaPattern().Match(line);
                var oda = OdaPattern().Match(line);
                var sup = SupPattern().Match(line);

                // The labels differ and every pattern is anchored, so a line matches at most one
                // pattern. The else-if order therefore never drops a reading.
                if (eta.Success)
                {
                    deviceParameterList.Add(new TerminalDeviceParameter()
                    {
                        Name = "Ventilation.Sensor.TempEta",
                        Value = double.Parse(eta.Groups["eta"].Value, CultureInfo.InvariantCulture),
                    });
                }
                else if (eha.Success)
                {
                    deviceParameterList.Add(new TerminalDeviceParameter()
                    {
                        Name = "Ventilation.Sensor.TempEha",
                        Value = double.Parse(eha.Groups["eha"].Value, CultureInfo.InvariantCulture),
                    });
                }
                else if (oda.Success)
                {
                    deviceParameterList.Add(new TerminalDeviceParameter()
                    {
                        Name = "Ventilation.Sensor.TempOda",
                        Value = double.Parse(oda.Groups["oda"].Value, CultureInfo.InvariantCulture),
                    });
                }
                else if (sup.Success)
                {
                    deviceParameterList.Add(new TerminalDeviceParameter()
                    {
                        Name = "Ventilation.Sensor.TempSup",
                        Value = double.Parse(sup.Groups["sup"].Value, CultureInfo.InvariantCulture),
                    });
                }
            }

            return deviceParameterList;
        }

        public override void ValidateArgs()
        {
            if (Args.Any()) { throw new ArgumentException("Arg count must be 0!"); }
        }
    }
}
