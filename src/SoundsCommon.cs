using UnityEngine;

/// <summary>
/// Menu, button, reward and bus-door sounds used in every scene. It is part of the SoundManager
/// prefab rather than a bundle, so it is there as long as sound is on.
/// </summary>
public class SoundsCommon : MonoBehaviour
{
    [SerializeField] private AudioSource sourceGui;
    [SerializeField] private AudioSource sourceGuiAddit;

    [SerializeField] private AudioClip soundMenuShow;
    [SerializeField] private AudioClip soundButtonTap;
    [SerializeField] private AudioClip soundRewardMenuCounting;
    [SerializeField] private AudioClip soundRewardExplosion;
    [SerializeField] private AudioClip soundRewardGained;
    [SerializeField] private AudioClip soundBusDoorsOpen;
    [SerializeField] private AudioClip soundBusDoorsClose;

    private SoundManager Manager { get { return SoundManager.Instance; } }

    /// <summary>
    /// The second GUI source, for sounds that must not cut off the plain GUI ones.
    /// </summary>
    public AudioSource SourceGuiAddit { get { return sourceGuiAddit; } }

    public void MenuShow()
    {
        Manager.PlaySound(sourceGui, soundMenuShow);
    }

    public void ButtonTap()
    {
        Manager.PlaySound(sourceGui, soundButtonTap);
    }

    public void PlayRewardMenuCounting()
    {
        Manager.PlaySound(sourceGui, soundRewardMenuCounting);
    }

    public void RewardExplosion()
    {
        Manager.PlaySound(sourceGuiAddit, soundRewardExplosion);
    }

    public void RewardGained()
    {
        Manager.PlaySound(sourceGuiAddit, soundRewardGained);
    }

    /// <summary>
    /// Plays on the given source, which usually sits on the bus, so the doors sound where they are.
    /// </summary>
    public void PlayBusDoors(AudioSource source, bool isOpen = false)
    {
        Manager.PlaySound(source, isOpen ? soundBusDoorsOpen : soundBusDoorsClose);
    }

    /// <summary>
    /// Mutes both GUI sources while sounds are suspended.
    /// </summary>
    public void SetMuted(bool muted)
    {
        if (sourceGui != null)
        {
            sourceGui.mute = muted;
        }
        if (sourceGuiAddit != null)
        {
            sourceGuiAddit.mute = muted;
        }
    }
}
