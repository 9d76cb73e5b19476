/*
 * Checks whether the open Mall window is showing a given next-room section, and can force that
 * section into view. Completed returns false when there is no Mall window or the window lacks a
 * NextRoomWindowController. Otherwise it compares that controller's current section with
 * nextRoomSection. ForceComplete has two paths. If no Mall window is open, it spawns a new one and
 * sets it up on the section's scene. If one is open, it focuses that window and binds the
 * section's scene to it.
 */
using System;
using Cysharp.Threading.Tasks;
using Program.Mall;
using Program.NextRooms.Scene;
using Program.NextRooms.Utils;
using OS;
using UnityEngine;
using Windows;

namespace Progress.Conditions
{
    public class DEIsInCurrentNextRoomSectionCondition : DECondition
    {
        [SerializeField] private DENextRoomSection nextRoomSection;
        public DEConditionId ConditionId => DEConditionId.IsInNextRoomSection;
        public UniTask<bool> Completed()
        {
            WindowController currentVoidsSpiralWindow = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall);
            if (!currentVoidsSpiralWindow)
            {
                return UniTask.FromResult(false);
            }
            NextRoomWindowController currentNextRoomsController = currentVoidsSpiralWindow.GetComponent<NextRoomWindowController>();
            if (!currentNextRoomsController)
            {
                return UniTask.FromResult(false);
            }
            return UniTask.FromResult(currentNextRoomsController.GetCurrentNextRoomSection() == nextRoomSection);
        }
        public System.Collections.IEnumerator ForceComplete()
        {
            WindowController nextRoomsWindow = DEWindowManager.Instance.GetWindow(Program.DESoftwareType.Mall);
            if (!nextRoomsWindow)
            {
                // The spawn is awaited, and its callback stores the controller, so nextRoomsWindow
                // is assigned before the lines below use it.
                yield return WindowSpawnerController.SpawnWindow(new WindowRecipe(Program.DESoftwareType.Mall,
                    "desktop/NextRooms.mall", WindowSpawningType.OSDriven)).ToCoroutine(controller =>
                {
                    nextRoomsWindow = controller;
                });
                NextRoomWindowController spawnedController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
                DEScene spawnedSectionScene = NextRoomsUtils.GetNextRoomSceneFromSection(nextRoomSection);
                // The new window's controller is initialized and then set up with the same scene
                // before the window is shown. The localized title is awaited so it is ready when
                // SetupAndFocusWindow runs.
                yield return spawnedController.InitializeMall(spawnedSectionScene).ToCoroutine();
                yield return spawnedController.SetupMall(spawnedSectionScene, "").ToCoroutine();
                string localizedName = "";
                yield return Utils.LocalizationUtils.GetLocalizedSoftwareString("NextRooms_Title").ContinueWith(result => localizedName = result).ToCoroutine();
                nextRoomsWindow.SetupAndFocusWindow(localizedName, Program.DESoftwareType.Mall, "soft_NextRooms",
                    spawnedController);
                // Stops here because the spawned window already shows the requested scene. The
                // rebinding below runs only for a window that was already open.
                yield break;
            }
            else
            {
                nextRoomsWindow.FocusWindow(false);
            }
            NextRoomWindowController nextRoomsController = nextRoomsWindow.GetComponent<NextRoomWindowController>();
            DEScene nextRoomSectionScene = NextRoomsUtils.GetNextRoomSceneFromSection(nextRoomSection);
            yield return nextRoomsController.BindNewNextRoomScene(nextRoomSectionScene, "").ToCoroutine();
        }
    }
}
