using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace IXRORA.Terminal.Models
{
    /// <summary>
    /// Disposable, and holds the serial connection to one device.
    /// </summary>
    public interface ITerminalCommandService : IDisposable
    {
        bool IsDeviceConnected { get; }

        /// <summary>
        /// Receives each command line sent and the reply read from the unit, when set.
        /// </summary>
        ILogger? Logger { get; set; }

        Task OpenDeviceConnectionAsync(string portName, CancellationToken cancellationToken = default);

        void CloseDeviceConnection();

        Task ResetDeviceConnectionAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the token source itself rather than a token, with retryCount bounding repeated
        /// attempts.
        /// </summary>
        Task<IEnumerable<ITerminalDeviceParameter>> ProcessCommandAsync(ITerminalCommand command, int retryCount, CancellationTokenSource cts);
    }
}
