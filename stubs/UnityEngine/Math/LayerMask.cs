// Stand-in for UnityEngine.LayerMask: a layer bit mask. Unity's built-in layers keep their numbers; the
// project's own layer names (its layer settings are not in the tree) get user layers 8-31 in the order first asked.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layers)
            {
                int layer = layers.IndexOf(layerName);
                if (layer >= 0) return layer;
                if (layers.Count >= 32) return -1;
                layers.Add(layerName);
                return layers.Count - 1;
            }
        }
    }
}
