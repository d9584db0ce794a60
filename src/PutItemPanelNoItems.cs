/*
 * Shows a fallback panel when a put-item menu has no items to offer, with up to four small buttons
 * that point to other ways of getting one. Awake wires each button to its index. Init must then
 * run: on first use it builds a list of four handlers whose order matches the buttons, panels and
 * button texts arrays by index. For each index, Init combines the handler's own IsSuitable check
 * with the menu options to show or hide the panel. A later click calls the handler at that same
 * index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PutItemPanelNoItems : MonoBehaviour
{
    public enum Mode { UnitUpgrade, Seller }

    [SerializeField]
    private TextV2 text;
    [SerializeField]
    private Transform[] panels;
    [SerializeField]
    private Button[] buttons;
    [SerializeField]
    private TextV2[] textsInButtons;

    public CommonMenu ParentMenu { get; private set; }

    /// <summary>
    /// Built once on the first Init and reused by later calls, so state such as the battle
    /// handler's mission id carries over until it is overwritten.
    /// </summary>
    private PutItemPanelNoItems.NoItemInitializer[] initializers;

    private void Awake()
    {
        for (int i = 0; i < buttons.Length; i++)
        {
            // A per-iteration copy is needed because the lambda would otherwise capture the single
            // shared loop variable, and every button would then report buttons.Length.
            int indexCopy = i;
            buttons[i].onClick.AddListener(() => OnSmallButtonClicked(indexCopy));
        }
    }

    public void Init(CommonMenu parentMenu, PutItemMenuOptions options)
    {
        ParentMenu = parentMenu;
        text.text = LocalizationManager.Instance.Get("gui.menu.putitem.noItems");

        if (initializers == null)
        {
            // The order here is the index contract: button 0 is seller, 1 is battle, 2 is open
            // shop and 3 is time boxes. With more than four buttons, the loop below would index
            // past this array.
            initializers = new PutItemPanelNoItems.NoItemInitializer[] {
                new PutItemPanelNoItems.NoItem_seller(),
                new PutItemPanelNoItems.NoItem_battle(),
                new PutItemPanelNoItems.NoItem_openShop(),
                new PutItemPanelNoItems.NoItem_timeBoxes() };
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            var initializer = initializers[i];
            
            bool active = initializer.IsSuitable;
            if (initializer is PutItemPanelNoItems.NoItem_seller) {
                // DenySellerButton overrides everything else. Otherwise, if either battle
                // predicate is set, the seller must also hold a matching reward. For example, an
                // unlocked seller with IsRewardSuitable set but no matching reward gives active =
                // false.
                bool hasItemFromBattle = options.IsItemFromBattleNeeded != null || options.IsRewardSuitable!=null;
                if (options.DenySellerButton) {
                    active = false;
                } else if (active&& hasItemFromBattle) {
                    active = SellerManager.Instance.HasRewardToSell(options.IsItemFromBattleNeeded, options.IsRewardSuitable);
                } 
            }
            else if(initializer is PutItemPanelNoItems.NoItem_battle) {
                // The battle handler's IsSuitable is not used here. The panel shows only when
                // IsItemFromBattleNeeded is given and a mission for it is found, and that
                // mission's id is stored for the click.
                active = false;
                if(options.IsItemFromBattleNeeded != null) {
                    var m = MissionsStorage.Instance.FindMissionForItemSearch(options.IsItemFromBattleNeeded);
                    if (m != null) {
                        ((PutItemPanelNoItems.NoItem_battle)initializer).MissionIdForItemSearch = m.Id;
                        active = true;
                    }
                }
                
            }else if (initializer is PutItemPanelNoItems.NoItem_timeBoxes) {
                if (options.DenyTimeBoxButton) {
                    active = false;
                }
            }

            panels[i].gameObject.SetActive(active);
            // Whatever the handler decided, a panel with this object name is kept hidden.
            if (panels[i].gameObject.name.Equals("PanelFindItemOpenShop")){
                panels[i].gameObject.SetActive(false);
            }
            // Texts are refreshed only for shown panels; hidden ones keep whatever text they had
            // before.
            if (active)
            {
                Debug.Log("商店按钮显示");
                textsInButtons[i].text = LocalizationManager.Instance.Get(initializers[i].ButtonLocalization);

            }
        }
    }

    private void OnSmallButtonClicked(int buttonIndex)
    {
        Debug.Log("PutItemPanelNoItems.OnSmallButtonClicked::::::::::"+buttonIndex);
        // Relies on Init having run first, since initializers is null until then.
        initializers[buttonIndex].ButtonPressed();
    }

    private abstract class NoItemInitializer
    {
        public abstract string ButtonLocalization { get; }
        //抽象属性 IsSuitable 不管是 NoItem_seller 、NoItem_battle 、NoItem_openShop 、 NoItem_timeBoxes
        //这个四个类 都必须要重写这个 bool 类型的 IsSuitable
        public abstract bool IsSuitable { get; }
        public abstract void ButtonPressed();
    }

    private class NoItem_openShop : NoItemInitializer
    {
        public override string ButtonLocalization { get { return "gui.menu.putitem.openShop"; } }
        public override bool IsSuitable { get { return true; } }
        public override void ButtonPressed() { 
            Debug.Log(":::::::PutItemPanelNoItems.ButtonPressed::::::::::::"); 
        }
    }

    private class NoItem_seller : NoItemInitializer
    {
        public override string ButtonLocalization { get { return "menu.trader.caption"; } }
        public override bool IsSuitable { get { return SellerManager.Instance.IsSellerUnlocked; } }
        public override void ButtonPressed() { Debug.Log("PutItemPanelNoItems.ButtonPressed"); }
    }

    private class NoItem_battle : PutItemPanelNoItems.NoItemInitializer
    {
        public int MissionIdForItemSearch { get; set; }

        public override string ButtonLocalization { get { return "gui.btn.tobattle"; } }
        public override bool IsSuitable { get { return true; } }

        public override void ButtonPressed()
        {
            var m = MissionsStorage.Instance.GetMission(MissionIdForItemSearch);
            // The mission is looked up again by the id stored in Init. The battle menu is
            // presented only once the set change calls back, and all other menus are hidden and
            // restored when it closes.
            SetManager.Instance.ChangeSet(m.SetId, () => MenuManager.Instance.Present<EnterTheBattleMenu>(
                presentedMenu => presentedMenu.Init(m, true), MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed)
            );
        }
    }

    private class NoItem_timeBoxes : PutItemPanelNoItems.NoItemInitializer
    {
        public override string ButtonLocalization { get { return "gui.menu.putitem.findItem"; } }

        public override bool IsSuitable
        {
            // Also must have time boxes to claim
            get { return TimeBoxes.Instance.IsFeatureAvailable && TimeBoxes.Instance.CanClaim; }
        }

        public override void ButtonPressed()
        {
            // open time boxes
            MenuManager.Instance.Present<TimeBoxesMenu>(
                m => m.Init(),
                MenuManager.PresentMenuOptions.HideAllMenusAndRestoreOnPresentedMenuClosed
            );
        }
    }
}
