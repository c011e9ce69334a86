// Stand-in for the Unity engine: GameObject (components, active state, scenes, tags, layers, finding by name).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        private static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelfValue = true;
        internal SceneData sceneData;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(c => typeof(RectTransform).IsAssignableFrom(c));
            AddComponentInternal(rect ? typeof(RectTransform) : typeof(Transform));
            sceneData = SceneManager.SceneForNewObjects;
            AllObjects.Add(this);
            foreach (Type type in components.Where(c => !typeof(Transform).IsAssignableFrom(c)))
            {
                AddComponentInternal(type, true);
            }
            if (sceneData != null)
            {
                WakeHierarchy();
            }
        }

        private GameObject(string name, bool asset)
        {
            this.name = name;
            AddComponentInternal(typeof(Transform));
            AllObjects.Add(this);
        }

        internal static GameObject CreateAsset(string name, bool rect)
        {
            var go = new GameObject(name, true);
            if (rect)
            {
                go.ReplaceTransform(typeof(RectTransform));
            }
            return go;
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public Scene scene => new Scene(sceneData);

        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool isStatic { get; set; }

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy => activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal bool IsLive => !isDestroyed && sceneData != null && sceneData.awake;

        internal static IEnumerable<GameObject> LiveObjects() => AllObjects.Where(g => g.IsLive).ToList();

        internal static void ForgetAll() => AllObjects.Clear();

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
            {
                return;
            }
            var before = HierarchyObjects().Where(g => g.activeInHierarchy).ToList();
            activeSelfValue = value;
            if (!IsLive)
            {
                return;
            }
            if (value)
            {
                WakeHierarchy();
            }
            else
            {
                foreach (GameObject go in before)
                {
                    go.Deactivated();
                }
            }
        }

        internal IEnumerable<GameObject> HierarchyObjects()
        {
            yield return this;
            foreach (Transform child in transform.children.ToList())
            {
                foreach (GameObject go in child.gameObject.HierarchyObjects())
                {
                    yield return go;
                }
            }
        }

        internal void WakeHierarchy()
        {
            if (!IsLive || !activeInHierarchy)
            {
                return;
            }
            List<GameObject> objects = HierarchyObjects().ToList();
            foreach (int order in EngineLoop.ExecutionOrder.Values.Append(0).Distinct().OrderBy(o => o).ToList())
            {
                foreach (GameObject go in objects)
                {
                    if (go.activeInHierarchy && !go.isDestroyed)
                    {
                        foreach (Component c in go.components.ToList())
                        {
                            if (EngineLoop.ExecutionOrder.GetValueOrDefault(c.GetType()) == order)
                            {
                                (c as Behaviour)?.Activated();
                            }
                        }
                    }
                }
            }
        }

        private void Deactivated()
        {
            foreach (Component c in components.ToList())
            {
                (c as Behaviour)?.Deactivated();
            }
        }

        internal void MoveToScene(Scene target, bool wake = true)
        {
            foreach (GameObject go in HierarchyObjects())
            {
                go.sceneData = target.data;
            }
            if (wake)
            {
                WakeHierarchy();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (!componentType.IsInstanceOfType(transform))
                {
                    ReplaceTransform(componentType);
                }
                return transform;
            }
            Component c = AddComponentInternal(componentType, true);
            if (IsLive && activeInHierarchy)
            {
                (c as Behaviour)?.Activated();
            }
            return c;
        }

        internal Component AddComponentInternal(Type componentType, bool addRequired = false)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type type in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
                {
                    if (addRequired && type != null && !typeof(Transform).IsAssignableFrom(type) && GetComponent(type) == null)
                    {
                        AddComponentInternal(type, true);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Transform t)
            {
                transform = t;
            }
            return c;
        }

        private void ReplaceTransform(Type type)
        {
            Transform old = transform;
            components.Remove(old);
            var t = (Transform)Activator.CreateInstance(type, true);
            t.gameObject = this;
            components.Insert(0, t);
            transform = t;
            t.TakeOver(old);
            old.isDestroyed = true;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => transform.GetComponent<T>();

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);

        public T[] GetComponents<T>() => transform.GetComponents<T>();

        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public T[] GetComponentsInParent<T>() => transform.GetComponentsInParent<T>();

        public void SendMessage(string methodName, object value, SendMessageOptions options) => transform.SendMessage(methodName, value, options);

        /// <summary>
        /// No tag is checked for being defined: an unknown tag just finds nothing and gives null
        /// here, unlike Unity, which throws a UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => LiveObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        internal static GameObject CloneHierarchy(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name, true)
            {
                layer = original.layer,
                tag = original.tag,
                isStatic = original.isStatic,
                activeSelfValue = original.activeSelfValue
            };
            map[original] = clone;
            if (original.transform.GetType() != typeof(Transform))
            {
                clone.ReplaceTransform(original.transform.GetType());
            }
            map[original.transform] = clone.transform;
            clone.transform.CopyPlacement(original.transform);
            foreach (Component c in original.components.Where(c => !(c is Transform) && !c.isDestroyed))
            {
                map[c] = clone.AddComponentInternal(c.GetType());
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        internal override void DestroyNow()
        {
            if (isDestroyed)
            {
                return;
            }
            bool wasActive = IsLive && activeInHierarchy;
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in components.ToList())
            {
                if (c is Behaviour b)
                {
                    b.Destroyed(wasActive);
                }
                c.isDestroyed = true;
            }
            transform.SetParent(null, false);
            isDestroyed = true;
            AllObjects.Remove(this);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
