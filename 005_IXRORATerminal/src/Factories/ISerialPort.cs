using System.IO.Ports;

namespace IXRORA.Terminal.Factories
{
    /// <summary>
    /// A serial port as callers outside this project hold it: they only dispose it.
    /// </summary>
    public interface ISerialPort : IDisposable
    {
    }

    /// <summary>
    /// The <see cref="SerialPort"/> that <see cref="ISerialPortFactory"/> builds.
    /// </summary>
    public class TerminalSerialPort(string portName) : SerialPort(portName), ISerialPort
    {
    }
}
