using OS.MusicManagement;
using UnityEngine;
using Audio;
using Windows;

namespace Program
{
	/// <summary>
	/// Base class for music-playback software (streaming players etc.).
	/// </summary>
	public abstract class MusicSoftwareController : SoftwareController
	{
		#region Protected Properties

		/// <summary>
		/// The software's MusicManager-stored track state.
		/// </summary>
		protected MusicPlayerState CurrentTrackState =>
			MusicManager.Instance.GetSoftwareTrackState(WindowController.softwareType);

		#endregion

		#region Private Fields

		private DETrackId playingBGM;
		private string trackName;

		// State change cooldown
		private float lastStateChangeTime;
		private const float StateChangeCooldown = 0.1f; // 100ms cooldown

		#endregion

		#region Protected Methods

		/// <summary>
		/// Returns the currently loaded track name.
		/// </summary>
		protected string GetCurrentTrackName() => trackName;

		/// <summary>
		/// Returns the currently loaded track id.
		/// </summary>
		protected DETrackId GetCurrentTrackId() => playingBGM;

		#endregion

		#region Private Methods

		/// <summary>
		/// The comparison is strict. After a change recorded at 5.00, calls pass only after 5.10.
		/// The field starts at 0, so nothing passes in the first 0.1 s of play time. Only
		/// DidSetInFocus records a change.
		/// </summary>
		private bool CanChangeState() => Time.time - lastStateChangeTime > StateChangeCooldown;
		private void RecordStateChange() => lastStateChangeTime = Time.time;

		/// <summary>
		/// Sets the BGM to play by its filename.
		/// </summary>
		protected void SetAudioToPlay(string track)
		{
			trackName = track;
			playingBGM = FMODEvents.Instance.GetTrackIdByMusicFilename(trackName);
		}

		/// <summary>
		/// Sets the BGM to play by its track ID.
		/// </summary>
		private void SetAudioToPlay(DETrackId trackId)
		{
			// An unknown id leaves trackName and playingBGM unchanged, so the caller's play call
			// reuses the previous track.
			if (!FMODEvents.BGMDictionary.TryGetValue(trackId, out string soundtrackName))
			{
				Debug.LogWarning($"MusicSoftwareController - SetAudioToPlay: no BGM entry for track '{trackId}'.");
				return;
			}

			trackName = soundtrackName;
			playingBGM = trackId;
		}

		#endregion

		#region Public Methods

		public override void DidSetInFocus()
		{
			if (CurrentTrackState is MusicPlayerState.Paused && CanChangeState())
			{
				MusicManager.Instance.ResumeSoftwareTrack(WindowController.softwareType);
				RecordStateChange();
			}
		}

		public override void DidRemoveFromFocus()
		{
			base.DidRemoveFromFocus();

			var currentFocusedWindow = Windows.DEWindowManager.Instance.GetCurrentFocusedWindow();
			// Pauses only when focus moves to another music player. Moving focus to any other
			// window leaves this track playing.
			if (currentFocusedWindow.GetComponent<MusicSoftwareController>()) SetPaused();
		}

		/// <summary>
		/// Starts the currently assigned BGM if allowed by state cooldown.
		/// </summary>
		protected void PlayBGM()
		{
			// Unlike UpdateAndPlayBGM, this skips playback when already playing or within the
			// cooldown.
			if (CurrentTrackState != MusicPlayerState.Playing && CanChangeState())
			{
				MusicManager.Instance.PlaySoftwareMusicTrack(WindowController.softwareType, playingBGM, trackName);
			}
		}

		/// <summary>
		/// Updates BGM assignment using a DE track name, then plays it.
		/// </summary>
		protected void UpdateAndPlayBGM(string trackId)
		{
			SetAudioToPlay(trackId);
			MusicManager.Instance.PlaySoftwareMusicTrack(WindowController.softwareType, playingBGM, trackName);
		}

		/// <summary>
		/// Updates BGM assignment using a DETrackId, then plays it.
		/// </summary>
		protected void UpdateAndPlayBGM(DETrackId trackId)
		{
			// None stops playback and clears both fields instead of looking up a dictionary entry.
			if (trackId == DETrackId.None)
			{
				MusicManager.Instance.StopSoftwareTrack(WindowController.softwareType);
				playingBGM = DETrackId.None;
				trackName = string.Empty;
				return;
			}

			SetAudioToPlay(trackId);
			MusicManager.Instance.PlaySoftwareMusicTrack(WindowController.softwareType, playingBGM, trackName);
		}

		/// <summary>
		/// Pauses the currently playing BGM.
		/// </summary>
		protected void SetPaused()
		{
			// Pauses by track id, while the other MusicManager calls here use the software type.
			MusicManager.Instance.PauseSoftwareTrack(playingBGM);
		}

		public override void DidCallOnDisable()
		{
			// A destroyed Unity object converts to false, so this skips pausing when the manager
			// is already gone during teardown.
			if (MusicManager.Instance && CurrentTrackState is MusicPlayerState.Playing && CanChangeState())
			{
				SetPaused();
			}
		}

		public override void DidCallOnDestroy()
		{
			if (MusicManager.Instance && CurrentTrackState != MusicPlayerState.Stopped && CanChangeState())
			{
				MusicManager.Instance.StopSoftwareTrack(WindowController.softwareType);
			}
		}

		#endregion
	}
}
