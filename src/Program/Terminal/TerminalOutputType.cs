/*
 * Serializable output entries that a terminal can play. Each subclass resolves its localization
 * IDs first, then hands the text to the matching TerminalController print method and awaits it.
 * Callers can therefore run entries one after another and know each has finished printing.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using SODefinitions.Puzzle;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Program.Terminal
{
    [System.Serializable]
    public abstract class TerminalOutputType
    {
        public string entryName = "New Output";
        public abstract UniTask Execute(TerminalController terminal);
    }

    [System.Serializable]
    public class TerminalLoadingOutput : TerminalOutputType
    {
        public string printLoadingOutputLocID;
        public float loadingOutputDuration;
        public float loadingOutputInterval;
        public string loadingOutputSuccessMessageLocId;

        public override async UniTask Execute(TerminalController terminal)
        {
            // Both strings are localized before printing starts; duration and interval are passed
            // through unchanged.
            string locOutput = await LocalizationUtils.GetLocalizedTerminalString(printLoadingOutputLocID);
            string locSuccessMessage = await LocalizationUtils.GetLocalizedTerminalString(loadingOutputSuccessMessageLocId);
            await terminal.PrintLoadingOutput(locOutput, loadingOutputDuration, loadingOutputInterval, locSuccessMessage);
        }
    }

    [System.Serializable]
    public class GenericTerminalOutput : TerminalOutputType
    {
        public string outputTextLocId;

        public override async UniTask Execute(TerminalController terminal)
        {
            string locOutput = await LocalizationUtils.GetLocalizedTerminalString(outputTextLocId);
            await terminal.PrintOutput(locOutput);
        }
    }

    [System.Serializable]
    public class TerminalUninstallOutput : TerminalOutputType
    {
        public List<TerminalUninstallSegment> segments;
        public string progressTextOutputLocId;
        public string loadingOutputSuccessMessageLocId;

        public override async UniTask Execute(TerminalController terminal)
        {
            // Input stays disabled for the whole awaited uninstall print and is enabled again only
            // after it returns.
            DEInput.InputController.Instance.SetInputInteractable(false);
            string locOutput = await LocalizationUtils.GetLocalizedTerminalString(progressTextOutputLocId);
            string locSuccessMessage = await LocalizationUtils.GetLocalizedTerminalString(loadingOutputSuccessMessageLocId);
            await terminal.PrintUninstallOutput(locOutput, segments, locSuccessMessage);
            // Re-enable input in case the player does not quit.
            DEInput.InputController.Instance.SetInputInteractable(true);
        }
    }
    
    [System.Serializable]
    public class TerminalUninstallSegment
    {
        /// <summary>
        /// Data serialized under the segmentCompleteActions name still loads into this field.
        /// </summary>
        [FormerlySerializedAs("segmentCompleteActions")] public ActionContainer segmentStartActions;
        /// <summary>
        /// Percentage and duration are passed through with the segment list to
        /// PrintUninstallOutput.
        /// </summary>
        public int segmentPercentage;
        public float segmentDuration;
    }
}
