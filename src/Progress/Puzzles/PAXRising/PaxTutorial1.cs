/*
 * Showcase tutorial that, after the base setup, adds one of three secret passage files to the
 * documents directory, chosen by the seed from DEPRECATED_ConvertUsernameToSeed. On completion it
 * clears the highlighted cutscene assets and closes the first window tagged BlockingScreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Cutscene;
using Windows;
using UnityEngine;

namespace Progress.Puzzles.PAXRising
{
    [CreateAssetMenu(fileName = "PaxTutorial1", menuName = "DEPuzzle/Showcase/PaxTutorial1")]
    public class PaxTutorial1 : DEPuzzle
    {
        public override List<DEUser> User => new List<DEUser> { DEUser.ShowcaseDemoUser };

        public override IEnumerator SetupPuzzle(bool isDebug = false)
        {
            yield return base.SetupPuzzle(isDebug);

            // Seeds 1, 2 and 3 give Trapdoor, Passageway and Hatch, and any other seed throws
            // before a file is added; seed 2, for example, adds
            // documents_progress/secretPassageway.stp.
            var userSeed = DesktopExplorerUtils.DEPRECATED_ConvertUsernameToSeed();
            // Randomly choose trapdoor, passageway, hatch
            var passageToRandomlyChoose = userSeed switch
            {
                1 => "Trapdoor",
                2 => "Passageway",
                3 => "Hatch",
                _ => throw new ArgumentOutOfRangeException()
            };

            var deFileAddAction = new DEFileAddAction
            {
                filepathToAdd = "documents_progress/" + $"secret{passageToRandomlyChoose}.stp",
                directoryID = "documents"
            };
            // Started as a separate coroutine, so setup doesn't wait for the file to be added.
            DECoroutineRunner.Run(deFileAddAction.Execute());
        }

        public override IEnumerator CompletePuzzle(bool isDebug = false)
        {
            yield return base.CompletePuzzle(isDebug);
            CutsceneController.Instance.RemoveHighlightedCutsceneAssets();

            // Close tutorial text window
            var tutorialWindows = GameObject.FindGameObjectsWithTag("BlockingScreen");
            // If several objects carry the tag, only the first is closed; if none do, there is
            // nothing to close.
            if (tutorialWindows.Length != 0)
            {
                var tutorialWindow = tutorialWindows.First();
                var windwControllerTutorialWindow = tutorialWindow.GetComponent<WindowController>();
                windwControllerTutorialWindow.CloseWindow(DEWindowCloseAnimation.CloseButtonAnimation);
            }

            yield return null;
        }
    }
}
