/*
 * Starts a firmware transfer by sending one serial command that selects the target, then streams
 * the file with the YModem client. Autel terminals use the AT+ forms of the command, and other
 * terminals use plain B0/B1. The Selector decides between the main target and the other one. Both
 * services come from a per-run scope, and failure at either stage is logged under the IB0 fail
 * tag.
 */
using IXRORA.Terminal.Commanding;
using IXRORA.Terminal.Exceptions;
using IXRORA.Terminal.Hardware;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics.CodeAnalysis;

namespace IXRORA.Terminal.Commands.Impl
{
    public class UpdateFirmwareWithIrisCommand : ICommand
    {
        private readonly IServiceProvider _services;

        public UpdateFirmwareWithIrisCommand(IServiceProvider services)
        {
            _services = services;
        }

        public string Name => "IB0";

        public async Task ExecuteAsync(
            string[] arguments,
            ICommandExecutionContext commandExecutionContext,
            CancellationToken cancellationToken)
        {
            using var scope = _services.CreateScope();

            // The YModem client and the serial reader are resolved from the same scope, so they
            // share any scoped dependencies during the transfer.
            var yModemClient = scope.ServiceProvider.GetRequiredService<IModbusYModemClient>();
            var serialPortReader = scope.ServiceProvider.GetRequiredService<ISerialPortReader>();

            try
            {
                // Selector UpdateFirmwareWithIrisMain gives "AT+BT0" on Autel or "B0" elsewhere.
                // Any other selector gives "AT+BI1" or "B1".
                if (commandExecutionContext.TerminalType == TerminalType.Autel)
                {
                    await serialPortReader.SendCommandAsync(
                        commandExecutionContext.Selector == KnownSelectors.Commands.UpdateFirmwareWithIrisMain 
                            ? "AT+BT0" 
                            : "AT+BI1", 
                        commandExecutionContext, 
                        cancellationToken);
                }
                else
                {
                    await serialPortReader.SendCommandAsync(
                        commandExecutionContext.Selector == KnownSelectors.Commands.UpdateFirmwareWithIrisMain 
                            ? "B0" 
                            : "B1",
                         commandExecutionContext, 
                         cancellationToken);
                }

                // The copy starts only after the selection command returned without throwing.
                await yModemClient.CopyFileAsync(
                    commandExecutionContext,
                    cancellationToken);

                // Success is logged only after the whole file transfer finishes.
                commandExecutionContext.LogInformation(
                    KnownSelectors.CommandsStepTagnames.IB0Success);
            }
            catch (Exception exc)
            {
                // An OperationException with an inner exception is logged with the inner
                // exception's text; anything else is logged with its own text.
                commandExecutionContext.LogError(exc,
                    KnownSelectors.CommandsStepTagnames.IB0Fail,
                    !(exc is OperationException oe) || oe.InnerException is null
                        ? exc.ToString()
                        : oe.InnerException.ToString());
            }
        }
    }
}
