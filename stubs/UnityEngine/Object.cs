// Stand-in for the Unity engine: Object (destroyed objects compare equal to null), ScriptableObject,
// Destroy/Instantiate/DontDestroyOnLoad, UnityException, HideFlags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        internal bool m_destroyed;
        internal bool m_destroyPending;
        internal string m_name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value; }

        public HideFlags hideFlags { get; set; }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
                return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroyed at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.m_destroyPending)
                return;
            obj.m_destroyPending = true;
            EngineLoop.s_pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
                return;
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
                go = ((Component)target).gameObject;
            if (go == null)
                return;
            // Like the engine, this keeps the whole root object, with all its children.
            Transform root = go.transform;
            while (!ReferenceEquals(root.m_parent, null))
                root = root.m_parent;
            root.gameObject.m_dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }
    }

    public partial class ScriptableObject : Object
    {
        /// <summary>Creates the object and sends Awake and OnEnable, as the engine does when an asset loads.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T obj = (T)Activator.CreateInstance(typeof(T), true);
            obj.m_name = "";
            EngineLoop.SendMessageByName(obj, "Awake");
            EngineLoop.SendMessageByName(obj, "OnEnable");
            return obj;
        }
    }

    public partial class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    /// <summary>
    /// Instantiate: copies a GameObject with its children and components. Field values are copied as
    /// the engine serializes them (public or [SerializeField] fields); references that lead inside
    /// the copy are pointed at the copy.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (ReferenceEquals(original, null) || original.m_destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject sourceGo = original as GameObject;
            if (sourceGo == null && original is Component)
                sourceGo = ((Component)original).gameObject;

            if (sourceGo == null)
            {
                // Assets (materials, textures, ScriptableObjects): a field-wise copy.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Dictionary<Object, Object> none = new Dictionary<Object, Object>();
                CopyFields(original, copy, original.GetType(), typeof(Object), none, 0);
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject cloneGo = null;
            EngineLoop.Build(delegate()
            {
                cloneGo = CloneTree(sourceGo, null, map, pairs);
                cloneGo.m_name = sourceGo.m_name + "(Clone)";
                foreach (KeyValuePair<Component, Component> pair in pairs)
                    CopyFields(pair.Key, pair.Value, pair.Key.GetType(), typeof(Component), map, 0);
                cloneGo.transform.position = position.HasValue ? position.Value : sourceGo.transform.position;
                cloneGo.transform.rotation = rotation.HasValue ? rotation.Value : sourceGo.transform.rotation;
            });
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject clone = new GameObject(source.m_name);
            clone.m_activeSelf = source.m_activeSelf;
            clone.layer = source.layer;
            map[source] = clone;
            foreach (Component c in source.m_components)
            {
                if (c.m_destroyed)
                    continue;
                Component cc;
                if (c is Transform)
                {
                    if (c is RectTransform)
                        clone.AddComponent<RectTransform>();
                    cc = clone.transform;
                }
                else
                {
                    cc = clone.AddComponentRaw(c.GetType());
                }
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            if (parent != null)
                clone.transform.SetParentRaw(parent);
            foreach (Transform child in source.transform.m_children.ToArray())
                CloneTree(child.gameObject, clone.transform, map, pairs);
            return clone;
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static void CopyFields(object source, object target, Type type, Type stopAt, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (!IsSerialized(f))
                        continue;
                    object value;
                    if (TryCloneValue(f.GetValue(source), f.FieldType, map, depth, out value))
                        f.SetValue(target, value);
                }
            }
        }

        private static bool TryCloneValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            // A null field stays null in the copy, whereas Unity's serializer gives a null List,
            // array or [Serializable] class field a new empty instance in the clone.
            if (value == null)
                return !typeof(Delegate).IsAssignableFrom(type);
            Type vt = value.GetType();
            if (value is Object)
            {
                Object mapped;
                if (map.TryGetValue((Object)value, out mapped))
                    result = mapped;
                return true;
            }
            if (vt.IsValueType || value is string)
                return true;
            // A reference value nested more than eight levels below the copied object's fields is
            // not copied and keeps what its constructor gave it, whereas Unity's serializer stops
            // at a depth limit of 10.
            if (depth > 8)
                return false;
            if (vt.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(vt.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element;
                    if (TryCloneValue(source.GetValue(i), vt.GetElementType(), map, depth + 1, out element))
                        copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(vt);
                Type elementType = vt.GetGenericArguments()[0];
                foreach (object item in source)
                {
                    object element;
                    copy.Add(TryCloneValue(item, elementType, map, depth + 1, out element) ? element : null);
                }
                result = copy;
                return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(vt) && !(value is IDictionary))
            {
                object copy = Activator.CreateInstance(vt, true);
                CopyFields(value, copy, vt, typeof(object), map, depth + 1);
                result = copy;
                return true;
            }
            // Not serialized by the engine: the copy keeps the value its constructor gave it.
            return false;
        }
    }
}
