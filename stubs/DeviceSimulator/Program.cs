// Stands in for the ventilation unit's USB serial port: a pseudo-terminal linked under
// /dev/serial/by-id, whose command lines are answered by the in-memory unit in Unit.cs.
// Usage: dotnet run --project stubs/DeviceSimulator [link path]
using System.Runtime.InteropServices;
using System.Text;
using DeviceSimulator;

const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0, TCIFLUSH = 0;
string link = args.Length > 0 ? args[0] : "/dev/serial/by-id/usb-IXRORA_Ventilation_Unit_Stand-in-if00-port0";

int master = Native.posix_openpt(O_RDWR | O_NOCTTY);
if (master < 0 || Native.grantpt(master) != 0 || Native.unlockpt(master) != 0)
    throw new IOException($"No pseudo-terminal (errno {Marshal.GetLastPInvokeError()})");
string slavePath = Marshal.PtrToStringAnsi(Native.ptsname(master))!;

// Raw mode lets CR and LF pass unchanged and switches echo off.
byte[] termios = new byte[256];
Native.tcgetattr(master, termios);
Native.cfmakeraw(termios);
Native.tcsetattr(master, TCSANOW, termios);

Directory.CreateDirectory(Path.GetDirectoryName(link)!);
File.Delete(link);
File.CreateSymbolicLink(link, slavePath);
// The link goes with this process unless another stand-in has taken the name since.
void RemoveLink() { if (new FileInfo(link).LinkTarget == slavePath) File.Delete(link); }
void Stop(PosixSignalContext _) { RemoveLink(); Environment.Exit(0); }
using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
AppDomain.CurrentDomain.ProcessExit += (_, _) => RemoveLink();

Console.WriteLine($"Ventilation unit stand-in serving {link} -> {slavePath}");
var unit = new Unit();
var line = new StringBuilder();
byte[] buffer = new byte[1024];
bool idle = false;
while (true)
{
    int count = (int)Native.read(master, buffer, buffer.Length);
    if (count <= 0)
    {
        // Reads fail while no program has the port open: drop what the last one left unread, as a
        // USB port does.
        if (!idle)
        {
            int slave = Native.open(slavePath, O_RDWR | O_NOCTTY);
            Native.tcflush(slave, TCIFLUSH);
            Native.close(slave);
            idle = true;
        }
        Thread.Sleep(100);
        continue;
    }
    idle = false;
    foreach (char c in Encoding.ASCII.GetString(buffer, 0, count))
    {
        if (c != '\r' && c != '\n') { line.Append(c); continue; }
        if (line.Length == 0) continue;
        string command = line.ToString().Trim();
        line.Clear();
        Console.WriteLine(command);
        byte[] reply = Encoding.ASCII.GetBytes(unit.Answer(command).ReplaceLineEndings("\r\n") + "\r\n>\r\n");
        for (int done = 0; done < reply.Length;)
            done += (int)Native.write(master, reply[done..], reply.Length - done);
    }
}

static class Native
{
    [DllImport("libc", SetLastError = true)] internal static extern int posix_openpt(int flags);
    [DllImport("libc")] internal static extern int grantpt(int fd);
    [DllImport("libc")] internal static extern int unlockpt(int fd);
    [DllImport("libc")] internal static extern nint ptsname(int fd);
    [DllImport("libc")] internal static extern int open(string path, int flags);
    [DllImport("libc")] internal static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] internal static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] internal static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] internal static extern int tcflush(int fd, int queue);
    [DllImport("libc")] internal static extern int close(int fd);
    [DllImport("libc")] internal static extern nint read(int fd, byte[] buffer, nint count);
    [DllImport("libc")] internal static extern nint write(int fd, byte[] buffer, nint count);
}
