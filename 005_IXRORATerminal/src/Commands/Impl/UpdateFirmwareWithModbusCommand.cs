/*
 * Prepares the device with a terminal-specific series of serial commands, then transfers the
 * firmware file with the YModem client. Autel sends one "AT+BOOTIAP". Vivotek sends "ZINI N",
 * "ZINI R" and "ZINI Y". Other terminals first send ZPWL and then the same three ZINI commands in
 * an order that depends on the board. The Selector is not consulted, and any exception stops the
 * remaining steps and is logged under the ModbusIzin fail tag.
 */
using IXRORA.Terminal.Commanding;
using IXRORA.Terminal.Exceptions;
using IXRORA.Terminal.Hardware;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace IXRORA.Terminal.Commands.Impl
{
    public class UpdateFirmwareWithModbusCommand : ICommand
    {
        private readonly IServiceProvider _services;

        public UpdateFirmwareWithModbusCommand(IServiceProvider services)
        {
            _services = services;
        }

        public string Name => "IZINI";

        public async Task ExecuteAsync(
            string[] arguments,
            ICommandExecutionContext commandExecutionContext,
            CancellationToken cancellationToken)
        {           
            // The scope and every service resolved from it are disposed when the method returns.
            using var scope = _services.CreateScope();

            var yModemClient = scope.ServiceProvider.GetRequiredService<IModbusYModemClient>();
            var serialPortReader = scope.ServiceProvider.GetRequiredService<ISerialPortReader>();

            try
            {
                if (commandExecutionContext.TerminalType == TerminalType.Autel)
                {
                    await serialPortReader.SendCommandAsync("AT+BOOTIAP", commandExecutionContext, cancellationToken);
                }
                else if (commandExecutionContext.TerminalType == TerminalType.Vivotek)
                {
                    await serialPortReader.SendCommandAsync("ZINI N", commandExecutionContext, cancellationToken);                  
                    await serialPortReader.SendCommandAsync("ZINI R", commandExecutionContext, cancellationToken);                  
                    await serialPortReader.SendCommandAsync("ZINI Y", commandExecutionContext, cancellationToken);
                }
                else
                {
                    // Board "S" adds the " B" argument, so it sends "ZPWL B"; every other board
                    // sends a bare "ZPWL".
                    await serialPortReader.SendCommandAsync(
                        commandExecutionContext.Board == "S" ? "ZPWL B" : "ZPWL", 
                        commandExecutionContext, 
                        cancellationToken);

                    // Board "S" sends R, Y, N, while other boards send N, R, Y, the same order
                    // Vivotek uses. Each command is awaited before the next one.
                    if (commandExecutionContext.Board == "S")
                    {
                        await serialPortReader.SendCommandAsync("ZINI R", commandExecutionContext, cancellationToken);
                        await serialPortReader.SendCommandAsync("ZINI Y", commandExecutionContext, cancellationToken);
                        await serialPortReader.SendCommandAsync("ZINI N", commandExecutionContext, cancellationToken);
                    }
                    else
                    {
                        await serialPortReader.SendCommandAsync("ZINI N", commandExecutionContext, cancellationToken);
                        await serialPortReader.SendCommandAsync("ZINI R", commandExecutionContext, cancellationToken);
                        await serialPortReader.SendCommandAsync("ZINI Y", commandExecutionContext, cancellationToken);                        
                    }
                }
                
                // The transfer begins only after every preparation command has completed without
                // throwing.
                await yModemClient.CopyFileAsync(
                    commandExecutionContext, 
                    cancellationToken);    
                
                commandExecutionContext.LogInformation(
                    KnownSelectors.CommandsStepTagnames.ModbusIzinSuccess);
            }
            catch (Exception exc)
            {
                // The logged text comes from the inner exception when an OperationException wraps
                // one, and from the exception itself otherwise.
                commandExecutionContext.LogError(exc,
                    KnownSelectors.CommandsStepTagnames.ModbusIzinFail,
                    !(exc is OperationException oe) || oe.InnerException is null
                        ? exc.ToString()
                        : oe.InnerException.ToString());
            }
        }
    }
}
