/*
 * Runs one LEDEvent by creating a child LEDAnimationChannel for each channel link and registering
 * each channel with the LEDManager singleton, then unregistering them all when the event ends.
 * Channels report completion through OnChannelEventFinished, which calls the optional done
 * callback and then either resets every channel for a looping event or destroys the handler.
 * Pausing works by toggling the enabled flag of the channel components.
 */
using System;
using System.Collections.Generic;
using DRAVATRO;
using UnityEngine;

public class LEDEventHandler : MonoBehaviour 
{
    public bool IsBackground
    {
        get{ return m_IsBackground;}
    }
    public LEDEvent m_Event;

    Action<bool, bool> m_OnEventDoneCallback;

    private bool m_IsBackground;

    bool m_IsLooping;

    private Dictionary<int, LEDAnimationChannel> m_ChannelAnimation = new Dictionary<int, LEDAnimationChannel>();

    /// <summary>
    /// Marks channels as running or finished; a channel is added once, on first creation, and set
    /// false when it reports completion.
    /// </summary>
    private Dictionary<int, bool> m_ActiveChannel = new Dictionary<int, bool>();

    public LEDEventHandler()
    {
        
    }

    public void Setup(LEDEvent i_Event, bool i_IsBackground, bool i_IsLooping, Action<bool, bool> i_OnEventDoneCallback = null)
    {
        if (i_Event == null )
        {
            return;
        }
        m_Event = i_Event;
        m_IsBackground = i_IsBackground;
        m_IsLooping = i_IsLooping;
        m_OnEventDoneCallback = i_OnEventDoneCallback;
        // Links are handled in order, so a later link on a channel already in use replaces the
        // earlier player.
        for (int i = 0; i < m_Event.m_Events.Count; ++i)
        {
            CreateAnimationOnChannel(m_Event.m_Events[i]);
        }
    }

    public void PauseChannel(int i_Channel, bool i_Pause)
    {
        if (m_ChannelAnimation.ContainsKey(i_Channel)
            && m_ChannelAnimation[i_Channel] != null)
        {
            m_ChannelAnimation[i_Channel].enabled = !i_Pause;
        }
    }

    public void PauseEvent(bool i_Pause)
    {
        // A pause lasts only until the event restarts, because Reset sets enabled back to true.
        foreach (var channel in m_ChannelAnimation)
        {
            channel.Value.enabled = !i_Pause;
        }
    }

    public void EndEvent()
    {
        foreach (var channel in m_ChannelAnimation)
        {
            Singleton<LEDManager>.Instance.UnregisterChannel(this, channel.Key);
        }
        // Destroying this object also destroys every child channel object created in
        // CreateAnimationOnChannel.
        Destroy(this.gameObject);
    }

    private void CreateAnimationOnChannel(LEDEvent.LEDEventChannelLinker i_Event)
    {
        if (i_Event == null)
        {
            return;
        }
        Singleton<LEDManager>.Instance.RegisterChannel(this, i_Event.m_Channel);
        GameObject gObject = new GameObject();
        gObject.transform.SetParent(transform);
        gObject.name = "AnimationChannel-" + i_Event.m_Channel; 
        LEDAnimationChannel channel = gObject.AddComponent<LEDAnimationChannel>();
        // If the link has no channel event, Setup destroys this new object.
        channel.Setup(i_Event.m_Event, i_Event.m_Channel, OnChannelEventFinished);

        if (!m_ChannelAnimation.ContainsKey(i_Event.m_Channel))
        {
            m_ActiveChannel.Add(i_Event.m_Channel, true);
        }
        

        if (m_ChannelAnimation.ContainsKey(i_Event.m_Channel))
        {
            if (m_ChannelAnimation[i_Event.m_Channel] != null)
            {
                // The previous player for this channel is destroyed so only one animates it,
                // though RegisterChannel has still been called once per link.
                Destroy(m_ChannelAnimation[i_Event.m_Channel].gameObject);
            }
            m_ChannelAnimation[i_Event.m_Channel] = channel;
        }
        else
        {
            m_ChannelAnimation.Add(i_Event.m_Channel, channel);
        }
    }

    private void OnChannelEventFinished(int i_Channel)
    {
        if (m_ChannelAnimation.ContainsKey(i_Channel))
        {
            m_ActiveChannel[i_Channel] = false;
        }
        if (m_OnEventDoneCallback != null)
        {

            // Runs each time a channel finishes, not once per event, because every single channel
            // completion reaches here.
            m_OnEventDoneCallback(m_IsBackground, m_IsLooping);
        }
        // The first channel to finish decides for all: looping resets every channel, otherwise the
        // whole handler is ended, even if other channels are still playing.
        if (m_IsLooping)
        {
            RestartEvent();
        }
        else
        {
            EndEvent();
        }
    }

    private void RestartEvent()
    {
        foreach (var element in m_ChannelAnimation)
        {
            element.Value.Reset();
        }
    }
}
