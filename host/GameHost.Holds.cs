// What the game's components hold in their scene or prefab beside their declared fields, wherever the host
// fills one (the general rules are SceneFiller's).
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class GameHost
{
    /// What an object of a game component holds wherever the host fills one (scene, prefab or asset), by the
    /// component's type: ":Type" is a component beside it; "field^row:Type,Type" puts the field's object in a row of
    /// its own (a new child of its parent, holding those components); "field=count" gives an array or list of
    /// objects that many; "field>other" makes the field's object the next child of other's; "field.path:Type" is
    /// as in With, "field.*.path:Type" for each element of field.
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
            "textUnits^unitsRow:CanvasGroup,HorizontalLayoutGroup",
        } },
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
            "abilityEachUnitPrefabInstances.*.prefab:UnitAbilityButton",
        } },
        // An item slot's sections: the empty button, the button with the item (its press events), then nothing.
        { "UpgradeItemSlot`1", new[] {
            "buttonEmpty>sectionSelectorButtons",
            "buttonWithItem>sectionSelectorButtons",
            "buttonWithItemPointerEvents>buttonWithItem",
            "sectionSelectorButtons.invisible:RectTransform",
        } },
        // The victory menu's three stars (MissionsStorage.MaxStars).
        { "VictoryMenu", new[] {
            "stars=3",
        } },
        // A tile's menu: three star slots and its reward panel.
        { "EnterTheTileMenu", new[] {
            "stars=3",
            "rewardPanelInstance.prefab:RewardPanel",
        } },
        // An item's panel greys out when disabled, shows up to three small characteristic panels
        // (SmallCharacteristicPanelsNumPerItem); its sell button sits in a holder shown only for selling, its label
        // (the price) shows a coin the sold coins fly from.
        { "PutItemPanel", new[] {
            ":MaterialGroupReplacer",
            "smallCharPanels=3",
            "buttonSell^sellButtonHolder:",
            "buttonSell.Text:TextV2",
            "buttonSell.Text.coin:Image",
        } },
        // The time boxes' slots (timeBox1_0 and timeBox1_1 in the config): a claim button and a time-left text each.
        { "TimeBoxesMenu", new[] {
            "buttonsClaim=2",
            "textsTimeLeft=2",
        } },
        // The craft panel shows the inserted items' characteristics in three small panels.
        { "TraderCraftPanel", new[] {
            "smallCharPanels=3",
        } },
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
            "faceBookLoginButtonText>faceBookLoginButton",
        } },
    };

    /// Gives a filled game component what ComponentsHold says its object holds (by its type and its bases).
    public static void HoldComponent(Component c)
    {
        for (var t = c == null ? null : c.GetType(); t != null && t.Assembly == GameAssembly; t = t.BaseType)
        {
            string[] holds;
            if (ComponentsHold.TryGetValue(t.Name, out holds)) HoldComponent(c, holds);
        }
    }

    static void HoldComponent(Component c, string[] holds)
    {
        foreach (var hold in holds)
        {
            if (hold.StartsWith(":")) { AddTo(c.gameObject, hold.Substring(1)); continue; }
            if (hold.IndexOf('=') >= 0) { MakeMany(c, hold); continue; }
            if (hold.IndexOf(".*.", StringComparison.Ordinal) > 0) { EachBeside(c, hold); continue; }
            if (hold.IndexOf('>') > 0) { PutUnder(c, hold); continue; }
            if (hold.IndexOf('^') < 0) { AddBeside(c, hold); continue; }
            var parts = hold.Split('^', ':');
            var f = FindField(c.GetType(), parts[0]);
            var value = f == null ? null : f.GetValue(c);
            var t = value is GameObject ? ((GameObject)value).transform : value is Component ? ((Component)value).transform : null;
            if (t == null || t.parent == null)
            {
                Debug.LogError("[host] " + c.GetType().Name + ": can't hold " + hold);
                continue;
            }
            if (t.parent.name == parts[1]) continue;
            var row = new GameObject(parts[1], typeof(RectTransform));
            row.transform.SetParent(t.parent, false);
            foreach (var name in parts[2].Split(','))
                if (name.Length > 0) AddTo(row, name);
            t.SetParent(row.transform, false);
        }
    }

    /// "field.*.path:Type": as With, for each element of the list at field.
    static void EachBeside(Component c, string hold)
    {
        int star = hold.IndexOf(".*.", StringComparison.Ordinal);
        var f = FindField(c.GetType(), hold.Substring(0, star));
        var list = f == null ? null : f.GetValue(c) as System.Collections.IList;
        for (int i = 0; list != null && i < list.Count; i++)
            AddBeside(c, hold.Substring(0, star) + "." + i + hold.Substring(star + 2));
    }

    static void AddTo(GameObject go, string typeName)
    {
        var type = EngineOrGameType(typeName);
        if (type != null && go.GetComponent(type) == null) go.AddComponent(type);
    }

    /// "field=count": an empty array or list of objects or components gets count objects made as the scene's are.
    static void MakeMany(Component c, string hold)
    {
        var parts = hold.Split('=');
        var f = FindField(c.GetType(), parts[0]);
        var list = f == null ? null : f.GetValue(c) as System.Collections.IList;
        var element = f == null ? null : f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : null;
        if (element == null || !(typeof(Component).IsAssignableFrom(element) || element == typeof(GameObject)))
        {
            Debug.LogError("[host] " + c.GetType().Name + ": can't hold " + hold);
            return;
        }
        if (list != null && list.Count > 0) return;
        int n = int.Parse(parts[1]);
        var made = f.FieldType.IsArray ? (System.Collections.IList)Array.CreateInstance(element, n) : (System.Collections.IList)Activator.CreateInstance(f.FieldType);
        for (int i = 0; i < n; i++)
        {
            var o = s_Filler.MakeChild(element, parts[0] + i, c.transform);
            if (f.FieldType.IsArray) made[i] = o; else made.Add(o);
        }
        f.SetValue(c, made);
    }

    static Type EngineOrGameType(string name)
    {
        return GameAssembly.GetType(name) ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name)
            ?? typeof(UnityEngine.UI.Image).Assembly.GetType("UnityEngine.UI." + name);
    }
}
