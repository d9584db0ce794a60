// Stand-in for DOTween (DG.Tweening.TweenExtensions, TweenSettingsExtensions): controls and settings of single tweens.
using System;
using System.Collections;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Waits while the tween is alive and the condition holds (killed tweens end the wait).</summary>
    internal sealed class TweenWait : CustomYieldInstruction
    {
        private readonly Tween m_Tween;
        private readonly Func<Tween, bool> m_Waiting;

        public TweenWait(Tween t, Func<Tween, bool> waiting)
        {
            m_Tween = t;
            m_Waiting = waiting;
        }

        public override bool keepWaiting
        {
            get { return m_Tween != null && m_Tween.isActive && m_Waiting(m_Tween); }
        }
    }

    public static class TweenExtensions
    {
        public static void Complete(this Tween t) { Complete(t, false); }

        /// <summary>
        /// withCallbacks is ignored here; in DOTween it decides, for sequences, whether the
        /// callbacks nested inside them fire on completion.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (t == null || !t.isActive || t.isSequenced) return;
            t.DoComplete();
        }

        public static void Flip(this Tween t)
        {
            if (t == null || !t.isActive) return;
            t.isBackwards = !t.isBackwards;
        }

        public static void ForceInit(this Tween t)
        {
            if (t == null || !t.isActive || t.startupDone) return;
            t.startupDone = true;
            t.Startup();
        }

        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (t == null || t.isSequenced) return;
            t.DoGoto(to, andPlay);
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.isActive) return;
            if (t.isSequenced)
            {
                t.isActive = false;
                t.isPlaying = false;
                if (t.onKill != null) t.onKill();
                return;
            }
            t.DoKill(complete);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t == null || t.isSequenced) return t;
            t.DoPause();
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t == null || t.isSequenced) return t;
            t.DoPlay();
            return t;
        }

        public static void PlayBackwards(this Tween t) { if (t != null) { t.isBackwards = true; t.DoPlay(); } }
        public static void PlayForward(this Tween t) { if (t != null) { t.isBackwards = false; t.DoPlay(); } }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
        {
            if (t == null || t.isSequenced) return;
            t.DoRestart(includeDelay, changeDelayTo);
        }

        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (t == null || t.isSequenced) return;
            t.DoRewind(includeDelay);
        }

        /// <summary>
        /// This stub rewinds at once; DOTween's SmoothRewind instead plays the tween backwards from
        /// its current position to the start.
        /// </summary>
        public static void SmoothRewind(this Tween t) { Rewind(t); }

        public static void TogglePause(this Tween t)
        {
            if (t == null || t.isSequenced) return;
            if (t.isPlaying) t.DoPause();
            else t.DoPlay();
        }

        public static int CompletedLoops(this Tween t) { return t != null && t.isActive ? t.completedLoops : 0; }
        public static float Delay(this Tween t) { return t != null && t.isActive ? t.delay : 0f; }
        public static float ElapsedDelay(this Tween t) { return t != null && t.isActive ? Math.Min(t.fullTime, t.delay) : 0f; }

        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.isActive) return 0f;
            if (!includeLoops) return t.duration;
            return t.loops < 0 ? float.PositiveInfinity : t.duration * Math.Max(1, t.loops);
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.isActive) return 0f;
            float e = Math.Max(0f, t.fullTime - t.delay);
            if (!includeLoops && t.duration > 0f) e = t.isComplete ? t.duration : e % t.duration;
            return e;
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.isActive) return 0f;
            float d = includeLoops ? Duration(t, true) : t.duration;
            if (float.IsInfinity(d)) d = t.duration;
            if (d <= 0f) return t.isComplete ? 1f : 0f;
            return Mathf.Clamp01(Elapsed(t, includeLoops) / d);
        }

        /// <summary>
        /// This is the plain single-loop percentage; DOTween's version runs from 1 down to 0 while
        /// a Yoyo loop plays backwards.
        /// </summary>
        public static float ElapsedDirectionalPercentage(this Tween t) { return ElapsedPercentage(t, false); }

        public static bool IsActive(this Tween t) { return t != null && t.isActive; }
        public static bool IsBackwards(this Tween t) { return t != null && t.isActive && t.isBackwards; }
        public static bool IsComplete(this Tween t) { return t != null && t.isActive && t.isComplete; }
        public static bool IsInitialized(this Tween t) { return t != null && t.isActive && t.startupDone; }
        public static bool IsPlaying(this Tween t) { return t != null && t.isActive && t.isPlaying; }
        public static int Loops(this Tween t) { return t != null && t.isActive ? t.loops : 0; }

        public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new TweenWait(t, x => !x.isComplete); }
        public static CustomYieldInstruction WaitForRewind(this Tween t) { return new TweenWait(t, x => x.playedOnce && x.fullTime > 0f); }
        public static CustomYieldInstruction WaitForKill(this Tween t) { return new TweenWait(t, x => true); }
        public static CustomYieldInstruction WaitForElapsedLoops(this Tween t, int elapsedLoops) { return new TweenWait(t, x => x.completedLoops < elapsedLoops); }
        public static CustomYieldInstruction WaitForPosition(this Tween t, float position) { return new TweenWait(t, x => x.fullTime - x.delay < position); }
        public static CustomYieldInstruction WaitForStart(this Tween t) { return new TweenWait(t, x => !x.playedOnce); }

        public static Tweener ChangeStartValue(this Tweener t, object newStartValue, float newDuration = -1)
        {
            if (t == null || !t.isActive) return t;
            t.ChangeStart(newStartValue);
            if (newDuration > 0) t.duration = newDuration;
            return t;
        }

        public static Tweener ChangeEndValue(this Tweener t, object newEndValue, float newDuration = -1, bool snapStartValue = false)
        {
            if (t == null || !t.isActive) return t;
            t.ChangeEnd(newEndValue, snapStartValue);
            if (newDuration > 0) t.duration = newDuration;
            return t;
        }

        public static Tweener ChangeEndValue(this Tweener t, object newEndValue, bool snapStartValue)
        {
            return ChangeEndValue(t, newEndValue, -1, snapStartValue);
        }

        public static Tweener ChangeValues(this Tweener t, object newStartValue, object newEndValue, float newDuration = -1)
        {
            if (t == null || !t.isActive) return t;
            t.ChangeEnd(newEndValue, false);
            t.ChangeStart(newStartValue);
            if (newDuration > 0) t.duration = newDuration;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t) where T : Tween { return SetAutoKill(t, true); }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.isActive) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (t != null && t.isActive) t.id = objectId;
            return t;
        }

        public static T SetId<T>(this T t, string stringId) where T : Tween
        {
            if (t != null && t.isActive) { t.stringId = stringId; t.id = stringId; }
            return t;
        }

        public static T SetId<T>(this T t, int intId) where T : Tween
        {
            if (t != null && t.isActive) { t.intId = intId; t.id = intId; }
            return t;
        }

        /// <summary>
        /// This stub only fills a target that is still null; DOTween's SetLink leaves the target
        /// alone and ties the tween's life to the GameObject, killing it when that object is
        /// destroyed.
        /// </summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null && t.isActive && ReferenceEquals(t.target, null)) t.target = gameObject;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.isActive) t.target = target;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t == null || !t.isActive || t.isSequenced) return t;
            t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.isActive || t.isSequenced) return t;
            t.loops = loops == 0 ? 1 : (loops < 0 ? -1 : loops);
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.isActive) return t;
            t.easeType = ease;
            t.customCurve = null;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t == null || !t.isActive) return t;
            SetEase(t, ease);
            t.easeOvershootOrAmplitude = overshoot;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (t == null || !t.isActive) return t;
            SetEase(t, ease);
            t.easeOvershootOrAmplitude = amplitude;
            t.easePeriod = period;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t == null || !t.isActive) return t;
            t.easeType = Ease.INTERNAL_Custom;
            t.customCurve = animCurve;
            t.customEase = null;
            return t;
        }

        public static T SetEase<T>(this T t, EaseFunction customEase) where T : Tween
        {
            if (t == null || !t.isActive) return t;
            t.easeType = Ease.INTERNAL_Custom;
            t.customEase = customEase;
            t.customCurve = null;
            return t;
        }

        /// <summary>
        /// Recycling is not modelled: both overloads return the tween unchanged, while DOTween
        /// marks it for reuse from its pool after it is killed.
        /// </summary>
        public static T SetRecyclable<T>(this T t) where T : Tween { return t; }
        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween { return t; }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.isActive) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType) where T : Tween
        {
            if (t != null && t.isActive) t.updateType = updateType;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.isActive) { t.updateType = updateType; t.isIndependentUpdate = isIndependentUpdate; }
            return t;
        }

        /// <summary>
        /// Returns the tween unchanged; in DOTween it makes the tween play from its end to its
        /// start.
        /// </summary>
        public static T SetInverted<T>(this T t) where T : Tween { return t; }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onStart = action; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onPlay = action; return t; }
        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onPause = action; return t; }
        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onRewind = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onUpdate = action; return t; }
        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onStepComplete = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.isActive) t.onKill = action; return t; }
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween { if (t != null && t.isActive) t.onWaypointChange = action; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t == null || !t.isActive) return t;
            t.delay = Math.Max(0f, delay);
            return t;
        }

        public static T SetDelay<T>(this T t, float delay, bool asPrependedIntervalIfSequence) where T : Tween
        {
            var s = t as Sequence;
            if (s != null && asPrependedIntervalIfSequence)
            {
                s.Shift(delay);
                return t;
            }
            return SetDelay(t, delay);
        }

        public static T SetRelative<T>(this T t) where T : Tween { return SetRelative(t, true); }
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (t == null || !t.isActive || t.isSequenced || t.startupDone) return t;
            t.isRelative = isRelative;
            return t;
        }

        public static T SetSpeedBased<T>(this T t) where T : Tween { return SetSpeedBased(t, true); }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
        {
            if (t == null || !t.isActive || t is Sequence) return t;
            t.isSpeedBased = isSpeedBased;
            return t;
        }

        public static T SetAs<T>(this T t, Tween asTween) where T : Tween
        {
            if (t == null || !t.isActive || asTween == null) return t;
            t.timeScale = asTween.timeScale;
            t.isBackwards = asTween.isBackwards;
            t.updateType = asTween.updateType;
            t.isIndependentUpdate = asTween.isIndependentUpdate;
            t.id = asTween.id;
            t.target = asTween.target;
            t.onStart = asTween.onStart;
            t.onPlay = asTween.onPlay;
            t.onRewind = asTween.onRewind;
            t.onUpdate = asTween.onUpdate;
            t.onStepComplete = asTween.onStepComplete;
            t.onComplete = asTween.onComplete;
            t.onKill = asTween.onKill;
            t.loops = asTween.loops;
            t.loopType = asTween.loopType;
            t.delay = asTween.delay;
            t.easeType = asTween.easeType;
            t.customCurve = asTween.customCurve;
            t.customEase = asTween.customEase;
            t.easeOvershootOrAmplitude = asTween.easeOvershootOrAmplitude;
            t.easePeriod = asTween.easePeriod;
            return t;
        }

        // ---- From ----

        public static Tweener From(this Tweener t) { return From(t, false); }
        public static Tweener From(this Tweener t, bool isRelative)
        {
            if (t == null || !t.isActive || t.startupDone) return t;
            t.SetFrom(isRelative);
            return t;
        }

        public static Tweener From(this Tweener t, bool setImmediately, bool isRelative)
        {
            if (t == null || !t.isActive || t.startupDone) return t;
            if (setImmediately) t.SetFrom(isRelative);
            else t.SetFromValue(t.EndValueBoxed, false, isRelative);
            return t;
        }

        public static Tweener From(this Tweener t, float fromValue, bool setImmediately = true, bool isRelative = false) { return FromValue(t, fromValue, setImmediately, isRelative); }
        public static Tweener From(this Tweener t, Vector2 fromValue, bool setImmediately = true, bool isRelative = false) { return FromValue(t, fromValue, setImmediately, isRelative); }
        public static Tweener From(this Tweener t, Vector3 fromValue, bool setImmediately = true, bool isRelative = false) { return FromValue(t, fromValue, setImmediately, isRelative); }
        public static Tweener From(this Tweener t, Color fromValue, bool setImmediately = true, bool isRelative = false) { return FromValue(t, fromValue, setImmediately, isRelative); }

        static Tweener FromValue(Tweener t, object fromValue, bool setImmediately, bool isRelative)
        {
            if (t == null || !t.isActive || t.startupDone) return t;
            t.SetFromValue(fromValue, setImmediately, isRelative);
            return t;
        }

        // ---- Sequence building ----

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null || !s.isActive || s.startupDone || t == null) return s;
            s.AddTween(s.duration, t);
            return s;
        }

        public static Sequence Prepend(this Sequence s, Tween t)
        {
            if (s == null || !s.isActive || s.startupDone || t == null || !t.isActive || t.isSequenced) return s;
            s.Shift(t.FullDuration);
            s.AddTween(0f, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s == null || !s.isActive || s.startupDone || t == null) return s;
            s.AddTween(s.lastTweenInsertTime, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s == null || !s.isActive || s.startupDone || t == null) return s;
            s.AddTween(Math.Max(0f, atPosition), t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s == null || !s.isActive || s.startupDone) return s;
            s.lastTweenInsertTime = s.duration;
            s.duration += Math.Max(0f, interval);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            if (s == null || !s.isActive || s.startupDone) return s;
            s.Shift(Math.Max(0f, interval));
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s == null || !s.isActive || s.startupDone || callback == null) return s;
            s.AddCallback(s.duration, callback);
            return s;
        }

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback)
        {
            if (s == null || !s.isActive || s.startupDone || callback == null) return s;
            s.AddCallback(0f, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (s == null || !s.isActive || s.startupDone || callback == null) return s;
            s.AddCallback(Math.Max(0f, atPosition), callback);
            return s;
        }
    }
}
