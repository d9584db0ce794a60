/*
 * Window menu that builds a TraderContent from a prefab instance and forwards Init and the show,
 * hide and show-completed lifecycle to it. On hide it runs a synchronization when the content asks
 * for one. Its saved state re-creates the menu with the default Init.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TraderMenu : WindowMenu
{
    [SerializeField]
    private TextV2 caption;

    [SerializeField]
    private PrefabInstance instanceTraderContent;

    [SerializeField]
    private RawImage craftRewardFade;

    public TraderContent TraderContent { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        FullscreenCloseButtonClicked.AddListener(RaiseMenuClosed);
        caption.text = LocalizationManager.Instance.Get("menu.trader.caption");

        // The content is fetched in Awake, so it exists before Init or Show reach it.
        TraderContent = instanceTraderContent.GetInstance<TraderContent>();
        TraderContent.gameObject.SetActive(true);
    }

    public void Init(bool showSellMenu = false)
    {
        TraderContent.Init(this, craftRewardFade, showSellMenu);
    }

    public override void Show()
    {
        base.Show();
        TraderContent.OnShow();
    }

    public override void Hide()
    {
        // The content is notified before the base hide, and the sync is started only after it and
        // only when the content requests it.
        TraderContent.OnHide();
        base.Hide();

        if (TraderContent.NeedSyncOnHide)
            SyncManager.Instance.Synchronize(false);
    }

    public override void ShowCompleted()
    {
        base.ShowCompleted();
        TraderContent.OnShowCompleted();
    }

    public override void SaveState(out Action<CommonMenu> initializer, out Action<CommonMenu> actionAfterPresent, out bool stopSavingState)
    {
        // A restored menu calls Init with its default, so the sell menu is not reopened.
        initializer = m =>
        {
            var traderMenu = (TraderMenu) m;
            traderMenu.Init();
        };
        actionAfterPresent = null;
        stopSavingState = true;
    }
}
