/*
 * Plays timeline cutscenes chosen by id through one PlayableDirector and reports their start and
 * end. Each id maps to a timeline asset plus a wrap mode. The director's played and stopped
 * callbacks send start and end events through the cutscene observer, tagged with the current id.
 * When a cutscene ends, the id resets to None and the taskbar becomes interactable again.
 */
using Event;
using Event.NextRooms;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Program.NextRooms.Cutscene
{
    public class NextRoomsCutsceneController : SerializedMonoBehaviour
    {
        [SerializeField]
        private PlayableDirector playableDirector;

        [OdinSerialize]
        private Dictionary<DENextRoomCutscene, DENextRoomCutsceneTimeline> nextRoomCutsceneTimelines;

        /// <summary>
        /// None means idle: the id is set when a cutscene plays and reset to None when the director
        /// stops.
        /// </summary>
        private DENextRoomCutscene currentPlayingCutscene;

        private void Start()
        {
            currentPlayingCutscene = DENextRoomCutscene.None;
            playableDirector.played += HandleCutsceneStarted;
            playableDirector.stopped += HandleFinishCutscene;
        }

        private void HandleCutsceneStarted(PlayableDirector director)
        {
            OnNextRoomCutsceneStarted();
        }

        private void OnNextRoomCutsceneStarted()
        {
            DENextRoomCutsceneObserver.Instance.SendMessage(new DENextRoomCutsceneEvent(NextRoomCutsceneEventType.CutsceneStart, currentPlayingCutscene));
        }

        private void OnNextRoomCutsceneFinished()
        {
            DENextRoomCutsceneObserver.Instance.SendMessage(new DENextRoomCutsceneEvent(NextRoomCutsceneEventType.CutsceneEnd, currentPlayingCutscene));
        }

        public void PlayCutscene(DENextRoomCutscene cutsceneId, bool fastForward = false)
        {
            var cutsceneAsset = GetPlayableAsset(cutsceneId);
            var playableAsset = cutsceneAsset.playableAsset;

            if (playableDirector == null)
            {
                Debug.Log("Error - CutsceneController: Missing PlayableDirector");
                return;
            }

            if (playableAsset == null)
            {
                Debug.Log($"Error - CutsceneController: Unable to retrieve cutscene with ID {cutsceneId}");
                return;
            }

            // Set before Play so the start event raised by the director carries this id.
            currentPlayingCutscene = cutsceneId;
            playableDirector.playableAsset = playableAsset;
            playableDirector.extrapolationMode = cutsceneAsset.directorWrapMode;
            
            playableDirector.Play();
        
            // The graph exists only once Play has run, so the speed is set afterwards; a speed of
            // 5 plays a 10 s timeline in 2 s.
            playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(fastForward ? 5 : 1);
        }

        private DENextRoomCutsceneTimeline GetPlayableAsset(DENextRoomCutscene cutsceneId)
        {
            return nextRoomCutsceneTimelines.GetValueOrDefault(cutsceneId);
        }
        
        public bool IsCutscenePlaying()
        {
            return currentPlayingCutscene != DENextRoomCutscene.None;
        }

        public void StopCutscene()
        {
            playableDirector?.Stop();
        }

        public void PauseCutscene()
        {
            playableDirector?.Pause();
        }
        
        public global::Cutscene.DECutsceneState GetCutsceneState()
        {
            // No director counts as Stopped, and any state other than Paused or Playing throws.
            if (playableDirector == null) return global::Cutscene.DECutsceneState.Stopped;
            return playableDirector.state switch
            {
                PlayState.Paused => global::Cutscene.DECutsceneState.Paused,
                PlayState.Playing => global::Cutscene.DECutsceneState.Playing,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public void ResumeCutscene()
        {
            playableDirector?.Resume();
        }

        private void OnDestroy()
        {
            // Stopping before unsubscribing lets a running cutscene still send its end event.
            StopCutscene();
            playableDirector.played -= HandleCutsceneStarted;
            playableDirector.stopped -= HandleFinishCutscene;
        }

        private void HandleFinishCutscene(PlayableDirector director)
        {
            // The end event is sent before the id resets to None. The taskbar is re-enabled only
            // if an object named Taskbar with a TaskbarController exists.
            OnNextRoomCutsceneFinished();
            StopCutscene();
            currentPlayingCutscene = DENextRoomCutscene.None;

            TaskbarController taskbarController = GameObject.Find("Taskbar")?.GetComponent<TaskbarController>();
            if (taskbarController is null)
            {
                return;
            }

            taskbarController.SetTaskbarInteractable(true);
        }
        
        public DENextRoomCutscene GetCurrentPlayingCutsceneId()
        {
            return currentPlayingCutscene;
        }
    }

    /// <summary>
    /// Pairs a timeline asset with the wrap mode that PlayCutscene applies as the director's
    /// extrapolationMode.
    /// </summary>
    [Serializable]
    public class DENextRoomCutsceneTimeline
    {
        public PlayableAsset playableAsset;
        public DirectorWrapMode directorWrapMode;
    }
}
