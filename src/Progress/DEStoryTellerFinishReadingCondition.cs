using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Program.StoryTellerPlus;
using Sirenix.Utilities;
using Windows;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    public class DEStoryTellerFinishReadingCondition : DECondition
    {
        [SerializeField] private string storyTellerFilePath;

        public DEConditionId ConditionId => DEConditionId.StoryTellerFinishReading;

        public UniTask<bool> Completed()
        {
            List<WindowController> storyTellerWindows =
                DEWindowManager.Instance.GetAllWindowInstancesForFilepath(storyTellerFilePath);
            if (storyTellerWindows.IsNullOrEmpty())
                return UniTask.FromResult(false);

            foreach (WindowController storyTellerWindow in storyTellerWindows)
            {
                StoryReaderController storyReader = storyTellerWindow.GetComponent<StoryReaderController>();

                if (storyReader && storyReader.HasTextShown)
                    return UniTask.FromResult(true);
            }

            return UniTask.FromResult(false);
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
