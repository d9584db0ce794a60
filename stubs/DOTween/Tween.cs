// Stand-in for DOTween (DG.Tweening.Tween / Tweener / Sequence): tweens really run over the engine's frames
// (UnityEngine.EngineLoop.OnFrameUpdate) with delay, easing, loops and callbacks; sequences play their children and
// callbacks in timeline order.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tween classes that run on the engine's frames: TweenManager keeps the top-level tweens,
    /// steps each playing one every frame, and feeds the new elapsed time into AdvanceTo. AdvanceTo
    /// turns that time into a loop index and a position, lets ApplyAt set the value, and then fires
    /// the callbacks, checking isActive after each one in case a callback killed the tween.
    /// ValueTweener reads its start value on first Startup and lerps toward the end value. A
    /// Sequence keeps its children and callbacks sorted by start time and moves them forwards or
    /// backwards to match its own position.
    /// </summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        /// <summary>
        /// Nothing in this stub reads isBackwards, so Step always moves a tween forwards. In
        /// DOTween, PlayBackwards sets this flag and the tween then runs back toward its start.
        /// </summary>
        public bool isBackwards;
        public object id;
        public string stringId;
        public int intId = -999;
        public object target;
        public TweenCallback onPlay;
        public TweenCallback onPause;
        public TweenCallback onRewind;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;
        public TweenCallback<int> onWaypointChange;
        public float easeOvershootOrAmplitude;
        public float easePeriod;
        public string debugTargetId;

        internal TweenCallback onStart;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType;
        internal AnimationCurve customCurve;
        internal EaseFunction customEase;
        internal bool autoKill;
        internal bool isIndependentUpdate;
        internal UpdateType updateType;
        internal bool isRelative;
        internal bool isFrom;
        internal bool isSpeedBased;
        internal bool isActive = true;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool startupDone;
        internal bool playedOnce;
        internal int completedLoops;
        internal Sequence sequenceParent;
        internal float fullTime;

        internal Tween()
        {
            easeType = DOTween.defaultEaseType;
            easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            easePeriod = DOTween.defaultEasePeriod;
            loopType = DOTween.defaultLoopType;
            autoKill = DOTween.defaultAutoKill;
            isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
            updateType = DOTween.defaultUpdateType;
        }

        internal bool isSequenced { get { return sequenceParent != null; } }

        /// <summary>Length of one loop, without the delay.</summary>
        internal float LoopDuration { get { return duration; } }

        /// <summary>Delay plus all loops (one loop when infinite).</summary>
        internal float FullDuration
        {
            get { return delay + duration * (loops < 0 ? 1 : Math.Max(1, loops)); }
        }

        internal abstract void Startup();

        /// <summary>Sets the tween's state for a position within the given loop (no callbacks).</summary>
        internal abstract void ApplyAt(int loopIndex, float position);

        /// <summary>Returns values to the start without firing callbacks.</summary>
        internal abstract void ResetToStart();

        internal bool TargetDestroyed()
        {
            var uo = target as UnityEngine.Object;
            return !ReferenceEquals(target, null) && !ReferenceEquals(uo, null) && uo == null;
        }

        /// <summary>
        /// Moves the tween to an elapsed time counted from its creation (delay included) and fires OnStart, OnPlay,
        /// OnUpdate, OnStepComplete and OnComplete as the real thing would.
        /// </summary>
        internal void AdvanceTo(float newFullTime)
        {
            if (!isActive) return;
            if (newFullTime < 0f) newFullTime = 0f;
            fullTime = newFullTime;
            if (newFullTime < delay && !isComplete) return;

            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (!playedOnce)
            {
                playedOnce = true;
                if (onStart != null) onStart();
                if (onPlay != null) onPlay();
                if (!isActive) return;
            }

            float t = Math.Max(0f, newFullTime - delay);
            float dur = LoopDuration;
            bool infinite = loops < 0;
            int totalLoops = infinite ? int.MaxValue : Math.Max(1, loops);
            int loopIndex;
            float position;
            bool complete = false;
            if (dur <= 0f)
            {
                position = 0f;
                if (infinite)
                {
                    loopIndex = completedLoops + 1;
                }
                else
                {
                    loopIndex = totalLoops - 1;
                    complete = true;
                }
            }
            else if (!infinite && t >= dur * totalLoops)
            {
                loopIndex = totalLoops - 1;
                position = dur;
                complete = true;
            }
            else
            {
                loopIndex = (int)(t / dur);
                position = t - loopIndex * dur;
            }

            ApplyAt(loopIndex, dur <= 0f ? 0f : position);
            if (!isActive) return;
            if (onUpdate != null) onUpdate();
            if (!isActive) return;

            int nowCompleted = complete ? totalLoops : loopIndex;
            int steps = Math.Min(nowCompleted - completedLoops, 1000);
            completedLoops = nowCompleted;
            for (int i = 0; i < steps && isActive; i++)
                if (onStepComplete != null) onStepComplete();
            if (!isActive) return;

            if (complete && !isComplete)
            {
                isComplete = true;
                if (onComplete != null) onComplete();
                if (isActive && autoKill && !isSequenced) DoKill(false);
            }
            else if (!complete)
            {
                isComplete = false;
            }
        }

        /// <summary>Frame step for a top-level tween.</summary>
        internal void Step(float deltaTime)
        {
            if (!isActive || !isPlaying || isSequenced) return;
            if (isComplete) return;
            AdvanceTo(fullTime + deltaTime * timeScale);
        }

        internal void DoPlay()
        {
            if (!isActive || isPlaying) return;
            isPlaying = true;
            if (playedOnce && onPlay != null) onPlay();
        }

        internal void DoPause()
        {
            if (!isActive || !isPlaying) return;
            isPlaying = false;
            if (onPause != null) onPause();
        }

        internal void DoComplete()
        {
            if (!isActive || isComplete || loops < 0) return;
            AdvanceTo(FullDuration);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!isActive) return;
            bool wasAtStart = fullTime <= 0f && !isComplete;
            if (startupDone) ResetToStart();
            fullTime = includeDelay ? 0f : delay;
            completedLoops = 0;
            isComplete = false;
            isPlaying = false;
            if (!wasAtStart && onRewind != null) onRewind();
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!isActive) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            DoRewind(includeDelay);
            playedOnce = false;
            isPlaying = true;
            TweenManager.Add(this);
        }

        internal void DoGoto(float to, bool andPlay)
        {
            if (!isActive) return;
            if (to < 0f) to = 0f;
            completedLoops = Math.Min(completedLoops, duration > 0f ? (int)(to / duration) : 0);
            if (to < fullTime && startupDone) ResetToStart();
            AdvanceTo(delay + to);
            isPlaying = andPlay && isActive && !isComplete;
        }

        /// <summary>Kills the tween: completes it first when asked, then fires OnKill once.</summary>
        internal void DoKill(bool complete)
        {
            if (!isActive) return;
            if (complete)
            {
                bool oldAutoKill = autoKill;
                autoKill = false;
                if (loops >= 0) DoComplete();
                autoKill = oldAutoKill;
                if (!isActive) return;
            }
            isActive = false;
            isPlaying = false;
            TweenManager.Remove(this);
            OnKilled();
            if (onKill != null) onKill();
        }

        internal virtual void OnKilled() { }

        internal float Evaluate(float position)
        {
            if (customCurve != null)
                return customCurve.Evaluate(duration > 0f ? position / duration : 1f);
            return EaseManager.Evaluate(easeType, customEase, position, duration, easeOvershootOrAmplitude, easePeriod);
        }
    }

    /// <summary>A tween of one value between a start and an end.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener() { }

        internal abstract object EndValueBoxed { get; }
        internal abstract void SetFrom(bool relative);
        internal abstract void SetFromValue(object fromValue, bool setImmediately, bool relative);
        internal abstract void ChangeStart(object newStartValue);
        internal abstract void ChangeEnd(object newEndValue, bool snapStartValue);
    }

    /// <summary>Value tween over a getter/setter pair, with a lerp for the value type.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        internal DOGetter<T> getter;
        internal DOSetter<T> setter;
        internal T startValue;
        internal T endValue;
        internal T changeValue;
        internal Func<T, T, float, T> lerp;
        internal Func<T, T, T> add;
        internal Func<T, T, T> subtract;
        /// <summary>When set, the value at an eased fraction is computed by this instead of the start/end lerp (shake, punch, text).</summary>
        internal Func<float, T> custom;
        internal Func<T, T> postProcess;
        bool hasStartValue;

        internal override void Startup()
        {
            if (!hasStartValue)
            {
                startValue = getter();
                hasStartValue = true;
            }
            if (isRelative && !isFrom) endValue = add(startValue, endValue);
            changeValue = subtract(endValue, startValue);
            if (isSpeedBased && duration > 0f)
            {
                float distance = Distance(changeValue);
                duration = distance / duration;
            }
        }

        static float Distance(T change)
        {
            object o = change;
            if (o is float) return Math.Abs((float)o);
            if (o is int) return Math.Abs((int)o);
            if (o is Vector2) return ((Vector2)o).magnitude;
            if (o is Vector3) return ((Vector3)o).magnitude;
            return 1f;
        }

        internal override void ApplyAt(int loopIndex, float position)
        {
            bool backwards = loopType == LoopType.Yoyo && (loopIndex & 1) == 1;
            float p = backwards ? duration - position : position;
            float e = duration > 0f ? Evaluate(p) : (backwards ? 0f : 1f);
            T value;
            if (custom != null)
            {
                value = custom(duration > 0f ? p / duration : 1f);
            }
            else
            {
                value = lerp(startValue, endValue, e);
                if (loopType == LoopType.Incremental && loopIndex > 0)
                {
                    T offset = startValue;
                    for (int i = 0; i < loopIndex && i < 10000; i++) offset = add(offset, changeValue);
                    value = add(subtract(value, startValue), offset);
                }
            }
            if (postProcess != null) value = postProcess(value);
            setter(value);
        }

        internal override void ResetToStart()
        {
            if (custom != null) setter(custom(0f));
            else setter(postProcess != null ? postProcess(startValue) : startValue);
        }

        internal override object EndValueBoxed { get { return endValue; } }

        internal override void SetFrom(bool relative)
        {
            T current = getter();
            T from = relative ? add(current, endValue) : endValue;
            endValue = current;
            startValue = from;
            hasStartValue = true;
            isFrom = true;
            changeValue = subtract(endValue, startValue);
            setter(startValue);
        }

        internal override void SetFromValue(object fromValue, bool setImmediately, bool relative)
        {
            T current = getter();
            T from = relative ? add(current, (T)fromValue) : (T)fromValue;
            endValue = current;
            startValue = from;
            hasStartValue = true;
            isFrom = true;
            changeValue = subtract(endValue, startValue);
            if (setImmediately) setter(startValue);
        }

        internal override void ChangeStart(object newStartValue)
        {
            startValue = (T)newStartValue;
            hasStartValue = true;
            changeValue = subtract(endValue, startValue);
        }

        internal override void ChangeEnd(object newEndValue, bool snapStartValue)
        {
            endValue = (T)newEndValue;
            if (snapStartValue || !hasStartValue)
            {
                startValue = getter();
                hasStartValue = true;
            }
            changeValue = subtract(endValue, startValue);
        }
    }

    /// <summary>A timeline of tweens, intervals and callbacks.</summary>
    public sealed class Sequence : Tween
    {
        internal sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        internal readonly List<Item> items = new List<Item>();
        internal float lastTweenInsertTime;
        float lastPosition;
        int lastLoop = -1;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal override void Startup() { }

        internal void AddTween(float atTime, Tween t)
        {
            if (t == null || !t.isActive || t.isSequenced) return;
            TweenManager.Remove(t);
            t.sequenceParent = this;
            t.isPlaying = false;
            t.autoKill = false;
            t.fullTime = 0f;
            lastTweenInsertTime = atTime;
            items.Add(new Item { time = atTime, tween = t });
            SortItems();
            duration = Math.Max(duration, atTime + t.FullDuration);
        }

        internal void AddCallback(float atTime, TweenCallback cb)
        {
            if (cb == null) return;
            items.Add(new Item { time = atTime, callback = cb });
            SortItems();
            duration = Math.Max(duration, atTime);
        }

        internal void Shift(float amount)
        {
            foreach (var it in items) it.time += amount;
            duration += amount;
        }

        void SortItems()
        {
            // Stable sort by start time: equal times keep insertion order.
            var sorted = new List<Item>(items);
            var indexed = new List<KeyValuePair<int, Item>>();
            for (int i = 0; i < sorted.Count; i++) indexed.Add(new KeyValuePair<int, Item>(i, sorted[i]));
            indexed.Sort((a, b) =>
            {
                int c = a.Value.time.CompareTo(b.Value.time);
                return c != 0 ? c : a.Key.CompareTo(b.Key);
            });
            items.Clear();
            foreach (var kv in indexed) items.Add(kv.Value);
        }

        /// <summary>Eased position inside the sequence (sequences ease their whole timeline, Linear by default).</summary>
        float MapPosition(float position)
        {
            if (duration <= 0f || easeType == Ease.Linear) return position;
            return Evaluate(position) * duration;
        }

        internal override void ApplyAt(int loopIndex, float position)
        {
            bool backwards = loopType == LoopType.Yoyo && (loopIndex & 1) == 1;
            if (loopIndex != lastLoop)
            {
                if (lastLoop >= 0)
                {
                    bool lastBackwards = loopType == LoopType.Yoyo && (lastLoop & 1) == 1;
                    // Finish the previous loop in its direction, then start the new one from its edge.
                    ProcessTo(lastBackwards ? 0f : duration);
                    if (loopType != LoopType.Yoyo)
                    {
                        RewindChildren();
                        lastPosition = 0f;
                    }
                }
                foreach (var it in items) it.fired = false;
                lastLoop = loopIndex;
            }
            float p = MapPosition(backwards ? duration - position : position);
            ProcessTo(p);
        }

        void RewindChildren()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var t = items[i].tween;
                if (t == null || !t.startupDone) continue;
                t.ResetToStart();
                t.fullTime = 0f;
                t.completedLoops = 0;
                t.isComplete = false;
                t.playedOnce = false;
                if (t is Sequence) ((Sequence)t).ResetTimeline();
            }
        }

        internal void ResetTimeline()
        {
            lastLoop = -1;
            lastPosition = 0f;
            foreach (var it in items) it.fired = false;
        }

        /// <summary>Moves the timeline to a position: forwards in start order (firing callbacks), backwards in reverse order.</summary>
        void ProcessTo(float target)
        {
            if (target >= lastPosition)
            {
                for (int i = 0; i < items.Count && isActive; i++)
                {
                    var it = items[i];
                    if (it.callback != null)
                    {
                        if (!it.fired && target >= it.time)
                        {
                            it.fired = true;
                            it.callback();
                        }
                    }
                    else if (target >= it.time && it.tween.isActive)
                    {
                        float local = Math.Min(target - it.time, it.tween.FullDuration);
                        if (!it.tween.isComplete || local < it.tween.FullDuration) it.tween.AdvanceTo(local);
                    }
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && isActive; i--)
                {
                    var it = items[i];
                    if (it.callback != null)
                    {
                        if (target < it.time) it.fired = false;
                    }
                    else if (it.tween.isActive && it.tween.startupDone && it.tween.fullTime > target - it.time)
                    {
                        it.tween.isComplete = false;
                        it.tween.AdvanceTo(Math.Max(0f, target - it.time));
                    }
                }
            }
            lastPosition = target;
        }

        internal override void ResetToStart()
        {
            RewindChildren();
            ResetTimeline();
        }

        internal override void OnKilled()
        {
            foreach (var it in items)
            {
                if (it.tween != null && it.tween.isActive)
                {
                    it.tween.isActive = false;
                    it.tween.isPlaying = false;
                }
            }
        }
    }

    /// <summary>Keeps the running tweens and steps them once per engine frame.</summary>
    internal static class TweenManager
    {
        internal static readonly List<Tween> active = new List<Tween>();
        static bool s_Hooked;

        internal static void Add(Tween t)
        {
            EnsureHooked();
            if (!t.isSequenced && !active.Contains(t)) active.Add(t);
        }

        internal static void Remove(Tween t)
        {
            active.Remove(t);
        }

        static void EnsureHooked()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.OnFrameUpdate += OnFrame;
        }

        static void OnFrame()
        {
            // Every update type except Manual is stepped from this one frame hook, with
            // Time.deltaTime or unscaled time. Fixed and Late tweens therefore run at frame rate
            // here. DOTween steps Fixed tweens in FixedUpdate and Late tweens in LateUpdate.
            Update(Time.deltaTime, Time.unscaledDeltaTime, false);
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime, bool manual)
        {
            var snapshot = active.ToArray();
            foreach (var t in snapshot)
            {
                if (!t.isActive) continue;
                if ((t.updateType == UpdateType.Manual) != manual) continue;
                if (t.TargetDestroyed())
                {
                    t.DoKill(false);
                    continue;
                }
                if (!t.isPlaying) continue;
                float dt = (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * DOTween.timeScale;
                try
                {
                    t.Step(dt);
                }
                catch (Exception e)
                {
                    // Safe mode: a tween whose target or callback throws is killed, the others keep running.
                    if (DOTween.logBehaviour != LogBehaviour.ErrorsOnly)
                        Debug.LogWarning("DOTween: a tween threw and was killed: " + e);
                    if (t.isActive) t.DoKill(false);
                }
            }
        }
    }
}
