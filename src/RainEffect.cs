/*
 * Shows rain in battle and, when the weather string names a puddle sprite, mirrors each living
 * unit with a pooled reflection object. Init first destroys the old children and unhooks the
 * previous handlers, then may create the rain effect and subscribe OnGameUpdated and
 * OnUnitRemoved. Each update positions one reflection per living unit. Unit removal returns that
 * unit's reflection to a pool. Dispose unhooks both handlers and unloads the rain sounds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RainEffect : IDisposable
{
    Dictionary<ICommonBehaviour, FxReflections> reflectionsDict;

    List<FxReflections> disabledReflections;

    private FxRain fxRain;
    public const float TimeToStopBurning = 0.5f;

    public static bool Active
    {
        get { return GameController.Instance != null && GameController.Instance.Weather != null 
                        && GameController.Instance.Weather.RainEffect.EffectActive; }
    }

    public bool EffectActive
    {
        get { return fxRain != null; }
    }

    /// <summary>
    /// Unsubscribing first keeps repeated Init calls from adding the same handler twice. The
    /// weather string is split on spaces, and its second word is looked up as a parallax sprite: a
    /// value such as "rain puddles" asks for the sprite named puddles. With one word or no match,
    /// the dictionaries stay unset, no handlers are added and the puddle mask is set to null.
    /// </summary>
    public RainEffect Init(bool isRain, Transform rainEffectTransform, string weather)
    {
        rainEffectTransform.DestroyChilds();

        if (Game.Instance != null)
            Game.Instance.Updated -= OnGameUpdated;

        if (GameController.Instance != null)
            GameController.Instance.UnitRegister.UnitRemoved -= OnUnitRemoved;

        if (!isRain || GameController.Instance == null)
            return this;

        fxRain = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxRain,rainEffectTransform, false);

        SoundManager.Instance.TryPlayOn<SoundsRain>(m => m.PlayRain());

        Sprite spr = null;
        var parallax = GameController.Instance.AssetBundleLoaderSetBattleResources.LoadBundle(GameController.Settings.Mission.SetId.ToString()).Parallax;

        var parts = weather.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 1 && parallax.TryGetSprite(parts[1], out spr))
        {
            reflectionsDict = new Dictionary<ICommonBehaviour, FxReflections>();
            disabledReflections = new List<FxReflections>();

            Game.Instance.Updated += OnGameUpdated;

            GameController.Instance.UnitRegister.UnitRemoved += OnUnitRemoved;
        }

        fxRain.PuddleMask = spr;
        
        return this;
    }

    /// <summary>
    /// Runs only while reflections are set up. A unit gets a reflection the first time it is seen
    /// alive, reusing the oldest pooled one before instantiating a new one. The animator offset is
    /// copied once at that point, while position and scale follow the unit on every update.
    /// </summary>
    void OnGameUpdated()
    {
        foreach (var unit in GameController.Instance.UnitRegister.Units)
        {
            var commonUnitBh = unit as CommonUnitBehaviour;
            if (commonUnitBh == null || commonUnitBh.IsDead || commonUnitBh.BattleUnit == null)
                continue;
            
            FxReflections reflections = null;
            if (!reflectionsDict.TryGetValue(unit, out reflections))
            {
                if (disabledReflections.Count > 0)
                {
                    reflections = disabledReflections[0];
                    disabledReflections.RemoveAt(0);
                    reflections.gameObject.SetActive(true);
                } else
                {
                    reflections = UnityEngine.Object.Instantiate(GameController.Instance.BattleEffects.FxReflectionsPrefab);
                    reflections.transform.SetParent(fxRain.ParentForReflections, false);
                }

                reflectionsDict[unit] = reflections;

                reflections.ReflectionsAnimator.transform.localPosition = commonUnitBh.BattleUnit.AnimatorSprite.transform.localPosition;
            }
            
            reflections.gameObject.transform.position = unit.XYZ;
            reflections.gameObject.transform.localScale = unit.Scale;
        }
    }

    /// <summary>
    /// Deactivates and pools the unit's reflection instead of destroying it, so the next new unit
    /// can reuse it.
    /// </summary>
    void OnUnitRemoved(ICommonBehaviour died)
    {
        FxReflections reflection = null;
        if (reflectionsDict.TryGetValue(died, out reflection))
        {
            reflection.gameObject.SetActive(false);
            disabledReflections.Add(reflection);
            reflectionsDict.Remove(died);
        }
    }

    public void Dispose()
    {
        if (Game.Instance != null)
            Game.Instance.Updated -= OnGameUpdated;

        if (GameController.Instance != null)
            GameController.Instance.UnitRegister.UnitRemoved -= OnUnitRemoved;

        if (SoundManager.Instance != null)
            SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsRain);
    }
}
