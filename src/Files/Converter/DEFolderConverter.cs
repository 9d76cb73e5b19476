namespace Files.Converter {
using System;
using System.Collections.Generic;
using System.Linq;
using Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DEFolderConverter : JsonConverter<DEFolder>
{
    public override void WriteJson(JsonWriter writer, DEFolder value, JsonSerializer serializer)
    {
        // Only reading is supported, so serializing a DEFolder with this converter always throws.
        throw new NotSupportedException();
    }

    public override DEFolder ReadJson(JsonReader reader, Type objectType, DEFolder existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Check if the token is not an object
        if (reader.TokenType != JsonToken.StartObject)
        {
            return null;
        }

        var jsonObject = JObject.Load(reader);
        var displayName = (string) (jsonObject["displayName"] ?? "");
        var displayNameLocKey = (string) (jsonObject["displayNameLocKey"] ?? "");
        // Matching ignores case. A missing key falls back to Open, but an unrecognised string
        // leaves the enum's default value, which need not be Open.
        Enum.TryParse((string)(jsonObject["state"] ?? nameof(FolderState.Open)), true, out FolderState folderState);
        var passwordToken = jsonObject["password"];
        var overridePwdDialogTextLocKey = (string)(jsonObject["overridePwdDialogTextLocKey"] ?? "");
        var isSecurityQuestion = (bool) (jsonObject["isSecurityQuestion"] ?? false);
        var isPasswordLocKey = (bool) (jsonObject["isPasswordLocKey"] ?? false);
        
        // Same rule as state: an unknown string gives the enum's default, not Alphanumeric.
        Enum.TryParse((string)(jsonObject["passwordType"] ?? nameof(FolderPasswordType.Alphanumeric)), true, out FolderPasswordType passwordType);
        
        // A string or an array is accepted. A missing or null password becomes one empty string,
        // so the list is never empty.
        var password = new List<string>();
        
        // Ensure password handles both single strings and lists
        if (passwordToken is JArray passwordArray)
        {
            // If the token is a JArray, assign it directly to the password list
            password.AddRange(passwordArray.Select(jToken => (string)jToken ?? ""));
        }
        else
        {
            // Otherwise, assume it's a single value and add it to the list
            password.Add((passwordToken != null ? (string)passwordToken : null) ?? "");
        }
        
        return new DEFolder(displayName, password, folderState, passwordType, overridePwdDialogTextLocKey,isSecurityQuestion, displayNameLocKey, isPasswordLocKey);
    }
}
}
