// Stand-in for Unity's UnityEngine.Object: identity, a destroyed object equals null, Instantiate, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;

        int m_instanceId = Interlocked.Increment(ref s_nextId);
        string m_name;
        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_instanceId; }

        internal void NewIdentity() { m_instanceId = Interlocked.Increment(ref s_nextId); m_destroyed = false; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return m_instanceId; }
        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && m_destroyed;
        }

        static bool Alive(Object o) { return (object)o != null && !o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a), aliveB = Alive(b);
            if (!aliveA || !aliveB) return aliveA == aliveB;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Lifecycle.ScheduleDestroy(obj, t); }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Lifecycle.DestroyNow(obj); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Lifecycle.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }
    }

    // Instantiate: copies a GameObject hierarchy with its components. Fields are copied the way Unity
    // serializes them (public or [SerializeField] fields holding plain data, Objects, arrays, lists and
    // [Serializable] classes; stand-ins of this assembly have all such fields copied, private ones too);
    // other fields keep the copy's initial values. References to objects inside the copied hierarchy
    // are pointed at their copies.
    static class Cloner
    {
        const int MaxDepth = 10;

        public static Object Clone(Object original)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go)
                return CloneHierarchy(go);
            if (original is Component c)
            {
                var map = CloneMap(c.gameObject);
                return (Object)map[c];
            }
            var copy = (Object)CloneObjectShallow(original);
            copy.NewIdentity();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneHierarchy(GameObject original)
        {
            return (GameObject)CloneMap(original)[original];
        }

        static Dictionary<object, object> CloneMap(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var clone = CreateCopies(original, null, map);
            clone.name = original.name + "(Clone)";
            Transform src = original.transform, dst = clone.transform;
            if (src.m_parent != null)
            {
                dst.m_localPosition = src.position;
                dst.localRotation = src.rotation;
            }
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            }
            Lifecycle.AddToScene(clone);
            return map;
        }

        static GameObject CreateCopies(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true);
            go.m_active = src.m_active;
            map[src] = go;
            map[src.transform] = go.transform;
            var t = go.transform;
            t.m_localPosition = src.transform.m_localPosition;
            t.m_localRotation = src.transform.m_localRotation;
            t.m_localScale = src.transform.m_localScale;
            t.m_eulerHint = src.transform.m_eulerHint;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.m_children)
                CreateCopies(child.gameObject, t, map);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b)
                ((Behaviour)to).m_enabled = b.m_enabled;
            CopySerialized(from, to, map, 0);
        }

        static void CopySerialized(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        // Components: public or [SerializeField] fields (every field of this assembly's stand-ins);
        // [Serializable] classes: all their fields. Only fields of a serializable type count.
        static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> list;
            if (s_fields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            bool component = typeof(Component).IsAssignableFrom(type);
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(f.FieldType)) continue;
                    if (!component || f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly)
                        list.Add(f);
                }
            }
            s_fields[type] = list;
            return list;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType)
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
                return false;
            return (t.IsValueType && t.Namespace == "UnityEngine") || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object obj)
            {
                object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal || (type.IsValueType && type.Namespace == "UnityEngine"))
                return value;
            if (depth >= MaxDepth)
                return null;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list)
                    copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            object clone = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                ? RuntimeHelpers.GetUninitializedObject(type)
                : Activator.CreateInstance(type, true);
            CopySerialized(value, clone, map, depth + 1);
            return clone;
        }

        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static object CloneObjectShallow(object value) { return s_memberwiseClone.Invoke(value, null); }
    }
}
