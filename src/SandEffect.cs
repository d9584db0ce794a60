/*
 * Builds a sandstorm scene: flat-colored sprite layers over the battlefield, sand particles, a
 * looping tint and brightness change on the main camera overlay, storm sound, and speed changes
 * for units moving toward negative X. All of it is created in the constructor, and only when the
 * effect is enabled. InstantiateSandEffect makes the shared one-pixel sprite, the background, the
 * depth layers, the particle setup and the camera tweens, in that order. Unit speed reacts to
 * animation changes through the subscribed handler. Dispose stops the tweens, destroys the layer
 * materials, unsubscribes and unloads the storm sounds.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SandEffect : IDisposable
{
    /// <summary>
    /// Sorting order for the far background layer. It is below the default of 0 that the nearer
    /// layers keep, except the last one.
    /// </summary>
    private const int BackgroundSortOrder = -105;
    private const int ForegroundSortOrder = 200;

    private static readonly Color32 EffectColor = new Color32(89, 68, 36, 255);
    private static readonly Color32 OverlayColor1 = new Color32(130, 85, 24, 255);
    private static readonly Color32 OverlayColor2 = new Color32(95, 96, 60, 255);

    /// <summary>
    /// Local z offsets of the depth layers, one layer per value. The last layer (-50) is the one
    /// drawn with ForegroundSortOrder.
    /// </summary>
    private static readonly List<int> DesertLevels = new List<int> { 100, 50, -50 };

    private readonly List<SpriteRenderer> layers = new List<SpriteRenderer>();

    private Transform container;
    private Shader shader;
    private Texture2D texture;
    private Sprite sprite;
    private SandParticles particles;
    private List<Material> materials = new List<Material>();

    private Sequence overlayColorSequence;
    private Sequence overlayIntensitySequence;

    public static bool Active
    {
        get { return GameController.Instance != null && GameController.Instance.Weather != null 
                        && GameController.Instance.Weather.SandEffect.IsEnabled; }
    }

    public bool IsEnabled { get; private set; }

    /// <summary>
    /// When disabled, nothing is created and no handler is subscribed. height sets the vertical
    /// size of every layer and of the particle emitters.
    /// </summary>
    public SandEffect(Transform container, Shader shader, bool isEnabled, SandParticles sandParticlesPrefab, int height)
    {
        this.container = container;
        this.shader = shader;
        IsEnabled = isEnabled;

        if (IsEnabled)
        {
            particles = UnityEngine.Object.Instantiate(sandParticlesPrefab, container, false);
            InstantiateSandEffect(height);

            SoundManager.Instance.TryPlayOn<SoundsSandstorm>(m => m.PlayStorm());

            GameController.Instance.UnitRegister.AnimationChanged += OnUnitAnimationChanged;
        }
    }

    private void CreateCameraEffects()
    {
        ScreenColorOverlay overlay = GameController.Instance.MainCameraOverlay;

        overlay.overlayColor = OverlayColor1;

        // A yoyo sequence with -1 loops swings the tint from OverlayColor1 to OverlayColor2 over
        // 15 s and back over 15 s, forever.
        overlayColorSequence = DOTween.Sequence().SetLoops(-1, LoopType.Yoyo);

            overlayColorSequence.Append(DOTween.To(() => overlay.overlayColor, c => overlay.overlayColor = c, OverlayColor2, 15f));

        overlay.intensity = 1f;

        // One cycle holds five flickers. The pauses total 1.5+0.3+0.5+0.1+0.1+1 = 3.5 s and the
        // ten 5 s tweens add 50 s, so intensity peaks at 1.1, 1.2, 1.1, 1.1 and 1.2, and the
        // pattern restarts every 53.5 s.
        overlayIntensitySequence = DOTween.Sequence().SetLoops(-1, LoopType.Restart);

            overlayIntensitySequence.AppendInterval(1.5f);

            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1.1f, 5f));
            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1f, 5f));

            overlayIntensitySequence.AppendInterval(0.3f);

            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1.2f, 5f));
            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1f, 5f));

            overlayIntensitySequence.AppendInterval(0.5f);

            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1.1f, 5f));
            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1f, 5f));

            overlayIntensitySequence.AppendInterval(0.1f);

            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1.1f, 5f));
            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1f, 5f));

            overlayIntensitySequence.AppendInterval(0.1f);

            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1.2f, 5f));
            overlayIntensitySequence.Append(DOTween.To(() => overlay.intensity, c => overlay.intensity = c, 1f, 5f));

            overlayIntensitySequence.AppendInterval(1f);
    }

    /// <summary>
    /// The velocity module and its curve are struct copies. Changing vel.x writes through to the
    /// particle system, but the edited curve must be assigned back to vel.x. A constant curve
    /// becomes -50 and a two-constant curve becomes a range of -60 to -40; other modes are logged
    /// and left unchanged.
    /// </summary>
    public static void MoveSmoke(ParticleSystem particles)
    {
        var vel = particles.velocityOverLifetime;
        
        var minMaxCurve = vel.x;
        switch (minMaxCurve.mode)
        {
            case ParticleSystemCurveMode.Constant:
                vel.x = -50f;
                break;
            case ParticleSystemCurveMode.TwoConstants:
                minMaxCurve.constantMin = -60f;
                minMaxCurve.constantMax = -40f;
                vel.x = minMaxCurve;
                break;
            default:
                Debug.LogError("Unexpected particles.velocityOverLifetime mode: " + minMaxCurve.mode);
                break;
        }
    }

    /// <summary>
    /// Each layer uses a sprite one unit square with a bottom-left pivot, so a scale of 766 by
    /// height covers 766 by height units from the layer's origin; with height 300, every layer is
    /// 766 by 300. Each layer gets its own material tinted with EffectColor, kept so Dispose can
    /// destroy it.
    /// </summary>
    private void InstantiateSandEffect(int height)
    {
        ClearLayers();

        CreateSprite();
        
        CreateSandBackgound(height);

        for (int i = 0; i < DesertLevels.Count; i++)
        {
            GameObject layer = new GameObject(i.ToString());
            layer.transform.SetParent(container);
            layer.transform.localPosition = Vector3.forward * DesertLevels[i];
            Vector3 scale = Vector3.one;

            scale.x *= 766f; 
            scale.y *= height;

            layer.transform.localScale = scale;

            Material material = new Material(shader);
            material.SetColor("_Color", EffectColor);
            materials.Add(material);

            SpriteRenderer spriteRenderer = layer.AddComponent<SpriteRenderer>();
            spriteRenderer.material = material;
            spriteRenderer.sprite = sprite;

            // Only the last layer is drawn in front; the others keep sorting order 0.
            if (i + 1 >= DesertLevels.Count)
                spriteRenderer.sortingOrder = ForegroundSortOrder;

            layers.Add(spriteRenderer);
        }

        particles.Setup(height);
        CreateCameraEffects();
    }

    private void ClearLayers()
    {
        foreach (SpriteRenderer spriteRenderer in layers)
            UnityEngine.Object.Destroy(spriteRenderer.gameObject);
    }

    /// <summary>
    /// The texture and sprite are built once, and later calls reuse them.
    /// </summary>
    private void CreateSprite()
    {
        if (texture != null && sprite != null)
            return;

        texture = new Texture2D(1, 1);
        texture.SetPixel(0, 0, EffectColor);
        texture.Apply();

        sprite = Sprite.Create(texture, new Rect(0f, 0f, 1f, 1f), Vector2.zero, 1f);
    }

    /// <summary>
    /// The background sits furthest back at z 500 with the renderer's default material rather than
    /// a tinted copy, so it is not in the materials list.
    /// </summary>
    private void CreateSandBackgound(int height)
    {
        GameObject layer = new GameObject("Background");
        layer.transform.SetParent(container);
        layer.transform.localPosition = Vector3.forward * 500f;
        Vector3 scale = Vector3.one;

        scale.x *= 766f;
        scale.y *= height;

        layer.transform.localScale = scale;

        SpriteRenderer spriteRenderer = layer.AddComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = BackgroundSortOrder;
        spriteRenderer.sprite = sprite;
    }

    /// <summary>
    /// A move animation while the unit moves toward negative X starts the storm speed-up from the
    /// unit's push info. An idle animation, while the direction is still negative and the storm
    /// multiplier is above 1, stops the speed tween and applies the storm pull, and only then
    /// resets the multiplier to 1.
    /// </summary>
    private void OnUnitAnimationChanged(ICommonBehaviour behaviour, int animationHash)
    {
        var commonUnitBh = behaviour as CommonUnitBehaviour;
        if (commonUnitBh == null || commonUnitBh.IsDead)
            return;

        if (animationHash == ClipData.HashMove || animationHash == ClipData.HashMove2)
        {
            if (commonUnitBh.Targeter.MoveDirectionX < 0)
                commonUnitBh.Creature.Speed.SpeedUpByStorm(commonUnitBh.Creature.Template.PushInfo);
        }
        else if (animationHash == ClipData.HashIdle || animationHash == ClipData.HashIdle2
                || animationHash == ClipData.HashIdle3)
        {
            if (commonUnitBh.Targeter.MoveDirectionX < 0 && commonUnitBh.Creature.Speed.SpdMultByStorm > 1f)
            {
                commonUnitBh.Creature.Speed.KillStormTween();
                commonUnitBh.PullByStorm();
                commonUnitBh.Creature.Speed.SpdMultByStorm = 1f;
            }
        }
    }

    /// <summary>
    /// Materials are destroyed and the list is cleared, so a second call destroys nothing.
    /// </summary>
    public void Dispose()
    {
        TweenUtils.KillAndNull(ref overlayColorSequence, false);
        TweenUtils.KillAndNull(ref overlayIntensitySequence, false);

        foreach (var material in materials)
            UnityEngine.Object.Destroy(material);

        materials.Clear();

        if (GameController.Instance != null)
            GameController.Instance.UnitRegister.AnimationChanged -= OnUnitAnimationChanged;

        if (SoundManager.Instance != null)
            SoundManager.Instance.UnLoad(SoundManager.SoundBundle.SoundsSandstorm);
    }
}
