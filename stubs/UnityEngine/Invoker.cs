// Stand-in for the Unity engine (internal): MonoBehaviour.Invoke / InvokeRepeating on scaled time.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Invoker
    {
        sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
            public bool Cancelled;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            // Unity accepts a repeat rate of exactly zero and runs the method once, as Invoke
            // does, and it throws for any other rate up to 0.00001, negatives included. This stub
            // logs an error for zero and schedules nothing, and it treats any negative rate as a
            // single call.
            if (repeat == 0f)
            {
                Debug.LogError("InvokeRepeating: repeat rate must be greater than zero.");
                return;
            }
            s_Entries.Add(new Entry { Owner = owner, Method = method, Due = Time.time + (time < 0f ? 0f : time), Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var e in s_Entries)
                if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method)) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static void CancelAll(MonoBehaviour owner) { Cancel(owner, null); }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (var e in s_Entries)
                if (!e.Cancelled && ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method)) return true;
            return false;
        }

        internal static void Run()
        {
            float now = Time.time;
            foreach (var e in s_Entries.ToArray())
            {
                if (e.Cancelled || e.Due > now) continue;
                if (e.Owner.m_Destroyed) { e.Cancelled = true; continue; }
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else e.Cancelled = true;
                var m = Messages.Find(e.Owner.GetType(), e.Method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
                    e.Cancelled = true;
                    continue;
                }
                Messages.Invoke(m, e.Owner, null);
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Clear() { s_Entries.Clear(); }
    }
}
