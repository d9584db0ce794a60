// Stand-in for the Unity engine (internal): Object.Instantiate, a copy of a GameObject's hierarchy and components
// with references inside the copied hierarchy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool placed, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject srcGo = original as GameObject;
            if (srcGo == null && original is Component) srcGo = ((Component)original).gameObject;
            if (srcGo == null) return CloneAsset(original);

            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneGameObject(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";

            foreach (var p in pairs)
            {
                var receiver = p.Key as ISerializationCallbackReceiver;
                if (receiver != null) receiver.OnBeforeSerialize();
                CopyComponent(p.Key, p.Value, map);
                var target = p.Value as ISerializationCallbackReceiver;
                if (target != null) target.OnAfterDeserialize();
            }

            // placement: the copy keeps the original's local values, then is put under parent / at the position given
            var rt = root.transform;
            if (placed)
            {
                if (parent != null) rt.AttachInternal(parent);
                rt.position = position;
                rt.rotation = rotation;
            }
            else if (parent != null)
            {
                if (worldSpace)
                {
                    var wp = srcGo.transform.position;
                    var wr = srcGo.transform.rotation;
                    rt.AttachInternal(parent);
                    rt.position = wp;
                    rt.rotation = wr;
                }
                else rt.AttachInternal(parent);
            }

            if (root.activeInHierarchy) Engine.HierarchyActivationChanged(root, true);
            Object result;
            return map.TryGetValue(original, out result) ? result : root;
        }

        static GameObject CloneGameObject(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, true);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.hideFlags = src.hideFlags;
            var srcT = src.transform;
            if (srcT.GetType() != typeof(Transform)) dst.AddComponentInternal(srcT.GetType(), false);
            dst.transform.CopyLocalFrom(srcT);
            map[src] = dst;
            map[srcT] = dst.transform;

            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = dst.AddComponentInternal(c.GetType(), false);
                if (nc == null) continue;
                var b = c as Behaviour;
                if (b != null) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }

            foreach (var child in srcT.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                var cc = CloneGameObject(child.gameObject, map, pairs);
                cc.transform.AttachInternal(dst.transform);
            }
            return dst;
        }

        static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            Object copy;
            try { copy = (Object)Activator.CreateInstance(type, true); }
            catch (MissingMethodException)
            {
                copy = (Object)FormatterServices.GetUninitializedObject(type);
                copy.m_InstanceID = Object.NewInstanceId();
            }
            CopyFields(original, copy, type, new Dictionary<Object, Object>(), 0);
            copy.name = original.name + "(Clone)";
            var so = copy as ScriptableObject;
            if (so != null) ScriptableObject.Register(so);
            return copy;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            CopyFields(src, dst, src.GetType(), map, 0);
        }

        static bool IsEngineCore(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform)
                || t == typeof(RectTransform) || t == typeof(GameObject);
        }

        static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

        /// Game classes: the fields the engine serializes. Stand-in classes: every field whose type can be copied.
        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && !IsEngineCore(t); t = t.BaseType)
            {
                bool standIn = IsStandIn(t);
                foreach (var f in t.GetFields(SerializationRules.InstanceFields))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    if (standIn)
                    {
                        if (!CanCopyStandInField(f.FieldType)) continue;
                    }
                    else if (!SerializationRules.IsSerializedField(f)) continue;
                    object value = f.GetValue(src);
                    f.SetValue(dst, CopyValue(value, f.FieldType, map, depth, !standIn));
                }
            }
        }

        static bool CanCopyStandInField(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            if (typeof(IEnumerable).IsAssignableFrom(t)) return false;
            return true;
        }

        static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth, bool engineRules)
        {
            if (ReferenceEquals(value, null))
            {
                if (!engineRules || depth >= MaxDepth) return null;
                return NewEmpty(declared);
            }
            var obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : value;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (type.IsValueType) return value;
            // A UnityEvent field comes out as a new, empty event, while Unity's Instantiate copies
            // its persistent listeners.
            if (SerializationRules.IsUnityEvent(type)) return SafeNew(type);
            var array = value as Array;
            if (array != null)
            {
                var elem = type.GetElementType();
                var copy = Array.CreateInstance(elem, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), elem, map, depth + 1, false), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elem = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, elem, map, depth + 1, false));
                return list;
            }
            if (type.IsSerializable && depth < MaxDepth && !IsSystem(type))
            {
                var copy = SafeNew(type);
                if (copy == null) return value;
                CopyFields(value, copy, type, map, depth + 1);
                return copy;
            }
            return value;
        }

        /// What the engine's serializer makes of a missing value: an empty list or array, a blank serializable object.
        static object NewEmpty(Type t)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (t == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) return null;
            if (t.IsSerializable && !IsSystem(t)) return SafeNew(t);
            return null;
        }

        static bool IsSystem(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal);
        }

        static object SafeNew(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (Exception) { return null; }
        }
    }
}
