/*
 * Drives an LED controller over a serial port from a background worker thread. Awake starts the
 * worker, and Start opens the first port that LedController accepts and allocates one pixel buffer
 * per channel. AnimateChannel copies a frame into a queue guarded by m_LockQueue, and the worker
 * drains that queue, sending each frame to the controller. PlayEvent loads an LEDEvent asset from
 * Resources and hands it to a new LEDEventHandler child. RegisterChannel and UnregisterChannel
 * track, per channel, one background slot and one foreground slot. OnDestroy queues off frames,
 * waits for the worker to send them and exit, and then closes the controller.
 */
using UnityEngine;
using System.Collections;
using DRAVATRO;
using System.IO.Ports;
using System.Collections.Generic;
using LedControllerLib;
using System;
using System.Threading;

public class LEDManager : Singleton<LEDManager> 
{
    /// <summary>
    /// TurnOnLED scales each 0 to 1 component by 255 and truncates it, so 0.5 becomes 127.
    /// </summary>
    [SerializeField]
    private Color m_Color;

    /// <summary>
    /// Each channel has a two-slot array: index 0 holds the background handler and index 1 the
    /// foreground handler, and a slot is null when empty.
    /// </summary>
    private Dictionary<int, LEDEventHandler[]> m_ChannelEvent = new Dictionary<int, LEDEventHandler[]>();
    /// <summary>
    /// PlayEvent loads an event from this folder, followed by a slash and the event's enum name.
    /// </summary>
    public static string m_ResourcesFilePath = "LED/LEDEvents";

    /// <summary>
    /// Sets the length of each palette buffer and of the off frame. AnimateChannel copies
    /// m_ItemParChannel[channel] pixels out of these, so this must be at least 186 or Array.Copy
    /// throws.
    /// </summary>
    [SerializeField]
    private int m_AmountOfLights = 186;
    /// <summary>
    /// The LED controller's port (e.g. /dev/pts/3); see GetPortNames.
    /// </summary>
    [SerializeField]
    private string m_PortName = string.Empty;
    public LEDEvents m_TestEvent;
    public LEDEventData m_AttractModeEvent;
    public LEDEventData m_InsertCoinEvent;
    public LEDEventData m_EducationalStepEvent;
    public LEDEventData m_GameEvent;
    public LEDEventData m_VictoryEvent;
    public LEDEventData m_DefeatEvent;

    /// <summary>
    /// Groups the three arguments of PlayEvent so they can be set in the inspector.
    /// </summary>
    [Serializable]
    public class LEDEventData
    {
        public LEDEvents m_Event;
        public bool m_IsBackGround;
        public bool m_IsLooping;
    }

    const int CHANNELCOUNT = 4;
    const float ATTENUATION = 0.1f;
    /// <summary>
    /// Null until Start opens a port and again after OnDestroy closes it; while it is null, the
    /// worker discards frames instead of sending them.
    /// </summary>
    LedController m_LEDController;
    /// <summary>
    /// Holds the frames waiting for the worker, in queue order; every access takes m_LockQueue.
    /// </summary>
    Queue<LedThreadData> m_LedQueue = new Queue<LedThreadData>();
    List<LedProtocolTypes.PixelTy[]> m_ColorPaletteList;
    Thread m_LedThread;
    /// <summary>
    /// Only OnDestroy sets this; the worker exits once it sees the flag and an empty queue.
    /// </summary>
    bool m_StopThread;
    object m_LockQueue = new object();

    /// <summary>
    /// Pixels actually sent per channel, indexed by channel number; one entry for each of the
    /// CHANNELCOUNT channels.
    /// </summary>
    int[] m_ItemParChannel = new int[] { 120, 120, 186, 120};

    class LedThreadData
    {
        public LedThreadData(int i_Channel, LedProtocolTypes.PixelTy[] i_Led)
        {
            m_Led = i_Led;
            m_Channel = i_Channel;
        }

        public int m_Channel;
        public LedProtocolTypes.PixelTy[] m_Led;
    }

