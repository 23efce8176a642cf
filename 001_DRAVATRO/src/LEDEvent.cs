/*
 * Groups several channel events, linking each to the LED channel number it plays on;
 * LEDEventHandler reads these links to start one player per channel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class LEDEvent : ScriptableObject
{
    [System.Serializable]
    public class LEDEventChannelLinker
    {
        [HideInInspector]
        public bool m_Display = true;
        public int m_Channel = -1;
        public LEDChannelEvent m_Event;
        public LEDEventChannelLinker()
        { }

        public LEDEventChannelLinker(LEDEventChannelLinker i_Event)
        {
            m_Channel = i_Event.m_Channel;
            // m_Display is not copied, so a copy starts with its initializer value true, while
            // m_Event is shared by reference.
            m_Event = i_Event.m_Event;
        }
    }

    public List<LEDEventChannelLinker> m_Events = new List<LEDEventChannelLinker>();

	public LEDEvent()
	{
	}

    public void Clone(LEDEvent i_Event)
    {
        m_Events = new List<LEDEventChannelLinker>();
        for (int i = 0; i < i_Event.m_Events.Count; ++i)
        {
            m_Events.Add(new LEDEventChannelLinker(i_Event.m_Events[i]));
        }
    }
}
