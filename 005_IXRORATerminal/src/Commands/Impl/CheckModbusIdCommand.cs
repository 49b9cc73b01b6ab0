/*
 * Sends "ZINI" over the serial port and checks that the reply contains the four parameter
 * sections, MODBUS PARA, ETHERNET PARA, ETHERNET INFO and BOARD INFO, in that order. When they are
 * all present, the matched text is appended to the context's Results and the success step is
 * logged. Otherwise the fail step is logged and Results is left unchanged. Board "S" and Vivotek
 * terminals return before anything is sent. Exceptions from the serial exchange are logged rather
 * than rethrown.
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
    public partial class CheckModbusIdCommand : ICommand
    {
        private readonly ISerialPortReader _serialPortReader;
        private readonly AppSettings _appSettings;

        public CheckModbusIdCommand(               
            ISerialPortReader serialPortReader,
            IOptions<AppSettings> optionsAccessor)
        {          
            _serialPortReader = serialPortReader ?? throw new ArgumentNullException(nameof(serialPortReader));
            _appSettings = optionsAccessor.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
        }

        public string Name => "ZINI";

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
                KnownSelectors.CommandsStepTagnames.CheckModbusId);

            try
            {              
                // The configured WaitTimeout is truncated to whole milliseconds, so 1.9 ms becomes
                // 1.
                var timeout = (int)_appSettings.WaitTimeout.TotalMilliseconds;                              
                var receivedText = await _serialPortReader.SendCommandAsync(
                    "ZINI",
                    commandExecutionContext,
                    timeout,
                    cancellationToken);
                
                // Singleline lets each .* cross line breaks. Because the last group runs greedily
                // to the end of the text, match.Value spans from the "MODBUS PARA (0) [RW]" header
                // to the end of the reply, not just one section.
                var match = ModbusInfoRegex().Match(receivedText);
                if (match.Success)
                {
                    // Results receives the whole multi-section block as a single entry.
                    commandExecutionContext.Results.Add(match.Value);

                    commandExecutionContext.LogInformation(
                        KnownSelectors.CommandsStepTagnames.CheckModbusIdSuccess);
                }
                else
                {
                    // A missing or out-of-order header is reported through LogInformation with the
                    // fail tag, not through LogError.
                    commandExecutionContext.LogInformation(
                        KnownSelectors.CommandsStepTagnames.CheckModbusIdFail);
                }
            }
            catch (Exception exc)
            {               
                commandExecutionContext.LogError(exc, 
                    KnownSelectors.CommandsStepTagnames.CheckModbusIdFail,
                    exc is OperationException oe ? oe.ToString() : exc.ToString());
            }
        }

        /// <summary>
        /// The parentheses and brackets in each header are escaped, so they must appear literally,
        /// as in "BOARD INFO (3) [RO]". Header text is matched case-sensitively.
        /// </summary>
        [GeneratedRegex(@"MODBUS PARA \(0\) \[RW\](?<modbus>.*)ETHERNET PARA \(1\) \[RW\](?<ethernet_para>.*)ETHERNET INFO \(2\) \[RO\](?<ethernet_info>.*)BOARD INFO \(3\) \[RO\](?<board_info>.*)", RegexOptions.Singleline)]
        private partial Regex ModbusInfoRegex();
    }
}
