/*
 * Plays the common button tap sound for a Button on pointer down, or for a Toggle when it switches
 * on.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class OnClickSound : MonoBehaviour
{
    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        if (button != null)
        {
            // Reuses an existing PointerEvents component or adds one, so the sound plays on press
            // rather than on the Button's click.
            var pointerEvents = GetComponent<PointerEvents>() ?? gameObject.AddComponent<PointerEvents>();
            pointerEvents.PointerDown.AddListener(OnButtonDown);
        }
        else
        {
            var toggle = GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(OnToggleClicked);
        }
    }

    private void OnButtonDown(PointerEventData data)
    {
        // Presses on an inactive or non-interactable button make no sound.
        if (button.IsActive() && button.IsInteractable())
        {
            PlaySound();
        }
    }

    private void OnToggleClicked(bool isOn)
    {
        // Only switching on plays the sound; switching off is silent.
        if (isOn)
        {
            PlaySound();
        }
    }

    private void PlaySound()
    {
        SoundManager.Instance.TryPlayOn<SoundsCommon>((m) => { m.ButtonTap(); });
    }
}
