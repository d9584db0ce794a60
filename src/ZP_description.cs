/*
 * Page element that fills its label with the localized description for the unit type, unless the
 * debug flag is set.
 */
using UnityEngine;

public class ZP_description : ZombiepediaPageElement
{
	[SerializeField]
	private TextV2 label;

	public override void Init(ZombiepediaInitInfo info)
	{
		base.Init(info);
		if (!info.DebugFlag)
		{
			label.text = LocalizationManager.Instance.Get("zombiepedia.unit.descr." + info.UnitType);
		}
	}
}
