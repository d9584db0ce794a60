/*
 * A crow idles until StartFly sets its direction and plays the take-off animation; a tap calls
 * StartCrownsFly on the place given to Init. Once the animation event fires, FixedUpdate
 * accelerates the crow each fixed step and destroys it beyond 2000 units in x.
 */
using UnityEngine;
using UnityEngine.UI;

public class SittingCrow : MonoBehaviour
{
	[SerializeField] private Animator animator;
	[SerializeField] private Button button;
	[SerializeField] private Transform spriteTransform;
	[SerializeField] private AnimationEventHandler animationEventHandler;
	
	private SittingCrowsPlace place;
	
	private Vector3 velocity;
	private Vector3 accel;
	private int sign;

	private bool startedFly;
	private bool startMoveAnimationEvent;
	private float animationFlyFps;
	
	const float MinVelocity = 140f;
	const float MaxVelocity = 150f;
	
	private void Awake()
	{
		button.onClick.AddListener(OnStartFly);

		// A random speed and start phase keep neighbouring crows from idling in sync.
		animator.speed = Random.Range(0.9f, 1.0f);
		animator.Play("Crow_idle", 0, Random.Range(0.0f, 1.0f));

		var x = Random.Range(MaxVelocity, MinVelocity);
		var y = Random.Range(2f, 10f);
		velocity = new Vector3(x, y, 0);
		
		accel = new Vector3(Random.Range(40f, 80f), Random.Range(80f, 130f), 0);
		animationEventHandler.AnimationEvent += OnAnimationEvent_startMove;
	}

	public void Init(SittingCrowsPlace place)
	{
		this.place = place;
	}

	private void OnStartFly()
	{
		if (TutorialManager.IsStripesAreShown)
			return;
		
		place.StartCrownsFly();
		button.interactable = false;
	}

	public void StartFly(int sign)
	{
		if (startedFly)
			return;
		
		animator.SetTrigger("GoToStart");
		animator.speed = 1f;
		startedFly = true;
		this.sign = sign;
		// A sign of 1 mirrors the sprite horizontally; a sign of -1 leaves it unmirrored.
		spriteTransform.localScale = new Vector3(-sign, 1, 1);

		var minLimitFPS = 1f;
		var maxLimitFPS = 4f;
		// With velocity.x at 145, diff is 0.5 and the fly speed 2.5; Lerp clamps diff, so 150 or
		// more gives 4.
		var diff = (Mathf.Abs(velocity.x) - MinVelocity) / 10f;
		var mFps = Mathf.Lerp(minLimitFPS, maxLimitFPS, diff);
		animationFlyFps = mFps;
	}

	private void OnAnimationEvent_startMove()
	{
		startMoveAnimationEvent = true;
		animator.speed = animationFlyFps;
	}

	private void FixedUpdate()
	{
		if (!startMoveAnimationEvent)
			return;
		var dt = Time.fixedDeltaTime;
		// Velocity is updated before position on each step; an accel.x of 60 adds 1.2 per 0.02
		// second step.
		velocity += accel * dt;
		transform.position = new Vector3(transform.position.x + sign * velocity.x * dt, transform.position.y + velocity.y * dt, transform.position.z);

		if (Mathf.Abs(transform.position.x) > 2000f)
			Destroy(gameObject);
	}

	private void OnCompleteFly()
	{
		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		// Removes the Awake subscription so the handler keeps no reference to this crow.
		animationEventHandler.AnimationEvent -= OnAnimationEvent_startMove;
	}
}
