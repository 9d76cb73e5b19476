/*
 * Serializable pairing of a locale code with a character-delay multiplier.
 */
using System;

namespace Localization
{
    [Serializable]
    public struct LocaleSpeedEntry
    {
        public string localeCode;
        public float charDelayMultiplier;
    }
}
