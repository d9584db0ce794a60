/*
 * Shows reward amounts per resource row and can reveal them as a staggered count-up or credit them
 * from flying reward animations. Each row's state lives in a nested ResourceState, listed by
 * Resource enum index; setters store target values, and AnimateNumbers hides every row, then a
 * coroutine fades and counts up each non-zero row in enum order. Reset must run before any setter
 * or animation, because it builds the state list on first use, and Set calls it first. While the
 * count-up runs, layout groups are switched off and the panel width is pinned so rows don't slide
 * as they appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RewardPanel : MonoBehaviour
{
    /// <summary>
    /// Pause after each non-zero row starts before the next one begins; the last-item callback is
    /// counted down at the end of each pause.
    /// </summary>
    const float DelayBetweenNumbers = 0.7f;
    /// <summary>
    /// Length of one row's count-up tween; the counting sound spreads its ticks over the same span,
    /// and the coroutine waits this long after the last row.
    /// </summary>
    const float SingleNumberAnimationDuration = 0.4f;

    [SerializeField]
    TextV2 textCoins;
    [SerializeField]
    TextV2 textPrem;
    [SerializeField]
    TextV2 textExp;
    [SerializeField]
    TextV2 textStamina;
    [SerializeField]
    TextV2 textBuffs;
    [SerializeField]
    TextV2 textShopBox1;
    [SerializeField]
    TextV2 textLegBox;
    [SerializeField]
    TextV2 textItems;
    [SerializeField]
    TextV2 textUnits;

    [SerializeField]
    Image imageCoins;
    [SerializeField]
    Image imagePrem;
    [SerializeField]
    Image imageExp;
    [SerializeField]
    Image imageStamina;
    [SerializeField]
    Image imageBuffs;
    [SerializeField]
    Image imageShopBox1;
    [SerializeField]
    Image imageLegBox;
    [SerializeField]
    Image imageItems;
    [SerializeField]
    Image imagePaints;
    [SerializeField]
    Image imageUnits;

    [SerializeField]
    Toggle toggleInfo;

    [SerializeField]
    Animator animatorCoin;
    [SerializeField]
    Animator animatorExp;
    [SerializeField]
    Animator animatorItems;

    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check; it is raised on every
    /// value change of the info toggle, on or off.
    /// </summary>
    public event Action<Toggle> ToggleInfoClicked = t => { };

    /// <summary>
    /// Values double as indexes into resourceStates; Count is the number of real entries and bounds
    /// every loop over the list. Boxes is the items row (textItems).
    /// </summary>
    enum Resource
    {
        Coins,
        Prem,
        XP,
        Stamina,
        Buffs,
        Shop_Box1,
        LegBox,
        Boxes,
        Units,
        Count,
    }

    /// <summary>
    /// Read by each row when it formats its amount, so it must be set before the setters run, as
    /// Set does.
    /// </summary>
    private bool showPlusSign;

    List<ResourceState> resourceStates;
    /// <summary>
    /// Set when the count-up coroutine starts and cleared only by Reset, not when the coroutine
    /// finishes, so a second AnimateNumbers call is ignored until Reset. Rows start their animator
    /// only while this is set.
    /// </summary>
    Coroutine coAnimateNumbers;

    public Toggle ToggleInfo { get { return toggleInfo; } }

    /// <summary>
    /// Only Coins and Prem have rows; any other currency throws.
    /// </summary>
    static Resource CurrencyToResource(InGameCurrencies currency)
    {
        switch (currency)
        {
            case InGameCurrencies.Coins:
                return Resource.Coins;
            case InGameCurrencies.Prem:
                return Resource.Prem;
            default:
                throw new Exception();
        }
    }

    void Awake()
    {
        toggleInfo.onValueChanged.AddListener(OnToggleInfoValueChanged);
    }

    /// <summary>
    /// Stops a running count-up, zeroes every row (creating the states on the first call), hides
    /// all rows and turns layout back on.
    /// </summary>
    public void Reset()
    {
        if (coAnimateNumbers != null)
        {
            StopCoroutine(coAnimateNumbers);
            coAnimateNumbers = null;
        }

        if (resourceStates == null)
        {
            resourceStates = new List<ResourceState>((int)Resource.Count);
            for (int i = 0; i < (int)Resource.Count; ++i)
            {
                resourceStates.Add(new ResourceState((Resource)i, this));
            }
        }
        else
        {
            for (int i = 0; i < (int)Resource.Count; ++i)
            {
                resourceStates[i].Reset();
            }
        }

        DisableElements();

        SetHorizontalGroupsEnabled(true);
    }

    /// <summary>
    /// Per-row state: the target amount, the amount currently shown, and the tweens, animator and
    /// section selector that belong to the row.
    /// </summary>
    class ResourceState
    {
        RewardPanel panel;
        TextV2 text;
        CanvasGroup parentObject;
        Tween tweenText;
        Tween tweenFade;
        Animator animator;
        SectionSelector sectionSelector;
        bool animatorStarted;

        public ResourceState(Resource resource, RewardPanel panel)
        {
            this.panel = panel;

            this.text = panel.GetTextForResource(resource);
            // The row object is the text's parent and must carry a CanvasGroup; it is faded and
            // toggled as a whole.
            this.parentObject = text.transform.parent.GetComponent<CanvasGroup>();
            this.animator = panel.GetAnimator(resource);
            if (animator != null)
            {
                // Only rows with an animator look up a SectionSelector, two levels above the
                // animator; its index is set to 1 when the row starts a fresh count-up and back to
                // 0 on reset or an empty target.
                this.sectionSelector = animator.transform.parent.parent.GetComponent<SectionSelector>();
            }
        }

        public int TargetValue { get; set; }
        public int DisplayValue { get; private set; }

        /// <summary>
        /// Killing the fade leaves the row fully opaque, so a fade that is cut off never leaves it
        /// half transparent.
        /// </summary>
        void KillFadeTween()
        {
            TweenUtils.KillAndNull(ref tweenFade);
            parentObject.alpha = 1.0f;
        }

        public void Reset()
        {
            animatorStarted = false;
            TargetValue = 0;

            TweenUtils.KillAndNull(ref tweenText);

            KillFadeTween();
            // Forced so the cleared text is written even if 0 was already shown.
            SetDisplayText(0, true);

            if (sectionSelector != null)
            {
                sectionSelector.ActiveSectionIndex = 0;
            }
        }

        /// <summary>
        /// Writes the final amount without animation so the canvas can be measured at full size
        /// before the rows are hidden.
        /// </summary>
        public void PrepareToAnimate()
        {
            TweenUtils.KillAndNull(ref tweenText);

            KillFadeTween();
            SetDisplayText(TargetValue, true);
        }

        /// <summary>
        /// Returns false and hides the row when the target is 0, so the coroutine skips it without
        /// waiting. With resetStartValue true the row restarts from zero with a fade-in and sound;
        /// with false, as AddResource uses it, it tweens on from whatever is already shown.
        /// </summary>
        public bool Animate(bool resetStartValue = true)
        {
            TweenUtils.KillAndNull(ref tweenText);

            if (TargetValue == 0)
            {
                KillFadeTween();
                parentObject.gameObject.SetActive(false);

                if (sectionSelector != null)
                {
                    sectionSelector.ActiveSectionIndex = 0;
                }

                return false;
            }

            if (resetStartValue)
            {
                if (sectionSelector != null)
                {
                    sectionSelector.ActiveSectionIndex = 1;
                }

                SetDisplayText(0, true);
                KillFadeTween();
                // Fully transparent before the 0.2 s fade to opaque.
                parentObject.alpha = 0f;

                PlayRewardMenuCountingSound();

                tweenFade = parentObject.DOFade(1f, 0.2f).OnKill(() =>
                {
                    tweenFade = null;
                });
            }

            // Targets of 0 or 1 have nothing to count through, so they are set directly; larger
            // ones tween from DisplayValue, e.g. from 0 (shown as 1) up to 250 over 0.4 s, slowing
            // toward the end.
            if (TargetValue <= 1)
            {
                SetDisplayText(TargetValue);
            }
            else
            {
                tweenText = DOTween.To(() => DisplayValue, v => SetDisplayText(v), TargetValue, SingleNumberAnimationDuration)
                    .SetEase(Ease.OutCubic)
                    .OnKill(() => { tweenText = null; });
            }

            return true;
        }

        private void PlayRewardMenuCountingSound()
        {
            // Caps the ticks at 5: a target of 3 plays 3 ticks, and any target of 5 or more plays
            // 5. Runs on Game.Instance, so stopping the panel's coroutine doesn't cut the sound.
            Game.Instance.StartCoroutine(CoPlayRewardMenuCounting(TargetValue <= 4 ? TargetValue : 5));
        }

        private IEnumerator CoPlayRewardMenuCounting(int count)
        {
            for (int i = 0; i < count; i++)
            {
                SoundManager.Instance.TryPlayOn<SoundsCommon>(m => m.PlayRewardMenuCounting());
                // Spaces the ticks evenly over one count-up, e.g. 5 ticks land 0.08 s apart.
                yield return new WaitForSeconds(SingleNumberAnimationDuration / count);
            }
        }

        void SetDisplayText(int amount, bool force = false)
        {
            // A row with a non-zero target never shows 0, so a count-up from 0 to 40 first
            // displays 1.
            if (amount == 0 && TargetValue != 0) amount = 1;

            // Without force, an unchanged amount is skipped, so tween steps that round to the same
            // int don't rewrite the text.
            if (!force && amount == DisplayValue)
            {
                return;
            }

            DisplayValue = amount;
            // A row is visible exactly when its shown amount is positive.
            parentObject.gameObject.SetActive(amount > 0);
            text.text = FxMoneyFormatter.FormatMoney(amount, panel.showPlusSign);

            // The animator plays once per row between resets, on the first positive amount shown
            // while the count-up coroutine field is set.
            if (amount > 0 &&
                !animatorStarted &&
                animator != null &&
                panel.coAnimateNumbers != null)
            {
                animatorStarted = true;

                animator.Play(ClipData.HashAnim, 0, 0f);
            }
        }

        public void DisableElement()
        {
            parentObject.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the amount at once without animation, leaving TargetValue and DisplayValue equal.
        /// </summary>
        public void SetValue(int value)
        {
            TargetValue = value;
            SetDisplayText(value, true);
        }

        /// <summary>
        /// Each row's parent must have a HorizontalLayoutGroup.
        /// </summary>
        public void SetLayoutGroupEnabled(bool enabled)
        {
            parentObject.GetComponent<HorizontalLayoutGroup>().enabled = enabled;
        }
    }

    void DisableElements()
    {
        for (int i = 0; i < (int)Resource.Count; ++i)
        {
            var state = resourceStates[i];
            state.DisableElement();
        }
    }

    public void SetCurrency(InGameCurrencies currency, int amount)
    {
        // Invisible currencies are ignored, leaving their row at its previous value.
        if (MoneyManager.Instance.IsCurrencyInvisible(currency))
        {
            return;
        }

        Resource resource = CurrencyToResource(currency);
        SetResourceTargetValue(resource, amount);
    }

    public void SetExperience(int amount)
    {
        SetResourceTargetValue(Resource.XP, amount);
    }

    public void SetStamina(int amount)
    {
        SetResourceTargetValue(Resource.Stamina, amount);
    }

    public void SetBuffs(int amount)
    {
        SetResourceTargetValue(Resource.Buffs, amount);
    }

    /// <summary>
    /// Only the two box types that have rows are accepted; any other throws.
    /// </summary>
    public void SetShopBoxes(Shop.Box boxType, int amount)
    {
        Resource resource;
        switch (boxType)
        {
            case Shop.Box.Shop_Box1: resource = Resource.Shop_Box1; break;
            case Shop.Box.LegBox: resource = Resource.LegBox; break;

            default: throw new Exception();
        }

        SetResourceTargetValue(resource, amount);
    }

    public void SetBoxes(int amount, bool showInfoButton)
    {
        SetResourceTargetValue(Resource.Boxes, amount);
        // The info toggle appears only when there are items and the caller asks for it.
        toggleInfo.gameObject.SetActive(amount > 0 && showInfoButton);
    }

    /// <summary>
    /// Units keep their plain text here, so their row is shown or hidden here; the count is also
    /// stored as the target for the count-up.
    /// </summary>
    public void SetUnits(int count)
    {
        resourceStates[(int)Resource.Units].TargetValue = count;
        textUnits.text = count.ToString();
        textUnits.transform.parent.gameObject.SetActive(count > 0);
    }

    /// <summary>
    /// Shows "?" on the items row and the info toggle without touching the row state, so a later
    /// count-up, which hides the items row when its target is 0, would clear it.
    /// </summary>
    public void SetPossibleItems()
    {
        textItems.transform.parent.gameObject.SetActive(true);
        textItems.text = "?";
        toggleInfo.gameObject.SetActive(true);
    }

    /// <summary>
    /// Replaces the whole panel content with one quest reward; Reset runs first, so rows the reward
    /// leaves out stay at 0 and hidden.
    /// </summary>
    public void Set(QuestReward reward, bool showInfoButton = false, bool showPlusSign = false)
    {
        Reset();
        this.showPlusSign = showPlusSign;

        // Spins have no row and are skipped; any other currency besides Coins and Prem would make
        // CurrencyToResource throw unless MoneyManager marks it invisible.
        foreach (var c in reward.Currencies.Where(c => c.Key != InGameCurrencies.Spins)) SetCurrency(c.Key, c.Value);
        SetExperience(reward.XP);
        SetStamina((int)reward.Stamina);
        // Random and listed buffs are summed into one number, e.g. 2 random plus 3 listed shows 5.
        SetBuffs(reward.RandomBuffs + reward.BuffList.Count());
        foreach (var shopBox in reward.Packs)
        {
            if (shopBox.Value > 0) SetShopBoxes(shopBox.Key, shopBox.Value);
        }
        // Items, car parts and paints all go to the single items row.
        SetBoxes(reward.TotalItemsAndCarPartsCount + reward.TotalPaints, showInfoButton);
        SetUnits(reward.Units.Count);
    }

    private void OnToggleInfoValueChanged(bool isOn)
    {
        ToggleInfoClicked(toggleInfo);
    }

    /// <summary>
    /// Does nothing if a count-up has already been started since the last Reset.
    /// </summary>
    public void AnimateNumbers(Action lastItemAppearedCallback = null)
    {
        if (coAnimateNumbers != null)
            return;

        for (int i = 0; i < (int)Resource.Count; ++i)
        {
            var state = resourceStates[i];
            state.PrepareToAnimate();
        }

        // The layout is rebuilt while every non-zero row shows its final amount, so the width
        // pinned next matches the finished panel.
        Canvas.ForceUpdateCanvases();

        // Disable layout groups to prevent transition of numbers.
        SetHorizontalGroupsEnabled(false);

        // Disable elements but save the target numbers!
        DisableElements();

        coAnimateNumbers = StartCoroutine(CoAnimateNumbers(lastItemAppearedCallback));
    }

    /// <summary>
    /// With N non-zero rows the callback fires after N-1 rows have each had their 0.7 s, just
    /// before the last row starts; with 3 rows that is after the second pause. With one row it
    /// fires at once, and with none it never fires.
    /// </summary>
    IEnumerator CoAnimateNumbers(Action lastItemAppearedCallback)
    {
        // Start all animations.
        var statesNotEmpty = (from s in resourceStates where s.TargetValue != 0 select s);
        int count = statesNotEmpty.Count();
        if (count == 1 && lastItemAppearedCallback != null)
        {
            lastItemAppearedCallback();
        }
        foreach (var state in resourceStates)
        {
            bool startedAnimation = state.Animate();
            if (!startedAnimation)
                continue;
            yield return new WaitForSeconds(DelayBetweenNumbers);

            if (--count == 1 && lastItemAppearedCallback != null)
            {
                lastItemAppearedCallback();
            }
        }
        // Lets the last row's count-up finish before the coroutine ends.
        yield return new WaitForSeconds(SingleNumberAnimationDuration);
    }

    /// <summary>
    /// Turning layout off pins the panel's preferred width to its measured width through a
    /// LayoutElement, added if absent, and disables this object's HorizontalLayoutGroup and
    /// ContentSizeFitter and each row's layout group, so rows keep their positions while hidden and
    /// shown. Turning it on sets the width back to -1, which Unity treats as unset. Both components
    /// must be on this object, and resourceStates must exist.
    /// </summary>
    private void SetHorizontalGroupsEnabled(bool isEnabled)
    {
        var layoutElement = gameObject.GetComponent<LayoutElement>();
        if (isEnabled)
        {
            if (layoutElement != null)
            {
                layoutElement.preferredWidth = -1;
            }
        }
        else
        {
            if (layoutElement == null)
            {
                layoutElement = gameObject.AddComponent<LayoutElement>();
            }
            layoutElement.preferredWidth = LayoutUtility.GetPreferredWidth(transform as RectTransform);
        }

        GetComponent<HorizontalLayoutGroup>().enabled = isEnabled;
        GetComponent<ContentSizeFitter>().enabled = isEnabled;
        for (int i = 0; i < (int)Resource.Count; ++i)
        {
            var state = resourceStates[i];
            state.SetLayoutGroupEnabled(isEnabled);
        }
    }

    /// <summary>
    /// Flies the reward out of this panel's icons; only start positions are supplied here, and no
    /// per-step callback is passed.
    /// </summary>
    public void AnimateFlyingReward(QuestReward reward, Action completeCallback = null, bool shiftItemsDestPosDown = false)
    {
        Game.Instance.FlyingRewardAnimator.AnimateReward(reward,
                                                         SetStartPosition,
                                                         completeCallback,
                                                         FlyingMoney.Options.None,
                                                         null,
                                                         shiftItemsDestPosDown);
    }

    /// <summary>
    /// Flies the reward from this panel's icons to destPanel's, and each completed currency step
    /// adds its amount to the matching destPanel row, which counts up from its shown value. Only
    /// Coins and Prem steps can be mapped; others throw.
    /// </summary>
    public void AnimateFlyingRewardToRewardPanel(QuestReward reward, RewardPanel destPanel, Action completeCallback = null)
    {
        FlyingRewardAnimator.CurrencyStepCompletedCallback stepCompletedCallback = (currency, amountInStep) =>
        {
            destPanel.AddResource(CurrencyToResource(currency), amountInStep);
        };

        Game.Instance.FlyingRewardAnimator.AnimateReward(reward,
                                                         (rewardType, positions) => SetPositions(rewardType, positions, destPanel),
                                                         completeCallback,
                                                         FlyingMoney.Options.None,
                                                         stepCompletedCallback,
                                                         false);
    }

    void AddResource(Resource resource, int amount)
    {
        var state = resourceStates[(int)resource];
        state.TargetValue += amount;
        // The start value is not reset: with 100 shown and 50 added, the row tweens from 100 to
        // 150 without a new fade or sound.
        state.Animate(false);
    }

    void SetPositions(RewardType rewardType, FlyingRewardAnimator.Positions positions, RewardPanel destPanel)
    {
        SetStartPosition(rewardType, positions);
        destPanel.SetEndPosition(rewardType, positions);
    }

    void SetStartPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions)
    {
        positions.StartPosition = GetAnimPosition(rewardType, true);
    }

    void SetEndPosition(RewardType rewardType, FlyingRewardAnimator.Positions positions)
    {
        positions.EndPosition = GetAnimPosition(rewardType, false);
    }

    public Image GetImageForRewardType(RewardType rewardType)
    {
        switch (rewardType)
        {
            case RewardType.Coins: return imageCoins;
            case RewardType.Prem: return imagePrem;
            case RewardType.Experience: return imageExp;
            case RewardType.Stamina: return imageStamina;
            case RewardType.ShopBox1: return imageShopBox1;
            case RewardType.LegBox: return imageLegBox;
            case RewardType.Items: return imageItems;
            case RewardType.Buffs: return imageBuffs;
            case RewardType.Paints: return imagePaints;
            case RewardType.Units: return imageUnits;

            // Unknown types log a warning and return null, which GetAnimPosition passes on as a
            // null position.
            default:
                Debug.LogWarning("GetImageForRewardType " + rewardType);
                return null;
        }
    }

    FlyingMoney.AnimPosition GetAnimPosition(RewardType rewardType, bool isStart)
    {
        var image = GetImageForRewardType(rewardType);

        if (image == null)
            return null;

        return new FlyingMoney.AnimPosition(image);
    }

    void SetResourceTargetValue(Resource resource, int value)
    {
        resourceStates[(int)resource].SetValue(value);
    }

    int GetResourceTargetValue(Resource resource)
    {
        return resourceStates[(int)resource].TargetValue;
    }

    TextV2 GetTextForResource(Resource resource)
    {
        switch (resource)
        {
            case Resource.Coins: return textCoins;
            case Resource.Prem: return textPrem;
            case Resource.XP: return textExp;
            case Resource.Stamina: return textStamina;
            case Resource.Buffs: return textBuffs;
            case Resource.Shop_Box1: return textShopBox1;
            case Resource.LegBox: return textLegBox;
            case Resource.Boxes: return textItems;
            case Resource.Units: return textUnits;
            default: throw new InvalidOperationException(resource.ToString());
        }
    }

    /// <summary>
    /// Only the coins, XP and items rows have an animator; the rest get null and never play one.
    /// </summary>
    Animator GetAnimator(Resource resource)
    {
        switch (resource)
        {
            case Resource.Coins: return animatorCoin;
            case Resource.XP: return animatorExp;
            case Resource.Boxes: return animatorItems;
        }
        return null;
    }

    /// <summary>
    /// Only Coins and Prem have texts; any other currency throws.
    /// </summary>
    public TextV2 GetTextForCurrency(InGameCurrencies currency)
    {
        switch (currency)
        {
            case InGameCurrencies.Coins: return textCoins;
            case InGameCurrencies.Prem: return textPrem;
            default: throw new Exception();
        }
    }
}
