/*
 * Drives lightning for the rain scene while the component is enabled. A coroutine polls fixed time
 * and, every 15 to 25 seconds, builds a DOTween sequence. That sequence plays thunder and flashes
 * the main camera overlay and the puddle reflection tint, using a pattern that differs from the
 * previous one. Sometimes a countdown is armed, so that a later strong flash strikes a random
 * unit. Disabling the component stops both the coroutine and the running sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using DG.Tweening;

public class FxRain : MonoBehaviour
{
    [SerializeField]
    private SortingGroup reflectionsSortingGroup;
    [SerializeField]
    private SpriteMask reflectionsMask;
    [SerializeField]
    private SpriteRenderer reflectionsRenderer;

    /// <summary>
    /// Null hides the whole reflections group; any other sprite shows the group and becomes both
    /// the mask shape and the reflected image.
    /// </summary>
    public Sprite PuddleMask {
        set {
            reflectionsSortingGroup.gameObject.SetActive(value != null);
            reflectionsMask.sprite = value;
            reflectionsRenderer.sprite = value;
        }
    }

    /// <summary>
    /// Returns the mask's transform, for callers to parent reflected objects under.
    /// </summary>
    public Transform ParentForReflections {
        get {
            return reflectionsMask.transform;
        }
    }

    /// <summary>
    /// Puddle tints used at flash peaks; they differ only in alpha, and Strong is the more opaque
    /// of the two.
    /// </summary>
    private static readonly Color PuddleColorStrong = new Color32(0xFF, 0xFF, 0xFF, 0x46);
    private static readonly Color PuddleColorWeak = new Color32(0xFF, 0xFF, 0xFF, 0x3A);

    private Coroutine lightningCoroutine;
    /// <summary>
    /// -1 means no strike is armed. A positive value counts the strong flashes still to skip, and 0
    /// makes the next strong flash strike.
    /// </summary>
    private int lightningsBeforeStrike = -1;
    private float nextLightningTime;
    private Sequence lightningTween;
    /// <summary>
    /// Overlay colour and intensity are read at the start of each flash, and every fade in that
    /// flash returns to them.
    /// </summary>
    private Color defaultCameraColor;
    private float defaultIntensity;
    /// <summary>
    /// The previous pattern is excluded from the next pick, so the same pattern never plays twice
    /// in a row.
    /// </summary>
    private LightningTypes prevLightning;

    private void OnEnable() {
        // Puddles start fully transparent; flashes tint them and fades return them to
        // TransparantWhite.
        lightningCoroutine = StartCoroutine(CoLightning());
        SetPuddleColor(Colors.TransparantWhite);
    }

    private void OnDisable() {
        if (lightningCoroutine != null) {
            StopCoroutine(lightningCoroutine);
            lightningCoroutine = null;
        }
        // Stopping the coroutine alone would let an already built flash sequence keep playing.
        TweenUtils.KillAndNull(ref lightningTween, false);
    }

    private void SetPuddleColor(Color x) {
        // The tint is stored in the renderer material's LerpColor property, and the puddle fades
        // tween it through this setter and its getter.
        this.reflectionsRenderer.material.SetColor(Colors.LerpColor.Id, x);
    }

    public Color GetPuddleColor() {
        return this.reflectionsRenderer.material.GetColor(Colors.LerpColor.Id);
    }

    private void SetNextLightingTime() {
        // Uses fixed time to match the coroutine's per-FixedUpdate check.
        nextLightningTime = Time.fixedTime + UnityEngine.Random.Range(15f, 25f);
    }

    private void TryMakeLightningStrike() {
        // Example: when armed with 2, the first two strong flashes bring the count to 0 and the
        // third one strikes. The count then resets to -1, so at most one strike happens per
        // arming.
        if (lightningsBeforeStrike < 0) {
            return;
        }
        if (lightningsBeforeStrike > 0) {
            lightningsBeforeStrike--;
            return;
        }

        // Only CommonUnitBehaviour units can be struck. If none exist, the count stays at 0 and
        // the next strong flash tries again.
        var allUnitBehaviours = GameController.Instance.UnitRegister.Units.Where(c => c is CommonUnitBehaviour).Select(c=>c as CommonUnitBehaviour).ToList();
        if (allUnitBehaviours.Count < 1) {
            return;
        }
        int victimIndex = UnityEngine.Random.Range(0, allUnitBehaviours.Count);
        var victim = allUnitBehaviours[victimIndex];
        GameController.Instance.BattleEffects.FxLightingSpawner.DoLightStikeByXYZ(victim.XYZ, victim.BattleUnit.AudioSource);
        lightningsBeforeStrike = -1;
    }

    /// <summary>
    /// Both tweens start at time 0 of a sub-sequence, so the overlay and the puddle change
    /// together. The sub-sequence is appended after everything queued so far. This needs
    /// lightningTween to exist, which PerformLighting guarantees.
    /// </summary>
    private void BlinkOn(float duration, Color puddleColor) {
        var cameraOverlay = GameController.Instance.MainCameraOverlay;
        Sequence s = DOTween.Sequence();
        s.Insert(0.0f, DOTween.To(()=> cameraOverlay.overlayColor, c=> cameraOverlay.overlayColor = c, Color.white, duration));
        s.Insert(0.0f, DOTween.To(() => GetPuddleColor(), c => SetPuddleColor(c), puddleColor, duration));
        lightningTween.Append(s);
    }

    /// <summary>
    /// Mirrors BlinkOn, fading back to the colour captured before the flash and to transparent
    /// puddles.
    /// </summary>
    private void BlinkOff(float duration) {
        var cameraOverlay = GameController.Instance.MainCameraOverlay;
        Sequence s = DOTween.Sequence();
        s.Insert(0.0f, DOTween.To(() => cameraOverlay.overlayColor, c => cameraOverlay.overlayColor = c, defaultCameraColor, duration));
        s.Insert(0.0f, DOTween.To(() => GetPuddleColor(), c => SetPuddleColor(c), Colors.TransparantWhite, duration));
        lightningTween.Append(s);
    }

    private void PerformWeakLightning() {
        // Three blinks of 10 to 20 ms with short gaps between them; the last one fades out over
        // half a second.
        BlinkOn(0.02f, PuddleColorStrong); lightningTween.AppendInterval(0.02f);
        BlinkOff(0.02f); lightningTween.AppendInterval(0.01f);

        BlinkOn(0.02f, PuddleColorStrong); lightningTween.AppendInterval(0.03f);
        BlinkOff(0.02f);
        BlinkOn(0.01f, PuddleColorStrong); lightningTween.AppendInterval(0.03f);
        BlinkOff(0.5f);
    }

    /// <summary>
    /// Two quick blinks come first. Then the overlay holds a colour at intensity 1.18 for 80 ms and
    /// snaps back. A bright flash at intensity 3 follows, with the strike attempt at its peak.
    /// Finally the overlay fades for 0.7 s while the puddle and the intensity recover in 0.1 s.
    /// </summary>
    private void PerformStrongLightning() {
        var cameraOverlay = GameController.Instance.MainCameraOverlay;

        BlinkOn(0.01f, PuddleColorStrong); lightningTween.AppendInterval(0.02f);
        BlinkOff(0.01f); lightningTween.AppendInterval(0.02f);

        BlinkOn(0.01f, PuddleColorStrong); lightningTween.AppendInterval(0.02f);
        BlinkOff(0.01f); lightningTween.AppendInterval(0.02f);

        Color color1 = new Color32(0x36, 0x34, 0x4b, 0xff);
        Sequence s1 = DOTween.Sequence();
        s1.Insert(0.0f, DOTween.To(() => cameraOverlay.overlayColor, c => cameraOverlay.overlayColor = c, color1, 0.01f));
        s1.Insert(0.0f, DOTween.To(() => cameraOverlay.intensity, c => cameraOverlay.intensity = c, 1.18f, 0.01f));
        lightningTween.Append(s1);
        lightningTween.AppendInterval(0.08f);

        Sequence s2 = DOTween.Sequence();
        s2.Insert(0.0f, DOTween.To(() => cameraOverlay.overlayColor, c => cameraOverlay.overlayColor = c, defaultCameraColor, 0.001f));
        s2.Insert(0.0f, DOTween.To(() => cameraOverlay.intensity, c => cameraOverlay.intensity = c, defaultIntensity, 0.001f));
        lightningTween.Append(s2);
        lightningTween.AppendInterval(0.001f);

        Color color2 = new Color32(0xac, 0xae, 0xdb, 0xff);
        Sequence s3 = DOTween.Sequence();
        s3.Insert(0.0f, DOTween.To(() => cameraOverlay.overlayColor, c => cameraOverlay.overlayColor = c, color2, 0.001f));
        s3.Insert(0.0f, DOTween.To(() => cameraOverlay.intensity, c => cameraOverlay.intensity = c, 3f, 0.001f));
        s3.Insert(0.0f, DOTween.To(() => GetPuddleColor(), c => SetPuddleColor(c), PuddleColorWeak, 0.001f));
        lightningTween.Append(s3);
        lightningTween.AppendInterval(0.015f);

        // The strike is queued as a callback, so it fires at the peak of the bright flash rather
        // than when the sequence is built.
        lightningTween.AppendCallback(() => {
            TryMakeLightningStrike();
        });

        // This call runs while the sequence is being built, so the shake starts as soon as
        // PerformLighting runs, not at the flash peak.
        GameController.Instance.CameraController.ShakeOnGroundHit(0.5f);
        lightningTween.AppendInterval(0.015f);

        Sequence s4 = DOTween.Sequence();
        s4.Insert(0.0f, DOTween.To(() => cameraOverlay.overlayColor, c => cameraOverlay.overlayColor = c, defaultCameraColor, 0.7f));
        s4.Insert(0.0f, DOTween.To(() => GetPuddleColor(), c => SetPuddleColor(c), Colors.TransparantWhite, 0.1f));
        s4.Insert(0.0f, DOTween.To(() => cameraOverlay.intensity, c => cameraOverlay.intensity = c, defaultIntensity, 0.1f));
        lightningTween.Append(s4);
    }

    private void PerformLighting() {
        // Rescheduling first keeps the coroutine from calling this again on the next fixed step.
        SetNextLightingTime();

        List<LightningTypes> cases = new List<LightningTypes>();
        foreach (var lightningType in Enum.GetValues(typeof(LightningTypes))) {
            var lt = (LightningTypes)lightningType;
            if (lt == LightningTypes.None || prevLightning == lt) {
                continue;
            }
            cases.Add(lt);
        }
        if (cases.Count < 1) {
            return;
        }
        var index = UnityEngine.Random.Range(0, cases.Count);
        prevLightning = cases[index];

        defaultCameraColor = GameController.Instance.MainCameraOverlay.overlayColor;
        defaultIntensity = GameController.Instance.MainCameraOverlay.intensity;

        // Only one flash sequence exists at a time. OnKill clears the field once the sequence
        // completes or is killed, so nothing is appended to a dead sequence.
        TweenUtils.KillAndNull(ref lightningTween, false);
        lightningTween = DOTween.Sequence().OnKill(()=> lightningTween = null);
        
        // Thunder starts at the beginning of the sequence, before the first blink.
        lightningTween.AppendCallback(() => SoundManager.Instance.TryPlayOn<SoundsRain>(m => m.PlayThunder()));
        switch (prevLightning) {
            case LightningTypes.Strong: PerformStrongLightning(); break;
            case LightningTypes.Weak: PerformWeakLightning(); break;
            // The weak blinks are appended after the strong pattern's final fade, so they play
            // once it finishes.
            case LightningTypes.StrongThenWeak:
                PerformStrongLightning();
                PerformWeakLightning();
                break;
            default: Debug.LogWarning($"Unexpected lightning: {prevLightning}"); break;
        }
    }

    private IEnumerator CoLightning() {
        while (true) {
            // The inner loop never exits, so this roll happens once per coroutine start. It gives
            // a 1-in-100 chance, or always with the debug setting, to arm a strike after 1 or 2
            // strong flashes.
            bool metLongAwaitedCondition = UnityEngine.Random.Range(0, 100) == 0;
            if (Settings.Instance.LocalSave.DebugTestRareRandom) {
                metLongAwaitedCondition = true;
            }
            if (metLongAwaitedCondition) {
                lightningsBeforeStrike = UnityEngine.Random.Range(1, 3);
            } else {
                lightningsBeforeStrike = -1;
            }
            SetNextLightingTime();
            while (true) {
                if (Time.fixedTime >= nextLightningTime) {
                    PerformLighting();
                }
                // Polls once per fixed step; the flash itself runs on the tween, and this loop
                // only decides when it starts.
                yield return WaitFor.FixedUpdate;
            }
        }
    }

    private enum LightningTypes {
        /// <summary>
        /// None is never picked. A new value here becomes a candidate and needs its own switch
        /// case, or it only logs a warning.
        /// </summary>
        None, Strong, Weak, StrongThenWeak,
    }
}
