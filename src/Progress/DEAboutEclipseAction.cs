/*
 * Runs one step of the eclipse sequence, chosen by eclipseActionType. Start spawns the
 * AboutEclipse window and holds the coroutine until that spawn task reports success. End finds the
 * spawned eclipse filter in the scene and tells its controller to end the eclipse.
 */
using Cysharp.Threading.Tasks;
using OS;
using Progress.Actions;
using Program;
using System;
using System.Collections;
using UnityEngine;
using Windows;

namespace Progress
{
    [Serializable]
    public class DEAboutEclipseAction : DEAction
    {
        public DEActionId ActionId => DEActionId.AboutEclipseAction;

        public EclipseActionType eclipseActionType;

        public enum EclipseActionType
        {
            Start,
            End
        }

        public IEnumerator Execute()
        {
            switch (eclipseActionType)
            {
                case EclipseActionType.Start:
                    UniTask<WindowController> task = WindowSpawnerController.SpawnWindow(new WindowRecipe(DESoftwareType.AboutEclipse));

                    yield return new WaitUntil(() => task.Status == UniTaskStatus.Succeeded);
                    break;
                case EclipseActionType.End:
                    // Unity names instantiated copies with a "(Clone)" suffix, so this finds the
                    // filter spawned earlier. If End runs before Start, nothing is found and only
                    // a warning is logged.
                    GameObject eclipseFilter = GameObject.Find("EclipseFilter(Clone)");

                    if (eclipseFilter != null) { eclipseFilter.GetComponent<AboutEclipseController>().EndEclipse(); }
                    else { Debug.LogWarning("Ending eclipse before starting it!"); }
                    break;
            }

            yield return null;
        }

        public bool IsDebugIgnorable => true;
    }
}
