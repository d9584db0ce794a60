/*
 * Moves a drop-target marker with the pointer over the battle area and colors it by whether the
 * held card can be placed there. Show picks the icon and limits for a creature type and stores a
 * callback that reports whether the card can be bought. Update then calls CalcNewPos every frame:
 * it projects the pointer into battle space, places the marker at the clamped point, and tests
 * visibility against the limits widened by deadzones. Hide fades the marker out, and positioning
 * pauses while that fade runs.
 */
using System;
using PRILEVIO;
using UnityEngine;
using DG.Tweening;

public class DropAreaViewer : MonoBehaviour
{
    private const string Barrel = "barrel_target_area";
    private const string BillRifle = "billrifle_target_area";
    private const string Generator = "generator_target_area";
    private const string Grenade = "grenade_target_area";
    private const string Turret = "turret_target_area";
    private const string Circle = "circle_target_area";

    /// <summary>
    /// Used by UpdateIcon: green inside the zone, red outside it, grey whenever the card cannot be
    /// bought.
    /// </summary>
    private static readonly Color VisibleIconColor = new Color(0f, 1f, 0f);
    private static readonly Color HiddenIconColor = new Color(1f, 0f, 0.12f);
    private static readonly Color NotAvailableIconColor = new Color(0.63f, 0.63f, 0.63f);

    [SerializeField]
    private SpriteRenderer icon;
    [SerializeField]
    private Animator iconAnimator;
    [SerializeField]
    private SpriteHolder crosshairs;
    [SerializeField]
    private Transform spriteContainer;

    private const float DefaultItemMaxDistX = 238f;


    private enum Deadzone
    {
        Top = 0,
        Bottom,
        Side
    }

    /// <summary>
    /// Row 0 applies until the pointer first enters the zone after Show, and row 1 applies
    /// afterwards; columns follow the Deadzone enum order.
    /// </summary>
    private static readonly int[,] Deadzones = new int[,]
    {
        // Top, Bottom, Side
        {50, 50, 20}, // Default Value
        {70, 70, 40}  // Increased zone after object had succesffuly appear
    };


    private Func<bool> canBuyCardFunction;
    private Vector3 clampedBattlePoint;
    private Vector3 nonclampedBattlePoint;

    private float maxZ = 92f;
    /// <summary>
    /// Not assigned anywhere in the class, so the lower z limit stays 0.
    /// </summary>
    private float minZ;

    private float itemMinDistX = -187f;
    private float itemMaxDistX = DefaultItemMaxDistX;

    /// <summary>
    /// SetType fills exactly one of iconName and animatorState: a static sprite for items, or an
    /// animator clip for spawnable units.
    /// </summary>
    private string iconName;
    private int? animatorState;


    private bool visible;
    /// <summary>
    /// Set on the first frame the pointer is inside the zone and cleared only by Show; it switches
    /// GetDeadzone to the larger row.
    /// </summary>
    private bool wasVisible;
    private bool itemAvailable;

    private float battleY;

    private Tweener hideTween;

    public float MinZ => this.minZ;


    public float MaxZ => this.maxZ;


    public float MinX => this.itemMinDistX;


    public float MaxX => this.itemMaxDistX;

    

    public bool IsVisible
    {
        get
        {
            return this.visible;
        }
        private set
        {
            this.visible = value;
            this.UpdateIcon();
        }
    }

    private void UpdateIcon()
    {
        // Hack: in cases when icon should be changed while it's revealing
        if (!string.IsNullOrEmpty(iconName))
        {
            icon.sprite = this.crosshairs.GetSprite(this.iconName);
            this.iconAnimator.enabled = false;
        }
        else if (animatorState != null)
        {
            // The clip plays only when the animator was off, so the per-frame calls through
            // IsVisible do not restart it at time 0.
            if (iconAnimator.enabled == false)
            {
                iconAnimator.enabled = true;
                iconAnimator.Play(animatorState.Value, 0, 0f);
            }
        }
        else
        {
            Debug.LogWarning("DropArea missing icon or animator state");
        }

        if (!itemAvailable)
        {
            icon.color = NotAvailableIconColor;
        }
        else
        {
            icon.color = visible ? VisibleIconColor : HiddenIconColor;
        }
    }


    private void Awake()
    {
        // Configures a default item type, so the icon has a sprite and position before the first
        // Show.
        this.SetType(CreatureTemplate.CreatureType.item_bomb);

        BattleDebugEffects.Instance.ShowForDropArea(transform.position, spriteContainer, false, 80, Color.gray);
    }

    private void OnEnable()
    {
        // Runs whenever Show reactivates the object, stopping the scroller while a drop is being
        // aimed.
        GameController.Instance.Scroller.Stop();
    }

    public void Show(CreatureTemplate.CreatureType type, Func<bool> canBuyCardFunction)
    {
        // Cancels a fade left over from an earlier Hide, so its completion cannot deactivate the
        // marker that is just being shown.
        TweenUtils.KillAndNull(ref this.hideTween, false);

        // CalcNewPos calls this every frame, so it must be set before the first position update.
        this.canBuyCardFunction = canBuyCardFunction;
        gameObject.SetActive(true);

        this.SetType(type);
        wasVisible = false;

        // Places the marker at once instead of waiting for the next Update.
        CalcNewPos();
    }


