using UnityEngine;
using System.Collections.Generic;

namespace Localization
{
    [CreateAssetMenu(fileName = "TypewriterLocaleConfig", menuName = "Config/Typewriter Locale Config")]
    public class TypewriterLocaleConfig : ScriptableObject
    {
        [SerializeField] private List<LocaleSpeedEntry> localeSpeedEntries = new List<LocaleSpeedEntry>();
        private const float DefaultMultiplier = 1.0f;
        
        /// <summary>
        /// Get the delay multiplier for a given locale code. 
        /// Values > 1 make text display more slowly, < 1 makes it faster.
        /// </summary>
        public float GetMultiplierForLocale(string localeCode)
        {
            // This is a linear scan where the first case-insensitive match wins, so any later
            // entry with the same code is ignored.
            foreach (var entry in localeSpeedEntries)
            {
                if (string.Equals(entry.localeCode, localeCode, System.StringComparison.OrdinalIgnoreCase))
                {
                    return entry.charDelayMultiplier;
                }
            }
            // Unlisted codes fall back to 1, which keeps the typewriter's original delay.
            return DefaultMultiplier;
        }
    }
}
