/*
 * Exception whose message reports that no serial port is available.
 */
namespace IXRORA.DeviceClient.Models;

public class NoSerialPortsFoundException : Exception
{
    public override string Message => "No available serial port found!";
}
