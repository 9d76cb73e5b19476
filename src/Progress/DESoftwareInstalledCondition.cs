using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Event;
using Files;
using Models;
using Program;
using Progress.SaveData;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Utils.DesktopExplorerUtils;
using Object = UnityEngine.Object;

#if UNITY_EDITOR
#endif
namespace Progress
{
    [Serializable]
    public class DESoftwareInstalledCondition : DECondition
    {
        [SerializeField] private List<DESoftwareType> softwareRequired;

        public DEConditionId ConditionId => DEConditionId.ProgramInstalled;

        public UniTask<bool> Completed()
        {
            IEnumerable<DESoftwareType> softwareInstalled = SaveDataManager.Instance.GetSoftwareInstalled();

            return UniTask.FromResult(
                softwareRequired.All(softwareType => softwareInstalled.Contains(softwareType))
            );
        }

        public IEnumerator ForceComplete()
        {
            foreach (DESoftwareType softwareType in softwareRequired)
            {
                switch (softwareType)
                {
                    case DESoftwareType.HalibutDesktopExplorer:
                        yield return ForceInstallHalibutDE().ToCoroutine();
                        break;
                    case DESoftwareType.MaxDesktopExplorer:
                        yield return ForceInstallMaxDE().ToCoroutine();
                        break;
                    case DESoftwareType.ColorLens:
                        ForceInstallColorLens();
                        break;
                    case DESoftwareType.AdminDesktopExplorer:
                        yield return ForceInstallAdminDE().ToCoroutine();
                        break;
                }
            }

            yield return null;
        }

        private void ForceInstallColorLens()
        {
            IEnumerable<DESoftwareType> softwareInstalled = SaveDataManager.Instance.GetSoftwareInstalled();
            if (softwareInstalled.Contains(DESoftwareType.ColorLens))
                return;

            SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.ColorLens);
            DEOSObserver.Instance.SendMessage(
                new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.ColorLens)
            );
        }

        private async UniTask ForceInstallMaxDE()
        {
            IEnumerable<DESoftwareType> softwareInstalled = SaveDataManager.Instance.GetSoftwareInstalled();
            if (softwareInstalled.Contains(DESoftwareType.MaxDesktopExplorer))
                return;

            SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.MaxDesktopExplorer);

            string dateTimeStr = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();

            DEFolder deCore = new("Desktop Explorer", "filename_core_desktopExplorer");

            DEFile newFile = new()
            {
                type = DEFileType.folder,
                filename = "desktopExplorer",
                fileNameLocKey = "filename_core_desktopExplorer",
                data = deCore,
                parentDirectoryID = StringConstants.FileSysConstants.DesktopDirectory,
                author = "DesktopExplorer",
                createdDate = dateTimeStr,
            };

            await FileIO.WriteFileOnDirectoryByIDAsync(
                StringConstants.FileSysConstants.DesktopDirectory,
                newFile,
                DEOSFileOperationType.FileWritten,
                -1,
                DEUser.NotSet
            );

            DEOSObserver.Instance.SendMessage(
                new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.MaxDesktopExplorer)
            );
        }

        private async UniTask ForceInstallHalibutDE()
        {
            IEnumerable<DESoftwareType> softwareInstalled = SaveDataManager.Instance.GetSoftwareInstalled();
            if (softwareInstalled.Contains(DESoftwareType.HalibutDesktopExplorer))
                return;

            SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.HalibutDesktopExplorer);

            string dateTimeStr = SaveDataManager.Instance.GetCurrentDateTime().GetAsFormattedString();

            DEFolder deCore = new("Desktop Explorer", "filename_core_desktopExplorer");

            DEFile newFile = new()
            {
                type = DEFileType.folder,
                filename = "desktopExplorer",
                fileNameLocKey = "filename_core_desktopExplorer",
                data = deCore,
                parentDirectoryID = StringConstants.FileSysConstants.DesktopDirectory,
                author = "DesktopExplorer",
                createdDate = dateTimeStr,
            };

            await FileIO.WriteFileOnDirectoryByIDAsync(
                StringConstants.FileSysConstants.DesktopDirectory,
                newFile,
                DEOSFileOperationType.FileWritten,
                -1,
                DEUser.NotSet
            );

            DEOSObserver.Instance.SendMessage(
                new DEOSEvent(DEOSEventType.ProgramInstalled, DESoftwareType.HalibutDesktopExplorer)
            );
        }

        private async UniTask ForceInstallAdminDE()
        {
            IEnumerable<DESoftwareType> softwareInstalled = SaveDataManager.Instance.GetSoftwareInstalled();
            if (softwareInstalled.Contains(DESoftwareType.AdminDesktopExplorer))
                return;

            SaveDataManager.Instance.SetSoftwareInstalled(DESoftwareType.AdminDesktopExplorer);

            DEFile desktopExplorerFile = await FileIO.ReadFileFromFilePath(
                StringConstants.FileSysConstants.Admin.desktopExplorerShellFilepath,
                DEUser.NotSet
            );

            //  update parent directoryId to go to the desktop dir.
            desktopExplorerFile.parentDirectoryID = StringConstants.FileSysConstants.DesktopDirectory;

            await FileIO.WriteFileOnDirectoryByIDAsync(
                StringConstants.FileSysConstants.DesktopDirectory,
                desktopExplorerFile,
                DEOSFileOperationType.FileWritten,
                -1,
                DEUser.NotSet
            );
        }
    }
}
