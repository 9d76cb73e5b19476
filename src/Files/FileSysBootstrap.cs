/*
 * Builds and fills a per-user folder tree under Unity's persistent data directory, so game code
 * can find its JSON, PNG and settings files on disk. Initialize computes every folder path once
 * into static fields, collects them into one list and calls ValidateFileStructure. That method
 * creates any missing folders, then copies assets bundled under Resources into them without
 * overwriting files that already exist. RestartFileSys and RestartShowcaseDemoFileSys wipe part of
 * that tree and run the same validation again, so they depend on Initialize having filled the path
 * fields first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Models;
using Newtonsoft.Json;
using UnityEngine;

namespace Files {
	[ DefaultExecutionOrder( -100 ) ]
	public static class FileSysBootstrap {

		#region File Sys Constants

		/// <summary>
		/// Root of all per-user folders. Each per-user path below is this folder plus the user's
		/// enum name, so renaming a Progress.DEUser member moves that user's data to a new folder.
		/// </summary>
		private static string persistentFileSysPath;

		/// <summary>
		/// One root per Progress.DEUser value except NotSet. Each is the root plus the enum member
		/// name, for example Halibut resolves to &lt;root&gt;/Halibut.
		/// </summary>
		private static string halibutFileSysPath;
		private static string maximusFileSysPath;
		private static string adminFileSysPath;
		private static string paxDemoFileSysPath;
		private static string promoUserFileSysPath;
		private static string guppyFileSysPath;
		private static string guppyHalibutFileSysPath;
		private static string guppyMaximusFileSysPath;
		private static string guppyAdminFileSysPath;
		private static string safeModeFileSysPath;

		/// <summary>
		/// Session folders, one under each of the ten user roots, SafeMode included.
		/// </summary>
		private static string halibutSessionPath;
		private static string maximusSessionPath;
		private static string adminSessionPath;
		private static string paxDemoSessionPath;
		private static string promoUserSessionPath;
		private static string guppySessionPath;
		private static string guppyHalibutSessionPath;
		private static string guppyMaximusSessionPath;
		private static string guppyAdminSessionPath;
		private static string safeModeSessionPath;
		
		/// <summary>
		/// FileFlattener folders. SafeMode has none, so there are nine here against ten user roots.
		/// </summary>
		private static string halibutFileFlattenerPath;
		private static string maximusFileFlattenerPath;
		private static string adminFileFlattenerPath;
		private static string paxDemoFileFlattenerPath;
		private static string promoUserFileFlattenerPath;
		private static string guppyFileFlattenerPath;
		private static string guppyHalibutFileFlattenerPath;
		private static string guppyMaximusFileFlattenerPath;
		private static string guppyAdminFileFlattenerPath;
		
		/// <summary>
		/// Sketchy folders hold PNG images rather than JSON. As with the FileFlattener set,
		/// SafeMode has none.
		/// </summary>
		private static string halibutSketchyPath;
		private static string maximusSketchyPath;
		private static string adminSketchyPath;
		private static string paxDemoSketchyPath;
		private static string promoUserSketchyPath;
		private static string guppySketchyPath;
		private static string guppyHalibutSketchyPath;
		private static string guppyMaximusSketchyPath;
		private static string guppyAdminSketchyPath;
		
		/// <summary>
		/// Settings folders exist for seven users. GHalibut, GMaximus and GAdmin have none, which
		/// matches the users ValidateFileStructure skips when it writes settings files.
		/// </summary>
		private static string halibutUserSettingsPath;
		private static string maximusUserSettingsPath;
		private static string adminUserSettingsPath;
		private static string paxDemoUserSettingsPath;
		private static string promoUserUserSettingsPath;
		private static string guppyUserSettingsPath;
		private static string safeModeUserSettingsPath;

		/// <summary>
		/// These two sit directly under the persistent data directory, beside the file system root
		/// rather than inside it. RestartFileSys deletes the daemon folder but leaves saveDataPath
		/// alone.
		/// </summary>
		private static string saveDataPath;
		private static string daemonSysDataPath;
		
		/// <summary>
		/// Every folder ValidateFileStructure guarantees. It stays empty until Initialize replaces
		/// it, so a validation run before that creates no folders.
		/// </summary>
		private static List<string> paths = new List<string>();

		#endregion
		
		#region Bootstrapping
		
		/// <summary>
		/// Does all its work synchronously and returns an already completed UniTask, so awaiting it
		/// finishes at once while keeping the shape of an async startup step.
		/// </summary>
		public static UniTask Initialize() {
			Debug.Log("Initializing File System");
			
			persistentFileSysPath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.GameDataFileSysPath);

			saveDataPath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.SaveDataPath);
			daemonSysDataPath = Path.Combine(Application.persistentDataPath, StringConstants.FileSysConstants.DaemonDataFilepath);
			
			// ToString on the enum returns the member name, so folder names follow the enum
			// identifiers exactly.
			halibutFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.Halibut.ToString());
			maximusFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.Maximus.ToString());
			adminFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.Admin.ToString());
			paxDemoFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.ShowcaseDemoUser.ToString());
			promoUserFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.PromoUser.ToString());
			guppyFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.Guppy.ToString());
			guppyHalibutFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.GHalibut.ToString());
			guppyMaximusFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.GMaximus.ToString());
			guppyAdminFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.GAdmin.ToString());
			safeModeFileSysPath = Path.Combine(persistentFileSysPath, Progress.DEUser.SafeMode.ToString());
			
			// Each child path is built from its user's root, so the roots must be assigned first.
			// Changing a constant in StringConstants.FileSysConstants renames that folder for
			// every user at once.
			halibutSessionPath = Path.Combine(halibutFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			maximusSessionPath = Path.Combine(maximusFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			adminSessionPath = Path.Combine(adminFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			paxDemoSessionPath = Path.Combine(paxDemoFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			promoUserSessionPath = Path.Combine(promoUserFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			guppySessionPath = Path.Combine(guppyFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			guppyHalibutSessionPath = Path.Combine(guppyHalibutFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			guppyMaximusSessionPath = Path.Combine(guppyMaximusFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			guppyAdminSessionPath = Path.Combine(guppyAdminFileSysPath, StringConstants.FileSysConstants.UserSessionPath);
			safeModeSessionPath = Path.Combine(safeModeFileSysPath, StringConstants.FileSysConstants.UserSessionPath);

			halibutFileFlattenerPath = Path.Combine(halibutFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			maximusFileFlattenerPath = Path.Combine(maximusFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			adminFileFlattenerPath = Path.Combine(adminFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			paxDemoFileFlattenerPath = Path.Combine(paxDemoFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			promoUserFileFlattenerPath = Path.Combine(promoUserFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			guppyFileFlattenerPath = Path.Combine(guppyFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			guppyHalibutFileFlattenerPath = Path.Combine(guppyHalibutFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			guppyMaximusFileFlattenerPath = Path.Combine(guppyMaximusFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);
			guppyAdminFileFlattenerPath = Path.Combine(guppyAdminFileSysPath, StringConstants.FileSysConstants.FileFlattenerPath);

			halibutSketchyPath = Path.Combine(halibutFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			maximusSketchyPath = Path.Combine(maximusFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			adminSketchyPath = Path.Combine(adminFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			paxDemoSketchyPath = Path.Combine(paxDemoFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			promoUserSketchyPath = Path.Combine(promoUserFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			guppySketchyPath = Path.Combine(guppyFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			guppyHalibutSketchyPath = Path.Combine(guppyHalibutFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			guppyMaximusSketchyPath = Path.Combine(guppyMaximusFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);
			guppyAdminSketchyPath = Path.Combine(guppyAdminFileSysPath, StringConstants.FileSysConstants.SketchyDataPath);

			halibutUserSettingsPath = Path.Combine(halibutFileSysPath, StringConstants.FileSysConstants.UserSettingsFilePath);
			maximusUserSettingsPath = Path.Combine(maximusFileSysPath, StringConstants.FileSysConstants.UserSettingsFilePath);
			adminUserSettingsPath = Path.Combine(adminFileSysPath, StringConstants.FileSysConstants.UserSettingsFilePath);
			paxDemoUserSettingsPath = Path.Combine(paxDemoFileSysPath, StringConstants.FileSysConstants.UserSettingsFilePath);
			promoUserUserSettingsPath = Path.Combine(promoUserFileSysPath, StringConstants.FileSysConstants.UserSettingsFilePath);
			guppyUserSettingsPath = Path.Combine(guppyFileSysPath, StringConstants.FileSysConstants.UserSettingsFilePath);
			safeModeUserSettingsPath = Path.Combine(safeModeFileSysPath, StringConstants.FileSysConstants.UserSettingsFilePath);
			
			// The order of entries does not matter for creation, because Directory.CreateDirectory
			// also builds any missing parent folders.
			paths = new List<string>
			{
				persistentFileSysPath,
				saveDataPath,
				daemonSysDataPath,
				
				halibutFileSysPath,
				maximusFileSysPath,
				adminFileSysPath,
				paxDemoFileSysPath,
				promoUserFileSysPath,
				guppyFileSysPath,
				guppyHalibutFileSysPath,
				guppyMaximusFileSysPath,
				guppyAdminFileSysPath,
				safeModeFileSysPath,
				
				halibutSessionPath,
				maximusSessionPath,
				adminSessionPath,
				paxDemoSessionPath,
				promoUserSessionPath,
				guppySessionPath,
				guppyHalibutSessionPath,
				guppyMaximusSessionPath,
				guppyAdminSessionPath,
				safeModeSessionPath,
				
				halibutFileFlattenerPath,
				maximusFileFlattenerPath,
				adminFileFlattenerPath,
				paxDemoFileFlattenerPath,
				promoUserFileFlattenerPath,
				guppyFileFlattenerPath,
				guppyHalibutFileFlattenerPath,
				guppyMaximusFileFlattenerPath,
				guppyAdminFileFlattenerPath,
				
				halibutSketchyPath,
				maximusSketchyPath,
				adminSketchyPath,
				paxDemoSketchyPath,
				promoUserSketchyPath,
				guppySketchyPath,
				guppyHalibutSketchyPath,
				guppyMaximusSketchyPath,
				guppyAdminSketchyPath,
				
				halibutUserSettingsPath,
				maximusUserSettingsPath,
				adminUserSettingsPath,
				paxDemoUserSettingsPath,
				promoUserUserSettingsPath,
				guppyUserSettingsPath,
				safeModeUserSettingsPath
			};
			// Must come after all the assignments above, because validation reads
			// persistentFileSysPath and this freshly built list.
			ValidateFileStructure();
			return UniTask.CompletedTask;
		}

		/// <summary>
		/// Repeatable: folders are created only when absent, and each seeded file is written only
		/// when no file of that name exists. Player changes therefore survive repeated calls, while
		/// a file the player deleted is restored from Resources on the next call.
		/// </summary>
		private static void ValidateFileStructure() {
			// Runs before the copy loops because they write straight into these folders, and
			// File.WriteAllText does not create missing directories.
			paths.ForEach(path => {
				if ( !Directory.Exists(path) ) {
					Directory.CreateDirectory(path);
				}
			});
			
			// Enum.GetValues returns every Progress.DEUser member, NotSet included. A user with no
			// matching Resources folder gets an empty array, and nothing is copied for it.
			foreach ( Progress.DEUser user in Enum.GetValues(typeof(Progress.DEUser)) ) {
				// --- SaveData ---
				string sourcePath = Path.Combine(
					StringConstants.FileSysConstants.FileSysDirectory,
					user.ToString()
				);
				
				string personalPath = Path.Combine(
					persistentFileSysPath,
					user.ToString()
				);
				
				// The path is relative to a Resources folder. Only assets that import as TextAsset
				// are returned, and each is copied into the user's root folder.
				TextAsset[] resourcesDataFiles = Resources.LoadAll<TextAsset>(sourcePath);
				foreach (TextAsset resource in resourcesDataFiles) {
					// Unity asset names carry no extension, so ".json" is added back.
					// GetFileNameWithoutExtension still cuts at the last dot, so an asset named
					// "v1.2" is written as "v1.json".
					string sourceFileNameWithoutExt = Path.GetFileNameWithoutExtension(resource.name);
					string personalFile = Path.Combine(personalPath, sourceFileNameWithoutExt + ".json");
					
					// Existing files are left untouched, so a changed bundled version of a file
					// never replaces a copy the player already has.
					if ( !File.Exists( personalFile ) ) {
						File.WriteAllText(personalFile, resource.text );
					}
				}
			}

			{
				string sourcePath = Path.Combine(
					StringConstants.FileSysConstants.FileSysDirectory,
					Progress.DEUser.Guppy.ToString()
				);
				string personalPath = Path.Combine(
					persistentFileSysPath,
					Progress.DEUser.Guppy.ToString()
				);

				TextAsset[] resourcesDataFiles = Resources.LoadAll<TextAsset>(sourcePath);
				foreach (TextAsset resource in resourcesDataFiles) {
					string sourceFileNameWithoutExt = Path.GetFileNameWithoutExtension(resource.name);
					string personalFile = Path.Combine(personalPath, sourceFileNameWithoutExt + ".json");
					
					if ( !File.Exists( personalFile ) ) {
						File.WriteAllText(personalFile, resource.text );
					}
				}
			}
			
			// --- User Sessions ---
			foreach ( Progress.DEUser user in Enum.GetValues(typeof(Progress.DEUser)) ) {
				// Same copy as the first loop, but the source is the user's session subfolder in
				// Resources and the target is the matching session folder under the user root.
				string sourcePath = Path.Combine(
					StringConstants.FileSysConstants.FileSysDirectory,
					user.ToString(),
					StringConstants.FileSysConstants.UserSessionPath
				);
					
				string personalPath = Path.Combine(
					persistentFileSysPath,
					user.ToString()
				);
					
					
				TextAsset[] resourcesDataFiles = Resources.LoadAll<TextAsset>(sourcePath);
				foreach (TextAsset resource in resourcesDataFiles) {
					string sourceFileNameWithoutExt = Path.GetFileNameWithoutExtension(resource.name);
					string personalFile = Path.Combine(personalPath, StringConstants.FileSysConstants.UserSessionPath, sourceFileNameWithoutExt + ".json");
						
					if ( !File.Exists( personalFile ) ) {
						File.WriteAllText(personalFile, resource.text );
					}
				}
			}
			
			// --- File Flattener ---
			foreach ( Progress.DEUser user in Enum.GetValues(typeof(Progress.DEUser)) ) {
				string sourcePath = Path.Combine(
					StringConstants.FileSysConstants.FileSysDirectory,
					user.ToString(),
					StringConstants.FileSysConstants.FileFlattenerPath
				);
				
				string personalPath = Path.Combine(
					persistentFileSysPath,
					user.ToString()
				);
				
				
				TextAsset[] resourcesDataFiles = Resources.LoadAll<TextAsset>(sourcePath);
				foreach (TextAsset resource in resourcesDataFiles) {
					string sourceFileNameWithoutExt = Path.GetFileNameWithoutExtension(resource.name);
					// The target is the user's FileFlattener folder, which was created earlier
					// from the paths list.
					string personalFile = Path.Combine(personalPath, StringConstants.FileSysConstants.FileFlattenerPath, sourceFileNameWithoutExt + ".json");
					
					if ( !File.Exists( personalFile ) ) {
						File.WriteAllText(personalFile, resource.text );
					}
				}
			}
			
			// --- SketchyData ---
			foreach ( Progress.DEUser user in Enum.GetValues(typeof(Progress.DEUser)) ) {
				string sourcePath = Path.Combine(
					StringConstants.FileSysConstants.FileSysDirectory,
					user.ToString(),
					StringConstants.FileSysConstants.SketchyDataPath
				);
				
				string personalPath = Path.Combine(
					persistentFileSysPath,
					user.ToString()
				);
				
				
				// Images are loaded as Texture2D and encoded again. The written PNG is whatever
				// EncodeToPNG produces from the imported texture, not a byte-for-byte copy of the
				// source file.
				Texture2D[] resourcesDataFiles = Resources.LoadAll<Texture2D>(sourcePath);
				foreach (Texture2D resource in resourcesDataFiles) {
					string sourceFileNameWithoutExt = Path.GetFileNameWithoutExtension(resource.name);
					string personalFile = Path.Combine(personalPath, StringConstants.FileSysConstants.SketchyDataPath, sourceFileNameWithoutExt + ".png");
					
					if ( !File.Exists( personalFile ) ) {
						// EncodeToPNG needs the texture to be readable on the CPU, which in Unity
						// means Read/Write is enabled in its import settings.
						byte[] imageData = resource.EncodeToPNG();
						File.WriteAllBytes(personalFile, imageData);
					}
				}
			}
			
			// --- User Settings ---
			foreach ( Progress.DEUser user in Enum.GetValues(typeof(Progress.DEUser)) ) {
				// These four users get no settings file. The three G-prefixed ones have no
				// settings folder in the paths list.
				if ( user == Progress.DEUser.GHalibut || user == Progress.DEUser.GMaximus || user == Progress.DEUser.GAdmin || user == Progress.DEUser.NotSet ) {
					continue;
				}
				
				// For example, for Admin this resolves to
				// <root>/Admin/<UserSettingsFilePath>/<UserSettingsFileID>.json.
				string personalPath = 
					Path.Combine(
						Path.Combine(
							persistentFileSysPath,
							user.ToString()
						),
						StringConstants.FileSysConstants.UserSettingsFilePath,
						StringConstants.FileSysConstants.UserSettingsFileID + ".json"
					);

				if ( !File.Exists( personalPath ) ) {
					// Guppy never gets a default here. Its settings file exists only if something
					// else writes it to this path.
					if ( user == Progress.DEUser.Guppy ) {
						continue;
					}
					// The default is a newly constructed DEUserSettings serialized with Json.NET's
					// default settings. Whatever its constructor and field initializers set
					// becomes the stored default.
					DEUserSettings settings = new DEUserSettings();
					File.WriteAllText( personalPath,
						JsonConvert.SerializeObject( settings ) );
				}
			}
		}
		#endregion

		#region Development Side Functions
		
		/// <summary>
		/// Deletes the whole user tree and the daemon folder, then rebuilds both from Resources,
		/// leaving saveDataPath untouched. It relies on Initialize having run, since the path
		/// fields are null and the list is empty before that.
		/// </summary>
		public static void RestartFileSys() {
			if ( Directory.Exists(persistentFileSysPath) ) {
				DeleteDirectory(persistentFileSysPath);
			}
			
			if ( Directory.Exists(daemonSysDataPath) ) {
				DeleteDirectory(daemonSysDataPath);
			}
			
			// Recreates every folder in the paths list, the daemon folder included, and fills in
			// all bundled files again, so each user goes back to the shipped contents.
			ValidateFileStructure();
		}

		/// <summary>
		/// Resets only the ShowcaseDemoUser folder. The following validation rebuilds it from
		/// Resources, while other users keep their existing files because only missing files are
		/// written.
		/// </summary>
		public static void RestartShowcaseDemoFileSys() {
			if ( Directory.Exists( paxDemoFileSysPath ) ) {
				DeleteDirectory( paxDemoFileSysPath );
			}
			
			ValidateFileStructure();
		}

		/// <summary>
		/// Deletes depth-first: a folder's files go first, then each subfolder through recursion,
		/// so the final non-recursive Directory.Delete finds the folder empty. For example,
		/// root/A/b.json is removed before A, and A before root.
		/// </summary>
		private static void DeleteDirectory( string targetDir )
		{
			string[] files = Directory.GetFiles(targetDir);
			string[] dirs = Directory.GetDirectories(targetDir);
			
			foreach(string file in files)
			{
				File.Delete(file);
			}
			
			foreach(string dir in dirs)
			{
				DeleteDirectory(dir);
			}

			Directory.Delete(targetDir, false);
		}

		private static void DeleteGameData() {
			Debug.Log("Found old filesys version - deleting and rebuilding!");
			
			string persistentDataPath = Application.persistentDataPath;

			string[] exemptDeleteFiles = new string[]
			{
				".idea",
				"Odin Validator",
				"devconsole.dat",
				"Player.log",
				"Player-prev.log",
				"global-config.txt"
			};

			foreach ( string file in Directory.GetFiles(persistentDataPath) ) {
				string fileName = Path.GetFileName( file );
				if ( Array.IndexOf( exemptDeleteFiles, fileName ) == -1 ) {
					File.Delete(file);
				}
			}
			
			foreach ( string directory in Directory.GetDirectories(persistentDataPath) ) {
				string directoryName = Path.GetFileName( directory );
                
				if ( Array.IndexOf( exemptDeleteFiles, directoryName ) == -1 ) {
					Directory.Delete(directory, true);
				}
			}
		}
		#endregion
	}
}
