using System.Collections;
using UnityEngine;

/// <summary>
/// Background music: one looping track at a time on a source that lives on the Game object, so it
/// keeps playing across scene loads. Tracks are the clips Resources/Music/&lt;track&gt;; music is
/// silent while it is off in the settings.
/// </summary>
public class AudioPlayer
{
    public enum MusicTrack
    {
        None,
        Menu,
        Battle,
        Xmas,
        FinalWave
    }

    /// <summary>
    /// A volume ramp from one level to another over a duration in real seconds.
    /// </summary>
    public class FadeSettings
    {
        public FadeSettings(float duration, float fromVolume, float toVolume)
        {
            Duration = duration;
            FromVolume = fromVolume;
            ToVolume = toVolume;
        }

        public float Duration { get; private set; }
        public float FromVolume { get; private set; }
        public float ToVolume { get; private set; }
    }

    private const string MusicPath = "Music/";
    private const float FullVolume = 1f;

    private static AudioPlayer instance;

    private MonoBehaviour host;
    private AudioSource source;
    private MusicTrack currentTrack = MusicTrack.None;
    private Coroutine coFade;

    public static AudioPlayer Instance
    {
        get { return instance ?? (instance = new AudioPlayer()); }
    }

    /// <summary>
    /// The current music volume, the level a fade starts from.
    /// </summary>
    public float MusicVolume
    {
        get { return source != null ? source.volume : 0f; }
    }

    private static bool IsMusicOn
    {
        get { return Settings.Instance.LocalSave.IsMusicOn; }
    }

    /// <summary>
    /// Puts the music source on the persistent Game object, which also runs the fades.
    /// </summary>
    public void Init(MonoBehaviour host)
    {
        this.host = host;
        source = host.gameObject.AddComponent<AudioSource>();
        source.loop = true;
        source.playOnAwake = false;
        source.volume = FullVolume;
    }

    /// <summary>
    /// Starts the track at full volume; the track already playing goes on undisturbed. With music
    /// off the track is only remembered for when music is switched on.
    /// </summary>
    public void PlayMusic(MusicTrack track)
    {
        if (source == null)
        {
            return;
        }

        bool sameTrack = track == currentTrack && source.clip != null;
        currentTrack = track;
        StopFade();

        if (!IsMusicOn || track == MusicTrack.None)
        {
            source.Stop();
            return;
        }

        source.volume = FullVolume;
        if (sameTrack && source.isPlaying)
        {
            return;
        }

        AudioClip clip = Resources.Load<AudioClip>(MusicPath + track);
        if (clip == null)
        {
            Debug.LogWarning("AudioPlayer: no music clip for " + track);
            source.Stop();
            source.clip = null;
            return;
        }

        source.clip = clip;
        source.Play();
    }

    public void FadeMusic(FadeSettings settings)
    {
        if (source == null || host == null)
        {
            return;
        }
        StopFade();
        coFade = host.StartCoroutine(CoFade(settings));
    }

    private IEnumerator CoFade(FadeSettings settings)
    {
        float time = 0f;
        source.volume = settings.FromVolume;
        while (time < settings.Duration)
        {
            time += Time.unscaledDeltaTime;
            source.volume = Mathf.Lerp(settings.FromVolume, settings.ToVolume, time / settings.Duration);
            yield return null;
        }
        source.volume = settings.ToVolume;
        coFade = null;
    }

    private void StopFade()
    {
        if (coFade != null && host != null)
        {
            host.StopCoroutine(coFade);
        }
        coFade = null;
    }

    public void PauseMusic()
    {
        if (source != null)
        {
            source.Pause();
        }
    }

    public void ResumeMusic()
    {
        if (source != null && IsMusicOn)
        {
            source.UnPause();
        }
    }

    public void StopMusic()
    {
        StopFade();
        currentTrack = MusicTrack.None;
        if (source != null)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Follows a change of the music setting: plays the track when music is on, stops otherwise.
    /// </summary>
    public void ApplyMusicSettings(MusicTrack track)
    {
        if (IsMusicOn)
        {
            PlayMusic(track);
        }
        else if (source != null)
        {
            StopFade();
            currentTrack = track;
            source.Stop();
        }
    }
}
