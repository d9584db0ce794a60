/*
 * Each public method forwards one inspector clip to SoundManager on the shared source, with no
 * null check of its own, so an unassigned clip or source is left to SoundManager. Only the bells
 * pass loop=true, and stopping them calls Stop on their source directly instead of going through
 * the manager.
 */
using UnityEngine;

/// <summary>
/// Sounds of the map scene, played through SoundManager on this bank's own sources (the looped
/// Christmas bells on their own source so they can be stopped).
/// </summary>
public class SoundsMap : MonoBehaviour {
  [SerializeField] private AudioSource source;
  [SerializeField] private AudioSource sourceBells;
  [SerializeField] private AudioClip soundEnterTheMap;
  [SerializeField] private AudioClip soundStartMission;
  [SerializeField] private AudioClip soundUpgrade;
  [SerializeField] private AudioClip soundCraft;
  [SerializeField] private AudioClip soundGainRankOrUnit;
  [SerializeField] private AudioClip soundNewQuest;
  [SerializeField] private AudioClip soundChestFall;
  [SerializeField] private AudioClip soundWarning;
  [SerializeField] private AudioClip soundXmasBells;

  private SoundManager Manager {
    get { return SoundManager.Instance; }
  }

  public void EnterTheMap() {
    Play(soundEnterTheMap);
  }

  public void StartMission() {
    Play(soundStartMission);
  }

  public void Upgrade() {
    Play(soundUpgrade);
  }

  public void Craft() {
    Play(soundCraft);
  }

  public void GainRankOrUnit() {
    Play(soundGainRankOrUnit);
  }

  public void NewQuest() {
    Play(soundNewQuest);
  }

  public void PlayChestFall() {
    Play(soundChestFall);
  }

  public void PlayWarning() {
    Play(soundWarning);
  }

  public void XmasBells() {
    Manager.PlaySound(sourceBells, soundXmasBells, true);
  }

  public void StopXmasBells() {
    // Without a bells source there is nothing to stop. XmasBells, by contrast, hands a missing
    // source to SoundManager unchecked.
    if (sourceBells != null) {
      sourceBells.Stop();
    }
  }

  private void Play(AudioClip clip) {
    Manager.PlaySound(source, clip);
  }
}
