using System;
using System.Runtime.InteropServices;

namespace KaboomAdrioFxPlusDllWrapper
{
// Wrapper class for Kaboom DLL PInvoke
public class KaboomAdrioFxPlusDll
{
    /// <summary>
    /// Library name without an extension, so the runtime picks the platform's file name when it
    /// loads it. Every import below shares this constant.
    /// </summary>
    public const string DLL_PATH = "KaboomAdrioFxPlus";

    ///    Error code returned by the DLL
    public enum KABOOM_DLL_ERROR : byte
    {
        NO_ERROR,
        SERIAL_COMMUNICATION_INITIALIZATION_ERROR,
        SERIAL_COMMUNICATION_NOT_INITIALIZED,
        SERIAL_COMMUNICATION_ERROR,
        DLL_IO_CARD_INCOMPATIBILITY
    };

    /// [in] Delegate procedure declaration
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncKaboomKeyboardEvent(UInt16 un16KeyPressed);
    /// <summary>
    /// All callbacks use Cdecl to match the native side. The delegate instances given to InitLib
    /// must stay referenced by the caller until CloseLib. The marshaller does not keep them alive,
    /// and the garbage collector could otherwise free them while native code still calls them.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncKaboomCoinEvent(UInt16 un16CoinCount1, UInt16 un16CoinCount2);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncKaboomObjectDetectedEvent(UInt16 un16Output, UInt16 un16PulseCnt);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FuncKaboomObjectNotDetectedEvent(UInt16 un16Output);
   
    
    // Called by the main to initialize the library
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR InitLib(
        int nSerialPort,
        [In, MarshalAs(UnmanagedType.FunctionPtr)] FuncKaboomKeyboardEvent pFctKeyboardCallBack,
        [In, MarshalAs(UnmanagedType.FunctionPtr)] FuncKaboomCoinEvent pFctCoinCountCallBack,
        [In, MarshalAs(UnmanagedType.FunctionPtr)] FuncKaboomObjectDetectedEvent pFctObjectDetectedCallBack,
        [In, MarshalAs(UnmanagedType.FunctionPtr)] FuncKaboomObjectNotDetectedEvent pFctObjectNotDetectedCallBack);

    // Called by the main to close the library
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CloseLib();

    // Called by the main to get the keypad buttons press count
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetKeypadCount(ref KaboomKeypad pKeypadCount);
    /// <summary>
    /// The default sequential layout gives four 16-bit counters, 8 bytes in all. Field order must
    /// match the native struct.
    /// </summary>
    public struct KaboomKeypad
    {
        public UInt16 un8UpButtonPressCount;
        public UInt16 un8DownButtonPressCount;
        public UInt16 un8MenuButtonPressCount;
        public UInt16 un8SelectButtonPressCount;
    }


    /// <summary>
    /// The native side writes the pending ticket count into the referenced value.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetTicketFeederTicketToFeedCount(ref UInt16 pun16TicketToFeedCount);

    /// <summary>
    /// The count is passed by value as 16 bits, so the largest request is 65535.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetTicketFeederTicketToFeedCount(UInt16 un16TicketToFeedCount);

    /// <summary>
    /// Both values are written by the native side, and the second one reports whether the feeder is
    /// empty.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetTicketFeederCount(ref UInt16 pun16FeederCount, ref UInt16 pun16IsEmpty);

    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR ResetTicketFeeder();

    /// <summary>
    /// The two counters come back through the references, one for each coin input.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetCurrentCoinCount(ref UInt16 pun16CoinCounter1, ref UInt16 pun16CoinCounter2);

    /// <summary>
    /// Both counters are passed by reference, in the same way as GetCurrentCoinCount.
    /// </summary>
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR ResetCoinCount(ref UInt16 pun16CoinCounter1, ref UInt16 pun16CoinCounter2);

    // Called by the main to init steering and launch the kick start
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR InitSteeringKickStart();
    /// <summary>
    /// Bit values are tested against the shared word in KaboomSteeringInfoFlags.
    /// </summary>
    [Flags]
    private enum KaboomSteeringInfoFlagsValues : uint
    {
        SteeringInitSucceed = 0x1,
        InitCompleted = 0x2,
        CrossOrigine = 0x4,
    };

