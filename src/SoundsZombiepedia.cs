/*
 * Plays Zombiepedia page sounds on SoundsCommon's SourceGuiAddit, returning silently when
 * TryGetSoundManager finds no SoundsCommon. Normal and fast flips draw random clips from separate
 * lists, each tracked by its own last-played index.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundsZombiepedia : MonoBehaviour {
  [SerializeField] List<AudioClip> soundsPages;
  [SerializeField] List<AudioClip> soundsPagesFast;
  [SerializeField] AudioClip soundLastPage;

  /// <summary>
  /// -1 means no clip has been picked yet; each index is passed by ref to GetRandomArrayElement,
  /// which can update it between calls.
  /// </summary>
  private int lastZombiepediaPageTurnSoundPlayed = -1;
  private int lastZombiepediaFastPageTurnSound = -1;

  SoundManager Manager { get { return SoundManager.Instance; } }

  public void PlayZombiepediaPageFlip(bool fastFlip) {
    var sound_manager = Manager.TryGetSoundManager<SoundsCommon>();
    if (sound_manager == null) {
      return;
    }

    AudioClip clip = null;
    if (fastFlip) {
      clip = Manager.GetRandomArrayElement(soundsPagesFast, ref lastZombiepediaFastPageTurnSound);
    } else {
      clip = Manager.GetRandomArrayElement(soundsPages, ref lastZombiepediaPageTurnSoundPlayed);
    }

    Manager.PlaySound(sound_manager.SourceGuiAddit, clip);
  }

  public void PlayZombiepediaOutsidePage() {
    var sound_manager = Manager.TryGetSoundManager<SoundsCommon>();
    if (sound_manager == null) {
      return;
    }

    Manager.PlaySound(sound_manager.SourceGuiAddit, soundLastPage);
  }

}
