/*
 * Reads a DEShortcut from JSON by parsing its shortcutSoftware name into a DESoftwareType; writing
 * is not supported and throws.
 */
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Program;
using System;

namespace Files.Converter
{
	public class DEShortcutConverter : JsonConverter<DEShortcut>
	{
		public override void WriteJson(JsonWriter writer, DEShortcut value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override DEShortcut ReadJson(JsonReader reader, Type objectType, DEShortcut? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.StartObject)
			{
				JObject jObject = JObject.Load(reader);
				// Case-sensitive Enum.Parse throws for an unknown name, and an absent key parses
				// "Unknown".
				DESoftwareType type = Enum.Parse<DESoftwareType>((jObject["shortcutSoftware"] ?? (JToken)"Unknown").Value<string>());
				return new DEShortcut(type);
			}
			return default(DEShortcut);
		}
	}
}
