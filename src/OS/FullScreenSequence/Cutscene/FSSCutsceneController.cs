/*
 * Plays full-screen sequence cutscenes on a single PlayableDirector, chosen by DEFSSCutscene id,
 * and broadcasts their start and end through DEFFSCutsceneObserver. Awake builds the id-to-asset
 * table and clears the current id, and Start hooks the director's played and stopped events, so
 * PlayCutscene is meant to run after both. PlayCutscene records the id, swaps in the asset and
 * plays it, and the director's own events then raise CutsceneStart and, on finishing, CutsceneEnd
 * before the id resets to None. The pause, resume and skip methods act on whatever asset the
 * director currently holds.
 */
using System;
using System.Collections.Generic;
using Event;
using Event.FullScreenSequence;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Playables;

namespace OS.FullScreenSequence.Cutscene
{
    public class FSSCutsceneController : SerializedMonoBehaviour
    {
        #region SERIALIZED FIELDS

        [SerializeField] private PlayableDirector playableDirector;

        [Header("Post NextRooms FFS Cutscenes")]
        [SerializeField] private PlayableAsset statuePlayableAsset;
        [SerializeField] private PlayableAsset mallIntroPlayableAsset;
        [SerializeField] private PlayableAsset fountainPlayableAsset;
        
        [Header("Admin Interlude FFS Cutscenes")]
        [SerializeField] private PlayableAsset adminInterludeIntroPlayableAsset;
        [SerializeField] private PlayableAsset adminInterludeCutscenePlayableAsset;
        
        [Header("Max Redacted FFS Cutscenes")]
        [SerializeField] private PlayableAsset maxRedactedPlayableAsset;

        #endregion
        
        #region FIELDS

        /// <summary>
        /// Filled once in Awake; an id with no entry, including None, yields a null asset and
        /// PlayCutscene refuses it.
        /// </summary>
        private Dictionary<DEFSSCutscene, PlayableAsset> ffsPlayableAssets;
        /// <summary>
        /// None means idle; IsCutscenePlaying and both broadcast events read this value.
        /// </summary>
        private DEFSSCutscene currentPlayingCutscene;

        #endregion

        #region UNITY CALLBACKS

        private void Awake()
        {
            currentPlayingCutscene = DEFSSCutscene.None;
            ffsPlayableAssets = new Dictionary<DEFSSCutscene, PlayableAsset>
            {
                { DEFSSCutscene.StatueCutscene, statuePlayableAsset },
                { DEFSSCutscene.PostMallIntro, mallIntroPlayableAsset },
                { DEFSSCutscene.MaxFountainCutscene, fountainPlayableAsset },
                { DEFSSCutscene.AdminInterludeIntro, adminInterludeIntroPlayableAsset },
                { DEFSSCutscene.AdminInterludeCutscene, adminInterludeCutscenePlayableAsset },
                { DEFSSCutscene.MaxRedactedCutscene, maxRedactedPlayableAsset }
            };
        }
        
        private void Start()
        {
            playableDirector.played += HandleCutsceneStarted;
            // Stopped also fires when the timeline reaches its end, because PlayCutscene sets
            // extrapolation to None.
            playableDirector.stopped += HandleFinishCutscene;
        }

        private void HandleCutsceneStarted(PlayableDirector director)
        {
            OnFFSCutsceneStarted();
        }
        
        private void HandleFinishCutscene(PlayableDirector director)
        {
            // The end event is sent before the id is reset to None, so listeners still receive the
            // id of the cutscene that just finished.
            OnFFSCutsceneFinished();
            StopCutscene();
            
            currentPlayingCutscene = DEFSSCutscene.None;
        }

        #endregion
        
        #region FULLSCREEN SEQUENCE EVENTS

        private void OnFFSCutsceneStarted()
        {
            DEFFSCutsceneObserver.Instance.SendMessage(new DEFFSCutsceneEvent(FFSCutsceneEventType.CutsceneStart,
                currentPlayingCutscene));
        }

        private void OnFFSCutsceneFinished()
        {
            DEFFSCutsceneObserver.Instance.SendMessage(new DEFFSCutsceneEvent(FFSCutsceneEventType.CutsceneEnd,
                currentPlayingCutscene));
        }
        
        #endregion

        #region PUBLIC METHODS

