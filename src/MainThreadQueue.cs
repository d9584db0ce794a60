/*
 * Runs actions on Unity's main thread. Calls made on the main thread run at once; calls from other
 * threads are queued under a lock and run in the next Update. Init creates the single instance
 * that survives scene loads, and a second Awake throws.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class MainThreadQueue : MonoBehaviour {
	private int mainThreadId;

	private Queue<Action> mainThreadActions;

	public static MainThreadQueue Instance { get; private set; }

	public static void Init() {
		if (Instance == null) {
			GameObject gameObject = new GameObject("MainThreadQueue");
			gameObject.AddComponent<MainThreadQueue>();
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
	}

	private void Awake() {
		if (Instance != null) {
			throw new InvalidOperationException();
		}
		Instance = this;
		mainThreadId = Thread.CurrentThread.ManagedThreadId;
		mainThreadActions = new Queue<Action>();
	}

	private void Update() {
		// The count is checked without the lock so that empty frames skip locking; an action
		// enqueued during a race is run on the next frame.
		if (mainThreadActions.Count == 0) {
			return;
		}
		lock (mainThreadActions) {
			while (mainThreadActions.Count != 0) {
				Action action = mainThreadActions.Dequeue();
				action();
			}
		}
	}

	public void BeginInvokeOnMainThread(Action action) {
		if (Thread.CurrentThread.ManagedThreadId == mainThreadId) {
			action();
			return;
		}
		lock (mainThreadActions) {
			mainThreadActions.Enqueue(action);
		}
	}
}
