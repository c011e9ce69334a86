// Stand-in for the Unity engine: JsonUtility (the engine's field rules handed on to Newtonsoft.Json).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
            Converters = { new ObjectReferenceConverter() },
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            if (obj is Object o && o == null)
            {
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            }
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            JsonSerializer serializer = JsonSerializer.Create(settings);
            using var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var writer = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                JsonObjectContract contract = (JsonObjectContract)settings.ContractResolver.ResolveContract(obj.GetType());
                writer.WriteStartObject();
                foreach (JsonProperty p in contract.Properties)
                {
                    writer.WritePropertyName(p.PropertyName);
                    serializer.Serialize(writer, p.ValueProvider.GetValue(obj), p.PropertyType);
                }
                writer.WriteEndObject();
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object target = EngineContractResolver.CreateInstance(type);
            Populate(json, target);
            FillDefaults(target, 0);
            return target;
        }

        private static void FillDefaults(object target, int depth)
        {
            if (target == null || depth > 10 || !(settings.ContractResolver.ResolveContract(target.GetType()) is JsonObjectContract contract))
            {
                return;
            }
            foreach (JsonProperty p in contract.Properties)
            {
                object value = p.DeclaringType.GetField(p.UnderlyingName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
                Type t = p.PropertyType;
                if (value == null && EngineContractResolver.IsSerializableClass(t))
                {
                    value = EngineContractResolver.CreateInstance(t);
                    p.ValueProvider.SetValue(target, value);
                }
                if (value != null && !t.IsValueType && t != typeof(string) && !(value is System.Collections.IEnumerable))
                {
                    FillDefaults(value, depth + 1);
                }
            }
        }

        private static void Populate(string json, object target)
        {
            JObject root = JObject.Parse(json);
            JsonSerializer serializer = JsonSerializer.Create(settings);
            JsonObjectContract contract = (JsonObjectContract)settings.ContractResolver.ResolveContract(target.GetType());
            foreach (JsonProperty p in contract.Properties)
            {
                if (root.TryGetValue(p.PropertyName, out JToken token))
                {
                    p.ValueProvider.SetValue(target, token.ToObject(p.PropertyType, serializer));
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private sealed partial class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken.Load(reader);
                return null;
            }
        }

        private sealed partial class EngineContractResolver : DefaultContractResolver
        {
            private const int MaxDepth = 10;

            internal static object CreateInstance(Type type)
            {
                if (type.IsValueType)
                {
                    return Activator.CreateInstance(type);
                }
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
            }

            private static bool IsEngineObjectInternal(Type declaringType)
            {
                return typeof(Object).IsAssignableFrom(declaringType) && declaringType.Assembly == typeof(Object).Assembly;
            }

            internal static bool IsSerializableClass(Type t)
            {
                return t.Assembly != typeof(object).Assembly && !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
            }

            private static bool IsSerializableElement(Type t)
            {
                // decimal counts as serializable here, although Unity's serializer does not
                // support decimal fields.
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || typeof(Object).IsAssignableFrom(t))
                {
                    return true;
                }
                if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    return false;
                }
                return IsSerializableClass(t);
            }

            private static bool IsSerializableFieldType(Type t)
            {
                if (t.IsArray)
                {
                    return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsSerializableElement(t.GetGenericArguments()[0]);
                }
                return IsSerializableElement(t);
            }

            private static bool IsSerializedField(FieldInfo f)
            {
                if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized || IsEngineObjectInternal(f.DeclaringType))
                {
                    return false;
                }
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                {
                    return false;
                }
                return IsSerializableFieldType(f.FieldType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.DefaultCreator = () => CreateInstance(objectType);
                contract.DefaultCreatorNonPublic = false;
                contract.OverrideCreator = null;
                contract.CreatorParameters.Clear();
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.Assembly == typeof(object).Assembly || objectType.IsPrimitive || objectType.IsEnum || objectType.IsArray || typeof(IEnumerable).IsAssignableFrom(objectType) || typeof(Object).IsAssignableFrom(objectType))
                {
                    return base.CreateContract(objectType);
                }
                return CreateObjectContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsSerializedField(f) && names.Add(f.Name))
                        {
                            members.Add(f);
                        }
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                var field = (FieldInfo)member;
                p.PropertyName = field.Name;
                p.Readable = true;
                p.Writable = true;
                p.Ignored = false;
                p.ValueProvider = new FieldProvider(field);
                return p;
            }
        }

        private sealed partial class FieldProvider : IValueProvider
        {
            private readonly FieldInfo field;

            public FieldProvider(FieldInfo field)
            {
                this.field = field;
            }

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (value != null)
                {
                    return value;
                }
                Type t = field.FieldType;
                if (t == typeof(string))
                {
                    return "";
                }
                if (t.IsArray)
                {
                    return Array.CreateInstance(t.GetElementType(), 0);
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return Activator.CreateInstance(t);
                }
                if (EngineContractResolver.IsSerializableClass(t) && !IsCyclic(t))
                {
                    return EngineContractResolver.CreateInstance(t);
                }
                return null;
            }

            private static bool IsCyclic(Type t)
            {
                return t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => f.FieldType == t);
            }

            public void SetValue(object target, object value)
            {
                field.SetValue(target, value);
            }
        }
    }
}
