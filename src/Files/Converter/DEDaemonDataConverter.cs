/*
 * Turns a string-keyed dictionary of arbitrary values into a flat JSON object, passing each value
 * through the serializer, and reads it back by loading the object and converting each property
 * value to object.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using Progress;
using SODefinitions;
using UnityEngine;
using Utils;
using Newtonsoft.Json.Linq;
using Debug = UnityEngine.Debug;

namespace Files.Converter
{
    public class DEDaemonDataConverter: JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var dict = (Dictionary<string, object>)value;
        
            writer.WriteStartObject();
            foreach (var kv in dict)
            {
                writer.WritePropertyName(kv.Key);
                serializer.Serialize(writer, kv.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var dict = new Dictionary<string, object>();
        
            var root = JObject.Load(reader);
            foreach (var prop in root.Properties())
            {
                // With target type object, Newtonsoft returns nested objects and arrays as JObject
                // and JArray, and integers as long. A value written as an int therefore comes back
                // as a long.
                dict[prop.Name] = prop.Value.ToObject<object>(serializer);
            }

            return dict;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<string, object>);
        }
    }
}
