using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tip on the victory or defeat menu that links to a map menu: tapping it asks the map to open
/// that menu once the player is back there.
/// </summary>
public class LinkHint : MonoBehaviour
{
    public enum HintCategory
    {
        victory,
        defeat
    }

    public enum HintType
    {
        none,
        upgradeTeam,
        timeBoxes,
        pvp
    }

    /// <summary>
    /// A hint: when it may show and which map menu it opens.
    /// </summary>
    public class HintTypeData
    {
        private readonly Func<bool> isAvailable;

        public HintTypeData(HintType type, HintCategory category, MapLoader.RequestedMenu menu, Func<bool> isAvailable)
        {
            HintDataType = type;
            HintDataCategory = category;
            LinkedMenu = menu;
            this.isAvailable = isAvailable;
        }

        public HintType HintDataType { get; private set; }
        public HintCategory HintDataCategory { get; private set; }
        public MapLoader.RequestedMenu LinkedMenu { get; private set; }

        public bool IsAvailableToShow()
        {
            return isAvailable == null || isAvailable();
        }
    }

    /// <summary>
    /// Every hint in the order TipsManager cycles through them.
    /// </summary>
    public static readonly List<HintTypeData> HintTypesData = new List<HintTypeData>
    {
        new HintTypeData(HintType.upgradeTeam, HintCategory.defeat, MapLoader.RequestedMenu.TeamMenu, null),
        new HintTypeData(HintType.timeBoxes, HintCategory.defeat, MapLoader.RequestedMenu.TimeBoxes,
            () => MissionsStorage.Instance.GetTotalEarnedStars() >= WebConfigParams.Instance.TimeBoxesUnlockStars),
        new HintTypeData(HintType.pvp, HintCategory.victory, MapLoader.RequestedMenu.PVPMenu,
            () => PVPManager.Instance.PVPAvailabilityState == PVPManager.PVPAvailability.FightAvailable)
    };

    [SerializeField] private TextV2 text;
    [SerializeField] private Button button;
    [SerializeField] private GameObject selectedMark;

    private HintTypeData data;

    public void Init(HintType type)
    {
        data = HintTypesData.Find(d => d.HintDataType == type);
        if (data == null)
        {
            throw new ArgumentException("Unknown link hint: " + type);
        }

        if (text != null)
        {
            text.text = LocalizationManager.Instance.Get("gui.linkhint." + type);
        }
        if (selectedMark != null)
        {
            selectedMark.SetActive(false);
        }
        if (button != null)
        {
            button.onClick.RemoveListener(OnClicked);
            button.onClick.AddListener(OnClicked);
        }
    }

    private void OnClicked()
    {
        MapLoader.RequestMenu(data.LinkedMenu);
        if (selectedMark != null)
        {
            selectedMark.SetActive(true);
        }
    }
}
