// Stand-in for the Unity engine (UnityEngine.Experimental.Audio): the namespace the game's files import;
// the sample provider gives no samples (there is no audio output here).
namespace UnityEngine.Experimental.Audio
{
    public class AudioSampleProvider : System.IDisposable
    {
        public uint id { get { return 0u; } }
        public ushort channelCount { get { return 0; } }
        public uint sampleRate { get { return 0u; } }
        public void Dispose() { }
    }
}
