/*
 * Switches the terminal's power setting on or off by sending three serial commands in order: a
 * ZPWL-family command, then "ZPNS 1" or "ZPNS 0", then a closing ZPWL-family command. The exact
 * ZPWL arguments depend on the terminal type and the board. The context's Selector decides on
 * versus off. Unlike the check commands, board "S" and Vivotek terminals are handled here rather
 * than skipped. The serial reader is taken from a fresh dependency-injection scope for each run,
 * and failures are logged with the on or off fail tag.
 */
using IXRORA.Terminal.Commanding;
using IXRORA.Terminal.Exceptions;
using IXRORA.Terminal.Hardware;
using IXRORA.Terminal.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace IXRORA.Terminal.Commands.Impl
{
    public class ModbusPowerOnOffSettingCommand : ICommand
    {
        private readonly IServiceProvider _services;

        public ModbusPowerOnOffSettingCommand(IServiceProvider services)
        {
            _services = services;
        }

        public string Name => "ZPNS";

        public async Task ExecuteAsync(               
            string[] arguments,
            ICommandExecutionContext commandExecutionContext,
            CancellationToken cancellationToken)
        {
            // The scope is disposed when the method returns, so the reader and its scoped
            // dependencies live only for this one run.
            using var scope = _services.CreateScope();

            var serialPortReader = scope.ServiceProvider.GetRequiredService<ISerialPortReader>();

            var terminalType = commandExecutionContext.TerminalType;
            // Only ModbusPowerOn counts as on; any other selector, including ModbusPowerOff or an
            // unrelated value, sends "ZPNS 0".
            var isPowerOn = commandExecutionContext.Selector == KnownSelectors.Commands.ModbusPowerOn;
            var board = commandExecutionContext.Board;
            try
            {
                commandExecutionContext.LogInformation(
                    KnownSelectors.CommandsStepTagnames.ModbusPowerSetting);

                // Vivotek wraps ZPNS in ZPWL and ZPWL2, each with a " B" argument on board "S".
                if (terminalType == TerminalType.Vivotek)
                {
                    // Each command is awaited before the next is sent, and an exception stops the
                    // sequence, so later commands are not sent.
                    await serialPortReader.SendCommandAsync(
                        board == "S" ? "ZPWL B" : "ZPWL", 
                        commandExecutionContext, 
                        cancellationToken);

                    await serialPortReader.SendCommandAsync(
                        isPowerOn ? "ZPNS 1" : "ZPNS 0",
                        commandExecutionContext, 
                        cancellationToken);

                    await serialPortReader.SendCommandAsync(
                        board == "S" ? "ZPWL2 B" : "ZPWL2", 
                        commandExecutionContext, 
                        cancellationToken);
                }
                else
                {
                    // For other terminals, board "S" sends "ZPWL B 4" before and "ZPWL B 6" after.
                    // Every other board sends "ZPWL B 3" both times.
                    await serialPortReader.SendCommandAsync(
                        board == "S" ? "ZPWL B 4" : "ZPWL B 3", 
                        commandExecutionContext, 
                        cancellationToken);

                    await serialPortReader.SendCommandAsync(
                        isPowerOn ? "ZPNS 1" : "ZPNS 0",
                        commandExecutionContext, 
                        cancellationToken);

                    await serialPortReader.SendCommandAsync(
                        board == "S" ? "ZPWL B 6" : "ZPWL B 3", 
                        commandExecutionContext, 
                        cancellationToken);
                }

                commandExecutionContext.LogInformation(
                    (isPowerOn
                        ? KnownSelectors.CommandsStepTagnames.PowerOnSuccess
                        : KnownSelectors.CommandsStepTagnames.PowerOffSuccess));                    
            }
            catch (Exception exc)
            {                
                // The logged text is the exception's own text, unless it is an OperationException
                // with an inner exception, in which case the inner exception's text is used.
                commandExecutionContext.LogError(exc, 
                    (isPowerOn
                        ? KnownSelectors.CommandsStepTagnames.PowerOnFail
                        : KnownSelectors.CommandsStepTagnames.PowerOffFail),
                        !(exc is OperationException oe) || oe.InnerException is null
                            ? exc.ToString()
                            : oe.InnerException.ToString());
            }
        }
    }
}
