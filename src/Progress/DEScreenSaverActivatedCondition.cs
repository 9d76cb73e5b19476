using System.Collections;
using Cysharp.Threading.Tasks;
using OS;
using UnityEngine;

#if UNITY_EDITOR
#endif
namespace Progress
{
    public class DEScreenSaverActivatedCondition : DECondition
    {
        //	serialize
        [SerializeField] private OS.ScreenSaver.DEScreenSaver activatedScreenSaver;

        public DEConditionId ConditionId => DEConditionId.ScreenSaverActivated;

        public UniTask<bool> Completed()
        {
            ControlPanelController ctrlPanel = ControlPanelController.Instance;

            return UniTask.FromResult(
                ctrlPanel.isScreenSaverShowing &&
                ctrlPanel.GetCurrentScreenSaver() == activatedScreenSaver
            );
        }

        public IEnumerator ForceComplete()
        {
            yield break;
        }
    }
}
