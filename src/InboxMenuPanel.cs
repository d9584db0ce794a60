/*
 * Base for inbox rows; PanelType lets InboxMenu check a row's kind before casting it.
 */
using UnityEngine;

public abstract class InboxMenuPanel : MonoBehaviour
{
	public enum PanelTypeEnum
	{
		Fuel,
	}

	public abstract PanelTypeEnum PanelType { get; }
}
