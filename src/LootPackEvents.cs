/*
 * Turns animation-event callbacks into C# events. Each event starts with an empty handler, so it
 * can be raised without a null check.
 */
using System;
using UnityEngine;

public class LootPackEvents : MonoBehaviour
{
	public event Action FadeBegan = () => {};
	public event Action ItemEffectAppearance = () => {};
	public event Action ItemAppearance  = () => {};
	
	private void OnFadeIcon()
	{
		FadeBegan();
	}
	
	public void OnItemEffectAppearance()
	{
		ItemEffectAppearance();
	}
	
	public void OnItemAppearance()
	{
		ItemAppearance();
	}
}
