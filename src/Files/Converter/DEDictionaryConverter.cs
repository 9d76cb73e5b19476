/*
 * Converts a Dictionary<string, object> to and from a JSON object, writing beside most non-null
 * values a sibling property named key + "_type" that records the value's runtime type. WriteJson
 * tags enums and other objects with their assembly-qualified name, and tags HashSet, List and
 * string-keyed Dictionary values with a short generic spelling; primitives, strings and decimals
 * go untagged. ReadJson skips the tag properties, resolves each tag through FindType, keeps it
 * only if IsStoredType accepts it, and converts the value into that type. Untagged or rejected
 * values fall back to ConvertJTokenToPrimitive. FindType fills an assembly cache on this instance
 * the first time it reaches its final lookup step.
 */
namespace Files.Converter {
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sirenix.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class DEDictionaryConverter : JsonConverter
{
    // Cache for all assemblies to avoid repeated calls to AppDomain.CurrentDomain.GetAssemblies()
    private Assembly[] cachedAssemblies;

    /// <summary>
    /// Maps C# keyword spellings to full CLR names so FindType can resolve "string" in tags such as
    /// "Dictionary&lt;string, System.Int32&gt;", which Type.GetType alone cannot.
    /// </summary>
    private readonly Dictionary<string, string> aliasToSystemType = new Dictionary<string, string>
    {
        { "bool", typeof(bool).FullName },
        { "byte", typeof(byte).FullName },
        { "sbyte", typeof(sbyte).FullName },
        { "char", typeof(char).FullName },
        { "decimal", typeof(decimal).FullName },
        { "double", typeof(double).FullName },
        { "float", typeof(float).FullName },
        { "int", typeof(int).FullName },
        { "uint", typeof(uint).FullName },
        { "long", typeof(long).FullName },
        { "ulong", typeof(ulong).FullName },
        { "short", typeof(short).FullName },
        { "ushort", typeof(ushort).FullName },
        { "string", typeof(string).FullName},
    };

    // Specify that this converter can handle Dictionary<string, object>
    public override bool CanConvert(Type objectType) {
        // Only the exact closed type matches, so subclasses or other dictionary shapes are left to
        // the serializer's default handling.
        return objectType == typeof(Dictionary<string, object>);
    }

    // Write method for Dictionary<string, object>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        Dictionary<string, object> dictionary = (Dictionary<string, object>)value;
        JObject jsonObject = new JObject();

        // Iterating a list copy means changes to the dictionary made during serialization cannot
        // break the enumeration, which a live Dictionary enumerator would reject.
        var entriesSnapshot = new List<KeyValuePair<string, object>>(dictionary);
        foreach (var kvp in entriesSnapshot) {
            var val = kvp.Value;
            // Null values are dropped entirely, so after a round trip the key is absent rather
            // than mapped to null.
            if (val == null) {
                continue;
            }
            
            Type valueType = val.GetType();
            // Generic values other than HashSet<T>, List<T> and Dictionary<string, T> match no
            // branch here and are not written at all.
            if (valueType.IsGenericType) 
            {
                Type genericTypeDefinition = valueType.GetGenericTypeDefinition();
                Type[] genericArguments = valueType.GetGenericArguments();
        
                if (genericTypeDefinition == typeof(HashSet<>)) 
                {
                    jsonObject[kvp.Key] = JArray.FromObject(val, serializer);
                    // The element type uses FullName, e.g. a HashSet<int> is tagged
                    // "HashSet<System.Int32>", which FindType rebuilds through its generic-parsing
                    // path.
                    jsonObject[kvp.Key+"_type"] = $"HashSet<{genericArguments[0].FullName}>";
                }
                else if (genericTypeDefinition == typeof(List<>)) 
                {
                    jsonObject[kvp.Key] = JArray.FromObject(val, serializer);
                    jsonObject[kvp.Key+"_type"] = $"List<{genericArguments[0].FullName}>";
                }
                else if (genericTypeDefinition == typeof(Dictionary<,>) && genericArguments[0] == typeof(string))
                {
                    jsonObject[kvp.Key] = JObject.FromObject(val, serializer);
                    // The space after the comma matters: FindType skips exactly one character
                    // after the comma when it extracts the value argument.
                    jsonObject[kvp.Key+"_type"] = $"Dictionary<string, {genericArguments[1].FullName}>";
                }
                
            }
            else if (valueType.IsEnum) 
            {
                // Enums are stored by name, and ReadJson turns that name back into a value with
                // Enum.Parse.
                jsonObject[kvp.Key] = val.ToString();
                jsonObject[kvp.Key+"_type"] = valueType.AssemblyQualifiedName;
            }
            else if (IsPrimitiveOrString(valueType)) 
            {
                // No tag is written here; ReadJson therefore restores these through
                // ConvertJTokenToPrimitive, so a long or float comes back as int or double.
                jsonObject[kvp.Key] = JToken.FromObject(val, serializer);
            }
            else 
            {
                jsonObject[kvp.Key] = JToken.FromObject(val, serializer);
                jsonObject[kvp.Key+"_type"] = valueType.AssemblyQualifiedName;
            }
        }
        jsonObject.WriteTo(writer);
    }
    
