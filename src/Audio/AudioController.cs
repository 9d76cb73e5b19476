/*
 * Central FMOD audio hub that stays alive across scenes as one static Instance. Awake fetches the
 * four buses and applies the saved volume and mute settings for each channel; the other methods
 * create, track, pause, fade and stop event instances. Instances go into separate lists by purpose
 * (ambient, user music, 3D next-rooms, wallpaper, FSS, managed one-shots), so each group can be
 * paused or torn down on its own, and CleanUp walks those lists on destroy or log-off. Music
 * tracks are found by DETrackId through activeTrackDict, which maps a track to its event GUID, and
 * then by matching that GUID against userEventInstances. Stop and pause fades set the TriggerFade
 * parameter, then wait three seconds under a per-track CancellationTokenSource that a later play,
 * resume or fade can cancel. A small extension class maps each channel to its localized mixer
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FMOD.Studio;
using System.Threading;
using Cysharp.Threading.Tasks;
using Utils;
using FMODUnity;
using OS;
using OS.MusicManagement;
using Progress;


namespace Audio {
	/// <summary>
	/// AudioController Script to handle all FMOD Audios used in DE
	/// </summary>
	public class AudioController : SceneBootstrappable {
		/// <summary>
		/// Set by the first Awake to run; static methods here such as PlayInterruptableEvent and
		/// PlayNextRooms3DAudioEvent reach instance state through it.
		/// </summary>
		public static AudioController Instance;

		/// <summary>
		/// Last volume applied per channel, in the 0 to 1 range the FMOD bus expects.
		/// GetAudioChannelVolume reads these fields, so a muted channel reads back as 0, not as its
		/// saved level.
		/// </summary>
		[SerializeField, Range(0f, 1f)] private float masterVolume = 1f;
		[SerializeField, Range(0f, 1f)] private float sfxVolume = 1f;
		[SerializeField, Range(0f, 1f)] private float musicVolume = 1f;
		[SerializeField, Range(0f, 1f)] private float ambienceVolume = 1f;
		
		/// <summary>
		/// Bus handles are filled in Awake by path. They must be fetched before
		/// InitializeAudioLevels, since SetAudioChannelVolume writes straight to them.
		/// </summary>
		private FMOD.Studio.Bus masterBus;
		private FMOD.Studio.Bus musicBus;
		private FMOD.Studio.Bus ambienceBus;
		private FMOD.Studio.Bus sfxBus;

		//ambience/white noise
		private EventInstance whiteNoiseAmbienceEventInstance = new EventInstance();

		// snapshots
		private static EventInstance highPassFilterSnapshot = new EventInstance();
		/// <summary>
		/// Both snapshots start as empty handles. Static fields are initialized before the instance
		/// dictionary below is built, so GlobalSnapshots starts out holding these empty handles,
		/// and PrepareGlobalSnapshots replaces them with real instances.
		/// </summary>
		private static EventInstance glitchFxSnapshot = new EventInstance();

		//key track id, value is fmod snapshot eventinstance
		public Dictionary<DETrackId, EventInstance> GlobalSnapshots = new() {
			{ DETrackId.HighPassSnapshot, highPassFilterSnapshot },
			{ DETrackId.GlitchSnapshot, glitchFxSnapshot }
		};

		/// <summary>
		/// Ambient and user lists are the ones CreateTrackEventInstance fills. Lookups such as
		/// GetUserEventInstanceByTrackId and the Contains checks compare handles by value.
		/// </summary>
		private List<EventInstance> ambientEventInstances = new List<EventInstance>();
		private List<EventInstance> userEventInstances = new List<EventInstance>();
		/// <summary>
		/// Static lists for 3D and managed one-shots, kept so the matching stop, pause and cleanup
		/// methods can reach instances that were already released to FMOD after starting.
		/// </summary>
		private readonly static List<EventInstance> NextRoomsAudioInstances = new List<EventInstance>();
		private readonly static List<EventInstance> ManagedOneShots = new List<EventInstance>();
		private readonly static List<EventInstance> WallpaperAudioInstances = new List<EventInstance>();
		private readonly static List<EventInstance> FSSAudioInstances = new List<EventInstance>();
		/// <summary>
		/// Time each one-shot GUID last played, in unscaled seconds, used by PlayOneShot to
		/// throttle repeats of the same event.
		/// </summary>
		private readonly static Dictionary<FMOD.GUID, float> oneShotLastPlayedTime = new Dictionary<FMOD.GUID, float>();

		private FMODUnity.EventReference playingMusic;
		/// <summary>
		/// One GUID per active track. TryAdd in AddTrackToEventInstances keeps the first GUID, and
		/// the stop methods remove the entry so the next play creates a fresh instance.
		/// </summary>
		private readonly Dictionary<DETrackId, FMOD.GUID> activeTrackDict = new Dictionary<DETrackId, FMOD.GUID>();

		/// <summary>
		/// Event parameter read by FadeTrack: 1 for fade in, 0 for fade out.
		/// </summary>
		const string FadeParameter = "TriggerFade";
		
		
		enum DEEventInstanceType {
			Ambient,
			User
		}

		public enum FadeDirection {
			FadeIn,
			FadeOut
		}

		/// <summary>
		/// At most one pending fade per track; starting a new fade, a play or a resume cancels and
		/// removes the old source first.
		/// </summary>
		Dictionary<DETrackId, CancellationTokenSource> fadeTokens = new Dictionary<DETrackId, CancellationTokenSource>();
		private const float DefaultOneShotCooldown = 0.1f;

		/// <summary>
		/// Holds only the most recent callback; each PlayOneShotEventWithCallback call replaces it.
		/// </summary>
		private FMOD.Studio.EVENT_CALLBACK callbackDelegate;
		/// <summary>
		/// Single slot for one named one-shot; registering again overwrites it.
		/// </summary>
		private (string, EventInstance) tempPlayingOneShotEvent;

		private static FMOD.Studio.EventInstance currentInterruptableEvent;
		
		/// <summary>
		/// Tracks inside the three-second wait of FadeOutAndStopPlayingBGM, which GetIsTrackPlaying
		/// reports as not playing even while their audio is still audible.
		/// </summary>
		private readonly HashSet<DETrackId> fadingOutTracks = new ();
		
		/// <summary>
		/// Bootstraps only in the Global scene.
		/// </summary>
		public override OS.DESceneType[] GetTargetScenes()
			=> new[]
			{
				DESceneType.Global
			};
		
		/// <summary>
		/// Nothing to await here; all setup happens in Awake.
		/// </summary>
		public override UniTask Initialize()
		{
			return UniTask.CompletedTask;
		}
		
		public void Awake()
		{
			// A duplicate controller destroys its own GameObject, but the rest of Awake still runs
			// on it, re-fetching buses and reapplying volumes.
			if (Instance && Instance != this) {
				Destroy(gameObject);
			} else {
				Instance = this;
				DontDestroyOnLoad(gameObject);
			}

			ambientEventInstances = new List<EventInstance>();
			userEventInstances = new List<EventInstance>();

			masterBus = RuntimeManager.GetBus("bus:/");
			musicBus = RuntimeManager.GetBus("bus:/Music");
			sfxBus = RuntimeManager.GetBus("bus:/SFX");
			ambienceBus = RuntimeManager.GetBus("bus:/Ambience");
			
			// Runs after the bus fetches because it writes volumes through those buses.
			InitializeAudioLevels();
		}

		private void InitializeAudioLevels()
		{
			var channels = (AudioChannel[])Enum.GetValues(typeof(AudioChannel));
			foreach (var channel in channels)
			{
				var savedVolume = DesktopExplorerUtils.GetChannelVolume(channel);
				// Saved level is applied first and then overridden with 0 if muted, so a muted
				// channel ends with both bus and field at 0.
				SetAudioChannelVolume(channel, savedVolume);

				if (DesktopExplorerUtils.IsChannelMuted(channel))
				{
					SetAudioChannelVolume(channel, 0);
				}
			}
		}

		/// <summary>
		/// Stores the value and pushes it to the bus. An AudioChannel value outside the four
		/// handled cases throws.
		/// </summary>
		public void SetAudioChannelVolume(AudioChannel channel, float volume)
		{
			switch (channel)
			{
				case AudioChannel.Master:
					masterVolume = volume;
					masterBus.setVolume(masterVolume);
					break;
				case AudioChannel.SFX:
					sfxVolume = volume;
					sfxBus.setVolume(sfxVolume);
					break;
				case AudioChannel.Music:
					musicVolume = volume;
					musicBus.setVolume(musicVolume);
					break;
				case AudioChannel.Ambience:
					ambienceVolume = volume;
					ambienceBus.setVolume(ambienceVolume);
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
			}
		}

		public float GetAudioChannelVolume(AudioChannel channel)
		{
			return channel switch
			{
				AudioChannel.Master => masterVolume,
				AudioChannel.SFX => sfxVolume,
				AudioChannel.Music => musicVolume,
				AudioChannel.Ambience => ambienceVolume,
				_ => throw new ArgumentOutOfRangeException(nameof(channel), channel, null)
			};
		}

		public void InitializeStartingAmbience()
		{
			//play white noise ambience as default unless mute setting is true
			if (!DesktopExplorerUtils.IsChannelMuted(AudioChannel.Ambience)) {
				ToggleWhiteNoiseAmbience(true);
			}
		}

		public void ToggleWhiteNoiseAmbience(bool isEnabled)
		{
			//check if event instance has already been iniatilized
			var alreadyExists = ambientEventInstances.Contains(whiteNoiseAmbienceEventInstance);
			if (isEnabled) {
				//if it doesn't exist in ambient list, instantiate and add to list
				if (!alreadyExists) {
					whiteNoiseAmbienceEventInstance = CreateTrackEventInstance(DEEventInstanceType.Ambient, DETrackId.WhiteNoiseAmbient);
				}

				// Start also runs when the instance already exists, which restarts an instance
				// that is already playing.
				whiteNoiseAmbienceEventInstance.start();
			} else {
				if (alreadyExists) {
					whiteNoiseAmbienceEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
					whiteNoiseAmbienceEventInstance.release();
					// Removing it from the list makes the next enable create a new instance, not
					// reuse the released handle.
					ambientEventInstances.Remove(whiteNoiseAmbienceEventInstance);
				} else {
					Debug.LogWarning("AudioController - Stopping Ambience White Noise before creating it");
				}
			}
		}
		
		/// <summary>
		/// Fire-and-forget playback with a per-event cooldown. With cooldown 0.1, a play at 10.00 s
		/// blocks a repeat at 10.05 s (0.05 &lt; 0.1) without updating the timestamp, and allows
		/// one at 10.12 s, which becomes the new timestamp. A cooldown of 0 or less skips
		/// throttling entirely.
		/// </summary>
		public static void PlayOneShot(EventReference fmodEvent, float cooldown = DefaultOneShotCooldown)
		{
			if (fmodEvent.IsNull) {
				Debug.LogWarning("AudioController - PlayOneShot: EventReference is null");
				return;
			}

			if (cooldown > 0f) {
				var key = fmodEvent.Guid;
				if (oneShotLastPlayedTime.TryGetValue(key, out float lastTime) && Time.unscaledTime - lastTime < cooldown) {
					return;
				}

				oneShotLastPlayedTime[key] = Time.unscaledTime;
			}

			RuntimeManager.PlayOneShot(fmodEvent);
		}

		/// <summary>
		/// Returns the started instance so the caller can stop it later. A null reference or an
		/// event FMOD cannot find gives back an empty handle instead of throwing.
		/// </summary>
		public EventInstance PlayOneShotEvent(EventReference fmodEvent)
		{
			if (fmodEvent.IsNull) {
				Debug.LogWarning("AudioController - PlayOneShotEvent: EventReference is null");
				return new EventInstance();
			}

			try {
				EventInstance eventInstance = CreateEventInstance(fmodEvent);
				eventInstance.start();

				return eventInstance;
			} catch (EventNotFoundException e) {
				Debug.LogWarning($"AudioController - PlayOneShotEvent: event not found ({fmodEvent.Guid}): {e.Message}");
				return new EventInstance();
			}
		}

		public void PlayManagedOneShotEvent(EventReference fmodEvent)
		{
			var instance = PlayOneShotEvent(fmodEvent);
			// An empty handle from a failed lookup is still added; CleanUp later stops and
			// releases whatever is in the list.
			ManagedOneShots.Add(instance);
		}

		public EventInstance PlayOneShotEventWithCallback(EventReference fmodEvent, FMOD.Studio.EVENT_CALLBACK eventCallback)
		{
			if (fmodEvent.IsNull) {
				Debug.LogWarning("AudioController - PlayOneShotEvent: EventReference is null");
				return new EventInstance();
			}

			try {
				EventInstance eventInstance = CreateEventInstance(fmodEvent);

				//callback delegate needs to be assigned to class property so that it persists and is accessible inside callback
				callbackDelegate = eventCallback;
				// Callback fires only on the STOPPED event type.
				eventInstance.setCallback(callbackDelegate, FMOD.Studio.EVENT_CALLBACK_TYPE.STOPPED);
				eventInstance.start();

				return eventInstance;
			} catch (EventNotFoundException e) {
				Debug.LogWarning($"AudioController - PlayOneShotEvent: event not found ({fmodEvent.Guid}): {e.Message}");
				return new EventInstance();
			}
		}

		public void RegisterPlayingOneShotEvent(string eventName, EventInstance eventInstance)
		{
			tempPlayingOneShotEvent = (eventName, eventInstance);
		}

		public void ClearTempPlayingOneShotEvent()
		{
			// Resets the slot to an empty name and an empty handle.
			tempPlayingOneShotEvent = ("", new EventInstance());
		}
		
		public (string, EventInstance) GetTempPlayingOneShotEvent() => tempPlayingOneShotEvent;
		
		private EventInstance CreateEventInstance(EventReference eventReference)
		{
			return RuntimeManager.CreateInstance(eventReference);
		}

		//interruptable event means the player cannot play any other event at the same time
		public static void PlayInterruptableEvent(EventReference fmodEvent)
		{
			//stop current event if possible
			if (currentInterruptableEvent.isValid()) {
				currentInterruptableEvent.stop(STOP_MODE.ALLOWFADEOUT);
				currentInterruptableEvent.release();
			}

			// Uses Instance because this method is static. The new instance is released right
			// after start, so FMOD frees it once it stops; the handle stays stored so a later call
			// or CleanUp can still stop it while it plays.
			currentInterruptableEvent = Instance.CreateEventInstance(fmodEvent);
			currentInterruptableEvent.start();
			currentInterruptableEvent.release();
		}
		
		//Next Rooms 3D Hooks
		public static void PlayNextRooms3DOneshot(EventReference fmodEvent, Transform targetTransform)
		{
			// Unlike PlayOneShotEvent, there is no null or not-found guard here.
			EventInstance eventInstance = RuntimeManager.CreateInstance(fmodEvent);

			eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(targetTransform));
			
			//assigning game object containing eventemitter component gives different loudness results than expected
			//need to set listener mask which assigns it to specific world audio listener through fmod implementation
			eventInstance.setListenerMask(4);
			NextRoomsAudioInstances.Add(eventInstance);
			eventInstance.start();
			// Released immediately so FMOD frees it after it finishes. The list entry stays so
			// Toggle3DAmbience and cleanup can still pause or stop it while it is valid.
			eventInstance.release();
		}
		
		public static void PlayFSS3DOneshot(EventReference fmodEvent, Transform targetTransform)
		{
			EventInstance eventInstance = RuntimeManager.CreateInstance(fmodEvent);

			eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(targetTransform));
			eventInstance.setListenerMask(2);
			
			FSSAudioInstances.Add(eventInstance);
			eventInstance.start();
			eventInstance.release();
		}
		
		/// <summary>
		/// Same FSS listener routing as PlayFSS3DOneshot, but the instance is neither released nor
		/// added to FSSAudioInstances; the returned handle is the caller's to stop.
		/// </summary>
		public EventInstance PlayFSS3DOneShotEvent(EventReference fmodEvent, Transform targetTransform)
		{
			if (fmodEvent.IsNull) {
				Debug.LogWarning("AudioController - PlayOneShotEvent: EventReference is null");
				return new EventInstance();
			}

			try {
				EventInstance eventInstance = CreateEventInstance(fmodEvent);
				
				eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(targetTransform));
				eventInstance.setListenerMask(2);
				
				eventInstance.start();

				return eventInstance;
			} catch (EventNotFoundException e) {
				Debug.LogWarning($"AudioController - PlayOneShotEvent: event not found ({fmodEvent.Guid}): {e.Message}");
				return new EventInstance();
			}
		}
    
		public static void PlayWallpaper3DOneshot(EventReference fmodEvent, Transform targetTransform)
		{
			EventInstance eventInstance = RuntimeManager.CreateInstance(fmodEvent);

			eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(targetTransform));
			
			eventInstance.setListenerMask(4);
			// Stored for StopScreensaver3DAmbience, which stops this list along with the FSS list.
			WallpaperAudioInstances.Add(eventInstance);
			eventInstance.start();
			eventInstance.release();
		}

		//used by NextRooms for 3d assigned sounds to game objects mostly
		public static EventInstance PlayNextRooms3DAudioEvent(EventReference fmodEvent, Transform targetTransform)
		{
			// Not released after start, so it stays alive until StopOneShotEvent or a cleanup
			// releases it.
			EventInstance eventInstance = Instance.CreateEventInstance(fmodEvent);

			//assigning game object containing eventemitter component gives different loudness results than expected
			//need to set listener mask which assigns it to specific world audio listener through fmod implementation
			eventInstance.setListenerMask(4);
            
			eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(targetTransform));
			NextRoomsAudioInstances.Add(eventInstance);
			eventInstance.start();

			return eventInstance;
		}

		/// <summary>
		/// Stops and releases any valid instance. The NextRoomsAudioInstances entry is dropped
		/// whether or not the handle was still valid.
		/// </summary>
		public void StopOneShotEvent(EventInstance eventInstance) 
		{ 
			if(eventInstance.isValid())
			{
				//set listener mask back to main listener
				eventInstance.setListenerMask(1);
				eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
				eventInstance.release();
			}

			if (NextRoomsAudioInstances.Contains(eventInstance)) {
				NextRoomsAudioInstances.Remove(eventInstance);
			}
		}

		public void Toggle3DAmbience(bool isEnabled)
		{
			// Pauses rather than stops, so disabling and re-enabling resumes each sound where it
			// was.
			foreach (var instance in NextRoomsAudioInstances) {
				instance.setPaused(!isEnabled);
			}
		}

		public void CleanupNextRooms3DInstances()
		{
			// Walks a copy, and the isValid filter skips handles FMOD already destroyed after a
			// fire-and-forget release.
			var instancesCopy = NextRoomsAudioInstances.ToList();
			
			foreach (var instance in instancesCopy.Where(evtInstance => evtInstance.isValid()))
			{
				instance.setListenerMask(1);
				instance.stop(STOP_MODE.IMMEDIATE);
				instance.release();
			}

			NextRoomsAudioInstances.Clear();
		}

		public void StopScreensaver3DAmbience()
		{
			// Invalid handles are skipped, yet both lists are cleared in full afterwards.
			foreach (var instance in WallpaperAudioInstances.Where(evtInstance => evtInstance.isValid()))
			{
				instance.setListenerMask(1);
				instance.stop(STOP_MODE.ALLOWFADEOUT);
				instance.release();
			}
			
			WallpaperAudioInstances.Clear();
			
			foreach (var instance in FSSAudioInstances.Where(evtInstance => evtInstance.isValid()))
			{
				instance.setListenerMask(1);
				instance.stop(STOP_MODE.ALLOWFADEOUT);
				instance.release();
			}
			
			FSSAudioInstances.Clear();
		}

		public void PrepareGlobalSnapshots(bool isEnabled)
		{
			// Walks a copy of the pairs so the loop can assign new instances into GlobalSnapshots
			// while iterating.
			foreach (KeyValuePair<DETrackId, EventInstance> eventPair in GlobalSnapshots.ToList())
			{
				var eventInstance = eventPair.Value;
				var alreadyExists = ambientEventInstances.Contains(eventInstance);

				if (isEnabled) {
					if (!alreadyExists) {
						// New snapshot instances are registered as ambient, so the Contains check
						// sees them on later calls and CleanUp stops them.
						eventInstance = CreateTrackEventInstance(DEEventInstanceType.Ambient, eventPair.Key);
						GlobalSnapshots[eventPair.Key] = eventInstance;
					}

					Debug.Log($"arming high pass snapshot event");
					eventInstance.start();
				}
				else
				{
					if (alreadyExists) {
						eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
						eventInstance.release();
						ambientEventInstances.Remove(eventInstance);
					}
					else {
						Debug.LogWarning($"AudioController - Stopping highPassFilterSnapshot before creating it");
					}
				}
			}
		}

		/// <summary>
		/// Sets a global Studio parameter shared by every event that reads it.
		/// </summary>
		public void ToggleHighPassParameter(float value)
		{
			Debug.Log($"setting triggerLowPassFilter param - {value}");
			RuntimeManager.StudioSystem.setParameterByName("triggerLowPassFilter", value);
		}	

		public void ToggleGlitchParameter(float value)
		{
			Debug.Log($"setting triggerGlitch param - {value}");
			RuntimeManager.StudioSystem.setParameterByName("triggerGlitch", value);
		}	
		
		/// <summary>
		/// Holds the glitch parameter at 1 for four seconds, clears MusicManager's current tracks,
		/// then returns the parameter to 0.
		/// </summary>
		public async UniTask TriggerGlitchParamWithTrackStop()
		{
			Instance.ToggleGlitchParameter(1);
			await UniTask.Delay(TimeSpan.FromSeconds(4));
			MusicManager.Instance.ClearCurrentTracks();
			Instance.ToggleGlitchParameter(0);
		}

		/// <summary>
		/// Returns null when the track has no GUID entry. When it has one but no user instance
		/// matches that GUID, it returns an empty handle rather than null, so callers checking only
		/// HasValue then act on an invalid handle.
		/// </summary>
		public EventInstance? GetUserEventInstanceByTrackId(DETrackId id)
		{
			if (!activeTrackDict.TryGetValue(id, out FMOD.GUID eventGuid)) {
				return null;
			}

			// Query all instances where the event description matches track guid
			var results = userEventInstances.Where(evt => {
				evt.getDescription(out EventDescription desc);
				desc.getID(out FMOD.GUID actualID);
				return actualID == eventGuid;
			}).ToList();

			return results.Any() ? results.First() : new EventInstance();
		}

		public bool GetIsTrackPlaying(DETrackId id)
		{
			// A track in its fade-out wait counts as stopped, so callers can start it again before
			// the old instance is released.
			if (fadingOutTracks.Contains(id))
				return false;
			
			EventInstance? eventInstanceQuery = Instance.GetUserEventInstanceByTrackId(id);

			if (eventInstanceQuery is not { } eventInstance)
				return false;
			
			eventInstance.getPlaybackState(out PLAYBACK_STATE playbackState);
			return playbackState == PLAYBACK_STATE.PLAYING;
		}

		public EventInstance AddTrackToEventInstances(DETrackId trackId)
		{
			// Any non-null lookup result is returned as is; a new instance is created only when
			// the track has no GUID entry yet.
			var instanceCheck = GetUserEventInstanceByTrackId(trackId);
			if (instanceCheck != null)
			{
				return instanceCheck.Value;
			}
			
			var eventInstance = CreateTrackEventInstance(DEEventInstanceType.User, trackId);
			
			eventInstance.getDescription(out EventDescription desc);
			// GUID read from the new instance is stored so later lookups can match the instance
			// back to this track.
			desc.getID(out FMOD.GUID guid);
			
			activeTrackDict.TryAdd(trackId, guid);
			return eventInstance;
		}

		public void PlayBGM(DETrackId trackId)
		{
			// A pending fade for this track is cancelled, and its instance is stopped and
			// forgotten, so playback starts on a fresh instance instead of one that is fading out
			// or about to pause.
			if (fadeTokens.TryGetValue(trackId, out var cancelTokenSource)) {
				cancelTokenSource.Cancel();
				var fadingEvent = GetUserEventInstanceByTrackId(trackId);
				if (fadingEvent.HasValue) {
					fadingEvent.Value.stop(STOP_MODE.ALLOWFADEOUT);
					fadingEvent.Value.release();
					userEventInstances.Remove(fadingEvent.Value);
				}

				activeTrackDict.Remove(trackId);
				fadeTokens.Remove(trackId);
			}
			
			var eventInstance = AddTrackToEventInstances(trackId);
			
			eventInstance.getPaused(out bool paused);
			// Unpauses before start so a track paused by FadeOutAndPauseBGM or PausePlayingBGM
			// becomes audible again.
			if (paused) {
				eventInstance.setPaused(false);
			}
			
			eventInstance.start();
		}
		
		public void FadeTrack(DETrackId trackId, FadeDirection fade)
		{
			// Creates and registers the track's instance if none exists, so fading an unknown
			// track leaves a new, unstarted instance in userEventInstances.
			EventInstance eventInstance = Instance.GetUserEventInstanceByTrackId(trackId) ?? Instance.AddTrackToEventInstances(trackId);

			// FadeIn (enum value 0) sets the parameter to 1; FadeOut sets it to 0.
			eventInstance.setParameterByName(FadeParameter, (int)fade == 0 ? 1 : 0);
		}

		public async UniTask FadeOutAndStopPlayingBGM(DETrackId trackId)
		{
			if (trackId == DETrackId.NotSet) {
				return;
			}
			
			var eventInstanceQuery = GetUserEventInstanceByTrackId(trackId);
			
			if (eventInstanceQuery is not { } eventInstance)
				return;

			// Cancelling an earlier fade makes that earlier call leave through its cancellation
			// handler, so only this call finishes the stop.
			if (fadeTokens.TryGetValue(trackId, out var existingToken))
			{
				existingToken.Cancel();
				fadeTokens.Remove(trackId);
			}
			
			var newToken = new CancellationTokenSource();
			fadeTokens[trackId] = newToken;

			fadingOutTracks.Add(trackId);
			try
			{
				FadeTrack(trackId, FadeDirection.FadeOut);
				
				// Three-second wait lets the fade-out finish before the hard stop. PlayBGM,
				// ResumeBGM or another fade can cancel it.
				await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: newToken.Token);

				eventInstance.stop(STOP_MODE.ALLOWFADEOUT);
				eventInstance.release();
				
				userEventInstances.Remove(eventInstance);
				activeTrackDict.Remove(trackId);
				fadeTokens.Remove(trackId);

			}
			catch (OperationCanceledException)
			{
				return;
			}
			finally
			{
				// Runs on success and on cancellation, so the track is never left marked as fading
				// out.
				fadingOutTracks.Remove(trackId);
			}
		}

		/// <summary>
		/// Stops at once with no fade and awaits nothing, so it completes synchronously.
		/// </summary>
		public async UniTask ImmediateStopPlayingBGM(DETrackId trackId)
		{
			if (trackId == DETrackId.NotSet)
			{
				return;
			}
			
			var eventInstance = GetUserEventInstanceByTrackId(trackId);
			if (!eventInstance.HasValue) {
				return;
			}
			
			eventInstance.Value.stop(STOP_MODE.IMMEDIATE);
			eventInstance.Value.release();
			
			userEventInstances.Remove(eventInstance.Value);
			activeTrackDict.Remove(trackId);
		}

		/// <summary>
		/// Same as ImmediateStopPlayingBGM but lets FMOD fade the stop out.
		/// </summary>
		public void StopEventInstance(DETrackId trackId)
		{
			if (trackId == DETrackId.NotSet)
			{
				return;
			}
			
			var eventInstance = GetUserEventInstanceByTrackId(trackId);
			if (!eventInstance.HasValue) {
				return;
			}
			
			eventInstance.Value.stop(STOP_MODE.ALLOWFADEOUT);
			eventInstance.Value.release();
			
			userEventInstances.Remove(eventInstance.Value);
			activeTrackDict.Remove(trackId);
		}

		public void FadeInAndResumeBGM(DETrackId trackId)
		{
			// Fade parameter goes up first, then ResumeBGM cancels any pending pause and unpauses,
			// so the track fades back in.
			FadeTrack(trackId, FadeDirection.FadeIn);
			ResumeBGM(trackId);
		}

		void ResumeBGM(DETrackId id)
		{
			// Cancels a pending FadeOutAndPauseBGM so its delayed pause cannot fire after the
			// resume.
			if (fadeTokens.TryGetValue(id, out var tokenSource))
			{
				tokenSource.Cancel();
				fadeTokens.Remove(id);
			}

			EventInstance? result = GetUserEventInstanceByTrackId(id);
			if (result != null) {
				result.Value.setPaused(false);
			}
		}

		public async UniTask FadeOutAndPauseBGM(DETrackId trackId)
		{
			if (fadeTokens.TryGetValue(trackId, out var cancelTokenSource)) {
				cancelTokenSource.Cancel();
				fadeTokens.Remove(trackId);
			}

			var tokenSource = new CancellationTokenSource();
			fadeTokens[trackId] = tokenSource;
			
			try {
				FadeTrack(trackId, FadeDirection.FadeOut);

				// After three seconds the track is paused, not stopped, so ResumeBGM or PlayBGM
				// can continue it. Cancellation is swallowed silently.
				await UniTask.Delay(TimeSpan.FromSeconds(3), cancellationToken: tokenSource.Token);

				PausePlayingBGM(trackId);
				
				fadeTokens.Remove(trackId);
			} catch (OperationCanceledException) {
			}
		}

		public void PausePlayingBGM(DETrackId id)
		{
			EventInstance? result = GetUserEventInstanceByTrackId(id);
			if (result != null) {
				result.Value.setPaused(true);
			}
		}

		public void RestartBGM(DETrackId id)
		{
			EventInstance? result = GetUserEventInstanceByTrackId(id);

			if (result == null) {
				return;
			}
		
			// Restarts through the same handle: stop with fade-out, release, then start again.
			result?.stop(STOP_MODE.ALLOWFADEOUT);
			result?.release();
			result?.start();
		}

		public void HandleUserLogOff(DEUser user)
		{
			CleanUp(user);
			// CleanUp empties the ambient list, so this creates a new white-noise instance unless
			// ambience is muted.
			InitializeStartingAmbience();
		}

		/// <summary>
		/// Looks up the track's event, creates it and files it into the ambient or user list. A
		/// missing reference or a creation failure logs a warning and returns an empty handle,
		/// which is in neither list.
		/// </summary>
		EventInstance CreateTrackEventInstance(DEEventInstanceType eventInstanceType, DETrackId trackId)
		{
			var eventReference = FMODEvents.Instance.GetEventByDEMusicTrack(trackId);
			if (!eventReference.IsNull)
			{
				try {
					EventInstance eventInstance = RuntimeManager.CreateInstance(eventReference);

					switch (eventInstanceType) {
						case DEEventInstanceType.Ambient:
							ambientEventInstances.Add(eventInstance);
							break;
						case DEEventInstanceType.User:
							userEventInstances.Add(eventInstance);
							break;
					}

					return eventInstance;
				} catch (Exception e) {
					Debug.LogError("AudioController - Error creating event instance. " + e.Message);
				}
			}

			Debug.LogWarning($"AudioController - eventReference missing for track {trackId}");

			return new EventInstance();
		}

		void CleanUp(DEUser user)
		{
			// Might not be defined if on titlescreen so use conditional access
			MusicManager.Instance?.SetStateToStopped();

			// Both cleanup levels drop every track-to-GUID mapping, so later lookups return null
			// until tracks are added again.
			activeTrackDict.Clear();
			switch (user) {
				case DEUser.NotSet:
					// NotSet is the full teardown: ambient, next-rooms, wallpaper and managed
					// one-shot instances plus the interruptable event, and then the user tracks
					// through the Halibut case.
					foreach (var evt in ambientEventInstances) {
						evt.stop(STOP_MODE.IMMEDIATE);
						evt.release();
					}
					
					foreach (var eventInstance in NextRoomsAudioInstances)
					{
						eventInstance.stop(STOP_MODE.IMMEDIATE);
						eventInstance.release();
					}
					
					foreach (var eventInstance in WallpaperAudioInstances)
					{
						eventInstance.stop(STOP_MODE.IMMEDIATE);
						eventInstance.release();
					}
					
					foreach (var eventInstance in ManagedOneShots)
					{
						eventInstance.stop(STOP_MODE.IMMEDIATE);
						eventInstance.release();
					}

					NextRoomsAudioInstances.Clear();
					ambientEventInstances.Clear();
					ManagedOneShots.Clear();
					WallpaperAudioInstances.Clear();

					currentInterruptableEvent.stop(STOP_MODE.IMMEDIATE);
					currentInterruptableEvent.release();
					
					// Recursion reuses the Halibut branch to stop and clear userEventInstances;
					// the MusicManager call and the GUID-map clear run again, with the same
					// effect.
					CleanUp(DEUser.Halibut);
					break;
				case DEUser.Halibut:
					foreach (var evt in userEventInstances) {
						evt.stop(STOP_MODE.IMMEDIATE);
						evt.release();
					}

					userEventInstances.Clear();
					break;
			}
		}

		//called when exiting play mode in scene, making sure all fmod events stop
		private void OnDestroy()
		{
			// NotSet selects the full teardown of every tracked group.
			CleanUp(DEUser.NotSet);
		}

		public void StopAllSound(DEUser user = DEUser.NotSet)
		{
			CleanUp(user);
		}

		/// <summary>
		/// FMOD reports length in milliseconds; dividing by 1000 and casting truncates, so 125,900
		/// ms gives 125. A missing event reference gives 0.
		/// </summary>
		public int GetEventDurationInSeconds(DETrackId trackId)
		{
			var channelEvent = FMODEvents.Instance.GetEventByDEMusicTrack(trackId);

			if (channelEvent.IsNull) {
				return 0;
			}

			EventDescription eventDescription = RuntimeManager.GetEventDescription(channelEvent);
			eventDescription.getLength(out int length);
			
			return (int)(length / 1000f);
		}
	}
	
	public static class DEAudioChannelExtensions
	{
		/// <summary>
		/// Picks the localization key for the channel, then awaits the localized lookup. An
		/// unhandled channel throws before any lookup runs.
		/// </summary>
		public static async UniTask<string> GetLocalizedString(this AudioChannel channel)
		{
			string key;
			switch (channel) {
				case AudioChannel.Master:
					key = "OS_VolumeMixer_Master";
					break;
				case AudioChannel.SFX:
					key = "OS_VolumeMixer_SFX";
					break;
				case AudioChannel.Music:
					key = "OS_VolumeMixer_Music";
					break;
				case AudioChannel.Ambience:
					key = "OS_VolumeMixer_Ambience";
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(channel), channel, null);
			}

			return await LocalizationUtils.GetLocalizedOSString(key);
		}
	}
}
