/*
 * Plays tower cutscenes by looking up the configured timeline for a cutscene ID, loading it into a
 * PlayableDirector and remembering which ID is current. PlayCutscene sets that ID, and the
 * director's stopped event, subscribed in Start, sets it back to None; IsCutscenePlaying and
 * GetCurrentPlayingCutsceneId read it. The start and finish notifications send the current ID
 * through the tower cutscene observer, so they report the right cutscene only while that ID is
 * still set. The static Instance lets other code reach the single controller in the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cutscene;
using Event;
using Event.Tower;
using UnityEngine;
using UnityEngine.Playables;
using DECutsceneState = Cutscene.DECutsceneState;

namespace Program.Tower.Cutscene
{
    public class TowerCutsceneController : MonoBehaviour
    {
        public static TowerCutsceneController Instance { get; private set; }

        [SerializeField] private PlayableDirector playableDirector;
        [SerializeField] private List<DETowerCutsceneTimeline> towerCutsceneTimelines;

        private DETowerCutscene currentPlayingCutscene;
        
        private void Awake()
        {
            // A second controller destroys its own GameObject, so Instance keeps pointing at the
            // first one.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            
            Instance = this;
        }

        private void Start()
        {
            // None means no cutscene is current, which is the value IsCutscenePlaying tests
            // against.
            currentPlayingCutscene = DETowerCutscene.None;
            playableDirector.stopped += HandleFinishCutscene;
        }

        public void PlayCutscene(DETowerCutscene cutsceneId, bool fastForward = false)
        {
            // The lookup runs before the director check; an unknown ID gives a null timeline, and
            // the ?. then gives a null asset, which is rejected below.
            var timeline = GetPlayableAsset(cutsceneId);
            var playableAsset = timeline?.playableAsset;
            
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
            
            // The ID is recorded before Play, so code that reads GetCurrentPlayingCutsceneId
            // during playback sees this cutscene.
            currentPlayingCutscene = cutsceneId;
            playableDirector.playableAsset = playableAsset;
            playableDirector.extrapolationMode = timeline.directorWrapMode;
            playableDirector.Play();

            // The root playable exists only after Play has built the graph, so the speed must be
            // set here; fast-forward runs at five times normal speed, so a 10-second timeline
            // takes 2 seconds.
            playableDirector.playableGraph.GetRootPlayable(0).SetSpeed(fastForward ? 5 : 1);
        }
        
        private DETowerCutsceneTimeline GetPlayableAsset(DETowerCutscene cutsceneId)
        {
            // If several entries share an ID, the first one in list order wins; with no match this
            // returns null.
            return towerCutsceneTimelines.FirstOrDefault(cutscene => cutscene.cutsceneId == cutsceneId);
        }

        public bool IsCutscenePlaying()
        {
            return currentPlayingCutscene != DETowerCutscene.None;
        }

        public void StopCutscene()
        {
            playableDirector?.Stop();
        }

        public void PauseCutscene()
        {
            playableDirector?.Pause();
        }

        public DECutsceneState GetCutsceneState()
        {
            // With no director, or a graph that is not valid (nothing played yet, or torn down
            // after a stop), the state is reported as Stopped.
            if (playableDirector == null || !playableDirector.playableGraph.IsValid())
            {
                return DECutsceneState.Stopped;
            }
            
            // Only Paused and Playing are mapped; any other PlayState throws
            // ArgumentOutOfRangeException.
            return playableDirector.state switch
            {
                PlayState.Paused => DECutsceneState.Paused,
                PlayState.Playing => DECutsceneState.Playing,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        public void OnTowerCutsceneStarted()
        {
            // Sends whatever ID is current, so it reports None if called when no cutscene was
            // started through PlayCutscene.
            DETowerCutsceneObserver.Instance.SendMessage(new DETowerCutsceneEvent(TowerCutsceneEventType.CutsceneStart, currentPlayingCutscene));
        }
        
        public void OnTowerCutsceneFinished()
        {
            DETowerCutsceneObserver.Instance.SendMessage(new DETowerCutsceneEvent(TowerCutsceneEventType.CutsceneEnd, currentPlayingCutscene));
        }

        public void ResumeCutscene()
        {
            playableDirector?.Resume();
        }

        private void OnDestroy()
        {
            StopCutscene();
            playableDirector.stopped -= HandleFinishCutscene;
        }

        /// <summary>
        /// Handles the director's stopped event; clearing the ID here is what makes
        /// IsCutscenePlaying return false once the director stops.
        /// </summary>
        private void HandleFinishCutscene(PlayableDirector director)
        {
            StopCutscene();
            
            currentPlayingCutscene = DETowerCutscene.None;
        }

        public DETowerCutscene GetCurrentPlayingCutsceneId()
        {
            return currentPlayingCutscene;
        }
    }
    
    /// <summary>
    /// One inspector entry pairing a cutscene ID with its timeline asset and the wrap mode given to
    /// the director when that timeline plays.
    /// </summary>
    [Serializable]
    public class DETowerCutsceneTimeline
    {
        public DETowerCutscene cutsceneId;
        public PlayableAsset playableAsset;
        public DirectorWrapMode directorWrapMode;
    }
}
