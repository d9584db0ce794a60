// Stand-in for the Unity engine (UnityEngine.LayerMask): layer bit mask and the built-in layer names.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        // Unity's built-in layers; other names get free slots in the order they are first asked for.
        static readonly string[] s_Names = new string[32];
        static readonly object s_Lock = new object();

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        /// <summary>Defines a user layer name (as the project's tag manager would); returns its index or -1 when full.</summary>
        public static int DefineLayer(string layerName)
        {
            lock (s_Lock)
            {
                int existing = Array.IndexOf(s_Names, layerName);
                if (existing >= 0) return existing;
                for (int i = 8; i < 32; i++)
                {
                    if (s_Names[i] == null) { s_Names[i] = layerName; return i; }
                }
                return -1;
            }
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= 32) return string.Empty;
            lock (s_Lock) { return s_Names[layer] ?? string.Empty; }
        }

        /// <summary>Index of a named layer; names the game uses are given user slots (8..31) on first use.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return DefineLayer(layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException("layerNames");
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
