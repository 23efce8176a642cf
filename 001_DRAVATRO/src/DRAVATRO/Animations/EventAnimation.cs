/*
 * Plays legacy Animation clips picked by a numeric sub-ID, and can hide every child Renderer on
 * Awake. PlayBySubID scans all groups and plays each clip whose m_SubDataID matches, so one ID can
 * start several clips on different Animation components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVATRO.Animations
{
    public class EventAnimation : MonoBehaviour
    {
        [Serializable]
        public class AnimationData
        {
            public Animation m_Animation;
            public List<SubAnimationData> m_Clips = new List<SubAnimationData>();
        }

        [Serializable]
        public class SubAnimationData
        {
            public int m_SubDataID;
            public AnimationClip m_Clip;
            public float m_Speed = 1f;

            public void PlayClip(Animation i_Animation)
            {
                if (i_Animation != null && m_Clip != null)
                {
                    // Plays by clip name, so the clip must be in that Animation component's clip
                    // list.
                    i_Animation.Play(m_Clip.name);
                }
            }
        }

        public bool m_HideChildrenRendererAtStart;
        public List<AnimationData> m_Animations = new List<AnimationData>();

        private void Awake()
        {
            if (m_HideChildrenRendererAtStart)
            {
                // GetComponentsInChildren includes this object's own Renderer and skips inactive
                // children.
                Renderer[] children = GetComponentsInChildren<Renderer>();

                foreach (Renderer ren in children)
                {
                    ren.enabled = false;
                }
            }
        }

        private void PlayBySubID(int i_Index)
        {
            foreach (AnimationData data in m_Animations)
            {
                foreach (SubAnimationData subData in data.m_Clips)
                {
                    if (subData.m_SubDataID == i_Index)
                    {
                        subData.PlayClip(data.m_Animation);
                    }
                }
            }
        }
    }
}
