/*
 * Plays a list of animators one after another. Play first hides each animator and its
 * SpriteRenderer, then a coroutine walks the list by index. For each entry it waits that entry's
 * delay if one is given, shows and enables it, and restarts its current layer-0 state at that
 * entry's normalized time offset. The delay and offset lists are matched to animators by index and
 * may be null or shorter, which means no delay and offset 0. Play runs from Awake, OnEnable, or
 * both, depending on the two flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimatorsGroup : MonoBehaviour {
	[SerializeField]
	private List<Animator> animators;
	[SerializeField]
	private List<float> beforeAnimatorPlayDelay;
	[SerializeField]
	private List<float> animationTimeOffset;

	[SerializeField]
	bool playOnAwake;
	[SerializeField]
	bool playOnEnable;

	private void Awake()
	{
		if (playOnAwake)
		{
			Play();
		}
	}

	private IEnumerator CoPlaying() {
		for (int i = 0; i < animators.Count; i++) {
			if (beforeAnimatorPlayDelay != null && beforeAnimatorPlayDelay.Count > i && beforeAnimatorPlayDelay[i] > 0) {
				yield return new WaitForSeconds(beforeAnimatorPlayDelay[i]);
			}

			// Reads whatever layer-0 state the animator is in, so each animator replays its own
			// state rather than a named one.
			int stateHash = animators[i].GetCurrentAnimatorStateInfo(0).shortNameHash;

			animators[i].GetComponent<SpriteRenderer>().enabled = true;
			animators[i].enabled = true;

			var startOffset = 0f;
			if (animationTimeOffset != null && animationTimeOffset.Count > i) {
				startOffset = animationTimeOffset[i];
			}
			// The offset is normalized time, so 0.5 starts the state halfway through its clip.
			animators[i].Play(stateHash, 0, startOffset);
		}
	}

	private void OnEnable() {
		if (playOnEnable) {
			Play();
		}
	}

	public void Play() {
		if (animators == null)
			return;

		foreach (Animator a in animators)
		{
			a.enabled = false;
			a.GetComponent<SpriteRenderer>().enabled = false;
		}

		StartCoroutine(CoPlaying());
	}
}
