/*
 * Central palette for UI and effects: fixed colors as static readonly fields, plus lookup tables
 * keyed by enums for weekly events, leaderboard panels, currencies, battle resources, buffs and
 * mission levels, and one cached shader property id. Values are written as Color32 bytes and,
 * except in the tables typed as Color32, stored as float Color through Unity's implicit
 * conversion, so a byte of 153 becomes 0.6. Helper methods replace alpha, copy colors, set or
 * tween a particle system's start color through DOTween, and turn text into a color from a hex
 * token or from four space-separated bytes.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Colors {

    /// <summary>
    /// Resolves a shader property name to Unity's integer id once, at construction, so material
    /// calls can pass the id instead of looking up the string each time.
    /// </summary>
    public class ShaderProperty {

        private int id;
        
        public ShaderProperty(string name){
            this.id = UnityEngine.Shader.PropertyToID(name);
        }
        
        public int Id => id;
    }

    public static readonly Color MoneyText = new Color32(255, 255, 102, 255);
    public static readonly Color MoneyTextInsufficient = new Color32(255, 051, 051, 255);
    public static readonly Color GreenAvailableText = new Color32(120, 207, 14, 255);
    public static readonly Color ZombiepediaFade = new Color32(130, 150, 140, 255);
    public static readonly Color AdsBackground = Color.white;

    /// <summary>
    /// Alpha 153 of 255 converts to 0.6, a partly transparent black.
    /// </summary>
    public static readonly Color FadeBlack = new Color32(0, 0, 0, 153);
    public static readonly Color FreezeEffectColor = new Color32(204, 255, 255, 255);
    /// <summary>
    /// Static initializers run in textual order, so this field must stay below FreezeEffectColor.
    /// If it were moved above, it would read the default Color and become black at alpha 0.5. As
    /// written, it is the same pale cyan with alpha 0.5.
    /// </summary>
    public static readonly Color FreezeEffectColorHidden = ChangeAlpha(FreezeEffectColor, 0.5f);
    /// <summary>
    /// This and TransparantWhite hold the same value: white with alpha 0, fully transparent.
    /// </summary>
    public static readonly Color DefaultUnitColor = new Color32(255, 255, 255, 0);
    public static readonly Color TransparantWhite = new Color32(255, 255, 255, 0);

    /// <summary>
    /// These outline colors carry alpha 128, about 0.5 after conversion.
    /// </summary>
    public static readonly Color GrayOutlineText = new Color32(73, 82, 79, 128);
    public static readonly Color DarkOutlineText = new Color32(45, 51, 48, 128);
    public static readonly Color PoisonColor = new Color32(166, 255, 0, 255);
    public static readonly Color ProgressBarGreen = new Color32(78, 123, 21, 255);
    public static readonly Color ProgressBarYellow = new Color32(255, 181, 6, 255);

    /// <summary>
    /// Indexing any of these tables with a key that has no entry throws KeyNotFoundException. This
    /// table differs from WeeklyEventColors only in the Rage entry.
    /// </summary>
    public static readonly Dictionary<WeeklyEventManager.EventTypes, Color> WeeklyEventPrimaryColors = new Dictionary<WeeklyEventManager.EventTypes, Color> {
        {WeeklyEventManager.EventTypes.CornFarm, new Color32(255, 102, 210, 255)},
        {WeeklyEventManager.EventTypes.WallMart, new Color32(126, 220, 213, 255)},
        {WeeklyEventManager.EventTypes.Rage, new Color32(92, 111, 253, 255)},
        {WeeklyEventManager.EventTypes.Halloween, new Color32(255,102,000,255)},
        {WeeklyEventManager.EventTypes.Xmas, new Color32(255, 255, 255, 255)}
};

    public static readonly Dictionary<WeeklyEventManager.EventTypes, Color> WeeklyEventColors = new Dictionary<WeeklyEventManager.EventTypes, Color> {
        {WeeklyEventManager.EventTypes.CornFarm, new Color32(255, 102, 210, 255)},
        {WeeklyEventManager.EventTypes.WallMart, new Color32(126, 220, 213, 255)},
        {WeeklyEventManager.EventTypes.Rage, new Color32(126, 220, 213, 255)},
        {WeeklyEventManager.EventTypes.Halloween, new Color32(255,102,000,255)},
        {WeeklyEventManager.EventTypes.Xmas, new Color32(255, 255, 255, 255)}
    };
    
        public static readonly Dictionary<WeeklyEventManager.EventTypes, Color> WeeklyEventMenuBloodColors = new Dictionary<WeeklyEventManager.EventTypes, Color> {
        {WeeklyEventManager.EventTypes.CornFarm, new Color32(031, 000, 069, 255)},
        {WeeklyEventManager.EventTypes.WallMart, new Color32(069, 000, 038, 255)},
        {WeeklyEventManager.EventTypes.Rage, new Color32(163, 041, 000, 255)},
        {WeeklyEventManager.EventTypes.Halloween, new Color32(163, 041, 000, 255)},
        {WeeklyEventManager.EventTypes.Xmas, new Color32(031, 000, 069, 255)}
    };

    /// <summary>
    /// Uneven has alpha 0, so those rows get no visible fill. Me uses the same green as
    /// ProgressBarGreen.
    /// </summary>
    public static readonly Dictionary<WeeklyEventPanel.PanelType, Color> LBPanelColors = new Dictionary<WeeklyEventPanel.PanelType, Color> {
        {WeeklyEventPanel.PanelType.Even, new Color32(93, 107, 102, 255)},
        {WeeklyEventPanel.PanelType.Uneven, new Color32(93, 107, 102, 0)},
        {WeeklyEventPanel.PanelType.Me, new Color32(78, 123, 21, 255)}
};

    /// <summary>
    /// Two-level lookup: the event type first, then the text role, with values kept as Color32.
    /// Every listed event defines all four roles. Only Halloween departs from the shared set, with
    /// white for both Me roles and orange for both Other roles.
    /// </summary>
    public static readonly Dictionary<WeeklyEventManager.EventTypes, Dictionary<LBPanelsTextColorsEnum, Color32>> LBPanelTextColors =
        new Dictionary<WeeklyEventManager.EventTypes, Dictionary<LBPanelsTextColorsEnum, Color32>> {
            {
                WeeklyEventManager.EventTypes.CornFarm, new Dictionary<LBPanelsTextColorsEnum, Color32> {
                    {LBPanelsTextColorsEnum.CommonMe, new Color32(255, 255, 255, 255)},
                    {LBPanelsTextColorsEnum.TotalMe, new Color32(255, 102, 255, 255)},
                    {LBPanelsTextColorsEnum.CommonOther, new Color32(110, 165, 159, 255)},
                    {LBPanelsTextColorsEnum.TotalOther, new Color32(159, 105, 164, 255)}
                }
            },
            {
                WeeklyEventManager.EventTypes.WallMart, new Dictionary<LBPanelsTextColorsEnum, Color32> {
                    {LBPanelsTextColorsEnum.CommonMe, new Color32(255, 255, 255, 255)},
                    {LBPanelsTextColorsEnum.TotalMe, new Color32(255, 102, 255, 255)},
                    {LBPanelsTextColorsEnum.CommonOther, new Color32(110, 165, 159, 255)},
                    {LBPanelsTextColorsEnum.TotalOther, new Color32(159, 105, 164, 255)}
                }
            },
            {
                WeeklyEventManager.EventTypes.Xmas, new Dictionary<LBPanelsTextColorsEnum, Color32> {
                    {LBPanelsTextColorsEnum.CommonMe, new Color32(255, 255, 255, 255)},
                    {LBPanelsTextColorsEnum.TotalMe, new Color32(255, 102, 255, 255)},
                    {LBPanelsTextColorsEnum.CommonOther, new Color32(110, 165, 159, 255)},
                    {LBPanelsTextColorsEnum.TotalOther, new Color32(159, 105, 164, 255)}
                }
            },
            {
                WeeklyEventManager.EventTypes.Halloween, new Dictionary<LBPanelsTextColorsEnum, Color32> {
                    {LBPanelsTextColorsEnum.CommonMe, new Color32(255, 255, 255, 255)},
                    {LBPanelsTextColorsEnum.TotalMe, new Color32(255, 255, 255, 255)},
                    {LBPanelsTextColorsEnum.CommonOther, new Color32(255, 102, 000, 255)},
                    {LBPanelsTextColorsEnum.TotalOther, new Color32(255, 102, 000, 255)}
                }
            },
            {
                WeeklyEventManager.EventTypes.Rage, new Dictionary<LBPanelsTextColorsEnum, Color32> {
                    {LBPanelsTextColorsEnum.CommonMe, new Color32(255, 255, 255, 255)},
                    {LBPanelsTextColorsEnum.TotalMe, new Color32(255, 102, 255, 255)},
                    {LBPanelsTextColorsEnum.CommonOther, new Color32(110, 165, 159, 255)},
                    {LBPanelsTextColorsEnum.TotalOther, new Color32(159, 105, 164, 255)}
                }
            }
        };

    public static readonly Dictionary<PutItemPanelColorsEnum, Color> PutItemPanelColors = new Dictionary<PutItemPanelColorsEnum, Color>() {
        {PutItemPanelColorsEnum.CommonPanelBG, new Color32(190, 190, 174, 255)},
        {PutItemPanelColorsEnum.CommonIconBG, new Color32(169, 173, 162, 255)},
        {PutItemPanelColorsEnum.SelectedPanelBG, new Color32(146, 150, 133, 255)}
    };

    public static readonly Dictionary<InGameCurrencies, Color> InGameCurrenciesColors = new Dictionary<InGameCurrencies, Color> {
        {InGameCurrencies.Coins, new Color32(255, 255, 102, 255)},
        {InGameCurrencies.Prem, new Color32(153, 255, 0, 255)}
    };

    public static readonly Dictionary<WaterManager.Resource, Color> ActiveBattleButtonColors = new Dictionary<WaterManager.Resource, Color> {
        {WaterManager.Resource.Water, new Color32(102, 255, 255, 255)},
        {WaterManager.Resource.Rage, new Color32(255, 051, 153, 255)}
};

    public static readonly Dictionary<WaterManager.Resource, Color> InActiveBattleButtonColors = new Dictionary<WaterManager.Resource, Color> {
        {WaterManager.Resource.Water, new Color32(059, 093, 086, 255)},
        {WaterManager.Resource.Rage, new Color32(097, 042, 060, 255)}
    };

    public static readonly Dictionary<WaterManager.Resource, Color> BlinkingBarColors = new Dictionary<WaterManager.Resource, Color> {
        {WaterManager.Resource.Water, new Color32(000, 157, 239, 255)},
        {WaterManager.Resource.Rage, new Color32(194, 002, 002, 255)}
    };

    public static readonly Dictionary<BuffManager.Type, Color> BuffColors = new Dictionary<BuffManager.Type, Color> {
        {BuffManager.Type.EnhancedTeam, new Color32(255, 000, 000, 255)},
        {BuffManager.Type.ImprovedGenerator, new Color32(000, 157, 239, 255)},
        {BuffManager.Type.EnergyDrink, new Color32(255, 002, 242, 255)}
    };

    /// <summary>
    /// Maps an exact source color to its replacement. Keys are structs compared field by field, so
    /// a match needs all four channels equal, alpha included.
    /// </summary>
    public static readonly Dictionary<Color32, Color32> ZombiepediaUnitParamsRepaint = new Dictionary<Color32, Color32> {
        {new Color32(073, 086, 081, 255), new Color32(037, 032, 034, 255)},
        {new Color32(107, 118, 114, 255), new Color32(080, 080, 080, 255)}
    };

    /// <summary>
    /// Keyed by plain ints; only 0 through 3 have entries, and any other value throws on indexer
    /// lookup.
    /// </summary>
    public static readonly Dictionary<int, Color32> MissionComplexitiesColors = new Dictionary<int, Color32> {
        {0, new Color32(121, 207, 002, 255)},
        {1, new Color32(204, 207, 206, 255)},
        {2, new Color32(217, 085, 046, 255)},
        {3, new Color32(255, 103, 247, 255)}
    };

    /// <summary>
    /// Built during static initialization, so the id is resolved the first time the class is used.
    /// </summary>
    public static readonly ShaderProperty LerpColor = new ShaderProperty("_LerpColor");

    public enum   CommonEnum {

        None,
        Green,
        Yellow,

    }

    public enum LBPanelsTextColorsEnum {

        CommonMe,
        TotalMe,
        CommonOther,
        TotalOther

    }
    
    public enum PutItemPanelColorsEnum {
        CommonPanelBG,
        CommonIconBG,
        SelectedPanelBG
    }

    #region Methods

    /// <summary>
    /// Keeps RGB and replaces alpha, which is on the 0 to 1 scale. For example, FreezeEffectColor
    /// with 0.5 keeps (0.8, 1, 1) and gets alpha 0.5.
    /// </summary>
    public static Color ChangeAlpha(Color color, float alpha)
    => new Color(color.r, color.g, color.b, alpha);
    /// <summary>
    /// An extension on Color, callable as color.Clone(); it builds a new Color from the same four
    /// channels.
    /// </summary>
    public static Color Clone(this Color color) => new Color(color.r, color.g, color.b, color.a);

    /// <summary>
    /// main and startColor both hand back structs. The gradient is therefore read, its constant
    /// color changed, and then assigned back; without the final assignment the new color would not
    /// reach the particle system.
    /// </summary>
    public static void SetParticlesStartColor(ParticleSystem system, Color color) {
        var main = system.main;
        var startColor = main.startColor;
        startColor.color = color;
        main.startColor = startColor;
    }

    /// <summary>
    /// DOTween.ToAlpha reads the current start color through the getter and moves only its alpha
    /// toward toValue (0 to 1) over duration seconds, keeping RGB. Each step is written back
    /// through SetParticlesStartColor. Only the start color changes, so particles already emitted
    /// keep their color. onComplete defaults to null.
    /// </summary>
    public static Tweener TweenParticles(ParticleSystem system, float toValue, float duration,
        TweenCallback onComplete = null)
        => DOTween.ToAlpha(() => system.main.startColor.color,
            x => SetParticlesStartColor(system, x), toValue, duration).OnComplete(onComplete);

    /// <summary>
    /// Fades the start alpha to 0; onComplete runs when the tween finishes.
    /// </summary>
    public static Tweener HideParticles(ParticleSystem system, float duration, TweenCallback onComplete)
        => TweenParticles(system, 0, duration, onComplete);

    /// <summary>
    /// Adds the leading '#' that TryParseHtmlString needs for hex input, so "FF6600" and "#FF6600"
    /// parse the same. Input that still fails to parse yields white rather than an error.
    /// </summary>
    private static Color HexToColor(string hex) {
        if (!hex.StartsWith("#")) {
            hex = "#" + hex;
        }

        if (ColorUtility.TryParseHtmlString(hex, out var color)) {
            return color;
        }

        return Color.white;
    }

    /// <summary>
    /// A single token is read as hex; otherwise the first four tokens are read as bytes r, g, b, a.
    /// For example, "255 102 0 255" gives opaque orange. RemoveEmptyEntries drops repeated spaces,
    /// and tokens after the fourth are ignored. The byte branch throws on non-numeric tokens, on
    /// values over 255, or on fewer than four tokens. A blank string yields no tokens and ends up
    /// in that branch.
    /// </summary>
    public static Color Parse(string str) {
        var arr = str.Split(new []{' '}, StringSplitOptions.RemoveEmptyEntries);
        if (arr.Length == 1) {
            return HexToColor(arr[0]);
        } else {
            var r = Convert.ToByte(arr[0]);
            var g = Convert.ToByte(arr[1]);
            var b = Convert.ToByte(arr[2]);
            var a = Convert.ToByte(arr[3]);
            return new Color32(r, g, b, a);
        }
    }

    #endregion
}
