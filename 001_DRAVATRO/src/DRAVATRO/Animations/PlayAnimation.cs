/*
 * Drives one or more legacy Animation components through an in, idle and out sequence, either all
 * entries at once or only those with a given group number. PlayIn plays each in clip and, where an
 * idle clip is set, a coroutine waits the in clip's length and then plays the idle clip; the out
 * methods only play the out clip. FeedClips fills the three clip slots from the clips on a given
 * Animation, and the position and rotation properties pass through to the cached Transform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DRAVATRO.Animations
{
    public class PlayAnimation : MonoBehaviour
    {
        [Serializable]
        public class AnimInfo
        {
            public Animation m_Anim;
            public AnimationClip m_AnimIn;
            public AnimationClip m_AnimIdle;
            public AnimationClip m_AnimOut;
            public int m_GroupNumber;

            /// <summary>
            /// Clip order on the Animation decides the roles. Example: one clip sets only in; two
            /// give in and out with no idle; three or more give in, idle and out, and extra clips
            /// are ignored. Slots that are not filled keep their earlier values.
            /// </summary>
            public void FeedClips(Animation i_Anim)
            {
                m_Anim = i_Anim;
                if (m_Anim != null)
                {
                    //fill in the clips, up to 3
                    List<AnimationClip> clips = new List<AnimationClip>();
                    // Enumerating an Animation yields its AnimationState entries, whose clips are
                    // collected here.
                    foreach (AnimationState state in m_Anim)
                    {
                        clips.Add(state.clip);
                    }

                    if (clips.Count >= 1)
                    {
                        m_AnimIn = clips[0];
                        if (clips.Count == 2)
                        {
                            m_AnimOut = clips[1];
                        }
                        else if (clips.Count >= 3)
                        {
                            m_AnimIdle = clips[1];
                            m_AnimOut = clips[2];
                        }
                    }
                }
            }
        }

        public bool m_PlayOnEnable;
        public List<AnimInfo> m_Anims = new List<AnimInfo>();
        /// <summary>
        /// Cached in Awake; the position and rotation properties read it, so they need Awake to
        /// have run.
        /// </summary>
        Transform m_Transform;

        private void Awake()
        {
            m_Transform = transform;
        }

        /// <summary>
        /// Runs on every enable, so the in sequence replays each time the object is re-enabled.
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

                info.m_Anim.Play(info.m_AnimIn.name);
                // Only PlayIn schedules the idle clip; PlayIn_Group plays the in clip alone.
                if (info.m_AnimIdle != null)
                {
                    StartCoroutine(PlayIdle(info));
                }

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
                    info.m_Anim.Play(info.m_AnimIn.name);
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

                if (info.m_Anim != null)
                {
                    info.m_Anim.Play(info.m_AnimOut.name);
                }
            }
        }

        public void PlayOut_Group(int i_Group)
        {
            foreach (AnimInfo info in m_Anims)
            {
                if (info.m_Anim == null)
                    continue;

                if (info.m_GroupNumber == i_Group && info.m_Anim != null)
                {
                    info.m_Anim.Play(info.m_AnimOut.name);
                }
            }
        }

        /// <summary>
        /// Waits the in clip's length in scaled time, not the time the animation actually takes at
        /// another speed. Coroutines stop when this object is disabled, and the idle clip is then
        /// not played.
        /// </summary>
        private IEnumerator PlayIdle(AnimInfo i_Info)
        {
            yield return new WaitForSeconds(i_Info.m_AnimIn.length);
            i_Info.m_Anim.Play(i_Info.m_AnimIdle.name);
        }

    }


}
