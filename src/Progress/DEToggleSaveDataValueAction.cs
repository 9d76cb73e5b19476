/*
 * Writes a fixed boolean into the save-data conditional slot chosen by saveDataConditionalType,
 * then waits until the end of the frame. The action is marked as not ignorable in debug runs.
 */
using System.Collections;
using Progress.Actions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Progress
{
    [System.Serializable]
    public class DEToggleSaveDataValueAction : DEAction
    {
        [SerializeField] private bool value;
        
        /// <summary>
        /// FormerlySerializedAs lets values serialized under the name saveDataToggleType still load
        /// into this field.
        /// </summary>
        [FormerlySerializedAs("saveDataToggleType")] [SerializeField] private SaveDataConditionalType saveDataConditionalType;
        public DEActionId ActionId => Actions.DEActionId.SaveDataValueUpdate;
        
        public bool IsDebugIgnorable => false;
        public System.Collections.IEnumerator Execute()
        {
            SaveDataManager.Instance.SetSaveDataConditionalValue(value, saveDataConditionalType);
            yield return new WaitForEndOfFrame();
        }
    }
}
