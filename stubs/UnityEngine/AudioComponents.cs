// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (Unity engine, audio module).
// No sound is made and no audio device is opened. A source keeps its clip, volume, pitch, loop,
// playOnAwake and mixer group; Play/Stop set whether it is playing. A clip carries no samples here
// (its length is 0 unless the host gives one), so a one-shot play counts as playing for the frame
// it starts in and until its length (over |pitch|) has passed in unscaled time; a looping play lasts
// until Stop. playOnAwake does not start a source by itself.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>Length in seconds (0: no sample data here).</summary>
        internal float length;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private Audio.AudioMixerGroup m_OutputAudioMixerGroup;

        private bool m_Playing;
        private float m_StartTime;
        private int m_StartFrame;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        /// <summary>0..1, as Unity clamps it.</summary>
        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        /// <summary>-3..3, as Unity clamps it.</summary>
        public float pitch
        {
            get => m_Pitch;
            set => m_Pitch = Mathf.Clamp(value, -3f, 3f);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public Audio.AudioMixerGroup outputAudioMixerGroup
        {
            get => m_OutputAudioMixerGroup;
            set => m_OutputAudioMixerGroup = value;
        }

        /// <summary>True from Play until Stop, or for a non-looping clip until its length has passed.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing)
                    return false;
                if (m_Loop || Time.frameCount == m_StartFrame)
                    return true;
                float len = m_Clip != null ? m_Clip.length : 0f;
                float p = Math.Abs(m_Pitch);
                if (p < 0.0001f)
                    return true; // a paused pitch never reaches the end
                if (Time.unscaledTime - m_StartTime < len / p)
                    return true;
                m_Playing = false;
                return false;
            }
        }

        /// <summary>Starts the clip from the beginning; with no clip, or on a disabled source, nothing plays.</summary>
        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled)
                return;
            m_Playing = true;
            m_StartTime = Time.unscaledTime;
            m_StartFrame = Time.frameCount;
        }

        public void Stop() => m_Playing = false;
    }

    public class AudioListener : Behaviour
    {
    }
}
