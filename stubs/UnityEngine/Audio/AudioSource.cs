// Plain stand-in for the Unity engine: AudioSource, whose playback time runs with the frames.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Volume = 1f;
        float m_Pitch = 1f;
        float m_SpatialBlend;
        public bool loop;
        public bool playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public float maxDistance = 500f;
        public AudioMixerGroup outputAudioMixerGroup;

        [NonSerialized] bool m_Playing;
        [NonSerialized] double m_Time;
        [NonSerialized] List<double> m_OneShotsLeft;

        // What a test can see of PlayOneShot: the last clip and how many were started.
        [field: NonSerialized] public AudioClip lastOneShot { get; private set; }
        [field: NonSerialized] public int oneShotCount { get; private set; }

        // Changing the clip stops what was playing, as in Unity.
        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                if (!ReferenceEquals(m_Clip, value))
                {
                    m_Playing = false;
                    m_Time = 0d;
                }
                m_Clip = value;
            }
        }

        public float volume { get => m_Volume; set => m_Volume = Math.Clamp(value, 0f, 1f); }
        public float pitch { get => m_Pitch; set => m_Pitch = Math.Clamp(value, -3f, 3f); }
        public float spatialBlend { get => m_SpatialBlend; set => m_SpatialBlend = Math.Clamp(value, 0f, 1f); }
        /// <summary>
        /// time is read-only here, unlike Unity's, which can also be set to seek within the clip.
        /// </summary>
        public float time => (float)m_Time;
        public bool isPlaying => m_Playing || (m_OneShotsLeft != null && m_OneShotsLeft.Count > 0);

        bool CanPlay => enabled && gameObject.activeInHierarchy;

        public void Play()
        {
            if (!CanPlay || m_Clip == null)
            {
                return;
            }
            m_Playing = true;
            m_Time = 0d;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored; a one-shot only holds the clip's length, which Update counts
        /// down, so isPlaying stays true until that much pitch-scaled unscaled time has passed.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!CanPlay || clip == null)
            {
                return;
            }
            (m_OneShotsLeft ??= new List<double>()).Add(Length(clip));
            lastOneShot = clip;
            oneShotCount++;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Time = 0d;
            m_OneShotsLeft?.Clear();
        }

        static double Length(AudioClip c) => c != null && c.frequency > 0 ? (double)c.samples / c.frequency : 0d;

        void OnEnable()
        {
            if (playOnAwake && m_Clip != null)
            {
                Play();
            }
        }

        void OnDisable()
        {
            Stop();
        }

        // Sound runs in real time (Time.timeScale does not slow it; the game sets pitch for slow motion).
        void Update()
        {
            double step = (double)Time.unscaledDeltaTime * Math.Abs(m_Pitch);
            if (m_Playing)
            {
                double length = Length(m_Clip);
                m_Time += step;
                if (m_Time >= length)
                {
                    if (loop && length > 0d)
                    {
                        m_Time %= length;
                    }
                    else
                    {
                        m_Playing = false;
                        m_Time = 0d;
                    }
                }
            }
            if (m_OneShotsLeft != null)
            {
                for (int i = m_OneShotsLeft.Count - 1; i >= 0; i--)
                {
                    m_OneShotsLeft[i] -= step;
                    if (m_OneShotsLeft[i] <= 0d)
                    {
                        m_OneShotsLeft.RemoveAt(i);
                    }
                }
            }
        }
    }
}
