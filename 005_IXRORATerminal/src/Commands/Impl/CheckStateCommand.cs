/*
 * Queries "ZINI D1 D2" and scans the reply line by line for a state line, a heater level line, a
 * power maximum line or a heater external present line. Within each line the patterns are tried in
 * that order. The first line that matches any of them has its matched text appended to the
 * context's Results, and scanning then stops, so a run adds at most one entry. Board "S" and
 * Vivotek terminals are skipped. The success step is logged even when nothing matched, and
 * exceptions are logged as the fail step instead of being rethrown.
 */
using IXRORA.Terminal.Commanding;
using IXRORA.Terminal.Exceptions;
using IXRORA.Terminal.Hardware;
using Microsoft.Extensions.Options;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace IXRORA.Terminal.Commands.Impl
{
    [SuppressMessage("Minor Code Smell", "S6580:Use a format provider when parsing date and time", Justification = "<Pending>")]
    public partial class CheckStateCommand : ICommand
    {
        private readonly ISerialPortReader _serialPortReader;
        private readonly AppSettings _appSettings;

        public CheckStateCommand(              
            ISerialPortReader serialPortReader,
            IOptions<AppSettings> optionsAccessor)
        {
            _serialPortReader = serialPortReader ?? throw new ArgumentNullException(nameof(serialPortReader));
            _appSettings = optionsAccessor.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
        }

        public string Name => "iCS";

        public async Task ExecuteAsync(
            string[] arguments,
            ICommandExecutionContext commandExecutionContext,
            CancellationToken cancellationToken)
        {
            if (commandExecutionContext is null)
            {
                throw new ArgumentNullException(nameof(commandExecutionContext));
            }

            if (commandExecutionContext.Board == "S"
                || commandExecutionContext.TerminalType == TerminalType.Vivotek)
            {
                return;
            }

            commandExecutionContext.LogInformation(
                KnownSelectors.CommandsStepTagnames.CheckState);

            try
            {              
                var timeout = (int)_appSettings.WaitTimeout.TotalMilliseconds;                            
                var receivedText = await _serialPortReader.SendCommandAsync("ZINI D1 D2", commandExecutionContext, timeout, cancellationToken);                

                // Blank lines are dropped, and lines break only on the host's newline sequence.
                string[] lines = receivedText.Split(
                    Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    // "State:          Normal" gives state "Normal". A bare "State:" leaves the
                    // group empty and is rejected by the check below. "Statement" does not match,
                    // because State must be followed by whitespace or a colon.
                    Match stateMatch = StateRegex().Match(line);
                    if (stateMatch.Success 
                        && stateMatch.Groups["state"] != null
                        && !string.IsNullOrEmpty(stateMatch.Groups["state"].Value))
                    {
                        commandExecutionContext.Results.Add(stateMatch.Value);
                        // Every break ends the whole scan, so whichever qualifying line comes
                        // first in the reply is the only one recorded, whatever kind it is.
                        break;
                    }

                    // The level must be a single token running to the end of the line: "Heater
                    // level:   05" gives "05", but "Heater level 05 x" does not match.
                    Match heaterLevelMatch = HeaterLevelRegex().Match(line);
                    if (heaterLevelMatch.Success 
                        && heaterLevelMatch.Groups["level"] != null
                        && !string.IsNullOrEmpty(heaterLevelMatch.Groups["level"].Value))
                    {
                        commandExecutionContext.Results.Add(heaterLevelMatch.Value);                       
                        break;
                    }

                    // This pattern is unanchored and case-sensitive, so "Power Max :   1511"
                    // matches anywhere in a line and gives 1511.
                    Match powerMaxMatch = PowerMaxRegex().Match(line);
                    if (powerMaxMatch.Success 
                        && powerMaxMatch.Groups["max"] != null
                        && !string.IsNullOrEmpty(powerMaxMatch.Groups["max"].Value))
                    {
                        commandExecutionContext.Results.Add(powerMaxMatch.Value);
                        break;
                    }

                    // The id and value are not parsed here; only the raw matched text is stored.
                    Match heaterExternalPresentMatch = HeaterExternalPresentRegex().Match(line);
                    if (heaterExternalPresentMatch.Success 
                        && heaterExternalPresentMatch.Groups["id"] != null
                        && !string.IsNullOrEmpty(heaterExternalPresentMatch.Groups["id"].Value)
                        && heaterExternalPresentMatch.Groups["value"] != null
                        && !string.IsNullOrEmpty(heaterExternalPresentMatch.Groups["value"].Value))
                    {
                        commandExecutionContext.Results.Add(heaterExternalPresentMatch.Value);
                        break;
                    }
                }

                // When no line matched, this is still logged and Results is unchanged.
                commandExecutionContext.LogInformation(
                    KnownSelectors.CommandsStepTagnames.CheckStateSuccess);
            }
            catch (Exception exc)
            {               
                commandExecutionContext.LogError(exc,
                    KnownSelectors.CommandsStepTagnames.CheckStateFail,
                    exc is OperationException oe ? oe.ToString() : exc.ToString());
            }
        }

        //State:          Normal
        //State Normal

        //Heater level:   05
        //Heater level    06

        //1.  HEATER EXTERNAL PRESENT   : FALSE
        //1.  HEATER EXTERNAL PRESENT   : TRUE

        //Power Max :   1511

        [GeneratedRegex(@"^State[\s:]+(?<state>.*)$", RegexOptions.IgnoreCase)]
        private partial Regex StateRegex();

        [GeneratedRegex(@"^Heater\s+level[\s:]+(?<level>[\S]+)$", RegexOptions.IgnoreCase)]
        private partial Regex HeaterLevelRegex();

        /// <summary>
        /// Unlike the two patterns above, this one and PowerMaxRegex are case-sensitive and not
        /// anchored to the line start.
        /// </summary>
        [GeneratedRegex(@"(?<id>\d+)\.\s+HEATER EXTERNAL PRESENT\W+(?<value>TRUE|FALSE)")]
        private partial Regex HeaterExternalPresentRegex();

        [GeneratedRegex(@"Power\s+Max\s+:\s+(?<max>\d+)")]
        private partial Regex PowerMaxRegex();
    }
}
