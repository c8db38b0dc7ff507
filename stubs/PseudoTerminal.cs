// Serves the SmartGate2 stand-in on a new pseudo-terminal (openpty from libc), in the framing of the API's
// RS232 port: 0x02, message ID, data length (little-endian), data, checksum, 0x03. .NET's SerialPort opens Path.
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace SmartGate2Stub;

public sealed class PseudoTerminal
{
    [DllImport("libc", SetLastError = true)]
    private static extern int openpty(out int master, out int slave, byte[] name, IntPtr termp, IntPtr winp);

    [DllImport("libc")]
    private static extern int tcgetattr(int fd, byte[] termios);

    [DllImport("libc")]
    private static extern void cfmakeraw(byte[] termios);

    [DllImport("libc")]
    private static extern int tcsetattr(int fd, int optionalActions, byte[] termios);

    private readonly FileStream master;
    // Kept open so that the terminal outlives each client that opens and closes it.
    private readonly int slave;

    public string Path { get; }

    public PseudoTerminal(SmartGate2Device device)
    {
        byte[] name = new byte[256];
        if (openpty(out int masterFd, out slave, name, IntPtr.Zero, IntPtr.Zero) != 0)
            throw new IOException($"openpty failed ({Marshal.GetLastPInvokeError()})");
        byte[] termios = new byte[256];
        tcgetattr(slave, termios);
        cfmakeraw(termios);
        tcsetattr(slave, 0, termios);
        Path = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
        master = new FileStream(new SafeFileHandle(masterFd, true), FileAccess.ReadWrite, 0);
        new Thread(() => Serve(device)) { IsBackground = true }.Start();
    }

    /// <summary>Writes bytes as they are to the client.</summary>
    public void Write(byte[] bytes)
    {
        lock (master)
            master.Write(bytes);
    }

    private void Send(byte id, byte[] data)
        => Write(new byte[] { 0x02, id, (byte)data.Length, (byte)(data.Length >> 8) }
            .Concat(data).Append(Checksum(id, data)).Append((byte)0x03).ToArray());

    private static byte Checksum(byte id, byte[] data) => (byte)(id + data.Length + data.Sum(b => b));

    private void Serve(SmartGate2Device device)
    {
        var received = new List<byte>();
        byte[] chunk = new byte[4096];
        int count;
        while ((count = master.Read(chunk)) > 0)
        {
            received.AddRange(chunk.Take(count));
            while (true)
            {
                int start = received.IndexOf(0x02);
                received.RemoveRange(0, start < 0 ? received.Count : start);
                if (received.Count < 4 || received.Count < (received[2] | received[3] << 8) + 6)
                    break;
                byte[] frame = received.GetRange(0, (received[2] | received[3] << 8) + 6).ToArray();
                received.RemoveRange(0, frame.Length);
                byte id = frame[1];
                byte[] data = frame[4..^2];
                if (frame[^2] != Checksum(id, data))
                    Send(SmartGate2Device.GeneralError, new[] { SmartGate2Device.BadChecksum, id });
                else
                    device.Process(id, data, Send);
            }
        }
    }
}