    /// <summary>
    /// All three fields overlay the same 16-bit word at offset 0. Each property tests its own bit
    /// of that one word.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct KaboomSteeringInfoFlags
    {
        [FieldOffset(0)] private UInt16 bSteeringInitSucceed;
        [FieldOffset(0)] private UInt16 bInitCompleted;
        [FieldOffset(0)] private UInt16 bCrossOrigine;

        /// This field is named `bSteeringInitSucceed` in C. The hardware has
        /// been detected in the function `InitSteeringKickStart`.
        public bool SteeringInitSucceed { get { return (bSteeringInitSucceed & (int)KaboomSteeringInfoFlagsValues.SteeringInitSucceed) != 0; } }

        /// This field is named `bInitCompleted` in C. The kick start procedure
        /// has finished.
        public bool InitCompleted { get { return (bInitCompleted & (int)KaboomSteeringInfoFlagsValues.InitCompleted) != 0; } }

        /// This field is named `bCrossOrigine` in C. The kick start procedure
        /// has detected a wrong origin cross while searching left/center/left
        /// pattern.
        public bool CrossOrigine { get { return (bCrossOrigine & (int)KaboomSteeringInfoFlagsValues.CrossOrigine) != 0; } }
    };

    
    
    
    /// <summary>
    /// The explicit offsets pin the native layout at 8 bytes. Bytes 0 to 5 hold single values, and
    /// the 16-bit power sits at offset 6. For example, bytes 0x10 0x00 at offset 6 read as
    /// un16Power 16 on a little-endian machine.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct KaboomSteeringInfo
    {
        [FieldOffset(0)] public Byte un8MaxRight;
        [FieldOffset(1)] public Byte un8MaxLeft;
        [FieldOffset(2)] public Byte un8Center;
        [FieldOffset(3)] public Byte bSteeringInitSucceed;
        [FieldOffset(4)] public Byte bInitCompleted;
        /// <summary>
        /// This is a single raw byte, read separately from the position returned by
        /// GetSteeringPosition.
        /// </summary>
        [FieldOffset(5)] public Byte un8SteeringPotValue;
        [FieldOffset(6)] public UInt16 un16Power;
    }

    // Called by the main to get the events mask status
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetEventMask(ref KaboomEventMaskInfo pEventMask);
    /// <summary>
    /// The struct holds a single UInt16, so it marshals as 2 bytes both by reference and by value.
    /// </summary>
    public struct KaboomEventMaskInfo
    {
        /// <summary>
        /// Bit 0x01 is keyboard, 0x02 is coin and 0x04 is drop object. The other bits are not read
        /// here.
        /// </summary>
        public UInt16 un16EventMask;

        // Keyboard event mask
        public bool KeyboardEventMask { get { return (un16EventMask & 0x01) != 0; } }

        // Coin event mask
        public bool CoinEventMask { get { return (un16EventMask & 0x02) != 0; } }

        // Drop Object event mask
        public bool DropObjectEventMask { get { return (un16EventMask & 0x04) != 0; } }
    }

    // Called by the main to set the events mask status
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetEventMask(KaboomEventMaskInfo EventMask);

    // Called by the main to get the steering status
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetSteeringStatus(ref KaboomSteeringInfo pSteeringInfo);

    // Called by the main to set steering parameters
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetSteeringParameters(Byte un8Position, Byte un8Power);

    // Called by the main to set steering update rate
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetSteeringUpdateRate(UInt16 un16UpdateRateInMs);

    // Called by the main to get lastest steering position
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern Byte GetSteeringPosition();

    // Called by the main to set an output
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetOutput(UInt16 un16Msk);

    // Called by the main to clear an output
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR ClearOutput(UInt16 un16Msk);

    // Called by the main to set an extended output
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetExtendedOutput(UInt16 un16Msk);

    // Called by the main to clear an extended output
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR ClearExtendedOutput(UInt16 un16Msk);

    // Called by the main to read all inputs
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR ReadInput(ref KaboomReadInputFlags pReadInput);
    /// <summary>
    /// Only the low 12 bits are used, so every value fits the UInt16 cast in IsReadInputSet.
    /// </summary>
    [Flags]
    public enum KaboomReadInputFlagsValues : uint
    {
        In1 = 0x0001,
        In2 = 0x0002,
        Opto1 = 0x0004,
        Opto2 = 0x0008,
        Opto3 = 0x0010,
        Opto4 = 0x0020,
        Trig = 0x0040,
        Boom = 0x0080,
        KeyEnter = 0x0100,
        KeyDown = 0x0200,
        KeySel = 0x0400,
        KeyUp = 0x0800,
    };

    /// <summary>
    /// The struct has a single 16-bit field, so it marshals as 2 bytes to match ReadInput.
    /// </summary>
    public struct KaboomReadInputFlags
    {
        private UInt16 allBits;

        /// <summary>
        /// A combined flag returns true if any one of its bits is set. For example, allBits 0x0140
        /// reports Trig and KeyEnter.
        /// </summary>
        public bool IsReadInputSet(KaboomReadInputFlagsValues readInputFlag)
        {
            return (allBits & (UInt16)readInputFlag) != 0;
        }

        public UInt16 AllBits { get { return allBits; } }
    }

    // Called by the main to set the DLL to diagnostic mode or run mode
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetDiagnosticState(Byte bDiagnosticMode);

    // Called by the main to get IR Detector count
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR GetIRDetectorCount(UInt16 un16Output, ref UInt16 pun16PulseCnt);

    // Called by the main to set IR Detector count
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR SetIRDetectorCount(UInt16 un16Output, UInt16 un16PulseCnt);

    // Called by the main to start IR Detector
    [DllImport(DLL_PATH, CallingConvention = CallingConvention.Cdecl)]
    public static extern KABOOM_DLL_ERROR StartIRDetector(UInt16 un16Output);
}
}
