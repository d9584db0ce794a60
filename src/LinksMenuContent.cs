/*
 * Holds the serialized references to one links menu's UI pieces and exposes them through getters.
 * LinksMenu and StaminaMenu use these to fill the caption, spawn panels and place the fuel bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class LinksMenuContent : MonoBehaviour
{
	[SerializeField]
	private TextV2 caption;

	[SerializeField]
	private LinksMenuPanel panelPrefab;

	[SerializeField]
	private VerticalLayoutGroup panelsHolder;

	[SerializeField]
	private Button buttonClose;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private Image giverImage;

	[SerializeField]
	private RectTransformChanger rectTransformChanger;

	[SerializeField]
	private RectTransform fuelBarHolder;

	[SerializeField]
	private VerticalLayoutGroup verticalLayout;

	public Button ButtonClose
	{
		get
		{
			return buttonClose;
		}
	}

	public CanvasGroup CanvasGroup
	{
		get
		{
			return canvasGroup;
		}
	}

	/// <summary>
	/// Reads and writes the text component directly, so the new value shows at once.
	/// </summary>
	public string Caption
	{
		get
		{
			return caption.text;
		}
		set
		{
			caption.text = value;
		}
	}

	public LinksMenuPanel PanelPrefab
	{
		get
		{
			return panelPrefab;
		}
	}

	public VerticalLayoutGroup PanelsHolder
	{
		get
		{
			return panelsHolder;
		}
	}

	public Image GiverImage
	{
		get
		{
			return giverImage;
		}
		// Replaces the Image reference itself; LinksMenu changes only the sprite of the current
		// Image.
		set
		{
			giverImage = value;
		}
	}

	public RectTransformChanger RectTransformChanger
	{
		get
		{
			return rectTransformChanger;
		}
	}

	public RectTransform FuelBarHolder
	{
		get
		{
			return fuelBarHolder;
		}
	}

	public VerticalLayoutGroup VerticalLayout
	{
		get
		{
			return verticalLayout;
		}
	}
}
