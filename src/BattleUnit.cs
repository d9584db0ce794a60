using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The body of a battle unit (the prefab the spawners instantiate): its animator and sprite, the
/// sprite container that flips with the look direction, its sound source and collider, and the
/// effects shown on it. The unit's behaviour is added to the same object after Init and plays its
/// clips through this class.
/// </summary>
public class BattleUnit : MonoBehaviour
{
    /// <summary>
    /// Called when the playing clip raises its animation event (a hit frame, a throw frame...).
    /// </summary>
    public delegate void AnimationEventDelegate();

    public enum GlowType
    {
        Blue,
        Red,
    }

    [SerializeField] private Animator animator;
    [SerializeField] private SpriteRenderer animatorSprite;
    [SerializeField] private GameObject spriteContainer;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private CapsuleCollider capsuleCollider;
    [SerializeField] private AnimationEventHandler animationHandler;
    [SerializeField] private GameObject fearAnimationPlace;
    [SerializeField] private FearAndRageAnimation fearAndRageAnimationPrefab;
    [SerializeField] private BattleUnitButton battleUnitButtonPrefab;
    [SerializeField] private GameObject shieldEffect;
    [SerializeField] private GameObject bonusRageEffect;
    [SerializeField] private GameObject blueGlow;
    [SerializeField] private GameObject redGlow;
    [SerializeField] private GameObject smoke;
    [SerializeField] private GameObject burningDisintegration;

    private readonly Dictionary<int, AnimationEventDelegate> eventDelegates = new Dictionary<int, AnimationEventDelegate>();
    private readonly List<FearAndRageAnimation.AnimationType> moraleIndications = new List<FearAndRageAnimation.AnimationType>();
    private FearAndRageAnimation moraleIndicator;
    private CommonBehaviour behaviour;
    private CreatureSpeed trackedSpeed;
    private int currentClip;

    public Animator Animator { get { return animator; } }
    public SpriteRenderer AnimatorSprite { get { return animatorSprite; } }
    public GameObject SpriteContainer { get { return spriteContainer; } }
    public AudioSource AudioSource { get { return audioSource; } }
    public CapsuleCollider CapsuleCollider { get { return capsuleCollider; } }
    public AnimationEventHandler AnimationHandler { get { return animationHandler; } }
    public GameObject FearAnimationPlace { get { return fearAnimationPlace; } }
    public UnitColorController ColorController { get; private set; }

    /// <summary>
    /// The scale of the sprite: x is the look direction (1 right, -1 left).
    /// </summary>
    public Vector3 SpriteScale
    {
        get { return animatorSprite.transform.localScale; }
        set { animatorSprite.transform.localScale = value; }
    }

    /// <summary>
    /// True once the clip last played has run to its end (a looping clip: once through). A clip
    /// that has not become the animator's current state yet has not ended; no clip at all has.
    /// </summary>
    public bool IsClipEnded
    {
        get
        {
            if (currentClip == 0 || animator == null)
            {
                return true;
            }

            var state = animator.GetCurrentAnimatorStateInfo(0);
            if (state.shortNameHash != currentClip)
            {
                return false;
            }

            return state.normalizedTime >= 1f;
        }
    }

    /// <summary>
    /// Loads the visual type's animator and sets the sprite's colour. A type without unit data is
    /// refused: the body is destroyed and false returned.
    /// </summary>
    public bool Init(CreatureTemplate.CreatureType visualType, Color overrideColor)
    {
        var data = GameController.Instance.AssetBundleLoaderUnitData.LoadBundle(visualType);
        if (data == null || data.Animator == null)
        {
            Debug.LogWarning("No unit data for " + visualType);
            Destroy(gameObject);
            return false;
        }

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
        if (animatorSprite == null && animator != null)
        {
            animatorSprite = animator.GetComponent<SpriteRenderer>();
        }
        if (animationHandler == null && animator != null)
        {
            // Animation events reach the components on the animator's object.
            animationHandler = animator.GetComponent<AnimationEventHandler>();
            if (animationHandler == null)
            {
                animationHandler = animator.gameObject.AddComponent<AnimationEventHandler>();
            }
        }

        animator.runtimeAnimatorController = data.Animator;
        animationHandler.AnimationEvent = OnAnimationEvent;
        ColorController = new UnitColorController(animatorSprite, overrideColor);

        SetActive(shieldEffect, false);
        SetActive(bonusRageEffect, false);
        SetActive(blueGlow, false);
        SetActive(redGlow, false);
        SetActive(burningDisintegration, false);
        return true;
    }

    /// <summary>
    /// Called by the spawner once the behaviour is on this object: clip changes are reported to it.
    /// </summary>
    public void BehaviourAdded()
    {
        behaviour = GetComponent<CommonBehaviour>();
    }

    /// <summary>
    /// The clip's hash when the animator has that state, else 0.
    /// </summary>
    public int GetClip(int clipHash)
    {
        if (animator == null || clipHash == 0)
        {
            return 0;
        }

        return animator.HasState(0, clipHash) ? clipHash : 0;
    }

    public int GetClip(string clipName)
    {
        return GetClip(Animator.StringToHash(clipName));
    }

