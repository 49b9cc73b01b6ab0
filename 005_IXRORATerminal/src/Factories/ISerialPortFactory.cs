/*
 * Creates the TerminalSerialPort used to talk to a device on a named port.
 */
using System.IO.Ports;

namespace IXRORA.Terminal.Factories
{
    public interface ISerialPortFactory
    {
        TerminalSerialPort CreateSerialPort(string portName);
    }
}
