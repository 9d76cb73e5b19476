/*
 * Converts a nested map of user to chapter to string-keyed values into JSON and back. On write,
 * each user and chapter enum key becomes its ToString name, and each innermost dictionary goes
 * through a shared DEDictionaryConverter into an in-memory JObject. On read, the property names
 * are parsed back with Enum.TryParse, and each chapter object is handed to the same converter
 * through its own token reader. Unparseable names are skipped rather than rejected, so the result
 * can hold fewer entries than the JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Progress;
using UnityEngine;

namespace Files.Converter
{
    public class DEChapterPersistenceConverter : JsonConverter
    {
        
        /// <summary>
        /// One static instance serves every converter of this type and both directions, so it is
        /// called with a JTokenWriter or a JToken reader rather than the outer stream.
        /// </summary>
        private static readonly DEDictionaryConverter dictionaryConverter =  new DEDictionaryConverter();
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast throws InvalidCastException for any other type, and CanConvert admits only
            // this exact dictionary type.
            var persistenceData = (Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>>)value;
            
            var root = new JObject();
            
            // Create a copy of the keys to prevent concurrent modification
            var userKeys = new List<KeyValuePair<DEUser, Dictionary<DEChapter, Dictionary<string, object>>>>(persistenceData);
            // The loops run over list snapshots, so they do not enumerate the dictionaries
            // themselves.
            foreach (var userPair in userKeys)
            {
                // Enum ToString gives the property name that ReadJson parses back; a user value
                // named Alpha is written as "Alpha".
                string userKey = userPair.Key.ToString();
                var userObject = new JObject();
                
                // Create a copy of the chapter keys to prevent concurrent modification
                var chapterKeys = new List<KeyValuePair<DEChapter, Dictionary<string, object>>>(userPair.Value);
                foreach (var chapterPair in chapterKeys)
                {
                    string chapterKey = chapterPair.Key.ToString();
                    
                    // Write the dictionary using our custom converter
                    var chapterWriter = new JTokenWriter();
                    // Writing into a token writer keeps the chapter's JSON as a tree that can be
                    // attached under its chapter name, instead of streaming it to the outer
                    // writer.
                    dictionaryConverter.WriteJson(chapterWriter, chapterPair.Value, serializer);
                    
                    // If the inner converter writes a token that is not an object, this cast
                    // throws.
                    var dictObject = (JObject)chapterWriter.Token;
                    userObject[chapterKey] = dictObject;
                }
                
                root[userKey] = userObject;
            }
            
            // The whole tree is built in memory and written in a single call.
            root.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives an empty dictionary rather than null.
            if (reader.TokenType == JsonToken.Null)
            {
                return new Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>>();
            }
            
            // JObject.Load throws if the current token does not start an object.
            var root = JObject.Load(reader);
            var result = new Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>>();
            
            foreach (var userProperty in root.Properties())
            {
                // Enum.TryParse also accepts numeric names, so "1" becomes the value 1 even when
                // no member has that value; any other name that fails to parse drops that user and
                // all its chapters.
                if (Enum.TryParse<DEUser>(userProperty.Name, out var userEnum))
                {
                    var userDict = new Dictionary<DEChapter, Dictionary<string, object>>();
                    // The cast throws if a user's value is not a JSON object.
                    var userObject = (JObject)userProperty.Value;
                    
                    foreach (var chapterProperty in userObject.Properties())
                    {
                        if (Enum.TryParse<DEChapter>(chapterProperty.Name, out var chapterEnum))
                        {
                            // A separate reader per chapter limits the inner converter to that
                            // chapter's subtree.
                            var chapterReader = chapterProperty.Value.CreateReader();
                            var dictValue = (Dictionary<string, object>)dictionaryConverter.ReadJson(
                                chapterReader, 
                                typeof(Dictionary<string, object>), 
                                null, 
                                serializer);
                            // Indexer assignment lets a later duplicate, such as "1" and the
                            // member named for 1, overwrite the earlier one without throwing.
                            userDict[chapterEnum] = dictValue;
                        }
                    }
                    
                    result[userEnum] = userDict;
                }
            }

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dictionary<DEUser, Dictionary<DEChapter, Dictionary<string, object>>>);
        }
    }
}
