/*
 * Plays Timeline cutscenes through one PlayableDirector and restores the desktop when the director
 * stops. PlayCutscene picks the timeline list from the current save user and finds the asset for
 * the requested id. It then records the id, plays the asset and broadcasts a start event. The
 * director's stopped callback, HandleFinishCutscene, clears that state, turns cutscene input off,
 * re-enables the taskbar, fades out any blocking screen, broadcasts a finish event and returns
 * cutscene-mode windows to normal. Timeline behaviours share state with this controller through
 * its static properties and register helpers through the two Set...Instance methods. While a
 * cutscene id is set, mouse-down OS events go to the registered mascot controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cutscene.Window;
using Event;
using JetBrains.Annotations;
using Program;
using Program.Tower.Navigation;
using Progress;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using Utils;
using Windows;
using Object = UnityEngine.Object;

namespace Cutscene
{
	public class CutsceneController : OS.SceneBootstrappable, IDESubscriber<DEOSEvent>
	{
		public override OS.DESceneType[] GetTargetScenes()
		{
			// The controller is bootstrapped for the Login and Desktop scene types.
			return new[] { OS.DESceneType.Login, OS.DESceneType.Desktop };
		}
		
		public override Cysharp.Threading.Tasks.UniTask Initialize()
		{
			// Needs no asynchronous setup, so it returns an already-completed task.
			return Cysharp.Threading.Tasks.UniTask.CompletedTask;
		}
		
		public static GameObject LastSpawnedCutsceneGameObject { get; set; }
		/// <summary>
		/// BlockingScreenModeBehaviour stores a blocking screen here when a clip raises it. Both
		/// that behaviour and HandleFinishCutscene fade out whatever screen is stored.
		/// </summary>
		public static BlockingScreenController CutsceneBlockingScreen { get; set; }
		public static CutsceneController Instance { get; private set; }

		[SerializeField] private PlayableDirector playableDirector;
		/// <summary>
		/// Used when there is no SaveDataManager or the user is NotSet. The other lists below are
		/// picked by the current save user in GetPlayableAsset.
		/// </summary>
		[SerializeField] private List<DECutsceneTimeline> generalCutsceneTimelines;

		[SerializeField] private List<DECutsceneTimeline> halibutCutsceneTimelines;
		[SerializeField] private List<DECutsceneTimeline> maxCutsceneTimelines;
		[SerializeField] private List<DECutsceneTimeline> adminCutsceneTimelines;
		[SerializeField] private List<DECutsceneTimeline> safeModeCutsceneTimelines;
		[SerializeField] private List<DECutsceneTimeline> guppyCutsceneTimelines;
		
		[SerializeField] private List<DECutsceneTimeline> showcaseCutsceneTimelines;
		
		/// <summary>
		/// DECutscene.None means no cutscene. PlayCutscene sets this field and HandleFinishCutscene
		/// resets it.
		/// </summary>
		private DECutscene currentPlayingCutscene;
		private CutsceneBackgroundController cutsceneBackgroundController;
		private PizarroController pizarroController;

		private void Awake()
		{
			// If a second controller wakes while one already exists, it destroys its own
			// GameObject and the first stays as Instance.
			if (Instance && Instance != this)
			{
				// There can only be one
				Destroy(gameObject);
				return;
			}

			Instance = this;
		}

		private void Start()
		{
			currentPlayingCutscene = DECutscene.None;

			// Subscribing to the director's stopped event routes every stop, whether the timeline
			// ends or StopCutscene is called, through HandleFinishCutscene.
			DEOSObserver.Instance.AddSubscriber(this, false);
			playableDirector.stopped += HandleFinishCutscene;
		}

		private void OnDestroy()
		{
			// The stop happens while the stopped handler is still attached, so it can go through
			// the normal finish path before the handler is removed.
			StopCutscene();
			DEOSObserver.Instance.DeleteSubscriber(this);
			playableDirector.stopped -= HandleFinishCutscene;
		}

		public void ReceiveMessage(DEOSEvent deEvent)
		{
			// Clicks made while the application is unfocused are ignored.
			if (!Application.isFocused)
			{
				return;
			}
			
			// Only mouse-down events are forwarded, and only while a cutscene id is set and a
			// mascot controller has registered.
			if (currentPlayingCutscene == DECutscene.None || 
			    deEvent.OSEventType is not DEOSEventType.MouseDown || !pizarroController)
			{
				return;
			}

			pizarroController.OnClickPizarroCutsceneBehavior();
		}

		private void HandleFinishCutscene(PlayableDirector director)
		{
			StopCutscene();

			// The id is captured before it is reset so the finished event can report which
			// cutscene ended.
			DECutscene finishedCutscene = currentPlayingCutscene;
			// Clearing both the asset and the id makes IsCutscenePlaying return false.
			playableDirector.playableAsset = null;
			currentPlayingCutscene = DECutscene.None;
			// The mascot reference is dropped, so the next cutscene must register one again
			// through SetMascotControllerInstance.
			pizarroController = null;
			
			DEInput.InputController.Instance.SetCutsceneInput(false);
			
			if (DesktopExplorerUtils.IsDesktopScene(DESceneUtils.GetCurrentActiveScene()))
			{
				// The taskbar and control panel are only touched while this controller's scene is
				// still loaded. This skips the step during teardown, as when OnDestroy stops the
				// cutscene.
				if (gameObject.scene.isLoaded)
				{
					GameObject.Find("Taskbar")?.GetComponent<TaskbarController>()?.SetTaskbarInteractable(true);
					OS.ControlPanelController.Instance.ResetTimeElapsedSinceInteraction();
				}
			}
			
			// The screen is faded to 0 alpha over 0 seconds and removed from the window manager in
			// the fade's callback. It is copied to a local first so the callback holds that screen
			// even if the static property changes later.
			if (CutsceneBlockingScreen)
			{
				// don't want to spawn new blocking screen just remove the old one
				var closeBlockingScreen = CutsceneBlockingScreen;
				closeBlockingScreen.UpdateBlockingScreenAlpha(0f, 0f, () => { DEWindowManager.Instance?.RemoveFocusable(closeBlockingScreen); });
			}
			
			// The event is sent after input, taskbar and blocking screen have been restored, so
			// listeners see the desktop back in its normal state.
			DECutsceneEvent.Sender.SendCutsceneFinishedEvent(finishedCutscene);

			if (DEWindowManager.Instance)
			{
				// return all windows in WindowMode.Cutscene to normal mode after cutscene is finished
				foreach (var window in DEWindowManager.Instance.GetAllWindows().Where(windowCon => windowCon.windowMode == WindowMode.Cutscene))
				{
					window.SetWindowMode(WindowMode.Normal);
				}
			}
		}
		
		public void PlayCutscene(DECutscene cutsceneId)
		{
			// Blocking and stay-on-top windows are closed first, even if the lookup below fails.
			DEWindowManager.Instance.CloseAllBlockingAndStayOnTopWindows();
			var playableAsset = GetPlayableAsset(cutsceneId);
			// If the director or the asset is missing, the call only logs. State stays unchanged
			// and no start event is sent.
			if (!playableDirector)
			{
				Debug.Log("Error - CutsceneController: Missing PlayableDirector");
			}
			else if (!playableAsset)
			{
				Debug.Log($"Error - CutsceneController: Unable to retrieve cutscene with ID {cutsceneId}");
			}
			else
			{
				// The id is recorded before the start event so listeners can read it through
				// GetCurrentPlayingCutsceneId.
				currentPlayingCutscene = cutsceneId;
				playableDirector.playableAsset = playableAsset;
				playableDirector.Play();
				DECutsceneEvent.Sender.SendCutsceneStartedEvent(cutsceneId);
			}
		}
		
		public bool IsCutscenePlaying()
		{
			// Returns true if either the id is set or an asset is still assigned. A Unity object
			// converts to bool as "not null and not destroyed".
			return currentPlayingCutscene != DECutscene.None || playableDirector.playableAsset;
		}

		public void StopCutscene()
		{
			// Stopping raises the director's stopped event, which runs HandleFinishCutscene.
			playableDirector?.Stop();
		}
		
		public void PauseCutscene()
		{
			// Freezes the timeline by setting the root playable's speed to 0, and ResumeCutscene
			// sets it back to 1. Both need a valid graph with a root playable at index 0, which
			// only exists once a cutscene has been started.
			playableDirector?.playableGraph.GetRootPlayable(0).SetSpeed(0);
		}
		
		public void ResumeCutscene()
		{
			playableDirector?.playableGraph.GetRootPlayable(0).SetSpeed(1);
		}

		public void RemoveHighlightedCutsceneAssets()
		{
			cutsceneBackgroundController?.DeleteHighlightAsset();
		}

		public DECutscene GetCurrentPlayingCutsceneId()
		{
			return currentPlayingCutscene;
		}

		public DECutsceneState GetCutsceneState()
		{
			// Reports Stopped when there is no director or no valid graph. A valid graph in any
			// state other than Paused or Playing throws.
			if (!playableDirector || !playableDirector.playableGraph.IsValid())
			{
				return DECutsceneState.Stopped;
			}

			return playableDirector.state switch
			{
				PlayState.Paused => DECutsceneState.Paused,
				PlayState.Playing => DECutsceneState.Playing,
				_ => throw new ArgumentOutOfRangeException()
			};
		}

		[CanBeNull]
		private PlayableAsset GetPlayableAsset(DECutscene cutsceneId)
		{
			// This empty list is replaced in every branch below. An unknown user enum value
			// throws.
			var currentCutsceneTimelines = new List<DECutsceneTimeline>();

			if (SaveDataManager.Instance)
			{
				switch (SaveDataManager.Instance.GetCurrentUser())
				{
					case DEUser.Halibut:
						currentCutsceneTimelines = halibutCutsceneTimelines;
						break;
					case DEUser.Maximus:
						currentCutsceneTimelines = maxCutsceneTimelines;
						break;
					case DEUser.Admin:
						currentCutsceneTimelines = adminCutsceneTimelines;
						break;
					case DEUser.SafeMode:
						currentCutsceneTimelines = safeModeCutsceneTimelines;
						break;
					// All G-prefixed users share the Guppy timeline list.
					case DEUser.GHalibut:
					case DEUser.GMaximus:
					case DEUser.GAdmin:
					case DEUser.Guppy:
						currentCutsceneTimelines = guppyCutsceneTimelines;
						break;
					case DEUser.ShowcaseDemoUser:
						currentCutsceneTimelines = showcaseCutsceneTimelines;
						break;
					case DEUser.NotSet:
						currentCutsceneTimelines = generalCutsceneTimelines;
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			else
			{
				currentCutsceneTimelines = generalCutsceneTimelines;
			}
			
			// Returns the asset of the first entry whose id matches, so duplicates after it are
			// never used. Returns null when nothing matches.
			return (from cutscene in currentCutsceneTimelines where cutscene.cutsceneId == cutsceneId
				select cutscene.playableAsset).FirstOrDefault();
		}

		/// <summary>
		/// Lets a scene object register itself so RemoveHighlightedCutsceneAssets can reach it.
		/// </summary>
		public void SetBackgroundControllerInstance(CutsceneBackgroundController backgroundController)
		{
			cutsceneBackgroundController = backgroundController;
		}
		
		/// <summary>
		/// Registering a controller here enables the mouse-down forwarding in ReceiveMessage until
		/// the cutscene finishes.
		/// </summary>
		public void SetMascotControllerInstance(PizarroController controller)
		{
			pizarroController = controller;
		}
    }

	/// <summary>
	/// Inspector entry pairing a cutscene id with its Timeline asset. GetPlayableAsset searches
	/// lists of these entries.
	/// </summary>
	[Serializable]
	public class DECutsceneTimeline
	{
		public DECutscene cutsceneId;
		public PlayableAsset playableAsset;
	}
}
