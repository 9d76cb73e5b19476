/*
 * Adds the serialized website URL to the browsing history of the user that owns the active scene.
 * The current user selects one of four persistence repositories, and each receives the same URL
 * and new-visit flag. Any other user only logs an error and records nothing. The action completes
 * after one frame.
 */
using System.Collections;
using Progress.SaveData;
using Progress.SaveData.Tower;
using UnityEngine;
using Utils;

namespace Progress.Actions
{
    public class DEVisitWebsiteAction : DEAction
    {
        public DEActionId ActionId => DEActionId.VisitedWebsite;
        public bool IsDebugIgnorable => false;

        /// <summary>
        /// Defaults to true and is passed unchanged to whichever repository is chosen below.
        /// </summary>
        [SerializeField] bool isNewVisit = true;
        [SerializeField] private string websiteUrl;

        public IEnumerator Execute()
        {
            var currentUser = DesktopExplorerUtils.GetCurrentUserForActiveScene();

            switch (currentUser)
            {
                case DEUser.Halibut:
                    CavePersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, isNewVisit);
                    break;
                case DEUser.Maximus:
                    NextRoomsPersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, isNewVisit);
                    break;
                case DEUser.Admin:
                    TowerPersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, isNewVisit);
                    break;
                case DEUser.Guppy:
                    GuppyPersistenceRepository.Instance.AddWebsiteToHistory(websiteUrl, isNewVisit);
                    break;
                default:
                    Debug.LogError($"Attempting to add website to history of user: {currentUser}");
                    break;
            }
            yield return null;
        }

    }
}
