// Stand-in for UnityEngine.Animation (legacy), AnimationState and AnimationClip (a clip is a name and a length).
#pragma warning disable CS0649 // serialized fields are set by the Resources loader
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AnimationClip : Object
    {
        [SerializeField] private float m_Length;

        public float length => m_Length;
    }

    public partial class AnimationState
    {
        internal AnimationState(AnimationClip i_Clip)
        {
            clip = i_Clip;
        }

        public AnimationClip clip { get; }
    }

    /// <summary>Plays one clip at a time: isPlaying stays true for the clip's length (scaled time).</summary>
    public partial class Animation : Behaviour, IEnumerable
    {
        [SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
        [System.NonSerialized] private AnimationClip m_Playing;
        [System.NonSerialized] private float m_Time;

        public bool isPlaying => m_Playing != null;

        public bool Play(string animation)
        {
            foreach (AnimationClip l_Clip in m_Animations ?? new AnimationClip[0])
            {
                if (l_Clip != null && l_Clip.name == animation)
                {
                    m_Playing = l_Clip;
                    m_Time = 0f;
                    return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            List<AnimationState> l_States = new List<AnimationState>();
            foreach (AnimationClip l_Clip in m_Animations ?? new AnimationClip[0])
            {
                if (l_Clip != null)
                {
                    l_States.Add(new AnimationState(l_Clip));
                }
            }
            return l_States.GetEnumerator();
        }

        private void Update()
        {
            if (m_Playing != null)
            {
                m_Time += Time.deltaTime;
                if (m_Time >= m_Playing.length)
                {
                    // Stops after one play of the clip whatever its wrap mode, so isPlaying turns
                    // false here even for a looping clip, which Unity would keep playing.
                    m_Playing = null;
                }
            }
        }
    }
}
