/*
 * Drives a saw's audio through None, Start, Loop and Release states on one AudioSource added to
 * the unit, so Init must run first. SawStart and SawRelease cancel any pending wait before acting.
 * A coroutine on the behaviour waits for the current clip to stop, so the start clip flows into
 * the loop, and a press during release is retried after release finishes.
 */
using System;
using System.Collections;
using UnityEngine;

public class SawSoundController {
    SawBehaviour behaviour;
    State currentState;
    AudioSource source;
    Coroutine wait;

    public void Init(SawBehaviour behaviour) {
        this.behaviour = behaviour;
        currentState = State.None;
        source = behaviour.BattleUnit.gameObject.AddComponent<AudioSource>();
        SoundManager.Instance.SetBattleMixerGroupToSource(source);
    }

    void ChangeState(State state) {
        // Switching to a real state while audio still plays first requests the None state on the
        // same source.
        if (state != State.None && source.isPlaying) {
            SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlaySaw(State.None, source));
        }

        currentState = state;
        SoundManager.Instance.TryPlayOn<SoundsBattle>(m => m.PlaySaw(currentState, source));
    }

    public void SawStart() {
        ClearWait();

        switch (currentState) {
            case State.None:
                ChangeState(State.Start);
                wait = behaviour.StartCoroutine(CoWait(() => {
                    ChangeState(State.Loop);
                }));
                break;
            case State.Start: break;
            case State.Release:
                if (source.isPlaying == false) {
                    ChangeState(State.Start);
                    wait = behaviour.StartCoroutine(CoWait(() => {
                        ChangeState(State.Loop);
                    }));
                } else {
                    // Once release stops, state is still Release and the source is idle, so the
                    // retry takes the branch above.
                    wait = behaviour.StartCoroutine(CoWait(() => { SawStart(); }));
                }
                break;
            case State.Loop: break;
            default:
                throw new Exception("Unexpected SawSoundController.currentState: " + currentState);
        }
    }

    public void SawRelease() {
        ClearWait();

        // The pending wait is already cancelled here even when nothing else changes.
        if (currentState == State.None || currentState == State.Release) {
            return;
        }

        ChangeState(State.Release);
    }

    IEnumerator CoWait(Action action) {
        // Checked once per fixed step, so the action runs on the first step after playback stops.
        while (source.isPlaying) {
            yield return WaitFor.FixedUpdate;
        }

        action();
    }

    void ClearWait() {
        if (wait != null) {
            behaviour.StopCoroutine(wait);
            wait = null;
        }
    }

    public enum State {
        None,
        Start,
        Loop,
        Release
    }
}
