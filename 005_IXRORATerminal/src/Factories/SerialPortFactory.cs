using System.IO.Ports;

namespace IXRORA.Terminal.Factories
{
    public class SerialPortFactory : ISerialPortFactory
    {
        public TerminalSerialPort CreateSerialPort(string portName) => new(portName);

        /// <summary>
        /// Port name to description. Where <paramref name="byIdDirectory"/> exists (Linux lists its
        /// USB serial adapters there) its links are the ports and the link name is the description;
        /// elsewhere the system's port names serve as both. A white list keeps the ports whose
        /// description contains one of its entries; null or empty keeps all.
        /// </summary>
        public static Dictionary<string, string> GetSerialPortInfo(IEnumerable<string>? whiteList, string byIdDirectory = "/dev/serial/by-id")
        {
            Dictionary<string, string> ports = Directory.Exists(byIdDirectory)
                ? Directory.GetFiles(byIdDirectory).ToDictionary(link => link, link => Path.GetFileName(link))
                : SerialPort.GetPortNames().ToDictionary(name => name, name => name);

            if (whiteList is null || !whiteList.Any())
                return ports;

            return ports.Where(port => whiteList.Any(entry => port.Value.Contains(entry))).ToDictionary();
        }
    }
}
