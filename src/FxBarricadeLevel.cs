/*
 * Activates the level badge and sets its text to the prefix plus the level, for example "Lvl 3".
 */
using UnityEngine;

public class FxBarricadeLevel : MonoBehaviour
{
	[SerializeField] TextV2 levelText;

	string levelPrefix;

	private void Awake()
	{
		levelPrefix = "Lvl ";
	}

	public void Init (int level)
	{
	    gameObject.SetActive(true);
	    
		if (levelText != null)
		{
			levelText.text = levelPrefix + level.ToString();
		}
	}
}
