/*
 * A burning sprite with its own black smoke. Hide fades the sprite and kills the smoke, and
 * IsHided turns true only after both the fade and the smoke's destruction have finished.
 */
using DG.Tweening;
using UnityEngine;

public class FxIdleFire : MonoBehaviour
{
    [SerializeField] Animator animator;
    [SerializeField] SpriteRenderer sprite;
    [SerializeField] Transform spriteContainer;
    [SerializeField] Vector3 smokeOffset;

    FxBlackSmoke smokeInstance;

    bool smokeDestoyCalled;
    bool hideComplete;
	bool hideCalled;

    public float LifeTime { get; set; }

    public bool IsHided { get; set; }

    void Start()
    {
		// If Hide ran before Start, no smoke is created, so the smoke counts as already destroyed.
		if(hideCalled)
		{
			smokeDestoyCalled = true;
			CheckHide();
			return;
		}

		smokeInstance = Instantiate(GameController.Instance.BattleEffects.FxBlackSmoke);
        smokeInstance.transform.SetParent(spriteContainer, false);
        smokeInstance.transform.localPosition = smokeOffset;
        smokeInstance.SmokeDestroy += OnSmokeDestroy;
        smokeDestoyCalled = false;
        hideComplete = false;

        // A random start phase keeps neighbouring fires out of step with each other.
        animator.Play("molotov_idle", 0, Random.Range(0f, 1f));
    }

    void OnSmokeDestroy()
    {
        smokeInstance.SmokeDestroy -= OnSmokeDestroy;
        smokeDestoyCalled = true;
        CheckHide();
    }

    public void Hide()
    {
		if(hideCalled)
		{
			return;
		}

		hideCalled = true;

        if (smokeInstance != null)
        {
            smokeInstance.Kill();
        }

        // Fades the sprite over 0.2 s; the smoke's destruction is reported separately through
        // OnSmokeDestroy.
        DOTween.ToAlpha(() => sprite.color, x => sprite.color = x, 0f, 0.2f).OnComplete(HideComplete);
    }

    void HideComplete()
    {
        hideComplete = true;
        CheckHide();
    }

    void CheckHide()
    {
        // Called from both completion paths, so whichever finishes last sets the flag.
        IsHided = smokeDestoyCalled && hideComplete;
    }
}
