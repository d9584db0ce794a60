/*
 * Shows a mission's earned stars, up to three, over a dark background, and on boss missions swaps
 * the second star for a skull. Init sets the still display, and Animate hides it and then reveals
 * the stars one by one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class EmptyStar : MonoBehaviour
{
	[SerializeField]
	private SpriteRenderer star1;
	
	[SerializeField]
	private SpriteRenderer star2;
	
	[SerializeField]
	private SpriteRenderer star3;
	
	[SerializeField]
	private SpriteRenderer blackStars;
	
	[SerializeField]
	private Sprite skullSprite;

	private Animator firstAnimator;
	private Animator secondAnimator;
	private Animator thirdAnimator;
	
	private int starCount;
	private bool isBossMission;
	
	private void Awake()
	{
		// The animators are looked up once here, and Animate depends on them, so it must not run
		// before Awake.
		firstAnimator = star1.GetComponent<Animator>();
		secondAnimator = star2.GetComponent<Animator>();
		thirdAnimator = star3.GetComponent<Animator>();
		blackStars.gameObject.SetActive(false);
	}

	public void Init(int stars, bool isBossMission)
	{
		starCount = stars;
		this.isBossMission = isBossMission;
		// A count of zero hides the whole object, while a negative count keeps it shown with no
		// stars.
		if (starCount == 0)
		{
			gameObject.SetActive(false);
		}
		else
		{
			gameObject.SetActive(true);
			if (starCount > 0)
			{
				ActivateStars(starCount);
			}
		}
	}
	
	private void ActivateStars(int nonEmptyCount)
	{
		blackStars.gameObject.SetActive(true);
		if (nonEmptyCount > 0)
		{
			star1.gameObject.SetActive(true);
		}
		if (nonEmptyCount > 1)
		{
			star2.gameObject.SetActive(true);
			var secPos = star2.transform.localPosition;
			if (isBossMission)
			{
				// Its animator is turned off so it cannot replace the skull sprite; Animate turns
				// it on again before playing the skull clip.
				secondAnimator.enabled = false;
				star2.sprite = skullSprite;
				secPos.y = 11;
			} else {
				secPos.y = 1;
			}
			star2.transform.localPosition = secPos;
		}

		if (nonEmptyCount > 2)
		{
			star3.gameObject.SetActive(true);
		}
	}

	public IEnumerator Animate()
	{
		blackStars.gameObject.SetActive(false);
		star1.gameObject.SetActive(false);
		star2.gameObject.SetActive(false);
		star3.gameObject.SetActive(false);
		// The reveal takes 0.5 seconds plus 0.3 seconds for each star shown, so three stars finish
		// after 1.4 seconds, when the background comes back on.
		yield return new WaitForSeconds(0.5f);
		
		star1.gameObject.SetActive(true);
		firstAnimator.Play("Stars");
		yield return new WaitForSeconds(0.3f);
		
		if (starCount >= 2)
		{
			star2.gameObject.SetActive(true);
			secondAnimator.enabled = true;
			secondAnimator.Play(isBossMission ? "Skull" : "Stars");
			yield return new WaitForSeconds(0.3f);
			
			if (starCount >= 3)
			{
				star3.gameObject.SetActive(true);
				thirdAnimator.Play("Stars");
				yield return new WaitForSeconds(0.3f);
			}
		}
		blackStars.gameObject.SetActive(true);
	}
	
}
