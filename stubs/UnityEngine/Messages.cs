// Stand-in for the Unity engine (internal): finds and calls the engine messages (Awake, Update, ...) by name, cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, MethodInfo> s_Cache = new Dictionary<string, MethodInfo>();
        static readonly object s_Lock = new object();

        /// Finds an instance method by name with the given number of parameters, searching base classes too
        /// (private ones included), up to and excluding the engine's own base classes.
        internal static MethodInfo Find(Type type, string name, int paramCount)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + paramCount;
            lock (s_Lock)
            {
                MethodInfo cached;
                if (s_Cache.TryGetValue(key, out cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject)
                     && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(Flags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        if (paramCount >= 0 && m.GetParameters().Length != paramCount) continue;
                        found = m;
                        break;
                    }
                    if (found != null) break;
                }
                s_Cache[key] = found;
                return found;
            }
        }

        internal static bool Has(object target, string name)
        {
            return Find(target.GetType(), name, 0) != null;
        }

        /// Calls a message; exceptions are logged like the engine does, not thrown.
        internal static object Call(object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args == null ? 0 : args.Length);
            if (m == null) return null;
            return Invoke(m, target, args);
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args != null && args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }

        /// For the per-frame messages: a delegate made once per behaviour.
        internal static void CallCached(MonoBehaviour mb, string name)
        {
            Action a;
            if (mb.m_MessageDelegates == null) mb.m_MessageDelegates = new Dictionary<string, Action>();
            if (!mb.m_MessageDelegates.TryGetValue(name, out a))
            {
                var m = Find(mb.GetType(), name, 0);
                if (m != null && m.ReturnType == typeof(void))
                    a = (Action)Delegate.CreateDelegate(typeof(Action), mb, m);
                else if (m != null)
                {
                    var mi = m;
                    a = () => mi.Invoke(mb, null);
                }
                mb.m_MessageDelegates[name] = a;
            }
            if (a == null) return;
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            catch (Exception e) { Debug.LogException(e, mb); }
        }
    }
}
