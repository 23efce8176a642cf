/*
 * Declares the managed side of a native library reached through DllImport: a byte-sized
 * return-code enum, fixed-size sequential structs built from 16-bit unsigned fields, helper
 * classes around those structs, Cdecl callback delegates and the extern entry points. Data moves
 * in two directions. Going into the library, a _marshal class either returns an all-zero struct or
 * packs boolean properties into one bit word. That struct is passed by value or by ref to an
 * extern call, and the caller checks the KABOOM_DLL_ERROR result. Coming back, the struct the call
 * filled goes to an _unmarshal constructor, which copies counts and splits bit words into readonly
 * booleans. InitLib takes a serial port number and four callback delegates, CloseLib is the
 * matching close call, and no static fields hold state on the managed side between calls.
 */
using System;
using System.Linq;

/*** Method to use this library (The default path of the dll is
 * [project_folder]\KaboomAdrioFxPlusFourFeedersDllWrapper\KaboomAdrioFxPlusFourFeeders.dll):
 * 1) If you want to use the Dll for a different architecture than x64, overwrite the existing
 * KaboomAdrioFxPlusFourFeeders.dll file with the appropriate one (depending on your architecture).
 * 
 * 2) Use the static methods of KaboomAdrioFxPlusFourFeedersDll.
 * 
 ***/

namespace KaboomAdrioFxPlusFourFeedersDllWrapper
{
    /// <summary>
    /// Kaboom AdrioFxPlus 4 Feeders DLL wrapper
    /// </summary>
    internal class KaboomAdrioFxPlusFourFeedersDll
    {
        /// <summary>
        /// This is a library name with no directory or extension, so DllImport adds the platform
        /// suffix (.dll on Windows) and searches the usual load locations. The native file must be
        /// somewhere the process can find it, usually beside the executable. If its architecture
        /// does not match the process, the first extern call throws BadImageFormatException instead
        /// of returning an error code.
        /// </summary>
        public const string DLL_PATH = "KaboomAdrioFxPlusFourFeeders";

        /// <summary>
        /// All DLL return codes
        /// </summary>
        public enum KABOOM_DLL_ERROR : byte
        {
            /// <summary>
            /// Extern calls typed to return this enum report success with zero. The byte base type
            /// means the native return value is read as a single byte.
            /// </summary>
            NO_ERROR = 0,
            /// <summary>
            /// Codes 1 to 3 are about the serial link. InitLib is the only import that takes a
            /// serial port number, so these codes relate to the communication it sets up.
            /// </summary>
            SERIAL_COMMUNICATION_INITIALIZATION_ERROR = 1,
            SERIAL_COMMUNICATION_NOT_INITIALIZED = 2,
            SERIAL_COMMUNICATION_ERROR = 3,
            /// <summary>
            /// This is kept apart from the serial codes. Results are safest checked against
            /// NO_ERROR, so any non-zero value counts as a failure, whatever its name.
            /// </summary>
            DLL_IO_CARD_INCOMPATIBILITY = 4,
            /// <summary>
            /// This equals the number of codes declared before it (0 through 4). A returned byte at
            /// or above this value still casts to the enum without an exception, and ToString then
            /// shows the bare number.
            /// </summary>
            COUNT = 5
        }

        #region Struct Definition

        // Define the AdrioTargetVersionTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 4)]
        public struct AdrioTargetVersionTy
        {
            /// <summary>
            /// High and low halves of the target version, as two consecutive 16-bit fields in this
            /// order. Size=4 is exactly these two fields, so there is no padding, and reordering
            /// them would swap the values read back.
            /// </summary>
            public UInt16 un16CtrlVersionHigh;
            public UInt16 un16CtrlVersionLow;
        }

        // Define AdrioTargetVersionTy marshaling/unmarshaling
        public class AdrioTargetVersionTy_marshal
        {
            /// <summary>
            /// Nothing to set up, because get_AdrioTargetVersionTy is static and needs no instance.
            /// </summary>
            public AdrioTargetVersionTy_marshal()
            {
            }

            /// <summary>
            /// Produces the buffer to pass by ref to GetTargetVersion or GetInvalidTargetVersion.
            /// C# requires a ref argument to be definitely assigned before the call, so a fresh
            /// struct is needed even though the native side fills it.
            /// </summary>
            static  public KaboomAdrioFxPlusFourFeedersDll.AdrioTargetVersionTy get_AdrioTargetVersionTy()
            {
                // new already zeroes both fields, and the two writes below keep that zero state
                // explicit. The struct is returned by value, so each call gives the caller its own
                // independent copy.
                KaboomAdrioFxPlusFourFeedersDll.AdrioTargetVersionTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioTargetVersionTy();
                retVal.un16CtrlVersionHigh = 0;
                retVal.un16CtrlVersionLow = 0; 
                return retVal;
            }
        }

        // Define the AdrioTicketToFeedTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 4)]
        public struct AdrioTicketToFeedTy
        {
            /// <summary>
            /// The feeder this count belongs to. The import documentation gives a range of 1 to 4,
            /// and the zeroed default of 0 is outside that range. Set this before passing the
            /// struct to SetTicketFeederCountToFeedAdrio5.
            /// </summary>
            public UInt16 un16FeederId;
            /// <summary>
            /// Ticket count for that feeder, an unsigned 16-bit value from 0 to 65535.
            /// </summary>
            public UInt16 un16Cnt;
        }

        // Define AdrioTicketToFeedTy marshaling/unmarshaling
        public class AdrioTicketToFeedTy_marshal
        {
            /// <summary>
            /// Empty because the only member that builds a struct is static.
            /// </summary>
            public AdrioTicketToFeedTy_marshal()
            {
            }

            /// <summary>
            /// Returns an all-zero struct. That works as the ref buffer for
            /// GetTicketFeederCountToFeedAdrio5, which takes the feeder id as its own parameter.
            /// For SetTicketFeederCountToFeedAdrio5 the caller must fill both fields afterwards.
            /// </summary>
            static public KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy get_AdrioTicketToFeedTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioTicketToFeedTy();
                retVal.un16FeederId = 0;
                retVal.un16Cnt = 0;
                return retVal;
            }
        }

        // Define the AdrioFeededTicketTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 10)]
        public struct AdrioFeededTicketTy
        {
            /// <summary>
            /// Four per-feeder counts in feeder order, then one bitfield. Size=10 is exactly the
            /// five 2-byte fields, so the native layout has no gaps.
            /// </summary>
            public UInt16 un16Cnt1;
            public UInt16 un16Cnt2;
            public UInt16 un16Cnt3;
            public UInt16 un16Cnt4;
            /// <summary>
            /// This is a bit word, not a count: bits 0x1, 0x2, 0x4 and 0x8 stand for feeders 1 to
            /// 4. AdrioFeededTicketTy_unmarshal splits it into booleans.
            /// </summary>
            public UInt16 un16AllFeederEmpty;
        }

