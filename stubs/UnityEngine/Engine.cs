// Stand-in for the Unity engine (internal): the registry of live objects, the MonoBehaviour lifecycle and destruction.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the lists of live GameObjects, root transforms, behaviours and assets, and drives each
    /// behaviour's lifecycle. Adding a component to an active object calls Awake, then OnEnable,
    /// and queues Start, which RunStarts later calls once per behaviour; RunUpdate sends its
    /// message only to enabled, started behaviours. Destroy requests wait in queues until
    /// ProcessDestroys, which first turns expired timed destroys into queued ones and then destroys
    /// whole subtrees, disabling every behaviour before any OnDestroy is sent. Reset tears down all
    /// objects, queues, coroutines and invokes.
    /// </summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_Assets = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> s_TimedDestroys = new List<KeyValuePair<float, Object>>();

        [ThreadStatic] internal static GameObject s_Constructing;

        // ---- lifecycle ----

        internal static void OnComponentAdded(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            s_Behaviours.Add(mb);
            if (mb.gameObject.activeInHierarchy) ActivateBehaviour(mb);
        }

        static void ActivateBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.m_Destroyed || mb.m_EnabledState) return;
            if (mb.enabled && mb.gameObject != null && mb.gameObject.activeInHierarchy) EnableBehaviour(mb);
        }

        internal static void EnableBehaviour(MonoBehaviour mb)
        {
            if (mb.m_EnabledState || mb.m_Destroyed) return;
            mb.m_EnabledState = true;
            Messages.Call(mb, "OnEnable");
            if (!mb.m_Started && !mb.m_StartQueued && !mb.m_Destroyed)
            {
                mb.m_StartQueued = true;
                s_StartQueue.Add(mb);
            }
        }

        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_EnabledState) return;
            mb.m_EnabledState = false;
            Messages.Call(mb, "OnDisable");
        }

        /// Called after a GameObject's activeInHierarchy changed (SetActive, SetParent, Instantiate).
        internal static void HierarchyActivationChanged(GameObject root, bool active)
        {
            var list = new List<MonoBehaviour>();
            CollectBehaviours(root.transform, list, true);
            foreach (var mb in list)
            {
                if (mb.m_Destroyed || mb.gameObject == null) continue;
                bool isActive = mb.gameObject.activeInHierarchy;
                if (active && isActive) ActivateBehaviour(mb);
                else if (!active && !isActive)
                {
                    DisableBehaviour(mb);
                    Coroutines.StopAll(mb);
                }
            }
        }

        static void CollectBehaviours(Transform t, List<MonoBehaviour> list, bool onlyActiveSelfBelowRoot)
        {
            foreach (var c in t.gameObject.m_Components)
            {
                var mb = c as MonoBehaviour;
                if (mb != null) list.Add(mb);
            }
            foreach (var child in t.m_Children.ToArray())
            {
                if (onlyActiveSelfBelowRoot && !child.gameObject.m_ActiveSelf) continue;
                CollectBehaviours(child, list, onlyActiveSelfBelowRoot);
            }
        }

        internal static void RunStarts()
        {
            int guard = 0;
            while (s_StartQueue.Count > 0 && guard++ < 100)
            {
                var batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledState) continue;
                    mb.m_Started = true;
                    var result = Messages.Call(mb, "Start");
                    var routine = result as System.Collections.IEnumerator;
                    if (routine != null && !mb.m_Destroyed) mb.StartCoroutine(routine);
                }
            }
        }

        internal static void RunUpdate(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_EnabledState || !mb.m_Started) continue;
                Messages.CallCached(mb, message);
            }
        }

        internal static void Broadcast(string message, object arg)
        {
            foreach (var mb in s_Behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Awoken) continue;
                if (arg == null) Messages.Call(mb, message);
                else Messages.Call(mb, message, arg);
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            if (t > 0f)
            {
                s_TimedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
                return;
            }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
            {
                if (s_TimedDestroys[i].Key <= Time.time)
                {
                    var o = s_TimedDestroys[i].Value;
                    s_TimedDestroys.RemoveAt(i);
                    QueueDestroy(o, 0f);
                }
            }
            int guard = 0;
            while (s_DestroyQueue.Count > 0 && guard++ < 100)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed) return;
            var go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            var tr = obj as Transform;
            if (tr != null)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                obj.m_DestroyQueued = false;
                return;
            }
            var comp = obj as Component;
            if (comp != null) { DestroyComponent(comp); return; }
            var so = obj as ScriptableObject;
            if (so != null)
            {
                Messages.Call(so, "OnDisable");
                Messages.Call(so, "OnDestroy");
                s_Assets.Remove(so);
            }
            obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component comp)
        {
            var mb = comp as MonoBehaviour;
            if (mb != null)
            {
                DisableBehaviour(mb);
                if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
                Coroutines.StopAll(mb);
                Invoker.CancelAll(mb);
                s_Behaviours.Remove(mb);
            }
            if (comp.gameObject != null) comp.gameObject.m_Components.Remove(comp);
            comp.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            var objects = new List<GameObject>();
            CollectGameObjects(go.transform, objects);
            var behaviours = new List<MonoBehaviour>();
            CollectBehaviours(go.transform, behaviours, false);
            foreach (var mb in behaviours) if (!mb.m_Destroyed) DisableBehaviour(mb);
            foreach (var mb in behaviours)
            {
                if (mb.m_Destroyed) continue;
                if (mb.m_Awoken) Messages.Call(mb, "OnDestroy");
            }
            var parent = go.transform.m_Parent;
            if (parent != null) parent.m_Children.Remove(go.transform);
            else s_Roots.Remove(go.transform);
            go.transform.m_Parent = null;
            foreach (var g in objects)
            {
                foreach (var c in g.m_Components)
                {
                    var mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Coroutines.StopAll(mb);
                        Invoker.CancelAll(mb);
                        s_Behaviours.Remove(mb);
                    }
                    c.m_Destroyed = true;
                }
                g.m_Destroyed = true;
                s_GameObjects.Remove(g);
            }
        }

        static void CollectGameObjects(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (var child in t.m_Children) CollectGameObjects(child, list);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            if (ReferenceEquals(target, null) || target.m_Destroyed) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go == null) return;
            var root = go.transform.root;
            SetSceneRecursive(root, SceneManagement.SceneManager.DontDestroyOnLoadHandle);
        }

        internal static void SetSceneRecursive(Transform t, int handle)
        {
            t.gameObject.m_SceneHandle = handle;
            foreach (var c in t.m_Children) SetSceneRecursive(c, handle);
        }

        // ---- queries ----

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == null) yield break;
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (var go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
                yield break;
            }
            bool componentish = typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object);
            if (componentish)
            {
                foreach (var go in s_GameObjects.ToArray())
                {
                    if (go.m_Destroyed || !(includeInactive || go.activeInHierarchy)) continue;
                    foreach (var c in go.m_Components.ToArray())
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
            if (!typeof(Component).IsAssignableFrom(type))
            {
                foreach (var a in s_Assets.ToArray())
                    if (!a.m_Destroyed && type.IsInstanceOfType(a)) yield return a;
            }
        }

        // ---- reset ----

        internal static void Reset()
        {
            foreach (var root in s_Roots.ToArray())
            {
                try { DestroyNow(root.gameObject); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var go in s_GameObjects.ToArray()) go.m_Destroyed = true;
            foreach (var a in s_Assets.ToArray()) a.m_Destroyed = true;
            s_GameObjects.Clear();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_Assets.Clear();
            s_StartQueue.Clear();
            s_DestroyQueue.Clear();
            s_TimedDestroys.Clear();
            Coroutines.Clear();
            Invoker.Clear();
        }
    }
}
