/*
 * Marks a file id as unlocked in the persistence repository that belongs to the current user.
 * Halibut, Maximus and Admin each map to a different repository.
 */
using Progress.SaveData;
using Progress.SaveData.Tower;
using UnityEngine;

namespace Progress.Actions
{
    public class DEUnlockFileAction : DEAction
    {
        [SerializeField] public string requiredFileId;

        public DEActionId ActionId => DEActionId.MarkFileForRegeneration;

        public bool IsDebugIgnorable => false;

        public System.Collections.IEnumerator Execute()
        {
            switch (SaveDataManager.Instance.GetCurrentUser())
            {
                case DEUser.Halibut:
                    CavePersistenceRepository.Instance.AddFileUnlocked(requiredFileId);
                    break;
                case DEUser.Maximus:
                    NextRoomsPersistenceRepository.Instance.AddFileUnlocked(requiredFileId);
                    break;
                case DEUser.Admin:
                    TowerPersistenceRepository.Instance.AddFileUnlocked(requiredFileId);
                    break;
                // Any other user value throws ArgumentOutOfRangeException, so the action fails
                // instead of recording the file in any repository.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            yield return null;
        }
    }
}
