// Stand-in for Unity's Object, not the engine: only what the game's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int s_nextId;
        readonly int instanceId = ++s_nextId;
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => instanceId;

        /// <summary>A destroyed object equals null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        /// <summary>
        /// Only the short type name is used, giving "Cube (GameObject)" where Unity writes "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>Destroyed at the end of the current frame.</summary>
        public static void Destroy(Object obj) => EngineHost.QueueDestroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>Copies the whole hierarchy of a GameObject or component, or a ScriptableObject.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original is ScriptableObject)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
                Serialization.CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return (T)(Object)copy;
            }
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>();
            // worldPositionStays is not used in this stub, while Unity, when it is true, keeps the
            // clone's world position under the new parent.
            var root = EngineHost.CloneHierarchy(source, parent, map);
            return (T)map[original];
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();

        /// <summary>Components of type T on active objects of the scene, in creation order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored, and only components are searched, so asking for GameObject
            // gives an empty array, unlike Unity, which returns the active GameObjects.
            return EngineHost.SceneObjects()
                .Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>())
                .ToArray();
        }
    }

    /// <summary>Unity's serializer rules: which fields are serialized, how they are copied and filled.</summary>
    internal static class Serialization
    {
        /// <summary>Public or [SerializeField] fields of serializable types, base class fields first.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var types = new Stack<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) types.Push(t);
            foreach (var t in types)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (IsSerializable(f.FieldType)) yield return f;
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            // Only the innermost element type is tested, so jagged or multidimensional arrays and
            // nested lists pass here, though Unity's serializer skips them.
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object)) return false;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && t.Namespace == "UnityEngine") || t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Copies the serialized fields; references found in the map point at their copies.</summary>
        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
                f.SetValue(target, Clone(f.GetValue(source), map));
        }

        static object Clone(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var copy) ? copy : o;
            var t = value.GetType();
            if (t.IsValueType || value is string) return value;
            if (value is Array array)
            {
                var result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(Clone(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list)
            {
                var result = (IList)Activator.CreateInstance(t);
                foreach (var item in list) result.Add(Clone(item, map));
                return result;
            }
            var instance = Activator.CreateInstance(t, true);
            CopyFields(value, instance, map);
            return instance;
        }

        /// <summary>Fills null serialized fields as Unity does for a new component or asset.</summary>
        internal static void FillNulls(object target, int depth = 0)
        {
            // Class fields nested more than six levels deep stay null here, while Unity's
            // serializer goes down to a depth of ten.
            if (depth > 5) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (!typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(t, true);
                    if (!(value is IList)) FillNulls(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }
    }
}
