using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// The game's sound effects. The prefab Game instantiates holds SoundsCommon (menu and button
/// sounds); every other Sounds* player sits in an asset bundle named after its class and is loaded
/// on first use. Sources registered as battle sources follow the battle's pause and fade; all
/// sounds stay silent while sound is off in the settings or suspended (e.g. during an ad).
/// </summary>
public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// The bundled sound players; each value is also the bundle name and the player's class name.
    /// </summary>
    public enum SoundBundle
    {
        SoundsBattle,
        SoundsBusUpgrade,
        SoundsMap,
        SoundsRain,
        SoundsRoulette,
        SoundsSandstorm,
        SoundsZombiepedia
    }

    private const float BattleFadeDuration = 1f;

    [SerializeField]
    private SoundsCommon soundsCommon;

    private readonly Dictionary<SoundBundle, MonoBehaviour> bundleToInstance = new Dictionary<SoundBundle, MonoBehaviour>();
    private readonly HashSet<SoundBundle> missingBundles = new HashSet<SoundBundle>();
    private AssetBundleLoader<SoundBundle, GameObject> loader;

    private readonly Dictionary<AudioSource, float> battleSources = new Dictionary<AudioSource, float>();
    private readonly List<AudioSource> masterSources = new List<AudioSource>();
    private readonly Dictionary<AudioSource, Func<bool, bool>> battleAudioCheckers = new Dictionary<AudioSource, Func<bool, bool>>();
    private readonly HashSet<AudioSource> pausedByManager = new HashSet<AudioSource>();

    private bool battlePaused;
    private float battleVolume = 1f;
    private Coroutine coFadeBattle;
    private int suspendSoundsCounter;

    public static SoundManager Instance { get; private set; }

    private bool IsSoundOn
    {
        get { return Settings.Instance.LocalSave.IsSoundOn; }
    }

    private bool IsSuspended
    {
        get { return suspendSoundsCounter > 0; }
    }

    /// <summary>
    /// True while the common additional GUI source still plays, e.g. the mission start jingle.
    /// </summary>
    public bool CommonGuiAdditPlaying
    {
        get
        {
            return soundsCommon != null && soundsCommon.SourceGuiAddit != null && soundsCommon.SourceGuiAddit.isPlaying;
        }
    }

    /// <summary>
    /// Called once on the instance Game creates, and again when sound is switched on.
    /// </summary>
    public void Init()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            loader = new AssetBundleLoader<SoundBundle, GameObject>("sounds");
        }

        missingBundles.Clear();
        if (soundsCommon != null)
        {
            soundsCommon.gameObject.SetActive(IsSoundOn);
        }
        ApplyMasterVolume();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Update()
    {
        if (battleAudioCheckers.Count == 0)
        {
            return;
        }

        List<AudioSource> gone = null;
        foreach (KeyValuePair<AudioSource, Func<bool, bool>> pair in battleAudioCheckers)
        {
            if (pair.Key == null)
            {
                (gone ?? (gone = new List<AudioSource>())).Add(pair.Key);
                continue;
            }
            ApplyChecker(pair.Key, pair.Value);
        }
        if (gone != null)
        {
            foreach (AudioSource source in gone)
            {
                battleAudioCheckers.Remove(source);
                pausedByManager.Remove(source);
            }
        }
    }

    #region Players

    /// <summary>
    /// The player of the given class, loading its bundle on first use; null while sound is off or
    /// when the player can't be had.
    /// </summary>
    public T TryGetSoundManager<T>() where T : MonoBehaviour
    {
        if (!IsSoundOn)
        {
            return null;
        }

        if (typeof(T) == typeof(SoundsCommon))
        {
            return soundsCommon != null && soundsCommon.gameObject.activeSelf ? soundsCommon as T : null;
        }

        SoundBundle bundle;
        try
        {
            bundle = (SoundBundle)Enum.Parse(typeof(SoundBundle), typeof(T).Name);
        }
        catch (ArgumentException)
        {
            Debug.LogWarning("SoundManager: no sound bundle for " + typeof(T).Name);
            return null;
        }

        MonoBehaviour instance;
        if (bundleToInstance.TryGetValue(bundle, out instance) && instance != null)
        {
            return instance as T;
        }
        if (missingBundles.Contains(bundle))
        {
            return null;
        }
        return Load<T>(bundle);
    }

    private T Load<T>(SoundBundle bundle) where T : MonoBehaviour
    {
        GameObject prefab;
        try
        {
            if (loader == null)
            {
                loader = new AssetBundleLoader<SoundBundle, GameObject>("sounds");
            }
            prefab = loader.LoadBundle(bundle);
        }
        catch (Exception e)
        {
            // A missing bundle is not retried until sound is switched on again.
            missingBundles.Add(bundle);
            Debug.LogWarning("SoundManager: failed to load " + bundle + ": " + e.Message);
            return null;
        }

        GameObject go = Instantiate(prefab, transform, false);
        T player = go.GetComponent<T>();
        if (player == null)
        {
            Destroy(go);
            missingBundles.Add(bundle);
            Debug.LogWarning("SoundManager: bundle " + bundle + " has no " + typeof(T).Name);
            return null;
        }

        bundleToInstance[bundle] = player;
        // Destroying the player removes it from the map and unloads its bundle.
        go.AddComponent<SoundStorageDestroy>().Init(bundle, bundleToInstance, loader);
        return player;
    }

    /// <summary>
    /// Runs the action on the player when it is available; otherwise nothing plays.
    /// </summary>
    public void TryPlayOn<T>(Action<T> action) where T : MonoBehaviour
    {
        T player = TryGetSoundManager<T>();
        if (player != null)
        {
            action(player);
        }
    }

    /// <summary>
    /// Destroys the player of the bundle, which unloads the bundle.
    /// </summary>
    public void UnLoad(SoundBundle bundle)
    {
        MonoBehaviour instance;
        if (bundleToInstance.TryGetValue(bundle, out instance))
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
            }
            else
            {
                bundleToInstance.Remove(bundle);
            }
        }
    }

    /// <summary>
    /// Called when sound is switched off: every bundled player goes and the common sounds stop.
    /// </summary>
    public void UnloadAll()
    {
        foreach (SoundBundle bundle in new List<SoundBundle>(bundleToInstance.Keys))
        {
            UnLoad(bundle);
        }
        if (soundsCommon != null)
        {
            soundsCommon.gameObject.SetActive(false);
        }
        ApplyMasterVolume();
    }

    #endregion

    #region Playing

    public void PlaySound(AudioSource source, AudioClip clip, bool loop = false)
    {
        if (source == null || clip == null || !IsSoundOn || IsSuspended)
        {
            return;
        }

        source.clip = clip;
        source.loop = loop;
        source.Play();
        // A battle source started while the battle is paused waits for the resume.
        if (battlePaused && battleSources.ContainsKey(source))
        {
            source.Pause();
            pausedByManager.Add(source);
        }
    }

    public void StopPlaying(AudioSource source)
    {
        if (source == null)
        {
            return;
        }
        source.Stop();
        pausedByManager.Remove(source);
    }

    /// <summary>
    /// A random element that differs from the last one picked when the list has more than one;
    /// lastIndex keeps the pick for the next call.
    /// </summary>
    public T GetRandomArrayElement<T>(IList<T> elements, ref int lastIndex)
    {
        if (elements == null || elements.Count == 0)
        {
            return default(T);
        }
        int index = Random.Range(0, elements.Count);
        if (elements.Count > 1 && index == lastIndex)
        {
            index = (index + 1 + Random.Range(0, elements.Count - 1)) % elements.Count;
        }
        lastIndex = index;
        return elements[index];
    }

    #endregion

    #region Mixer groups

    /// <summary>
    /// The source joins the battle group: it pauses, resumes and fades with the battle.
    /// </summary>
    public void SetBattleMixerGroupToSource(AudioSource source)
    {
        if (source == null || battleSources.ContainsKey(source))
        {
            return;
        }
        battleSources.Add(source, source.volume);
        source.volume *= battleVolume;
        SetMasterMixerGroupToSource(source);
    }

    /// <summary>
    /// The source follows the sound setting: it is muted while sound is off.
    /// </summary>
    public void SetMasterMixerGroupToSource(AudioSource source)
    {
        if (source == null)
        {
            return;
        }
        if (!masterSources.Contains(source))
        {
            masterSources.Add(source);
        }
        source.mute = !IsSoundOn || IsSuspended;
    }

    /// <summary>
    /// The checker gets whether the battle is paused and says whether the source may be heard.
    /// </summary>
    public void AddBattleAudioChecker(AudioSource source, Func<bool, bool> checker)
    {
        if (source == null || checker == null)
        {
            return;
        }
        battleAudioCheckers[source] = checker;
        ApplyChecker(source, checker);
    }

    private void ApplyChecker(AudioSource source, Func<bool, bool> checker)
    {
        bool audible = checker(battlePaused);
        if (!audible && source.isPlaying)
        {
            source.Pause();
            pausedByManager.Add(source);
        }
        else if (audible && pausedByManager.Contains(source))
        {
            pausedByManager.Remove(source);
            source.UnPause();
        }
    }

    private void ApplyMasterVolume()
    {
        masterSources.RemoveAll(s => s == null);
        bool mute = !IsSoundOn || IsSuspended;
        foreach (AudioSource source in masterSources)
        {
            source.mute = mute;
        }
    }

    #endregion

    #region Battle

    public void PauseBattleSounds()
    {
        battlePaused = true;
        foreach (AudioSource source in LiveBattleSources())
        {
            if (source.isPlaying)
            {
                source.Pause();
                pausedByManager.Add(source);
            }
        }
        foreach (KeyValuePair<AudioSource, Func<bool, bool>> pair in battleAudioCheckers)
        {
            if (pair.Key != null)
            {
                ApplyChecker(pair.Key, pair.Value);
            }
        }
    }

    public void ResumeBattleSounds()
    {
        battlePaused = false;
        foreach (AudioSource source in LiveBattleSources())
        {
            // Sources a checker keeps silent stay paused.
            Func<bool, bool> checker;
            if (battleAudioCheckers.TryGetValue(source, out checker) && !checker(false))
            {
                continue;
            }
            if (pausedByManager.Remove(source))
            {
                source.UnPause();
            }
        }
    }

    /// <summary>
    /// Fades the battle group out, as the battle ends.
    /// </summary>
    public void FadeBattleSounds()
    {
        if (coFadeBattle != null)
        {
            StopCoroutine(coFadeBattle);
        }
        coFadeBattle = StartCoroutine(CoFadeBattleSounds(BattleFadeDuration));
    }

    private IEnumerator CoFadeBattleSounds(float duration)
    {
        float startVolume = battleVolume;
        float time = 0f;
        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            SetBattleVolume(Mathf.Lerp(startVolume, 0f, time / duration));
            yield return null;
        }
        SetBattleVolume(0f);
        coFadeBattle = null;
    }

    private void SetBattleVolume(float volume)
    {
        battleVolume = volume;
        foreach (AudioSource source in LiveBattleSources())
        {
            source.volume = battleSources[source] * volume;
        }
    }

    /// <summary>
    /// Forgets the previous battle's sources and restores full battle volume, for a new scene.
    /// </summary>
    public void ResetBattleSounds()
    {
        if (coFadeBattle != null)
        {
            StopCoroutine(coFadeBattle);
            coFadeBattle = null;
        }
        battleSources.Clear();
        battleAudioCheckers.Clear();
        pausedByManager.Clear();
        masterSources.RemoveAll(s => s == null);
        battlePaused = false;
        battleVolume = 1f;
    }

    private List<AudioSource> LiveBattleSources()
    {
        var live = new List<AudioSource>();
        var gone = new List<AudioSource>();
        foreach (AudioSource source in battleSources.Keys)
        {
            if (source != null)
            {
                live.Add(source);
            }
            else
            {
                gone.Add(source);
            }
        }
        foreach (AudioSource source in gone)
        {
            battleSources.Remove(source);
            pausedByManager.Remove(source);
        }
        return live;
    }

    #endregion

    #region Suspending

    /// <summary>
    /// Silences every sound until the matching Decrease, e.g. while an ad plays; calls nest.
    /// </summary>
    public void IncreaseSuspendSoundsCounter()
    {
        suspendSoundsCounter++;
        if (suspendSoundsCounter == 1)
        {
            ApplyMasterVolume();
            if (soundsCommon != null)
            {
                soundsCommon.SetMuted(true);
            }
        }
    }

    public void DecreaseSuspendSoundsCounter()
    {
        if (suspendSoundsCounter == 0)
        {
            Debug.LogWarning("SoundManager.DecreaseSuspendSoundsCounter without Increase");
            return;
        }
        suspendSoundsCounter--;
        if (suspendSoundsCounter == 0)
        {
            ApplyMasterVolume();
            if (soundsCommon != null)
            {
                soundsCommon.SetMuted(false);
            }
        }
    }

    #endregion
}
