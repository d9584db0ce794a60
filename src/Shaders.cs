/*
 * Exposes the serialized lerp-colour UI shader through a static Instance that Init sets.
 */
using UnityEngine;

public class Shaders : ScriptableObject
{
	[SerializeField]
	private Shader uiShaderLerpColor;

	public static Shaders Instance { get; private set; }

	public Shader UIShaderLerpColor
	{
		get
		{
			return uiShaderLerpColor;
		}
	}

	public void Init()
	{
		Instance = this;
	}
}
