// LedController against the LED board stand-in (stubs/ledboard) on a pseudo-terminal; the board prints what it decoded.
using System;
using System.Linq;
using LedControllerLib;
using Xunit;
using static LedControllerLib.LedProtocolTypes;

namespace DRAVATRO.Tests
{
    /// <summary>
    /// There is no shared scene here. Each test starts its own board process, and the using
    /// declarations dispose the controller before the board, in reverse order of declaration.
    /// </summary>
    public class LedControllerTests
    {
        static PixelTy Px(byte i_R, byte i_G, byte i_B) => new PixelTy { un8Red = i_R, un8Grn = i_G, un8Blue = i_B };

        // The line the board prints for one decoded strip.
        static string StripLine(int i_Index, PixelTy[] i_Pixels) =>
            $"strip {i_Index}: {i_Pixels.Length} LEDs: " + string.Join(" ", i_Pixels.Select(p => $"({p.un8Red},{p.un8Grn},{p.un8Blue})"));

        [Fact]
        public void SingleChannel_BoardDecodesTheSentPixels()
        {
            using var l_Board = new LedBoardProcess();
            using var l_Led = new LedController(l_Board.Port, 2);
            PixelTy[] l_Pixels = { Px(255, 0, 0), Px(0, 128, 0), Px(1, 2, 3) };
            l_Led.SendPassThruSingleChannel(1, l_Pixels);
            Assert.True(l_Board.WaitForLine(StripLine(1, l_Pixels)), l_Board.Output);
        }

        [Fact]
        public void MultiChannel_BoardDecodesEachStrip()
        {
            using var l_Board = new LedBoardProcess();
            using var l_Led = new LedController(l_Board.Port, 3);
            // The strips go to indices 0 and 2, so the board must place each strip by its own
            // index, not by its position in the array.
            PixelTy[] l_A = { Px(9, 8, 7), Px(6, 5, 4) }, l_B = { Px(0, 0, 255), Px(0, 255, 255), Px(40, 50, 60) };
            l_Led.SendPassThruMultiChannel(new[]
            {
                new RgbStripInfoTy { un8StripIdx = 0, un16NbOfLed = 2, un8Pixel = l_A },
                new RgbStripInfoTy { un8StripIdx = 2, un16NbOfLed = 3, un8Pixel = l_B },
            });
            // Both lines must appear. Because && stops at the first miss, strip 2 is not waited
            // for if strip 0 never shows. The board's output becomes the failure message.
            Assert.True(l_Board.WaitForLine(StripLine(0, l_A)) && l_Board.WaitForLine(StripLine(2, l_B)), l_Board.Output);
        }

        [Fact]
        public void PixelBytesEqualToDle_AreEscapedAndArriveIntact()
        {
            using var l_Board = new LedBoardProcess();
            using var l_Led = new LedController(l_Board.Port);
            PixelTy[] l_Pixels = { Px(0xFE, 0xFE, 0x05) };  // on channel 0 the checksum is 0xFE too
            // The board's line must show (254,254,5), so any escaping on the way must be undone
            // byte for byte.
            l_Led.SendPassThruSingleChannel(0, l_Pixels);
            Assert.True(l_Board.WaitForLine(StripLine(0, l_Pixels)), l_Board.Output);
        }

        [Fact]
        public void MoreThan1600Pixels_ThrowsArgumentOutOfRange()
        {
            using var l_Board = new LedBoardProcess();
            using var l_Led = new LedController(l_Board.Port);
            // 1601 is one more than the 1600 allowed. The array's elements are default pixels, so
            // only its length matters.
            Assert.Throws<ArgumentOutOfRangeException>(() => l_Led.SendPassThruSingleChannel(0, new PixelTy[1601]));
        }

        [Fact]
        public void PortThatNeverAnswers_ConstructorThrowsTimeout()
        {
            // The board is started silent and never answers, so the controller's constructor
            // itself must give up with a TimeoutException.
            using var l_Board = new LedBoardProcess(i_Silent: true);
            Assert.Throws<TimeoutException>(() => new LedController(l_Board.Port));
        }
    }
}
