// Stand-in for the Unity engine (internal): the coroutine scheduler (yield null, WaitForSeconds, end of frame, nested routines...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Schedules coroutines: Start steps a routine at once until its first wait, and Step drives
    /// the stack of nested enumerators and records what kind of wait was yielded. RunUpdatePhase,
    /// RunEndOfFramePhase and RunFixedPhase each resume, when called, the routines whose matching
    /// wait is over. A routine waiting on another coroutine is resumed from Finish when that one
    /// ends, while the Stop methods only mark routines done without resuming anything waiting on
    /// them.
    /// </summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.m_Destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_Running.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            int guard = 0;
            while (!co.m_Done)
            {
                // After 100000 resumptions within one Step call, the routine is logged and ended;
                // Unity sets no such limit.
                if (++guard > 100000)
                {
                    Debug.LogError("Coroutine stepped too often in one frame; stopping it.");
                    Finish(co);
                    return;
                }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.m_Wait = Coroutine.Wait.None;
                if (y == null) { WaitFrame(co); return; }
                var seconds = y as WaitForSeconds;
                if (seconds != null)
                {
                    co.m_Wait = Coroutine.Wait.Seconds;
                    co.m_WaitTime = Time.time + seconds.m_Seconds;
                    co.m_WaitFrame = Time.frameCount + 1;
                    return;
                }
                if (y is WaitForEndOfFrame)
                {
                    co.m_Wait = Coroutine.Wait.EndOfFrame;
                    co.m_WaitFrame = Time.frameCount;
                    return;
                }
                if (y is WaitForFixedUpdate) { co.m_Wait = Coroutine.Wait.FixedUpdate; return; }
                var other = y as Coroutine;
                if (other != null)
                {
                    if (other.m_Done) continue;
                    if (other.m_Waiters == null) other.m_Waiters = new List<Coroutine>();
                    other.m_Waiters.Add(co);
                    co.m_Wait = Coroutine.Wait.Routine;
                    co.m_WaitRoutine = other;
                    return;
                }
                var op = y as AsyncOperation;
                if (op != null)
                {
                    if (op.isDone) continue;
                    co.m_Wait = Coroutine.Wait.Operation;
                    co.m_WaitOperation = op;
                    return;
                }
                var nested = y as IEnumerator;
                if (nested != null) { co.m_Stack.Push(nested); continue; }
                WaitFrame(co);
                return;
            }
        }

        static void WaitFrame(Coroutine co)
        {
            co.m_Wait = Coroutine.Wait.NextFrame;
            co.m_WaitFrame = Time.frameCount + 1;
        }

        static void Finish(Coroutine co)
        {
            if (co.m_Done) return;
            co.m_Done = true;
            co.m_Wait = Coroutine.Wait.None;
            s_Running.Remove(co);
            var waiters = co.m_Waiters;
            co.m_Waiters = null;
            if (waiters == null) return;
            foreach (var w in waiters)
            {
                if (w.m_Done || w.m_Wait != Coroutine.Wait.Routine || !ReferenceEquals(w.m_WaitRoutine, co)) continue;
                w.m_Wait = Coroutine.Wait.None;
                w.m_WaitRoutine = null;
                Step(w);
            }
        }

        static void Kill(Coroutine co)
        {
            co.m_Done = true;
            co.m_Wait = Coroutine.Wait.None;
            s_Running.Remove(co);
        }

        /// Resumes the coroutines waiting for the next frame, seconds or an operation (after Update).
        internal static void RunUpdatePhase()
        {
            int frame = Time.frameCount;
            float now = Time.time;
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Done) continue;
                bool ready = false;
                switch (co.m_Wait)
                {
                    case Coroutine.Wait.NextFrame: ready = frame >= co.m_WaitFrame; break;
                    case Coroutine.Wait.Seconds: ready = frame >= co.m_WaitFrame && now >= co.m_WaitTime; break;
                    case Coroutine.Wait.Operation: ready = co.m_WaitOperation.isDone; break;
                }
                if (ready) { co.m_Wait = Coroutine.Wait.None; co.m_WaitOperation = null; Step(co); }
            }
        }

        internal static void RunEndOfFramePhase()
        {
            int frame = Time.frameCount;
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Done || co.m_Wait != Coroutine.Wait.EndOfFrame || co.m_WaitFrame > frame) continue;
                co.m_Wait = Coroutine.Wait.None;
                Step(co);
            }
        }

        internal static void RunFixedPhase()
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Done || co.m_Wait != Coroutine.Wait.FixedUpdate) continue;
                co.m_Wait = Coroutine.Wait.None;
                Step(co);
            }
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && ReferenceEquals(co.m_Routine, routine)) Kill(co);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine == null) return;
            if (ReferenceEquals(routine.m_Owner, owner)) Kill(routine);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner) && co.m_MethodName == methodName) Kill(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running.ToArray())
                if (ReferenceEquals(co.m_Owner, owner)) Kill(co);
        }

        internal static void Clear()
        {
            foreach (var co in s_Running.ToArray()) Kill(co);
            s_Running.Clear();
        }
    }
}
