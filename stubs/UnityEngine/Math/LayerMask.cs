// Stand-in for UnityEngine.LayerMask: a 32-bit layer mask and the project's layer-name table.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // Built-in layers; any other name gets the next free layer from 6 upward the first time it is asked for.
        static readonly string[] names = new string[32];
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>();
        static int nextFree = 6;

        static LayerMask()
        {
            Set(0, "Default"); Set(1, "TransparentFX"); Set(2, "Ignore Raycast"); Set(4, "Water"); Set(5, "UI");
        }

        static void Set(int layer, string name) { names[layer] = name; layers[name] = layer; }

        /// <summary>
        /// Unity gives -1 for a name not set in the project's layer settings, rather than claiming
        /// a free layer.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layers)
            {
                if (layers.TryGetValue(layerName, out int layer)) return layer;
                if (nextFree > 31) return -1;
                Set(nextFree, layerName);
                return nextFree++;
            }
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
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