        // Define AdrioFeededTicketTy marshaling/unmarshaling
        public class AdrioFeededTicketTy_marshal
        {
            /// <summary>
            /// No instance state; the builder method below is static.
            /// </summary>
            public AdrioFeededTicketTy_marshal()
            {
            }

            /// <summary>
            /// Builds the zeroed buffer that GetTicketFeederCountAdrio5 fills by ref. A result of
            /// all zeros after the call means every count is zero and no empty bit is set.
            /// </summary>
            static public KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy getAdrioFeededTicketTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy();
                retVal.un16Cnt1 = 0;
                retVal.un16Cnt2 = 0;
                retVal.un16Cnt3 = 0;
                retVal.un16Cnt4 = 0;
                retVal.un16AllFeederEmpty = 0;

                return retVal;
            }
        }

        /// <summary>
        /// Turns one filled AdrioFeededTicketTy into immutable fields. The counts are copied
        /// unchanged and the empty word is split into four booleans, and bits above 0x8 are
        /// ignored. Example: un16AllFeederEmpty = 0x0005 gives EmptyFeeder1 and EmptyFeeder3 true
        /// and the other two false.
        /// </summary>
        public class AdrioFeededTicketTy_unmarshal
        {
            /// <summary>
            /// These bit weights match the feeder-selection constants in
            /// AdrioRstTicketFeederCntTy_marshal, so feeder n uses the same bit when reading empty
            /// state and when selecting a reset.
            /// </summary>
            public const UInt16 EmptyFeeder1Flag = 0x1;
            public const UInt16 EmptyFeeder2Flag = 0x2;
            public const UInt16 EmptyFeeder3Flag = 0x4;
            public const UInt16 EmptyFeeder4Flag = 0x8;

            /// <summary>
            /// The raw word is kept so test_flag can read it. It has to be assigned before any
            /// test_flag call in the constructor, or every flag would read false.
            /// </summary>
            UInt16 un16AllFeederEmpty;

            public readonly bool EmptyFeeder1;
            public readonly bool EmptyFeeder2;
            public readonly bool EmptyFeeder3;
            public readonly bool EmptyFeeder4;

            public readonly UInt16 un16Cnt1;
            public readonly UInt16 un16Cnt2;
            public readonly UInt16 un16Cnt3;
            public readonly UInt16 un16Cnt4;

            public AdrioFeededTicketTy_unmarshal(KaboomAdrioFxPlusFourFeedersDll.AdrioFeededTicketTy FeededTicket)
            {
                // Copy the raw word first, because the four test_flag calls below read it.
                this.un16AllFeederEmpty = FeededTicket.un16AllFeederEmpty;
                this.un16Cnt1 = FeededTicket.un16Cnt1;
                this.un16Cnt2 = FeededTicket.un16Cnt2;
                this.un16Cnt3 = FeededTicket.un16Cnt3;
                this.un16Cnt4 = FeededTicket.un16Cnt4;

                // Each boolean is fixed at construction. A new reading needs a new instance built
                // from a freshly filled struct.
                this.EmptyFeeder1 = this.test_flag(EmptyFeeder1Flag);
                this.EmptyFeeder2 = this.test_flag(EmptyFeeder2Flag);
                this.EmptyFeeder3 = this.test_flag(EmptyFeeder3Flag);
                this.EmptyFeeder4 = this.test_flag(EmptyFeeder4Flag);
            }

            /// <summary>
            /// Tests one bit. Each flag has exactly one bit set, so (word &amp; flag) == flag is
            /// the same as a non-zero test. With word 0x000A, flag 0x2 gives 0x2 and so true, while
            /// flag 0x4 gives 0 and so false.
            /// </summary>
            private bool test_flag(UInt16 flag)
            {
                return ((this.un16AllFeederEmpty & flag) == flag);
            }
        }
        
        // Define the AdrioRstTicketFeederCntTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 2)]
        public struct AdrioRstTicketFeederCntTy
        {
            /// <summary>
            /// Feeder selection word for ResetTicketFeederAdrio5, one bit per feeder, built by
            /// AdrioRstTicketFeederCntTy_marshal.
            /// </summary>
            public UInt16 un16AllFeeder;
        }

        // Define AdrioRstTicketFeederCntTy marshaling/unmarshaling
        public class AdrioRstTicketFeederCntTy_marshal
        {
            /// <summary>
            /// Feeders 1 to 4 map to bits 0 to 3. The maximum packed value is therefore 0xF.
            /// </summary>
            public const UInt16 TckFeeder1Flag = 0x1;
            public const UInt16 TckFeeder2Flag = 0x2;
            public const UInt16 TckFeeder3Flag = 0x4;
            public const UInt16 TckFeeder4Flag = 0x8;

            /// <summary>
            /// Starts with no feeder selected, so get_AdrioRstTicketFeederCntTy returns 0 unless
            /// the caller sets properties first.
            /// </summary>
            public AdrioRstTicketFeederCntTy_marshal()
            {
                this.TicketFeeder1 = false;
                this.TicketFeeder2 = false;
                this.TicketFeeder3 = false;
                this.TicketFeeder4 = false;
            }

            /// <summary>
            /// Setting this and then calling get_AdrioRstTicketFeederCntTy puts bit 0x1 into the
            /// packed word. The object can be reused: change the properties and call get_ again.
            /// </summary>
            public Boolean TicketFeeder1 
            {
                get;
                set; 
            }

            public Boolean TicketFeeder2
            {
                get;
                set;
            }

            public Boolean TicketFeeder3
            {
                get;
                set;
            }

            public Boolean TicketFeeder4
            {
                get;
                set;
            }

            /// <summary>
            /// Packs the four selections into one word. Adding the flags gives the same result as
            /// OR, because each flag is a distinct bit added at most once, so no carry can happen.
            /// Example: TicketFeeder2 and TicketFeeder4 give 0x2 + 0x8 = 0xA.
            /// </summary>
            public KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy get_AdrioRstTicketFeederCntTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstTicketFeederCntTy();
                retVal.un16AllFeeder = 0;
                if (this.TicketFeeder1)
                {
                    retVal.un16AllFeeder = (UInt16)(retVal.un16AllFeeder + TckFeeder1Flag);
                }
                if (this.TicketFeeder2)
                {
                    retVal.un16AllFeeder = (UInt16)(retVal.un16AllFeeder + TckFeeder2Flag);
                }
                if (this.TicketFeeder3)
                {
                    retVal.un16AllFeeder = (UInt16)(retVal.un16AllFeeder + TckFeeder3Flag);
                }
                if (this.TicketFeeder4)
                {
                    retVal.un16AllFeeder = (UInt16)(retVal.un16AllFeeder + TckFeeder4Flag);
                }

                // The struct is returned by value, so later property changes do not affect a
                // struct already obtained.
                return retVal;
            }
        }

        // Define the AdrioPlayerButtonInfoTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 18)]
        public struct AdrioPlayerButtonInfoTy
        {
            /// <summary>
            /// The first word holds button and light bits, followed by two counts per player in
            /// player order. Size=18 is exactly the nine 2-byte fields.
            /// </summary>
            public UInt16 un16AllFlags;
            /// <summary>
            /// The count pairs are copied unchanged into Player1Count1 through Player4Count2 by
            /// AdrioPlayerButtonInfoTy_unmarshal.
            /// </summary>
            public UInt16 un16Player1Cnt1;
            public UInt16 un16Player1Cnt2;
            public UInt16 un16Player2Cnt1;
            public UInt16 un16Player2Cnt2;
            public UInt16 un16Player3Cnt1;
            public UInt16 un16Player3Cnt2;
            public UInt16 un16Player4Cnt1;
            public UInt16 un16Player4Cnt2;
        }

        // Define AdrioPlayerButtonInfoTy marshaling/unmarshaling
        public class AdrioPlayerButtonInfoTy_marshal
        {
            /// <summary>
            /// Empty; the builder below is static.
            /// </summary>
            public AdrioPlayerButtonInfoTy_marshal()
            {
            }

            /// <summary>
            /// Returns the zeroed buffer that GetPlayerButtonStatus fills by ref.
            /// </summary>
            static public KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonInfoTy get_AdrioPlayerButtonInfoTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonInfoTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonInfoTy();
                retVal.un16AllFlags = 0;
                retVal.un16Player1Cnt1 = 0;
                retVal.un16Player1Cnt2 = 0;
                retVal.un16Player2Cnt1 = 0;
                retVal.un16Player2Cnt2 = 0;
                retVal.un16Player3Cnt1 = 0;
                retVal.un16Player3Cnt2 = 0;
                retVal.un16Player4Cnt1 = 0;
                retVal.un16Player4Cnt2 = 0;

                return retVal;
            }
        }

        /// <summary>
        /// Decodes AdrioPlayerButtonInfoTy. In its flag word, the low byte carries the buttons (two
        /// bits per player, 0x1 to 0x80) and bits 0x100 to 0x800 carry the lights.
        /// AdrioPlayerButtonLightTy uses 0x1 to 0x8 for lights instead, so these constants belong
        /// to this layout only.
        /// </summary>
        public class AdrioPlayerButtonInfoTy_unmarshal
        {
            /// <summary>
            /// Button k of player p is at bit 2*(p-1) + (k-1). For example, Player3Button2 is bit
            /// 2*2 + 1 = 5, which is 0x20.
            /// </summary>
            private const UInt16 Player1Button1Flag = 0x1;
            private const UInt16 Player1Button2Flag = 0x2;
            private const UInt16 Player2Button1Flag = 0x4;
            private const UInt16 Player2Button2Flag = 0x8;
            private const UInt16 Player3Button1Flag = 0x10;
            private const UInt16 Player3Button2Flag = 0x20;
            private const UInt16 Player4Button1Flag = 0x40;
            private const UInt16 Player4Button2Flag = 0x80;
            /// <summary>
            /// The light of player p is at bit 8 + (p-1). For example, Player3Light is bit 10,
            /// which is 0x400; moving it down by 8 bits gives 0x4, the value
            /// AdrioPlayerButtonLightTy_marshal uses for player 3.
            /// </summary>
            private const UInt16 Player1LightFlag = 0x100;
            private const UInt16 Player2LightFlag = 0x200;
            private const UInt16 Player3LightFlag = 0x400;
            private const UInt16 Player4LightFlag = 0x800;


            /// <summary>
            /// Raw flag word, assigned first in the constructor so the test_flag calls that follow
            /// see it.
            /// </summary>
            UInt16 un16AllFlags;

            public readonly bool Player1Button1;
            
            public readonly bool Player1Button2;
            
            public readonly bool Player2Button1;
            
            public readonly bool Player2Button2;
            
            public readonly bool Player3Button1;
            
            public readonly bool Player3Button2;
            
            public readonly bool Player4Button1;
            
            public readonly bool Player4Button2;

            public readonly bool Player1Light;

            public readonly bool Player2Light;

            public readonly bool Player3Light;

            public readonly bool Player4Light;

            /// <summary>
            /// Counts copied straight from the struct, each an unsigned 16-bit value.
            /// </summary>
            public readonly UInt16 Player1Count1;
            public readonly UInt16 Player1Count2;
            public readonly UInt16 Player2Count1;
            public readonly UInt16 Player2Count2;
            public readonly UInt16 Player3Count1;
            public readonly UInt16 Player3Count2;
            public readonly UInt16 Player4Count1;
            public readonly UInt16 Player4Count2;

            /// <summary>
            /// Example: un16AllFlags = 0x0105 sets Player1Button1 (0x1), Player2Button1 (0x4) and
            /// Player1Light (0x100), and leaves the other nine booleans false.
            /// </summary>
            public AdrioPlayerButtonInfoTy_unmarshal(KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonInfoTy playerButtonInfo)
            {
                // This must come before the flag tests below.
                this.un16AllFlags = playerButtonInfo.un16AllFlags;
                this.Player1Button1 = this.test_flag(Player1Button1Flag);
                this.Player1Button2 = this.test_flag(Player1Button2Flag);
                this.Player2Button1 = this.test_flag(Player2Button1Flag);
                this.Player2Button2 = this.test_flag(Player2Button2Flag);
                this.Player3Button1 = this.test_flag(Player3Button1Flag);
                this.Player3Button2 = this.test_flag(Player3Button2Flag);
                this.Player4Button1 = this.test_flag(Player4Button1Flag);
                this.Player4Button2 = this.test_flag(Player4Button2Flag);
                this.Player1Light = this.test_flag(Player1LightFlag);
                this.Player2Light = this.test_flag(Player2LightFlag);
                this.Player3Light = this.test_flag(Player3LightFlag);
                this.Player4Light = this.test_flag(Player4LightFlag);

                this.Player1Count1 = playerButtonInfo.un16Player1Cnt1;
                this.Player1Count2 = playerButtonInfo.un16Player1Cnt2;
                this.Player2Count1 = playerButtonInfo.un16Player2Cnt1;
                this.Player2Count2 = playerButtonInfo.un16Player2Cnt2;
                this.Player3Count1 = playerButtonInfo.un16Player3Cnt1;
                this.Player3Count2 = playerButtonInfo.un16Player3Cnt2;
                this.Player4Count1 = playerButtonInfo.un16Player4Cnt1;
                this.Player4Count2 = playerButtonInfo.un16Player4Cnt2;
            }

            /// <summary>
            /// Same single-bit test as in the other decoders. Bits 0x1000 and above are never
            /// examined.
            /// </summary>
            private bool test_flag(UInt16 flag)
            {
                return ((this.un16AllFlags & flag) == flag);
            }
        }
        
        // Define the AdrioPlayerButtonTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 2)]
        public struct AdrioPlayerButtonTy
        {
            /// <summary>
            /// Button selection word. Its bits match the low byte of AdrioPlayerButtonInfoTy's flag
            /// word. ResetPlayerButtonCount takes it as input, and FuncAdrioPlayerButtonEvent
            /// delivers it.
            /// </summary>
            public UInt16 un16AllButton;
        }

        // Define AdrioPlayerButtonTy marshaling/unmarshaling
        public class AdrioPlayerButtonTy_marshal
        {
            /// <summary>
            /// These positions are the same as the button constants in
            /// AdrioPlayerButtonInfoTy_unmarshal. They are public here, so they can also decode the
            /// word a FuncAdrioPlayerButtonEvent callback receives, since this type has no
            /// unmarshal class.
            /// </summary>
            public const UInt16 Player1Button1Flag = 0x1;
            public const UInt16 Player1Button2Flag = 0x2;
            public const UInt16 Player2Button1Flag = 0x4;
            public const UInt16 Player2Button2Flag = 0x8;
            public const UInt16 Player3Button1Flag = 0x10;
            public const UInt16 Player3Button2Flag = 0x20;
            public const UInt16 Player4Button1Flag = 0x40;
            public const UInt16 Player4Button2Flag = 0x80;

            /// <summary>
            /// All buttons start unselected, so an unchanged instance packs to 0.
            /// </summary>
            public AdrioPlayerButtonTy_marshal()
            {
                this.Player1Button1 = false;
                this.Player1Button2 = false;
                this.Player2Button1 = false;
                this.Player2Button2 = false;
                this.Player3Button1 = false;
                this.Player3Button2 = false;
                this.Player4Button1 = false;
                this.Player4Button2 = false;
            }
            public Boolean Player1Button1 
            { 
                get; 
                set; 
            }
            public Boolean Player1Button2
            {
                get;
                set;
            }
            public Boolean Player2Button1
            {
                get;
                set;
            }
            public Boolean Player2Button2
            {
                get;
                set;
            }
            public Boolean Player3Button1
            {
                get;
                set;
            }
            public Boolean Player3Button2
            {
                get;
                set;
            }
            public Boolean Player4Button1
            {
                get;
                set;
            }
            public Boolean Player4Button2
            {
                get;
                set;
            }

            /// <summary>
            /// Packs up to eight selections, with a maximum of 0xFF. Example: Player1Button2 and
            /// Player4Button1 give 0x2 + 0x40 = 0x42.
            /// </summary>
            public KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonTy get_AdrioPlayerButtonTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonTy();
                // Begin from zero, then add one flag per selected button. Each flag is a separate
                // bit, so the order of the additions does not change the result.
                retVal.un16AllButton = 0;
                if (this.Player1Button1)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player1Button1Flag);
                }
                if (this.Player1Button2)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player1Button2Flag);
                }
                if (this.Player2Button1)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player2Button1Flag);
                }
                if (this.Player2Button2)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player2Button2Flag);
                }
                if (this.Player3Button1)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player3Button1Flag);
                }
                if (this.Player3Button2)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player3Button2Flag);
                }
                if (this.Player4Button1)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player4Button1Flag);
                }
                if (this.Player4Button2)
                {
                    retVal.un16AllButton = (UInt16)(retVal.un16AllButton + Player4Button2Flag);
                }

                return retVal;
            }
        }

        // Define the AdrioPlayerButtonLightTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 2)]
        public struct AdrioPlayerButtonLightTy
        {
            /// <summary>
            /// Light selection word. SetPlayerButtonLight and ClrPlayerButtonLight both take this
            /// same type, and its set bits name the lights each call acts on.
            /// </summary>
            public UInt16 un16AllLight;
        }

        // Define AdrioPlayerButtonLightTy marshaling/unmarshaling
        public class AdrioPlayerButtonLightTy_marshal
        {
            /// <summary>
            /// Lights use bits 0x1 to 0x8 here, not the 0x100 to 0x800 positions they occupy in
            /// AdrioPlayerButtonInfoTy's flag word. Converting between the two means shifting by 8
            /// bits.
            /// </summary>
            public const UInt16 Player1LightFlag = 0x1;
            public const UInt16 Player2LightFlag = 0x2;
            public const UInt16 Player3LightFlag = 0x4;
            public const UInt16 Player4LightFlag = 0x8;
            
            /// <summary>
            /// No light is selected by default, so the packed word is 0 until properties are set.
            /// </summary>
            public AdrioPlayerButtonLightTy_marshal()
            {
                this.Player1Light = false;
                this.Player2Light = false;
                this.Player3Light = false;
                this.Player4Light = false;
            }

            public Boolean Player1Light
            {
                get;
                set;
            }
            public Boolean Player2Light
            {
                get;
                set;
            }
            public Boolean Player3Light
            {
                get;
                set;
            }
            public Boolean Player4Light
            {
                get;
                set;
            }

            /// <summary>
            /// Packs the four light selections, with a maximum of 0xF. Example: Player1Light and
            /// Player3Light give 0x1 + 0x4 = 0x5.
            /// </summary>
            public KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy get_AdrioPlayerButtonLightTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioPlayerButtonLightTy();
                retVal.un16AllLight = 0;
                if (this.Player1Light)
                {
                    retVal.un16AllLight = (UInt16)(retVal.un16AllLight + Player1LightFlag);
                }
                if (this.Player2Light)
                {
                    retVal.un16AllLight = (UInt16)(retVal.un16AllLight + Player2LightFlag);
                }
                if (this.Player3Light)
                {
                    retVal.un16AllLight = (UInt16)(retVal.un16AllLight + Player3LightFlag);
                }
                if (this.Player4Light)
                {
                    retVal.un16AllLight = (UInt16)(retVal.un16AllLight + Player4LightFlag);
                }

                return retVal;
            }
        }
        
        // Define the AdrioTicketFeederEvtTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 4)]
        public struct AdrioTicketFeederEvtTy
        {
            /// <summary>
            /// Feeder id and status word, passed together by value to FuncAdrioTicketEvent. Size=4
            /// matches the two 2-byte fields.
            /// </summary>
            public UInt16 un16FeederId;
            public UInt16 un16Status;
        }

        // Define AdrioTicketFeederEvtTy marshaling/unmarshaling
        public class AdrioTicketFeederEvtTy_marshal
        {
            /// <summary>
            /// Empty; the builder below is static.
            /// </summary>
            public AdrioTicketFeederEvtTy_marshal()
            {
            }

            /// <summary>
            /// Returns an all-zero struct with feeder id 0 and status 0.
            /// </summary>
            static public KaboomAdrioFxPlusFourFeedersDll.AdrioTicketFeederEvtTy get_AdrioTicketFeederEvtTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioTicketFeederEvtTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioTicketFeederEvtTy();
                retVal.un16FeederId = 0;
                retVal.un16Status = 0;

                return retVal;
            }
        }
        
        // Define the AdrioRstCoinCounterTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 2)]
        public struct AdrioRstCoinCounterTy
        {
            /// <summary>
            /// Coin-counter selection word for ResetCoinCountAdrio5, two bits per door.
            /// </summary>
            public UInt16 un16AllDoor;
        }

        // Define AdrioRstCoinCounterTy marshaling/unmarshaling
        public class AdrioRstCoinCounterTy_marshal
        {
            /// <summary>
            /// Input i of door d is at bit 2*(d-1) + (i-1). For example, Door3In2 is bit 5 (0x20)
            /// and Door4In2 is bit 7 (0x80).
            /// </summary>
            public const UInt16 Door1In1Flag = 0x1;
            public const UInt16 Door1In2Flag = 0x2;
            public const UInt16 Door2In1Flag = 0x4;
            public const UInt16 Door2In2Flag = 0x8;
            public const UInt16 Door3In1Flag = 0x10;
            public const UInt16 Door3In2Flag = 0x20;
            public const UInt16 Door4In1Flag = 0x40;
            public const UInt16 Door4In2Flag = 0x80;
            
            /// <summary>
            /// All eight inputs start unselected, so an unchanged instance packs to 0.
            /// </summary>
            public AdrioRstCoinCounterTy_marshal()
            {
                this.Door1In1 = false;
                this.Door1In2 = false;
                this.Door2In1 = false;
                this.Door2In2 = false;
                this.Door3In1 = false;
                this.Door3In2 = false;
                this.Door4In1 = false;
                this.Door4In2 = false;
            }
            public Boolean Door1In1 
            { 
                get; 
                set; 
            }
            public Boolean Door1In2
            {
                get;
                set;
            }
            public Boolean Door2In1
            {
                get;
                set;
            }
            public Boolean Door2In2
            {
                get;
                set;
            }
            public Boolean Door3In1
            {
                get;
                set;
            }
            public Boolean Door3In2
            {
                get;
                set;
            }
            public Boolean Door4In1
            {
                get;
                set;
            }
            public Boolean Door4In2
            {
                get;
                set;
            }

            /// <summary>
            /// Packs the eight selections into one word, with a maximum of 0xFF. Example: Door1In1
            /// and Door2In2 give 0x1 + 0x8 = 0x9.
            /// </summary>
            public KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy get_AdrioRstCoinCounterTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy();
                retVal.un16AllDoor = 0;
                if (this.Door1In1)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door1In1Flag);
                }
                if (this.Door1In2)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door1In2Flag);
                }
                if (this.Door2In1)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door2In1Flag);
                }
                if (this.Door2In2)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door2In2Flag);
                }
                if (this.Door3In1)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door3In1Flag);
                }
                if (this.Door3In2)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door3In2Flag);
                }
                if (this.Door4In1)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door4In1Flag);
                }
                if (this.Door4In2)
                {
                    retVal.un16AllDoor = (UInt16)(retVal.un16AllDoor + Door4In2Flag);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Decodes the same word back into eight booleans. Its constants match the marshal class,
        /// so a struct built by get_AdrioRstCoinCounterTy decodes here to the same selections.
        /// </summary>
        public class AdrioRstCoinCounterTy_unmarshal
        {
            public const UInt16 Door1In1Flag = 0x1;
            public const UInt16 Door1In2Flag = 0x2;
            public const UInt16 Door2In1Flag = 0x4;
            public const UInt16 Door2In2Flag = 0x8;
            public const UInt16 Door3In1Flag = 0x10;
            public const UInt16 Door3In2Flag = 0x20;
            public const UInt16 Door4In1Flag = 0x40;
            public const UInt16 Door4In2Flag = 0x80;
            
            /// <summary>
            /// Raw word, copied before the flag tests in the constructor read it.
            /// </summary>
            UInt16 un16AllDoor;

            public readonly bool Door1In1;

            public readonly bool Door1In2;

            public readonly bool Door2In1;

            public readonly bool Door2In2;

            public readonly bool Door3In1;

            public readonly bool Door3In2;

            public readonly bool Door4In1;

            public readonly bool Door4In2;

            public AdrioRstCoinCounterTy_unmarshal(KaboomAdrioFxPlusFourFeedersDll.AdrioRstCoinCounterTy CoinCounter)
            {
                // This must precede the test_flag calls.
                this.un16AllDoor = CoinCounter.un16AllDoor;

                this.Door1In1 = this.test_flag(Door1In1Flag);
                this.Door1In2 = this.test_flag(Door1In2Flag);
                this.Door2In1 = this.test_flag(Door2In1Flag);
                this.Door2In2 = this.test_flag(Door2In2Flag);
                this.Door3In1 = this.test_flag(Door3In1Flag);
                this.Door3In2 = this.test_flag(Door3In2Flag);
                this.Door4In1 = this.test_flag(Door4In1Flag);
                this.Door4In2 = this.test_flag(Door4In2Flag);
            }

            /// <summary>
            /// Single-bit test on the stored word. Bits above 0x80 are ignored.
            /// </summary>
            private bool test_flag(UInt16 flag)
            {
                return ((this.un16AllDoor & flag) == flag);
            }
        }
        
        // Define the AdrioCoinCounterTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 4)]
        public struct AdrioCoinCounterTy
        {
            /// <summary>
            /// Two 16-bit counters, one per coin input. GetCurrentCoinCountAdrio5 fills them for
            /// the door chosen by its un16UserCoinID argument.
            /// </summary>
            public UInt16 un16CoinInput1;
            public UInt16 un16CoinInput2;
        }

        // Define AdrioCoinCounterTy marshaling/unmarshaling
        public class AdrioCoinCounterTy_marshal
        {
            /// <summary>
            /// Empty; the builder below is static.
            /// </summary>
            public AdrioCoinCounterTy_marshal()
            {
            }

            /// <summary>
            /// Returns the zeroed buffer that GetCurrentCoinCountAdrio5 fills by ref.
            /// </summary>
            static public KaboomAdrioFxPlusFourFeedersDll.AdrioCoinCounterTy get_AdrioCoinCounterTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioCoinCounterTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioCoinCounterTy();
                retVal.un16CoinInput1 = 0;
                retVal.un16CoinInput2 = 0;

                return retVal;
            }
        }
        
        // Define the AdrioCoinCounterEvtTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public struct AdrioCoinCounterEvtTy
        {
            /// <summary>
            /// Four AdrioCoinCounterTy members in door order. No Size is given, so sequential
            /// layout places the four 4-byte members back to back for 16 bytes in total.
            /// FuncAdrioCoinEvent receives this whole block by value.
            /// </summary>
            public AdrioCoinCounterTy Door1;
            public AdrioCoinCounterTy Door2;
            public AdrioCoinCounterTy Door3;
            public AdrioCoinCounterTy Door4;
        }

        // Define the AdrioKeypadTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 2)]
        public struct AdrioKeypadTy
        {
            /// <summary>
            /// Keypad word with four key bits. It is embedded as the third member of
            /// AdrioReadInputTy and passed by value to FuncAdrioKeyboardEvent.
            /// </summary>
            public UInt16 un16AllKeys;
        }

        /// <summary>
        /// Decodes the four key bits 0x1 to 0x8 and ignores higher bits. Example: 0x9 gives
        /// KeyEnter and KeyUp true. AdrioReadInputTy_unmarshal reuses this class, so changing these
        /// constants changes both decodings.
        /// </summary>
        public class AdrioKeypadTy_unmarshal
        {
            private const UInt16 KeyEnterFlag = 0x1;
            private const UInt16 KeyDownFlag = 0x2;
            private const UInt16 KeySelFlag = 0x4;
            private const UInt16 KeyUpFlag = 0x8;
                        
            /// <summary>
            /// Raw key word, assigned before the flag tests in the constructor.
            /// </summary>
            UInt16 un16AllKeys;

            public readonly bool KeyEnter;

            public readonly bool KeyDown;

            public readonly bool KeySel;

            public readonly bool KeyUp;

            public AdrioKeypadTy_unmarshal(KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy keypad)
            {
                this.un16AllKeys = keypad.un16AllKeys;

                this.KeyEnter = this.test_flag(KeyEnterFlag);
                this.KeyDown = this.test_flag(KeyDownFlag);
                this.KeySel = this.test_flag(KeySelFlag);
                this.KeyUp = this.test_flag(KeyUpFlag);
            }

            /// <summary>
            /// Same single-bit test as the other decoders, applied to the stored key word.
            /// </summary>
            private bool test_flag(UInt16 flag)
            {
                return ((this.un16AllKeys & flag) == flag);
            }
        }

        // Define the AdrioEventMaskTy
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
            CharSet = System.Runtime.InteropServices.CharSet.Unicode, Size = 2)]
        public struct AdrioEventMaskTy
        {
            /// <summary>
            /// Event mask word used by GetEventMaskAdrio5, SetEventMaskAdrio5 and
            /// ClrEventMaskAdrio5, one bit per event type.
            /// </summary>
            public UInt16 un16EventMask;
        }

        // Define AdrioEventMaskTy marshaling/unmarshaling
        public class AdrioEventMaskTy_marshal
        {
            /// <summary>
            /// The unmarshal class below declares the same four values, and the two sets must stay
            /// equal for a mask to survive a round trip.
            /// </summary>
            public const UInt16 OperatorKeypadEventMaskFlag = 0x1;
            public const UInt16 CoinEventMaskFlag = 0x2;
            public const UInt16 TicketEventMaskFlag = 0x4;
            public const UInt16 UserButtonEventMaskFlag = 0x8;

            /// <summary>
            /// All four events start false, so an unchanged instance packs to 0.
            /// </summary>
            public AdrioEventMaskTy_marshal()
            {
                this.OperatorKeypadEvent = false;
                this.CoinEvent = false;
                this.TicketEvent = false;
                this.UserButtonEvent = false;
            }
            public Boolean OperatorKeypadEvent 
            { 
                get; 
                set; 
            }
            
            public Boolean CoinEvent
            {
                get;
                set;
            }
            
            public Boolean TicketEvent
            {
                get;
                set;
            }
            
            public Boolean UserButtonEvent
            {
                get;
                set;
            }

            /// <summary>
            /// The bits add as an OR. For example, keypad plus user buttons gives 0x1 + 0x8 = 0x9,
            /// and all four give 0xF.
            /// </summary>
            public KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy get_AdrioEventMaskTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy();
                // Start from zero so only the selected events contribute bits.
                retVal.un16EventMask = 0;
                if (this.OperatorKeypadEvent)
                {
                    retVal.un16EventMask = (UInt16)(retVal.un16EventMask + OperatorKeypadEventMaskFlag);
                }
                if (this.CoinEvent)
                {
                    retVal.un16EventMask = (UInt16)(retVal.un16EventMask + CoinEventMaskFlag);
                }
                if (this.TicketEvent)
                {
                    retVal.un16EventMask = (UInt16)(retVal.un16EventMask + TicketEventMaskFlag);
                }
                if (this.UserButtonEvent)
                {
                    retVal.un16EventMask = (UInt16)(retVal.un16EventMask + UserButtonEventMaskFlag);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Decodes a mask read by GetEventMaskAdrio5 into four booleans. An all-zero word, such as
        /// a default struct, gives all false.
        /// </summary>
        public class AdrioEventMaskTy_unmarshal
        {
            public const UInt16 OperatorKeypadEventMaskFlag = 0x1;
            public const UInt16 CoinEventMaskFlag = 0x2;
            public const UInt16 TicketEventMaskFlag = 0x4;
            public const UInt16 UserButtonEventMaskFlag = 0x8;
            
            /// <summary>
            /// Raw mask, stored before the flag tests read it.
            /// </summary>
            UInt16 un16EventMask;

            public readonly bool OperatorKeypadEvent;

            public readonly bool CoinEvent;

            public readonly bool TicketEvent;

            public readonly bool UserButtonEvent;

            public AdrioEventMaskTy_unmarshal(KaboomAdrioFxPlusFourFeedersDll.AdrioEventMaskTy EventMask)
            {
                this.un16EventMask = EventMask.un16EventMask;

                this.OperatorKeypadEvent = this.test_flag(OperatorKeypadEventMaskFlag);
                this.CoinEvent = this.test_flag(CoinEventMaskFlag);
                this.TicketEvent = this.test_flag(TicketEventMaskFlag);
                this.UserButtonEvent = this.test_flag(UserButtonEventMaskFlag);
            }

            private bool test_flag(UInt16 flag)
            {
                return ((this.un16EventMask & flag) == flag);
            }
        }

        // Define the AdrioReadInputTy
        public struct AdrioReadInputTy
        {
            /// <summary>
            /// Three 2-byte words in this order: player buttons, then optical and coin inputs, then
            /// keypad. C# structs default to sequential layout, so the fields stay in declared
            /// order for 6 bytes in total.
            /// </summary>
            public AdrioReadInputTy_sButton sButton;
            public AdrioReadInputTy_sTicket_Coin sTicket_Coin;
            public AdrioKeypadTy sKey;
        }

        public struct AdrioReadInputTy_sButton
        {
            /// <summary>
            /// Player button bits, two per player, in the same positions as AdrioPlayerButtonTy.
            /// </summary>
            public UInt16 un16AllBits;
        }

        public struct AdrioReadInputTy_sTicket_Coin
        {
            /// <summary>
            /// The opto bits 0x1 to 0x8 and the coin bits 0x10 to 0x800 share this one word.
            /// </summary>
            public UInt16 un16AllBits;
        }

        // Define AdrioReadInputTy marshaling/unmarshaling
        public class AdrioReadInputTy_marshal
        {
            /// <summary>
            /// Empty; the builder below is static.
            /// </summary>
            public AdrioReadInputTy_marshal()
            {
            }

            /// <summary>
            /// Builds the all-zero buffer that GetReadInputAdrio5 fills by ref. Each member is
            /// created with its word at 0 and then assigned, so all three words start at 0.
            /// </summary>
            static public KaboomAdrioFxPlusFourFeedersDll.AdrioReadInputTy get_AdrioReadInputTy()
            {
                KaboomAdrioFxPlusFourFeedersDll.AdrioReadInputTy retVal = new KaboomAdrioFxPlusFourFeedersDll.AdrioReadInputTy();
                KaboomAdrioFxPlusFourFeedersDll.AdrioReadInputTy_sButton read_inputButton = new AdrioReadInputTy_sButton();
                read_inputButton.un16AllBits = 0;
                KaboomAdrioFxPlusFourFeedersDll.AdrioReadInputTy_sTicket_Coin read_inputTicket_Coin = new AdrioReadInputTy_sTicket_Coin();
                read_inputTicket_Coin.un16AllBits = 0;
                KaboomAdrioFxPlusFourFeedersDll.AdrioKeypadTy read_inputKey = new AdrioKeypadTy();
                read_inputKey.un16AllKeys = 0;

                retVal.sButton = read_inputButton;
                retVal.sTicket_Coin = read_inputTicket_Coin;
                retVal.sKey = read_inputKey;

                return retVal;
            }
        }

        /// <summary>
        /// Decodes a filled AdrioReadInputTy into 24 booleans: 8 player buttons, 4 opto inputs, 8
        /// door coin inputs and 4 keys.
        /// </summary>
        public class AdrioReadInputTy_unmarshal
        {
            /// <summary>
            /// These button constants are tested only against the sButton word.
            /// </summary>
            public const UInt16 Player1B1Flag = 0x1;
            public const UInt16 Player1B2Flag = 0x2;
            public const UInt16 Player2B1Flag = 0x4;
            public const UInt16 Player2B2Flag = 0x8;
            public const UInt16 Player3B1Flag = 0x10;
            public const UInt16 Player3B2Flag = 0x20;
            public const UInt16 Player4B1Flag = 0x40;
            public const UInt16 Player4B2Flag = 0x80;

            UInt16 un16sButtonAllBits;

            /// <summary>
            /// The opto and coin constants are tested only against sTicket_Coin. Opto1Flag equals
            /// Player1B1Flag (both 0x1), and that holds only because they are applied to different
            /// words, which is why test_flag takes the word as a parameter.
            /// </summary>
            public const UInt16 Opto1Flag = 0x1;
            public const UInt16 Opto2Flag = 0x2;
            public const UInt16 Opto3Flag = 0x4;
            public const UInt16 Opto4Flag = 0x8;
            /// <summary>
            /// Coin input i of door d is at bit 4 + 2*(d-1) + (i-1). For example, Door2Coin1 is bit
            /// 6 (0x40) and Door4Coin2 is bit 11 (0x800).
            /// </summary>
            public const UInt16 Door1Coin1Flag = 0x10;
            public const UInt16 Door1Coin2Flag = 0x20;
            public const UInt16 Door2Coin1Flag = 0x40;
            public const UInt16 Door2Coin2Flag = 0x80;
            public const UInt16 Door3Coin1Flag = 0x100;
            public const UInt16 Door3Coin2Flag = 0x200;
            public const UInt16 Door4Coin1Flag = 0x400;
            public const UInt16 Door4Coin2Flag = 0x800;

            
            UInt16 un16sTickey_CoinAllBits;

            public readonly bool Player1B1;

            public readonly bool Player1B2;

            public readonly bool Player2B1;

            public readonly bool Player2B2;

            public readonly bool Player3B1;

            public readonly bool Player3B2;

            public readonly bool Player4B1;

            public readonly bool Player4B2;

            public readonly bool Opto1;

            public readonly bool Opto2;

            public readonly bool Opto3;

            public readonly bool Opto4;

            public readonly bool Door1Coin1;

            public readonly bool Door1Coin2;

            public readonly bool Door2Coin1;

            public readonly bool Door2Coin2;

            public readonly bool Door3Coin1;

            public readonly bool Door3Coin2;

            public readonly bool Door4Coin1;

            public readonly bool Door4Coin2;

            public readonly bool KeyEnter;

            public readonly bool KeyDown;

            public readonly bool KeySel;

            public readonly bool KeyUp;

            public AdrioReadInputTy_unmarshal(KaboomAdrioFxPlusFourFeedersDll.AdrioReadInputTy readInput)
            {
                // Both raw words are stored first so the tests below can read them through the
                // fields.
                this.un16sButtonAllBits = readInput.sButton.un16AllBits;
                this.un16sTickey_CoinAllBits = readInput.sTicket_Coin.un16AllBits;
                // Keys are decoded by AdrioKeypadTy_unmarshal, so their bit positions are defined
                // in one place. Its four results are copied at the end of this constructor.
                AdrioKeypadTy_unmarshal keypad = new AdrioKeypadTy_unmarshal(readInput.sKey);

                this.Player1B1 = this.test_flag(this.un16sButtonAllBits, Player1B1Flag);
                this.Player1B2 = this.test_flag(this.un16sButtonAllBits, Player1B2Flag);
                this.Player2B1 = this.test_flag(this.un16sButtonAllBits, Player2B1Flag);
                this.Player2B2 = this.test_flag(this.un16sButtonAllBits, Player2B2Flag);
                this.Player3B1 = this.test_flag(this.un16sButtonAllBits, Player3B1Flag);
                this.Player3B2 = this.test_flag(this.un16sButtonAllBits, Player3B2Flag);
                this.Player4B1 = this.test_flag(this.un16sButtonAllBits, Player4B1Flag);
                this.Player4B2 = this.test_flag(this.un16sButtonAllBits, Player4B2Flag);

                // Example: sTicket_Coin = 0x0011 sets Opto1 (0x1) and Door1Coin1 (0x10), and every
                // other opto and coin field stays false.
                this.Opto1 = this.test_flag(this.un16sTickey_CoinAllBits, Opto1Flag);
                this.Opto2 = this.test_flag(this.un16sTickey_CoinAllBits, Opto2Flag);
                this.Opto3 = this.test_flag(this.un16sTickey_CoinAllBits, Opto3Flag);
                this.Opto4 = this.test_flag(this.un16sTickey_CoinAllBits, Opto4Flag);

                this.Door1Coin1 = this.test_flag(this.un16sTickey_CoinAllBits, Door1Coin1Flag);
                this.Door1Coin2 = this.test_flag(this.un16sTickey_CoinAllBits, Door1Coin2Flag);
                this.Door2Coin1 = this.test_flag(this.un16sTickey_CoinAllBits, Door2Coin1Flag);
                this.Door2Coin2 = this.test_flag(this.un16sTickey_CoinAllBits, Door2Coin2Flag);
                this.Door3Coin1 = this.test_flag(this.un16sTickey_CoinAllBits, Door3Coin1Flag);
                this.Door3Coin2 = this.test_flag(this.un16sTickey_CoinAllBits, Door3Coin2Flag);
                this.Door4Coin1 = this.test_flag(this.un16sTickey_CoinAllBits, Door4Coin1Flag);
                this.Door4Coin2 = this.test_flag(this.un16sTickey_CoinAllBits, Door4Coin2Flag);

                this.KeyEnter = keypad.KeyEnter;
                this.KeyDown = keypad.KeyDown;
                this.KeySel = keypad.KeySel;
                this.KeyUp = keypad.KeyUp;
            }

            /// <summary>
            /// Unlike the other test_flag methods, this one takes the word as a parameter because
            /// this class decodes two separate words.
            /// </summary>
            private bool test_flag(UInt16 bitfield, UInt16 flag)
            {
                return ((bitfield & flag) == flag);
            }
        }
        #endregion

        #region Delegates and Events Definition

        /// <summary>
        /// Callbacks are declared Cdecl to match the imports. When one is passed to InitLib, the
        /// marshaller gives native code a function pointer tied to that delegate instance. The
        /// caller must keep the instance referenced, for example in a field, for as long as the
        /// library may call it, because a delegate reachable only from native code can be garbage
        /// collected.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void FuncAdrioKeyboardEvent(AdrioKeypadTy KeypadEvent);

        /// <summary>
        /// Receives all four door counters as one 16-byte AdrioCoinCounterEvtTy, copied by value.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void FuncAdrioCoinEvent(AdrioCoinCounterEvtTy CoinCounterEvent);

        /// <summary>
        /// Receives the feeder id and status word by value.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void FuncAdrioTicketEvent(AdrioTicketFeederEvtTy TicketFeederEvent);

        /// <summary>
        /// Receives the button bit word by value. The public constants in
        /// AdrioPlayerButtonTy_marshal give the bit for each player and button.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate void FuncAdrioPlayerButtonEvent(AdrioPlayerButtonTy PlayerButtonEvent);

        #endregion

        #region Methods prototypes Definition

        /** Function that returns if a target version error has occured.
          * Parameter:
          * 		out pTargetVersion: target version.
          * Return Value:
          * 		Return true if a target version error has been detected.
        **/
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern bool GetInvalidTargetVersion(ref AdrioTargetVersionTy pTargetVersion);

        /** Function to obtain the ticket count for a specific feeder.
         * Parameters:
         * 		[in] un16FeederId: feeder id (from 1 to 4)
         * 		[out] TicketToFeedCount: feeder information.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR GetTicketFeederCountToFeedAdrio5(
            UInt16 un16FeederId, ref AdrioTicketToFeedTy pTicketToFeed);

        /** Function to manage the amount of ticket to put into the feeder.
         * Parameter:
         * 		[in] TicketToFeedCount: feeder information.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR SetTicketFeederCountToFeedAdrio5(
            AdrioTicketToFeedTy TicketToFeedCount);

        /** Function to obtain the feeded ticket count.
         * Parameter:
         * 		[out] pFeededTicket: count of feeded ticket.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR GetTicketFeederCountAdrio5(ref AdrioFeededTicketTy pFeededTicket);

        /** Function to reset some feeder count.
         *	Parameter:
         * 		[in] RstTicketFeederCount: selection of feeder to reset.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR ResetTicketFeederAdrio5(AdrioRstTicketFeederCntTy RstTicketFeederCount);

        /** Function to reset some feeder count.
         *	Parameter:
         * 		[in] RstTicketFeederCount: selection of feeder to reset.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR ResetTicketFeederAdrio5(UInt16 RstTicketFeederCount);

        /** Function to obtain the current external coin count.
         * Parameters:
         * 		[in] un16UserCoinID: "Door" coin counter id.
         * 		[out] CoinCounter: coin counter response
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR GetCurrentCoinCountAdrio5(
            UInt16 un16UserCoinID, ref AdrioCoinCounterTy pCoinCounter);

        /** Function to reset one or more coin counter.
         * Parameter:
         * 		[in] CoinCounter: coin counter response selection
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR ResetCoinCountAdrio5(
            AdrioRstCoinCounterTy RstCoinCounter);

        /** Function to obtain all the sensors and inputs devices.
         * Parameter:
         * 		[out] pReadInput: reading sensors states.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR GetReadInputAdrio5(ref AdrioReadInputTy pReadInput);

        /** Function to obtain back the target firmware version.
         * Parameter:
         * 		[out] pTargetVersion: target version.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR GetTargetVersion(ref AdrioTargetVersionTy pTargetVersion);

        /** Function to reset the target.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR ResetTarget();

        /** Function to manage the unmasking of the different reading events.
         * Parameter:
         * 		[out] pEventMask: mask of unmasking events flags.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR GetEventMaskAdrio5(ref AdrioEventMaskTy pEventMask);

        /** Function to manage the unmasking of the different reading events.
         * Parameter:
         * 		[in] EventMask: mask of unmasking events selection.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR SetEventMaskAdrio5(AdrioEventMaskTy EventMask);

        /** Function to manage the unmasking of the different reading events.
         * Parameter:
         * 		[in] EventMask: mask of unmasking events selection.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR ClrEventMaskAdrio5(AdrioEventMaskTy EventMask);

        /** Function to reset a specific player button count.
         * Parameter:
         * 		[in] PlayerButton: player button selection.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR ResetPlayerButtonCount(AdrioPlayerButtonTy PlayerButton);

        /** Function to obtain the current status of the player buttons.
         * Parameter:
         * 		[out] pPlayerButtonInfo: player buttons inforamtion.
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR GetPlayerButtonStatus(ref AdrioPlayerButtonInfoTy pPlayerButtonInfo);

        /** Function to activate the different player buttons.
         * Parameter:
         * 		[in] PlayerButtonLight: player buttons lights selection
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR SetPlayerButtonLight(AdrioPlayerButtonLightTy PlayerButtonLight);

        /** Function to desactivate the different player buttons.
         * Parameter:
         * 		[in] PlayerButtonLight: player buttons lights selection
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
        */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR ClrPlayerButtonLight( AdrioPlayerButtonLightTy PlayerButtonLight );

        /** Function to initialize the dll communication and data.
         * Parameters:
         * 		[in] nSerialPort: serial port to use
         * 		[in] pFctKeyboardCallBack: function pointer to the keyboard event callback
         * 		[in] pFctCoinCallBack: function pointer to the coin event callback
         * 		[in] pFctTicketCallBack: function pointer to the ticket event callback
         * 		[in] pFctPlayerButtonCallBack: function pointer to the player button event callback
         * Return Value: DLL error (@see KABOOM_DLL_ERROR)
         */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern KABOOM_DLL_ERROR InitLib(Int32 nSerialPort, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] FuncAdrioKeyboardEvent pFctKeyboardCallBack,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] FuncAdrioCoinEvent pFctCoinCallBack,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] FuncAdrioTicketEvent pFctTicketCallBack,
                [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.FunctionPtr)] FuncAdrioPlayerButtonEvent pFctPlayerButtonCallBack);

        /** Function to Closes the Lib instance.
         * Return Value: none
         */
        [System.Runtime.InteropServices.DllImport(DLL_PATH,
            ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode,
            CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void CloseLib();
        #endregion
    }
}