    /// <summary>
    /// The worker starts before Start has chosen a port, so frames queued until a controller exists
    /// are dequeued and discarded.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        m_StopThread = false;
        m_LedThread = new Thread(this.StartThread);
        m_LedThread.Start();
    }

    /// <summary>
    /// The ports to try, in order: i_PortName, else DRAVATRO_LED_PORT, as named; when both are empty,
    /// every serial port by its Windows device path.
    /// </summary>
    public static string[] GetPortNames(string i_PortName)
    {
        string l_PortName = string.IsNullOrEmpty(i_PortName) ? System.Environment.GetEnvironmentVariable("DRAVATRO_LED_PORT") : i_PortName;
        if (!string.IsNullOrEmpty(l_PortName))
        {
            // A named port is returned alone and no scan is made; if it cannot be opened, Start
            // keeps no controller.
            return new string[] { l_PortName };
        }
        // For example, ports COM3 and COM4 give \\.\COM3 and \\.\COM4. With no ports the result is
        // empty and Start opens nothing.
        return Array.ConvertAll(SerialPort.GetPortNames(), p => @"\\.\" + p);
    }

    void Start()
    {
        // Ports are tried in order, and the first one whose LedController constructor does not
        // throw is kept.
        string[] portNames = GetPortNames(m_PortName);
        foreach (string portName in portNames)
        {
            try 
            {
                m_LEDController = new LedController(portName, CHANNELCOUNT);
            }
            catch(Exception)
            {
                m_LEDController = null;
                continue;
            }

            // The buffers exist only after a controller opens, so TurnOnLED works only after that.
            m_ColorPaletteList = new List<LedProtocolTypes.PixelTy[]>();
            for(int i = 0; i < CHANNELCOUNT; ++i)
            {
                 m_ColorPaletteList.Add(new LedProtocolTypes.PixelTy[m_AmountOfLights]);
            }
            break;
        }
    }

    public override void OnDestroy()
    {
        // The frames still queued are dropped for the off frames, which the worker sends before
        // it exits; the controller is closed only once it has.
        lock (m_LockQueue)
        {
            m_LedQueue.Clear();
        }

        if(m_LEDController != null)
        {
            TurnOffLED();
        }

        // Join returns only after the worker has sent the queued off frames and exited, so Close
        // never overlaps a send.
        m_StopThread = true;
        m_LedThread.Join();

        if(m_LEDController != null)
        {
            m_LEDController.Close();
            m_LEDController = null;
        }

        base.OnDestroy();
    }

    public void TurnOnLED()
    {
        byte redValue = (byte)(m_Color.r * 255);
        byte greenValue = (byte)(m_Color.g * 255);
        byte blueValue = (byte)(m_Color.b * 255);
        for (int i = 0; i < m_AmountOfLights; ++i)
        {
            //CH1 and CH2
            m_ColorPaletteList[0][i].un8Red = 0;
            m_ColorPaletteList[0][i].un8Grn = 0;
            m_ColorPaletteList[0][i].un8Blue = 0;

            m_ColorPaletteList[1][i].un8Red = 0;
            m_ColorPaletteList[1][i].un8Grn = 0;
            m_ColorPaletteList[1][i].un8Blue = 0;

            // Only channel index 2 takes the color; indexes 0, 1 and 3 are reset to black on every
            // call.
            m_ColorPaletteList[2][i].un8Red = redValue;
            m_ColorPaletteList[2][i].un8Grn = greenValue;
            m_ColorPaletteList[2][i].un8Blue = blueValue;

            m_ColorPaletteList[3][i].un8Red = 0;
            m_ColorPaletteList[3][i].un8Grn = 0;
            m_ColorPaletteList[3][i].un8Blue = 0;
                       
        }

        for(int i = 0; i < CHANNELCOUNT; ++i)
        {
            AnimateChannel(i, m_ColorPaletteList[i]);
        }
    }

    public void TurnOffLED()
    {
        // One default-valued array serves all four channels; AnimateChannel copies it, so each
        // queued frame is a separate array.
        LedProtocolTypes.PixelTy[] blackPixels = new LedProtocolTypes.PixelTy[m_AmountOfLights];
        for (int channel = 0; channel < CHANNELCOUNT; ++channel)
        {
            AnimateChannel(channel, blackPixels);
        }
    }

    private void StartThread()
    {
        // The queue count is read under the lock, but the sleep happens outside it so producers
        // are not blocked for the 4 ms wait. Once stopped, it exits when the queue is empty.
        bool skip = true;
        while (true)
        {
            lock (m_LockQueue)
            {
                skip = m_LedQueue.Count == 0;
                if(m_StopThread && skip)
                {
                    break;
                }
            }

            if(skip)
            {
                Thread.Sleep(4);
                continue;
            }
            LedThreadData led;
            lock (m_LockQueue)
            {
                // The dequeue holds the lock, but the send below runs outside it, so producers are
                // not blocked during serial output.
                led = m_LedQueue.Dequeue();
            }
            if (m_LEDController != null)
            {
                m_LEDController.SendPassThruSingleChannel(led.m_Channel, led.m_Led);
            }
        }
    }

    public void AnimateChannel(int i_Channel, LedProtocolTypes.PixelTy[] i_AnimationKeyFrame)
    {
        // Only the first m_ItemParChannel[i_Channel] pixels are sent: channel 0 sends 120 of a
        // 186-pixel buffer, and channel 2 sends all 186. i_Channel must be 0 to 3.
        LedProtocolTypes.PixelTy[] arr = new LedProtocolTypes.PixelTy[m_ItemParChannel[i_Channel]];
        Array.Copy(i_AnimationKeyFrame, arr, m_ItemParChannel[i_Channel]);
        lock (m_LockQueue)
        {
            m_LedQueue.Enqueue(new LedThreadData(i_Channel, arr));
        }
   }

    public void PlayEvent(LEDEventData i_EventData)
    {
        PlayEvent(i_EventData.m_Event, i_EventData.m_IsBackGround, i_EventData.m_IsLooping);
    }

    public void PlayEvent(LEDEvents i_Event, bool i_IsBackground, bool i_IsLooping = false)
    {
        // NONE plays nothing, and an asset missing at the path is skipped without error.
        if(i_Event == LEDEvents.NONE)
        {
            return;
        }

        string filePath = string.Format("{0}/{1}", m_ResourcesFilePath, i_Event.ToString());
        LEDEvent animation = Resources.Load<LEDEvent>(filePath);
        if (animation != null)
        {
            // Each played event gets its own child GameObject with a new LEDEventHandler. Setup
            // receives the asset, the two flags and the completion callback.
            GameObject newHandler = new GameObject();
            newHandler.transform.SetParent(transform);
            newHandler.name = "EventAnimation-" + i_Event.ToString();
            LEDEventHandler anim = newHandler.AddComponent<LEDEventHandler>();
            anim.Setup(animation, i_IsBackground, i_IsLooping, OnEventCompleted);
        }
    }
   
    public void RegisterChannel(LEDEventHandler i_Handler, int i_Channel)
    {
        if(m_ChannelEvent.ContainsKey(i_Channel))
        {
            //previous event is paused
            if (m_ChannelEvent[i_Channel][0] != null)
            {
                // Any new registration, whether background or foreground, pauses the background
                // handler already on this channel.
                m_ChannelEvent[i_Channel][0].PauseChannel(i_Channel, true);
            }

            // A handler linking the same channel twice only replaces its own older channel.
            if (m_ChannelEvent[i_Channel][1] != null && m_ChannelEvent[i_Channel][1] != i_Handler)
            {
                m_ChannelEvent[i_Channel][1].EndEvent();
            }
            // The new handler takes the slot for its kind; an older background handler there is
            // replaced without being ended.
            m_ChannelEvent[i_Channel][i_Handler.IsBackground ? 0 : 1] = i_Handler;
        }
        else
        {
            // The first registration goes in the handler's own slot too.
            m_ChannelEvent.Add(i_Channel, new LEDEventHandler[2]);
            m_ChannelEvent[i_Channel][i_Handler.IsBackground ? 0 : 1] = i_Handler;
        }
    }

    public void UnregisterChannel(LEDEventHandler i_Handler, int i_Channel)
    {
        // A null handler or a channel that was never registered is ignored.
        if (i_Handler != null && m_ChannelEvent.ContainsKey(i_Channel))
        {
            if (!i_Handler.IsBackground && m_ChannelEvent[i_Channel][0] != null)
            {
                // When a foreground event leaves, the background on that channel, if any, resumes.
                m_ChannelEvent[i_Channel][0].PauseEvent(false);
            }
            // The slot for the handler's kind is cleared, whichever handler it holds.
            m_ChannelEvent[i_Channel][i_Handler.IsBackground ? 0 : 1] = null;
        }
    }

    void OnEventCompleted(bool i_IsBackground, bool i_IsLooping)
    {
    }
}
