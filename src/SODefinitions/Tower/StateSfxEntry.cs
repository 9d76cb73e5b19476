/*
 * Serializable pair linking a stateID string to a DEActionSFX sound, set in the inspector.
 */
using System;
using Audio;

namespace SODefinitions.Tower
{
    [Serializable]
    public struct StateSfxEntry
    {
        public string stateID;
        public DEActionSFX sfx;
    }
}
