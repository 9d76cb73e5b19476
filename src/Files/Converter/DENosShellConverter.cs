/*
 * Reads a DENosShell from JSON, taking a startup command and a no-close flag; writing throws
 * NotSupportedException.
 */
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OS;
using System;

namespace Files.Converter
{
	public class DENosShellConverter : JsonConverter<DENosShell>
	{
		public override void WriteJson(JsonWriter writer, DENosShell value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override DENosShell ReadJson(JsonReader reader, Type objectType, DENosShell? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.StartObject)
			{
				JObject jObject = JObject.Load(reader);
				// Keys are matched ignoring case, so "StartupCommand" and "startupcommand" both
				// work. A missing command defaults to "bootcopy".
				string startupCommand = (jObject.GetValue("startupCommand", StringComparison.OrdinalIgnoreCase) ?? (JToken)"bootcopy").Value<string>();
				// The fallback is the string "false", which Value<bool>() converts to false, and a
				// JSON string such as "true" is converted the same way.
				bool noCloseMode = (jObject.GetValue("noCloseMode", StringComparison.OrdinalIgnoreCase) ?? (JToken)"false").Value<bool>();
				return new DENosShell(startupCommand, noCloseMode);
			}
			return null;
		}
	}
}
