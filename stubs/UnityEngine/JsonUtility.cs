// Stand-in for UnityEngine.JsonUtility (Unity engine core), over Newtonsoft.Json.
// Follows Unity's field rules: public fields and private/protected fields marked [SerializeField],
// from base classes too, not static, const, readonly or [NonSerialized]; no properties; nested
// classes/structs only when [Serializable]; arrays and List<T> of those; enums as numbers; no
// dictionaries, no polymorphism, no references to engine objects (such fields are left out);
// [FormerlySerializedAs] names are read as well. Pretty printing uses 4 spaces, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// JsonUtility hands serialization to Newtonsoft.Json, using the shared UnityJsonRules settings
    /// to choose fields. ToJson writes through an indented or compact JsonTextWriter. FromJson
    /// makes the target first: a value type is deserialized whole, and a class is created,
    /// including through a private constructor, and then populated. Parse failures there come back
    /// as ArgumentException, while FromJsonOverwrite populates the given object directly.
    /// </summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Unity also offers a one-argument ToJson(object) that writes compact JSON. This stub has
        /// only this two-argument form, so callers must always pass prettyPrint.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter();
            using (var w = new JsonTextWriter(sw))
            {
                w.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                w.Indentation = 4;
                JsonSerializer.Create(UnityJsonRules.Settings).Serialize(w, obj);
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        /// <summary>
        /// Unity's JsonUtility exposes FromJson(string, Type) as a public method. In this stub it
        /// is internal, so code outside this assembly can reach it only through FromJson&lt;T&gt;.
        /// </summary>
        internal static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            try
            {
                if (type.IsValueType)
                    return JsonConvert.DeserializeObject(json, type, UnityJsonRules.Settings);
                JsonConvert.PopulateObject(json, target, UnityJsonRules.Settings);
            }
            catch (JsonException e)
            {
                // Unity reports text it cannot parse as an ArgumentException.
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            return target;
        }

        /// <summary>Writes the JSON's values into an existing object (a MonoBehaviour or ScriptableObject too).</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            JsonConvert.PopulateObject(json, objectToOverwrite, UnityJsonRules.Settings);
        }
    }

    /// <summary>Newtonsoft settings that apply Unity's serialization rules (shared with Resources).</summary>
    internal static class UnityJsonRules
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            MaxDepth = 64,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        /// <summary>Whether a field of this type is one Unity would serialize.</summary>
        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return false;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            if (t.IsInterface || t.IsAbstract) return false;
            if (typeof(IDictionary).IsAssignableFrom(t)) return false;
            if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
            return t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsSerializableElement(Type t)
        {
            if (t.IsArray) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            return IsSerializableType(t);
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral) return false;
            if (f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(f.FieldType);
        }

        /// <summary>The serialized fields of a type, base classes first, skipping the engine's own base classes.</summary>
        internal static List<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour)
                 && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(ScriptableObject) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);
            var fields = new List<FieldInfo>();
            var names = new HashSet<string>();
            for (int i = chain.Count - 1; i >= 0; i--)
                foreach (FieldInfo f in chain[i].GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerializedField(f) && names.Add(f.Name)) fields.Add(f);
            fields.Sort((a, b) => chain.IndexOf(a.DeclaringType).CompareTo(chain.IndexOf(b.DeclaringType)));
            return fields;
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var list = new List<MemberInfo>();
                foreach (FieldInfo f in SerializedFields(objectType)) list.Add(f);
                return list;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var props = new List<JsonProperty>();
                foreach (FieldInfo f in SerializedFields(type))
                {
                    JsonProperty p = CreateProperty(f, MemberSerialization.Fields);
                    p.PropertyName = f.Name;
                    p.Readable = true;
                    p.Writable = true;
                    p.Ignored = false;
                    props.Add(p);
                    foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes<FormerlySerializedAsAttribute>(false))
                    {
                        if (string.IsNullOrEmpty(old.oldName) || old.oldName == f.Name) continue;
                        JsonProperty alias = CreateProperty(f, MemberSerialization.Fields);
                        alias.PropertyName = old.oldName;
                        alias.Readable = false;
                        alias.Writable = true;
                        alias.Ignored = false;
                        props.Add(alias);
                    }
                }
                return props;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                // Unity builds objects with their parameterless constructor (private too) and fills the fields.
                ConstructorInfo ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null && !objectType.IsAbstract)
                    c.DefaultCreator = () => ctor.Invoke(null);
                else if (!objectType.IsAbstract && !objectType.IsInterface && !objectType.IsValueType)
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                c.OverrideCreator = null;
                c.CreatorParameters.Clear();
                return c;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Unity writes [Serializable] classes field by field even when they are enumerable or convertible.
                if (!objectType.IsPrimitive && objectType != typeof(string) && !objectType.IsArray && !objectType.IsEnum
                    && !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>))
                    && !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    && !objectType.IsInterface
                    && (objectType.IsDefined(typeof(SerializableAttribute), false) || typeof(Object).IsAssignableFrom(objectType)
                        || (objectType.Namespace == "UnityEngine" && objectType.IsValueType))
                    && objectType.Assembly != typeof(object).Assembly)
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
        }
    }
}
