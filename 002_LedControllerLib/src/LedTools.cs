/*
 * Sends LED pixel data to a controller board over a serial port. SerialProtocol opens the port in
 * its constructor and offers a raw write and a write-then-read exchange. AlribexProtocol builds
 * pass-thru packets with LedProtocolTypes, sets their payload length and marshals them before each
 * exchange. LedController wraps this for one strip or several. Constructing any of these
 * immediately sends a packet lighting one pixel per strip, and closes the port again if that
 * exchange throws.
 */
using System;
using System.IO.Ports;

namespace LedControllerLib
{
   public class SerialProtocol : IDisposable
    {
        SerialPort _ComPort;
        public SerialProtocol(string port)
        {
            _ComPort= new SerialPort(port);
            _ComPort.Open();
        }

        public bool WriteCommand(byte[] cmd, bool verbose = true)
        {
            try
            {
                _ComPort.Write(cmd, 0, cmd.Length);
                return true;
            }
            catch (Exception ex)
            {
                // With verbose set the exception propagates to the caller; otherwise the failure
                // is reported only as false.
                if(verbose)
                    throw ex;
                return false;
            }
        }

        /// <summary>
        /// Sets the timeout, writes cmd, then reads up to chartoread bytes into resp; the byte
        /// count that Read returns is not passed on to the caller.
        /// </summary>
        public bool ReadCommand(byte[] resp, byte[] cmd, int chartoread, int timeout, bool verbose = true)
        {
            try
            {
               _ComPort.ReadTimeout = timeout;
                _ComPort.Write(cmd, 0, cmd.Length);
                _ComPort.Read(resp, 0, chartoread);
               
                return true;
            }
            catch (Exception ex)
            {
                if(verbose)
                    throw ex;
                return false;
            }
        }

        public void Close()
        {
            _ComPort.Close();
        }
        #region IDisposable Members
        public void Dispose()
        {
            Close();
        }
        #endregion
    }

   /// <summary>
   /// Class to control the RGB Control Target (RGB8x8 Avnet board)
   /// <remarks> Acces through the onboard USB-To-Serial converter</remarks>
   /// </summary>
   public class AlribexProtocol : SerialProtocol
   {
       public AlribexProtocol(string port, int nb_strips)
           : base(port)
        {
                try
                {
                    // Create an initial pass thru packet lighting one pixel on each strip
                    LedProtocolTypes.RgbCtrlRxComMsgTy info_packet = LedProtocolTypes.InitRGBPacket();
                    info_packet.Payload.PassThruCmd.RgbStripInfo = LedProtocolTypes.InitRGBStrip(nb_strips);
                    info_packet.Header.un16PayloadLength = GetPayloadLength(info_packet.Payload);
                    ReadCommand(info_packet);
                }
                catch (Exception ex)
                {
                    Close();
                    throw ex;
                }
        }

       /// <summary>
       /// Each strip adds 3 bytes (the index byte plus the 2-byte LED count) and 3 per LED, as in
       /// Marshal_RgbCtrlRxComMsgTy; header bytes are not counted. For example, two strips of one
       /// LED each give 2 × (3 + 3) = 12.
       /// </summary>
       protected Int16 GetPayloadLength(LedProtocolTypes.RgbCtrlIncomingPayloadTy payload)
       {
           Int16 payload_length=0;
           foreach (LedProtocolTypes.RgbStripInfoTy rgb_strip in payload.PassThruCmd.RgbStripInfo)
           {
               payload_length += (Int16)(3 + rgb_strip.un16NbOfLed * 3);
           }
           return payload_length;
       }

       /// <summary>
       /// Uses the default DLE and waits up to 1000 ms for a reply of at most 255 bytes; verbose is
       /// true, so serial errors surface as exceptions.
       /// </summary>
       public bool ReadCommand(LedProtocolTypes.RgbCtrlRxComMsgTy msg)
       {
           byte[] cmd = LedProtocolTypes.Marshal_RgbCtrlRxComMsgTy(msg);
           byte[] resp = new byte[255]; // Arbitrary size
           return ReadCommand(resp, cmd, resp.Length, 1000, true);
       }
   }


   public class LedController : AlribexProtocol
   {
       public LedController (string ComPort, int channels = 1):base(ComPort, channels)
       {
       }

       public void SendPassThruSingleChannel(int channel, LedProtocolTypes.PixelTy[] pixels)
       {
           // At 1600 pixels the payload length is 3 + 1600 × 3 = 4803, which fits in Int16.
           if (pixels.Length > 1600)
               throw new ArgumentOutOfRangeException("pixels", "Max value is 1600");

            LedProtocolTypes.RgbCtrlRxComMsgTy info_packet = LedProtocolTypes.InitRGBPacket();
            // Only the one-strip shape is kept: index, count and pixels are overwritten below.
            info_packet.Payload.PassThruCmd.RgbStripInfo = LedProtocolTypes.InitRGBStrip(1);
            info_packet.Payload.PassThruCmd.RgbStripInfo[0].un16NbOfLed = (Int16)pixels.Length;
            info_packet.Payload.PassThruCmd.RgbStripInfo[0].un8StripIdx = (byte)channel;
            info_packet.Payload.PassThruCmd.RgbStripInfo[0].un8Pixel = pixels;
            info_packet.Header.un16PayloadLength = GetPayloadLength(info_packet.Payload);
            ReadCommand(info_packet);
       }

       /// <summary>
       /// Each strip's un16NbOfLed should match its pixel array, because the length comes from the
       /// counts while marshalling writes every pixel in the array.
       /// </summary>
       public void SendPassThruMultiChannel(LedProtocolTypes.RgbStripInfoTy[] channels)
       {
           LedProtocolTypes.RgbCtrlRxComMsgTy info_packet = LedProtocolTypes.InitRGBPacket();
           info_packet.Payload.PassThruCmd.RgbStripInfo = channels;
           info_packet.Header.un16PayloadLength = GetPayloadLength(info_packet.Payload);
           ReadCommand(info_packet);
       }
   }
}
