/*
 * Links a theme id to its DETheme asset; FormerlySerializedAs keeps data saved under old field
 * names loading.
 */
using System;
using UnityEngine.Serialization;

namespace OS
{
    [Serializable]
    public struct DEThemeMetadata
    {
        [FormerlySerializedAs("themeId")]
        public DEThemeId themeIdId;
        [FormerlySerializedAs("ThemeScriptableObject")]
        public SODefinitions.Themes.DETheme deThemeScriptableObject;
    }
}
