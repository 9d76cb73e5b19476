/*
 * Controls the VHS-store TV stack. Its feed sprites are shown at Initialize only when the
 * BrokenCircuitsA puzzle is cleared and the persisted cutscene flag is set, and SetTVFeed can
 * later switch them on with a staggered power-on animation. Using it while lit starts a 3D audio
 * event and pauses the Mall window's background music. Leave and minimizing both stop that audio,
 * dismiss the interactable and resume the music. Start caches the NextRoomWindowController from
 * the Mall window, which those music calls need.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Event.NextRooms;
using FMOD.Studio;
using FMODUnity;
using Models.NextRooms;
using Program.Mall;
using Program.NextRooms.Player;
using Progress.SaveData;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Windows;
using Sequence = DG.Tweening.Sequence;

namespace Program.NextRooms.InteractableObjects.VHSStore
{
    public class TVStackController : NextRoomsInteractable, INextRoomsAudioEmmiter
    {
        protected override NextRoomsInteractableType InteractableType => NextRoomsInteractableType.Directional;

        protected override NextRoomsInteractableAnimationType InteractableAnimationType =>
            NextRoomsInteractableAnimationType.NoAnimation;

        protected override string InteractableID => "XVhsStore_TVStack";

        [SerializeField]
        private List<SpriteRenderer> tvFeeds;

        [SerializeField]
        private string initialDialogueId = "TVStack_InitialDialogue";

        [SerializeField]
        private string lightsOffDialogueId = "TVStack_LightsOff";

        [SerializeField]
        private float animationDuration = 0.3f;

        [SerializeField]
        private Color animationColor = Color.white;

        private bool areLightsOn;
        private Dictionary<DENextRoomsDialogue, Action> dialogueActions = new();
        private bool hasSeenLightsOnCutscene;
        /// <summary>
        /// Holds the last event started in InteractAction so DismissStackTV can stop it.
        /// </summary>
        private EventInstance tvStackAudioEventInstance;
        private NextRoomWindowController nextRoomsWindowController;

        private void Start()
        {
            BindDialogueActions();
            DEWindowManager deWindowManager = DEWindowManager.Instance;
            WindowController mallWindowController = deWindowManager.GetWindow(DESoftwareType.Mall);
            // Assumes GetWindow finds a Mall window when Start runs.
            nextRoomsWindowController = mallWindowController.GetComponent<NextRoomWindowController>();
        }

        public override void Initialize()
        {
            base.Initialize();

            areLightsOn = Progress.SaveDataManager.Instance.IsPuzzleCleared(Progress.Puzzles.DEPuzzleId.BrokenCircuitsA);
            hasSeenLightsOnCutscene = NextRoomsPersistenceRepository.Instance.GetHasSeenLightsOffCutscene();
            // Feeds start on only when both conditions hold; otherwise they are hidden without
            // animation.
            SetTVFeed(areLightsOn && hasSeenLightsOnCutscene, false);
        }

        /// <summary>
        /// Turning off hides every feed at once and ignores animateTVs. Turning on with animation
        /// delays each feed by its index times 0.15 s, so four feeds would start at 0, 0.15, 0.3
        /// and 0.45 s.
        /// </summary>
        public void SetTVFeed(bool isOn, bool animateTVs)
        {
            for (int i = 0; i < tvFeeds.Count; i++)
            {
                var tvFeed = tvFeeds[i];
                if (isOn)
                {
                    if (animateTVs)
                        DOVirtual.DelayedCall(i * 0.15f, () => { PowerOnTV(tvFeed); });
                    else
                        tvFeed.gameObject.SetActive(true);
                }
                else
                {
                    tvFeed.gameObject.SetActive(false);
                }
            }
        }

        private void PowerOnTV(SpriteRenderer tvFeed)
        {
            tvFeed.gameObject.SetActive(true);

            if (!tvFeed)
                return;

            Color originalColor = tvFeed.color;
            Vector3 originalScale = tvFeed.transform.localScale;

            // The feed starts transparent and squashed to 0.02 on Y. It grows back over
            // animationDuration while fading in over 0.25 s, then flashes to animationColor and
            // back in two 0.1 s yoyo loops, then settles on its original color in 0.2 s. With the
            // default 0.3 s that is 0.7 s in all.
            var fadeAnimation = DOTween.Sequence();
            tvFeed.color = new Color(originalColor.r, originalColor.g, originalColor.b, 0); //Transparent
            tvFeed.transform.localScale = new Vector3(originalScale.x, 0.02f, originalScale.z);
            fadeAnimation.Append(tvFeed.transform.DOScaleY(originalScale.y, animationDuration).SetEase(Ease.OutQuad));
            fadeAnimation.Join(tvFeed.DOFade(1, 0.25f));
            fadeAnimation.Append(tvFeed.DOColor(animationColor, 0.1f).SetLoops(2, LoopType.Yoyo));
            fadeAnimation.Append(tvFeed.DOColor(originalColor, 0.2f));
        }

        private void BindDialogueActions()
        {
            DENextRoomsDialogue leaveDialogue = InteractableDialogues.GetDialogueById("Leave");
            dialogueActions.Add(leaveDialogue, DismissStackTV);
        }

        private void DismissStackTV()
        {
            // Stops the TV audio before the background music resumes.
            Audio.AudioController.Instance.StopOneShotEvent(tvStackAudioEventInstance);
            DismissInteractable();
            nextRoomsWindowController.ResumeBackgroundMusic();
        }

        public override void OnNextRoomsMinimized()
        {
            // Minimizing runs the same teardown as Leave.
            DismissStackTV();
        }

        public override void InteractAction()
        {
            base.InteractAction();
            if (areLightsOn)
            {
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(initialDialogueId), dialogueActions);
                tvStackAudioEventInstance =
                    Audio.AudioController.PlayNextRooms3DAudioEvent(Audio.FMODEvents.Instance.nr_tvStack, transform);
                nextRoomsWindowController.PauseBackgroundMusic();
            }
            else
            {
                // The lights-off branch plays no audio and leaves the music untouched.
                DEMallEvent.Sender.SendConversationEvent(InteractableDialogues.GetDialogueById(lightsOffDialogueId), dialogueActions);
            }
        }

        /// <summary>
        /// The single-argument form always animates.
        /// </summary>
        public void SetTVFeed(bool setTVFeedOn)
        {
            SetTVFeed(setTVFeedOn, true);
        }

        public void InitializeEmmiter()
        {
        }

        public void DestroyEmmiter()
        {
        }
    }
}
