/*
 * Serializable records that pair a DEOptionLevel with a display string and a float value, one
 * struct for chromatic aberration and one for scanline strength. Two mappings count as equal
 * whenever their levels match, whatever their text or value.
 */
using System;
using UnityEngine;

namespace Settings
{
    [Serializable]
    public struct DEChromaticAberrationMapping : IEquatable<DEChromaticAberrationMapping>
    {
        public DEOptionLevel level;
        public string displayString;
        public float value;

        /// <summary>
        /// Only level is compared, so List lookups such as IndexOf or Contains find a mapping by
        /// its level alone.
        /// </summary>
        public bool Equals(DEChromaticAberrationMapping other)
        {
            return level == other.level;
        }

        public override bool Equals(object obj)
        {
            return obj is DEChromaticAberrationMapping other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine((int)level, displayString, value);
        }
    }


    [Serializable]
    public struct DEScanlineStrengthMapping : IEquatable<DEScanlineStrengthMapping>
    {
        public DEOptionLevel level;
        public string displayString;
        public float value;

        /// <summary>
        /// Equality works as in the chromatic aberration mapping: the level alone decides.
        /// </summary>
        public bool Equals(DEScanlineStrengthMapping other)
        {
            return level == other.level;
        }

        public override bool Equals(object obj)
        {
            return obj is DEScanlineStrengthMapping other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine((int)level, displayString, value);
        }
    }
}
