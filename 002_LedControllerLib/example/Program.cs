// Example of LedControllerLib: lights a few pixels on two channels. Without an argument it starts the stand-in board
// (stubs/ledboard) and prints what the board decoded after each send; with an argument it uses that port instead
// (a real controller, e.g. /dev/ttyUSB0, or a board started separately, e.g. /dev/pts/5).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LedControllerLib;
using static LedControllerLib.LedProtocolTypes;

Process board = null;
string port = args.Length > 0 ? args[0] : null;
if (port == null)
{
    board = Process.Start(new ProcessStartInfo("dotnet")
        { ArgumentList = { BoardDll() }, RedirectStandardInput = true, RedirectStandardOutput = true });
    port = board.StandardOutput.ReadLine();
    Console.WriteLine($"stand-in board started on {port}");
}

Console.WriteLine("sent: new LedController(port, 2) -> test frame, strips 0 and 1 = (10,10,10)");
using (var led = new LedController(port, 2))
{
    ShowBoard(2);

    PixelTy[] red = { Px(255, 0, 0), Px(128, 0, 0), Px(32, 0, 0) };
    Console.WriteLine($"sent: SendPassThruSingleChannel(0, {Show(red)})");
    led.SendPassThruSingleChannel(0, red);
    ShowBoard(1);

    PixelTy[] green = { Px(0, 255, 0), Px(0, 0, 255) }, white = { Px(255, 255, 255), Px(254, 254, 254) };
    RgbStripInfoTy[] strips =
    {
        new RgbStripInfoTy { un8StripIdx = 0, un16NbOfLed = (short)green.Length, un8Pixel = green },
        new RgbStripInfoTy { un8StripIdx = 1, un16NbOfLed = (short)white.Length, un8Pixel = white },
    };
    Console.WriteLine($"sent: SendPassThruMultiChannel(strip 0 {Show(green)}, strip 1 {Show(white)})");
    led.SendPassThruMultiChannel(strips);
    ShowBoard(2);
}
board?.StandardInput.Close();  // the board ends when its stdin closes
board?.WaitForExit();

static PixelTy Px(byte r, byte g, byte b) => new PixelTy { un8Red = r, un8Grn = g, un8Blue = b };

static string Show(PixelTy[] pixels) => string.Join(" ", pixels.Select(p => $"({p.un8Red},{p.un8Grn},{p.un8Blue})"));

// The board prints a "frame:" line then one line per strip, before it answers, so they are there once a send returns.
void ShowBoard(int strips)
{
    for (int i = 0; board != null && i <= strips; i++)
        Console.WriteLine("  board| " + board.StandardOutput.ReadLine());
}

// stubs/ledboard/bin/<configuration>/<tfm>/LedBoard.dll, built through the project reference.
static string BoardDll()
{
    var output = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));
    for (var dir = output; dir != null; dir = dir.Parent)
    {
        string dll = Path.Combine(dir.FullName, "stubs", "ledboard", "bin", output.Parent.Name, output.Name, "LedBoard.dll");
        if (File.Exists(dll))
            return dll;
    }
    throw new FileNotFoundException("LedBoard.dll not found: build stubs/ledboard/LedBoard.csproj");
}
