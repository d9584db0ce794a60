/*
 * Singleton that shows a single warning message: each call moves its parent to the front of its
 * siblings, restarts the message and plays the warning sound. Instance is set in Awake and cleared
 * on destroy.
 */
using PRILEVIO.Blending;
using UnityEngine;

public class WarningMessageManager : MonoBehaviour {
    public static WarningMessageManager Instance { get; private set; }

	const float MessageHeight = 25f;
	const float MessageStartPosY = 40f;

	[SerializeField] WarningMessage message;

	public void ShowMessage(string messageText) {
        Debug.LogFormat("WarningMessageManager.ShowMessage '{0}'", messageText);
        transform.parent.SetAsLastSibling();
		message.Init(messageText);

        SoundManager.Instance.TryPlayOn<SoundsMap>(m => m.PlayWarning());
    }

	void Awake() {
        Instance = this;
		message.gameObject.SetActive(false);
	}

    void OnDestroy() {
        Instance = null;
    }
}
