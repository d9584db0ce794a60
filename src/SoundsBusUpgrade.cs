using UnityEngine;

/// <summary>
/// Sounds of the bus upgrade menu: mounting and removing a part, and painting the bus.
/// </summary>
public class SoundsBusUpgrade : MonoBehaviour {
  [SerializeField] private AudioSource source;
  [SerializeField] private AudioClip soundPartMount;
  [SerializeField] private AudioClip soundPartUnmount;
  [SerializeField] private AudioClip soundSpray;

  private SoundManager Manager {
    get { return SoundManager.Instance; }
  }

  /// <summary>
  /// mount is false when the part is taken off.
  /// </summary>
  public void PlayBusPartMount(bool mount) {
    Manager.PlaySound(source, mount ? soundPartMount : soundPartUnmount);
  }

  public void PlayBusSpray() {
    Manager.PlaySound(source, soundSpray);
  }
}
