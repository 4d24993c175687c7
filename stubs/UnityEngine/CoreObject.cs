// Stand-in for UnityEngine.Object (Unity engine core).
// Holds the name, hide flags and instance id of every engine object, Unity's rule that a destroyed
// object compares equal to null (== / != / implicit bool), Instantiate (see CoreInstantiate.cs),
// Destroy at the end of the frame (or after a delay), DestroyImmediate, DontDestroyOnLoad and
// FindObjectOfType(s). There is no native side: "destroyed" is a flag on this managed object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    public class Object
    {
        private static int s_NextInstanceId;

        private string m_Name = "";
        private readonly int m_InstanceId;
        internal bool m_Destroyed;

        internal Object()
        {
            // Unity gives objects made at run time negative ids.
            m_InstanceId = System.Threading.Interlocked.Decrement(ref s_NextInstanceId);
        }

        /// <summary>The object's name; a component shares its GameObject's name.</summary>
        public string name
        {
            get
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) return c.m_GameObject.m_Name;
                return m_Name;
            }
            set
            {
                if (this is Component c && !ReferenceEquals(c.m_GameObject, null)) c.m_GameObject.m_Name = value ?? "";
                else m_Name = value ?? "";
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceId;

        public override int GetHashCode() => m_InstanceId;

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            if (other == null) return m_Destroyed;
            return false;
        }

        public override string ToString() => (m_Destroyed ? "null" : name) + " (" + GetType().FullName + ")";

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static implicit operator bool(Object exists) => IsAlive(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = !IsAlive(x), yNull = !IsAlive(y);
            if (xNull && yNull) return true;
            if (xNull || yNull) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        // ---- Instantiate (the copying is in CoreInstantiate.cs) ----

        public static T Instantiate<T>(T original) where T : Object
            => (T)ObjectCloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
            => (T)ObjectCloner.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)ObjectCloner.Clone(original, parent, false, position, rotation);

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the current frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.QueueDestroy(obj, t);
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>Keeps a root GameObject (or a component's root GameObject) alive across SceneManager.LoadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_DontDestroyOnLoad = true;
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in EngineLoop.EnumerateObjects(typeof(T), includeInactive))
                return (T)o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (Object o in EngineLoop.EnumerateObjects(typeof(T), includeInactive))
                list.Add((T)o);
            return list.ToArray();
        }
    }
}
