// Stand-in for the LED controller board (RGB control target behind its USB-serial converter) that LedControllerLib drives.
// A pseudo-terminal plays the serial port: its slave path (e.g. /dev/pts/5) is printed as the first stdout line, and the
// frames written to it are decoded, printed (one line per strip) and acknowledged. Frame format, as
// LedProtocolTypes.Marshal_RgbCtrlRxComMsgTy produces it (DLE = 0xFE, no end marker):
//   FE, esc([src][cmd][len lo][len hi] + per strip [idx][n lo][n hi][R G B]*n), esc(cksum)
//   esc: a byte equal to FE is sent twice; cksum = FE XOR every unescaped data byte; len = payload bytes after the header.
// Answer to a good frame: FE 01 <cmd> 00 00 <cksum> (source 1 = target, cmd 3 = invalid param if the strips do not add
// up). A bad checksum gets no answer. "--silent": decode and print, never answer. Ends when stdin closes or on SIGTERM.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

static class LedBoard
{
    const byte DLE = 0xFE;
    const int O_RDWR = 2, O_NOCTTY = 0x100, EINTR = 4;
    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc")] static extern IntPtr ptsname(int fd);
    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)] static extern nint read(int fd, byte[] buf, nint count);
    [DllImport("libc", SetLastError = true)] static extern nint write(int fd, byte[] buf, nint count);
    [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);

    static int s_Master;
    static bool s_Silent;
    static List<byte> s_Frame;  // unescaped bytes of the frame being received; null = waiting for a DLE
    static bool s_PendingDle;   // the previous byte inside a frame was a single DLE

    static int Main(string[] i_Args)
    {
        s_Silent = i_Args.Contains("--silent");
        s_Master = posix_openpt(O_RDWR | O_NOCTTY);
        if (s_Master < 0 || grantpt(s_Master) != 0 || unlockpt(s_Master) != 0)
        {
            Console.Error.WriteLine($"ledboard: cannot open a pseudo-terminal (errno {Marshal.GetLastPInvokeError()})");
            return 1;
        }
        string l_Port = Marshal.PtrToStringAnsi(ptsname(s_Master));
        var l_Termios = new byte[256];  // struct termios fits easily
        if (tcgetattr(s_Master, l_Termios) == 0) { cfmakeraw(l_Termios); tcsetattr(s_Master, 0, l_Termios); }
        // Our own slave descriptor keeps the pty from hanging up (EIO on the master) between clients.
        int l_KeepAlive = open(l_Port, O_RDWR | O_NOCTTY);
        Console.WriteLine(l_Port);
        Console.Out.Flush();

        var l_Quit = new ManualResetEventSlim();
        using var l_Term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; l_Quit.Set(); });
        new Thread(() => { while (Console.In.ReadLine() != null) { } l_Quit.Set(); }) { IsBackground = true }.Start();
        new Thread(() => { ReadLoop(); l_Quit.Set(); }) { IsBackground = true }.Start();
        l_Quit.Wait();
        return 0;
    }

    static void ReadLoop()
    {
        var l_Buf = new byte[4096];
        while (true)
        {
            nint l_N = read(s_Master, l_Buf, l_Buf.Length);
            if (l_N < 0 && Marshal.GetLastPInvokeError() == EINTR) continue;
            if (l_N <= 0) { Console.WriteLine($"master read failed (errno {Marshal.GetLastPInvokeError()})"); return; }
            for (int i = 0; i < l_N; i++) Feed(l_Buf[i]);
        }
    }

    static void Feed(byte i_Byte)
    {
        if (s_Frame == null)
        {
            if (i_Byte == DLE) s_Frame = new List<byte>();  // anything else between frames is ignored
            return;
        }
        if (s_PendingDle)
        {
            s_PendingDle = false;
            if (i_Byte != DLE)  // a single DLE: a new frame starts, i_Byte is its first data byte
            {
                Console.WriteLine($"frame cut short after {s_Frame.Count} bytes by a new DLE");
                s_Frame = new List<byte>();
            }
        }
        else if (i_Byte == DLE) { s_PendingDle = true; return; }
        s_Frame.Add(i_Byte);
        if (s_Frame.Count >= 4 && s_Frame.Count == 4 + (s_Frame[2] | s_Frame[3] << 8) + 1)
        {
            List<byte> l_Frame = s_Frame;
            s_Frame = null;
            Handle(l_Frame);
        }
    }

    static void Handle(List<byte> i_Frame)
    {
        byte l_Sum = DLE;
        for (int i = 0; i < i_Frame.Count - 1; i++) l_Sum ^= i_Frame[i];
        if (l_Sum != i_Frame[^1])
        {
            Console.WriteLine($"bad checksum: got 0x{i_Frame[^1]:X2}, expected 0x{l_Sum:X2}; no answer");
            return;
        }
        byte l_Cmd = i_Frame[1];
        var l_Lines = new List<string>();
        string l_Error = null;
        for (int l_Pos = 4; l_Cmd == 2 && l_Pos < i_Frame.Count - 1; )
        {
            int l_Left = i_Frame.Count - 1 - l_Pos;
            int l_Count = l_Left >= 3 ? (ushort)(i_Frame[l_Pos + 1] | i_Frame[l_Pos + 2] << 8) : 0;
            if (l_Left < 3 || l_Left < 3 + 3 * l_Count)
            {
                l_Error = $"strip data does not add up: {l_Left} bytes left, strip claims {l_Count} LEDs; answer: invalid param";
                break;
            }
            var l_Pixels = Enumerable.Range(0, l_Count)
                .Select(p => $"({i_Frame[l_Pos + 3 + 3 * p]},{i_Frame[l_Pos + 4 + 3 * p]},{i_Frame[l_Pos + 5 + 3 * p]})");
            l_Lines.Add($"strip {i_Frame[l_Pos]}: {l_Count} LEDs: {string.Join(" ", l_Pixels)}");
            l_Pos += 3 + 3 * l_Count;
        }
        string l_Name = l_Cmd switch { 1 => "get target info", 2 => "pass-thru", _ => "unknown" };
        Console.WriteLine($"frame: src {i_Frame[0]}, cmd {l_Cmd} ({l_Name}), {i_Frame.Count - 5} payload bytes, strips: {l_Lines.Count}");
        l_Lines.ForEach(Console.WriteLine);
        if (l_Error != null) Console.WriteLine(l_Error);
        if (s_Silent) { Console.WriteLine("silent: no answer"); return; }
        byte[] l_Reply = Escape(new byte[] { 1, l_Error == null ? l_Cmd : (byte)3, 0, 0 });
        write(s_Master, l_Reply, l_Reply.Length);
    }

    // Same framing as Marshal_RgbCtrlRxComMsgTy.
    static byte[] Escape(byte[] i_Data)
    {
        var l_Out = new List<byte> { DLE };
        byte l_Sum = DLE;
        foreach (byte b in i_Data) l_Sum ^= b;
        foreach (byte b in i_Data.Append(l_Sum))
        {
            l_Out.Add(b);
            if (b == DLE) l_Out.Add(DLE);
        }
        return l_Out.ToArray();
    }
}
