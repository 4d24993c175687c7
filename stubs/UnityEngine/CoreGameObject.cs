// Stand-in for UnityEngine.GameObject (Unity engine core).
// A named, tagged, layered node that owns its components (the Transform first), can be active or
// not, and is found by name. Activation runs Awake/OnEnable, deactivation OnDisable, through the
// engine loop (EngineLoop.cs). Tags and layers are plain values: no tag or layer list is checked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject keeps its Transform as the first entry of its component list, and walks the
    /// Transform parent and child links for activity checks, component lookups and Find; components
    /// are registered with EngineLoop as they are attached. Calling AddComponent on a destroyed
    /// object throws InvalidOperationException here, while Unity throws MissingReferenceException.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_IsPrefab;         // root of a prefab made by EngineLoop.MarkAsPrefab: an asset, not a scene object
        internal string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            base.name = name ?? "";
            bool rect = false;
            if (components != null)
                foreach (Type t in components)
                    if (t == typeof(RectTransform)) rect = true;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.RegisterGameObject(this);
            if (components != null)
                foreach (Type t in components)
                    if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        /// <summary>Internal constructor for copies made by Instantiate: no components, not registered yet.</summary>
        internal GameObject(string name, bool rectTransform, bool active)
        {
            base.name = name ?? "";
            m_ActiveSelf = active;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                    if (t.m_Parent == null && t.m_GameObject.m_IsPrefab) return false;
                }
                return true;
            }
        }

        public string tag
        {
            get => m_Tag;
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public int layer
        {
            get => m_Layer;
            set
            {
                if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                m_Layer = value;
            }
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        /// <summary>Whether this object belongs to a prefab (its root was marked with EngineLoop.MarkAsPrefab).</summary>
        internal bool InPrefab
        {
            get
            {
                Transform t = m_Transform;
                while (t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject.m_IsPrefab;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) EngineLoop.OnBecameActive(this);
            else if (was && !now) EngineLoop.OnBecameInactive(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null) throw new ArgumentNullException(nameof(componentType));
            if (m_Destroyed) throw new InvalidOperationException("AddComponent on a destroyed GameObject");
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType.FullName);
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform rt) return rt;
                return ReplaceTransformWithRect();
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineLoop.ActivateBehaviour(mb);
            return c;
        }

        /// <summary>Adds a made component to the list and registers it (no messages).</summary>
        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            EngineLoop.RegisterComponent(c);
        }

        private RectTransform ReplaceTransformWithRect()
        {
            Transform old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = rt;
            }
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform ch in old.m_Children) ch.m_Parent = rt;
            old.m_Children.Clear();
            rt.localPosition = old.m_LocalPosition;
            m_Components[0] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            EngineLoop.ReplaceRoot(old, rt);
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        internal bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        internal T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectOn(this, typeof(T), list);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
            => (T)(object)FindInChildren(m_Transform, typeof(T), includeInactive);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(m_Transform, typeof(T), includeInactive, list);
            return list.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        internal T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                GameObject go = t.m_GameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                Component c = go.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default;
        }

        internal static void CollectOn<T>(GameObject go, Type type, List<T> list)
        {
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
        }

        internal static Component FindInChildren(Transform root, Type type, bool includeInactive)
        {
            GameObject go = root.m_GameObject;
            if (includeInactive || go.activeInHierarchy)
            {
                Component c = go.GetComponent(type);
                if (c != null) return c;
            }
            foreach (Transform child in root.m_Children.ToArray())
            {
                if (!includeInactive && !child.m_GameObject.m_ActiveSelf) continue;
                Component c = FindInChildren(child, type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        internal static void CollectInChildren<T>(Transform root, Type type, bool includeInactive, List<T> list)
        {
            GameObject go = root.m_GameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            CollectOn(go, type, list);
            foreach (Transform child in root.m_Children.ToArray())
                CollectInChildren(child, type, includeInactive, list);
        }

        // ---- find ----

        /// <summary>The first active GameObject with this name, or at this path ("a/b", "/root/child").</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (MatchesPath(go.m_Transform, parts, rooted)) return go;
            }
            return null;
        }

        private static bool MatchesPath(Transform t, string[] parts, bool rooted)
        {
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t.m_GameObject.name != parts[i]) return false;
                t = t.m_Parent;
            }
            return !rooted || t == null;
        }
    }
}
