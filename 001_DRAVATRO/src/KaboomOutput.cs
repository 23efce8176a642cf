using System;

/// <summary>
/// Output selections of the Plus boards. Each value is passed to the board libraries as a UInt16.
/// </summary>
public class KaboomOutput
{
    /// <summary>
    /// Lamp and relay outputs, one bit each. For example, (Output)0xFF00 selects outputs 9 to 16.
    /// </summary>
    [Flags]
    public enum Output : ushort
    {
        OUTPUT_1 = 0x0001,
        OUTPUT_2 = 0x0002,
        OUTPUT_3 = 0x0004,
        OUTPUT_4 = 0x0008,
        OUTPUT_5 = 0x0010,
        OUTPUT_6 = 0x0020,
        OUTPUT_7 = 0x0040,
        OUTPUT_8 = 0x0080,
        OUTPUT_9 = 0x0100,
        OUTPUT_10 = 0x0200,
        OUTPUT_11 = 0x0400,
        OUTPUT_12 = 0x0800,
        OUTPUT_13 = 0x1000,
        OUTPUT_14 = 0x2000,
        OUTPUT_15 = 0x4000,
        OUTPUT_16 = 0x8000
    }

    /// <summary>
    /// Prize slots, numbered from 1. The object events report the slot with the same number; slot
    /// 0 is the "nothing detected" report of the prize timeout.
    /// </summary>
    public enum OutputPrize : ushort
    {
        PRIZE_1 = 1,
        PRIZE_2 = 2,
        PRIZE_3 = 3,
        PRIZE_4 = 4
    }

    /// <summary>
    /// Extended outputs, one bit each, pulsed to step a mechanical counter.
    /// </summary>
    [Flags]
    public enum OutputExtended : ushort
    {
        EXTENDED_OUTPUT_1 = 0x0001,
        EXTENDED_OUTPUT_2 = 0x0002,
        EXTENDED_OUTPUT_3 = 0x0004,
        EXTENDED_OUTPUT_4 = 0x0008
    }

    /// <summary>
    /// Player button lights of the four-feeder board, in the bit order of its library.
    /// </summary>
    [Flags]
    public enum OutputPlayerLight : ushort
    {
        PLAYER_1_LIGHT = 0x0001,
        PLAYER_2_LIGHT = 0x0002,
        PLAYER_3_LIGHT = 0x0004,
        PLAYER_4_LIGHT = 0x0008
    }
}
