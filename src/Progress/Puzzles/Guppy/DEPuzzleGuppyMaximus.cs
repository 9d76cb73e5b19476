/*
 * Runs a puzzle stage on the GMaximus desktop, where desktop traversal is unlocked and a NextRooms
 * window is kept open. SetupPuzzle sets the traversal flag, reloads the file system, closes any
 * desktop explorer and maelstrom windows, and starts a delayed Pizarro dialogue. InitializePuzzle
 * then restores the traversal files, switches NextRooms into Guppy mode, spawns the window and
 * opens the inventory folder only when some inventory file is recently added. ReceiveMessage shows
 * a one-time intro the first time a shortcut file is clicked, guarded by a persisted flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using OS;
using Program;
using Program.Pizarro;
using Progress.SaveData;
using Progress.SaveData.Tower;
using UnityEngine;
using Utils;
using Windows;

namespace Progress.Puzzles.Guppy
{
	[CreateAssetMenu(fileName = "G-Maximus", menuName = "DEPuzzle/Guppy/G-Maximus", order = 1)]
	public class DEPuzzleGuppyMaximus : DEPuzzle
	{
		private const string PizarroPrologueIntro1Id = "GUP_Prologue_DesktopTraversal";
		private const string PizarroPuzzleStartId = "GUP_GMax_Start";
		/// <summary>
		/// A new list is built on every access, so changes made by callers never persist.
		/// </summary>
		public override List<DEPizarroTalkToMeDialogue> PizarroTalkToMeDialogues => new()
		{
			new DEPizarroTalkToMeDialogue("Guppy_TalkToMe_MaxDesktop", DEPizarroAnimation.None),
			new DEPizarroTalkToMeDialogue("Guppy_GenericTalkToMe_1", DEPizarroAnimation.None),
			new DEPizarroTalkToMeDialogue("Guppy_TalkToMe_MaxDesktop2", DEPizarroAnimation.None),
		};

		public override List<DEUser> User => new(){DEUser.GMaximus };

		[SerializeField] private string fishingLureImgPath = "wastebin/fishingLure.img";
		[SerializeField]
		private string inventoryFishingLureImgPath = "inventory/fishingLure.img";

		/// <summary>
		/// Matched against the full path of a clicked file; both entries also appear in
		/// desktopTraversalFilepaths.
		/// </summary>
		private readonly List<string> shortcutFilenames = new List<string>
		{
			StringConstants.FileSysConstants.DesktopDirectory + "/" + "Halibut.short",
			StringConstants.FileSysConstants.DesktopDirectory + "/" + "Admin.short"
		};

		private readonly List<string> desktopTraversalFilepaths = new List<string>
		{
			StringConstants.FileSysConstants.DesktopDirectory + "/" + "NextRooms.mall",
			StringConstants.FileSysConstants.DesktopDirectory + "/" + "Halibut.short",
			StringConstants.FileSysConstants.DesktopDirectory + "/" + "Admin.short"
		};
		
		public override IEnumerator SetupPuzzle(bool isDebug = false)
		{
			GuppyPersistenceRepository.Instance.SetHasUnlockedDesktopTraversal(true);
			DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload));
			// Not awaited, so setup continues and the start dialogue appears about two seconds
			// later.
			SendPizarroStartPuzzle().Forget();

			// close the existing windows that were open
			var desktopExplorerWindows = DEWindowManager.Instance.GetAllWindowInstancesForFilepath("desktop/desktopExplorer.folder");
			var maelstromWindows =
				DEWindowManager.Instance.GetAllWindowInstancesForFilepath("desktopExplorer/maelstrom.stp");
			
			// Union drops a controller that shows up in both lists, so each window is closed once.
			foreach (WindowController windowController in desktopExplorerWindows.Union(maelstromWindows))
			{
				windowController.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation, false, false);
			}

			// No yield appears in this method, so everything above runs as soon as SetupPuzzle is
			// called, and only the base enumerator is deferred.
			return base.SetupPuzzle(isDebug);
		}

		/// <summary>
		/// Callers cannot await this async void method; the steps after the first await finish
		/// after it has returned.
		/// </summary>
		public override async void InitializePuzzle()
		{
			base.InitializePuzzle();

			// Awaited before NextRooms spawns so that window sees the restored desktop files.
			await RestoreDesktopTraversalFiles();
			DETrackTriggerEvent.Sender.SendTrackTriggerEvent();

			// set next rooms to GM mode
			NextRoomsPersistenceRepository.Instance.SetIsGuppyNextRoomsModeOn(true);
			NextRoomsPersistenceRepository.Instance.SetIsLoggedInIntoNextRooms(true);
			await SpawnUnclosableNextRooms();

			var fileList = (await FileIO.ReadDirectoryFromIDAsync("inventory")).fileList;
			var hasRecentlyAddedFile = fileList.Any(file => file.wasRecentlyAdded);
			// Without a recently added inventory file, the method stops here and the NextRooms
			// window stays open on its own.
			if (!hasRecentlyAddedFile) { return; }

			var openFileAction = new DEOpenFileAction
			{
				filepathToOpen = "nextRooms/inventory.folder",
				dependantSoftware = DESoftwareType.Mall,
				checkForDuplicate = true,
				dependsOnSoftware = true
			};

			await openFileAction.Execute();
		}
		
		
		private async UniTask RestoreDesktopTraversalFiles()
		{
			GuppyPersistenceRepository.Instance.SetHasUnlockedDesktopTraversal(true);
			var restoredMissingFile = false;
			foreach (string filepath in desktopTraversalFilepaths)
			{
				// Existence is read before the refresh, so the flag records whether the file was
				// missing beforehand.
				var fileExists = await FileIO.FileExists(filepath, DEUser.GMaximus);
				await FileIO.RefreshFileFromFileSystem(filepath, DEUser.GMaximus);
				if (!fileExists)
				{
					restoredMissingFile = true;
				}
			}

			// A single reload covers any number of missing files; for example, if only Admin.short
			// was missing, one event is sent after the loop.
			if (restoredMissingFile)
			{
				DEOSObserver.Instance.SendMessage(new DEOSEvent(DEOSEventType.FileSystemReload));
			}
		}

		public override void ReceiveMessage(DEOSEvent osEvent)
		{
			base.ReceiveMessage(osEvent);
			
			switch (osEvent.OSEventType)
			{
				// Only file clicks get past this switch; every other event returns once the base
				// class has handled it.
				case(DEOSEventType.ClickedOnFile):
					break;
				default:
					return;
			}

			// Intro for Desktop Traversal pizarro dialogue
			if (!GuppyPersistenceRepository.Instance.GetHasSeenPizarroShortcutIntro()
			    && shortcutFilenames.Contains(osEvent.FileData.file.GetFilepath()))
			{
				DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroPrologueIntro1Id, DEPizarroAnimation.None);
				GuppyPersistenceRepository.Instance.SetHasSeenPizarroShortcutIntro(true);
			}
		}

		private async UniTask SpawnUnclosableNextRooms()
		{
			WindowController nextRoomsWindowController = null;
			await WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.Mall, "soft_NextRooms", WindowSpawningType.Centered))
				.ToCoroutine(result => nextRoomsWindowController = result);
			
			// The Unity null check also catches a controller whose object has been destroyed.
			if (!nextRoomsWindowController)
			{
				Debug.LogError("[DEPuzzleGuppyMaximus]: Unable to spawn NextRooms");
				return;
			}
			
			// The NextRooms window is locked open for the rest of the puzzle.
			nextRoomsWindowController.SetCanCloseWindow(false);
			var nextRoomsController =
				nextRoomsWindowController.GetComponent<Program.Mall.NextRoomWindowController>();
			// Initialization runs before setup, and both use the same GuppyMaxRoom scene.
			await nextRoomsController.InitializeMall(DEScene.GuppyMaxRoom);
			await nextRoomsController.SetupMall(DEScene.GuppyMaxRoom);
			var windowDesc = await LocalizationUtils.GetLocalizedSoftwareString("NextRooms_Title");
			nextRoomsWindowController.SetupAndFocusWindow(windowDesc, DESoftwareType.Mall, "soft_Tower",nextRoomsController);
			return;
		}

		private async UniTask SendPizarroStartPuzzle()
		{
			await UniTask.WaitForSeconds(2);
			DEPizarroEvent.Sender.SendBlockingMessageEvent(PizarroPuzzleStartId, DEPizarroAnimation.Wink);
		}
	}
}
