/*
 * Plays reward "fly to the counter" animations in a Unity UI. Each public Animate method works out
 * a start world position, a destination and the sprites to show. GetSequence then builds a paused
 * DOTween sequence of up to MaxItems sprites: each one bursts outward, wobbles toward the target
 * along a sine offset and, when a destination sprite is given, restarts a scale pulse on a copy of
 * that sprite. PlaySequence starts the sequence after the stagger computed by GetDelay. Each
 * arriving sprite passes its share of the amount to the step callback, if one is set, and
 * OnSequenceCompleted then runs the caller's callback. activeTweens is shared by all these paths:
 * adding the first tween pushes a high-FPS request, and removing the last one (or OnDestroy) pops
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

public class FlyingMoney : MonoBehaviour
{
  /// <summary>
  /// One end of a flight: a world position plus an optional sprite. When the destination is an
  /// AnimPosition, its sprite is the one scaled at the target.
  /// </summary>
  public class AnimPosition
  {
    public Vector3 WorldPos { get; private set; }
    public Sprite Sprite { get; private set; }
    public AnimPosition(Image image)
      : this(image, default(Vector2))
    {
    }

    public AnimPosition(Image image, Vector2 localShift)
    {
      var pos = image.rectTransform.GetWorldCenter();
      // A zero shift means no shift. Otherwise the world center is moved into the parent's local
      // space, shifted there, and mapped back, so the shift is in parent units under any parent
      // scale or rotation.
      if (localShift != default(Vector2))
      {
        var tr = (RectTransform) image.transform.parent;
        var posParent = tr.InverseTransformPoint(pos);
        posParent += new Vector3(localShift.x, localShift.y, 0);
        pos = tr.TransformPoint(posParent);
      }

      WorldPos = pos;
      Sprite = image.sprite;
    }

    public AnimPosition(Vector3 worldPos, Sprite sprite = null)
    {
      WorldPos = worldPos;
      Sprite = sprite;
    }
  }

  /// <summary>
  /// Receives the part of the total amount carried by one flying sprite.
  /// </summary>
  public delegate void AnimationStepCompletedCallback(int amountInStep);

  /// <summary>
  /// SkipDelay bypasses the GetDelay stagger, and SkipExplosion leaves out the explosion prefab at
  /// the start point.
  /// </summary>
  [Flags]
  public enum Options
  {
    None = 0,
    SkipDelay = 1 << 0,
    SkipExplosion = 1 << 1
  }

  /// <summary>
  /// Caps the number of sprites per animation whatever the amount; the last sprite carries the
  /// remainder.
  /// </summary>
  private const int MaxItems = 6;
  /// <summary>
  /// Minimum gap in seconds between the starts of staggered animations.
  /// </summary>
  public const float TimeInterval = 0.15f;
  /// <summary>
  /// Scratch buffer for GetWorldCorners, shared by all instances. Corners 0 and 2 are bottom-left
  /// and top-right, so their midpoint is the rect's center.
  /// </summary>
  private static Vector3[] corners = new Vector3[4];

  [SerializeField]
  private FlyingMoneyExplosion flyingMoneyExplosionPrefab;

  [SerializeField]
  private Sprite spriteDetail;

  [SerializeField]
  private SpriteHolder rewardsIcons;

  [SerializeField]
  private SpriteHolder paintsHolder;

  [SerializeField]
  private Ease phase1Ease = Ease.OutCubic;

  /// <summary>
  /// These ints go to the int overload of Random.Range, so the max is exclusive: the defaults give
  /// 30 to 39. The result is multiplied by lossyScale.x in GetSequence.
  /// </summary>
  [SerializeField]
  private int phase1MinDistance = 30;

  [SerializeField]
  private int phase1MaxDistance = 40;

  [SerializeField]
  private float phase1MinDuration = 0.3f;

  [SerializeField]
  private float phase1MaxDuration = 1f;

  [SerializeField]
  private Ease phase2Ease = Ease.InCubic;

  /// <summary>
  /// Maps the sprite's distance from the nearer end of phase 2 to a 0..1 multiplier on the wobble
  /// amplitude.
  /// </summary>
  [SerializeField]
  private Interpolate.EaseType limitAmpEase = Interpolate.EaseType.EaseOutQuad;

  [SerializeField]
  private float phase2Duration = 1.25f;

  /// <summary>
  /// Range for each sprite's random wobble amplitude, applied along the line perpendicular to its
  /// flight.
  /// </summary>
  [SerializeField]
  private float minAmplitude = 10f;

  [SerializeField]
  private float maxAmplitude = 30f;

  /// <summary>
  /// Distance passed as the duration argument to the amplitude easing, against the sprite's
  /// distance to the nearer end.
  /// </summary>
  [SerializeField]
  private float distToLimitAmplitude = 20f;

  /// <summary>
  /// Wobble cycles per second, measured on Time.time.
  /// </summary>
  [SerializeField]
  private float frequency = 1f;

  [SerializeField]
  private Ease phase3Ease = Ease.OutCirc;

  [SerializeField]
  private float phase3Duration = 0.5f;

  /// <summary>
  /// Time.time slot given to the most recent staggered start; GetDelay moves it forward.
  /// </summary>
  private float lastAnimationTime = 0;

  /// <summary>
  /// Tweens still running. Non-empty means a high-FPS request is pushed under this type's name.
  /// </summary>
  private List<Tween> activeTweens = new List<Tween>();

  public SpriteHolder PaintsHolder
  {
    get { return paintsHolder; }
  }

  /// <summary>
  /// DOTween's Kill() does not run OnComplete, so sequences interrupted here never reach
  /// OnSequenceCompleted or their caller callbacks. That is why the FPS request is popped directly.
  /// </summary>
  private void OnDestroy()
  {
    if (activeTweens.Count > 0)
      FpsManager.Instance.PopFps(GetType().Name);

    foreach (var tween in activeTweens)
      tween.Kill();
    activeTweens = null;
  }

  /// <summary>
  /// Example with TimeInterval 0.15: three calls at time 10.0 get delays 0, 0.15 and 0.30, and
  /// lastAnimationTime ends at 10.30. A call at 10.5 finds 10.45 not ahead of now, so it gets 0 and
  /// resets the slot to 10.5.
  /// </summary>
  private float GetDelay(Options options)
  {
    if ((options & Options.SkipDelay) != 0)
      return 0f;

    var now = Time.time;
    var delay = 0f;
    if (lastAnimationTime + TimeInterval > now)
    {
      delay = lastAnimationTime + TimeInterval - now;
      lastAnimationTime += TimeInterval;
    }
    else
    {
      delay = 0f;
      lastAnimationTime = now;
    }

    return delay;
  }

  /// <summary>
  /// A null destination makes AnimateCurrency fly to the coins bar icon and use the default stash
  /// step callback.
  /// </summary>
  public void AnimateCoins(Image startImage, int amount)
  {
    AnimateCurrency(new AnimPosition(startImage), null, amount, InGameCurrencies.Coins, null);
  }

  public void AnimateCoins(Vector3 startWorldPos, int amount)
  {
    AnimateCurrency(new AnimPosition(startWorldPos), null, amount, InGameCurrencies.Coins, null);
  }

  public void AnimateExperience(Image startImage, int amount)
  {
    AnimateExperience(new AnimPosition(startImage), amount);
  }

  public void AnimateExperience(AnimPosition startPos, int amount,
    Action completeCallback = null, Options options = Options.None)
  {
    AnimateExperience(startPos.WorldPos, amount, startPos.Sprite, completeCallback, options);
  }

  public void AnimateStamina(Image startImage, int amount)
  {
    AnimateStamina(new AnimPosition(startImage), amount);
  }

  public void AnimateStamina(AnimPosition startPos, int amount,
    Action completeCallback = null, Options options = Options.None)
  {
    AnimateStamina(startPos.WorldPos, amount, startPos.Sprite, completeCallback, options);
  }

  public void AnimateShopBoxes(Shop.Box boxType, Image startImage, int amount,
    Action completeCallback = null)
  {
    AnimateShopBoxes(boxType, new AnimPosition(startImage), amount,
      completeCallback);
  }

  public void AnimateShopBoxes(Shop.Box boxType, AnimPosition startPos, int amount,
    Action completeCallback = null, Options options = Options.None)
  {
    // Only this overload wraps the callback so that Shop.ResumeEventPacksChanged runs before the
    // caller's callback. The Vector3 overload it calls does not do this.
    AnimateShopBoxes(boxType, startPos.WorldPos, amount, startPos.Sprite, () =>
    {
      Shop.Instance.ResumeEventPacksChanged();
      if (completeCallback != null)
        completeCallback();
    }, options);
  }

  public void AnimateItems(Image startImage, Image destImage, List<Sprite> sprites,
    Action completeCallback = null, Options options = Options.None)
  {
    AnimateItems(new AnimPosition(startImage), new AnimPosition(destImage), sprites,
      completeCallback, options);
  }

  /// <summary>
  /// This overload takes no options, so the animation is always staggered and shows the explosion.
  /// </summary>
  public void AnimateItems(Image startImage, Vector3 destWorldPos, List<Sprite> sprites,
    Action completeCallback = null)
  {
    AnimateItems(new AnimPosition(startImage), new AnimPosition(destWorldPos), sprites,
      completeCallback);
  }

  public void AnimateItems(Vector3 startWorldPos, Image destImage, List<Sprite> sprites,
    Action completeCallback = null, Options options = Options.None)
  {
    AnimateItems(new AnimPosition(startWorldPos), new AnimPosition(destImage), sprites,
      completeCallback, options);
  }

  public void AnimateItems(AnimPosition startPos, AnimPosition destPos, List<Sprite> sprites,
    Action completeCallback = null, Options options = Options.None)
  {
    AnimateItems(startPos.WorldPos, destPos.WorldPos, destPos.Sprite, sprites,
      completeCallback, options);
  }

  /// <summary>
  /// With a null start, a non-positive amount or an invisible currency, the callback runs at once.
  /// In that case nothing flies and no step callback runs.
  /// </summary>
  public void AnimateCurrency(AnimPosition startPos, AnimPosition destPos, int amount,
    InGameCurrencies currency, Action completeCallback = null,
    Options options = Options.None, AnimationStepCompletedCallback stepCompleteCallback = null)
  {
    if (startPos == null)
    {
      if (completeCallback != null)
        completeCallback();
      return;
    }

    if (amount <= 0 || MoneyManager.Instance.IsCurrencyInvisible(currency))
    {
      if (completeCallback != null)
        completeCallback();
      return;
    }

    Image image = null;
    var flyingSprite = GetIcon_Currency(currency);
    // Spins fly to the coins icon. Prem falls back to the coins icon when there is no PremBar. Any
    // other currency throws, even when destPos is given.
    switch (currency)
    {
      case InGameCurrencies.Coins:
        image = MenuManager.Instance.CoinsBar.Icon;
        break;

      case InGameCurrencies.Spins:
        image = MenuManager.Instance.CoinsBar.Icon;
        break;

      case InGameCurrencies.Prem:
        image = (MenuManager.Instance.PremBar == null)
          ? MenuManager.Instance.CoinsBar.Icon
          : MenuManager.Instance.PremBar.Icon;
        break;

      default:
        throw new Exception("Unexpected currency type for animate: " + currency);
    }

    Vector3 destPosition;
    if (destPos == null)
    {
      image.rectTransform.GetWorldCorners(corners);
      destPosition = (corners[0] + corners[2]) / 2;
    }
    else
    {
      destPosition = destPos.WorldPos;
    }

    if (stepCompleteCallback == null)
    {
      // By default each sprite's share goes to MoneyManager.AddCurrencyFromStash for this
      // currency.
      stepCompleteCallback = x => MoneyManager.Instance.AddCurrencyFromStash(currency, x);
    }

    Sequence sequence = null;
    int totalItems;
    // Coins and Prem carry 5 units per sprite and others 1. For example, 12 coins gives (12-1)/5+1
    // = 3 sprites.
    if (currency == InGameCurrencies.Coins || currency == InGameCurrencies.Prem)
      totalItems = 5;
    else
      totalItems = 1;
    // The flying currency sprite itself is pulsed at the destination, not the bar icon's sprite.
    // sequence is declared first so the OnComplete lambda, which runs later, sees the assigned
    // value.
    sequence = GetSequence(startPos.WorldPos, i => flyingSprite, destPosition, flyingSprite,
        amount, totalItems, stepCompleteCallback, options)
      .OnComplete(() => OnSequenceCompleted(sequence, completeCallback));

    // GetDelay runs now, so the stagger slot is reserved at call time rather than when the
    // coroutine resumes.
    StartCoroutine(PlaySequence(sequence, GetDelay(options)));
  }

  public void AnimateExperience(Vector3 startWorldPos, int amount,
    Sprite itemSprite = null, Action completeCallback = null, Options options = Options.None)
  {
    if (amount <= 0)
    {
      if (completeCallback != null)
        completeCallback();
      return;
    }

    Image image = MenuManager.Instance.RankBar.Icon;
    image.rectTransform.GetWorldCorners(corners);
    var destPosition = (corners[0] + corners[2]) / 2;
    if (itemSprite == null)
      itemSprite = GetIcon_Experience();

    Sequence sequence = null;
    // Experience uses 5 units per sprite and pulses the rank bar icon. The step delegate is
    // created once into the static gss and reused.
    sequence = GetSequence(startWorldPos, i => itemSprite, destPosition, image.sprite, amount, 5,
        gss ??
        (gss = amountInStep => RankStorage.Instance.AddXPFromStash(amountInStep)), options
      )
      .OnComplete(() => OnSequenceCompleted(sequence, completeCallback));

    StartCoroutine(PlaySequence(sequence, GetDelay(options)));
  }

  public void AnimateStamina(Vector3 startWorldPos, int amount,
    Sprite itemSprite = null, Action completeCallback = null, Options options = Options.None)
  {
    if (amount <= 0)
    {
      if (completeCallback != null)
        completeCallback();
      return;
    }

    Image image = MenuManager.Instance.StaminaBar.Icon;
    image.rectTransform.GetWorldCorners(corners);
    var destPosition = (corners[0] + corners[2]) / 2;
    if (itemSprite == null)
      itemSprite = GetIcon_Stamina();

    Sequence sequence = null;
    // Stamina carries 1 unit per sprite, so any amount of 6 or more shows six sprites.
    sequence = GetSequence(startWorldPos, i => itemSprite, destPosition, image.sprite, amount, 1,
        gst ??
        (gst = amountInStep => StaminaManager.Instance.AddFromStash(amountInStep)), options
      )
      .OnComplete(() => OnSequenceCompleted(sequence, completeCallback));

    StartCoroutine(PlaySequence(sequence, GetDelay(options)));
  }

  /// <summary>
  /// Static step delegates for stamina and experience, filled on first use by the calls above.
  /// </summary>
  private static FlyingMoney.AnimationStepCompletedCallback gst;
  private static FlyingMoney.AnimationStepCompletedCallback gss;

  /// <summary>
  /// When the map's assistant pack shop menu is showing, boxes fly into its matching box image;
  /// otherwise they fly to the bottom shop button.
  /// </summary>
  private Image GetTargetIconForPacks(Shop.Box boxType)
  {
    if (MenuManager.Instance.IsMap)
    {
      var mp = MenuManager.Instance.GetMenu<AssistantPackShopMenu>();
      if (mp.IsShowing)
      {
        return mp.GetBoxImage(boxType);
      }
    }

    return MenuManager.Instance.BottomButtonsPanel.ShopButton.image;
  }

  public void AnimateShopBoxes(
    Shop.Box boxType, Vector3 startWorldPos, int amount,
    Sprite itemSprite, Action completeCallback = null, Options options = Options.None)
  {
    if (amount <= 0)
    {
      if (completeCallback != null)
        completeCallback();
      return;
    }

    Image image = GetTargetIconForPacks(boxType);
    image.rectTransform.GetWorldCorners(corners);
    var destPosition = (corners[0] + corners[2]) / 2;
    if (itemSprite == null)
      itemSprite = GetIcon_ShopBox(boxType);

    Sequence sequence = null;
    // No step callback, so arriving sprites only pulse the icon and play the sound.
    sequence = GetSequence(startWorldPos, i => itemSprite, destPosition, image.sprite, amount, 1, null, options
      )
      .OnComplete(() => OnSequenceCompleted(sequence, completeCallback));

    StartCoroutine(PlaySequence(sequence, GetDelay(options)));
  }

  public void AnimateItems(Vector3 startWorldPos, Vector3 destWorldPos,
    Sprite spriteToScaleAtDestPos, List<Sprite> items, Action completeCallback = null,
    Options options = Options.None)
  {
    if (items == null || items.Count == 0)
    {
      if (completeCallback != null)
        completeCallback();
      return;
    }

    Sequence sequence = null;
    // One unit per item. With more than six items only items[0] to items[5] are shown, and the
    // sixth sprite carries the rest of the count.
    sequence = GetSequence(startWorldPos, i => items[i], destWorldPos, spriteToScaleAtDestPos, items.Count, 1, null, options
      )
      .OnComplete(() => OnSequenceCompleted(sequence, completeCallback));

    StartCoroutine(PlaySequence(sequence, GetDelay(options)));
  }

  /// <summary>
  /// The pop only happens if this sequence was tracked and was the last one, which matches the push
  /// in GetSequence.
  /// </summary>
  private void OnSequenceCompleted(Sequence sequence, Action completeCallback)
  {
    if (activeTweens.Remove(sequence) && activeTweens.Count == 0)
      FpsManager.Instance.PopFps(GetType().Name);
    if (completeCallback != null)
      completeCallback();
  }

  /// <summary>
  /// Sequences are built paused, so nothing moves or fires OnStart until this coroutine calls Play.
  /// </summary>
  private IEnumerator PlaySequence(Sequence sequence, float delay)
  {
    if (delay > 0f)
      yield return new WaitForSeconds(delay);
    sequence.Play();
  }

  /// <summary>
  /// Returns a paused parent sequence that the caller must Play. Callers guarantee that totalAmount
  /// is at least 1 and amountPerItem is positive.
  /// </summary>
  private Sequence GetSequence(Vector3 startPos, Func<int, Sprite> itemSpriteFunc,
    Vector3 targetPos, Sprite spriteToScaleAtDestPos,
    int totalAmount, int amountPerItem, AnimationStepCompletedCallback callback = null,
    Options options = Options.None)
  {
    Vector3 selfWPos = transform.position;
    // Both ends take this object's z, so all motion stays in one plane.
    startPos.z = selfWPos.z;
    targetPos.z = transform.position.z;

    // Ceiling division: 5 at 5 per sprite gives 1, and 6 gives 2. The result is then capped at
    // MaxItems.
    var itemsCount = (totalAmount - 1) / amountPerItem + 1;
    if (itemsCount > MaxItems)
      itemsCount = MaxItems;
    // Moves this object to the end of its siblings so the flying sprites draw on top of them.
    transform.SetAsLastSibling();
    var sequenceParentTweens = DOTween
      .Sequence()
      .Pause();

    if ((options & Options.SkipExplosion) == 0)
    {
      // Created now but only activated, with its sound, when the parent sequence starts.
      var explosion = Instantiate(flyingMoneyExplosionPrefab);
      explosion.transform.SetParent(transform, false);
      explosion.transform.position = startPos;
      sequenceParentTweens.OnStart(() =>
      {
        SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.RewardExplosion());
        explosion.gameObject.SetActive(true);
      });
    }

    var numStepsFinished = 0;
    Tweener tweenImageScale = null;
    var scale = new Vector3(2f, 2f, 2f);
    if (spriteToScaleAtDestPos != null)
    {
      var imageToScale = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
      imageToScale.gameObject.name = spriteToScaleAtDestPos.name + " scale";
      imageToScale.sprite = spriteToScaleAtDestPos;
      imageToScale.SetNativeSize();
      imageToScale.transform.localScale = scale;
      // The scale tween is not auto-killed. Every arrival rewinds it to start from 2x and replays
      // it, so the icon pulses once per sprite. Only after the last arrival does it untrack, kill
      // and destroy itself. OnKill clears the captured reference so later code skips it.
      tweenImageScale = imageToScale.rectTransform
        .DOScale(1f, phase3Duration).SetEase(phase3Ease)
        .SetAutoKill(false).Pause()
        .OnKill(() => tweenImageScale = null)
        .OnStart(() =>
        {
          imageToScale.transform.position = targetPos;
          imageToScale.gameObject.SetActive(true);
        })
        .OnComplete(() =>
        {
          if (numStepsFinished == itemsCount)
          {
            if (activeTweens.Remove(tweenImageScale) && activeTweens.Count == 0)
              FpsManager.Instance.PopFps(GetType().Name);

            var go = imageToScale.gameObject;
            tweenImageScale.Kill();
            Destroy(go);
          }
        });
      // Push before adding, so the request is made only when the list goes from empty to one.
      if (activeTweens.Count == 0)
        FpsManager.Instance.PushHighFps(GetType().Name);
      activeTweens.Add(tweenImageScale);
    }

    var calculatedAmount = totalAmount;
    for (var i = 0; i < itemsCount; i++)
    {
      // Every sprite but the last gets totalAmount / itemsCount, and the last gets what is left.
      // For example, 14 in 3 sprites splits into 4, 4 and 6, and 100 stamina in 6 sprites into
      // five of 16 and one of 20.
      var amountInItem = i < itemsCount - 1 ? totalAmount / itemsCount : calculatedAmount;
      calculatedAmount -= amountInItem;
      if (i == (itemsCount - 1) && calculatedAmount != 0)
        throw new InvalidOperationException();

      var sprite = itemSpriteFunc(i);
      var image = Instantiate(CommonUIPrefabs.Instance.Image, transform, false);
      image.gameObject.name = sprite.name;
      image.sprite = sprite;
      image.SetNativeSize();
      image.gameObject.SetActive(true);

      // AddBackground may wrap the image in a container, so go, not image, is what moves and is
      // destroyed.
      GameObject go = AddBackground(sprite.name, image.gameObject);
      var objTransform = (RectTransform) go.transform;
      objTransform.position = startPos;

      float distance = UnityEngine.Random.Range(phase1MinDistance, phase1MaxDistance);
      // A random unit direction in the XY plane. The int Range gives whole degrees from 0 to 359.
      Vector3 randomPosDelta = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward) * Vector3.right;
      var phase1TargetPos = startPos + randomPosDelta * (distance * objTransform.lossyScale.x);
      float phase1Duration = UnityEngine.Random.Range(phase1MinDuration, phase1MaxDuration);
      Vector3 shiftDirection = (targetPos - phase1TargetPos).normalized;
      // Rotates the flight direction by -90 degrees, (x, y) to (y, -x), giving the axis along
      // which the sine offset is applied.
      shiftDirection = new Vector3(shiftDirection.y, -shiftDirection.x);
      Vector3 phase2Pos = Vector3.zero;
      float randomPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2);
      float amplitude = UnityEngine.Random.Range(minAmplitude, maxAmplitude);

      // Per-sprite timeline: activate, move out, pause 0.1 s, then tween phase2Pos toward the
      // target. The setter only writes phase2Pos, so the real position is set in OnUpdate with the
      // wobble added.
      var sequenceTweens = DOTween.Sequence()
        .OnStart(() => go.SetActive(true))
        .Append(
          objTransform
            .DOMove(phase1TargetPos, phase1Duration)
            .SetEase(phase1Ease)
        )
        .AppendInterval(0.1f)
        .Append(
          DOTween.To(() => phase1TargetPos, p => phase2Pos = p, targetPos, phase2Duration)
            .SetEase(phase2Ease)
            .OnUpdate(() =>
            {
              var distToStart = (phase2Pos - phase1TargetPos).magnitude;
              var distToEnd = (phase2Pos - targetPos).magnitude;
              var dist = Mathf.Min(distToStart, distToEnd);
              var mult = Interpolate.Ease(limitAmpEase)(0, 1, dist, distToLimitAmplitude);
              var Amp = amplitude * mult;
              var time = Time.time;

              // The wobble runs on Time.time plus a random phase, so sprites wobble out of step
              // with each other.
              float addPos = Mathf.Sin(Mathf.PI * 2 * frequency * time + randomPhase) * Amp;
              if (objTransform != null)
              {
                objTransform.position = phase2Pos + shiftDirection * addPos;
              }
            })
        )
        .OnComplete(() =>
        {
          // Count the arrival before the pulse restarts, because the pulse's OnComplete compares
          // numStepsFinished with itemsCount to decide whether to clean up.
          if (callback != null)
            callback(amountInItem);
          numStepsFinished++;
          if (tweenImageScale != null)
          {
            tweenImageScale.Pause();
            tweenImageScale.ChangeStartValue(scale);
            tweenImageScale.Play();
          }
          SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.RewardGained());
          Destroy(go);
        });


      // All sprites are inserted at time 0 and run together. The parent completes when the slowest
      // sprite arrives.
      sequenceParentTweens.Insert(0f, sequenceTweens);
    }

    if (activeTweens.Count == 0)
      FpsManager.Instance.PushHighFps(GetType().Name);
    activeTweens.Add(sequenceParentTweens);
    return sequenceParentTweens;
  }

  /// <summary>
  /// If the sprite name is a valid item id, a light chosen by item type is placed behind the item.
  /// If the name parses to a car part, a blue light and spriteDetail are added. Otherwise go is
  /// returned unchanged.
  /// </summary>
  private GameObject AddBackground(string itemSpriteName, GameObject go)
  {
    var startsWithLetters = false;
    var startsWithParts = false;
    CarPartId temp;
    if (ItemStorage.Instance.IsValidItemId(itemSpriteName))
    {
      startsWithLetters = true;
    }
    else
    {
      CarPartsManager.ParsePart(itemSpriteName, out temp);
      if (temp != CarPartId.None)
        startsWithParts = true;
    }

    if (!startsWithLetters && !startsWithParts)
      return go;

    Sprite lightSprite;
    ItemType type;
    if (startsWithLetters)
    {
      type = ItemStorage.Instance.GetAbstractItem(itemSpriteName).Type;
      lightSprite = Game.Instance.LightsStorage.Get(type);
    }
    else
    {
      lightSprite = Game.Instance.LightsStorage.Get(LightsStorage.Color.Blue);
    }

    var container = Instantiate(CommonUIPrefabs.Instance.Empty, transform, false);
    container.gameObject.name = "bgContainer";
    go.transform.SetParent(container, false);

    var image = Instantiate(CommonUIPrefabs.Instance.Image, container, false);
    image.gameObject.name = lightSprite.name;
    // Each SetAsFirstSibling puts the image behind the others. Final order from back to front:
    // detail (parts only), light, item.
    image.transform.SetAsFirstSibling();
    image.sprite = lightSprite;
    image.SetNativeSize();
    image.gameObject.SetActive(true);
    // The light spins 360 degrees every 5 seconds and fades between its alpha and 0.8 every 0.1
    // seconds. Both loops are infinite and are not added to activeTweens.
    image.transform
      .DOLocalRotate(Vector3.back * 360, 5, RotateMode.FastBeyond360)
      .SetLoops(-1, LoopType.Restart)
      .SetEase(Ease.Linear);

    image.DOFade(0.8f, 0.1f).SetLoops(-1, LoopType.Yoyo);

    if (startsWithParts)
    {
      var detailSprite = spriteDetail;
      var detailImage = Instantiate(CommonUIPrefabs.Instance.Image, container, false);
      detailImage.gameObject.name = detailSprite.name;
      detailImage.transform.SetAsFirstSibling();
      detailImage.sprite = detailSprite;
      detailImage.SetNativeSize();
      detailImage.gameObject.SetActive(true);
    }

    return container.gameObject;
  }

  public Sprite GetIcon_Currency(InGameCurrencies currency)
  {
    // The key is "award_" plus the enum name in lower case. GetIcon_ShopBox keeps the box enum
    // name's case as it is.
    return rewardsIcons.GetSprite("award_" + currency.ToString().ToLowerInvariant());
  }

  public Sprite GetIcon_Experience()
  {
    return rewardsIcons.GetSprite("award_exp");
  }

  public Sprite GetIcon_Stamina()
  {
    return rewardsIcons.GetSprite("award_fuel");
  }

  public Sprite GetIcon_ShopBox(Shop.Box type)
  {
    return rewardsIcons.GetSprite("award_box_" + type.ToString());
  }

  public Sprite GetIcon_DogTag()
  {
    return rewardsIcons.GetSprite("award_dogtag");
  }

  public void GiveRewardByShopBundle(Shop.ShopBundleType bundle, Shop.ShopBundleInfo info,
    Button buttonBuy,
    RewardPanel currencyPanel, Image milPacksStart, Image legBoxesStart, Transform paintsStart,
    Action completeCallback)
  {
    buttonBuy.gameObject.SetActive(false);
    // The counter starts at 1 as a guard, and each branch that starts an animation adds 1. The
    // final onStepComplete releases the guard, so completeCallback runs once, after every branch,
    // even if some finish synchronously. With no rewards it runs at once.
    var completedStepsCounter = 1;
    Action onStepComplete = () =>
    {
      completedStepsCounter--;
      if (completedStepsCounter == 0)
      {
        if (completeCallback != null)
          completeCallback();
      }
    };

    if (!info.Currencies.IsEmpty)
    {
      completedStepsCounter++;
      currencyPanel.AnimateFlyingReward(info.Currencies, onStepComplete, false);
    }

    if (info.MilPacks > 0)
    {
      completedStepsCounter++;
      var amount = info.MilPacks;
      AnimateShopBoxes(Shop.Box.Shop_Box1, milPacksStart, amount, onStepComplete);
    }

    if (info.LegBoxes > 0)
    {
      completedStepsCounter++;
      var amount = info.LegBoxes;
      AnimateShopBoxes(Shop.Box.LegBox, legBoxesStart, amount, onStepComplete);
    }

    var paints = Shop.Instance.GetPaintsUnlockingByShopBundle(bundle);
    if (paints.Length > 0)
    {
      completedStepsCounter++;
      // Paints fly at once, with no explosion, to the bus upgrade button.
      // PaintManager.ResumeEventPaintsChanged runs before this branch counts as done.
      var imOptions = Options.SkipDelay | Options.SkipExplosion;
      var sprites = new List<Sprite>();
      foreach (var paint in paints)
      {
        sprites.Add(PaintsHolder.GetSprite(PaintManager.SpriteName(paint)));
      }

      AnimateItems(
        paintsStart.position, MenuManager.Instance.BottomButtonsPanel.BusUpgradeButton.image,
        sprites,
        () =>
        {
          PaintManager.Instance.ResumeEventPaintsChanged();
          onStepComplete();
        },
        imOptions
      );
    }

    onStepComplete();
  }
}
