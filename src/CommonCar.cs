/*
 * Drives a vehicle through a small state machine. Start launches CoStates, which checks CarState
 * on every pass. Moving plays the bus sound, tweens the wheels to maxXPos, spawns dust bursts and
 * then returns the car to Waiting. Waiting idles one fixed step, Slows runs a subclass's CoSlow,
 * and MoveBack calls MoveBack and ends the loop. Every CarState assignment cancels any running hit
 * shake, refreshes the wheel animation and calls the CarStateChanged hook. Carcass offsets go
 * through LayerEffects, which subclasses provide.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System;

public class CommonCar : MonoBehaviour
{
	/// <summary>
	/// The values encode rotation direction as -1, 0 or +1.
	/// </summary>
	public enum WheelsState { RotateBackward = -1, Idle = 0, RotateForward = 1 }
	public enum State { Moving = 1, Waiting, Slows, MoveBack }

	/// <summary>
	/// The times are positions in seconds inside the sequence passed to
	/// InsertCorpseOffsetToSequence; the offsets are added to the carcass offset captured at insert
	/// time.
	/// </summary>
	protected class CorpseOffsetOptions
	{
		public float TimeStartSlow { get; set; }
		public float TimeEndSlow { get; set; }
		public float OffsetCarcassX { get; set; }
		public float OffsetCarcassY { get; set; }
		public float DurationCarcassUp { get; set; }
	}

	#region Public
	[HideInInspector] private State state = State.Waiting;
	public State CarState { 
		get { return state;}
		// Kill(false) also fires the sequence's OnKill, which clears sequenceShakeCarcass. The Y
		// offset is reset to 0 only when a shake was present.
		set {
			state = value;
			if (sequenceShakeCarcass != null)
			{
				sequenceShakeCarcass.Kill(false);
				CarcassLocalPositionY = 0;
			}
			UpdateWheelsAnimation();
			CarStateChanged();
		} 
	}

	/// <summary>
	/// Starts with an empty handler, so subclasses can raise it through RaiseCarSlowsFinished
	/// without a null check.
	/// </summary>
	public event Action CarSlowsFinished = delegate {};
	#endregion
	[SerializeField] private AudioSource source;

	[SerializeField] private Transform wheelTransform;
	[SerializeField] private Animator carcassAnimator;

	[SerializeField] private GameObject firstDust;
	[SerializeField] private GameObject smallDust;

	[SerializeField] private SpriteRenderer carcass;
	/// <summary>
	/// World-space offsets from WheelsTransform, and SpawnDust creates one dust instance per entry.
	/// </summary>
	private Vector3[] wheelsDustOffsets = {new Vector3(-145, -20, 0), new Vector3( 0, -20, 0)};
	/// <summary>
	/// Used as each dust instance's x scale, so -1 mirrors the dust.
	/// </summary>
	private int wheelsDustScaleX = 1;

	/// <summary>
	/// Used as a duration in seconds, both for the wheel tween to maxXPos and for the final wait in
	/// CoMove.
	/// </summary>
	[SerializeField] private float speed;
	[SerializeField] private float maxXPos;

	[SerializeField] private string carPrefix;

	protected Vector3[] WheelsDustOffsets { get { return wheelsDustOffsets; }
															set { wheelsDustOffsets = value; }
	}

	protected int WheelsDustScaleX { get { return wheelsDustScaleX; }
																		set { wheelsDustScaleX = value; }
	}

	public AudioSource CarAudioSource {get { return source;}}

	protected virtual Transform WheelsTransform { get { return wheelTransform; } }

	public virtual SpriteRenderer CarcassSprite { get { return carcass; } }

	public virtual CarLayersEffects LayerEffects { get; protected set; }

	protected float CarcassLocalPositionX {
        get {
            return LayerEffects.GetCorpseOffset(true);
        }
		// Each setter rereads the other axis so that only one coordinate changes. Awake reads Y,
		// so LayerEffects must already be available by then.
		set { LayerEffects.SetCorpseOffset(value, LayerEffects.GetCorpseOffset(false)); }
    }

	protected float CarcassLocalPositionY {
        get {
            return LayerEffects.GetCorpseOffset(false);
        }
		set { LayerEffects.SetCorpseOffset(LayerEffects.GetCorpseOffset(true), value); }
    }

	private DG.Tweening.Sequence sequenceShakeCarcass;
    private float carcassIdlePosY;
    /// <summary>
    /// Starting at float.MinValue makes the first ShakeCarcassOnHit always pass the 0.2-second
    /// throttle.
    /// </summary>
    private float timeShakeStart = float.MinValue;

	protected virtual void Awake()
	{
		// The resting Y becomes the baseline for the hit shake and for the rise tween in CoMove.
		carcassIdlePosY = CarcassLocalPositionY;
	}

	protected virtual void Start()
	{
		stateCoroutine = StartCoroutine(CoStates());
	}

	#region Destroy
	protected virtual void OnDestroy()
	{
		if (sequenceShakeCarcass != null)
			sequenceShakeCarcass.Kill(false);

		if (stateCoroutine != null)
        {
            StopCoroutine(stateCoroutine);
            stateCoroutine = null;
        }
	}
	#endregion
	#region States
	private Coroutine stateCoroutine;
	private IEnumerator CoStates()
	{
		while(true)
		{
			// The state is read once per pass, so a change made while CoMove or CoSlow runs takes
			// effect only after that routine finishes.
			State stateCached = CarState;
			switch (stateCached)
			{
				case State.Moving: yield return CoMove(); break;
				case State.Waiting: yield return WaitFor.FixedUpdate; break;
				// The loop exits here, so later state changes are not handled by this coroutine.
				case State.MoveBack: MoveBack(); yield break;
				case State.Slows: yield return CoSlow(); break;
			}
		}
	}

	protected virtual IEnumerator CoMove()
	{
		yield return null;
		var sound = source;
		SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlayBusSound(sound, CarState));

		UpdateCarcass();

		CarcassLocalPositionY = -1;
		wheelTransform.DOMoveX(maxXPos, speed).SetEase(Ease.Linear);

		// Drops the carcass to -1, then after 1.5 s raises it to idle + 2 over 1 s.
		DOTween.To(() => CarcassLocalPositionY, c => CarcassLocalPositionY = c, carcassIdlePosY + 2, 1f).SetDelay(1.5f).Play();
		float startTime = Time.fixedTime;
		while(Time.fixedTime - startTime < 0.3f)
			yield return WaitFor.FixedUpdate;

		SpawnDust(false);
		startTime = Time.fixedTime;

		while(Time.fixedTime - startTime < 0.6f)
			yield return WaitFor.FixedUpdate;

		// After the first burst at 0.3 s and a 0.6 s gap, two small bursts follow at 1.2 s and 1.5
		// s.
		for(int i=0; i<2; i++)
		{
			float time = Time.fixedTime;
			while(Time.fixedTime - time < 0.3f)
				yield return WaitFor.FixedUpdate;
			SpawnDust(true);
		}

		startTime = Time.fixedTime;

		// The state returns to Waiting about 1.5 + speed seconds after the first frame. With speed
		// 4 that is about 5.5 s, while the wheel tween ended at about 4 s.
		while(Time.fixedTime - startTime < speed)
			yield return WaitFor.FixedUpdate;

		CarState = State.Waiting;
	}

	/// <summary>
	/// The base only restarts the move animation; CoStates ends right after this call.
	/// </summary>
	protected virtual void MoveBack()
	{
		UpdateCarcass();
	}

	/// <summary>
	/// Subclasses can start this to hide the car 5 seconds after backing off.
	/// </summary>
	protected IEnumerator MoveBackCompleted()
	{
		yield return new WaitForSeconds(5);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Cars that enter State.Slows must override this, because the base throws and that stops
	/// CoStates.
	/// </summary>
	protected virtual IEnumerator CoSlow()
	{
		throw new NotImplementedException("CoSlow() is not implemented for: " + GetType());
	}
	#endregion

	protected virtual void UpdateWheelsAnimation()
	{
	}

	protected virtual WheelsState GetWheelsAnimationState()
	{
		// Waiting and Slows both keep the wheels still.
		switch (CarState) {
		case State.Moving:
			return WheelsState.RotateForward;
		case State.Waiting:
		case State.Slows:
			return WheelsState.Idle;
		case State.MoveBack:
			return WheelsState.RotateBackward;
		default:
			throw new Exception("Unexpected state for car wheels: "+CarState);
		}
	}

	protected virtual void UpdateCarcass()
	{
		// The animator state name is built as carPrefix followed by "_move".
		carcassAnimator.Play(carPrefix+"_move");
	}

	protected void SpawnDust(bool small)
	{
		var prefab = small ? smallDust : firstDust;
        for (var i = 0; i < WheelsDustOffsets.Length; i++) {
            var dust = Instantiate(prefab);
            dust.transform.localScale = new Vector3(wheelsDustScaleX, 1, 1);
			dust.transform.position = WheelsTransform.position+WheelsDustOffsets[i];
        }
	}

	/// <summary>
	/// Hits closer than 0.2 s apart (by Time.time) are ignored. Otherwise the previous shake is
	/// killed, and the sprite snaps down 3 units over 0.1 s and back to its idle Y over 0.3 s.
	/// </summary>
	public virtual void ShakeCarcassOnHit()
	{
		var curTime = Time.time;
        if (curTime - timeShakeStart < 0.2f)
            return;

        if (sequenceShakeCarcass != null) {
            sequenceShakeCarcass.Kill(false);
        }
        timeShakeStart = curTime;
        var tr = CarcassSprite.transform;
        sequenceShakeCarcass = DOTween.Sequence()
            .OnKill(() => sequenceShakeCarcass = null)
            .Append(tr.DOLocalMoveY(carcassIdlePosY - 3, 0.1f, true).SetEase(Ease.Linear))
            .Append(tr.DOLocalMoveY(carcassIdlePosY, 0.3f, true).SetEase(Ease.Linear));
	}

	private void Flip(Transform t)
	{
		for(int i=0; i<t.childCount; i++)
		{
			var child = t.GetChild(i);
			var sr = child.GetComponent<SpriteRenderer>();
			if(sr != null)
				sr.flipX = !sr.flipX;

			var p = child.localPosition;
			child.localPosition = new Vector3(-p.x, p.y, p.z);

			Flip(child);
		}
	}

	protected virtual void CarStateChanged() {
	}

	/// <summary>
	/// Captures the current offsets as the base, moves linearly to base plus offset between
	/// TimeStartSlow and TimeEndSlow, then eases back over DurationCarcassUp. With start 0.5, end
	/// 1.5, duration 0.4, OffsetCarcassY -2 and a base of 0, Y reaches -2 at 1.5 and 0 again at
	/// 1.9.
	/// </summary>
	protected void InsertCorpseOffsetToSequence(Sequence sequence, CorpseOffsetOptions options)
    {
        var offsetCarcassX = options.OffsetCarcassX;
        var offsetCarcassY = options.OffsetCarcassY;
        var carcassPosX = CarcassLocalPositionX;
        var carcassPosY = CarcassLocalPositionY;

        var timeStart = options.TimeStartSlow;
        var timeEnd = options.TimeEndSlow;
        var durationCarcassUp = options.DurationCarcassUp;

        sequence.Insert(timeStart, DOTween.To(() => CarcassLocalPositionY, c => CarcassLocalPositionY = c, carcassPosY + offsetCarcassY, timeEnd - timeStart).SetEase(Ease.Linear))
		.Insert(timeEnd, DOTween.To(() => CarcassLocalPositionY, c => CarcassLocalPositionY = c, carcassPosY, timeEnd + durationCarcassUp - timeEnd).SetEase(Ease.OutQuad))

		.Insert(timeStart, DOTween.To(() => CarcassLocalPositionX, c => CarcassLocalPositionX = c, carcassPosX + offsetCarcassX, timeEnd - timeStart).SetEase(Ease.Linear))
		.Insert(timeEnd, DOTween.To(() => CarcassLocalPositionX, c => CarcassLocalPositionX = c, carcassPosX, timeEnd + durationCarcassUp - timeEnd).SetEase(Ease.OutQuad))
		;
    }

	/// <summary>
	/// Events can only be invoked inside their declaring class, so subclasses raise
	/// CarSlowsFinished through this method.
	/// </summary>
	protected void RaiseCarSlowsFinished() {
		CarSlowsFinished();
	}
}