        public void PlayCutscene(DEFSSCutscene cutsceneId, bool fastForward = false)
        {
            var playableAsset = GetPlayableAsset(cutsceneId);
            if (!playableDirector)
            {
                Debug.Log($"Error - CutsceneController: Missing PlayableDirector");
                return;
            }
            
            if (!playableAsset)
            {
                Debug.Log($"Error - CutsceneController: Unable to retrieve cutscene with ID {cutsceneId}");
                return;
            }

            // Set before Play so the CutsceneStart event raised from the played callback carries
            // this id rather than the previous one.
            currentPlayingCutscene = cutsceneId;

            playableDirector.playableAsset = playableAsset;
            // With no extrapolation the director stops at the timeline's end instead of holding or
            // looping, which raises stopped and runs HandleFinishCutscene.
            playableDirector.extrapolationMode = DirectorWrapMode.None;
            playableDirector.Play();
            
            // The graph exists only once Play has built it, so the speed is set afterwards;
            // fast-forward runs the root playable at 5x, so a 10-second timeline lasts about 2
            // seconds.
            var rootPlayable = playableDirector.playableGraph.GetRootPlayable(0);
            rootPlayable.SetSpeed(fastForward ? 5f : 1f);
        }

        private PlayableAsset GetPlayableAsset(DEFSSCutscene cutsceneId)
        {
            return ffsPlayableAssets.GetValueOrDefault(cutsceneId);
        }

        public bool IsCutscenePlaying()
        {
            return currentPlayingCutscene != DEFSSCutscene.None;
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
            // A missing director counts as Stopped; with a director, any state other than Paused
            // or Playing throws ArgumentOutOfRangeException.
            if (!playableDirector) return global::Cutscene.DECutsceneState.Stopped;

            return playableDirector.state switch
            {
                PlayState.Paused => global::Cutscene.DECutsceneState.Paused,
                PlayState.Playing => global::Cutscene.DECutsceneState.Playing,
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        /// <summary>
        /// Advances past the floating-text clip that is currently playing, then resumes. It walks
        /// the root playable's inputs two levels down and takes the remaining duration of a playing
        /// SpawnFloatingTextBehaviour playable; break leaves only the inner loop, so a match under
        /// a later sub-input overrides an earlier one. Example: director time 10, clip duration 4,
        /// clip time 1.5 gives target 11.5.
        /// </summary>
        public void ResumeAndSkipCurrentClip()
        {
            if (!playableDirector || !playableDirector.playableGraph.IsValid()) return;

            var rootPlayable = playableDirector.playableGraph.GetRootPlayable(0);
            var originalTime = playableDirector.time;
            var targetTime = originalTime;

            var subInputCount = rootPlayable.GetInputCount();
            for (var s = 0; s < subInputCount; s++)
            {
                var subPlayable = rootPlayable.GetInput(s);
                var tracksInputCount = subPlayable.GetInputCount();

                for (var t = 0; t < tracksInputCount; t++)
                {
                    var trackPlayable = subPlayable.GetInput(t);
                    if (!trackPlayable.IsValid()) continue;
                    if (trackPlayable.GetPlayState() != PlayState.Playing) continue;
                    if (trackPlayable.GetPlayableType() != typeof(global::Cutscene.FullScreenSequence.SpawnFloatingTextBehaviour)) continue;

                    var durationRemaining = trackPlayable.GetDuration() - trackPlayable.GetTime();
                    targetTime = originalTime + durationRemaining;
                    break;
                }
            }

            // With no matching clip the target equals the current time, so the director only
            // resumes; Evaluate applies the state at the new time before playback continues.
            if (targetTime > originalTime)
            {
                playableDirector.time = targetTime;
                playableDirector.Evaluate();
            }

            playableDirector.Resume();
        }

        public void ResumeCutscene()
        {
            playableDirector?.Resume();
        }
        
        #endregion
        
        #region DISPOSAL METHODS

        private void OnDestroy()
        {
            StopCutscene();
            
            // Uses the same handler methods as Start so the subscriptions actually come off.
            playableDirector.played -= HandleCutsceneStarted;
            playableDirector.stopped -= HandleFinishCutscene;
        }

        #endregion
        
        #region GETTERS

        public DEFSSCutscene GetCurrentPlayingCutsceneId()
        {
            return currentPlayingCutscene;
        }
        
        #endregion
    }
}
