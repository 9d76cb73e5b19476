/*
 * Opens a file window for a progress step, with special handling for two inventory folder paths in
 * the Mall software. If a window for the path exists and duplicate checking is on, it focuses that
 * window, or for the inventory paths asks the Mall window's controller to open the inventory.
 * Otherwise the inventory paths still go to that controller. Any other path is read from disk and
 * opened through the file's own open action, with a recipe carrying spawn type, dependant software
 * and size.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using Models;
using Program;
using UnityEngine;
using Windows;

namespace Progress
{
    [System.Serializable]
    public class DEOpenFileAction : DEAction
    {
        [SerializeField]
        public string filepathToOpen;
        [SerializeField]
        public bool checkForDuplicate;
        [SerializeField]
        public bool withCustomSpawnType;
        [SerializeField]
        public WindowSpawningType customSpawningType = WindowSpawningType.Default;
        [SerializeField]
        public Vector2 customSize;
        [SerializeField]
        public bool dependsOnSoftware;
        [SerializeField]
        public Program.DESoftwareType dependantSoftware;
        [SerializeField]
        public bool isStayOnTop;

        public Actions.DEActionId ActionId => Actions.DEActionId.OpenFile;
        public bool IsDebugIgnorable { get; } = true;

        public IEnumerator Execute()
        {
            var window = DEWindowManager.Instance.GetWindow(filepathToOpen);
            // Without checkForDuplicate an existing window is ignored and the file is opened
            // again.
            if (window && checkForDuplicate)
            {
                // The Mall check uses dependantSoftware alone, whatever dependsOnSoftware holds.
                // The argument is true only for the instant photos folder path.
                if (dependantSoftware == DESoftwareType.Mall)
                {
                    switch (filepathToOpen)
                    {
                        case "nextRooms/inventory.folder":
                        case "inventory/instantPhotos.folder":
                            var mallController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall).GetComponent<Program.Mall.NextRoomWindowController>();
                            yield return mallController.OpenInventory(filepathToOpen == "inventory/instantPhotos.folder").ToCoroutine();
                            yield return null;
                            yield break;
                    }
                }
                
                window.FocusWindow();
                yield return null;
                yield break;
            }
            
            // These two paths never reach file reading, whether or not a window was found.
            if (dependantSoftware == DESoftwareType.Mall)
            {
                switch (filepathToOpen)
                {
                    case "nextRooms/inventory.folder":
                    case "inventory/instantPhotos.folder":
                        var mallController = DEWindowManager.Instance.GetWindow(DESoftwareType.Mall).GetComponent<Program.Mall.NextRoomWindowController>();
                        yield return mallController.OpenInventory(filepathToOpen == "inventory/instantPhotos.folder").ToCoroutine();
                        yield break;
                }
            }
            
            Models.DEFile fileToOpen = default;
            yield return Files.FileIO.ReadFileFromFilePath(filepathToOpen)
                .ContinueWith(result => fileToOpen = result).ToCoroutine();

            fileToOpen.isStayOnTopWindow = isStayOnTop;

            // The custom spawn type is used only when withCustomSpawnType is set; customSize is
            // always passed, and it is a zero vector if left unset.
            yield return fileToOpen.data.OpenFileAction(
                new WindowRecipe(fileToOpen.type.GetSoftwareType(), fileToOpen.GetFilepath(),
                    withCustomSpawnType ? customSpawningType : WindowSpawningType.Default, dependantSoftware: dependantSoftware, customSize:customSize));
            
            yield return null;
        }
    }
}
