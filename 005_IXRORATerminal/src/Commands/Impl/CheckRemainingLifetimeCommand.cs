/*
 * Queries "ZINI D1 D2" and looks for the first reply line that begins with "Remaining lifetime"
 * followed by a number. That line's matched text is appended to the context's Results. When the
 * number is 10000 or more, an additional step is logged. Board "S" and Vivotek terminals are
 * skipped. The success step is logged whether or not such a line was found, and exceptions are
 * logged as the fail step instead of being rethrown.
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
    public partial class CheckRemainingLifetimeCommand : ICommand
    {
        private readonly ISerialPortReader _serialPortReader;
        private readonly AppSettings _appSettings;

        public CheckRemainingLifetimeCommand(               
            ISerialPortReader serialPortReader,
            IOptions<AppSettings> optionsAccessor)
        {           
            _serialPortReader = serialPortReader ?? throw new ArgumentNullException(nameof(serialPortReader));
            _appSettings = optionsAccessor.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
        }

        public string Name => "iCRL";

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
                KnownSelectors.CommandsStepTagnames.CheckRemainingLifetime);

            try
            {              
                var timeout = (int)_appSettings.WaitTimeout.TotalMilliseconds;                            
                var receivedText = await _serialPortReader.SendCommandAsync("ZINI D1 D2", commandExecutionContext, timeout, cancellationToken);               

                // Each line is matched on its own, which lets the ^ anchor in the pattern mean
                // "start of this line".
                string[] lines = receivedText.Split(
                    Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    #region Regular Expression

                    // For example "Remaining lifetime : 12345" gives days 12345. match.Value stops
                    // after the digits, so any trailing unit text is not added to Results.
                    var match = RemainingLifetimeRegex().Match(line);
                    if (match.Success
                        && match.Groups["days"] != null
                        && !string.IsNullOrEmpty(match.Groups["days"].Value))
                    {
                        commandExecutionContext.Results.Add(match.Value);

                        // Digits beyond int range throw OverflowException, which goes to the catch
                        // and is logged as a failure after Results has already received the line.
                        int remainingTime = int.Parse(match.Groups["days"].Value);
                        // The boundary is inclusive: 9999 logs nothing extra, while 10000 logs the
                        // extra step.
                        if (remainingTime >= 10000)
                        {
                            commandExecutionContext.LogInformation(
                                KnownSelectors.CommandsStepTagnames.RemainingLifetime98Percent
                            );
                        }

                        // Only the first matching line counts; any later lifetime lines are
                        // ignored.
                        break;
                    }

                    #endregion
                }

                // This also runs when no line matched, in which case Results is unchanged.
                commandExecutionContext.LogInformation(
                    KnownSelectors.CommandsStepTagnames.CheckRemainingLifetimeSuccess);
            }
            catch (Exception exc)
            {              
                commandExecutionContext.LogError(exc,
                    KnownSelectors.CommandsStepTagnames.CheckRemainingLifetimeFail,
                    exc is OperationException oe ? oe.ToString() : exc.ToString());
            }
        }

        /// <summary>
        /// Whitespace is required on both sides of the colon, so "Remaining lifetime: 5" does not
        /// match. IgnoreCase compares using the zh-CN culture.
        /// </summary>
        [GeneratedRegex(@"^Remaining\s+lifetime\s+:\s+(?<days>\d+)", RegexOptions.IgnoreCase, "zh-CN")]
        private static partial Regex RemainingLifetimeRegex();
    }
}
