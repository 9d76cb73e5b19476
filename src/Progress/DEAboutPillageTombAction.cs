/*
 * Plays a timed sequence that opens six image files one after another with sound effects. Execute
 * first reads every file by path in order, assigning each result to a local through ContinueWith
 * so the later open calls have the loaded DEFile. It then opens each file's data with a recipe
 * built from the file's software type and path. The first file uses the default position and the
 * rest use fixed positions. A sound plays after each open, and the waits between opens get
 * shorter.
 */
using Cysharp.Threading.Tasks;
using Files;
using Models;
using Progress.Actions;
using Program;
using System.Collections;
using UnityEngine;
using Windows;
using Audio;

namespace Progress
{
    [System.Serializable]
    public class DEAboutPillageTombAction : DEAction
    {
        public DEActionId ActionId => DEActionId.AboutPillageTomb;

        /// <summary>
        /// Paths are read with DEUser.NotSet. The first file opens centred at the default position,
        /// and the other five use the positions set in Execute.
        /// </summary>
        [SerializeField] private string pillagedTombFilepath = "puzzleR2/pillagedTomb.img";
        [SerializeField] private string tomb2Filepath = "puzzleR2_progress/youWontGet.img";
        [SerializeField] private string tomb3Filepath = "puzzleR2_progress/whatYouWant.img";
        [SerializeField] private string tomb4Filepath = "puzzleR2_progress/withoutACurse.img";
        [SerializeField] private string tomb5Filepath = "puzzleR2_progress/orWithout.img";
        [SerializeField] private string tomb6Filepath = "puzzleR2_progress/losingYourMind.img";

        public IEnumerator Execute()
        {
            // The read callbacks overwrite these defaults. Every read is awaited before any open,
            // so each local has been assigned before its open call.
            DEFile tomb1 = default, tomb2 = default, tomb3 = default, tomb4 = default, tomb5 = default, tomb6 = default;
            yield return FileIO.ReadFileFromFilePath(pillagedTombFilepath, DEUser.NotSet).ContinueWith(result => tomb1 = result).ToCoroutine();
            yield return FileIO.ReadFileFromFilePath(tomb2Filepath, DEUser.NotSet).ContinueWith(result => tomb2 = result).ToCoroutine();

            // Each Vector2 is passed as the fourth recipe argument, together with the Centered
            // spawning type, when its file is opened.
            Vector2 window2Position = new(39, 74.5f);
            yield return FileIO.ReadFileFromFilePath(tomb3Filepath, DEUser.NotSet).ContinueWith(result => tomb3 = result).ToCoroutine();
            Vector2 window3Position = new(-222, 90);
            yield return FileIO.ReadFileFromFilePath(tomb4Filepath, DEUser.NotSet).ContinueWith(result => tomb4 = result).ToCoroutine();
            Vector2 window4Position = new(-65, 40);
            yield return FileIO.ReadFileFromFilePath(tomb5Filepath, DEUser.NotSet).ContinueWith(result => tomb5 = result).ToCoroutine();
            Vector2 window5Position = new(221, -77.5f);
            yield return FileIO.ReadFileFromFilePath(tomb6Filepath, DEUser.NotSet).ContinueWith(result => tomb6 = result).ToCoroutine();
            Vector2 window6Position = new(-30, -55);

            // Each open is yielded, so its window action completes before the sound plays and the
            // pause starts. Every open uses TaskbarTabType.Buffer.
            yield return tomb1.data.OpenFileAction(new(tomb1.type.GetSoftwareType(), tomb1.GetFilepath(), WindowSpawningType.Centered, default, default, TaskbarTabType.Buffer));
            AudioController.PlayOneShot(FMODEvents.Instance.dreadText);
            AudioController.PlayOneShot(FMODEvents.Instance.r2MummySpawn6);
            // The pauses shrink from 0.9 s to 0.8, 0.6, 0.6 and 0.4 s, so the windows arrive
            // faster toward the end.
            yield return new WaitForSeconds(0.9f);
            yield return tomb2.data.OpenFileAction(new(tomb2.type.GetSoftwareType(), tomb2.GetFilepath(), WindowSpawningType.Centered, new(window2Position.x, window2Position.y), default, TaskbarTabType.Buffer));
            AudioController.PlayOneShot(FMODEvents.Instance.dreadText);
            yield return new WaitForSeconds(0.8f);
            yield return tomb3.data.OpenFileAction(new(tomb3.type.GetSoftwareType(), tomb3.GetFilepath(), WindowSpawningType.Centered, new(window3Position.x, window3Position.y), default, TaskbarTabType.Buffer));
            AudioController.PlayOneShot(FMODEvents.Instance.dreadText);
            yield return new WaitForSeconds(0.6f);
            yield return tomb4.data.OpenFileAction(new(tomb4.type.GetSoftwareType(), tomb4.GetFilepath(), WindowSpawningType.Centered, new(window4Position.x, window4Position.y), default, TaskbarTabType.Buffer));
            AudioController.PlayOneShot(FMODEvents.Instance.dreadText);
            yield return new WaitForSeconds(0.6f);
            yield return tomb5.data.OpenFileAction(new(tomb5.type.GetSoftwareType(), tomb5.GetFilepath(), WindowSpawningType.Centered, new(window5Position.x, window5Position.y), default, TaskbarTabType.Buffer));
            AudioController.PlayOneShot(FMODEvents.Instance.dreadText);
            yield return new WaitForSeconds(0.4f);
            yield return tomb6.data.OpenFileAction(new(tomb6.type.GetSoftwareType(), tomb6.GetFilepath(), WindowSpawningType.Centered, new(window6Position.x, window6Position.y), default, TaskbarTabType.Buffer));
            AudioController.PlayOneShot(FMODEvents.Instance.dreadText);
            // The last window gets a second spawn sound along with the text sound, as the first
            // window did.
            AudioController.PlayOneShot(FMODEvents.Instance.r2MummySpawn4);
            yield return null;
        }

        public bool IsDebugIgnorable => true;
    }
}
