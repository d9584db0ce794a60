// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioListener and audio enums): keeps the playback
// state; a non-looping clip counts as playing for its length (unscaled time); no sound is made.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool m_Playing;
        bool m_Paused;
        float m_StartTime;     // unscaled time at which playback position 0 was (adjusted on pause/seek)
        float m_PausedAt;
        float m_Volume = 1f;
        float m_Pitch = 1f;

        public AudioSource()
        {
            playOnAwake = true;
            priority = 128;
            minDistance = 1f;
            maxDistance = 500f;
            dopplerLevel = 1f;
            spread = 0f;
            reverbZoneMix = 1f;
        }

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public int priority { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; }
        public float dopplerLevel { get; set; }
        public float spread { get; set; }
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        static float Now { get { return Time.unscaledTime; } }

        float Length { get { return m_Clip == null ? 0f : m_Clip.length / Math.Max(0.01f, Math.Abs(m_Pitch)); } }

        /// <summary>True from Play until Stop, or until a non-looping clip has run its length.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused || m_Clip == null) return false;
                if (loop) return true;
                if (Now - m_StartTime >= Length) { m_Playing = false; return false; }
                return true;
            }
        }

        public float time
        {
            get
            {
                if (m_Clip == null || !m_Playing) return 0f;
                float elapsed = (m_Paused ? m_PausedAt : Now) - m_StartTime;
                float len = Length;
                if (len <= 0f) return 0f;
                float pos = loop ? elapsed % len : Math.Min(elapsed, len);
                return pos * Math.Abs(m_Pitch);
            }
            set
            {
                float pos = value / Math.Max(0.01f, Math.Abs(m_Pitch));
                m_StartTime = (m_Paused ? m_PausedAt : Now) - pos;
            }
        }

        public int timeSamples
        {
            get { return m_Clip == null ? 0 : (int)(time * m_Clip.frequency); }
            set { if (m_Clip != null && m_Clip.frequency > 0) time = (float)value / m_Clip.frequency; }
        }

        public void Play()
        {
            if (m_Clip == null) return;
            m_Playing = true;
            m_Paused = false;
            m_StartTime = Now;
        }
        /// <summary>
        /// The delay argument is ignored and playback starts at once, while Unity delays the start
        /// by that many samples.
        /// </summary>
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { Play(); m_StartTime = Now + delay; }
        /// <summary>
        /// The scheduled time is ignored and the clip starts at once, unlike Unity, which starts it
        /// at that audio DSP time.
        /// </summary>
        public void PlayScheduled(double time) { Play(); }
        /// <summary>
        /// Both scheduling setters do nothing here, while in Unity they move the scheduled start or
        /// end of playback.
        /// </summary>
        public void SetScheduledStartTime(double time) { }
        public void SetScheduledEndTime(double time) { }

        /// <summary>A one-shot sound mixes over whatever plays; it does not change this source's state.</summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        /// <summary>
        /// Does nothing in this stub, while Unity creates a temporary object that plays the clip at
        /// the position and then destroys itself.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }

        public void Stop() { m_Playing = false; m_Paused = false; }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Paused = true;
            m_PausedAt = Now;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_StartTime += Now - m_PausedAt;
            m_Paused = false;
        }

        /// <summary>
        /// Both fill the buffer with zeros here, while Unity fills it with the source's current
        /// output samples or spectrum.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }

    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public sealed class AudioListener : Behaviour
    {
        static float s_Volume = 1f;
        public static float volume { get { return s_Volume; } set { s_Volume = Mathf.Clamp01(value); } }
        public static bool pause { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public static void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
    }
}
