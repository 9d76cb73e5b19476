/*
 * Stores user settings as string key-value pairs, starting from an empty dictionary.
 */
using System.Collections.Generic;

namespace Models
{
    public class DEUserSettings
    {
        public Dictionary<string, string> settings;

        public DEUserSettings()
        {
            settings = new Dictionary<string, string>();
        }
    }
}
