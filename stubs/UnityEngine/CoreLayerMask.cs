// Stand-in for UnityEngine.LayerMask (Unity engine core).
// A 32-bit layer mask with Unity's conversions. Layer names are the project's settings, which are
// not here: layers 0-5 carry Unity's built-in names and the host/tests name the others with
// EngineLoop.DefineLayer. An unknown name gives -1 (NameToLayer) and adds nothing to GetMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        private static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        internal int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        internal static void Define(int layer, string name)
        {
            if (layer < 0 || layer > 31) throw new ArgumentOutOfRangeException(nameof(layer));
            lock (s_Names) s_Names[layer] = name;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < 32; i++)
                if (s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
