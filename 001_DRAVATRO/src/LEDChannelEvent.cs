/*
 * Stores a channel's ordered list of animation entries, each with its looping settings, for
 * LEDAnimationChannel to play in turn; Clone copies the list entry by entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LEDChannelEvent : ScriptableObject
{
    [Serializable]
    public class EventData
    {

        [HideInInspector]
        public bool m_Display;

        public bool m_IsInfiniteLooping;

        public int m_LoopingAmount = 1;

        public LEDAnimation m_Animation;

        public EventData()
        {
        }

        public EventData(EventData i_EventData)
        {
            m_Display = i_EventData.m_Display;
            m_IsInfiniteLooping = i_EventData.m_IsInfiniteLooping;
            m_LoopingAmount = i_EventData.m_LoopingAmount;
            // Only the reference is copied, so the copy and the source share the same LEDAnimation
            // asset.
            m_Animation = i_EventData.m_Animation;
        }
    }

    public List<EventData> m_EventsData = new List<EventData>();

	public LEDChannelEvent()
	{
	}

    public void Clone(LEDChannelEvent i_LEDEvent)
    {
        m_EventsData = new List<EventData>();
        for (int i = 0; i < i_LEDEvent.m_EventsData.Count; ++i)
        {
            // Entries must be non-null here, since the copy constructor reads their fields
            // directly.
            m_EventsData.Add(new EventData(i_LEDEvent.m_EventsData[i]));
        }
    }
}
