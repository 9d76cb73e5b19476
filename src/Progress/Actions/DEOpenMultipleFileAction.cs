/*
 * Reads a file from a configured path, then opens it numberOfInstances times, one window after
 * another. It applies the closable, minimizable and title-glitch flags to each window that
 * results. The file read is a UniTask bridged into the coroutine, so fileToOpen is assigned before
 * the loop starts. Each OpenFileAction result is awaited before the next window is requested, so
 * windows are created in order rather than all at once.
 */
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Program;
using Windows;
using OS;
using UnityEngine;

namespace Progress.Actions
{
    public class DEOpenMultipleFileAction : DEAction
    {
        [SerializeField] public string filepathToOpen;
        [SerializeField] public int numberOfInstances;
        [SerializeField] public WindowSpawningType SpawningType;
        [SerializeField] public bool useWindowBuffer;
        [SerializeField] public bool areWindowsClosable;
        [SerializeField] public bool areWindowsMinimizable;
        [SerializeField] public bool glitchWindowTitleOnSpawn;
        
        public DEActionId ActionId => DEActionId.OpenMultipleFile;
        
        public bool IsDebugIgnorable => true;

        public System.Collections.IEnumerator Execute()
        {
            DEFile fileToOpen = default;
            yield return FileIO.ReadFileFromFilePath(filepathToOpen)
                .ContinueWith(result => fileToOpen = result).ToCoroutine();
            
            // A count of zero or less opens no window at all.
            for (int i = 0; i < numberOfInstances; i++)
            {
                // Width and height are left at their defaults. useWindowBuffer selects the
                // Background taskbar tab type instead of User.
                var windowWithMultipleSuffixes = fileToOpen.data.OpenFileAction(new WindowRecipe(
                    fileToOpen.type.GetSoftwareType(),
                    fileToOpen.GetFilepath(),
                    SpawningType,
                    default, default, // sizing is defaulted
                    useWindowBuffer ? TaskbarTabType.Background : TaskbarTabType.User,
                    false));
                yield return windowWithMultipleSuffixes.AsUniTask().ToCoroutine();

                WindowController newWindow = windowWithMultipleSuffixes.Result;
                // A result that Unity treats as missing is skipped, so the flags are applied only
                // to windows that actually exist.
                if (newWindow)
                {
                    newWindow.SetCanCloseWindow(areWindowsClosable);
                    newWindow.SetCanMinimizeWindow(areWindowsMinimizable);
                    newWindow.SetTitleGlitch(glitchWindowTitleOnSpawn);
                }
            }
        }
    }
}
