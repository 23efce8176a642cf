using System;
using System.Runtime.InteropServices;

namespace KaboomAdrioFxDllWrapper
{
// Wrapper class for Kaboom DLL PInvoke
public class KaboomAdrioFxDll
{
    /// <summary>
    /// Library name without an extension, so the runtime picks the platform's file name when it
    /// loads it (KaboomAdrioFx.dll, libKaboomAdrioFx.so). Every import below shares this constant.
    /// </summary>
    public const string DLL_PATH = "KaboomAdrioFx";

    ///    Error code returned by the DLL
    public enum KABOOM_DLL_ERROR : byte
    {
        NO_ERROR,
        SERIAL_COMMUNICATION_INITIALIZATION_ERROR,
        SERIAL_COMMUNICATION_NOT_INITIALIZED,
        SERIAL_COMMUNICATION_ERROR,
        DLL_IO_CARD_INCOMPATIBILITY
    };

    // Called by the main to initialize the library. This board has no callbacks: the game polls
    // the keypad, coin and feeder counters.
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR InitLib(int nSerialPort);

    // Called by the main to close the library
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CloseLib();

    // Called by the main to get the keypad buttons press count
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetKeypadCount(ref KaboomKeypad pKeypadCount);
    /// <summary>
    /// Press counters since the library opened: four 16-bit counters, 8 bytes in all, in the
    /// order of the Plus board's keypad with its menu button being the operator button here. The
    /// field order must match the native struct.
    /// </summary>
    public struct KaboomKeypad
    {
        public UInt16 un8UpButtonPressCount;
        public UInt16 un8DownButtonPressCount;
        public UInt16 un8OperatorButtonPressCount;
        public UInt16 un8SelectButtonPressCount;
    }

    /// <summary>
    /// The native side writes the feeder's target into the referenced value. The target is an
    /// absolute 16-bit pointer: the feeder pays out until its counter reaches it.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetTicketFeederTicketToFeedCount(ref UInt16 pun16TicketToFeedCount);

    /// <summary>
    /// Sets the target pointer; the count is passed by value as 16 bits.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetTicketFeederTicketToFeedCount(UInt16 un16TicketToFeedCount);

    /// <summary>
    /// Both values are written by the native side: the feeder counter, and non-zero in the second
    /// one when the feeder is empty.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetTicketFeederCount(ref UInt16 pun16FeederCount, ref UInt16 pun16IsEmpty);

    /// <summary>
    /// Zeroes the feeder counter and its target.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR ResetTicketFeeder();

    /// <summary>
    /// The two absolute counters come back through the references, one for each coin input.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetCurrentCoinCount(ref UInt16 pun16CoinCounter1, ref UInt16 pun16CoinCounter2);

    /// <summary>
    /// Zeroes both counters and writes their new values back, in the same way as
    /// GetCurrentCoinCount.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR ResetCoinCount(ref UInt16 pun16CoinCounter1, ref UInt16 pun16CoinCounter2);
}
}
