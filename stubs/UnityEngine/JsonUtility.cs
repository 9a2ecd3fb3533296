// Stand-in for Unity's JsonUtility, not the engine: Unity's field rules, the JSON work handed to System.Text.Json.
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Compact = Options(false);
        static readonly JsonSerializerOptions Pretty = Options(true);

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Compact);
        }

        /// <summary>
        /// This stub accepts any type; Unity's FromJson throws for MonoBehaviour and
        /// ScriptableObject types, which need FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, Compact);

        static JsonSerializerOptions Options(bool indented)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(SerializedFieldsOnly);
            var options = new JsonSerializerOptions { WriteIndented = indented, IndentSize = 4, TypeInfoResolver = resolver };
            options.Converters.Add(new ObjectReferenceConverter());
            return options;
        }

        /// <summary>Public and [SerializeField] fields only, as Unity serializes them; no properties.</summary>
        static void SerializedFieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            info.Properties.Clear();
            info.CreateObject ??= () => Activator.CreateInstance(info.Type, true);
            foreach (var f in Serialization.SerializedFields(info.Type))
            {
                var p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                p.Get = f.GetValue;
                p.Set = f.SetValue;
                info.Properties.Add(p);
            }
        }

        /// <summary>An engine object (a Sprite, say) is written as its instance id, not expanded, and read back as null.</summary>
        sealed class ObjectReferenceConverter : JsonConverter<Object>
        {
            public override bool CanConvert(Type typeToConvert) => typeof(Object).IsAssignableFrom(typeToConvert);

            public override Object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                reader.Skip();
                return null;
            }

            public override void Write(Utf8JsonWriter writer, Object value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", (object)value == null ? 0 : value.GetInstanceID());
                writer.WriteEndObject();
            }
        }
    }
}
