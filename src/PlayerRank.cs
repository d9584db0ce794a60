/*
 * Shows the player level and a fill toward the next rank from RankStorage, redrawn on each
 * ExpGained event, and opens the profile menu when its button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerRank : MonoBehaviour
{
    [SerializeField]
    private Image gainedBg;
    [SerializeField]
    private TextV2 rankTxt;
    [SerializeField]
    private Button rankBtn;

    public Image Icon { get { return gainedBg; } }

    void Start()
    {
        rankBtn.onClick.AddListener(OnRankBtnClicked);
        RankStorage.Instance.ExpGained += OnExpGained;

        Refresh();
    }

    void OnDestroy()
    {
        rankBtn.onClick.RemoveListener(OnRankBtnClicked);
        RankStorage.Instance.ExpGained -= OnExpGained;
    }

    private void Refresh()
    {
        var value = RankStorage.Instance.PlayerExpPercentToNextRank;
        rankTxt.text = RankStorage.Instance.PlayerLevel.ToString();
        gainedBg.fillAmount = value;
    }

    private void OnRankBtnClicked()
    {
        // With no menu open the profile is presented plainly; over another menu all menus are
        // hidden first; if the profile is already current, nothing happens.
        if (MenuManager.Instance.CurrentMenu == null)
        {
            MenuManager.Instance.Present<ProfileMenu>(null, MenuManager.PresentMenuOptions.None);
        }
        else if (!(MenuManager.Instance.CurrentMenu is ProfileMenu))
        {
            MenuManager.Instance.Present<ProfileMenu>(null, MenuManager.PresentMenuOptions.HideAllMenus);
        }
    }

    private void OnExpGained(int current, int delta)
    {
        Refresh();
    }
}
