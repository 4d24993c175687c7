// Stand-in for Unity's Object.Instantiate copying (Unity engine core).
// Copies a GameObject tree (or the tree of a component's GameObject, or a ScriptableObject) the way
// Unity's serializer does: in the game's own classes the serialized fields (public or
// [SerializeField], not static/readonly/[NonSerialized]) are copied; in the engine stand-ins' own
// classes every instance field is. References to objects inside the copied tree point at the copies,
// others stay shared; lists, arrays and [Serializable] plain classes are copied deeply; delegates
// (run-time listeners) are not copied. Other fields keep the values their constructors gave them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate's copier first builds every copied GameObject and component, then copies fields
    /// through one map from originals to copies, so references inside the tree land on the copies;
    /// any other object gets one new instance with its fields copied. Unlike Unity's serializer, a
    /// copied [Serializable] object keeps its run-time type rather than the field's declared type,
    /// two fields that share one object still share one copy, and a null field stays null where
    /// Unity would fill it with a new instance.
    /// </summary>
    internal static class ObjectCloner
    {
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        private static readonly object s_Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (ReferenceEquals(parent, null) || parent.m_Destroyed) parent = null;

            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo != null) return CloneTree(original, srcGo, parent, worldPositionStays, position, rotation);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                map[so] = copy;
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                EngineLoop.RegisterScriptableObject(copy);
                return copy;
            }
            // any other engine object (a material, a sprite ...): a field-by-field copy
            Object other = (Object)MakeInstance(original.GetType());
            map[original] = other;
            CopyFields(original, other, map);
            other.name = original.name + "(Clone)";
            return other;
        }

        private static Object CloneTree(Object original, GameObject srcGo, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = MakeGameObjects(srcGo, map, pairs);
            root.name = srcGo.name + "(Clone)";

            // fields after every object exists, so references inside the tree can be pointed at the copies
            foreach (var kv in pairs) CopyFields(kv.Key, kv.Value, map);

            Transform src = srcGo.m_Transform, dst = root.m_Transform;
            if (parent != null)
            {
                dst.m_Parent = parent;
                parent.m_Children.Add(dst);
            }
            if (position.HasValue)
            {
                dst.rotation = rotation ?? Quaternion.identity;
                dst.position = position.Value;
            }
            else if (parent == null || worldPositionStays)
            {
                dst.rotation = src.rotation;
                dst.position = src.position;
                if (parent != null)
                {
                    Vector3 ws = src.lossyScale, ps = parent.lossyScale;
                    dst.m_LocalScale = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
                }
            }

            Register(dst);
            if (root.activeInHierarchy) EngineLoop.OnBecameActive(root);
            return (Object)map[original];
        }

        private static GameObject MakeGameObjects(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform st = src.m_Transform;
            var go = new GameObject(src.name, st is RectTransform, src.m_ActiveSelf);
            go.m_Tag = src.m_Tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            Transform dt = go.m_Transform;
            map[st] = dt;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            dt.m_LocalPosition = st.m_LocalPosition;
            if (st is RectTransform srt && dt is RectTransform drt) drt.CopyRectFrom(srt);

            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)MakeInstance(c.GetType());
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject cc = MakeGameObjects(child.m_GameObject, map, pairs);
                cc.m_Transform.m_Parent = dt;
                dt.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        private static void Register(Transform t)
        {
            GameObject go = t.m_GameObject;
            EngineLoop.RegisterGameObject(go);
            foreach (Component c in go.m_Components)
                if (!(c is Transform)) EngineLoop.RegisterComponent(c);
            foreach (Transform ch in t.m_Children) Register(ch);
        }

        private static object MakeInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- fields ----

        private static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        /// <summary>The fields Instantiate copies for a type, from every class of its chain.</summary>
        private static FieldInfo[] CopiedFields(Type type)
        {
            lock (s_FieldCache)
            {
                if (s_FieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(Transform)
                        || t == typeof(RectTransform) || t == typeof(ScriptableObject) || t == typeof(GameObject)) continue;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral) continue;
                        if (IsEngineType(t))
                        {
                            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                            list.Add(f);
                        }
                        else if (IsSerializedField(f)) list.Add(f);
                    }
                }
                FieldInfo[] arr = list.ToArray();
                s_FieldCache[type] = arr;
                return arr;
            }
        }

        /// <summary>Unity's rule for a field of the game's own classes.</summary>
        private static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        private static bool IsSerializableType(Type t, int depth)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return depth == 0 && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && IsSerializableType(t.GetGenericArguments()[0], 1);
            if (t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (IsEngineType(t)) return true;
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static readonly Dictionary<Type, bool> s_PlainValue = new Dictionary<Type, bool>();

        /// <summary>A struct whose fields hold no references (a boxed copy of it is already a full copy).</summary>
        private static bool IsPlainValue(Type t)
        {
            lock (s_PlainValue)
            {
                if (s_PlainValue.TryGetValue(t, out bool known)) return known;
                s_PlainValue[t] = false;
                bool plain = true;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (ft.IsPrimitive || ft.IsEnum) continue;
                    if (ft.IsValueType && ft != t && IsPlainValue(ft)) continue;
                    plain = false;
                    break;
                }
                s_PlainValue[t] = plain;
                return plain;
            }
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in CopiedFields(src.GetType()))
            {
                object v = CopyValue(f.GetValue(src), map, 0);
                if (ReferenceEquals(v, s_Skip)) continue;
                f.SetValue(dst, v);
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Object o)
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (v is Delegate) return s_Skip;
            if (depth > 12 || t.IsValueType && IsPlainValue(t)) return v;
            if (!t.IsValueType && map.TryGetValue(v, out object seen)) return seen;

            if (v is Array arr)
            {
                Type et = t.GetElementType();
                var copy = Array.CreateInstance(et, arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++)
                {
                    object e = CopyValue(arr.GetValue(i), map, depth + 1);
                    copy.SetValue(ReferenceEquals(e, s_Skip) ? null : e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object e in (IList)v)
                {
                    object ce = CopyValue(e, map, depth + 1);
                    if (!ReferenceEquals(ce, s_Skip)) copy.Add(ce);
                }
                return copy;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (DictionaryEntry e in dict)
                {
                    object cv = CopyValue(e.Value, map, depth + 1);
                    copy[CopyValue(e.Key, map, depth + 1)] = ReferenceEquals(cv, s_Skip) ? null : cv;
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                object copy = Activator.CreateInstance(t);
                map[v] = copy;
                MethodInfo add = t.GetMethod("Add");
                foreach (object e in (IEnumerable)v) add.Invoke(copy, new[] { CopyValue(e, map, depth + 1) });
                return copy;
            }
            if (IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                object copy = MakeInstance(t);
                if (!t.IsValueType) map[v] = copy;
                foreach (FieldInfo f in CopiedFields(t))
                {
                    object fv = CopyValue(f.GetValue(v), map, depth + 1);
                    if (ReferenceEquals(fv, s_Skip)) continue;
                    f.SetValue(copy, fv);
                }
                return copy;
            }
            return v;
        }
    }
}
