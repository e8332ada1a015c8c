// Stand-in for OdinSerializer's SerializationUtility: values to JSON bytes and back, through Newtonsoft.Json, with the engine's field rules.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace OdinSerializer
{
    /// <summary>
    /// Only JSON exists here; OdinSerializer's DataFormat also has Binary and Nodes.
    /// </summary>
    public enum DataFormat
    {
        JSON
    }

    public static class SerializationUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineFieldsResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Formatting = Formatting.Indented,
        };

        /// <summary>
        /// The format argument is ignored and the bytes are always Newtonsoft.Json text, unlike
        /// OdinSerializer, whose JSON and binary writers produce their own layouts.
        /// </summary>
        public static byte[] SerializeValue<T>(T value, DataFormat format)
        {
            return new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(value, typeof(T), settings));
        }

        public static T DeserializeValue<T>(byte[] bytes, DataFormat format)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), settings);
        }

        // The engine's rules: instance fields that are public or [SerializeField], not [NonSerialized],
        // readonly or const; no properties; references to engine objects are not written.
        class EngineFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var names = new HashSet<string>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(UnityEngine.SerializeField), true)) continue;
                        if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) continue;
                        if (names.Add(f.Name)) members.Add(f);
                    }
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                JsonContract contract = base.CreateContract(objectType);
                if (typeof(UnityEngine.Object).IsAssignableFrom(objectType)) contract.Converter = new EngineObjectAsNull();
                return contract;
            }
        }

        // An engine object inside a list or array is written as null and read back as null.
        class EngineObjectAsNull : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(UnityEngine.Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteNull();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                reader.Skip();
                return null;
            }
        }
    }
}
