// Stand-in for DOTween (DG.Tweening.DOTween): global settings, tween factories (To, ToAlpha, Punch, Shake, Sequence)
// and the global controls by target or id.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Imitates DOTween's static API: the factories build ValueTweener or Sequence objects and
    /// register them with TweenManager, while the global controls filter TweenManager's active list
    /// by target or id and call each tween's own Do methods. Capacities are only stored and nothing
    /// is pooled.
    /// </summary>
    public class DOTween
    {
        public static readonly string Version = "1.2.000-standin";

        public static bool useSafeMode = true;
        public static bool showUnityEditorReport;
        public static float timeScale = 1f;
        public static bool useSmoothDeltaTime;
        public static float maxSmoothUnscaledTime = 0.15f;
        public static LogBehaviour logBehaviour = LogBehaviour.ErrorsOnly;
        public static bool drawGizmos = true;
        public static UpdateType defaultUpdateType = UpdateType.Normal;
        public static bool defaultTimeScaleIndependent;
        public static AutoPlay defaultAutoPlay = AutoPlay.All;
        public static bool defaultAutoKill = true;
        public static LoopType defaultLoopType = LoopType.Restart;
        public static bool defaultRecyclable;
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod;

        static bool s_Initialized;
        static int s_TweenersCapacity = 200;
        static int s_SequencesCapacity = 50;

        private sealed class Init_ : IDOTweenInit
        {
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity)
            {
                SetTweensCapacity(tweenersCapacity, sequencesCapacity);
                return this;
            }
        }

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            s_Initialized = true;
            if (recycleAllByDefault.HasValue) defaultRecyclable = recycleAllByDefault.Value;
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            return new Init_();
        }

        /// <summary>Pool sizes are kept for reference only; tweens are not pooled here.</summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
            s_TweenersCapacity = tweenersCapacity;
            s_SequencesCapacity = sequencesCapacity;
        }

        /// <summary>
        /// Here Clear only kills every tween and, with destroy, resets the initialized flag.
        /// DOTween's Clear also empties its pool of cached tweens and resets the pool capacities to
        /// their defaults.
        /// </summary>
        public static void Clear(bool destroy = false)
        {
            KillAll(false);
            if (destroy) s_Initialized = false;
        }

        /// <summary>
        /// Does nothing in this stub, unlike DOTween, which clears its pool of cached tweens.
        /// </summary>
        public static void ClearCachedTweens() { }
        /// <summary>
        /// Always returns 0 without checking any tween, unlike DOTween, which finds and kills
        /// invalid active tweens and returns how many it removed.
        /// </summary>
        public static int Validate() { return 0; }

        /// <summary>Advances the tweens set to UpdateType.Manual.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            TweenManager.Update(deltaTime, unscaledDeltaTime, true);
        }

        // ---- factories ----

        internal static ValueTweener<T> Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> subtract)
        {
            var t = new ValueTweener<T>
            {
                getter = getter,
                setter = setter,
                endValue = endValue,
                duration = Math.Max(0f, duration),
                lerp = lerp,
                add = add,
                subtract = subtract
            };
            Register(t, defaultAutoPlay == AutoPlay.All || defaultAutoPlay == AutoPlay.AutoPlayTweeners);
            return t;
        }

        internal static void Register(Tween t, bool autoPlay)
        {
            s_Initialized = true;
            t.isPlaying = autoPlay;
            TweenManager.Add(t);
        }

        internal static float LerpF(float a, float b, float t) { return a + (b - a) * t; }
        internal static Vector2 LerpV2(Vector2 a, Vector2 b, float t) { return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        internal static Vector3 LerpV3(Vector3 a, Vector3 b, float t) { return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t); }
        internal static Vector4 LerpV4(Vector4 a, Vector4 b, float t) { return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t); }
        internal static Color LerpC(Color a, Color b, float t) { return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, LerpF, (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<uint> getter, DOSetter<uint> setter, uint endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => (uint)Math.Round(a + ((double)b - a) * t), (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, (a, b, t) => (long)Math.Round(a + (b - a) * (double)t), (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, LerpV2, (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, LerpV3, (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, LerpV4, (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, LerpC, (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endValue, float duration)
        {
            DOGetter<Vector3> g = () => getter().eulerAngles;
            DOSetter<Vector3> s = v => setter(Quaternion.Euler(v));
            return Make(g, s, endValue, duration, LerpV3, (a, b) => a + b, (a, b) => a - b);
        }

        public static Tweener To(DOGetter<string> getter, DOSetter<string> setter, string endValue, float duration)
        {
            return Make(getter, setter, endValue ?? string.Empty, duration, LerpString, (a, b) => a + b, (a, b) => b);
        }

        /// <summary>Virtual tween: calls the setter with values from start to end.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float v = startValue;
            return To(() => v, x => { v = x; setter(x); }, endValue, duration);
        }

        /// <summary>String lerp: the end text is revealed character by character over the start text.</summary>
        internal static string LerpString(string a, string b, float t)
        {
            a = a ?? string.Empty;
            b = b ?? string.Empty;
            int n = (int)Math.Round(b.Length * Mathf.Clamp01(t));
            if (n >= b.Length) return b;
            return b.Substring(0, n) + (a.Length > n ? a.Substring(n) : string.Empty);
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            DOGetter<float> g = () => getter().a;
            DOSetter<float> s = x => { var c = getter(); c.a = x; setter(c); };
            return To(g, s, endValue, duration);
        }

        public static Tweener ToAxis(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float endValue, float duration, AxisConstraint axisConstraint = AxisConstraint.X)
        {
            int axis = axisConstraint == AxisConstraint.Y ? 1 : axisConstraint == AxisConstraint.Z ? 2 : 0;
            DOGetter<float> g = () => getter()[axis];
            DOSetter<float> s = x => { var v = getter(); v[axis] = x; setter(v); };
            return To(g, s, endValue, duration);
        }

        /// <summary>Punch: oscillates around the start value, out along the direction and back, fading with elasticity.</summary>
        public static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato = 10, float elasticity = 1)
        {
            var t = Make(getter, setter, getter(), duration, LerpV3, (a, b) => a + b, (a, b) => a - b);
            t.easeType = Ease.Linear;
            elasticity = Mathf.Clamp01(elasticity);
            int swings = Math.Max(1, vibrato);
            t.custom = p =>
            {
                if (p >= 1f) return t.startValue;
                // Decaying sine: full strength at the start, the amplitude shrinks to zero at the end.
                float decay = 1f - p;
                float wave = (float)Math.Sin(p * Math.PI * swings);
                float amp = wave >= 0f ? decay : decay * elasticity;
                return t.startValue + direction * (wave * amp);
            };
            return t;
        }

        public static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, float strength = 3, int vibrato = 10, float randomness = 90, bool ignoreZAxis = true, bool fadeOut = true)
        {
            return Shake(getter, setter, duration, new Vector3(strength, strength, ignoreZAxis ? 0f : strength), vibrato, randomness, fadeOut);
        }

        /// <summary>Shake: jumps between random offsets within the strength (vibrato per second), fading out if asked, then back to start.</summary>
        public static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var t = Make(getter, setter, getter(), duration, LerpV3, (a, b) => a + b, (a, b) => a - b);
            t.easeType = Ease.Linear;
            int points = Math.Max(2, (int)(Math.Max(1, vibrato) * Math.Max(duration, 0.01f)) + 1);
            var offsets = new Vector3[points + 1];
            var rnd = new System.Random();
            float angle = (float)(rnd.NextDouble() * 360.0);
            for (int i = 0; i < points; i++)
            {
                float f = fadeOut ? 1f - i / (float)points : 1f;
                angle += (float)((rnd.NextDouble() * 2.0 - 1.0) * randomness) + 180f;
                float rad = angle * Mathf.Deg2Rad;
                offsets[i] = new Vector3((float)Math.Cos(rad) * strength.x * f, (float)Math.Sin(rad) * strength.y * f, (float)(rnd.NextDouble() * 2.0 - 1.0) * strength.z * f);
            }
            offsets[points] = Vector3.zero;
            t.custom = p =>
            {
                if (p >= 1f) return t.startValue;
                float pos = p * points;
                int i = Math.Min((int)pos, points - 1);
                float frac = pos - i;
                return t.startValue + LerpV3(offsets[i], offsets[i + 1], frac);
            };
            return t;
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Register(s, defaultAutoPlay == AutoPlay.All || defaultAutoPlay == AutoPlay.AutoPlaySequences);
            return s;
        }

        // ---- global controls ----

        static bool Matches(Tween t, object targetOrId)
        {
            if (targetOrId == null) return false;
            if (ReferenceEquals(t.target, targetOrId) || Equals(t.id, targetOrId)) return true;
            var s = targetOrId as string;
            if (s != null && t.stringId == s) return true;
            if (targetOrId is int && t.intId == (int)targetOrId) return true;
            return false;
        }

        static List<Tween> Find(object targetOrId)
        {
            var result = new List<Tween>();
            foreach (var t in TweenManager.active.ToArray())
                if (t.isActive && (targetOrId == null || Matches(t, targetOrId))) result.Add(t);
            return result;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (var t in Find(targetOrId)) { if (t.isActive) { t.DoKill(complete); n++; } }
            return n;
        }

        public static int Kill(object target, object id, bool complete = false)
        {
            int n = 0;
            foreach (var t in Find(null))
                if (t.isActive && ReferenceEquals(t.target, target) && Equals(t.id, id)) { t.DoKill(complete); n++; }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            int n = 0;
            foreach (var t in Find(null)) { if (t.isActive) { t.DoKill(complete); n++; } }
            return n;
        }

        public static int KillAll(bool complete, params object[] idsOrTargetsToExclude)
        {
            int n = 0;
            foreach (var t in Find(null))
            {
                bool excluded = false;
                if (idsOrTargetsToExclude != null) foreach (var o in idsOrTargetsToExclude) if (Matches(t, o)) excluded = true;
                if (!excluded && t.isActive) { t.DoKill(complete); n++; }
            }
            return n;
        }

        /// <summary>
        /// The withCallbacks argument is ignored here. In DOTween it decides whether a Sequence's
        /// internal callbacks fire when it is completed.
        /// </summary>
        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            int n = 0;
            foreach (var t in Find(targetOrId)) if (!t.isComplete && t.loops >= 0) { t.DoComplete(); n++; }
            return n;
        }

        /// <summary>
        /// As in Complete, withCallbacks is ignored in this stub, while DOTween uses it to decide
        /// whether Sequence internal callbacks fire.
        /// </summary>
        public static int CompleteAll(bool withCallbacks = false)
        {
            int n = 0;
            foreach (var t in Find(null)) if (!t.isComplete && t.loops >= 0) { t.DoComplete(); n++; }
            return n;
        }

        public static int Pause(object targetOrId)
        {
            int n = 0;
            foreach (var t in Find(targetOrId)) if (t.isPlaying) { t.DoPause(); n++; }
            return n;
        }

        public static int PauseAll()
        {
            int n = 0;
            foreach (var t in Find(null)) if (t.isPlaying) { t.DoPause(); n++; }
            return n;
        }

        public static int Play(object targetOrId)
        {
            int n = 0;
            foreach (var t in Find(targetOrId)) if (!t.isPlaying && !t.isComplete) { t.DoPlay(); n++; }
            return n;
        }

        public static int PlayAll()
        {
            int n = 0;
            foreach (var t in Find(null)) if (!t.isPlaying && !t.isComplete) { t.DoPlay(); n++; }
            return n;
        }

        public static int TogglePause(object targetOrId)
        {
            int n = 0;
            foreach (var t in Find(targetOrId)) { if (t.isPlaying) t.DoPause(); else t.DoPlay(); n++; }
            return n;
        }

        public static int Restart(object targetOrId, bool includeDelay = true, float changeDelayTo = -1)
        {
            int n = 0;
            foreach (var t in Find(targetOrId)) { t.DoRestart(includeDelay, changeDelayTo); n++; }
            return n;
        }

        public static int RestartAll(bool includeDelay = true)
        {
            int n = 0;
            foreach (var t in Find(null)) { t.DoRestart(includeDelay, -1); n++; }
            return n;
        }

        public static int Rewind(object targetOrId, bool includeDelay = true)
        {
            int n = 0;
            foreach (var t in Find(targetOrId)) { t.DoRewind(includeDelay); n++; }
            return n;
        }

        public static int RewindAll(bool includeDelay = true)
        {
            int n = 0;
            foreach (var t in Find(null)) { t.DoRewind(includeDelay); n++; }
            return n;
        }

        public static int Goto(object targetOrId, float to, bool andPlay = false)
        {
            int n = 0;
            foreach (var t in Find(targetOrId)) { t.DoGoto(to, andPlay); n++; }
            return n;
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            foreach (var t in Find(targetOrId))
                if (!t.isComplete && (!alsoCheckIfIsPlaying || t.isPlaying)) return true;
            return false;
        }

        public static int TotalPlayingTweens()
        {
            int n = 0;
            foreach (var t in Find(null)) if (t.isPlaying) n++;
            return n;
        }

        public static int TotalActiveTweens() { return Find(null).Count; }

        public static List<Tween> PlayingTweens(List<Tween> fillableList = null)
        {
            var list = fillableList ?? new List<Tween>();
            list.Clear();
            foreach (var t in Find(null)) if (t.isPlaying) list.Add(t);
            return list;
        }

        public static List<Tween> PausedTweens(List<Tween> fillableList = null)
        {
            var list = fillableList ?? new List<Tween>();
            list.Clear();
            foreach (var t in Find(null)) if (!t.isPlaying) list.Add(t);
            return list;
        }

        public static List<Tween> TweensById(object id, bool playingOnly = false, List<Tween> fillableList = null)
        {
            var list = fillableList ?? new List<Tween>();
            list.Clear();
            foreach (var t in Find(null)) if (Equals(t.id, id) && (!playingOnly || t.isPlaying)) list.Add(t);
            return list;
        }

        public static List<Tween> TweensByTarget(object target, bool playingOnly = false, List<Tween> fillableList = null)
        {
            var list = fillableList ?? new List<Tween>();
            list.Clear();
            foreach (var t in Find(null)) if (ReferenceEquals(t.target, target) && (!playingOnly || t.isPlaying)) list.Add(t);
            return list;
        }
    }
}
