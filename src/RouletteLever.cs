/*
 * Draggable roulette lever polled every frame. Its position runs from 1 (up) to 0 (down) and is
 * rendered as rod scale and ball height. While held, vertical mouse motion moves it with
 * resistance; when released, it springs back up. Pulled to 0.15 or below, it drops to 0 on its
 * own, snaps, and raises LeverSnappedManual. While playerControllAvailable returns false, it stops
 * at 0.92 and DisabledPositionReached fires once per press. Init must supply that callback before
 * the lever is held.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RouletteLever : MonoBehaviour
{
    public event Action LeverStateChanged = delegate ()
    {
    };

    public event Action LeverSnappedManual = delegate ()
    {
    };

    public event Action DisabledPositionReached = delegate ()
    {
    };

    public bool Snapped { get; private set; }

    private void Awake()
    {
        this.leverPointerEvents.PointerDown.AddListener(new UnityEngine.Events.UnityAction<PointerEventData>(this.OnLeverPointerDown));
        this.leverPointerEvents.PointerUp.AddListener(new UnityEngine.Events.UnityAction<PointerEventData>(this.OnLeverPointerUp));
        // Starts fully up without a click sound.
        this.SetLeverRelativePos(1f, true);
    }

    public void Init(Func<bool> playerControllAvailable)
    {
        this.playerControllAvailable = playerControllAvailable;
    }

    private void Update()
    {
        // Mouse movement since the previous frame, divided by the HUD zoom so it is in the lever's
        // own units.
        this.mouseDeltaPx = (Input.mousePosition.y - this.mousePosition.y) / ScreenUtils.GetZoomForHUD();
        this.mousePosition = Input.mousePosition;
        // Debug shortcut: holding R in a non-production Windows editor unsnaps the lever.
        if (!Game.IsProduction && Application.platform == RuntimePlatform.WindowsEditor && Input.GetKey(KeyCode.R))
        {
            this.UnSnapLever();
        }
        // A snapped lever ignores input and motion until UnSnapLever.
        if (this.Snapped)
        {
            return;
        }
        if (this.autoMoveDownMode)
        {
            this.AutoMoveDown();
            return;
        }
        if (this.pointerDown)
        {
            this.MoveLeverByPlayer();
            return;
        }
        this.AutoMoveLeverUp();
    }

    private void AutoMoveDown()
    {
        // At 8 units per second, a drop that starts at 0.15 reaches 0 in about 0.019 s.
        float d = 8f * Time.deltaTime;
        float num = this.leverRelativePosition - d;
        if (num <= 0f)
        {
            this.SnapLever();
            this.LeverSnappedManual();
            if (SoundManager.Instance != null)
            {
                SoundManager.Instance.TryPlayOn<SoundsRoulette>(delegate (SoundsRoulette m)
                {
                    m.PlayRouletteStart();
                });
            }
            return;
        }
        this.SetLeverRelativePos(num, false);
    }

    private float ApplyLeverResistance(float mouseDelta)
    {
        // Pulling gets harder as the lever goes down: the factor is 1 at the top and 0.5 at the
        // bottom. At position 0.4 the factor is lerp(1, 0.5, 0.6) = 0.7.
        float d = Mathf.Lerp(1f, 0.5f, 1f - this.leverRelativePosition);
        return mouseDelta * d;
    }

    private void MoveLeverByPlayer()
    {
        float d = this.ApplyLeverResistance(this.mouseDeltaPx);
        float y = ((RectTransform)this.leverBall.transform).anchoredPosition.y + d;
        // Converts the ball height back to 0–1, clamped; for example, y = -20.5 gives 77.5 / 155 =
        // 0.5.
        float num = Mathf.InverseLerp(-98f, 57f, y);
        // When control is unavailable, the lever is held at 0.92 and the event fires only on the
        // first hit of each press.
        if (!this.playerControllAvailable() && 0.92f > num)
        {
            if (!this.wasDisabledPositionReached)
            {
                this.DisabledPositionReached();
                this.wasDisabledPositionReached = true;
            }
            num = 0.92f;
        }
        else if (num <= 0.15f)
        {
            // Past 0.15, the player's drag hands over to the automatic drop.
            this.autoMoveDownMode = true;
        }
        this.SetLeverRelativePos(num, false);
    }

    public void SnapLever()
    {
        if (this.Snapped)
        {
            return;
        }
        this.Snapped = true;
        this.SetLeverRelativePos(0f, false);
        this.LeverStateChanged();
    }

    public void UnSnapLever()
    {
        if (!this.Snapped)
        {
            return;
        }
        this.Snapped = false;
        // Clearing auto-drop makes the unsnapped lever spring back up rather than fall again.
        this.autoMoveDownMode=(false);
        this.LeverStateChanged();
    }

    private void AutoMoveLeverUp()
    {
        // Returns at 4 units per second, so a full return takes 0.25 s; updates stop once it
        // reaches 1.
        float d = 4f * Time.deltaTime;
        float num = this.leverRelativePosition + d;
        if (num > 1f)
        {
            num = 1f;
        }
        if (num != this.leverRelativePosition)
        {
            this.SetLeverRelativePos(num, false);
        }
    }

    private void OnLeverPointerUp(PointerEventData args)
    {
        this.CancelPlayerControl();
    }

    private void OnLeverPointerDown(PointerEventData args)
    {
        this.pointerDown = true;
        // Reset on each press, so the disabled-position event can fire again.
        this.wasDisabledPositionReached = false;
    }

    private void CancelPlayerControl()
    {
        this.pointerDown = false;
    }

    public void SetLeverRelativePos(float r, bool denySound = false)
    {
        if (!denySound)
        {
            // Clicks fire on crossing 0.2-wide zones, and the 0.01 bias pushes values just below a
            // boundary into the next zone. For example, 0.195 gives 0.205 / 0.2 → zone 1.
            int num = Mathf.FloorToInt((r + 0.01f) / 0.2f);
            if (num != this.previousZone)
            {
                if (SoundManager.Instance != null)
                {
                    SoundManager.Instance.TryPlayOn<SoundsRoulette>(delegate (SoundsRoulette m)
                    {
                        m.PlayRouletteLeverClick();
                    });
                }
                this.previousZone = num;
            }
        }
        this.leverRelativePosition = r;
        this.RenderLever();
    }

    private void RenderLever()
    {
        // Rod y-scale runs from -1 at the bottom to 1 at the top, passing 0 at the midpoint.
        float num = Mathf.Lerp(-1f, 1f, this.leverRelativePosition);
        this.leverRod.transform.localScale=(new Vector3(1f, num, 1f));
        float y = Mathf.Lerp(-98f, 57f, this.leverRelativePosition);
        this.leverBall.transform.SetLocalY(y);
        // The shadow follows the ball, 12 units below it.
        this.leverBallShadow.transform.SetLocalY(y + -12f);
    }

    private const float BallMaxAnchoredY = 57f;

    private const float BallMinAnchoredY = -98f;

    private const float AutoMovePosition = 0.15f;

    private const float AutoMoveSpeed = 8f;

    private const float DisabledStopPosition = 0.92f;

    [SerializeField]
    private Image leverBall;

    [SerializeField]
    private Image leverBallShadow;

    [SerializeField]
    private Image leverRod;

    [SerializeField]
    private PointerEvents leverPointerEvents;

    private float leverRelativePosition;

    private Vector2 mousePosition;

    private float mouseDeltaPx;

    private bool pointerDown;

    private bool autoMoveDownMode;

    private Func<bool> playerControllAvailable;

    private bool wasDisabledPositionReached;

    private int previousZone;
}