    private void SetType(CreatureTemplate.CreatureType type)
    {
        float x = 0.0f;

        battleY = 0f;

        iconName = null;
        animatorState = null;
        // Per-type state is reset first, so values from the previous type never carry over.
        itemMaxDistX = DefaultItemMaxDistX;

        float y;
        
        if (type == CreatureTemplate.CreatureType.item_barrel ||
            type == CreatureTemplate.CreatureType.item_red_barrel ||
            type == CreatureTemplate.CreatureType.item_nitrogen)
        {
            this.iconName = Barrel;
            y = 15f;
        }
        else if (type == CreatureTemplate.CreatureType.item_generator)
        {
            this.iconName = Generator;
            y = 7f;
            x = 2;
        }
        else if (type == CreatureTemplate.CreatureType.item_turret)
        {
            this.iconName = Turret;
            y = 12f;
            x = -1;
        }
        else if (type == CreatureTemplate.CreatureType.item_bomb ||
            type == CreatureTemplate.CreatureType.item_medkit ||
            type == CreatureTemplate.CreatureType.item_molotov)
        {
            this.iconName = Circle;
            y = 20f;
        }
        else if (type == CreatureTemplate.CreatureType.item_grenade)
        {
            this.iconName = Grenade;
            y = 20f;
        }
        else if (type == CreatureTemplate.CreatureType.h_bill)
        {
            this.iconName = BillRifle;
            y = 14f;
            battleY = 24f;
        }
        else if (UnitsManager.IsSpawnByDropAreaUnit(type))  // Soldier and other units with animation
        {
            animatorState = ClipData.HashTargetAreaUnit;
            y = 10;
            var unit = UnitsManager.Instance.GetCreature(type);
            float range = unit.Weapon.RangeRadius + unit.Weapon.OffsetX;
            // Units can be placed only as far as their weapon reach in front of the barricade:
            // with barricade x 300, RangeRadius 100 and OffsetX 10, itemMaxDistX becomes 190.
            itemMaxDistX = GameController.BarricadePosition.x - range;
        }
        else
        {
            // Types without a drop marker make Show fail here.
            throw new InvalidOperationException();
        }
        
        // y moves the icon down by that many units, and x shifts it sideways for the generator and
        // the turret.
        icon.transform.localPosition = new Vector3(x, -y, 0f);
        icon.transform.parent.gameObject.SetActive(true);
        // Restores full opacity, because a finished Hide fade leaves alpha at 0.
        icon.color = new Color(1f, 1f, 1f, 1f);
    }



    public Vector3 GetFinalPosition()
    {
        return this.clampedBattlePoint;
    }


    public void Hide()
    {
        if (this.IsVisible)
        {
            // Writes the field rather than IsVisible, so UpdateIcon does not recolor the icon
            // before the fade starts.
            this.visible = false;
            // Fades only alpha, over 0.2 s on the fixed step, and deactivates the object on
            // completion. OnKill clears hideTween, so Update resumes positioning once the tween
            // ends or is killed.
            hideTween = DOTween.ToAlpha(() => icon.color, x => icon.color = x, 0f, 0.2f)
                               .SetUpdate(UpdateType.Fixed)
                               .OnComplete(() => gameObject.SetActive(false))
                               .OnKill(() => hideTween = null);
        }
        else
        {
            if (this.gameObject != null)
            {
                this.gameObject.SetActive(false);
            }
        }
    }


    private void Update()
    {
        if (hideTween != null)
        {
            return;
        }

        this.CalcNewPos();
    }


    private float GetDeadzone(Deadzone zone)
    {
        if (this.wasVisible)
        {
            return Deadzones[1, (int)zone];
        }
        return Deadzones[0, (int)zone];
    }


    private void CalcNewPos()
    {
        // UpdateIcon runs here only when availability changes; the IsVisible assignment below
        // refreshes the icon every frame anyway.
        bool isItemAvailable = canBuyCardFunction();

        if (isItemAvailable != itemAvailable)
        {
            itemAvailable = isItemAvailable;
            UpdateIcon();
        }

        // Fills a clamped point, used for the marker and GetFinalPosition, and an unclamped point,
        // used only for the visibility test.
        ScreenUtils.TouchPointToBattlePoint(Game.Instance.SceneController.MainCamera,
                                            Input.mousePosition,
                                            !Utils.Platform.IsWSA,
                                            out this.clampedBattlePoint,
                                            out this.nonclampedBattlePoint,
                                            itemMinDistX, itemMaxDistX, battleY);

        float deadzoneTop = this.GetDeadzone(Deadzone.Top);
        float deadzoneBottom = this.GetDeadzone(Deadzone.Bottom);
        float deadzoneSide = this.GetDeadzone(Deadzone.Side);

        // With the default X limits and no earlier entry, x must lie in -207..258 and z in
        // -50..142. After wasVisible is set, the margins grow to 40 and 70, which gives -227..278
        // and -70..162.
        if ((itemMinDistX - deadzoneSide) <= nonclampedBattlePoint.x && nonclampedBattlePoint.x <= (itemMaxDistX + deadzoneSide) &&
            (minZ - deadzoneBottom) <= nonclampedBattlePoint.z && nonclampedBattlePoint.z <= (maxZ + deadzoneTop))
        {
            // The larger deadzones take effect from the next call, because this frame's margins
            // were already read.
            this.IsVisible = this.wasVisible = true;
        }
        else
        {
            this.IsVisible = false;
        }

        this.transform.position = this.clampedBattlePoint;
        // Once the battle leaves the Started state, the marker hides itself, fading out if it was
        // visible.
        if (GameController.Instance.BattleState != GameController.State.Started)
        {
            this.Hide();
        }
    }
}
