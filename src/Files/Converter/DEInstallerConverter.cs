/*
 * Reads a DEInstaller from JSON by parsing its softwareInstallType name into a DESoftwareType;
 * writing is not supported and throws.
 */
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OS;
using Program;
using System;

namespace Files.Converter
{
	public class DEInstallerConverter : JsonConverter<DEInstaller>
	{
		public override void WriteJson(JsonWriter writer, DEInstaller value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override DEInstaller ReadJson(JsonReader reader, Type objectType, DEInstaller? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.StartObject)
			{
				JObject jObject = JObject.Load(reader);
				// Enum.Parse is case-sensitive and throws for an unknown name; a missing key
				// parses "Unknown".
				DESoftwareType type = Enum.Parse<DESoftwareType>((jObject["softwareInstallType"] ?? (JToken)"Unknown").Value<string>());
				return new DEInstaller(type);
			}
			return default(DEInstaller);
		}
	}
}
