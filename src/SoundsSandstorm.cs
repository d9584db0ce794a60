/*
 * Loops the sandstorm clip on its own source; Awake registers that source with a battle audio
 * condition of not paused and SandEffect.Active.
 */
using UnityEngine;

public class SoundsSandstorm : MonoBehaviour
{
  SoundManager Manager { get { return SoundManager.Instance; } }
  [SerializeField] private AudioClip soundSandstorm;
  [SerializeField] private AudioSource sourceSandstorm;

  private void Awake() {
    Manager.AddBattleAudioChecker(sourceSandstorm, paused => !paused && SandEffect.Active);
  }

  public void PlayStorm()
  {
    Manager.PlaySound(sourceSandstorm, soundSandstorm, true);
  }
}
