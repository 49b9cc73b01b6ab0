using System.IO.Ports;
using IXRORA.Terminal.Factories;
using IXRORA.Terminal.Models;
using Microsoft.Extensions.Logging;

namespace IXRORA.Terminal
{
    /// <summary>
    /// Holds the one serial connection to the unit and runs commands over it one at a time.
    /// </summary>
    public class TerminalCommandService(ISerialPortFactory serialPortFactory, ITerminalService terminalService, ICacheManager cacheManager) : ITerminalCommandService
    {
        private readonly SemaphoreSlim _portLock = new(1, 1);
        private SerialPort? _serialPort;
        private string? _portName;

        public bool IsDeviceConnected => _serialPort?.IsOpen == true;

        public ILogger? Logger { get; set; }

        public Task OpenDeviceConnectionAsync(string portName, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CloseDeviceConnection();
            _serialPort = serialPortFactory.CreateSerialPort(portName);
            _portName = portName;
            _serialPort.Open();
            return Task.CompletedTask;
        }

        public void CloseDeviceConnection()
        {
            _serialPort?.Dispose();
            _serialPort = null;
        }

        /// <summary>
        /// Closes and reopens the last opened port, e.g. after the unit rebooted.
        /// </summary>
        public Task ResetDeviceConnectionAsync(CancellationToken cancellationToken = default)
        {
            if (_portName is null)
                throw new InvalidOperationException("No device connection to reset");
            return OpenDeviceConnectionAsync(_portName, cancellationToken);
        }

        /// <summary>
        /// Sends the command and parses the reply; a reply that fails to parse is asked again, up to
        /// <paramref name="retryCount"/> more times. Cancelling <paramref name="cts"/> ends the wait
        /// with an <see cref="OperationCanceledException"/> carrying its token. While the cache is
        /// enabled a command line already answered is not sent again.
        /// </summary>
        public async Task<IEnumerable<ITerminalDeviceParameter>> ProcessCommandAsync(ITerminalCommand command, int retryCount, CancellationTokenSource cts)
        {
            CancellationToken token = cts.Token;
            command.ValidateArgs();
            string commandLine = string.Join(' ', [command.CommandName, .. command.Args]);
            SerialPort serialPort = _serialPort ?? throw new InvalidOperationException("No device connection");

            await _portLock.WaitAsync(token);
            try
            {
                for (int attempt = 0; ; attempt++)
                {
                    token.ThrowIfCancellationRequested();
                    try
                    {
                        string? output = cacheManager.IsEnabled ? cacheManager.GetCache(commandLine) : null;
                        if (output is null)
                        {
                            serialPort.DiscardInBuffer();
                            await terminalService.WriteCommand(serialPort, command, token);
                            output = await terminalService.ReadCommandOutput(serialPort, token);
                            Logger?.LogInformation("{CommandLine}{NewLine}{Output}", commandLine, Environment.NewLine, output);
                        }

                        IEnumerable<ITerminalDeviceParameter> parameters = command.ParseTerminalOutput(output);
                        if (cacheManager.IsEnabled)
                            cacheManager.UpdateCache(commandLine, output);
                        return parameters;
                    }
                    catch (OperationCanceledException) when (token.IsCancellationRequested)
                    {
                        throw new OperationCanceledException(token);
                    }
                    catch (Exception) when (attempt < retryCount)
                    {
                        // A garbled or refused reply: ask again.
                    }
                }
            }
            finally
            {
                _portLock.Release();
            }
        }

        public void Dispose()
        {
            CloseDeviceConnection();
            _portLock.Dispose();
        }
    }
}
