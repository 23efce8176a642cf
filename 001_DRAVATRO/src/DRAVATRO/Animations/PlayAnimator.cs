/*
 * Gives the in/out interface of the legacy-Animation version for Animator components: each entry
 * names an Animator and two trigger parameters, picked in the inspector with the AnimatorParameter
 * attribute. PlayIn and PlayOut set the in or out trigger on every entry that has an Animator, and
 * the _Group variants do so only on entries with the given group number. Nothing waits or chains
 * an idle step here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVATRO.Animations
{
    public class PlayAnimator : MonoBehaviour
    {
        [Serializable]
        public class AnimInfo
        {
            public Animator m_Anim;
            [AnimatorParameter("m_Anim")]
            public string m_AnimIn;
            [AnimatorParameter("m_Anim")]
            public string m_AnimOut;
            /// <summary>
            /// Group used by PlayIn_Group and PlayOut_Group; several entries may share one.
            /// </summary>
            public int m_GroupNumber;
        }

        public bool m_PlayOnEnable;
        public List<AnimInfo> m_Anims = new List<AnimInfo>();
        /// <summary>
        /// Cached in Awake for the position and rotation properties.
        /// </summary>
        Transform m_Transform;

        private void Awake()
        {
            m_Transform = transform;
        }

        /// <summary>
        /// Runs on every enable, so the in trigger is set again each time the object is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            if (m_PlayOnEnable)
            {
                PlayIn();
            }
        }

        public Vector3 position
        {
            get
            {
                return m_Transform.position;
            }
            set
            {
                m_Transform.position = value;
            }
        }

        public Quaternion rotation
        {
            get
            {
                return m_Transform.rotation;
            }
            set
            {
                m_Transform.rotation = value;
            }
        }

        /// <summary>
        /// Play the in animation
        /// </summary>
        public void PlayIn()
        {
            foreach (AnimInfo info in m_Anims)
            {
                if (info.m_Anim == null)
                    continue;

                // A trigger stays set until a transition uses it, so calling PlayIn and PlayOut in
                // the same frame can leave both pending.
                info.m_Anim.SetTrigger(info.m_AnimIn);
            }
        }

        public void PlayIn_Group(int i_Group)
        {
            foreach (AnimInfo info in m_Anims)
            {
                if (info.m_Anim == null)
                    continue;

                if (info.m_GroupNumber == i_Group)
                {
                    info.m_Anim.SetTrigger(info.m_AnimIn);
                }
            }
        }

        /// <summary>
        /// Play the out animation
        /// </summary>
        public void PlayOut()
        {
            foreach (AnimInfo info in m_Anims)
            {
                if (info.m_Anim == null)
                    continue;

                info.m_Anim.SetTrigger(info.m_AnimOut);
            }
        }

        public void PlayOut_Group(int i_Group)
        {
            foreach (AnimInfo info in m_Anims)
            {
                if (info.m_Anim == null)
                    continue;

                if (info.m_GroupNumber == i_Group)
                {
                    info.m_Anim.SetTrigger(info.m_AnimOut);
                }
            }
        }
    }


}
