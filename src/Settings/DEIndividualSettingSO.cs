/*
 * Four setting classes, for bool, string, float and enum values, each hold a current value and a
 * default, expose a map from display labels to values for option pickers, and store the value as a
 * string under the key "{SettingKey}_{Version}". Load reads the device store when
 * DESettingsProvider.DeviceSettings contains the instance, otherwise the general store when
 * SettingUser is NotSet, otherwise that user's store. It then parses the stored entry, or falls
 * back to the default and writes it back. SetNewValue and SetNewSetting assign the value, raise
 * OnSettingSet, then call Save. Save reads the whole store, replaces this one entry and writes the
 * store back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress;
using UnityEngine;

namespace Settings
{
	// responsible for all actions related to a setting: saving, loading, setting, displaying, etc...
	// The settings can be saved to the local file system with the Save() method and loaded with the Load() method
	// The settings can be set with the SetNewValue() method and displayed with the DisplayValueMap property

	[Serializable]
	public class BoolDESetting : ISetting<bool>
	{
		/// <summary>
		/// Holds default(bool), which is false, not defaultValue, until Load or SetNewValue runs.
		/// </summary>
		private bool value;
		private bool defaultValue;
		public DESettingKey SettingKey { get; }
		public DESettingType SettingType { get; }
		public DEUser SettingUser { get; }
		public string DisplayName { get; }
		public int Version { get; }
		public event Action<bool> OnSettingSet;

		/// <summary>
		/// The constructor never assigns value, so Load must be awaited before GetValue reflects
		/// stored data or the default. A null onSettingSet is allowed because every invoke uses ?.
		/// </summary>
		public BoolDESetting(DESettingKey settingKey, DESettingType settingType, string displayName, int version, bool defaultValue, Action<bool> onSettingSet, DEUser user = DEUser.NotSet)
		{
			SettingKey = settingKey;
			SettingType = settingType;
			SettingUser = user;
			Version = version;
			DisplayName = displayName;

			this.defaultValue = defaultValue;
			this.OnSettingSet = onSettingSet;
		}

		public List<string> GetValueOptions()
		{
			return DisplayValueMap.Keys.ToList();
		}

		/// <summary>
		/// Finds the first label whose value equals the current one and returns its position in the
		/// label list. For example, false gives "OFF" and index 1. The keys and the pairs come from
		/// two separately built maps with the same contents.
		/// </summary>
		public int GetCurrentOptionIndex()
		{
			List<string> keys = GetValueOptions();
			string currentOption = DisplayValueMap.FirstOrDefault(keyValuePair => keyValuePair.Value == value).Key;
			return keys.IndexOf(currentOption);
		}

		/// <summary>
		/// Built anew on every access, so changes to the returned dictionary are not kept.
		/// </summary>
		public Dictionary<string, bool> DisplayValueMap => new()
		{
			{ "ON", true },
			{ "OFF", false }
		};

		public bool GetValue()
		{
			return value;
		}

		/// <summary>
		/// Listeners are notified before the save is awaited, so they see the new value even while
		/// the write is still pending.
		/// </summary>
		public async UniTask SetNewValue(bool newValue)
		{
			value = newValue;
			OnSettingSet?.Invoke(value);

			await Save();
		}

		/// <summary>
		/// The label must match "ON" or "OFF" exactly, including case. Any other text makes the
		/// indexer throw KeyNotFoundException before anything changes.
		/// </summary>
		public async UniTask SetNewSetting(string stringifiedValue)
		{
			bool convertedValue = DisplayValueMap[stringifiedValue];
			await SetNewValue(convertedValue);
		}

		public Type GetValueType()
		{
			return typeof(bool);
		}

		/// <summary>
		/// Read-modify-write: the existing store is loaded first so that other settings in the same
		/// file are written back unchanged. An exception during the read is swallowed, and the
		/// write then goes ahead with a new object holding only this entry.
		/// </summary>
		public async UniTask Save()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
					? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
					: (SettingUser == DEUser.NotSet)
						? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
						: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				if (settings == null)
				{
					Debug.Log("Couldn't load userSettings, writing default DEUserSettings.");
					settings = new();
				}

				settings.settings ??= new();
				// Convert.ToString on a bool gives "True" or "False". A key member X at version 2
				// is stored under "X_2".
				settings.settings[$"{SettingKey.ToString()}_{Version.ToString()}"] = Convert.ToString(value);

				// The write destination is chosen by SettingUser first, and only then by
				// device-list membership.
				if (SettingUser == DEUser.NotSet)
				{
					if (DESettingsProvider.DeviceSettings.Contains(this))
					{
						await FileIO.WriteDeviceSettingsData(settings);
					}
					else
					{
						await FileIO.WriteGeneralSettingsData(settings);
					}
				}
				else
				{
					await FileIO.WriteUserSettingsData(settings, SettingUser);
				}
			}
		}
		/// <summary>
		/// A read failure is logged, and the finally block then takes the default path, which also
		/// writes the default back through Save.
		/// </summary>
		public async UniTask Load()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
						? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
						: (SettingUser == DEUser.NotSet)
							? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
							: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
				Debug.LogWarning($"Couldn't load {SettingKey}: {ex.Message}");
			}
			finally
			{

				// A null map, a missing key, or a blank or whitespace-only entry all lead to the
				// default.
				if (settings?.settings != null
					&& settings.settings.TryGetValue($"{SettingKey}_{Version}", out var stringifiedValue)
					&& !string.IsNullOrWhiteSpace(stringifiedValue))
				{
					// Convert.ChangeType on a string uses bool parsing, which accepts "True" or
					// "false" in any case. Any other text throws out of Load.
					value = (bool)Convert.ChangeType(stringifiedValue, typeof(bool));
				}
				else
				{
					value = defaultValue;
					await Save();
				}
			}
		}
	}

	[Serializable]
	public class StringDESetting : ISetting<string>
	{
		/// <summary>
		/// Null until Load or SetNewValue assigns it.
		/// </summary>
		private string value;
		private string defaultValue;
		public DESettingKey SettingKey { get; }
		public DESettingType SettingType { get; }
		public DEUser SettingUser { get; }
		public string DisplayName { get; }
		public int Version { get; }
		public event Action<string> OnSettingSet;

		public StringDESetting(DESettingKey settingKey, DESettingType settingType, string displayName, int version, string defaultValue, Action<string> onSettingSet, DEUser user = DEUser.NotSet)
		{
			SettingKey = settingKey;
			SettingType = settingType;
			SettingUser = user;
			Version = version;
			DisplayName = displayName;

			this.defaultValue = defaultValue;
			this.OnSettingSet = onSettingSet;
		}

		public string GetValue()
		{
			return value;
		}

		/// <summary>
		/// Holds a single entry mapping the current value to itself, so the picker offers exactly
		/// one option. A null value becomes the key "" paired with null.
		/// </summary>
		public Dictionary<string, string> DisplayValueMap => new() { { value ?? string.Empty, value } };

		public async UniTask SetNewValue(string newValue)
		{
			value = newValue;
			OnSettingSet?.Invoke(value);

			await Save();
		}

		/// <summary>
		/// Any string is accepted as is, with no lookup, unlike the other setting types.
		/// </summary>
		public async UniTask SetNewSetting(string stringifiedValue)
		{
			await SetNewValue(stringifiedValue);
		}

		public List<string> GetValueOptions()
		{
			return DisplayValueMap.Keys.ToList();
		}

		public int GetCurrentOptionIndex()
		{
			List<string> keys = GetValueOptions();
			string currentOption = DisplayValueMap.FirstOrDefault(keyValuePair => keyValuePair.Value == value).Key;
			return keys.IndexOf(currentOption);
		}

		public Type GetValueType()
		{
			return typeof(string);
		}

		public async UniTask Save()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
					? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
					: (SettingUser == DEUser.NotSet)
						? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
						: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				if (settings == null)
				{
					Debug.Log("Couldn't load userSettings, writing default DEUserSettings.");
					settings = new();
				}

				settings.settings ??= new();
				// The raw value is stored, including null or an empty string.
				settings.settings[$"{SettingKey}_{Version}"] = value;

				if (SettingUser == DEUser.NotSet)
				{
					if (DESettingsProvider.DeviceSettings.Contains(this))
					{
						await FileIO.WriteDeviceSettingsData(settings);
					}
					else
					{
						await FileIO.WriteGeneralSettingsData(settings);
					}
				}
				else
				{
					await FileIO.WriteUserSettingsData(settings, SettingUser);
				}
			}
		}
		public async UniTask Load()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
						? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
						: (SettingUser == DEUser.NotSet)
							? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
							: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
				Debug.LogWarning($"Couldn't load {SettingKey}: {ex.Message}");
			}
			finally
			{

				// There is no blank check here, so a stored empty string is kept rather than
				// replaced by the default.
				if (settings?.settings != null
					&& settings.settings.TryGetValue($"{SettingKey}_{Version}", out string stringifiedValue))
				{
					value = stringifiedValue;
				}
				else
				{
					value = defaultValue;
					await Save();
				}
			}
		}
	}

	[Serializable]
	public class FloatDESetting : ISetting<float>
	{
		private float value;
		private float defaultValue;
		/// <summary>
		/// minValue and maxValue both default to 0, which leaves HasClampRange false, so settings
		/// built without a range are never clamped.
		/// </summary>
		private readonly float minValue;
		private readonly float maxValue;
		public DESettingKey SettingKey { get; }
		public DESettingType SettingType { get; }
		public DEUser SettingUser { get; }
		public string DisplayName { get; }
		public int Version { get; }
		public event Action<float> OnSettingSet;

		// minValue absent or non-finite or not less than maxValue disables
		// clamp.
		bool HasClampRange => minValue < maxValue;

		public FloatDESetting(DESettingKey settingKey, DESettingType settingType, string displayName, int version, float defaultValue, Action<float> onSettingSet, DEUser user = DEUser.NotSet, float minValue = 0f, float maxValue = 0f)
		{
			SettingKey = settingKey;
			SettingType = settingType;
			SettingUser = user;
			Version = version;
			DisplayName = displayName;

			this.defaultValue = defaultValue;
			this.minValue = minValue;
			this.maxValue = maxValue;
			this.OnSettingSet = onSettingSet;
		}

		public List<string> GetValueOptions()
		{
			return DisplayValueMap.Keys.ToList();
		}

		public int GetCurrentOptionIndex()
		{
			List<string> keys = GetValueOptions();
			string currentOption = DisplayValueMap.FirstOrDefault(keyValuePair => keyValuePair.Value == value).Key;
			return keys.IndexOf(currentOption);
		}

		/// <summary>
		/// Labels map to fractions from 0 to 1 in steps of 0.1. GetCurrentOptionIndex compares
		/// floats exactly, so a value off this grid, such as 0.25 or a clamped bound like 0.15,
		/// finds no label and returns -1.
		/// </summary>
		public Dictionary<string, float> DisplayValueMap => new()
		{
			{ "0%", 0f },
			{ "10%", 0.1f },
			{ "20%", 0.2f },
			{ "30%", 0.3f },
			{ "40%", 0.4f },
			{ "50%", 0.5f },
			{ "60%", 0.6f },
			{ "70%", 0.7f },
			{ "80%", 0.8f },
			{ "90%", 0.9f },
			{ "100%", 1f }
		};

		// Returns val unchanged when no clamp is configured, otherwise clamped
		// into [minValue, maxValue].
		float ClampIfConfigured(float val) => HasClampRange ? Mathf.Clamp(val, minValue, maxValue) : val;

		public float GetValue()
		{
			return value;
		}

		/// <summary>
		/// Updates the value without persisting.
		/// </summary>
		public void ApplyValue(float newValue)
		{
			// Clamping happens before notification, so listeners only see the stored value. For
			// example, with a range of 0.2 to 0.8, ApplyValue(1) sets 0.8 and raises the event
			// with 0.8.
			value = ClampIfConfigured(newValue);
			OnSettingSet?.Invoke(value);
		}

		/// <summary>
		/// Routes through ApplyValue, so the saved value is always the clamped one.
		/// </summary>
		public async UniTask SetNewValue(float newValue)
		{
			ApplyValue(newValue);

			await Save();
		}

		public async UniTask SetNewSetting(string stringifiedValue)
		{
			// "30%" maps to 0.3f, which is then clamped if a range is configured.
			float convertedValue = DisplayValueMap[stringifiedValue];
			await SetNewValue(convertedValue);
		}

		public Type GetValueType()
		{
			return typeof(float);
		}

		/// <summary>
		/// The authored default.
		/// </summary>
		public float GetDefaultValue()
		{
			// Returns the constructor argument as given, without clamping.
			return defaultValue;
		}

		public async UniTask Save()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
					? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
					: (SettingUser == DEUser.NotSet)
						? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
						: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				if (settings == null)
				{
					Debug.Log("Couldn't load userSettings, writing default DEUserSettings.");
					settings = new();
				}

				settings.settings ??= new();
				// Invariant culture writes "0.5" rather than "0,5", which matches the invariant
				// parse in Load.
				settings.settings[$"{SettingKey.ToString()}_{Version.ToString()}"] = Convert.ToString(value, CultureInfo.InvariantCulture);

				if (SettingUser == DEUser.NotSet)
				{
					if (DESettingsProvider.DeviceSettings.Contains(this))
					{
						await FileIO.WriteDeviceSettingsData(settings);
					}
					else
					{
						await FileIO.WriteGeneralSettingsData(settings);
					}
				}
				else
				{
					await FileIO.WriteUserSettingsData(settings, SettingUser);
				}
			}
		}

		public async UniTask Load()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
						? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
						: (SettingUser == DEUser.NotSet)
							? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
							: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
				Debug.LogWarning($"Couldn't load {SettingKey}: {ex.Message}");
			}
			finally
			{

				if (settings?.settings != null
					&& settings.settings.TryGetValue($"{SettingKey}_{Version}", out string stringifiedValue)
					&& !string.IsNullOrWhiteSpace(stringifiedValue))
				{
					// InvariantCulture so values saved under any OS locale load identically.
					float parsed = float.Parse(stringifiedValue, CultureInfo.InvariantCulture);
					// Example: a stored "1.5" with a range of 0 to 1 parses to 1.5 and clamps to
					// 1, which triggers the warning and a save of "1". Text that float.Parse
					// rejects throws out of Load.
					value = ClampIfConfigured(parsed);

					// Persist the clamped value if storage was corrupted.
					if (HasClampRange && !Mathf.Approximately(parsed, value))
					{
						Debug.LogWarning($"Setting {SettingKey} had corrupted value {parsed}, clamped to {value}");
						await Save();
					}
				}
				else
				{
					value = defaultValue;
					await Save();
				}
			}
		}
	}

	[Serializable]
	public class EnumDESetting<T> : ISetting<T> where T : Enum
	{
		/// <summary>
		/// Holds default(T), the enum's zero value, until Load or SetNewValue runs.
		/// </summary>
		private T value;
		private T defaultValue;
		public DESettingKey SettingKey { get; }
		public DESettingType SettingType { get; }
		public DEUser SettingUser { get; }
		public string DisplayName { get; }
		public int Version { get; }
		public event Action<T> OnSettingSet;

		public EnumDESetting(DESettingKey settingKey, DESettingType settingType, string displayName, int version, T defaultValue, Action<T> onSettingSet, DEUser user = DEUser.NotSet)
		{
			SettingKey = settingKey;
			SettingType = settingType;
			SettingUser = user;
			Version = version;
			DisplayName = displayName;

			this.defaultValue = defaultValue;
			this.OnSettingSet = onSettingSet;

			// Built once in the constructor, with one key per member name from Enum.GetNames.
			// Members that share a numeric value each get their own label.
			DisplayValueMap = new();
			foreach (var name in Enum.GetNames(typeof(T)))
			{
				DisplayValueMap.Add(name, (T)Enum.Parse(typeof(T), name));
			}
		}

		public async UniTask SetNewValue(T newValue)
		{
			value = newValue;
			OnSettingSet?.Invoke(value);

			await Save();
		}

		public async UniTask SetNewSetting(string stringifiedValue)
		{
			// The label must be a member name with matching case, otherwise the indexer throws
			// KeyNotFoundException.
			var convertedValue = DisplayValueMap[stringifiedValue];
			await SetNewValue(convertedValue);
		}

		public List<string> GetValueOptions()
		{
			return DisplayValueMap.Keys.ToList();
		}

		public T GetDefaultValue()
		{
			return defaultValue;
		}

		public int GetCurrentOptionIndex()
		{
			List<string> keys = GetValueOptions();
			// Compares ToString results. For members that share a value, both render the same, so
			// the first matching pair in enumeration wins.
			string currentOption = DisplayValueMap.FirstOrDefault(keyValuePair => keyValuePair.Value.ToString() == value.ToString()).Key;
			return keys.IndexOf(currentOption);
		}

		/// <summary>
		/// Unlike the bool and float maps, this map is shared across calls, so changes made by
		/// callers persist.
		/// </summary>
		public Dictionary<string, T> DisplayValueMap { get; }

		public Type GetValueType()
		{
			return typeof(T);
		}

		public T GetValue()
		{
			return value;
		}

		public async UniTask Save()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
					? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
					: (SettingUser == DEUser.NotSet)
						? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
						: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
			}
			finally
			{
				if (settings == null)
				{
					Debug.Log("Couldn't load userSettings, writing default DEUserSettings.");
					settings = new();
				}

				settings.settings ??= new();
				// Convert.ToString on an enum gives the member name, or the number for a value
				// with no named member.
				settings.settings[$"{SettingKey.ToString()}_{Version.ToString()}"] = Convert.ToString(value);

				if (SettingUser == DEUser.NotSet)
				{
					if (DESettingsProvider.DeviceSettings.Contains(this))
					{
						await FileIO.WriteDeviceSettingsData(settings);
					}
					else
					{
						await FileIO.WriteGeneralSettingsData(settings);
					}
				}
				else
				{
					await FileIO.WriteUserSettingsData(settings, SettingUser);
				}
			}
		}

		public async UniTask Load()
		{
			DEUserSettings settings = null;

			try
			{
				settings = (DESettingsProvider.DeviceSettings.Contains(this))
						? FileIO.ReadDeviceSettings() ?? new DEUserSettings()
						: (SettingUser == DEUser.NotSet)
							? FileIO.ReadGeneralSettings() ?? new DEUserSettings()
							: FileIO.ReadUserSettings(SettingUser) ?? new DEUserSettings();
			}
			catch (Exception ex)
			{
				Debug.LogWarning($"Couldn't load {SettingKey}: {ex.Message}");
			}
			finally
			{

				if (settings?.settings != null
					&& settings.settings.TryGetValue($"{SettingKey}_{Version}", out var stringifiedValue)
					&& !string.IsNullOrWhiteSpace(stringifiedValue))
				{
					// Enum.Parse is case-sensitive here and accepts member names or numeric
					// strings. An unknown name throws out of Load.
					value = (T)Enum.Parse(typeof(T), stringifiedValue);
				}
				else
				{
					value = defaultValue;
					await Save();
				}
			}
		}
	}
}
