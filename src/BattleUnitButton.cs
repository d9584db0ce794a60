/*
 * Sets a battle button's idle and pressed sprites from its Type name and re-raises its clicks as
 * Clicked, but only while the button is marked active. Init must run before clicks are forwarded,
 * and Toggle then switches both the flag and the GameObject together.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BattleUnitButton : MonoBehaviour
{
    public enum Type
    {
        None,
        Grenade,
        Chopper
    }


    [SerializeField]
    private SpriteHolder holder;
    [SerializeField]
    private Button button;


    #region Callbacks handling

    /// <summary>
    /// Starts with an empty handler, so raising it never meets a null delegate even with no
    /// subscribers.
    /// </summary>
    public event Action Clicked = () => { };
    #endregion


    private bool isButtonActive;


    public void Init(Type buttonType)
    {
        // Sprite keys come from the enum name, so Grenade looks up "Grenade" and "GrenadeTap".
        Sprite idleSprite = this.holder.GetSprite(buttonType.ToString());
        Sprite tapSprite = this.holder.GetSprite(buttonType.ToString() + "Tap");

        button.targetGraphic.gameObject.GetComponent<Image>().sprite = idleSprite;

        // SpriteState is a struct, so a copy is edited and assigned back; assigning pressedSprite
        // through button.spriteState directly would not compile.
        SpriteState sprites = button.spriteState;
        sprites.pressedSprite = tapSprite;
        button.spriteState = sprites;

        // Each call adds another listener, so Init is meant to run once per button.
        button.onClick.AddListener(this.OnButtonClicked);
        this.isButtonActive = true;
    }


    private void OnButtonClicked()
    {
        if (this.isButtonActive)
        {
            this.Clicked();
        }
    }


    public void Toggle(bool active)
    {
        this.isButtonActive = active;
        this.gameObject.SetActive(active);
    }
}
