/*
 * A Character that plays the menu-show sound when it begins both appearing and disappearing, and
 * starts disappearing on a left click while active.
 */
using UnityEngine;

public class CharacterAppear : Character
{
	protected override void OnBeginAppearing()
	{
		SoundManager.Instance.TryPlayOn<SoundsCommon>(delegate(SoundsCommon m)
		{
			m.MenuShow();
		});
	}

	protected override void OnBeginDisappearing()
	{
		SoundManager.Instance.TryPlayOn<SoundsCommon>(delegate(SoundsCommon m)
		{
			m.MenuShow();
		});
	}

	private void Update()
	{
		if (CurrentState == Character.State.Active && Input.GetMouseButtonDown(0))
		{
			BeginDisappearing();
		}
	}
}
