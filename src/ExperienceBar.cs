/*
 * Mirrors RankStorage progress: the level text, an XP/required count and two images filled to the
 * same fraction toward the next rank, redrawn on every ExpGained event between Start and
 * destruction.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExperienceBar : MonoBehaviour
{
    [SerializeField]
    private Image gainedBg;	
	[SerializeField]
	private Image expBarFill;
	[SerializeField]
	private TextV2 rankTxt;
	[SerializeField]
	private TextV2 textDesc;
	[SerializeField]
	private TextV2 textNumbers;

    void Start()
    {
        RankStorage.Instance.ExpGained += ExpGained;
        textDesc.text = LocalizationManager.Instance.Get("gui.bar.experience.desc");
        Refresh();
    }

    void OnDestroy()
    {
        // RankStorage outlives the bar, so unsubscribing here stops redraws being sent to a
        // destroyed object.
        RankStorage.Instance.ExpGained -= ExpGained;
    }

    private void Refresh()
    {
        var value = RankStorage.Instance.PlayerExpPercentToNextRank;
		rankTxt.text = RankStorage.Instance.PlayerLevel.ToString();
        gainedBg.fillAmount = value;
        expBarFill.fillAmount = value;
        textNumbers.text = string.Format("{0}/{1}", RankStorage.Instance.XP, RankStorage.Instance.RequiredXP);
    }

    private void ExpGained(int currentValue, int delta)
    {
        Refresh();
    }
}
