using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A button that also reports when it is pressed, released, and when the pointer leaves it while
/// pressed, e.g. to show a pressed look for as long as the finger stays down.
/// </summary>
public class PressableButton : Button
{
    public event Action Pressed = delegate { };
    public event Action Released = delegate { };
    public event Action PointerExited = delegate { };

    private bool isPressed;

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
        {
            return;
        }
        isPressed = true;
        Pressed();
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (eventData.button != PointerEventData.InputButton.Left || !isPressed)
        {
            return;
        }
        isPressed = false;
        Released();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (isPressed)
        {
            PointerExited();
        }
    }
}
