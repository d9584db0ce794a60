/*
 * Plays roulette sounds through the SoundManager singleton, passing each play through
 * TryPlayOn<SoundsCommon>, whose callback receives the SoundsCommon instance. Start, win and light
 * use that instance's SourceGuiAddit, while the roll plays on its own serialized sourceRoll. Lever
 * clicks go through a SoundList that Awake wires to PlaySoundCallBack.
 */
using UnityEngine;

public class SoundsRoulette : MonoBehaviour {
  [SerializeField]
  private SoundList soundsRouletteClicks;
  [SerializeField]
  private AudioClip soundRouletteStart;
  [SerializeField]
  private AudioClip soundRouletteRoll;
  [SerializeField]
  private AudioClip soundRouletteWin;
  [SerializeField]
  private AudioClip soundRouletteLight;
  [SerializeField]
  private AudioSource sourceRoll;
  private SoundManager Manager {
    get { return SoundManager.Instance; }
  }

  public SoundsRoulette() {
  }

  private void Awake() {
    soundsRouletteClicks.Init(PlaySoundCallBack);
  }

  private void PlaySoundCallBack(AudioSource source, AudioClip clip, bool loop = false) {
    // The SoundList supplies the source and clip; the callback still goes through TryPlayOn so
    // clicks follow the same SoundsCommon gate as the other sounds.
    Manager.TryPlayOn<SoundsCommon>(m => {
      Manager.PlaySound(source, clip, loop);
    });
  }

  public void PlayRouletteStart() {
    Manager.TryPlayOn<SoundsCommon>(m => {
      Manager.PlaySound(m.SourceGuiAddit, soundRouletteStart);
    });
  }
  
  public void PlayRouletteRoll() {
    Manager.TryPlayOn<SoundsCommon>(m => {
      Manager.PlaySound(sourceRoll, soundRouletteRoll);
    });
  }

  public void PlayRouletteWin() {
    Manager.TryPlayOn<SoundsCommon>(m => {
      Manager.PlaySound(m.SourceGuiAddit, soundRouletteWin);
    });
  }
  
  public void PlayRouletteLight() {
    Manager.TryPlayOn<SoundsCommon>(m => {
      Manager.PlaySound(m.SourceGuiAddit, soundRouletteLight);
    });
  }

  public void PlayRouletteLeverClick()
  {
    soundsRouletteClicks.PlaySound();
  }
}
