/*
 * Reads and writes DEStoryteller objects as JSON by hand. WriteJson emits each field under a fixed
 * property name plus a maskedLabels array, and ReadJson pulls the same names back out of a loaded
 * JObject, substituting empty strings, zero, false or an empty list for anything absent. Because
 * both sides share the property names, the serializer can rely on this converter for DEStoryteller
 * in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Files.Converter {
    public class DEStoryTellerConverter : JsonConverter<DEStoryteller> {
        public override void WriteJson(JsonWriter writer, DEStoryteller value, JsonSerializer serializer) {
            writer.WriteStartObject();

            // A null value is written as an empty object {} rather than JSON null, and reading {}
            // back gives a DEStoryteller with empty strings, zero sizes, false and no labels, not
            // null.
            if (value != null) {
                writer.WritePropertyName("setting");
                writer.WriteValue(value.setting);

                writer.WritePropertyName("textLocKey");
                writer.WriteValue(value.textLocKey);
                
                writer.WritePropertyName("text");
                writer.WriteValue(value.text);
                
                writer.WritePropertyName("textColor");
                writer.WriteValue(value.textColor);

                writer.WritePropertyName("customWidth");
                writer.WriteValue(value.customWidth);

                writer.WritePropertyName("customHeight");
                writer.WriteValue(value.customHeight);
                
                writer.WritePropertyName("redMaskedImagePath");
                writer.WriteValue(value.redMaskedImagePath);
                
                writer.WritePropertyName("yellowMaskedImagePath");
                writer.WriteValue(value.yellowMaskedImagePath);
                
                writer.WritePropertyName("blueMaskedImagePath");
                writer.WriteValue(value.blueMaskedImagePath);

                writer.WritePropertyName("disableResize");
                writer.WriteValue(value.disableResize);
                
                writer.WritePropertyName("maskedLabels");
                // maskedLabels is always written as an array, so a null list becomes [] and reads
                // back as an empty list. Each label goes through the serializer, so its configured
                // settings and converters apply.
                writer.WriteStartArray();
                if (value.maskedLabels != null) {
                    foreach (DEColorLensMaskedLabel ml in value.maskedLabels) {
                        serializer.Serialize(writer, ml);
                    }
                }
                writer.WriteEndArray();
            }
            
            writer.WriteEndObject();
        }

        public override DEStoryteller? ReadJson(JsonReader reader, System.Type objectType, DEStoryteller? existingValue, bool hasExistingValue,
            JsonSerializer serializer) {
            // Only a JSON object is parsed; any other token, such as JSON null, yields null.
            if (reader.TokenType == JsonToken.StartObject) {
                JObject jsonObject = JObject.Load(reader);
                // A missing key falls back to an empty-string token, so the result is "" rather
                // than null.
                string setting = (jsonObject["setting"] ?? "").Value<string>();
                string textLocKey = (jsonObject["textLocKey"] ?? "").Value<string>();
                string text = (jsonObject["text"] ?? "").Value<string>();
                string textColor = (jsonObject["textColor"] ?? "").Value<string>();
                // A missing size reads as 0; for example, an object holding only customWidth 300
                // gives width 300 and height 0.
                float customWidth = jsonObject["customWidth"]?.Value<float>() ?? 0;
                float customHeight = jsonObject["customHeight"]?.Value<float>() ?? 0;
                
                string redMaskedImagePath = (jsonObject["redMaskedImagePath"] ?? "").Value<string>();
                string blueMaskedImagePath = (jsonObject["blueMaskedImagePath"] ?? "").Value<string>();
                string yellowMaskedImagePath = (jsonObject["yellowMaskedImagePath"] ?? "").Value<string>();
                
                // Anything other than an array, including a missing key or JSON null, leaves
                // labels empty, so the constructor always receives a list.
                JToken? maskedLabelsToken = jsonObject["maskedLabels"];
                List<DEColorLensMaskedLabel> labels = new List<DEColorLensMaskedLabel>();
                if (maskedLabelsToken is JArray jArray) {
                    // Each label gets the same per-field defaults: "" for missing text, format or
                    // filter, and 0 for missing size or offsets.
                    labels.AddRange(jArray.Select(jToken => new DEColorLensMaskedLabel() {
                        text = (jToken["text"] ?? "").Value<string>(),
                        format = (jToken["format"] ?? "").Value<string>(),
                        filter = (jToken["filter"] ?? "").Value<string>(),
                        
                        w = jToken["w"]?.Value<float>() ?? 0,
                        h = jToken["h"]?.Value<float>() ?? 0,
                        offsetX = jToken["offsetX"]?.Value<float>() ?? 0,
                        offsetY = jToken["offsetY"]?.Value<float>() ?? 0,
                    }));
                }

                // Passes the image paths as red, yellow, blue, the order WriteJson writes them
                // rather than the order they are read above; disableResize defaults to false when
                // absent.
                return new DEStoryteller(setting, textLocKey, text, textColor, customWidth, customHeight, redMaskedImagePath, yellowMaskedImagePath,
                             blueMaskedImagePath, labels, jsonObject["disableResize"]?.Value<bool>() ?? false);
            }

            return null;
        }
    }
}
