  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  namespace LedControllerLib
  {
      public class LedProtocolTypes
      {
          #region Structures
          public struct RgbCtrlHeaderTy
          {
              public byte un8SourceId;    // Communication Source Identifier: 0 => HOST, 1 => Target
              public byte un8Cmd;         // Communication Command
              public Int16 un16PayloadLength;    // Length of the payload in bytes
          }

          public struct RgbStripInfoTy
          {
              public byte un8StripIdx;
              public Int16 un16NbOfLed;
              public PixelTy[] un8Pixel; // R,G,B
          }

          public struct RgbCtrlIncomingPayloadTy
          {
              public PassThruCmdTy PassThruCmd;
          }
          #endregion
          public struct PassThruCmdTy
          {
              public RgbStripInfoTy[] RgbStripInfo;
          }

          public struct PixelTy
          {
              public byte un8Red;     // Red Led Value
              public byte un8Grn;     // Green Led Value
              public byte un8Blue;    // Blue Led Value
          }

          public struct RgbCtrlRxComMsgTy
          {
              public RgbCtrlHeaderTy Header;               // Message header
              public RgbCtrlIncomingPayloadTy Payload;     // Message Payload
          }

          public struct RgbCtrlTargetInfoTy
          {
              public byte un8FW_Version;        // Firmware main Version
              public byte un8FW_SubVersion;     // Firmware Subversion
              public byte un8HW_Version;        // Hardware main Version
              public byte un8HW_SubVersion;     // Hardware Subversion
              public byte un8NbOfChannel;       // Nb of RGB Channel
              public Int16 un16NbOfPixelPerChannel; // The maximum number of Pixel that can be controlled on each channel
          }

          /// <summary>
          /// Each value goes out as the header command byte, so reordering or inserting members
          /// changes what the board receives.
          /// </summary>
          public enum eRGB_COM_CMD : byte
          {
              eUNSUPPORTED_CMD = 0,
              eGET_TARGET_INFO,    // Command to know the RGB Controller Target INFO
              ePASS_THRU_CMD,  // Command to send pass thru RGB information
              eINVALID_PARAM,
              eRECEIVE_BUFFER_OVERFLOW,
              eRGB_COM_CMD_COUNT
          }

          public enum eRGB_CHANNEL
          {
              eRGB_CH1 = 0,
              eRGB_CH2,
              eRGB_CH3,
              eRGB_CH4,


              // This should always be the last one of the lists
              NB_OF_RGB_CH
          }
          /// <summary>
          /// Holds no strips and a zero length; callers set both before marshalling.
          /// </summary>
          public static RgbCtrlRxComMsgTy InitRGBPacket()
          {

              RgbCtrlHeaderTy header;
              header.un8SourceId = 0;
              header.un8Cmd = (byte)eRGB_COM_CMD.ePASS_THRU_CMD;
              header.un16PayloadLength = 0;

              PassThruCmdTy pass_thru_cmd;
              pass_thru_cmd.RgbStripInfo = new RgbStripInfoTy[0];

              RgbCtrlIncomingPayloadTy payload;
              payload.PassThruCmd = pass_thru_cmd;

              RgbCtrlRxComMsgTy rgb_packet;

              rgb_packet.Header = header;
              rgb_packet.Payload = payload;
              return rgb_packet;
          }


          /// <summary>
          /// Frame is DLE, then the escaped header and strips, then the escaped checksum. The
          /// checksum is DLE XORed with every unescaped data byte. With DLE 0xFE and data 00 02,
          /// the checksum is 0xFC and the frame is FE 00 02 FC.
          /// </summary>
          public static byte[] Marshal_RgbCtrlRxComMsgTy(LedProtocolTypes.RgbCtrlRxComMsgTy msg, byte dle = 0xFE)
          {
              List<byte> data_buffer = new List<byte>();
              data_buffer.Add(msg.Header.un8SourceId);
              data_buffer.Add(msg.Header.un8Cmd);
              // BitConverter uses machine byte order, so the length goes low byte first on
              // little-endian hosts.
              data_buffer.AddRange(BitConverter.GetBytes(msg.Header.un16PayloadLength));

              foreach (LedProtocolTypes.RgbStripInfoTy ch in msg.Payload.PassThruCmd.RgbStripInfo)
              {
                  data_buffer.Add(ch.un8StripIdx);
                  // The count is sent as stored and is not compared with the pixel array length.
                  data_buffer.AddRange(BitConverter.GetBytes(ch.un16NbOfLed));
                  foreach (LedProtocolTypes.PixelTy rgb in ch.un8Pixel)
                  {
                      data_buffer.Add(rgb.un8Red);
                      data_buffer.Add(rgb.un8Grn);
                      data_buffer.Add(rgb.un8Blue);
                  }
              }

              // Do DLE and CKSUM
              List<byte> cmd_buf = new List<byte>();

              // Stat the sequence with DLE
              cmd_buf.Add(dle);
              // Seeding with DLE puts the leading DLE into the checksum, although that DLE is
              // never doubled.
              byte cksum = dle;

              // Calculate the CKSUM and DLE each uint8 if its equal to DLE value
              foreach (byte val in data_buffer)
              {
                  cksum = (byte)(cksum ^ val);
                  cmd_buf.Add(val);
                  // A data byte equal to DLE is sent twice so it cannot be mistaken for a frame
                  // start; the checksum counts it once.
                  if (val == dle)
                  {
                      cmd_buf.Add(dle);
                  }
              }

              cmd_buf.Add(cksum);
              if (cksum == dle)
              {
                  cmd_buf.Add(dle);
              }

              return cmd_buf.ToArray();
          }
          /// <summary>
          /// Builds strips 0 to nb_strips-1, each with one dim pixel (10,10,10); a negative count
          /// throws when the array is allocated.
          /// </summary>
          public static RgbStripInfoTy[] InitRGBStrip(int nb_strips)
          {
              PixelTy rgb;
              rgb.un8Red = 10;
              rgb.un8Grn = 10;
              rgb.un8Blue = 10;

              RgbStripInfoTy[] ch = new RgbStripInfoTy[nb_strips];
              for (int i = 0; i < nb_strips; i++)
              {
                  RgbStripInfoTy strip;
                  strip = new RgbStripInfoTy();
                  strip.un8StripIdx = (byte)i;
                  strip.un16NbOfLed = 1;
                  strip.un8Pixel = new PixelTy[] { rgb };
                  ch[i] = strip;
              }
              return ch;
          }
      }
  }
