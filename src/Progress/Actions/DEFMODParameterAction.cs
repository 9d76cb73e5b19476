/*
 * Sets a named parameter on the background music that is playing to a configured integer value.
 */
using System;
using OS.MusicManagement;
using Audio;
using UnityEngine;

namespace Progress.Actions
{
    [Serializable]
    public class DEFMODParameterAction : DEAction
    {
        [SerializeField] public string parameterName;
        [SerializeField] public int parameterValue;
        
        public DEActionId ActionId => DEActionId.FMODParameter;
        
        public bool IsDebugIgnorable => false;

        public System.Collections.IEnumerator Execute()
        {
            // The track id is fixed to P9HanoiAltar whatever the configuration, so only
            // parameterName and parameterValue vary between instances of this action.
            MusicManager.Instance.SetPlayingBGMParameter(new DEMusicTrack(DETrackId.P9HanoiAltar, parameterName, parameterValue));
            yield return null;
        }
    }
}
