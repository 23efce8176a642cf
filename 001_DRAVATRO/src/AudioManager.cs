using System;
using System.Collections.Generic;
using DRAVATRO;
using UnityEngine;

namespace DRAVATRO_Audio
{
    /// <summary>
    /// Plays the game's sounds, one AudioSource per playing sound, under this object. Loops (names
    /// starting with amb_ or mus_, or ending with _loop) play until stopped; other sounds stop at
    /// the end of their clip. Playback speed follows Time.timeScale. The clip of a sound is the
    /// AudioClip asset of the same name under Resources/Audio, or a blank one. The master volume is
    /// not handled here (OperatorMenu sets AudioListener.volume).
    /// </summary>
    public class AudioManager : Singleton<AudioManager>
    {
        public const string RESOURCES_FOLDER = "Audio/";

        private class PlayingSound
        {
            public AudioID_Global m_ID;
            public AudioSource m_Source;
            public bool m_IsLoop;
            /// <summary>
            /// Clip time left for a one-shot, in game time.
            /// </summary>
            public float m_TimeLeft;
        }

        private readonly List<PlayingSound> m_Sounds = new List<PlayingSound>();
        private readonly Dictionary<AudioID_Global, AudioClip> m_Clips = new Dictionary<AudioID_Global, AudioClip>();

        /// <summary>
        /// Plays a sound. A loop that is already playing restarts on its own source. i_Emitter,
        /// when given, is where the sound is placed.
        /// </summary>
        public void Play(AudioID_Global i_ID, GameObject i_Emitter = null)
        {
            PlayingSound l_Sound = null;
            bool l_IsLoop = IsLoop(i_ID);

            if (l_IsLoop)
            {
                l_Sound = m_Sounds.Find(i_Sound => i_Sound.m_ID == i_ID);
            }

            if (l_Sound == null)
            {
                GameObject l_Object = new GameObject("Audio-" + i_ID.ToString());
                l_Object.transform.SetParent(transform);

                l_Sound = new PlayingSound();
                l_Sound.m_ID = i_ID;
                l_Sound.m_IsLoop = l_IsLoop;
                l_Sound.m_Source = l_Object.AddComponent<AudioSource>();
                l_Sound.m_Source.clip = GetClip(i_ID);
                l_Sound.m_Source.loop = l_IsLoop;
                m_Sounds.Add(l_Sound);
            }

            if (i_Emitter != null)
            {
                l_Sound.m_Source.transform.position = i_Emitter.transform.position;
            }

            l_Sound.m_TimeLeft = l_Sound.m_Source.clip != null ? l_Sound.m_Source.clip.length : 0f;
            l_Sound.m_Source.pitch = Time.timeScale;
            l_Sound.m_Source.Play();
        }

        /// <summary>
        /// Plays a sound by its AudioID_Global member name, as animation events give it. Unknown
        /// names are ignored.
        /// </summary>
        public void Play(string i_SoundName, GameObject i_Emitter = null)
        {
            if (string.IsNullOrEmpty(i_SoundName) || !Enum.IsDefined(typeof(AudioID_Global), i_SoundName))
            {
                return;
            }

            Play((AudioID_Global)Enum.Parse(typeof(AudioID_Global), i_SoundName), i_Emitter);
        }

        /// <summary>
        /// Stops every playing instance of the sound.
        /// </summary>
        public void Stop(AudioID_Global i_ID)
        {
            for (int i = m_Sounds.Count - 1; i >= 0; i--)
            {
                if (m_Sounds[i].m_ID == i_ID)
                {
                    RemoveSound(i);
                }
            }
        }

        public bool IsPlaying(AudioID_Global i_ID)
        {
            return m_Sounds.Exists(i_Sound => i_Sound.m_ID == i_ID);
        }

        /// <summary>
        /// Makes every playing sound follow the current Time.timeScale (slow motion).
        /// </summary>
        public void RefreshTimeScale()
        {
            for (int i = 0; i < m_Sounds.Count; i++)
            {
                if (m_Sounds[i].m_Source != null)
                {
                    m_Sounds[i].m_Source.pitch = Time.timeScale;
                }
            }
        }

        private void Update()
        {
            // One-shots end when their clip has played through; the pitch follows timeScale, so
            // game time measures the clip.
            for (int i = m_Sounds.Count - 1; i >= 0; i--)
            {
                PlayingSound l_Sound = m_Sounds[i];
                if (l_Sound.m_Source == null)
                {
                    m_Sounds.RemoveAt(i);
                    continue;
                }

                if (!l_Sound.m_IsLoop)
                {
                    l_Sound.m_TimeLeft -= Time.deltaTime;
                    if (l_Sound.m_TimeLeft <= 0f)
                    {
                        RemoveSound(i);
                    }
                }
            }
        }

        private void RemoveSound(int i_Index)
        {
            PlayingSound l_Sound = m_Sounds[i_Index];
            m_Sounds.RemoveAt(i_Index);

            if (l_Sound.m_Source != null)
            {
                l_Sound.m_Source.Stop();
                Destroy(l_Sound.m_Source.gameObject);
            }
        }

        private static bool IsLoop(AudioID_Global i_ID)
        {
            string l_Name = i_ID.ToString();
            return l_Name.StartsWith("amb_", StringComparison.Ordinal) ||
                   l_Name.StartsWith("mus_", StringComparison.Ordinal) ||
                   l_Name.EndsWith("_loop", StringComparison.Ordinal);
        }

        private AudioClip GetClip(AudioID_Global i_ID)
        {
            AudioClip l_Clip;
            if (!m_Clips.TryGetValue(i_ID, out l_Clip) || l_Clip == null)
            {
                l_Clip = Resources.Load<AudioClip>(RESOURCES_FOLDER + i_ID.ToString());
                if (l_Clip == null)
                {
                    // Blank placeholder: one silent sample.
                    l_Clip = AudioClip.Create(i_ID.ToString(), 1, 1, 44100, false);
                }
                m_Clips[i_ID] = l_Clip;
            }

            return l_Clip;
        }
    }
}