    /// <summary>
    /// Starts the clip from its beginning. onEvent, when given, is called on the clip's animation
    /// events until ClearEventDelegate removes it.
    /// </summary>
    public void PlayClip(int clip, AnimationEventDelegate onEvent = null)
    {
        if (onEvent != null)
        {
            eventDelegates[clip] = onEvent;
        }

        currentClip = clip;
        if (animator != null && clip != 0)
        {
            animator.Play(clip, 0, 0f);
        }

        if (behaviour != null)
        {
            behaviour.ClipChangingCallback(clip);
        }
    }

    /// <summary>
    /// Starts the clip unless it is the one playing already (a walk keeps its cycle).
    /// </summary>
    public void PlayClipIfNotPlaying(int clip)
    {
        if (!IsPlayingClip(clip))
        {
            PlayClip(clip);
        }
    }

    public bool IsPlayingClip(int clip)
    {
        return currentClip == clip;
    }

    public void ClearEventDelegate(int clip)
    {
        eventDelegates.Remove(clip);
    }

    private void OnAnimationEvent()
    {
        AnimationEventDelegate onEvent;
        if (eventDelegates.TryGetValue(currentClip, out onEvent) && onEvent != null)
        {
            onEvent();
        }
    }

    /// <summary>
    /// The animator's playback follows the unit's speed (a frozen unit plays slower).
    /// </summary>
    public void TrackSpeed(CreatureSpeed speed)
    {
        if (trackedSpeed != null)
        {
            trackedSpeed.ValueChanged -= OnSpeedChanged;
        }

        trackedSpeed = speed;
        if (trackedSpeed != null)
        {
            trackedSpeed.ValueChanged += OnSpeedChanged;
            OnSpeedChanged();
        }
    }

    private void OnSpeedChanged()
    {
        if (animator != null && trackedSpeed != null)
        {
            animator.speed = trackedSpeed.AnimatorSpeed;
        }
    }

    /// <summary>
    /// A dead body is not hit any more.
    /// </summary>
    public void DestroyCollider()
    {
        if (capsuleCollider != null)
        {
            Destroy(capsuleCollider);
            capsuleCollider = null;
        }
    }

    public void SetShieldEffects(bool isActive)
    {
        SetActive(shieldEffect, isActive);
    }

    public void SetBonusRageEffects(bool isActive)
    {
        SetActive(bonusRageEffect, isActive);
    }

    /// <summary>
    /// Shows the glow of the given colour, or hides it.
    /// </summary>
    public void SetGlowEffect(bool isActive, GlowType type)
    {
        SetActive(type == GlowType.Blue ? blueGlow : redGlow, isActive);
    }

    /// <summary>
    /// The body burns away: the disintegration effect replaces the sprite.
    /// </summary>
    public void SetBurningDisintegation()
    {
        SetActive(burningDisintegration, true);
        if (ColorController != null)
        {
            ColorController.InstantHide();
        }
        StopAllMoraleIndications();
    }

    /// <summary>
    /// Ends the smoke of a unit that stopped burning.
    /// </summary>
    public void KillSmoke()
    {
        SetActive(smoke, false);
    }

    /// <summary>
    /// A button for the unit's special action, placed above its head.
    /// </summary>
    public BattleUnitButton GetBattleUnitButtonInstance(float offsetY)
    {
        var button = Instantiate(battleUnitButtonPrefab);
        button.transform.SetParent(spriteContainer.transform, false);
        button.transform.localPosition = new Vector3(0f, offsetY, -0.02f);
        return button;
    }

    /// <summary>
    /// Each state shows its sign while it lasts; with several at once, the one started last shows,
    /// and stopping it shows the one before.
    /// </summary>
    public void StartMoraleIndication(FearAndRageAnimation.AnimationType type)
    {
        moraleIndications.Remove(type);
        moraleIndications.Add(type);
        UpdateMoraleIndicator();
    }

    public void StopMoraleIndication(FearAndRageAnimation.AnimationType type)
    {
        if (moraleIndications.Remove(type))
        {
            UpdateMoraleIndicator();
        }
    }

    public void StopAllMoraleIndications()
    {
        moraleIndications.Clear();
        UpdateMoraleIndicator();
    }

    private void UpdateMoraleIndicator()
    {
        if (moraleIndications.Count == 0)
        {
            if (moraleIndicator != null)
            {
                moraleIndicator.Hide();
            }
            return;
        }

        if (moraleIndicator == null)
        {
            if (fearAndRageAnimationPrefab == null || fearAnimationPlace == null)
            {
                return;
            }
            moraleIndicator = Instantiate(fearAndRageAnimationPrefab);
            moraleIndicator.transform.SetParent(fearAnimationPlace.transform, false);
        }

        moraleIndicator.Show(moraleIndications[moraleIndications.Count - 1]);
    }

    private void OnDestroy()
    {
        if (trackedSpeed != null)
        {
            trackedSpeed.ValueChanged -= OnSpeedChanged;
        }
    }

    private static void SetActive(GameObject go, bool isActive)
    {
        if (go != null)
        {
            go.SetActive(isActive);
        }
    }
}
