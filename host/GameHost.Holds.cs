// What the game's components hold in their scene or prefab beside their declared fields, wherever the host
// fills one (the general rules are SceneFiller's).
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameHost
{
    /// What a game component's object holds wherever the host fills one (scene, prefab or asset), by the
    /// component's type and its bases in the game (a generic one by its name without arity): ":Type" is a Type
    /// beside it; "field.path:Type" the object at field.path holds a filled Type (a name that is no field: a child,
    /// made if missing, or a list's entry; an empty field: a prefab where it names a GameObject, else a child), and
    /// a field of a component type is set to it (a blank component of a base type gives way); "field.*.path:Type"
    /// that for each element of field; "field=n" an array or list n entries long (objects made as the scene's
    /// are, else blank values); "field.path=a,b" (numbers for a list of numbers; a number, or x,y,z, for a
    /// number or vector member; ":Type" in a path is the object's component of that type), "field.path=Name" an enum
    /// field set to that value, and "field>other" as in AssetsHold; "field^row:Type,Type" puts the field's object in
    /// a row of its own (a new child of its parent, holding those components); "-field" the field left empty (the
    /// object made for it goes).
    public static readonly Dictionary<string, string[]> ComponentsHold = new Dictionary<string, string[]>
    {
        // The panel lays out its rows, and each resource's text sits in its own row, which the panel fades, hides
        // and lays out.
        { "RewardPanel", new[] {
            ":HorizontalLayoutGroup",
            ":ContentSizeFitter",
            "textCoins^coinsRow:CanvasGroup,HorizontalLayoutGroup",
            "textPrem^premRow:CanvasGroup,HorizontalLayoutGroup",
            "textExp^expRow:CanvasGroup,HorizontalLayoutGroup",
            "textStamina^staminaRow:CanvasGroup,HorizontalLayoutGroup",
            "textBuffs^buffsRow:CanvasGroup,HorizontalLayoutGroup",
            "textShopBox1^shopBox1Row:CanvasGroup,HorizontalLayoutGroup",
            "textLegBox^legBoxRow:CanvasGroup,HorizontalLayoutGroup",
            "textItems^itemsRow:CanvasGroup,HorizontalLayoutGroup",
            "textUnits^unitsRow:CanvasGroup,HorizontalLayoutGroup" } },
        // An offer: its currencies' reward panel, the slots of the bundle's paints, its units' costs and abilities
        // (up to 4 units, as Swat has).
        { "OfferMenu", new[] {
            "currencyRewardPrefabInstance.prefab:RewardPanel",
            "paintImages=1",
            "costManaPrefabInstances=4",
            "costManaPrefabInstances.*.prefab:CostMana",
            "abilityBundlePrefabInstances=2",
            "abilityBundlePrefabInstances.*.prefab:UnitAbilityButton",
            "abilityEachUnitPrefabInstances=8",
            "abilityEachUnitPrefabInstances.*.prefab:UnitAbilityButton" } },
        // An item slot's sections: the empty button, the button with the item (its press events), then nothing.
        { "UpgradeItemSlot", new[] {
            "buttonEmpty>sectionSelectorButtons",
            "buttonWithItem>sectionSelectorButtons",
            "buttonWithItemPointerEvents>buttonWithItem",
            "sectionSelectorButtons.invisible:RectTransform" } },
        // The victory menu's three stars (MissionsStorage.MaxStars); its complexity text's label and outline
        // (MissionComplexityText.Awake); its OK button fades in (VictoryMenu.CoOnRewardPanelAnimationCompleted).
        { "VictoryMenu", new[] {
            "stars=3",
            "missionComplexityText.prefab:TextV2",
            "missionComplexityText.prefab:OutlineV2",
            "buttonOk:CanvasGroup" } },
        // A map mission's stars each play their clip (EmptyStar.Animate); a boss mission's second shows the skull
        // with its animator off (EmptyStar.ActivateStars).
        { "EmptyStar", new[] { "star1:Animator", "star2:Animator", "star3:Animator" } },
        // A tile's menu: three star slots and its reward panel.
        { "EnterTheTileMenu", new[] {
            "stars=3",
            "rewardPanelInstance.prefab:RewardPanel" } },
        // An item's panel greys out when disabled, shows up to three small characteristic panels
        // (SmallCharacteristicPanelsNumPerItem); its sell button sits in a holder shown only for selling, its label
        // (the price) shows a coin the sold coins fly from.
        { "PutItemPanel", new[] {
            ":MaterialGroupReplacer",
            "smallCharPanels=3",
            "buttonSell^sellButtonHolder:",
            "buttonSell.Text:TextV2",
            "buttonSell.Text.coin:Image" } },
        // The time boxes' slots (timeBox1_0 and timeBox1_1 in the config): a claim button and a time-left text each.
        { "TimeBoxesMenu", new[] {
            "buttonsClaim=2",
            "textsTimeLeft=2" } },
        // The craft panel shows the inserted items' characteristics in three small panels.
        { "TraderCraftPanel", new[] { "smallCharPanels=3" } },
        // The weekly event menu's switchers: the leaderboard login, else the start buttons (free, else paid); the
        // Facebook login, else the friends filter. Each button's texts are on it.
        { "WeeklyEventBottomPanel", new[] {
            "gameCenterLoginButton>gameCenterLoginSwitcher",
            "startButtonSwitcher>gameCenterLoginSwitcher",
            "freeStartButton>startButtonSwitcher",
            "paidStartButton>startButtonSwitcher",
            "faceBookLoginButton>faceBookLoginSwitcher",
            "faceBookFilterSwitcher>faceBookLoginSwitcher",
            "gameCenterLoginPlaceHolder>gameCenterLoginButton",
            "gameCenterLoginText>gameCenterLoginButton",
            "freeStartButtonPlaceHolder>freeStartButton",
            "freeStartButtonText>freeStartButton",
            "paidStartButtonPlaceHolder>paidStartButton",
            "paidStartButtonCostNameplate>paidStartButton",
            "faceBookLoginButtonPlaceHolder>faceBookLoginButton",
            "faceBookLoginButtonText>faceBookLoginButton" } },
        // What the prefab instances of the shop's cards and case panels place.
        { "QuestRewardCard", new[] { "titleRewardInstance.prefab:RewardPanel" } },
        { "ButtonBuyBig", new[] { "rewardPanelInstance.prefab:RewardPanel" } },
        { "CasePanel", new[] {
            "rewardPanelInstance.prefab:RewardPanel",
            "buttonOpen:MaterialGroupReplacer" } },
        { "ShopMenuSection", new[] { ":LayoutElement" } },
        { "OpenCasesSection", new[] {
            "leftCasePanelInstance.prefab:CasePanel",
            "rightCasePanelInstance.prefab:CasePanel" } },
        // The opened case's animation calls its handler at its end; the chests come from the chest place's instance.
        { "AssistantPackOpenMenu", new[] {
            ":CanvasGroup",
            "animatorOpenedCase:Image",
            "animatorOpenedCase:AnimationEventHandler",
            "animatorOpenedCase.runtimeAnimatorController.animationClips=CaseOpen_Shop_Box1:OnAnimationEvent@1,CaseOpen_LegBox:OnAnimationEvent@1",
            "chestPlaceInstance.prefab:ChestPlace" } },
        // A links menu's close and canvas group are its content's (LinksMenu overrides ButtonClose and CanvasGroup),
        // so its prefab leaves WindowMenu's own fields empty.
        { "LinksMenu", new[] { "linksMenuContentInstance.prefab:LinksMenuContent", "-buttonClose", "-canvasGroup" } },
        // A loot box's pickup clip: its button hides, the earned icon shows, then it fades.
        { "FxLootItem", new[] { "animator.runtimeAnimatorController.animationClips=start_items,start_items_pickup:OnAnimationEvent@0.1:OnAnimationEvent@0.2:OnAnimationEvent@0.3" } },
        // A battle effect (blood, hits) plays its animator's Fx state.
        { "BaseBattleFx", new[] { "animator.runtimeAnimatorController.animationClips=Fx" } },
        // A zombie's disintegration effect fades its one sprite (the cracks; it reads the first one's colour) and goes.
        { "FxZombieMegaDamage", new[] { "spritesToHide=1" } },
        // A bus skin's door: its frames, and the frame whose event lets the driver out.
        { "BusSkin", new[] {
            "door.original.sprites=door0,door1,door2,door3",
            "door.onFrameEvents=2" } },
        // A dropped barrel's fall: its clip's first event explodes, the second lands it as the barrel it holds; the barrel
        // stands, and its death clip's event removes it.
        { "BarrelDrop", new[] {
            "animator.runtimeAnimatorController.animationClips=item_barrel_drop:OnAnimationEvent@0.2:OnAnimationEvent@0.4",
            "barrelInstance:BarrelBehaviour" } },
        { "BarrelBehaviour", new[] {
            ":BoxCollider",
            "animator.runtimeAnimatorController.animationClips=item_barrel_idle,item_barrel_death:OnAnimationEvent@0.3",
            "healthBar.prefab:FxHealthBar" } },
        // A unit's collider: its diameter is the unit's Width and Depth (CommonUnitBehaviour.SpawnerInitialization). A
        // hired unit steps aside to z 10 at least and RoadTopAfterBusMoved (62) at most (CommonHumanBehaviour.MoveAwayFromBusWay):
        // 10 above the road's edge (GameController.RoadMinZ, 0) and 10 below the bus (BusBehaviour.BusMinZ, 72), so a unit
        // reaches 10 either side of its z (UnitMover.RecalcRandomOffsetY then sends an attacker up to 9 off its target's line,
        // still inside its Front..Back, which UnitTargeter's vertical melee zone of 0 asks for).
        { "BattleUnit", new[] { "capsuleCollider.radius=10" } },
        // A drop's explosion (the barrel's; InsectBehaviour sizes its own): the box the code gives this explosion
        // (BattleParams.InsectJumpColliderSize, 30 each way), a trigger with a rigidbody that lives one physics step of the
        // battle (GameController.Awake's Time.fixedDeltaTime), so the step after its drop meets the units under it.
        { "BoxColliderExplosion", new[] {
            ":BoxCollider",
            ":BoxCollider.size=30,30,30",
            ":Rigidbody",
            "explosionTime=0.016666668" } },
        // A sound list plays its clips through the audio sources on its object.
        { "SoundList", new[] {
            "clips=clip",
            ":AudioSource" } },
        { "UnitButton", new[] { "prefabInstanceUnitLevelIcon.prefab:UnitLevelIcon" } },
        { "ProfileMenu", new[] {
            "soundToggle.prefab:Toggle",
            "musicToggle.prefab:Toggle",
            "tipsToggle.prefab:Toggle",
            "notificationsToggle.prefab:Toggle",
            "CanvasGroup.Background.SettingsGroup.Buttons.FbLoginButtonPrefab:RectTransform" } },
        { "PrivacyAcceptMenu", new[] { "prefabInstanceToggle.prefab:Toggle" } },
        { "ConflictSaveMenu", new[] {
            "saveLocalInstance.prefab:SaveView",
            "saveRemoteInstance.prefab:SaveView" } },
        // Its OK button is a green one (the roulette quest turns its glow off); its buttons' sections in the order of
        // its Section indices: OK, watch video, support, progress bar, claim.
        { "QuestUnitMenu", new[] {
            "buttonWatchVideoInstance.prefab:WatchVideoButton",
            "rewardPanelInstance.prefab:RewardPanel",
            "buttonOk:GreenButton",
            "buttonOk>sectionSelectorButtons",
            "buttonWatchVideoInstance>sectionSelectorButtons",
            "buttonSupport>sectionSelectorButtons",
            "progressBar>sectionSelectorButtons",
            "buttonClaim>sectionSelectorButtons" } },
        { "RankGainedMenu", new[] {
            "rewardPanelInstance.prefab:RewardPanel",
            "buttonOk:PositionChanger" } },
        // A set card's background is its set's sprite by name ("set" + id).
        { "SetSelectCard", new[] {
            "claimButton.prefab:GreenButton",
            "rewardPanel.prefab:RewardPanel",
            "setImages.sprites=set1,set2,set3,set4,set5,set6,set7,set8,set9" } },
        // The deck unit disables the unit button's own Button (BattleDeckMenuUnit.Awake).
        { "BattleDeckMenuUnit", new[] {
            "prefabInstanceUnitButton.prefab:UnitButton",
            "prefabInstanceUnitButton.prefab:Button" } },
        { "WeeklyEventRewardMenu", new[] { "rewardPanelInstance.prefab:RewardPanel" } },
        // The language panel prefab is an image (LanguageSelectPanel.Init colours it).
        { "LanguageSelectMenu", new[] {
            "scroller.m_Viewport:LayoutElement",
            "prefabPanel:Image" } },
        { "ZombiepediaAnimation", new[] { ":Animator" } },
        // A found creature's page (its content types Unit and BossPage, entries 2 and 4 of the page's table, as
        // ZombiepediaManager.GetAllPages gives them) holds a slot, on either side, of the creature's description.
        { "ZombiepediaPage", new[] {
            "contentPrefabs.2.prefab.description:ZombiepediaSlot",
            "contentPrefabs.2.prefab.description.sideType=Both",
            "contentPrefabs.2.prefab.description.element:ZP_description",
            "contentPrefabs.4.prefab.description:ZombiepediaSlot",
            "contentPrefabs.4.prefab.description.sideType=Both",
            "contentPrefabs.4.prefab.description.element:ZP_description" } },
        // The card's bottom sections in the order of its SectionType indices: empty space, the exclusive offer, the
        // bus level note (also the max level's), the upgrade (the item slots' holder, its caption and button), one
        // the code never picks, the automatic upgrade. The upgrade button is a green one, with the upgrade's cost
        // nameplate (SetCostForButtonWithGlow, which shows it again after AnimateUpgrade hid it), as the hire button
        // holds the hire's.
        { "UnitUpgradeContent", new[] {
            "smallCharPanels=3",
            "exclusiveSection.prefab:ExclusiveUnitSection",
            "automaticUpgradeSection.prefab:AutomaticUpgradeSection",
            "prefabInstanceCostMana.prefab:CostMana",
            "sectionSelectorBottomParts.emptySpace:RectTransform",
            "exclusiveSection>sectionSelectorBottomParts",
            "textNeedBusLevel>sectionSelectorBottomParts.needBusLevel",
            "textUnderNeedBusLevel>sectionSelectorBottomParts.needBusLevel",
            "busButtonHolder>sectionSelectorBottomParts.needBusLevel",
            "buttonOpenBusMenu>busButtonHolder",
            "upgradeSlotsHolder>sectionSelectorBottomParts.upgradable",
            "itemsGroup>upgradeSlotsHolder",
            "textUpgradeToLevel>sectionSelectorBottomParts.upgradable",
            "hireButton>buttonHire",
            "buttonUpgrade:GreenButton",
            "upgradeCost>buttonUpgrade",
            "buttonUpgrade>sectionSelectorBottomParts.upgradable",
            "sectionSelectorBottomParts.unused:RectTransform",
            "automaticUpgradeSection>sectionSelectorBottomParts" } },
        // The tiled border's four strips (AnimatedTiledImage.CreateChildren's top, right, bottom, left).
        { "AnimatedTiledImage", new[] {
            "Top:Image",
            "Right:Image",
            "Bottom:Image",
            "Left:Image" } },
        { "UnitParamPanel", new[] {
            "currentValue:OutlineV2",
            "nextValue:OutlineV2" } },
        { "WatchVideoButton", new[] { ":Button" } },
        // The two places RankGainedMenu moves its OK button between.
        { "PositionChanger", new[] { "positions=2" } },
        // The debug menu's currency panel (DebugMenuCurrency, which the menu's code does not name).
        { "DebugMenu", new[] { "currencyPanel:DebugMenuCurrency" } },
        // The unit card's content is the unit's upgrade content (CardMenu casts it).
        { "CardMenu", new[] { "currentContent:UnitUpgradeContent" } },
        // The retry buttons the defeat and pause menus place (RetryButtonsController), and their complexity text's
        // label and outline (MissionComplexityText.Awake).
        { "DefeatMenu", new[] {
            "retryStaminaButtonHolder.prefab:RetryStaminaButton",
            "retryVideoButtonHolder.prefab:RetryVideoButton",
            "missionComplexityText.prefab:TextV2",
            "missionComplexityText.prefab:OutlineV2" } },
        { "PauseMenu", new[] {
            "retryStaminaButtonHolder.prefab:RetryStaminaButton",
            "retryVideoButtonHolder.prefab:RetryVideoButton",
            "missionComplexityText.prefab:TextV2",
            "missionComplexityText.prefab:OutlineV2" } },
        // The victory menu's video reward panel: its watch button and the two reward panels.
        { "VictoryVideoRewardPanel", new[] {
            "buttonWatchVideoInstance.prefab:WatchVideoButton",
            "rewardPanelInstanceFirstThreeStars.prefab:RewardPanel",
            "rewardPanelInstanceFirstVictory.prefab:RewardPanel" } },
        // A PvP unit's health bar places its badge, whose icon is its team's ("PVP_" + team).
        { "FxHealthBar", new[] { "pvpBadgeInstance.prefab:FxPVPBadge" } },
        { "FxPVPBadge", new[] { "icons.sprites=PVP_Left,PVP_Right" } },
    };

    /// Gives a filled game component what ComponentsHold says its object holds (by its type and its bases).
    public static void HoldComponent(Component c)
    {
        for (var t = c == null ? null : c.GetType(); t != null && t.Assembly == GameAssembly; t = t.BaseType)
        {
            string[] holds;
            if (ComponentsHold.TryGetValue(t.Name.Split('`')[0], out holds)) HoldComponent(c, holds);
        }
    }

    /// "-field": the prefab leaves the field empty; the object the filler made for it goes.
    static void LeaveEmpty(Component c, string field)
    {
        var f = FindField(c.GetType(), field);
        var go = f == null ? null : GameObjectOf(f.GetValue(c));
        if (go != null && go != c.gameObject) UnityEngine.Object.DestroyImmediate(go);
        if (f != null) f.SetValue(c, null);
    }

    static void HoldComponent(Component c, string[] holds)
    {
        foreach (var hold in holds)
        {
            int n, star = hold.IndexOf(".*.", StringComparison.Ordinal);
            if (hold[0] == '-') LeaveEmpty(c, hold.Substring(1));
            else if (hold.IndexOf('^') > 0) HoldRow(c, hold);
            else if (hold.IndexOf('>') > 0) PutUnder(c, hold);
            else if (hold.IndexOf('=') < 0 && star < 0) s_Filler.HoldPrefab(c, hold);
            else if (hold.IndexOf('=') < 0)
            {
                var list = Step(c, hold.Substring(0, star)) as System.Collections.IList;
                for (int i = 0; list != null && i < list.Count; i++)
                    s_Filler.HoldPrefab(c, hold.Substring(0, star) + "." + i + hold.Substring(star + 2));
            }
            else if (!int.TryParse(hold.Split('=')[1], out n) || !s_Filler.HoldCount(c, hold)) HoldNames(c, hold);
        }
    }

    /// "field^row:Type,Type": the field's object moves into a new child of its parent, holding those components.
    static void HoldRow(Component c, string hold)
    {
        var parts = hold.Split('^', ':');
        var f = FindField(c.GetType(), parts[0]);
        var value = f == null ? null : f.GetValue(c);
        var t = value is GameObject ? ((GameObject)value).transform : value is Component ? ((Component)value).transform : null;
        if (t == null || t.parent == null)
        {
            Debug.LogError("[host] " + c.GetType().Name + ": can't hold " + hold);
            return;
        }
        if (t.parent.name == parts[1]) return;
        var row = new GameObject(parts[1], typeof(RectTransform));
        row.transform.SetParent(t.parent, false);
        foreach (var name in parts[2].Split(','))
        {
            var type = name.Length == 0 ? null : EngineOrGameType(name);
            if (type != null && row.GetComponent(type) == null) row.AddComponent(type);
        }
        t.SetParent(row.transform, false);
    }

    internal static Type EngineOrGameType(string name)
    {
        return GameAssembly.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name)
            ?? typeof(UnityEngine.UI.Image).Assembly.GetType("UnityEngine.UI." + name);
    }
}
