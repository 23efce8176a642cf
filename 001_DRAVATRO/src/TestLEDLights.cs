/*
 * Runs an LED controller test pattern. At start it opens the first port from
 * LEDManager.GetPortNames whose controller constructs without throwing. It then builds one
 * 100-pixel frame per channel as red, green, blue and white ramps that rise over the first 50
 * pixels and mirror back down. In each Update, every channel's timer advances; once it passes its
 * threshold, that channel's frame rotates by one pixel and is sent. On destroy, all four channels
 * get a default-filled frame and the controller is closed. If no port opens, Update and OnDestroy
 * do nothing.
 */
using UnityEngine;
using System;
using System.IO.Ports;
using System.Collections.Generic;

using LedControllerLib;
using static LedControllerLib.LedProtocolTypes;

public class TestLEDLights : MonoBehaviour
{
    LedController mo_LEDController;
    /// <summary>
    /// The LED controller's port, read as LEDManager reads its own (LEDManager.GetPortNames).
    /// </summary>
    [SerializeField]
    private string m_PortName = string.Empty;
    const int msi_CHANNELCOUNT = 4;
    const int msi_FRAMESIZE = 100;
    /// <summary>
    /// Scales ramp brightness to a tenth: the highest ramp step, x = 196, gives a byte of 19.
    /// </summary>
    const float mf_ATTENUATION = 0.1f;
    List<PixelTy[]> m_ColorPaletteList;
    float[] mfp_TimerTable = new float[msi_CHANNELCOUNT];
    /// <summary>
    /// Per-channel rate in shifts per second; Update compares against its reciprocal, so 60 means a
    /// shift after about 1/60 s, and at most one shift per frame.
    /// </summary>
    float[] mfp_MaxTimerTable = new float[msi_CHANNELCOUNT] { 60f, 60f, 60f, 60f };

    /// <summary>
    /// Holds the pixel that wraps from the end of a frame back to its start during rotation.
    /// </summary>
    PixelTy oTempLED = new PixelTy();
    // Use this for initialization
    void Start()
    {
        UnityEngine.Debug.Log("==> LED: Start <==");
        string[] ports = LEDManager.GetPortNames(m_PortName);
        foreach (string port in ports)
        {
            try
            {
                // A searched port has the Windows device-path prefix, so port names such as COM10
                // open as well. A port that throws here is skipped.
                mo_LEDController = new LedController(port, msi_CHANNELCOUNT);
            }
            catch (Exception)
            {
                // Keeps the field null if every port fails, which makes Update and OnDestroy skip
                // all work.
                mo_LEDController = null;
                continue;
            }

            // gen algo
            byte step = 4;
            byte x = 0;

            // The palette is built only after a port opens, so Update never reads it without a
            // controller.
            m_ColorPaletteList = new List<PixelTy[]>();
            for (int i = 0; i < msi_CHANNELCOUNT; i++)
            {
                m_ColorPaletteList.Add(new PixelTy[msi_FRAMESIZE]);
            }
            for (int i = 0; i < 50; i++)
            {
                // x rises by 4 per pixel, e.g. at i = 10, x = 40 and v = 4; fifty steps reach at
                // most 196, so the byte never overflows.
                byte v = (byte)(x * mf_ATTENUATION);
                m_ColorPaletteList[0][i].un8Red = v;
                m_ColorPaletteList[0][i].un8Grn = 0x0;
                m_ColorPaletteList[0][i].un8Blue = 0x0;

                m_ColorPaletteList[1][i].un8Red = 0x0;
                m_ColorPaletteList[1][i].un8Grn = v;
                m_ColorPaletteList[1][i].un8Blue = 0x0;

                m_ColorPaletteList[2][i].un8Red = 0x0;
                m_ColorPaletteList[2][i].un8Grn = 0x0;
                m_ColorPaletteList[2][i].un8Blue = v;

                m_ColorPaletteList[3][i].un8Red = v;
                m_ColorPaletteList[3][i].un8Grn = v;
                m_ColorPaletteList[3][i].un8Blue = v;

                x += step;
            }

            // The second half mirrors the first: pixel i copies pixel 99 - i, so pixel 50 copies
            // 49 and pixel 99 copies 0, putting the brightest pixels in the middle.
            for (int i = 50; i < msi_FRAMESIZE; i++)
            {
                m_ColorPaletteList[0][i] = m_ColorPaletteList[0][msi_FRAMESIZE - (i + 1)];
                m_ColorPaletteList[1][i] = m_ColorPaletteList[1][msi_FRAMESIZE - (i + 1)];
                m_ColorPaletteList[2][i] = m_ColorPaletteList[2][msi_FRAMESIZE - (i + 1)];
                m_ColorPaletteList[3][i] = m_ColorPaletteList[3][msi_FRAMESIZE - (i + 1)];
            }
            // Stops at the first port that opened.
            break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (mo_LEDController != null)
        {
            for (int i = 0; i < msi_CHANNELCOUNT; i++)
            {
                mfp_TimerTable[i] += Time.deltaTime;
                if (mfp_TimerTable[i] >= (1f / mfp_MaxTimerTable[i]))
                {
                    // Rotates the frame right by one: the last pixel moves to index 0 and every
                    // other pixel shifts up, so the ramp travels along the strip and loops.
                    oTempLED = m_ColorPaletteList[i][99];
                    for (int index = 99; index > 0; index--)
                    {
                        m_ColorPaletteList[i][index] = m_ColorPaletteList[i][index - 1];
                    }
                    m_ColorPaletteList[i][0] = oTempLED;
                    // The timer resets to zero instead of subtracting the threshold, so leftover
                    // time is dropped and the rate depends on the frame rate.
                    mfp_TimerTable[i] = 0f;
                    mo_LEDController.SendPassThruSingleChannel(i, m_ColorPaletteList[i]);
                }
            }
        }
    }
    void OnDestroy()
    {
        if (mo_LEDController != null)
        {
            // A newly created array holds only default pixels and is sent to each of the four
            // channels before Close.
            PixelTy[] blackFrame = new PixelTy[msi_FRAMESIZE];
            mo_LEDController.SendPassThruSingleChannel(0,blackFrame);
            mo_LEDController.SendPassThruSingleChannel(1,blackFrame);
            mo_LEDController.SendPassThruSingleChannel(2,blackFrame);
            mo_LEDController.SendPassThruSingleChannel(3,blackFrame);
            mo_LEDController.Close();
            mo_LEDController = null;
        }
    }
}
