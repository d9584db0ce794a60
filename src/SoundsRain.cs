using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rain and thunder of a rainy battle, loaded from its sound bundle while the rain lasts.
/// </summary>
public class SoundsRain : MonoBehaviour
{
    [SerializeField] private AudioClip soundRain;
    [SerializeField] private List<AudioClip> soundsThunder;
    [SerializeField] private AudioSource sourceRain;
    [SerializeField] private AudioSource sourceThunder;

    /// <summary>
    /// The last thunder clip picked, so two strikes in a row sound different; -1 means none yet.
    /// </summary>
    private int lastThunderIndex = -1;

    private SoundManager Manager { get { return SoundManager.Instance; } }

    private void Awake()
    {
        // Both sources belong to the battle: they pause with it and fade out at its end.
        Manager.SetBattleMixerGroupToSource(sourceRain);
        Manager.SetBattleMixerGroupToSource(sourceThunder);
    }

    public void PlayRain()
    {
        // Looped, so the rain goes on until the player is unloaded with the rain effect.
        Manager.PlaySound(sourceRain, soundRain, true);
    }

    public void PlayThunder()
    {
        AudioClip clip = Manager.GetRandomArrayElement(soundsThunder, ref lastThunderIndex);
        Manager.PlaySound(sourceThunder, clip);
    }
}
