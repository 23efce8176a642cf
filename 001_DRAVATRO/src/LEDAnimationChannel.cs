/*
 * Plays a channel's list of animation entries on one LED channel, one keyframe per delay interval.
 * Setup stores the event, channel number and done callback, then calls Reset to start at the first
 * entry. Update counts a timer down by frame time, advances the keyframe, repeats the entry or
 * moves to the next one when its animation ends, and pushes each keyframe to the LEDManager
 * singleton. When the last entry finishes, the component disables itself and reports its channel
 * through the callback.
 */
using System;
using static LedControllerLib.LedProtocolTypes;
using DRAVATRO;
using UnityEngine;

public class LEDAnimationChannel : MonoBehaviour 
{

    public LEDChannelEvent m_Event;

    private int m_CurrentEventIndex;

    public float m_Timer;

    public bool m_Animating;

    /// <summary>
    /// Starts at -1 so the first timer expiry advances to keyframe 0 after one full delay.
    /// </summary>
    public int m_CurrentKeyFrame = -1;

    private LEDChannelEvent.EventData m_CurrentEvent;

    private int m_Channel = -1;

    /// <summary>
    /// Remaining plays of the current entry, decremented each time its end is reached.
    /// </summary>
    private int m_LoopingAmount = 1;
    private Action<int> m_OnDoneCallback;

	public LEDAnimationChannel()
	{

	}
    public void Setup(LEDChannelEvent i_Event, int i_Channel, Action<int> i_OnDoneCallback)
    {
        if (i_Event != null)
        {
            m_Event = i_Event;
            m_Channel = i_Channel;
            m_OnDoneCallback = i_OnDoneCallback;
            Reset();
        }
        else
        {
            // Without an event there is nothing to play, so the whole child object is removed.
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (m_Animating && m_CurrentEvent != null) 
        {
			
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0f) 
            {
                m_CurrentKeyFrame++;
                // Adding rather than assigning keeps the overshoot, so one long frame does not
                // shift later keyframes.
                m_Timer += m_CurrentEvent.m_Animation.m_DelayBetweenKeyFrame;
                // The length of the animation's first light sequence sets the keyframe count for
                // all lights.
                if (m_CurrentKeyFrame >= m_CurrentEvent.m_Animation.m_LEDAnimation[0].m_LEDAnimationSequence.Count) 
                {
                    m_LoopingAmount--;
                    // With m_LoopingAmount 2, the first end leaves 1 and restarts at keyframe 0;
                    // the second end leaves 0 and moves on. A value of 0 or 1 plays once.
                    if (m_CurrentEvent.m_IsInfiniteLooping || m_LoopingAmount > 0)
                    {
                        m_CurrentKeyFrame = 0;
                    }
                    else
                    {
                        m_CurrentEventIndex++;
                        if (m_Event.m_EventsData.Count > m_CurrentEventIndex)
                        {
                            m_Timer = m_CurrentEvent.m_Animation.m_DelayBetweenKeyFrame;
                            m_CurrentEvent = m_Event.m_EventsData[m_CurrentEventIndex];
                            if (m_CurrentEvent != null && m_CurrentEvent.m_Animation != null)
                            {
                                m_Animating = true;
                                m_LoopingAmount = m_CurrentEvent.m_LoopingAmount;
                                m_CurrentKeyFrame = 0;
                            }
                            else
                            {
                                // A null event entry, or one without an animation, stops the
                                // channel without calling the done callback.
                                m_Animating = false;
                                enabled = false;
                            }
                        }
                        else
                        {
                            m_Animating = false;
                            enabled = false;
                            if (m_OnDoneCallback != null)
                            {
                                m_OnDoneCallback(m_Channel);                                
                            }
                        }
                    }
                }
                // Skipped when the channel has just stopped, so no keyframe is sent after the
                // final one.
                if (m_Animating && m_CurrentKeyFrame >= 0) 
                {
                    Singleton<LEDManager>.Instance.AnimateChannel(m_Channel, m_CurrentEvent.m_Animation.GetKeyFrame(m_CurrentKeyFrame));
                }
            }
        }
    }

    public void Reset()
    {
		m_CurrentEventIndex = 0;
		// Requires m_Event to have at least one entry, since index 0 is read without a count
		// check.
		m_CurrentEvent = m_Event.m_EventsData[m_CurrentEventIndex];
        if (m_CurrentEvent != null && m_CurrentEvent.m_Animation != null)
        {
            m_Timer = m_CurrentEvent.m_Animation.m_DelayBetweenKeyFrame;
            m_Animating = true;
            m_CurrentKeyFrame = -1;
            m_LoopingAmount = m_CurrentEvent.m_LoopingAmount;
            // Re-enabling the component also clears any pause that was set through enabled.
            enabled = true;
        }
        else
        {
            m_Animating = false;
            enabled = false;
        }
    }
}