    private bool IsPrimitiveOrString(Type type) 
    {
        // Decimal is not a CLR primitive, so it is listed explicitly to keep it untagged.
        return type.IsPrimitive || type == typeof(string) || type == typeof(decimal);
    }

    // Only the kinds of value WriteJson tags are read back: enums, the game's own types,
    // and the HashSet, List and Dictionary of those or of primitives and strings
    private bool IsStoredType(Type type) 
    {
        // A generic type passes only if every type argument is a primitive, string, decimal or
        // itself passes, checked recursively; the generic definition itself is not checked here.
        if (type.IsGenericType) {
            return type.GetGenericArguments().All(argument => IsPrimitiveOrString(argument) || IsStoredType(argument));
        }
        // The assembly check limits non-generic tags to types defined alongside this converter.
        return type.IsEnum || type.Assembly == typeof(DEDictionaryConverter).Assembly;
    }
    
    // Read method for Dictionary<string, object>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) 
    {
        JObject jsonObject = JObject.Load(reader);
        var dictionary = new Dictionary<string, object>();

        // Iterate over each property in the JObject
        foreach (var property in jsonObject.Properties()) 
        {
            // Skip properties that denote the type
            if (property.Name.EndsWith("_type")) {
                // A real entry whose key ends in "_type" is skipped as well, so it does not
                // survive a round trip.
                continue;
            }

            string propertyType = jsonObject[property.Name + "_type"]?.ToString();
            Type convertedType = null;
            if (!string.IsNullOrEmpty(propertyType)) 
            {
                convertedType = FindType(propertyType);
                // A tag that resolves to a type outside the allowed set is discarded, and the
                // value is then read as a plain token.
                if (convertedType != null && !IsStoredType(convertedType)) {
                    convertedType = null;
                }
            }

            if (convertedType != null) 
            {
                if (convertedType.IsEnum) 
                {
                    // Enum.Parse accepts the name written by ToString, including comma-joined flag
                    // names.
                    dictionary[property.Name] = Enum.Parse(convertedType, property.Value.ToString());
                } 
                else if (convertedType.IsGenericType) 
                {
                    Type genericTypeDefinition = convertedType.GetGenericTypeDefinition();
                    Type[] genericArguments = convertedType.GetGenericArguments();

                    // Deserialize HashSet<T>
                    if (genericTypeDefinition == typeof(HashSet<>)) 
                    {
                        // An allowed generic type that is not HashSet, List or string-keyed
                        // Dictionary matches none of these branches, leaving its key out of the
                        // result.
                        Type hashSetType = typeof(HashSet<>).MakeGenericType(genericArguments[0]);
                        dictionary[property.Name] = property.Value.ToObject(hashSetType, serializer);
                    }
                    // Deserialize List<T>
                    else if (genericTypeDefinition == typeof(List<>)) 
                    {
                        Type listType = typeof(List<>).MakeGenericType(genericArguments[0]);
                        dictionary[property.Name] = property.Value.ToObject(listType, serializer);
                    }
                    // Deserialize Dictionary<string, T>
                    else if (genericTypeDefinition == typeof(Dictionary<,>) && genericArguments[0] == typeof(string)) 
                    {
                        Type dictType = typeof(Dictionary<,>).MakeGenericType(typeof(string), genericArguments[1]);
                        dictionary[property.Name] = property.Value.ToObject(dictType, serializer);
                    }
                } 
                else 
                {
                    // Non-generic, non-enum tagged values are deserialized directly into the
                    // resolved type with the caller's serializer settings.
                    dictionary[property.Name] = property.Value.ToObject(convertedType, serializer);
                }
            } 
            else 
            {
                // Fallback for primitive types or unknown types
                dictionary[property.Name] = ConvertJTokenToPrimitive(property.Value);
            }
        }
        return dictionary;
    }

    private object ConvertJTokenToPrimitive(JToken token) 
    {
        switch (token.Type) 
        {
            case JTokenType.Integer:
                // Every JSON integer is read back as int, whatever its original width.
                return token.Value<int>();
            case JTokenType.Float:
                return token.Value<double>();
            case JTokenType.String:
                return token.Value<string>();
            case JTokenType.Boolean:
                return token.Value<bool>();
            // Date tokens only appear when the reader is configured to parse dates; otherwise
            // dates arrive as strings.
            case JTokenType.Date:
                return token.Value<DateTime>();
            case JTokenType.Null:
                return null;
            default:
                // Objects, arrays and other token kinds are handed to ToObject<object>() unchanged
                // in shape.
                return token.ToObject<object>();
        }
    }

