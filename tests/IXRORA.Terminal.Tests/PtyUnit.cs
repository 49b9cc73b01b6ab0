using System.Runtime.InteropServices;
using System.Text;

namespace IXRORA.Terminal.Tests;

/// <summary>
/// The unit's side of a pseudo-terminal: records each command line the program writes and answers
/// it (a null answer stays silent), closing every answer with the prompt line.
/// </summary>
internal sealed class PtyUnit : IDisposable
{
    private readonly int _master, _slave;
    private readonly Func<string, string?> _answer;
    private readonly Thread _server;
    private volatile bool _disposed;

    public PtyUnit(Func<string, string?> answer)
    {
        _answer = answer;
        _master = posix_openpt(2 | 0x100);
        if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            throw new IOException("No pseudo-terminal");
        PortName = Marshal.PtrToStringAnsi(ptsname(_master))!;
        // Held open so the master's reads wait instead of failing while the port is closed.
        _slave = open(PortName, 2 | 0x100);
        _server = new Thread(Serve) { IsBackground = true };
        _server.Start();
    }

    public string PortName { get; }

    /// <summary>
    /// Every byte the program wrote, in order.
    /// </summary>
    public StringBuilder Received { get; } = new();

    private void Serve()
    {
        var buffer = new byte[256];
        var line = new StringBuilder();
        while (!_disposed)
        {
            long count = read(_master, buffer, buffer.Length);
            if (count <= 0) { Thread.Sleep(20); continue; }
            foreach (char c in Encoding.ASCII.GetString(buffer, 0, (int)count))
            {
                lock (Received) Received.Append(c);
                if (c != '\n') { line.Append(c); continue; }
                string? reply = _answer(line.ToString().TrimEnd('\r'));
                line.Clear();
                if (reply is null) continue;
                byte[] bytes = Encoding.ASCII.GetBytes(reply.ReplaceLineEndings("\r\n") + "\r\n>\r\n");
                write(_master, bytes, bytes.Length);
            }
        }
    }

    public void Dispose()
    {
        _disposed = true;
        close(_slave);
        _server.Join(1000);
        close(_master);
    }

    [DllImport("libc")] private static extern int posix_openpt(int flags);
    [DllImport("libc")] private static extern int grantpt(int fd);
    [DllImport("libc")] private static extern int unlockpt(int fd);
    [DllImport("libc")] private static extern nint ptsname(int fd);
    [DllImport("libc")] private static extern int open(string path, int flags);
    [DllImport("libc")] private static extern int close(int fd);
    [DllImport("libc")] private static extern nint read(int fd, byte[] buffer, nint count);
    [DllImport("libc")] private static extern nint write(int fd, byte[] buffer, nint count);
}
