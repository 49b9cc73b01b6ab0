/*
 * Writes a command to a SerialPort and reads the device's reply back as a string, each cancellable
 * through its token.
 */
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace IXRORA.Terminal.Models
{
    public interface ITerminalService
    {
        Task WriteCommand(SerialPort serialPort, ITerminalCommand command, CancellationToken cancellationToken);
        
        Task<string> ReadCommandOutput(SerialPort serialPort, CancellationToken cancellationToken);
    }
}
