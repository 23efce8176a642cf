// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (state only; nothing is heard).
#pragma warning disable CS0649 // serialized fields are set by the Resources loader
namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        public float length => m_Length;

        /// <summary>A blank clip of lengthSamples / frequency seconds (no sample data is kept).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip l_Clip = new AudioClip();
            l_Clip.name = name;
            l_Clip.m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
            return l_Clip;
        }
    }

    public partial class AudioListener : Behaviour
    {
        private static float s_Volume = 1f;

        public static float volume
        {
            get { return s_Volume; }
            set { s_Volume = value; }
        }
    }

    /// <summary>A source plays its clip for clip.length / pitch seconds (scaled time), or until stopped when looping.</summary>
    public partial class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [System.NonSerialized] private bool m_Playing;
        [System.NonSerialized] private float m_Time;

        public AudioClip clip
        {
            get { return m_audioClip; }
            set { m_audioClip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool isPlaying => m_Playing;
        public float time => m_Time;

        public void Play()
        {
            m_Playing = m_audioClip != null;
            m_Time = 0f;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0f;
        }

        public void Pause() => m_Playing = false;

        private void Update()
        {
            if (!m_Playing || m_audioClip == null)
            {
                m_Playing = false;
                return;
            }
            // Negative pitch still moves time forward here, whereas Unity plays the clip backward.
            m_Time += Time.deltaTime * Mathf.Abs(m_Pitch);
            if (m_Time >= m_audioClip.length)
            {
                if (m_Loop && m_audioClip.length > 0f)
                {
                    m_Time %= m_audioClip.length;
                }
                else
                {
                    m_Playing = false;
                    m_Time = 0f;
                }
            }
        }
    }
}
