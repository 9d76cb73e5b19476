/*
 * Keeps a string-keyed table of user-activity metrics in memory, saves it through FileIO after
 * every capture, and turns it into readable report lines. Initialize replaces the table with
 * whatever FileIO reads back. CaptureData and CaptureIncrementData change one entry and then save
 * the whole table. The first increment of certain metrics also unlocks a Steam achievement. The
 * readers convert stored values instead of assuming their type, because a value may be the typed
 * object that was captured or a JSON form.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Files;
using Newtonsoft.Json.Linq;
using Progress.Puzzles;
using Steam;
using UnityEngine;
namespace OS.Daemon
{
	public static class DaemonSystemDataController
	{
		/// <summary>
		/// Keys are the enum member names produced by ToString, and values are whatever was
		/// captured.
		/// </summary>
		private static Dictionary<string, object> daemonMetrics = new Dictionary<string, object>();
		public static void SaveDaemonData()
		{
			FileIO.WriteDaemonData(daemonMetrics);
		}
		public static void Initialize()
		{
			// Replaces the dictionary reference outright, so anything captured before this call is
			// dropped.
			daemonMetrics = FileIO.ReadDaemonData();
		}
		public static void CaptureData(DEDaemonMetric daemonMetric, object value)
		{
			// Overwrites any existing entry and writes the full table at once, so each capture
			// costs a save of every metric.
			daemonMetrics[daemonMetric.ToString()] = value;
			SaveDaemonData();
		}
		public static void ClearInMemoryDaemonData()
		{
			// Only memory is cleared; the next save writes a table holding just the metrics
			// captured after this call.
			daemonMetrics.Clear();
		}
		public static void CaptureIncrementData(DEDaemonMetric daemonMetric)
		{
			string keyString = daemonMetric.ToString();
			if (daemonMetrics.ContainsKey(keyString))
			{
				// Convert.ToInt32 accepts any convertible numeric box, not only int; a stored 4
				// becomes 5.
				int oldMetric = Convert.ToInt32(daemonMetrics[keyString]);
				daemonMetrics[keyString] = oldMetric + 1;
			}
			else
			{
				// Achievement checks run only when the key is absent, i.e. on the first capture of
				// that metric, so later increments never reach the Steam calls.
				if (daemonMetric == DEDaemonMetric.CreateNotepage
				    && !SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.CreateNotePageId))
				{
					SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.CreateNotePageId);
				}
				else if (daemonMetric == DEDaemonMetric.CreateSketchy
				         && !SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.CreateSketchyId))
				{
					SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.CreateSketchyId);
				}
				else if (daemonMetric is DEDaemonMetric.TryToUninstallPizarro or DEDaemonMetric.TryToUninstallDesktopExplorer)
				{
					if (!SteamAchievementService.Instance.IsAchievementUnlocked(SteamAchievementsConstants.TryToUninstallPizarro))
					{
						SteamAchievementService.Instance.UnlockAchievement(SteamAchievementsConstants.TryToUninstallPizarro);
					}
				}
				
				// A metric's count starts at 1 on its first capture.
				daemonMetrics.Add(keyString, 1);
			}

			// The table is saved whether the key was new or incremented.
			SaveDaemonData();
		}

		public static object GetData(DEDaemonMetric daemonMetric)
		{
			string keyString = daemonMetric.ToString();
			// Yields null for a metric that was never captured, which callers treat as missing.
			return daemonMetrics.GetValueOrDefault(keyString);
		}

		public static Dictionary<DEPuzzleId, float> GetPuzzleTimeSpentDictionary()
		{
			var dictionary = new Dictionary<DEPuzzleId, float>();

			// An absent metric gives an empty dictionary rather than null.
			var dictData = DaemonSystemDataController.GetData(DEDaemonMetric.TimeSpentOnPuzzles);
			if (dictData == null)
			{
				return dictionary;
			}

			// A stored typed dictionary is returned as the very instance held in the table.
			if (dictData is not Dictionary<DEPuzzleId, float> t)
			{
				// Otherwise the value's text is read as a JSON object whose property names must
				// match enum names, e.g. {"PR1": 12000} gives PR1 → 12000f; unmatched names are
				// logged and skipped.
				JObject jObject = JObject.Parse(dictData.ToString());
				foreach (var jProperty in jObject.Properties())
				{
					if (Enum.TryParse(jProperty.Name, out DEPuzzleId puzzleId))
					{
						dictionary[puzzleId] = jProperty.Value.ToObject<float>();
					}
					else
					{
						Debug.LogWarning("DaemonSystemDataController - unable to retrieve metric TimeSpentOnPuzzles for " + jProperty.Name);
					}
				}
			}
			else
			{
				return t;
			}
			
			return dictionary;
		}

		/// <summary>
		/// Walks every enum value in declaration order; with enabledErrors false, missing metrics
		/// yield null and are filtered out, while true adds one scrambled error line per missing
		/// metric.
		/// </summary>
		public static List<string> GetFullStringifyDaemonSystemOutput(bool enabledErrors = true)
		{
			return Enum.GetValues(typeof(DEDaemonMetric))
				.Cast<DEDaemonMetric>()
				.Select<DEDaemonMetric, string>(metric => GetStringifyDaemonSysMetric(metric, enabledErrors))
				.Where(stringifyMetric => stringifyMetric != null)
				.ToList();
		}
		
		public static string GetStringifyDaemonSysMetric(DEDaemonMetric metric, bool enabledErrors = true)
		{
			var dynamicObject = DaemonSystemDataController.GetData(metric);
			if (dynamicObject == null)
			{
				// A missing metric yields either a scrambled error line or null, which the list
				// builder drops.
				return enabledErrors ? PrintArtifactString("ERROR - M!$SING#CAPTUR3D DAT4 FR@M METRIC") : null;
			}
			// Enum values not listed here throw. The two empty-string cases are not null, so they
			// survive the filter above; the puzzle-time text is rebuilt below.
			string dailyUpdate = metric switch
			{
				DEDaemonMetric.TimesOSBootedUp => string.Format("Booted up computer {0} times", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.TimesLoggedOff => string.Format("Logged off from computer {0} times", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.DuplicateFile => string.Format("{0} files were duplicated", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.RenameFile => string.Format("{0} files were renamed", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.DeleteFile => string.Format("{0} files were deleted", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.ViewProperties => string.Format("{0} file's properties were inspected", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.CreateNotepage => string.Format("{0} Notepage files created", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.CreateSketchy => string.Format("{0} Sketchy files created", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.TimeChanged => string.Format("{0} System time changes", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.HintsAsked => string.Format("{0} hints asked", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.IncorrectPassword => string.Format("{0} incorrect password attempts", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.HalibutMaxNumberOfTabsReachedCount => string.Format("Max number of tabs: {0}", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.ProgramsOpened => string.Format("Total number programs opened: {0}", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.TimesSpeedUpStoryTeller => string.Format("Total times user sped up storyteller text: {0}", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.ReallyLongName => "User has an absurdly long username",
				DEDaemonMetric.ReallyShortName => "User has an absurdly short username",
				DEDaemonMetric.AttemptedToLoginOnOtherUsers =>
					"User is curious about user profiles that are not their own. Detecting possibility of GOSSIPY trait",
				DEDaemonMetric.TimesSpeedUpChronolog => string.Format("Total times user sped up Chronolog: {0}", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.MuteMusic => "User muted BGM. Detecting possibility of ALL_OR_NOTHING trait",
				DEDaemonMetric.OpenedSettings => "User opened SystemSettings. Increasing possibility of METICULOUS trait",
				DEDaemonMetric.MouseSensitivityAdjusted => "User adjusted mouse sensitivity. Greatly increasing possibility of METICULOUS trait",
				DEDaemonMetric.RemovedCRTFilter => "User disabled CRT filter. Decreasing possibility of RETRO_GAMER trait.",
				DEDaemonMetric.TimesChronologWasOpen => string.Format("Chronolog was opened {0} times. Greatly increasing possibility of GOSSIPY trait", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.ClickedOnDiscordMenu => "User likes to support the local indie scene and saw the Desktop Explorer Discord QR Code",
				DEDaemonMetric.PauseMusicTrack => "User paused music. They needed silence to be able to focus",
				DEDaemonMetric.ResetMusicTrack => string.Format("User really dug the BGM, restarted tracks {0} times", Convert.ToInt32(dynamicObject)),
				DEDaemonMetric.TryToUninstallPizarro => "User tried to uninstall Pizarro, he will remember that",
				DEDaemonMetric.TryToUninstallDesktopExplorer => "User tried to uninstall Desktop Explorer, countermeasures will be taken",
				DEDaemonMetric.CompletedShowcaseDemo => "User managed to beat all 5 puzzles. User is determined.",
				DEDaemonMetric.FailedShowcaseDemo => "",
				DEDaemonMetric.TimeSpentOnPuzzles => "",
				_ => throw new ArgumentOutOfRangeException()

			};
			if (metric == DEDaemonMetric.TimeSpentOnPuzzles)
			{
				Dictionary<DEPuzzleId, float> timeDictionary;
				// A JObject is converted using enum-named keys; any other value is cast to the
				// typed dictionary.
				if (dynamicObject is JObject jObject)
				{
					timeDictionary = jObject.ToObject<Dictionary<DEPuzzleId, float>>();
				}
				else
				{
					timeDictionary = (Dictionary<DEPuzzleId, float>)dynamicObject;
				}

				// Stored times are divided by 1000, so 12500 for PR1 gives "Time taken to complete
				// puzzle: Puzzle 1 was 12.5 Seconds"; an empty dictionary leaves an empty string.
				dailyUpdate = timeDictionary.Aggregate("", (current, pair) => current + string.Format("Time taken to complete puzzle: {0} was {1} Seconds\n",
					GetPuzzleIdString(pair.Key), pair.Value / 1000f));

				// Remove the trailing line breaks
				if (dailyUpdate.EndsWith("\n"))
				{
					// TrimEnd drops every trailing newline, leaving lines separated only between
					// entries.
					dailyUpdate = dailyUpdate.TrimEnd('\n');
				}
			}

			return dailyUpdate;
		}

		private static string GetPuzzleIdString(DEPuzzleId puzzleId)
		{
			// Ids without a display name fall back to a generic label instead of throwing.
			return puzzleId switch
			{
				DEPuzzleId.PRT1 => "Tutorial 1",
				DEPuzzleId.PRT2 => "Tutorial 2",
				DEPuzzleId.PR1 => "Puzzle 1",
				DEPuzzleId.PR2 => "Puzzle 2",
				DEPuzzleId.PR3 => "Puzzle 3",
				_ => "Unknown Puzzle"
			};
		}

		/// <summary>
		/// Keeps the string's length: each pass removes and reinserts the same number of
		/// characters. A new Random is created on every call.
		/// </summary>
		private static string PrintArtifactString(string originalString)
		{
			System.Random random = new System.Random();
			var stringBuilder = new System.Text.StringBuilder(originalString);
			// Slightly scramble a few times
			int numOfChanges = random.Next(1, 4);
			for (int i = 0; i < numOfChanges; i++)
			{
				// Choose a random artifact length between 2 and 5
				int artifactLength = random.Next(2, 6);
				string artifact = GenerateRandomArtifact(artifactLength, random);

				// The upper bound keeps the replaced span inside the string, e.g. length 40 and
				// artifact 5 give a start of 0..35; passes may overlap.
				int startPos = random.Next(0, originalString.Length - artifactLength + 1);

				// Replace the original characters with the artifacts
				stringBuilder.Remove(startPos, artifactLength);
				stringBuilder.Insert(startPos, artifact);
			}

			return stringBuilder.ToString();
		}

		private static string GenerateRandomArtifact(int length, System.Random random)
		{
			const string artifactChars = "()@#$%^@&*{}|";
			System.Text.StringBuilder sb = new System.Text.StringBuilder(length);
			for (int i = 0; i < length; i++)
			{
				// Next(Length) returns an index from 0 up to Length-1, so every pick is a valid
				// character of the set.
				sb.Append(artifactChars[random.Next(artifactChars.Length)]);
			}

			return sb.ToString();
		}
	}
}
