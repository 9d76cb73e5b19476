/*
 * Reads a DEMall from JSON, building it from the startingScene name parsed into a DEScene; writing
 * throws NotSupportedException.
 */
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OS;
using System;

namespace Files.Converter
{
	public class DENextRoomsConverter : JsonConverter<DEMall>
	{
		public override void WriteJson(JsonWriter writer, DEMall value, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}

		public override DEMall ReadJson(JsonReader reader, Type objectType, DEMall? existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.StartObject)
			{
				// A missing startingScene parses "NextRoomHallway", and case-sensitive Enum.Parse
				// throws on a name that matches no DEScene member.
				return new DEMall(Enum.Parse<DEScene>((JObject.Load(reader)["startingScene"] ?? (JToken)"NextRoomHallway").Value<string>()));
			}
			return null;
		}
	}
}
