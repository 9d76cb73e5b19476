/*
 * Converts DESketchy objects to and from JSON. WriteJson writes the texture and background paths,
 * the background localized key, the mode name, the copied-texture flag, and the mask and
 * original-texture strings. It then writes the brokenCircuitsColors list as hex strings under
 * cableColors. ReadJson loads the object into a JObject, reads the same names back with null or
 * false for missing keys, parses the colours and calls the DESketchy constructor.
 */
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Program;
using System;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Files.Converter
{
	public class DESketchyConverter : JsonConverter<DESketchy>
	{
		public override void WriteJson(JsonWriter writer, DESketchy? value, JsonSerializer serializer)
		{
			// A null value still produces an empty object, not a JSON null.
			writer.WriteStartObject();
			if (value != null)
			{
				writer.WritePropertyName("texturePath");
				writer.WriteValue(value.texturePath);
				writer.WritePropertyName("backgroundImagePath");
				writer.WriteValue(value.backgroundImagePath);
				writer.WritePropertyName("backgroundImageLocalizedKey");
				writer.WriteValue(value.backgroundImageLocalizedKey);
				writer.WritePropertyName("sketchyMode");
				writer.WriteValue(value.sketchyMode.ToString());
				writer.WritePropertyName("hasCopiedTexture");
				writer.WriteValue(value.hasCopiedTexture);
				writer.WritePropertyName("textureMask");
				writer.WriteValue(value.textureMask);
				writer.WritePropertyName("originalTexture");
				writer.WriteValue(value.originalTexture);
				// The list is brokenCircuitsColors, but it is written under the name cableColors,
				// which is the name ReadJson reads back.
				writer.WritePropertyName("cableColors");
				writer.WriteStartArray();
				if (value.brokenCircuitsColors != null)
				{
					foreach (Color brokenCircuitsColor in value.brokenCircuitsColors)
					{
						serializer.Serialize(writer, brokenCircuitsColor.ColorToHex());
					}
				}
				writer.WriteEndArray();
			}
			writer.WriteEndObject();
		}

		public override DESketchy ReadJson(JsonReader reader, Type objectType, DESketchy? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.StartObject)
			{
				JObject jObject = JObject.Load(reader);
				// A missing string key becomes null here, whereas DEImageConverter substitutes
				// empty strings.
				string texturePath = jObject.TryGetValue("texturePath", out JToken texturePathToken) ? texturePathToken.Value<string>() : null;
				string backgroundImagePath = jObject.TryGetValue("backgroundImagePath", out JToken backgroundImagePathToken) ? backgroundImagePathToken.Value<string>() : null;
				string backgroundImageLocalizedKey = jObject.TryGetValue("backgroundImageLocalizedKey", out JToken backgroundImageLocalizedKeyToken) ? backgroundImageLocalizedKeyToken.Value<string>() : null;
				string textureMask = jObject.TryGetValue("textureMask", out JToken textureMaskToken) ? textureMaskToken.Value<string>() : null;
				string originalTexture = jObject.TryGetValue("originalTexture", out JToken originalTextureToken) ? originalTextureToken.Value<string>() : null;
				// The && short-circuits, so a missing key gives false without the token being
				// read.
				bool hasCopiedTexture = jObject.TryGetValue("hasCopiedTexture", out JToken hasCopiedTextureToken) && hasCopiedTextureToken.Value<bool>();
				// Case is ignored, and an unknown name leaves the enum's default value. A missing
				// key parses "Creative".
				Enum.TryParse<Program.Sketchy.DESketchyMode>((jObject["sketchyMode"] ?? (JToken)"Creative").Value<string>(), true, out Program.Sketchy.DESketchyMode sketchyMode);
				JToken cableColorsToken = jObject["cableColors"];
				List<Color> cableColors = new List<Color>();
				if (cableColorsToken is JArray cableColorsArray)
				{
					foreach (JToken item in cableColorsArray)
					{
						string colorHex = item.Value<string>();
						// Null entries are skipped. An entry that is not valid colour text is
						// still added, holding whatever TryParseHtmlString outputs when it fails.
						if (colorHex != null)
						{
							ColorUtility.TryParseHtmlString(colorHex, out Color cableColor);
							cableColors.Add(cableColor);
						}
					}
				}
				// The third argument is always passed as null, so nothing read from the JSON
				// reaches it.
				return new DESketchy(texturePath, backgroundImagePath, null, textureMask, originalTexture, sketchyMode, cableColors, hasCopiedTexture, backgroundImageLocalizedKey);
			}
			return null;
		}
	}
}
