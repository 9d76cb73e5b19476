using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Progress;
using UnityEngine;

namespace Settings
{
    /// <summary>
    /// Interface for all settings to follow.
    /// </summary>
    public interface ISetting
    {
        /// <summary>
        /// DESettingKey enum that identifies the setting.
        /// </summary>
        public DESettingKey SettingKey { get; }

        /// <summary>
        /// Defines whether the setting is static or user-specific.
        /// </summary>
        public DESettingType SettingType { get; }

        /// <summary>
        /// Defines which user the setting applies to.
        /// </summary>
        public DEUser SettingUser { get; }

        /// <summary>
        /// User-facing name for the setting.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// The setting version as of 0.9.0.0. Increment when a user interacts with a setting that needs certain behavior.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// Runtime type of the setting's value, which SetNewSetting receives as a string.
        /// </summary>
        public System.Type GetValueType();

        /// <summary>
        /// Sets this setting to the given value.
        /// </summary>
        /// <param name="newValue">String value of the new setting.</param>
        public UniTask SetNewSetting(string newValue);

        /// <summary>
        /// Returns all the potential setting values as strings.
        /// </summary>
        public List<string> GetValueOptions();

        /// <summary>
        /// Retrieves the index of the currently selected setting value within its value options.
        /// </summary>
        public int GetCurrentOptionIndex();

        /// <summary>
        /// Save this individual setting to disk.
        /// </summary>
        public UniTask Save();

        /// <summary>
        /// Load this individual setting from disk.
        /// </summary>
        public UniTask Load();

        /// <summary>
        /// Delete this individual setting from disk.
        /// </summary>
        public void DeleteSetting()
        {
            // The PlayerPrefs key is the enum member's name. Renaming a DESettingKey member
            // therefore leaves data stored under the old name, and this call would no longer
            // remove it. Deleting a key that does not exist has no effect.
            PlayerPrefs.DeleteKey(SettingKey.ToString());
        }
    }
}
