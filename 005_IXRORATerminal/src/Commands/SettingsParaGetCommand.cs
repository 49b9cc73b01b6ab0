/*
 * Turns the device's setup listing into three numeric settings: install complete, language and
 * country. ParseTerminalOutput splits the output with GetLines and tests each line against the
 * three patterns. Each matching line adds one parameter under a name from SupportedParameterList.
 * ValidateArgs throws when any argument is given.
 */
using System;
using IXRORA.Terminal.Models;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands
{
    public partial class SettingsParaGetCommand : AbstractTerminalCommand
    {
        /// <summary>
        /// Each pattern ignores case and is not anchored. It needs at least two separator
        /// characters before the digits, the last one whitespace, so 'INSTALL COMPLETE: 1' captures
        /// 1 and 'INSTALL COMPLETE:1' finds nothing. The named group is the only group, so it is
        /// group 1, which the parser reads.
        /// </summary>
        [GeneratedRegex(@"INSTALL\s+COMPLETE[\s:]+\s+(?<complete>\d+)", RegexOptions.IgnoreCase)]
        public static partial Regex InstallCompletePattern();

        [GeneratedRegex(@"LANGUAGE[\s:]+\s+(?<language>\d+)", RegexOptions.IgnoreCase)]
        public static partial Regex LanguagePattern();

        [GeneratedRegex(@"COUNTRY[\s:]+\s+(?<country>\d+)", RegexOptions.IgnoreCase)]
        public static partial Regex CountryPattern();

        public SettingsParaGetCommand() : base(null)
        {
        }

        public override TerminalCommandType TerminalCommandType => TerminalCommandType.SettingsParaGet;

        public override IEnumerable<string> SupportedParameterList => ["General.Setup.Complete", "General.Setup.Country", "General.Setup.Language"];

        public override IEnumerable<ITerminalDeviceParameter> ParseTerminalOutput(string terminalOutput)
        {
            var deviceParameterList = new List<TerminalDeviceParameter>();

            var lines = GetLines(terminalOutput);
            foreach (var line in lines)
            {
                // All three patterns run on every line, but the else-if chain keeps only the first
                // success in the order complete, language, country. Repeated lines give repeated
                // entries.
                var installComplete = InstallCompletePattern().Match(line);
                var language = LanguagePattern().Match(line);
                var country = CountryPattern().Match(line);

                if (installComplete.Success)
                {
                    var value = long.Parse(installComplete.Groups[1].Value);
                    // Min and Max both take the read value and Inc is 0, a fixed single-value
                    // range: reading 7 gives Value 7, Min 7, Max 7.
                    deviceParameterList.Add(new TerminalDeviceParameter()
                    {
                        Name = "General.Setup.Complete",
                        Value = value,
                        Min = value,
                        Max = value,
                        Inc = 0,
                    });
                }
                else if (language.Success)
                {
                    var value = long.Parse(language.Groups[1].Value);
                    deviceParameterList.Add(new TerminalDeviceParameter()
                    {
                        Name = "General.Setup.Language",
                        Value = value,
                        Min = value,
                        Max = value,
                        Inc = 0,
                    });
                }
                else if (country.Success)
                {
                    var value = long.Parse(country.Groups[1].Value);
                    deviceParameterList.Add(new TerminalDeviceParameter()
                    {
                        Name = "General.Setup.Country",
                        Value = value,
                        Min = value,
                        Max = value,
                        Inc = 0,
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
