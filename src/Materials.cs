/*
 * ScriptableObject exposing a UI material; Init publishes this asset as the static Instance.
 */
using UnityEngine;

public class Materials : ScriptableObject
{
	[SerializeField]
	private Material uiGrayscaleGreenish;

	public static Materials Instance
	{
		get;
		private set;
	}

	public Material UIGrayscaleGreenish => uiGrayscaleGreenish;

	public void Init()
	{
		Instance = this;
	}
}
