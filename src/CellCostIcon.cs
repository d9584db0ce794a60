/*
 * Shows a stamina cost as a negated number label, so a cost of 5 reads as -5.
 */
using UnityEngine;
using UnityEngine.UI;

public class CellCostIcon : MonoBehaviour
{
	[SerializeField]
	private TextV2 text;

	public void Init(int staminaCost)
	{
		text.text = (-staminaCost).ToString();
	}
}
