using System;
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Progress.SaveData;
using Progress.SaveData.Tower;
using UnityEngine;
using Utils;
using WebSurfer = Progress.SaveData.WebSurfer;

#if UNITY_EDITOR
#endif
namespace Progress
{
    public class DEVisitedWebsiteCondition : DECondition
    {
        [SerializeField] private string websiteUrl;

        public DEConditionId ConditionId => DEConditionId.HasVisitedWebsite;

        public UniTask<bool> Completed()
        {
            DEUser currentUser = DesktopExplorerUtils.GetCurrentUserForActiveScene();
            Dictionary<string, WebSurfer.WebsiteMetadata> webHistory;
            switch (currentUser)
            {
                case DEUser.Halibut:
                    webHistory = CavePersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                case DEUser.Maximus:
                    webHistory = NextRoomsPersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                case DEUser.Admin:
                    webHistory = TowerPersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                case DEUser.Guppy:
                    webHistory = GuppyPersistenceRepository.Instance.GetWebSurferHistory();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return UniTask.FromResult(
                webHistory.TryGetValue(websiteUrl, out var metadata) && metadata.hasBeenVisited
            );
        }

        public IEnumerator ForceComplete()
        {
            DEUser currentUser = DesktopExplorerUtils.GetCurrentUserForActiveScene();
            switch (currentUser)
            {
                case DEUser.Halibut:
                    CavePersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, true);
                    break;
                case DEUser.Maximus:
                    NextRoomsPersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, true);
                    break;
                case DEUser.Admin:
                    TowerPersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, true);
                    break;
                case DEUser.Guppy:
                    GuppyPersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, true);
                    break;
                default:
                    Debug.LogError($"Attempting to add website to history of user: {currentUser}");
                    break;
            }

            yield return null;
        }
    }
}
