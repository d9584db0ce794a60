// Stand-in for the Unity engine (internal): which fields the engine's serializer keeps (used by JsonUtility and Instantiate).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Value types pass whenever they are marked [Serializable], even System ones, so a DateTime
    /// field counts as serialized here, while Unity's serializer leaves it out.
    /// </summary>
    internal static class SerializationRules
    {
        internal const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// Public or [SerializeField], not static, const, readonly or [NonSerialized], of a serializable type.
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        internal static bool IsSerializableType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return depth == 0 && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return depth == 0 && IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.IsValueType) return t.IsSerializable || t.Namespace == "UnityEngine";
            if (IsUnityEvent(t)) return true;
            return t.IsSerializable && !t.IsAbstract && !t.IsGenericTypeDefinition
                && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        internal static bool IsUnityEvent(Type t)
        {
            for (var b = t; b != null; b = b.BaseType)
                if (b.Name == "UnityEventBase" && b.Namespace == "UnityEngine.Events") return true;
            return false;
        }

        /// The serialized fields of a type, base classes first, stopping at the engine's own base classes.
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            var list = new List<FieldInfo>();
            foreach (var t in chain)
                foreach (var f in t.GetFields(InstanceFields))
                    if (IsSerializedField(f)) list.Add(f);
            return list;
        }
    }
}
