// Stand-in for the Unity engine (UnityEngine.Random): random numbers backed by System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();
        static int s_Seed = Environment.TickCount;
        static readonly object s_Lock = new object();

        /// <summary>
        /// Unity's State holds the generator's internal state words. This one holds the seed and
        /// the number of draws taken so far. Setting it reseeds and replays that many draws, so
        /// restoring takes time that grows with the draw count.
        /// </summary>
        [Serializable]
        public struct State
        {
            internal int seed;
            internal int draws;
        }

        static int s_Draws;

        static double NextDouble()
        {
            lock (s_Lock) { s_Draws++; return s_Random.NextDouble(); }
        }

        /// <summary>A draw in [0, 1] with both ends reachable, as the engine's float ranges are.</summary>
        static double NextInclusive()
        {
            lock (s_Lock) { s_Draws++; return s_Random.Next(0, int.MaxValue) / (double)(int.MaxValue - 1); }
        }

        public static void InitState(int seed)
        {
            lock (s_Lock) { s_Seed = seed; s_Random = new System.Random(seed); s_Draws = 0; }
        }

        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static State state
        {
            get { lock (s_Lock) { State st; st.seed = s_Seed; st.draws = s_Draws; return st; } }
            set
            {
                lock (s_Lock)
                {
                    s_Seed = value.seed;
                    s_Random = new System.Random(value.seed);
                    for (int i = 0; i < value.draws; i++) s_Random.Next();
                    s_Draws = value.draws;
                }
            }
        }

        /// <summary>Float in [min, max] (both inclusive).</summary>
        public static float Range(float min, float max)
        {
            return (float)(min + (max - min) * NextInclusive());
        }

        /// <summary>Int in [min, max) (max exclusive); returns min when max &lt;= min.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            return min + (int)Math.Floor(NextDouble() * ((long)max - min));
        }

        public static float value { get { return (float)NextInclusive(); } }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(NextDouble());
                return new Vector2((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = NextDouble() * 2.0 - 1.0;
                double t = NextDouble() * Math.PI * 2.0;
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(r * Math.Cos(t)), (float)(r * Math.Sin(t)), (float)z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Pow(NextDouble(), 1.0 / 3.0); }
        }

        public static Quaternion rotation
        {
            get { return Quaternion.Euler(value * 360f, value * 360f, value * 360f); }
        }

        /// <summary>
        /// In this stub this returns the same three independent Euler-angle draws as rotation.
        /// Unity's rotationUniform is uniformly distributed over all rotations.
        /// </summary>
        public static Quaternion rotationUniform { get { return rotation; } }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax) { return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) { return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) { return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
