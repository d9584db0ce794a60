// Stand-in for the Unity engine (UnityEngine.Rigidbody and the physics step's trigger contacts): a rigidbody
// does not move anything; in each fixed step, after FixedUpdate, two enabled colliders whose world bounds
// overlap, one of them with a rigidbody (on its object or a parent), get OnTriggerEnter, then OnTriggerStay
// each step while they overlap, and OnTriggerExit when they part. No other physics happens.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
    }

    internal static class TriggerContacts
    {
        static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_Touching = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        static long Key(Collider a, Collider b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x << 32) ^ (uint)y : (y << 32) ^ (uint)x;
        }

        static bool Live(Collider c) { return c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy; }

        static void Send(Collider to, string message, Collider other)
        {
            if (to != null && other != null && to.gameObject != null)
                to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        /// Sends the step's trigger messages.
        internal static void Step()
        {
            var live = new List<Collider>();
            var bodies = new List<bool>();
            foreach (var go in Engine.s_GameObjects.ToArray())
            {
                if (go == null || !go.activeInHierarchy) continue;
                foreach (var c in go.GetComponents<Collider>())
                    if (Live(c))
                    {
                        live.Add(c);
                        bodies.Add(c.GetComponentInParent<Rigidbody>() != null);
                    }
            }
            var now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    if (!bodies[i] && !bodies[j]) continue;
                    if (!live[i].bounds.Intersects(live[j].bounds)) continue;
                    now[Key(live[i], live[j])] = new KeyValuePair<Collider, Collider>(live[i], live[j]);
                }
            foreach (var pair in s_Touching)
            {
                if (now.ContainsKey(pair.Key)) continue;
                var a = pair.Value.Key;
                var b = pair.Value.Value;
                // A destroyed collider parts silently.
                if (a == null || b == null) continue;
                Send(a, "OnTriggerExit", b);
                Send(b, "OnTriggerExit", a);
            }
            var before = new Dictionary<long, KeyValuePair<Collider, Collider>>(s_Touching);
            s_Touching.Clear();
            foreach (var pair in now)
            {
                s_Touching[pair.Key] = pair.Value;
                var message = before.ContainsKey(pair.Key) ? "OnTriggerStay" : "OnTriggerEnter";
                var a = pair.Value.Key;
                var b = pair.Value.Value;
                if (!Live(a) || !Live(b)) continue;
                Send(a, message, b);
                if (Live(b) && Live(a)) Send(b, message, a);
            }
        }

        internal static void Reset() { s_Touching.Clear(); }
    }
}
