// Stand-in for UnityEngine.Animator (Unity engine, animation module).
// There is no animation controller, clip or state machine here: the animator keeps its parameters
// (bools, floats, triggers, by name hash; a script reads the bools back), records the
// state last asked for by Play, and keeps speed and update mode. Nothing moves, no events fire and
// triggers stay set until ResetTrigger (no transition consumes them).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private float m_Speed = 1f;
        [SerializeField] private AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;

        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly HashSet<int> m_Triggers = new HashSet<int>();

        /// <summary>Playback speed multiplier (0 freezes the animation).</summary>
        public float speed
        {
            get => m_Speed;
            set => m_Speed = value;
        }

        public AnimatorUpdateMode updateMode
        {
            get => m_UpdateMode;
            set => m_UpdateMode = value;
        }

        /// <summary>Name of the state last started with Play (null before any).</summary>
        internal string currentStateName { get; private set; }

        internal int currentStateLayer { get; private set; }

        internal float currentStateNormalizedTime { get; private set; }

        /// <summary>A deterministic id for a parameter or state name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        public void SetBool(string name, bool value) => m_Bools[StringToHash(name)] = value;

        /// <summary>The value last set for this bool parameter (false if never set).</summary>
        public bool GetBool(string name) => m_Bools.TryGetValue(StringToHash(name), out bool v) && v;

        public void SetFloat(int id, float value) => m_Floats[id] = value;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id) => m_Triggers.Add(id);

        public void ResetTrigger(string name) => m_Triggers.Remove(StringToHash(name));

        /// <summary>Records stateName as the playing state of the layer, from normalizedTime.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            currentStateName = stateName;
            currentStateLayer = layer;
            currentStateNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
    }
}
