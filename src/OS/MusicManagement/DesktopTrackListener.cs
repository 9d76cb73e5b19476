/*
 * Chooses and drives desktop background music when track-trigger events arrive. For each event it
 * picks a track list by the current save-data user, and the three G users share one list. A
 * TrackTrigger event evaluates every track's trigger conditions, applies the chosen track's
 * parameters and then starts it. A ParameterTrigger event re-applies parameters to whichever
 * listed track matches MusicManager's main track. The component registers with the observer in
 * Awake and unregisters in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Audio;
using Cysharp.Threading.Tasks;
using Event;
using Progress;
using UnityEngine;

namespace OS.MusicManagement
{
    public class DesktopTrackListener : MonoBehaviour, IDESubscriber<DETrackTriggerEvent>
    {
        [SerializeField] public List<DEDesktopTrack> halibutDesktopTracks;
        [SerializeField] public List<DEDesktopTrack> maxDesktopTracks;
        [SerializeField] public List<DEDesktopTrack> adminDesktopTracks;
        [SerializeField] public List<DEDesktopTrack> guppyDesktopTracks;

        private void Awake()
        {
            DETrackTriggerObserver.Instance.AddSubscriber(this, true);
        }

        private void OnDestroy()
        {
            DETrackTriggerObserver.Instance.DeleteSubscriber(this);
        }

        /// <summary>
        /// Because this is async void, the observer's call returns at the first await and the
        /// condition checks finish later. A second event can therefore start and interleave before
        /// this one completes.
        /// </summary>
        public async void ReceiveMessage(DETrackTriggerEvent deEvent)
        {
            var currentUserId = SaveDataManager.Instance.GetCurrentUser();
            List<DEDesktopTrack> desktopTracks = null;

            switch (currentUserId)
            {
                case DEUser.Halibut:
                    desktopTracks = halibutDesktopTracks;
                    break;
                case DEUser.Maximus:
                    desktopTracks = maxDesktopTracks;
                    break;
                case DEUser.Admin:
                    desktopTracks = adminDesktopTracks;
                    break;
                case DEUser.GHalibut:
                case DEUser.GMaximus:
                case DEUser.GAdmin:
                    desktopTracks = guppyDesktopTracks;
                    break;
                // For any other user the list stays null, and the event is dropped by the check
                // below.
                default:
                    break;
            }

            if (desktopTracks is null)
            {
                return;
            }

            switch (deEvent.EventType)
            {
                case DETrackEventType.TrackTrigger:
                    var eligibleTracks = new List<DEDesktopTrack>();
                    // Conditions are awaited one at a time in list order, so eligibleTracks keeps
                    // the serialized order.
                    foreach (var eligibleTrack in desktopTracks)
                    {
                        var evaluatedConditions = await eligibleTrack.EvaluateTriggerConditions();
                        if (evaluatedConditions)
                        {
                            eligibleTracks.Add(eligibleTrack);
                        }
                    }

                    // If no condition passes, no track is started and no parameter is touched.
                    if (eligibleTracks.Count == 0)
                    {
                        return;
                    }

                    // Example: with tracks A, B and C where A and C pass, the warning is logged
                    // and C is selected as the last entry.
                    if (eligibleTracks.Count() > 1)
                    {
                        Debug.LogWarning("Multiple eligible tracks found! Review track conditions.");
                    }

                    //Last one selected in case there are multiple tracks to start, last is the most recent one
                    var selectedTrack = eligibleTracks.LastOrDefault();

                    if (selectedTrack)
                    {
                        await TriggerTrackParameter(selectedTrack);
                        // Parameters are applied first whether or not the track is already
                        // playing. If it is playing, only its parameters change and PlayMainTrack
                        // is skipped.
                        if (!AudioController.Instance.GetIsTrackPlaying(selectedTrack.trackId))
                        {
                            //Some tracks need to set params before playing to avoid popping
                            MusicManager.Instance.PlayMainTrack(selectedTrack.trackId, selectedTrack.trackNameLocKey);
                        }
                    }

                    break;
                case DETrackEventType.ParameterTrigger:
                    // Finds the manager's current main track in this user's list. If the main
                    // track comes from another list, nothing is changed.
                    var mainTrackId = MusicManager.Instance.GetMainTrackId();
                    var mainTrack = desktopTracks.FirstOrDefault(track => track.trackId == mainTrackId);

                    if (mainTrack)
                    {
                        await TriggerTrackParameter(mainTrack);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Evaluates every custom parameter of the track first and then sets each passing one on
        /// the track's FMOD event, in declaration order. Each value goes through
        /// SetPlayingBGMParameter, which can create the event instance if the track is not yet
        /// playing.
        /// </summary>
        private async UniTask TriggerTrackParameter(DEDesktopTrack playingTrack)
        {
            var checkForTriggeringParams = new List<DETrackParameter>();

            foreach (var trackParameter in playingTrack.customParameters)
            {
                var evaluateParam = await trackParameter.EvaluateParamTrigger();
                if (evaluateParam)
                {
                    checkForTriggeringParams.Add(trackParameter);
                }
            }

            foreach (var selectedParam in checkForTriggeringParams)
            {
                MusicManager.Instance.SetPlayingBGMParameter(new DEMusicTrack(playingTrack.trackId,
                    selectedParam.paramName, selectedParam.paramValue));
            }
        }
    }
}
