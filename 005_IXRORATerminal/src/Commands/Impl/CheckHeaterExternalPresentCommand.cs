/*
 * Queries the controller with "ZINI D1 D2" over the serial port and records, for each numbered
 * heater in the reply, whether it is reported as externally present. The result goes into the
 * context's HeaterPresentResult map, keyed by heater number, where later steps can read it. Board
 * "S" and Vivotek terminals are skipped before anything is sent or logged. Once the start step is
 * logged, timeouts, parse errors and other exceptions are logged as the fail step and not
 * rethrown; only a null context escapes as an exception.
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
    public partial class CheckHeaterExternalPresentCommand : ICommand
    {
        private readonly ISerialPortReader _serialPortReader;
        private readonly AppSettings _appSettings;

        public CheckHeaterExternalPresentCommand(               
            ISerialPortReader serialPortReader,
            IOptions<AppSettings> optionsAccessor)
        {           
            _serialPortReader = serialPortReader ?? throw new ArgumentNullException(nameof(serialPortReader));
            _appSettings = optionsAccessor.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
        }

        public string Name => "iCEVP";

        public async Task ExecuteAsync(
            string[] arguments,
            ICommandExecutionContext commandExecutionContext,
            CancellationToken cancellationToken)
        {
            if (commandExecutionContext is null)
            {
                throw new ArgumentNullException(nameof(commandExecutionContext));
            }

            // On this early return HeaterPresentResult is left exactly as it was, so readers of
            // the map must also handle these boards and terminals.
            if (commandExecutionContext.Board == "S"
                || commandExecutionContext.TerminalType == TerminalType.Vivotek)
            {
                return;
            }

            commandExecutionContext.LogInformation(
                KnownSelectors.CommandsStepTagnames.CheckHeaterExternalPresent);

            try
            {               
                // The cast drops fractional milliseconds, so a 2.5 s WaitTimeout is passed as
                // 2500.
                var timeout = (int)_appSettings.WaitTimeout.TotalMilliseconds;             
                var receivedText = await _serialPortReader.SendCommandAsync("ZINI D1 D2", commandExecutionContext, timeout, cancellationToken);

                // Lines break only on the host's newline sequence ("\r\n" on Windows, "\n"
                // elsewhere), and blank lines are dropped before matching.
                string[] lines = receivedText.Split(
                    Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                {
                    // The map is created only when the loop runs, so a reply with no non-empty
                    // lines leaves a previously null map null.
                    if (commandExecutionContext.HeaterPresentResult == null)                    
                    {
                        commandExecutionContext.HeaterPresentResult = new Dictionary<int, bool>();                        
                    }

                    #region Regular Expression

                    // For example "1.  HEATER EXTERNAL PRESENT   : TRUE" yields id 1 and value
                    // TRUE. Lines that do not match are skipped silently.
                    var match = HeaterExternalPresentRegex().Match(line);
                    if (match.Success
                        && match.Groups["id"] != null
                        && !string.IsNullOrEmpty(match.Groups["id"].Value)
                        && match.Groups["value"] != null
                        && !string.IsNullOrEmpty(match.Groups["value"].Value))
                    {
                        // A digit run too long for int makes int.Parse throw OverflowException,
                        // which lands in the catch below. bool.Parse accepts the upper-case
                        // TRUE/FALSE that the pattern allows.
                        var id = int.Parse(match.Groups["id"].Value);
                        var present = bool.Parse(match.Groups["value"].Value);

                        // When an id appears more than once, the last line for it wins, and ids
                        // from earlier runs stay in the map.
                        if (!commandExecutionContext.HeaterPresentResult.ContainsKey(id))
                        {
                            commandExecutionContext.HeaterPresentResult.Add(id, present);
                        }
                        else
                        {
                            commandExecutionContext.HeaterPresentResult[id] = present;
                        }
                    }

                    #endregion
                }

                commandExecutionContext.LogInformation(
                    KnownSelectors.CommandsStepTagnames.CheckHeaterExternalPresentSuccess);
            }
            catch (Exception exc)
            {                
                // Entries parsed before the exception stay in the map, so a failed run can leave a
                // partially updated result.
                commandExecutionContext.LogError(exc, 
                    KnownSelectors.CommandsStepTagnames.CheckHeaterExternalPresentFail,
                    exc is OperationException oe ? oe.ToString() : exc.ToString());
            }
        }

        /// <summary>
        /// \W+ absorbs the spaces and colon between the label and the value. The match is
        /// case-sensitive, so "true" in lower case is not recognised.
        /// </summary>
        [GeneratedRegex(@"(?<id>\d+)\.\s+HEATER EXTERNAL PRESENT\W+(?<value>TRUE|FALSE)")]
        private partial Regex HeaterExternalPresentRegex();
    }
}