    private Type FindType(string typeName) 
    {
        // First, try to get the type directly (full type name like "System.Int32")
        Type type = Type.GetType(typeName);
        // The next attempt is skipped when the name already contains a comma, since an
        // assembly-qualified name needs no assembly appended.
        if (type != null) {
            return type;
        }
        
        // If not found, try to look it up in the project's Assembly-CSharp
        type = typeName.Contains(',') ? null : Type.GetType($"{typeName}, Assembly-CSharp");
        if (type != null) {
            return type;
        }
        
        // Try alias lookup
        if (aliasToSystemType.TryGetValue(typeName, out string systemType)) 
        {
            // Worked case: "string" fails both Type.GetType attempts, maps here to
            // "System.String", and resolves.
            type = Type.GetType(systemType);
            if (type != null) {
                return type;
            }
        }

        // Attempt to parse generic types
        if (typeName.Contains("<") && typeName.Contains(">")) 
        {
            // LastIndexOf lets a single argument keep its own angle brackets, e.g.
            // "List<HashSet<X>>" yields the argument "HashSet<X>".
            int startIndex = typeName.IndexOf("<", StringComparison.Ordinal) + 1;
            int endIndex = typeName.LastIndexOf(">", StringComparison.Ordinal);

            // Extract generic type base and arguments
            string genericTypeBase = typeName.Substring(0, startIndex - 1);
            Type genericTypeDef = FindGenericTypeDefinition(genericTypeBase);
            if (genericTypeDef == null) {
                return null;
            }

            // Extract and resolve generic arguments
            if (genericTypeBase == "Dictionary") 
            {
                // For Dictionary<TKey, TValue>, expect two arguments
                int keyEndIndex = typeName.IndexOf(",", StringComparison.Ordinal) + 1;
                // For "Dictionary<string, System.Int32>": startIndex is 11 and the comma is at 17,
                // so keyEndIndex is 18 and the key is Substring(11, 6) = "string".
                string keyArg = typeName.Substring(startIndex, keyEndIndex - startIndex - 1);
                // Continuing the example: endIndex is 31, so the value is Substring(19, 12) =
                // "System.Int32", skipping the space after the comma.
                string valueArg = typeName.Substring(keyEndIndex + 1, endIndex - keyEndIndex - 1);

                // Resolve individual arguments (TKey and TValue)
                Type keyType = FindType(keyArg);
                Type valueType = FindType(valueArg);

                if (keyType == null || valueType == null) {
                    return null;
                }

                // Construct the Dictionary<TKey, TValue> type
                return genericTypeDef.MakeGenericType(keyType, valueType);
            } 
            else 
            {
                // For List<T> or HashSet<T>, expect one argument
                string typeArg = typeName.Substring(startIndex, endIndex - startIndex);
                // The argument is resolved recursively, so any form FindType accepts can appear
                // inside the brackets.
                Type genericArg = FindType(typeArg);

                if (genericArg == null) {
                    return null;
                }
                return genericTypeDef.MakeGenericType(genericArg);
            }
        }

        // Cache assemblies for further type lookups
        if (cachedAssemblies.IsNullOrEmpty())
        {
            // The cache is filled only when empty, so assemblies loaded afterwards are not
            // searched by this instance.
            cachedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
        }

        // Plain namespace-qualified names land here, and the first assembly that defines the name
        // wins.
        foreach (var assembly in cachedAssemblies) 
        {
            type = assembly.GetType(typeName);
            if (type != null) {
                return type;
            }
        }
        return null;
    }
    
    private static Type FindGenericTypeDefinition(string genericTypeName)
    {
        // Only System.Collections.Generic is searched, so only generic collections from that
        // namespace can be rebuilt from a tag.
        var potentialNamespaces = new[] { "System.Collections.Generic" };
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();

        foreach (var assembly in assemblies) 
        {
            foreach (var ns in potentialNamespaces) 
            {
                // Arity 1 is tried before 2 in each assembly; "Dictionary" exists only with two
                // arguments, so it resolves on the second try.
                for (int arity = 1; arity <= 2; arity++) // Handle 1 and 2 type arguments
                {
                    // The backtick suffix is the CLR's metadata name for generic definitions, e.g.
                    // "System.Collections.Generic.List`1".
                    var typeName = $"{ns}.{genericTypeName}`{arity}";
                    var type = assembly.GetType(typeName);
                    if (type != null) {
                        return type;
                    }
                }
            }
        }
        return null;
    }
}
}
