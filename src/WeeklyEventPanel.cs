/*
 * Renders one weekly event leaderboard row: rank, level, nick, best and total scores, and an
 * optional Facebook picture. Colors come from row parity or from the player's own highlight.
 * Clicking the row's button opens a BattleDeckMenu with that row's deck. MarkAsMe must come after
 * Init, because Init resets isMe and every color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventPanel : MonoBehaviour
{
    public bool IsShowBattleDeckButtonEnabled
    {
        get { return isShowBattleDeckButtonEnabled; }
        set { isShowBattleDeckButtonEnabled = value; }
    }
    
    [SerializeField] Image backgroundImage;
    [SerializeField] TextV2 rankText;
    [SerializeField] TextV2 levelText;
    [SerializeField] TextV2 nickText;
    [SerializeField] TextV2 bestText;
    [SerializeField] TextV2 totalText;
    [SerializeField] Button showBattleDeckButton;
    [SerializeField] FbUserPicture picture;
    
    /// <summary>
    /// Zero-based rank; -1 marks a gap row, shown as ". . ." and unable to open a deck.
    /// </summary>
    private int panelIndex;
    private bool isMe;
    /// <summary>
    /// Non-empty only when Init got a Facebook id; then the deck comes from friend results instead
    /// of the top list.
    /// </summary>
    private string fbid = String.Empty;

    private bool isShowBattleDeckButtonEnabled = true;
    
    /// <summary>
    /// Enum values double as keys into the panel color table; Even and Uneven match panelIndex % 2.
    /// </summary>
    public enum PanelType
    {
        Me = -1,
        Even = 0,
        Uneven = 1
    }

    private void Awake()
    {
        showBattleDeckButton.onClick.AddListener(OnShowBattleDeckButtonClicked);
    }

    void OnShowBattleDeckButtonClicked()
    {
        if (!IsShowBattleDeckButtonEnabled)
        {
            return;
        }
        
        // Clicks do nothing for gap rows, or for the player's own row when it has a Facebook id.
        if (panelIndex == -1)
            return;
        
        if (isMe && !String.IsNullOrEmpty(fbid))
            return;
        
        var battleDeck = !String.IsNullOrEmpty(fbid) ? WeeklyEventManager.Instance.FbFriendsResults[FacebookManager.FbFriends.GetFriendById(fbid)].Deck : WeeklyEventManager.Instance.Top[panelIndex].Deck;

        // Only odd deck sizes from 3 to 13 open the menu: 5 passes, while 4 and 15 are ignored.
        if (battleDeck.Length < 3 || battleDeck.Length > 13 || battleDeck.Length % 2 == 0) return;
        
        MenuManager.Instance.Present<BattleDeckMenu>(m =>
        {
            var corners = new Vector3[4];
            ((RectTransform) gameObject.transform).GetWorldCorners(corners);
            // Places the menu at the middle of the row's top edge (corners 1 and 2 are top-left
            // and top-right), converts it to the menu's local space and moves it 15 units down.
            Vector3 pos = m.transform.InverseTransformPoint((corners[1] + corners[2]) / 2) + new Vector3(0, -15);
            m.Init(battleDeck, pos);
        });
    }

    public void MarkAsMe()
    {
        isMe = true;
        backgroundImage.color = Colors.LBPanelColors[PanelType.Me];
        var textCol = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.CommonMe];
        var totalTextCol = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.TotalMe];
        rankText.color = textCol;
        levelText.color = textCol;
        nickText.color = textCol;
        bestText.color = textCol;
        totalText.color = totalTextCol;
    }
    
    public void Init(int panelIndex, string playerLevel, string nick, string best, string total, string playerFbid = null)
    {
        this.panelIndex = panelIndex;
        levelText.text = playerLevel;
        nickText.text = nick;
        // Empty or null scores display as 0.
        bestText.text = !String.IsNullOrEmpty(best) ? best : "0";
        totalText.text = !String.IsNullOrEmpty(total) ? total : "0";
        isMe = false;
        // The picture is shown and fbid stored only when an id is given.
        if (!String.IsNullOrEmpty(playerFbid))
        {
            picture.gameObject.SetActive(true);
            picture.Init(playerFbid);
            fbid = playerFbid;
        }
        
        // Rank displays one-based: index 0 reads 1.
        rankText.text = panelIndex == -1 ? ". . ." : (panelIndex + 1).ToString();
        // Alternates background by parity; index -1 gives -1 % 2 = -1 in C#, which casts to
        // PanelType.Me.
        backgroundImage.color = Colors.LBPanelColors[(PanelType) (panelIndex % 2)];
        var textCol = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.CommonOther];
        var totalTextCol = Colors.LBPanelTextColors[WeeklyEventManager.Instance.EventData.EventType][Colors.LBPanelsTextColorsEnum.TotalOther];
        rankText.color = textCol;
        levelText.color = textCol;
        nickText.color = textCol;
        bestText.color = textCol;
        totalText.color = totalTextCol;
    }
}
