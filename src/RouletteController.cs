/*
 * Builds and drives the roulette wheel UI. CreateRewards places one reward panel per reward at 30°
 * steps on a circle, plus a blank centre panel. CreateLamps builds 12 segment lamps, 24 rim lamps
 * and a lighting controller. PlaceCentralReward copies the segment chosen by RouletteManager into
 * the centre and hands it to a chest-place reward controller, whose ready signal sets ReadyToClaim
 * and raises NowReadyToClaim; GiveCentralReward delivers it and resets that state. SetRotation
 * stores the wheel angle and turns the background and segments together. The expected order is
 * Init, CreateRewards, CreateLamps, then PlaceCentralReward before GiveCentralReward.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RouletteController : MonoBehaviour
{
    /// <summary>
    /// Each event starts with an empty handler, so it can be invoked without a null check.
    /// </summary>
    public event Action RotationChanged = delegate ()
    {
    };

    public event Action NowReadyToClaim = delegate ()
    {
    };

    public event Roulette.ToggleCanvasFadeDelegate ToggleCanvasFade = delegate (bool a)
    {
    };

    public float SegmentsRotation { get; private set; }

    public List<QuestReward> Rewards { get; private set; }

    public QuestReward CenterReward { get; private set; }

    public bool ReadyToClaim { get; private set; }

    public Image SegmentsBg
    {
        get
        {
            return this.segmentsBg;
        }
    }

    public List<RouletteLamp> Lamps { get; private set; }

    public List<RouletteLamp> SegmentsLamps { get; private set; }

    public RouletteLightingController Lighting { get; private set; }

    public RouletteScriptable AssetScriptable
    {
        get
        {
            return this.assetScriptable;
        }
    }

    private void Awake()
    {
        // Removes any children the holders already contain in the scene, so only panels and lamps
        // created at runtime remain; the win glow starts invisible.
        this.ClearChilds(this.holderCenterReward);
        this.ClearChilds(this.holderSegments);
        this.ClearChilds(this.holderSegmentLamps);
        this.glowWin.SetAlpha(0f);
    }

    public void Init(RectTransform holderChestPlace)
    {
        this.holderChestPlace = holderChestPlace;
    }

    private void DestroyObject(GameObject obj)
    {
        // Destroy takes effect only at the end of the frame, so the object is deactivated first to
        // stop it rendering or updating in the meantime.
        obj.SetActive(false);
        UnityEngine.Object.Destroy(obj);
    }

    private void ClearChilds(Transform parent)
    {
        // Children are collected first, so the walk over the hierarchy finishes before any object
        // is touched.
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < parent.childCount; i++)
        {
            list.Add(parent.GetChild(i));
        }
        foreach (Transform transform in list)
        {
            this.DestroyObject(transform.gameObject);
        }
    }

    private Vector2 GetCirclePosition(int index, float anglePerSegment, float angleOffset, float radius)
    {
        // Angles are in degrees measured from the +x axis, and the constant converts them to
        // radians. Example: index 2, 30° per segment, offset 15° and radius 85 give 75°, which is
        // about (22.0, 82.1).
        float f = (float)index * anglePerSegment + angleOffset;
        float f2 = 0.017453292f * f;
        float num = Mathf.Cos(f2) * radius;
        float num2 = Mathf.Sin(f2) * radius;
        return new Vector2(num, num2);
    }

    public void CreateRewards(IEnumerable<QuestReward> rewards)
    {
        this.ClearChilds(this.holderSegments);
        this.ClearChilds(this.holderCenterReward);
        // The centre panel is rebuilt as an empty reward each time the ring is rebuilt.
        this.CreateCenterReward();
        this.Rewards = new List<QuestReward>(rewards);
        for (int i = 0; i < this.Rewards.Count; i++)
        {
            // The panel is rotated by the same angle as its position, so it faces outward from the
            // centre of its 30° segment: index 0 is at 15° and index 11 at 345°.
            float num = (float)i * 30f + 15f;
            Vector2 circlePosition = this.GetCirclePosition(i, 30f, 15f, 85f);
            this.PlaceRewardAt(this.Rewards[i], circlePosition, num, this.holderSegments, true);
        }
    }

    private void CreateCenterReward()
    {
        this.CenterReward = new QuestReward();
        this.centerRewardPanel = this.PlaceRewardAt(this.CenterReward, Vector2.zero, 0f, this.holderCenterReward, false);
        this.centerRewardJumping = this.centerRewardPanel.gameObject.AddComponent<JumpingAnimation>();
        this.centerRewardJumping.enabled=(false);
    }

    private RewardPanel PlaceRewardAt(QuestReward reward, Vector2 pos, float angle, RectTransform parent, bool needLight)
    {
        // Only ring panels get a light behind them; the centre panel passes false.
        if (needLight)
        {
            Image image = UnityEngine.Object.Instantiate<Image>(this.assetScriptable.PrefabRouletteRewardLight, parent, false);
            image.rectTransform.anchoredPosition=(pos);
        }
        RewardPanel rewardPanel = UnityEngine.Object.Instantiate<RewardPanel>(this.assetScriptable.PrefabRewardPanel, parent, false);
        RectTransform rectTransform = (RectTransform)rewardPanel.transform;
        // Centring the anchors and pivot makes anchoredPosition an offset from the holder's
        // centre, which matches the circle coordinates.
        Vector2 vector = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMin = vector;
        rectTransform.anchorMax = vector;
        rectTransform.pivot = vector;
        rectTransform.anchoredPosition=pos;
        rewardPanel.transform.localRotation=Quaternion.Euler(0f, 0f, angle);
        rewardPanel.Set(reward, false, false);
        return rewardPanel;
    }

    public void CreateLamps()
    {
        this.ClearChilds(this.holderSegmentLamps);
        this.SegmentsLamps = new List<RouletteLamp>();
        // Each segment lamp is rotated to its segment's centre plus an extra 1°, so lamp 0 is at
        // 16° and lamp 11 at 346°.
        for (int i = 0; i < 12; i++)
        {
            RouletteLamp rouletteLamp = UnityEngine.Object.Instantiate<RouletteLamp>(this.assetScriptable.PrefabRouletteSegmentLamp, this.holderSegmentLamps, false);
            rouletteLamp.transform.localRotation=(Quaternion.Euler(0f, 0f, (float)i * 30f + 15f + 1f));
            this.SegmentsLamps.Add(rouletteLamp);
            rouletteLamp.gameObject.name=("SegmentLamp_" + i);
            rouletteLamp.Lighting=(0f);
        }
        this.ClearChilds(this.holderLamps);
        this.Lamps = new List<RouletteLamp>();
        // The rim has 24 lamps at 15° steps, offset by half a step at radius 125, so lamp 0 is at
        // 7.5° and lamp 23 at 352.5°.
        float num = 15f;
        float num2 = num / 2f;
        for (int j = 0; j < 24; j++)
        {
            Vector2 circlePosition = this.GetCirclePosition(j, num, num2, 125f);
            RouletteLamp rouletteLamp2 = UnityEngine.Object.Instantiate<RouletteLamp>(this.assetScriptable.PrefabLamp, this.holderLamps, false);
            rouletteLamp2.Rect.anchoredPosition=(circlePosition);
            this.Lamps.Add(rouletteLamp2);
            rouletteLamp2.gameObject.name=("Lamp_" + j);
            rouletteLamp2.Lighting=(0f);
        }
        // The lighting controller is created last, after both lamp lists are filled, and is given
        // this controller.
        this.Lighting = new RouletteLightingController();
        this.Lighting.Init(this);
    }

    public void PlaceCentralReward(bool animate)
    {
        int num = RouletteManager.Instance.NextRewardIDToSegmentIndex();
        // The segment index must fall inside the current Rewards list, so CreateRewards has to run
        // first; otherwise this throws.
        if (num >= this.Rewards.Count || num < 0)
        {
            throw new Exception(string.Concat(new object[]
            {
                "RouletteMenu: invalid segmentId ",
                num,
                "; rewards: ",
                this.Rewards.Count
            }));
        }
        // The centre gets a clone, so later changes to it leave the segment's own reward
        // untouched.
        this.CenterReward = this.Rewards[num].Clone();
        Roulette.RewardOptions options = new Roulette.RewardOptions()
        {
            AssetScriptable = this.assetScriptable,
            GetCurrentReward = (() => this.CenterReward),
            Jumping = this.centerRewardJumping,
            MoneyExplosionHolder = this.holderCenterReward,
            Panel = this.centerRewardPanel,
            HolderChestPlace = this.holderChestPlace
        };
        RouletteRewardChestPlace rouletteRewardChestPlace = new RouletteRewardChestPlace();
        // Re-raises the reward controller's fade toggle through this component's ToggleCanvasFade
        // event.
        rouletteRewardChestPlace.ToggleCanvasFade += delegate (bool a)
        {
            ToggleCanvasFade(a);
        };
        this.centerRewardController = rouletteRewardChestPlace;
        this.centerRewardController.ReadyToClaim += delegate ()
        {
            this.ReadyToClaim = true;
            this.NowReadyToClaim();
        };
        this.centerRewardController.Init(options, animate);
        // Sound plays only on animated placement; a silent restore returns here.
        if (!animate)
        {
            return;
        }
        SoundManager.Instance.TryPlayOn<SoundsRoulette>(delegate (SoundsRoulette m)
        {
            m.PlayRouletteWin();
        });
    }

    public void GiveCentralReward()
    {
        // Runs in this order: deliver, reset the centre to an empty reward, clear the controller,
        // then drop it. This needs a prior PlaceCentralReward, the only place the controller is
        // set.
        this.centerRewardController.Give();
        this.CenterReward = new QuestReward();
        this.centerRewardController.Clear();
        this.centerRewardController = null;
        this.ReadyToClaim = false;
    }

    public void GlowWinShow()
    {
        // The glow starts at 1.8× scale, fades in over 1/6 s while shrinking linearly to 0.7× over
        // 0.3 s, then its alpha snaps to 0.
        this.glowWin.transform.localScale=(new Vector3(1.8f, 1.8f, 1f));
        this.glowWin.DOFade(1f, 0.16666667f);
        this.glowWin.transform.DOScale(new Vector3(0.7f, 0.7f, 1f), 0.3f).SetEase(Ease.Linear).OnComplete(new TweenCallback(this.GlowWinHide));
    }

    private void GlowWinHide()
    {
        this.glowWin.SetAlpha(0f);
    }

    public void ResetRotation()
    {
        // 15° is half a segment, which matches the half-step offset used when the panels were laid
        // out.
        this.SetRotation(15f);
    }

    public void SetRotation(float r)
    {
        // C# % keeps the sign: 375 becomes 15, while -30 stays -30.
        this.SegmentsRotation = r % 360f;
        this.RenderRotation();
        this.RotationChanged();
    }

    public void RenderRotation()
    {
        Vector3 localEulerAngles = new Vector3(0f, 0f, this.SegmentsRotation);
        // World rotation is set on both the background and the segment holder, so they always show
        // the same angle.
        this.segmentsBg.transform.eulerAngles=(localEulerAngles);
        this.holderSegments.transform.eulerAngles=(localEulerAngles);
    }

    private void OnDestroy()
    {
        // Lighting exists only after CreateLamps, so it is disposed only when it was created.
        if (this.Lighting != null)
        {
            this.Lighting.Dispose();
            this.Lighting = null;
        }
    }

    public const int SegmentsCount = 12;

    public const float AnglePerSegment = 30f;

    public const float DefaultRotation = 15f;

    public const float PictureAngleOffsetSectors = 1f;

    public const float SegmentLightShowTime = 0.5f;

    public const float SegmentLightAfterShowTime = 0.3f;

    public const float GlowWinShowTime = 0.16666667f;

    public const float SegmentLightHideTime = 0.5f;

    public const int CountSmallLamps = 24;

    private const float RewardsRadius = 85f;

    private const float LampsRadius = 125f;

    [SerializeField]
    private RouletteScriptable assetScriptable;

    [SerializeField]
    private RectTransform holderSegments;

    [SerializeField]
    private RectTransform holderLamps;

    [SerializeField]
    private RectTransform holderCenterReward;

    [SerializeField]
    private RectTransform holderSegmentLamps;

    [SerializeField]
    private Image segmentsBg;

    [SerializeField]
    private Image glowWin;

    private RewardPanel centerRewardPanel;

    private JumpingAnimation centerRewardJumping;

    private RectTransform holderChestPlace;

    private Roulette.IRewardController centerRewardController;
}
