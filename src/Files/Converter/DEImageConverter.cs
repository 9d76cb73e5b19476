/*
 * Converts DEImage objects to and from JSON with Newtonsoft, writing each field under a fixed
 * property name and reading the same names back with a default for each field. WriteJson writes
 * the scalar fields, writes enums as their names and the subtitle colour through ColorToHex, then
 * writes the collider, interaction and masked-label arrays. It adds the shake properties only when
 * a shake config exists. ReadJson loads the whole object into a JObject, reads each field with a
 * fallback, rebuilds the nested lists by hand and passes everything to the DEImage constructor.
 * The property names in both methods must stay in step for a written image to read back.
 */
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Program;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Files.Converter
{
	public class DEImageConverter : JsonConverter<DEImage>
	{
		public override void WriteJson(JsonWriter writer, DEImage value, JsonSerializer serializer)
		{
			// The object is always opened and closed, so a null DEImage is written as an empty
			// object rather than as a JSON null.
			writer.WriteStartObject();
			if (value != null)
			{
				writer.WritePropertyName("imagePath");
				writer.WriteValue(value.imagePath);
				writer.WritePropertyName("blueMaskedImagePath");
				writer.WriteValue(value.blueMaskedImagePath);
				writer.WritePropertyName("redMaskedImagePath");
				writer.WriteValue(value.redMaskedImagePath);
				writer.WritePropertyName("yellowMaskedImagePath");
				writer.WriteValue(value.yellowMaskedImagePath);
				writer.WritePropertyName("localizedKey");
				writer.WriteValue(value.localizedKey);
				writer.WritePropertyName("blueMaskedLocalizedKey");
				writer.WriteValue(value.blueMaskedLocalizedKey);
				writer.WritePropertyName("redMaskedLocalizedKey");
				writer.WriteValue(value.redMaskedLocalizedKey);
				writer.WritePropertyName("yellowMaskedLocalizedKey");
				writer.WriteValue(value.yellowMaskedLocalizedKey);
				writer.WritePropertyName("alternateImageLocalizedKey");
				writer.WriteValue(value.alternateImageLocalizedKey);
				writer.WritePropertyName("alternateImagePath");
				writer.WriteValue(value.alternateImagePath);
				writer.WritePropertyName("spriteMode");
				// Enums are written by name. ReadJson parses spriteMode ignoring case, so a name
				// that matches no member falls back to the enum's default value.
				writer.WriteValue(value.spriteMode.ToString());
				writer.WritePropertyName("spriteModeIndex");
				writer.WriteValue(value.spriteModeIndex);
				writer.WritePropertyName("subtitleLocKey");
				writer.WriteValue(value.subtitleLocKey);
				writer.WritePropertyName("subtitleContainerColor");
				// The colour is written as text through the ColorToHex extension, and ReadJson
				// parses it back with ColorUtility.TryParseHtmlString.
				writer.WriteValue(value.subtitleContainerColor.ColorToHex());
				writer.WritePropertyName("enable3dCollisionMode");
				writer.WriteValue(value.enable3dCollisionMode);
				writer.WritePropertyName("colliderType");
				writer.WriteValue(value.colliderType.ToString());
				writer.WritePropertyName("colliders");
				// Each array is written even when its list is null, so a reader always finds an
				// array, which may be empty.
				writer.WriteStartArray();
				if (value.colliders != null)
				{
					foreach (DEImageCollider collider in value.colliders)
					{
						serializer.Serialize(writer, collider);
					}
				}
				writer.WriteEndArray();
				writer.WritePropertyName("collidingInteractions");
				writer.WriteStartArray();
				if (value.colliderInteractionsIds != null)
				{
					foreach (string collidingInteraction in value.colliderInteractionsIds)
					{
						serializer.Serialize(writer, collidingInteraction);
					}
				}
				writer.WriteEndArray();
				writer.WritePropertyName("maskedLabels");
				writer.WriteStartArray();
				if (value.maskedLabels != null)
				{
					foreach (DEColorLensMaskedLabel maskedLabel in value.maskedLabels)
					{
						serializer.Serialize(writer, maskedLabel);
					}
				}
				writer.WriteEndArray();
				// The shake properties are written only when a config exists. When it is null they
				// are absent, and ReadJson then treats shakeToAltImage as false.
				DEImageShakeConfig? shakeConfig = value.shakeConfig;
				if (shakeConfig != null)
				{
					writer.WritePropertyName("shakeToAltImage");
					writer.WriteValue(shakeConfig.ShakeToAltImage);
					writer.WritePropertyName("shakeAltImages");
					writer.WriteStartArray();
					if (shakeConfig.ShakeAlternativeImages != null)
					{
						foreach (string shakeAlternativeImage in shakeConfig.ShakeAlternativeImages)
						{
							serializer.Serialize(writer, shakeAlternativeImage);
						}
					}
					writer.WriteEndArray();
					writer.WritePropertyName("shakeHiddenAltImages");
					writer.WriteStartArray();
					if (shakeConfig.ShakeHiddenAltImages != null)
					{
						foreach (string playerOnlyImage in shakeConfig.ShakeHiddenAltImages)
						{
							serializer.Serialize(writer, playerOnlyImage);
						}
					}
					writer.WriteEndArray();
					writer.WritePropertyName("shakeHiddenChannel");
					writer.WriteValue(shakeConfig.ShakeHiddenChannel.ToString());
				}
			}
			writer.WriteEndObject();
		}

		public override DEImage ReadJson(JsonReader reader, Type objectType, DEImage? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			// Any token other than the start of an object, such as a JSON null, yields null.
			if (reader.TokenType == JsonToken.StartObject)
			{
				// Loading into a JObject reads the whole object at once, so fields may appear in
				// any order and missing ones take the ?? defaults below.
				JObject jObject = JObject.Load(reader);
				// A missing imagePath becomes the literal "NOT FOUND", while the other strings
				// default to "". The ?? only covers absent keys: a key present with a JSON null
				// yields a null string.
				string imagePath = (jObject["imagePath"] ?? (JToken)"NOT FOUND").Value<string>();
				string redMaskedImagePath = (jObject["redMaskedImagePath"] ?? (JToken)"").Value<string>();
				string blueMaskedImagePath = (jObject["blueMaskedImagePath"] ?? (JToken)"").Value<string>();
				string yellowMaskedImagePath = (jObject["yellowMaskedImagePath"] ?? (JToken)"").Value<string>();
				string alternateImagePath = (jObject["alternateImagePath"] ?? (JToken)"").Value<string>();
				string subtitleLocKey = (jObject["subtitleLocKey"] ?? (JToken)"").Value<string>();
				string subtitleColorHex = (jObject["subtitleContainerColor"] ?? (JToken)"").Value<string>();
				int spriteModeIndex = (jObject["spriteModeIndex"] ?? (JToken)0).Value<int>();
				bool enable3dCollisionMode = (jObject["enable3dCollisionMode"] ?? (JToken)false).Value<bool>();
				// The boolean result of TryParse is discarded, so an unrecognised name leaves
				// spriteMode at the enum's default value instead of failing.
				Enum.TryParse<DESpriteMode>((jObject["spriteMode"] ?? (JToken)"Single").Value<string>(), true, out DESpriteMode spriteMode);
				string localizedKey = (jObject["localizedKey"] ?? (JToken)"").Value<string>();
				string alternateImageLocalizedKey = (jObject["alternateImageLocalizedKey"] ?? (JToken)"").Value<string>();
				string blueMaskedLocalizedKey = (jObject["blueMaskedLocalizedKey"] ?? (JToken)"").Value<string>();
				string redMaskedLocalizedKey = (jObject["redMaskedLocalizedKey"] ?? (JToken)"").Value<string>();
				string yellowMaskedLocalizedKey = (jObject["yellowMaskedLocalizedKey"] ?? (JToken)"").Value<string>();
				Color subtitleContainerColor;
				// An absent or blank colour falls back to DEImage.DefaultSubtitleContainerColor.
				// Neither parse has its success flag checked.
				if (subtitleColorHex.IsNullOrWhitespace())
				{
					ColorUtility.TryParseHtmlString(DEImage.DefaultSubtitleContainerColor, out subtitleContainerColor);
				}
				else
				{
					ColorUtility.TryParseHtmlString(subtitleColorHex, out subtitleContainerColor);
				}
				// This flag alone decides below whether a DEImageShakeConfig is built.
				bool shakeToAltImage = (jObject["shakeToAltImage"] ?? (JToken)false).Value<bool>();
				JToken shakeAltImagesToken = jObject["shakeAltImages"];
				List<string> shakeAlternativeImages = new List<string>();
				// A missing value, or one that is not an array, leaves the list empty.
				if (shakeAltImagesToken is JArray shakeAltImagesArray)
				{
					foreach (JToken item in shakeAltImagesArray)
					{
						// Null entries are kept as empty strings, so positions in the list are
						// preserved.
						shakeAlternativeImages.Add(item.Value<string>() ?? string.Empty);
					}
				}
				JToken shakeHiddenAltImagesToken = jObject["shakeHiddenAltImages"];
				List<string> shakeHiddenAltImages = new List<string>();
				if (shakeHiddenAltImagesToken is JArray shakeHiddenAltImagesArray)
				{
					foreach (JToken item in shakeHiddenAltImagesArray)
					{
						shakeHiddenAltImages.Add(item.Value<string>() ?? string.Empty);
					}
				}
				// This is parsed like spriteMode: case is ignored, and an unmatched name gives the
				// default ColorLensFilter value.
				Enum.TryParse<Program.ColorLensFilter>((jObject["shakeHiddenChannel"] ?? (JToken)"None").Value<string>(), true, out Program.ColorLensFilter shakeHiddenChannel);
				DEImageShakeConfig shakeConfig = null;
				// With shakeToAltImage false the config stays null even if the image lists held
				// entries. An image written with a config whose ShakeToAltImage is false therefore
				// reads back with no config.
				if (shakeToAltImage)
				{
					shakeConfig = new DEImageShakeConfig(shakeToAltImage, shakeAlternativeImages, shakeHiddenAltImages, shakeHiddenChannel);
				}
				// Unlike the other enums here, colliderType uses case-sensitive Enum.Parse, which
				// throws ArgumentException for a name that matches no member. A missing key parses
				// the name "None".
				DEImageColliderType colliderType = Enum.Parse<DEImageColliderType>((jObject["colliderType"] ?? (JToken)"None").Value<string>());
				JToken collidersToken = jObject["colliders"];
				List<DEImageCollider> colliders = new List<DEImageCollider>();
				if (collidersToken is JArray collidersArray)
				{
					foreach (JToken colliderToken in collidersArray)
					{
						// Each collider is rebuilt field by field from its token, with "" and 0 as
						// defaults, rather than read through the serializer that WriteJson used.
						DEImageCollider collider = default(DEImageCollider);
						string tag = (colliderToken["tag"] ?? (JToken)"").Value<string>();
						float x = (colliderToken["x"] ?? (JToken)0f).Value<float>();
						float y = (colliderToken["y"] ?? (JToken)0f).Value<float>();
						float offsetX = (colliderToken["offsetX"] ?? (JToken)0f).Value<float>();
						float offsetY = (colliderToken["offsetY"] ?? (JToken)0f).Value<float>();
						collider.tag = tag;
						collider.x = x;
						collider.y = y;
						collider.offsetX = offsetX;
						collider.offsetY = offsetY;
						colliders.Add(collider);
					}
				}
				JToken collidingInteractionsToken = jObject["collidingInteractions"];
				List<string> colliderInteractionsIds = new List<string>();
				if (collidingInteractionsToken is JArray collidingInteractionsArray)
				{
					foreach (JToken interactionToken in collidingInteractionsArray)
					{
						string interactionId = interactionToken.Value<string>();
						// Null or empty ids are dropped, so the list can be shorter than the JSON
						// array.
						if (!string.IsNullOrEmpty(interactionId))
						{
							colliderInteractionsIds.Add(interactionId);
						}
					}
				}
				JToken maskedLabelsToken = jObject["maskedLabels"];
				List<DEColorLensMaskedLabel> maskedLabels = new List<DEColorLensMaskedLabel>();
				if (maskedLabelsToken is JArray maskedLabelsArray)
				{
					// AddRange enumerates the Select at once, and each label gets "" or 0 for any
					// missing key. These key names must match what the serializer writes for
					// DEColorLensMaskedLabel in WriteJson.
					maskedLabels.AddRange(maskedLabelsArray.Select((JToken jToken) => new DEColorLensMaskedLabel
					{
						identifier = (jToken["identifier"] ?? (JToken)"").Value<string>(),
						text = (jToken["text"] ?? (JToken)"").Value<string>(),
						localizedText = (jToken["localizedText"] ?? (JToken)"").Value<string>(),
						format = (jToken["format"] ?? (JToken)"").Value<string>(),
						filter = (jToken["filter"] ?? (JToken)"").Value<string>(),
						w = (jToken["w"] ?? (JToken)0f).Value<float>(),
						h = (jToken["h"] ?? (JToken)0f).Value<float>(),
						offsetX = (jToken["offsetX"] ?? (JToken)0f).Value<float>(),
						offsetY = (jToken["offsetY"] ?? (JToken)0f).Value<float>()
					}));
				}
				// The arguments are positional, so their order must match the DEImage constructor.
				// shakeToAltImage and the alternative images are passed directly and also inside
				// shakeConfig.
				return new DEImage(imagePath, redMaskedImagePath, blueMaskedImagePath, yellowMaskedImagePath, alternateImagePath, spriteMode, spriteModeIndex, subtitleLocKey, subtitleContainerColor, shakeToAltImage, shakeAlternativeImages, colliderType, colliders, colliderInteractionsIds, maskedLabels, shakeConfig, enable3dCollisionMode, localizedKey, alternateImageLocalizedKey, blueMaskedLocalizedKey, yellowMaskedLocalizedKey, redMaskedLocalizedKey);
			}
			return null;
		}
	}
}
