/*
 * Plays sounds through the AudioSource components on its own GameObject, drawing clips like a
 * shuffle bag so that each clip is used once per round. When there is more than one clip, a new
 * round never opens with the clip that ended the last one. Init must run first to collect the
 * sources and fill the bag. PlaySound then picks a source and a clip, may randomize pitch, and
 * leaves playback itself to the callback given to Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class SoundList : MonoBehaviour
{
    [SerializeField]
    private List<AudioClip> clips;

    [SerializeField]
    private OverflowBehaviour overflowBehaviour;

    [SerializeField]
    private bool randomPitch;

    [SerializeField]
    private float minPitch;

    [SerializeField]
    private float maxPitch;

    private List<AudioSource> sources;
    private Action<AudioSource, AudioClip, bool> playCallback;
    private List<AudioClip> availableClips;
    private AudioClip lastPlayedClip;
    /// <summary>
    /// The last clip of the previous round, kept out of the refilled bag until one clip has been
    /// drawn from it.
    /// </summary>
    private AudioClip availableClipToRestore;

    private bool ShowDebugTextInBattle
    {
        get
        {
            return !Game.IsProduction && Settings.Instance.LocalSave.IsDebugEffectsOn && GameController.Instance != null;
        }
    }

    private enum OverflowBehaviour
    {
        IgnoreRequest,
        UseRandom,
        UseWithMaxTime
    }

    public void Init(Action<AudioSource, AudioClip, bool> playSoundCallback)
    {
        if (clips == null || clips.Count < 1)
        {
            throw new Exception("Haven't audio clips. GameObject: " + gameObject.name);
        }

        sources = new List<AudioSource>();
        GetComponents<AudioSource>(sources);
        if (sources == null || sources.Count < 1)
        {
            throw new Exception("Haven't audio sources. GameObject: " + gameObject.name);
        }

        this.playCallback = playSoundCallback;
        availableClips = new List<AudioClip>();
        ResetAvailable();
    }

    /// <summary>
    /// Adds every clip back into the bag. With more than one clip, the last played clip is taken
    /// out and parked. Example: clips A, B and C whose round ended on C refill as A and B, and C
    /// rejoins after the first draw.
    /// </summary>
    private void ResetAvailable()
    {
        availableClips.AddRange(clips);
        if (lastPlayedClip != null && availableClips.Count > 1)
        {
            availableClipToRestore = lastPlayedClip;
            availableClips.Remove(availableClipToRestore);
        }
    }

    public void PlaySound(AudioClip overrideClip = null)
    {
        // Busy sources are skipped. When all of them are playing, the overflow setting decides:
        // drop the request, take a random source, or take the source with the largest time,
        // meaning the one furthest into its current clip.
        AudioSource source = sources.FirstOrDefault(s => !s.isPlaying);
        if (source == null)
        {
            switch (overflowBehaviour)
            {
                case OverflowBehaviour.IgnoreRequest:
                    return;
                case OverflowBehaviour.UseRandom:
                    source = sources[Random.Range(0, sources.Count)];
                    break;
                case OverflowBehaviour.UseWithMaxTime:
                    source = sources.OrderByDescending(c => c.time).First();
                    break;
                default: 
                    throw new NotImplementedException("OverflowBehaviour not implemented: " + overflowBehaviour);
            }
        }

        // An override clip bypasses the bag, but it still becomes lastPlayedClip and so shapes the
        // next refill.
        AudioClip clip = overrideClip;
        bool reseted = false;
        if (clip == null)
        {
            if (availableClips.Count < 1)
            {
                ResetAvailable();
                reseted = true;
            }
            int index = Random.Range(0, availableClips.Count);
            clip = availableClips[index];
            availableClips.RemoveAt(index);

            if (reseted && availableClipToRestore != null)
            {
                availableClips.Add(availableClipToRestore);
                availableClipToRestore = null;
            }
        }

        if (randomPitch)
        {
            source.pitch = Random.Range(minPitch, maxPitch);
        }
        
        lastPlayedClip = clip;

        if (ShowDebugTextInBattle)
        {
            string msg = string.Empty;
            // One mark per configured clip, in list order: P for the clip being played, + for
            // still in the bag, and - for already used this round.
            for(int i = 0; i < clips.Count; i++)
            {
                if (clip == clips[i])
                {
                    msg += "P ";
                }
                else if (availableClips.Contains(clips[i]))
                {
                    msg += "+ ";
                }
                else
                {
                    msg += "- ";
                }
            }
            DebugTextInBattle(source, msg);
        }

        playCallback(source, clip, false);
    }

    /// <summary>
    /// Checks the debug condition again, so the method can also be called on its own. The text
    /// object is spawned at an offset from the source's position.
    /// </summary>
    private void DebugTextInBattle(AudioSource source, string msg)
    {
        if (!ShowDebugTextInBattle)
        {
            return;
        }

        FxDamageText dmg = Instantiate(GameController.Instance.BattleEffects.FxDamageText);
        Vector3 pos = source.transform.position;
        dmg.transform.position = new Vector3(pos.x - 50, pos.y, pos.z - 0.02f);
        dmg.Init(msg, true);
    }
}
