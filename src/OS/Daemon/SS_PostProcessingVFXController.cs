/*
 * Drives a screensaver's own volume profile with the same CRT, chromatic, scanline, lens and grain
 * switches as the main controller, using identical values. It keeps no state of its own:
 * PostProcessingVFXController calls these setters when a toggle changes and replays its cached
 * toggles when this object's scene loads. The three components are looked up in Awake, and Unity
 * raises sceneLoaded after the scene's Awake calls, so the lookups are ready when that replay
 * arrives.
 */
using OS.PostProcessing;
using Settings;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Random = UnityEngine.Random;

namespace OS.Daemon
{
	/// <summary>
	/// For the screen saver
	/// </summary>
	public class SS_PostProcessingVFXController : MonoBehaviour
	{
		[SerializeField] private Volume postProcessVolume;
		//Basic
		private CRTFilterVolume crtFilterVolume;
		private LensDistortion lensDistortionVolume;
		private FilmGrain filmGrainVolume;

		[SerializeField] private float vfxDuration;
		private const float ChromaticEnabledValue = 0.0005f;
		private const float ScanlineEnabledValue = 0.15f;
		
		private void Awake()
		{
			FetchPostProcessingFX();
	}

		private void FetchPostProcessingFX()
		{
			//Basic
			postProcessVolume.profile.TryGet(out crtFilterVolume);
			if (!crtFilterVolume)
				Debug.LogError("Couldn't find crtFilter profile");

			postProcessVolume.profile.TryGet(out lensDistortionVolume);
			if (!lensDistortionVolume)
				Debug.LogError("Couldn't find Lens Distortion profile");

			postProcessVolume.profile.TryGet(out filmGrainVolume);
			if (!filmGrainVolume)
				Debug.LogError("Couldn't find filmGrainVolume profile");
		}

		/// <summary>
		/// Reads user settings at call time, and a later ToggleLensDistortion or ToggleFilmGrain
		/// call overwrites those two components.
		/// </summary>
		public void ToggleCrtFilter(bool crtEnabled)
		{
			crtFilterVolume.active = crtEnabled;
			lensDistortionVolume.active = crtEnabled && DESettingsProvider.LENS_DISTORTION.GetValue();
			filmGrainVolume.active = crtEnabled && DESettingsProvider.FILM_GRAIN.GetValue();
		}

		public void SetChromaticAberrationEnabled(bool isEnabled)
		{
			crtFilterVolume.chromaticOffset.value = isEnabled ? ChromaticEnabledValue : 0f;
		}

		public void SetScanlineStrengthEnabled(bool isEnabled)
		{
			crtFilterVolume.scanlineContrast.value = isEnabled ? ScanlineEnabledValue : 0f;
		}
		
		public void ToggleLensDistortion(bool isEnabled)
		{
			lensDistortionVolume.active = isEnabled;
			// Uses the same two curvature values as the main controller, so both screens bend
			// alike.
			crtFilterVolume.curvature.value = isEnabled ? 0.564f : 0.5f;
		}

		public void ToggleFilmGrain(bool filmGrainEnabled)
		{
			filmGrainVolume.active = filmGrainEnabled;
		}
	}
}
