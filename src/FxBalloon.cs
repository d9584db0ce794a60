/*
 * Shows a speech balloon that fades in, stays, fades out and destroys itself, with a cooldown
 * between spawns. All balloons share lastBalloonSpawnTime, which each balloon's Awake resets.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FxBalloon : BaseBattleUI
{
    /// <summary>
    /// Evaluated once, when the type initializes: PvP uses the configured cooldown, and other modes
    /// use 3 seconds.
    /// </summary>
    static readonly float BalloonSpawnInterval = GameController.Settings.Mode == GameController.Mode.PvP ?
        BattleParams.Instance.PVPReplicsCooldown :
        3;

    static float lastBalloonSpawnTime;

    [SerializeField] TextV2 text;
    [SerializeField] int balloonLifeTime;
    [SerializeField] int balloonHideTime;

    CanvasGroup canvasGroup;
    Sequence sequence;

    public float BalloonLifeTimeSec =>
        (balloonLifeTime / 1000f);

    public float BalloonHideTimeSec =>
        (balloonHideTime / 1000f);

    /// <summary>
    /// Example: a 300 ms hide time and a 2000 ms life time give 0.3 + 2 + 0.3 = 2.6 seconds.
    /// </summary>
    public float BalloonFullLifeTimeSec =>
        (BalloonHideTimeSec + BalloonLifeTimeSec + BalloonHideTimeSec);

    public string Text
    {
        get { return text.text; }
        set { text.text = value; }
    }

    /// <summary>
    /// Returns false while the cooldown is running (unless ignoreCooldown is set), when no
    /// controller exists, or when the battle is not in BattleStart.
    /// </summary>
    public static bool CanSpawnBalloon(bool ignoreCooldown = false)
    {
        if (!ignoreCooldown && Time.fixedTime - lastBalloonSpawnTime < BalloonSpawnInterval)
        {
            return false;
        }

        if (GameController.Instance == null || GameController.Instance.BattleState != GameBattleState.BattleStart)
        {
            return false;
        }

        return true;
    }

    protected override void Awake()
    {
        base.Awake();

        DestroyOnHide = true;
        ShowAfterBattleEnded = true;
        canvasGroup = GetComponent<CanvasGroup>();
        lastBalloonSpawnTime = Time.fixedTime;
    }

    void Start()
    {
        // Awake sets ShowAfterBattleEnded to true, so as long as it keeps that value this
        // condition holds whatever the battle state.
        if (GameController.Instance.BattleState == GameBattleState.BattleStart || ShowAfterBattleEnded)
        {
            Animate();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        TweenUtils.KillAndNull(ref sequence);
    }

    void Animate()
    {
        canvasGroup.alpha = 0;
        TweenUtils.KillAndNull(ref sequence);
        sequence = DOTween.Sequence();
        // OnKill clears the field once the sequence completes or is killed.
        sequence
            .Append(canvasGroup.DOFade(1, BalloonHideTimeSec))
            .AppendInterval(BalloonLifeTimeSec)
            .Append(canvasGroup.DOFade(0, BalloonHideTimeSec))
            .OnComplete(() => Destroy(gameObject))
            .OnKill(() => sequence = null);
    }

    protected override void OnHiding()
    {
        base.OnHiding();

        // Stops the fade sequence so its completion no longer destroys the object while it is
        // hiding.
        TweenUtils.KillAndNull(ref sequence);
    }
}
