// Stand-in for the Unity engine (UnityEngine.AudioClip): a clip's length and sample data; plays nothing.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        float[] m_Data;
        int m_Samples;
        int m_Channels = 1;
        int m_Frequency = 44100;
        bool m_Loaded = true;

        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        internal AudioClip() { }

        public float length { get { return m_Frequency <= 0 ? 0f : (float)m_Samples / m_Frequency; } }
        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public AudioClipLoadType loadType { get; internal set; }
        public bool preloadAudioData { get; internal set; }
        public bool loadInBackground { get; internal set; }
        public bool ambisonic { get; internal set; }
        public AudioDataLoadState loadState { get { return m_Loaded ? AudioDataLoadState.Loaded : AudioDataLoadState.Unloaded; } }

        public bool LoadAudioData() { m_Loaded = true; return true; }
        public bool UnloadAudioData() { m_Loaded = false; return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return Create(name, lengthSamples, channels, frequency, stream, null, null);
        }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            return Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        }
        /// <summary>
        /// Both PCM callbacks are ignored, unlike Unity, which calls them to supply or stream the
        /// sample data, so a clip created here holds silence until SetData.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0.");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0.");
            var clip = new AudioClip();
            clip.name = name ?? "";
            // A negative length becomes 0 here, unlike Unity, which throws ArgumentException when
            // lengthSamples is not above 0.
            clip.m_Samples = Math.Max(0, lengthSamples);
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            clip.loadType = stream ? AudioClipLoadType.Streaming : AudioClipLoadType.DecompressOnLoad;
            return clip;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            Array.Clear(data, 0, data.Length);
            if (m_Data != null)
            {
                int start = offsetSamples * m_Channels;
                for (int i = 0; i < data.Length && start + i < m_Data.Length; i++) data[i] = m_Data[start + i];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            if (m_Data == null) m_Data = new float[m_Samples * m_Channels];
            int start = offsetSamples * m_Channels;
            for (int i = 0; i < data.Length && start + i < m_Data.Length; i++) m_Data[start + i] = data[i];
            return true;
        }
    }
}
