/*
 * Sets Animator parameters from entries set up in the inspector, each naming an Animator, a
 * parameter, its type and the value to apply. A root instance applies m_FirstAnimator each time it
 * is enabled and when PoolOnStart is called, while PlayAnimator applies every entry with the given
 * ID. Awake can hide all child Renderers and clears m_FirstAnimator on non-root instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVATRO.Animations
{
    public class EventAnimator : MonoBehaviour
    {
        [Serializable]
        public class AnimatorData
        {
            /// <summary>
            /// IDs may be shared: PlayAnimator applies every matching entry.
            /// </summary>
            public int m_DataID;
            public Animator m_Animator;
            public string m_Parameter;
            public AnimatorControllerParameterType m_ParameterType;
            /// <summary>
            /// Only the value field matching m_ParameterType is read; triggers read none.
            /// </summary>
            public float m_FloatValue;
            public int m_IntValue;
            public bool m_BoolValue;
        }

        public bool m_HideChildrenRendererAtStart;
        public bool m_Root;

        public AnimatorData m_FirstAnimator;
        public List<AnimatorData> m_Animators = new List<AnimatorData>();

        private void Awake()
        {
            if (m_HideChildrenRendererAtStart)
            {
                Renderer[] children = GetComponentsInChildren<Renderer>();

                foreach (Renderer ren in children)
                {
                    ren.enabled = false;
                }
            }

            if (!m_Root)
            {
                // Clearing it on non-root objects does no harm because OnEnable and PoolOnStart
                // test m_Root first and stop before touching it.
                m_FirstAnimator = null;
            }
        }

        void OnEnable()
        {
            if (m_Root && m_FirstAnimator.m_Animator != null)
            {
                PlaySubAnimator(m_FirstAnimator);
            }
        }

        private void PoolOnStart()
        {
            if (m_Root && m_FirstAnimator.m_Animator != null)
            {
                PlaySubAnimator(m_FirstAnimator);
            }
        }

        private void PlayAnimator(int i_ID)
        {
            foreach (AnimatorData data in m_Animators)
            {
                if (data.m_DataID == i_ID)
                {
                    PlaySubAnimator(data);
                }
            }
        }

        private void PlaySubAnimator(AnimatorData i_Data)
        {
            // An empty parameter name makes the entry do nothing.
            if (!string.IsNullOrEmpty(i_Data.m_Parameter))
            {
                switch (i_Data.m_ParameterType)
                {
                    case AnimatorControllerParameterType.Float:
                        i_Data.m_Animator.SetFloat(i_Data.m_Parameter, i_Data.m_FloatValue);
                        break;
                    case AnimatorControllerParameterType.Int:
                        i_Data.m_Animator.SetInteger(i_Data.m_Parameter, i_Data.m_IntValue);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        i_Data.m_Animator.SetBool(i_Data.m_Parameter, i_Data.m_BoolValue);
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        i_Data.m_Animator.SetTrigger(i_Data.m_Parameter);
                        break;
                }
            }
        }
    }
}
