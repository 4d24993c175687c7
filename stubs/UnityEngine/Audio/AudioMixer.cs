// Stand-in for UnityEngine.Audio.AudioMixer and AudioMixerGroup (Unity engine, audio module).
// A mixer is a table of exposed float parameters: SetFloat stores a value.
// Nothing is mixed or heard. A group only points at its mixer. The constructors are for the host and
// tests, which stand in for the mixer asset that a scene would reference.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        /// <summary>Sets an exposed parameter (e.g. a volume in dB); true, as every name is taken as exposed here.</summary>
        public bool SetFloat(string name, float value)
        {
            m_Parameters[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        private readonly AudioMixer m_AudioMixer;

        public AudioMixerGroup(AudioMixer audioMixer)
        {
            m_AudioMixer = audioMixer;
        }

        public AudioMixer audioMixer => m_AudioMixer;
    }
}
