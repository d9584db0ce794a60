// Stand-in for the Unity engine (UnityEngine.ColorUtility): parses and prints HTML colors.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Parses #RGB, #RGBA, #RRGGBB, #RRGGBBAA or one of the listed color names into a Color,
    /// doubling each digit of the short forms, and prints a Color as uppercase hex digits without a
    /// leading #.
    /// </summary>
    public static class ColorUtility
    {
        static readonly string[] Names = { "red", "cyan", "blue", "darkblue", "lightblue", "purple", "yellow", "lime", "fuchsia", "white", "silver", "grey", "gray", "black", "orange", "brown", "maroon", "green", "olive", "navy", "teal", "aqua", "magenta" };
        static readonly string[] Values = { "#FF0000", "#00FFFF", "#0000FF", "#0000A0", "#ADD8E6", "#800080", "#FFFF00", "#00FF00", "#FF00FF", "#FFFFFF", "#C0C0C0", "#808080", "#808080", "#000000", "#FFA500", "#A52A2A", "#800000", "#008000", "#808000", "#000080", "#008080", "#00FFFF", "#FF00FF" };

        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(1f, 1f, 1f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            string s = htmlString.Trim();
            if (!s.StartsWith("#"))
            {
                int idx = Array.IndexOf(Names, s.ToLowerInvariant());
                if (idx < 0) return false;
                s = Values[idx];
            }
            s = s.Substring(1);
            if (s.Length == 3 || s.Length == 4)
            {
                string e = "";
                foreach (char ch in s) { e += ch; e += ch; }
                s = e;
            }
            if (s.Length != 6 && s.Length != 8) return false;
            uint v;
            if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
            byte a = 255;
            if (s.Length == 8) { a = (byte)(v & 0xFF); v >>= 8; }
            color = new Color32((byte)((v >> 16) & 0xFF), (byte)((v >> 8) & 0xFF), (byte)(v & 0xFF), a);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }

        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
        }
    }
}
