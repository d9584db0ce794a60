/*
 * Draws one zombiepedia page in one of two modes: a sprite background with a content prefab chosen
 * by content type, or a plain raw texture. Init(info) sets the background, the left or right
 * placement, the shadow and the content. Init(texture, side) hides the background and shadow and
 * shows the texture instead. Each Init destroys any earlier content object, and only Init(info)
 * creates new content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ZombiepediaPage : MonoBehaviour
{
	[Serializable]
	public class RelationContentTypeToPrefab
	{
		[SerializeField]
		private ZombiepediaPageContent.ContentType type;

		[SerializeField]
		private ZombiepediaPageContent prefab;

		public ZombiepediaPageContent.ContentType Type
		{
			get
			{
				return type;
			}
		}

		public ZombiepediaPageContent Prefab
		{
			get
			{
				return prefab;
			}
		}
	}

	private const int ExtraOffset = 4;

	[SerializeField]
	private Image background;

	[SerializeField]
	private ZombiepediaScriptable zombiepediaSprites;

	[SerializeField]
	private List<RelationContentTypeToPrefab> contentPrefabs;

	[SerializeField]
	private Image shadow;

	[SerializeField]
	private RawImage rawImage;

	private ZombiepediaPageContent currentContent;

	private RectTransform mainTransform;

	public List<RelationContentTypeToPrefab> PrefabsList
	{
		get
		{
			return contentPrefabs;
		}
	}

	public void Init(ZombiepediaInitInfo info)
	{
		// Cached on first use because only this Init places the page; Init(texture, side) leaves
		// the position as it was last set here.
		if (mainTransform == null)
		{
			mainTransform = (RectTransform)base.transform;
		}
		background.gameObject.SetActive(true);
		rawImage.gameObject.SetActive(false);
		// The left sprite serves both sides; SetRightPosition mirrors it for right pages.
		background.sprite = zombiepediaSprites.Page_left;
		if (info.ContentType == ZombiepediaPageContent.ContentType.Shaded)
		{
			background.sprite = zombiepediaSprites.Page_left_shaded;
		}
		if (info.PageSide == ZombiepediaMenu.PageSideType.Left)
		{
			SetLeftPosition();
			shadow.gameObject.SetActive(false);
		}
		else
		{
			SetRightPosition();
			// The shadow is shown only on right pages whose content is not Shaded.
			shadow.gameObject.SetActive(info.ContentType != ZombiepediaPageContent.ContentType.Shaded);
		}
		if (currentContent != null)
		{
			UnityEngine.Object.Destroy(currentContent.gameObject);
		}
		if (info.ContentType != ZombiepediaPageContent.ContentType.None)
		{
			RelationContentTypeToPrefab relationContentTypeToPrefab = contentPrefabs.FirstOrDefault((RelationContentTypeToPrefab c) => c.Type == info.ContentType);
			// A content type with no prefab entry throws here, while GetContentPrefab returns null
			// for the same case.
			if (relationContentTypeToPrefab == null)
			{
				throw new InvalidOperationException("Failed to find zombipedia content type: " + info.ContentType);
			}
			currentContent = UnityEngine.Object.Instantiate(relationContentTypeToPrefab.Prefab);
			currentContent.transform.SetParent(base.transform, false);
			currentContent.Init(info, false);
		}
	}

	public void Init(Texture texture, ZombiepediaMenu.PageSideType pageSide)
	{
		background.gameObject.SetActive(false);
		shadow.gameObject.SetActive(false);
		rawImage.gameObject.SetActive(true);
		rawImage.texture = texture;
		if (currentContent != null)
		{
			UnityEngine.Object.Destroy(currentContent.gameObject);
		}
	}

	public void DeleteTexture()
	{
		rawImage.texture = null;
	}

	private void SetLeftPosition()
	{
		mainTransform.anchoredPosition = new Vector2(-93f, -128f);
		background.rectTransform.localScale = new Vector3(1f, 1f, 1f);
		background.rectTransform.anchoredPosition = Vector2.zero;
	}

	private void SetRightPosition()
	{
		mainTransform.anchoredPosition = new Vector2(-97f, -128f);
		// An x scale of -1 mirrors the left page sprite for the right side, and the image is then
		// moved 189 units to the right.
		background.rectTransform.localScale = new Vector3(-1f, 1f, 1f);
		background.rectTransform.anchoredPosition = new Vector2(189f, 0f);
	}

	/// <summary>
	/// Performs the same lookup as Init but creates nothing and returns null for unknown content
	/// types.
	/// </summary>
	public ZombiepediaPageContent GetContentPrefab(ZombiepediaInitInfo info)
	{
		RelationContentTypeToPrefab relationContentTypeToPrefab = contentPrefabs.FirstOrDefault((RelationContentTypeToPrefab c) => c.Type == info.ContentType);
		if (relationContentTypeToPrefab == null)
		{
			return null;
		}
		return relationContentTypeToPrefab.Prefab;
	}
}
