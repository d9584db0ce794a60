/*
 * Fades battle UI elements in and out through a CanvasGroup, following the battle state held by
 * GameController. When enabled, an element either hides at once because the battle is no longer
 * playing, or subscribes to BattleEnded so that it fades out when the battle ends. Subclasses set
 * DestroyOnHide and ShowAfterBattleEnded to choose how it ends, and can override OnHiding to act
 * before the fade starts.
 */
using UnityEngine;
using DG.Tweening;

public class BaseBattleUI : MonoBehaviour
{
    private CanvasGroup rootCanvasGroup;

    protected bool IsHiding { get; private set; }
    protected bool DestroyOnHide { get; set; }
    public bool ShowAfterBattleEnded { get; set; }

    /// <summary>
    /// Subclass overrides need to call this base Awake, because Hide and RestoreVisibility both use
    /// rootCanvasGroup.
    /// </summary>
    protected virtual void Awake()
    {
        rootCanvasGroup = GetComponent<CanvasGroup>();

        if (rootCanvasGroup == null)
        {
            // A CanvasGroup added here never takes input or blocks raycasts, while an existing one
            // keeps its own settings.
            rootCanvasGroup = gameObject.AddComponent<CanvasGroup>();

            rootCanvasGroup.interactable = false;
            rootCanvasGroup.blocksRaycasts = false;
        }
    }

    protected virtual void OnEnable()
    {
        if (GameController.Instance == null)
        {
            return;
        }
        // Both flags are read here, so they have to be set before OnEnable runs, for example in a
        // subclass Awake.
        if (GameController.Instance.BattleState != GameController.BattleStates.Playing && !ShowAfterBattleEnded)
        {
            IsHiding = true;

            if (DestroyOnHide)
            {
                Destroy(gameObject);
            }
            else
            {
                // Alpha drops straight to 0 with no fade, unlike Hide.
                rootCanvasGroup.alpha = 0;
            }
        }
        else
        {
            GameController.Instance.BattleEnded += OnBattleEnded;
        }
    }

    void OnDisable()
    {
        if(GameController.Instance)
        {
            GameController.Instance.BattleEnded -= OnBattleEnded;
        }
    }

    private void OnBattleEnded()
    {
        // The handler removes itself, so it runs at most once per subscription.
        GameController.Instance.BattleEnded -= OnBattleEnded;

        if (!ShowAfterBattleEnded)
        {
            Hide();
        }
    }

    public void RestoreVisibility()
    {
        if (!DestroyOnHide)
        {
            rootCanvasGroup.DOFade(1.0f, 0.3f);
        }
    }

    public void Hide()
    {
        // Once a hide has begun, further calls are ignored, so OnHiding, the fade and the Destroy
        // each start only once.
        if (IsHiding)
        {
            return;
        }

        IsHiding = true;

        OnHiding();

        var tween = rootCanvasGroup.DOFade(0.0f, 0.3f);

        if (DestroyOnHide)
        {
            tween.OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }
    }

    protected virtual void OnHiding()
    {
    }
}
