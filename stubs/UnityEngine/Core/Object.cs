// Stand-in for the Unity engine: UnityEngine.Object (identity, the destroyed-equals-null rule, Destroy, Instantiate, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextInstanceId;
        private readonly int instanceId = ++nextInstanceId;
        private string objectName;
        internal bool isDestroyed;

        public string name
        {
            get => GetObjectName();
            set => SetObjectName(value);
        }

        internal virtual string GetObjectName() => objectName;

        internal virtual void SetObjectName(string value) => objectName = value;

        public int GetInstanceID() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && isDestroyed;
        }

        private static bool IsNull(Object o) => (object)o == null || o.isDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored, so any object is destroyed at once. Unity refuses to
        /// destroy an asset unless this is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow() => isDestroyed = true;

        /// <summary>
        /// Given a child object or a component on one, this moves its whole root hierarchy to the
        /// DontDestroyOnLoad scene. Unity acts only on root GameObjects or components on them, and
        /// only logs a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Clone(original, parent, worldPositionStays, null);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? placement)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                // For an object that is neither a GameObject nor a Component, every instance
                // field, serialized or not, is copied and no constructor runs. Unity's Instantiate
                // copies only serialized data, so its copy keeps the other fields as a newly
                // created instance has them.
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                FieldCopier.CopyObjectFields(original, copy, new Dictionary<Object, Object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = GameObject.CloneHierarchy(sourceObject, map);
            clone.name = sourceObject.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
            {
                FieldCopier.CopyObjectFields(pair.Key, pair.Value, map, false);
            }
            Transform t = clone.transform;
            if (placement.HasValue)
            {
                t.SetParent(parent, false);
                t.position = placement.Value.Item1;
                t.rotation = placement.Value.Item2;
            }
            else if (parent != null)
            {
                t.SetParent(parent, worldPositionStays);
            }
            clone.MoveToScene(parent != null ? parent.gameObject.scene : new SceneManagement.Scene(SceneManagement.SceneManager.SceneForNewObjects), false);
            clone.WakeHierarchy();
            return original is GameObject ? clone : map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object =>
            (T)FindObjectOfType(typeof(T), includeInactive);

        public static Object FindObjectOfType(Type type, bool includeInactive) =>
            FindAll(type, includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindAll(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();

        private static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in GameObject.LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c) && !c.isDestroyed)
                    {
                        yield return c;
                    }
                }
            }
        }
    }

    internal static class FieldCopier
    {
        private static readonly Dictionary<Type, FieldInfo[]> SerializedFields = new Dictionary<Type, FieldInfo[]>();

        private static FieldInfo[] Fields(Type type, bool all)
        {
            if (all)
            {
                return AllFields(type).ToArray();
            }
            lock (SerializedFields)
            {
                if (!SerializedFields.TryGetValue(type, out FieldInfo[] fields))
                {
                    fields = AllFields(type).Where(IsSerialized).ToArray();
                    SerializedFields[type] = fields;
                }
                return fields;
            }
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component))
            {
                return false;
            }
            return f.IsPublic || f.GetCustomAttributes(true).Any(a => a.GetType().Name is "SerializeField" or "SerializeReference");
        }

        public static void CopyObjectFields(object source, object target, Dictionary<Object, Object> map, bool all)
        {
            foreach (FieldInfo f in Fields(source.GetType(), all))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
            }
            Type type = value.GetType();
            if (type.IsValueType || depth > 10 || value is Delegate)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth + 1));
                }
                return list;
            }
            if (type.IsSerializable && !typeof(IEnumerable).IsAssignableFrom(type))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                foreach (FieldInfo f in Fields(type, false))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                }
                return copy;
            }
            // Any other object, such as a Dictionary or a class without [Serializable], is
            // returned as is, so the original and the clone share it. Unity does not serialize
            // such fields, so its clone would hold its own initial value instead.
            return value;
        }
    }
}
