/*
 * Keeps one persistent instance that owns the main post-processing volume profile, looks up its
 * CRT, lens, grain, ripple, safe-mode and glitch components once in Awake, and exposes setters
 * that switch them on or off or change their parameters. Every setter dereferences a field filled
 * in Awake, so callers must wait until Awake has run. Antialiasing is chosen through
 * SetAntiAliasing but only stored; a render-pipeline callback then writes it onto each eligible
 * camera before that camera renders. CRT-related toggles are cached in the ss fields and mirrored
 * to a screensaver controller, once at the moment of the call and again whenever a scene loads.
 */
using System;
using System.Collections;
using System.Linq;
using Cinemachine;
using Cysharp.Threading.Tasks;
using OS.PostProcessing;
using OS.PostProcessing.Ripple;
using OS.PostProcessing.SafeMode;
using Settings;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace OS.Daemon
{
	/// <summary>
	/// Initialize is an empty bootstrapping step; all real setup happens in Awake.
	/// </summary>
	public class PostProcessingVFXController : SceneBootstrappable
	{
		/// <summary>
		/// Set by the first instance to run Awake, and read by the duration coroutines below
		/// instead of this.
		/// </summary>
		public static PostProcessingVFXController Instance { get; private set; } 
		
		/// <summary>
		/// Written by SetAntiAliasing and forced onto cameras every frame; until the first call it
		/// holds the enum's default value.
		/// </summary>
		private AntialiasingMode currentAAMode;
		/// <summary>
		/// Pushed to cameras only while the mode is SMAA.
		/// </summary>
		private AntialiasingQuality currentAAQuality = AntialiasingQuality.High; // default SMAA quality

		[SerializeField] private Volume postProcessVolume;
		/// <summary>
		/// The ss flags remember the last CRT-related toggles so that OnSceneLoaded can bring a
		/// screensaver controller in a newly loaded scene in line.
		/// </summary>
		private bool ssCrtFilterEnabled;
		private bool ssChromaticAberrationEnabled;
		private bool ssScanlineStrengthEnabled;
		private bool ssLensDistortionEnabled;
		private bool ssFilmGrainEnabled;
		private RippleVolume rippleVolume;
		 private SafeModeVolume safeModeVolume;
		//Basic
		private CRTFilterVolume crtFilterVolume;
		private LensDistortion lensDistortionVolume;
		private FilmGrain filmGrainVolume;
		
		private LimitlessGlitch6 staticDistortion;
		private LimitlessGlitch7 erraticChromaticAberration;
		private LimitlessGlitch8 horizontalGlitchDistortion;
		private LimitlessGlitch9 darkChromaticHorizontalGlitch;
		private LimitlessGlitch10 sharpenNoiseArtifact;
		private LimitlessGlitch16 darkDistortionGlitch;
		private LimitlessGlitch18 megaGlitch;
		private Limitless_Glitch1 horizontalBlurDistortion;
		private LimitlessGlitch14 textureDisplacement;
		private LimitlessGlitch12 invertedFuckedUpShit;
		/// <summary>
		/// Serialized duration read only by the private TriggerHorizontalGlitchDistortion.
		/// </summary>
		[SerializeField] private float vfxDuration;
		/// <summary>
		/// Written to the CRT filter when chromatic offset or scanline contrast is turned on, while
		/// off writes 0. The screensaver controller declares the same numbers, so changing one pair
		/// without the other makes the two screens differ.
		/// </summary>
		private const float ChromaticEnabledValue = 0.0005f;
		private const float ScanlineEnabledValue = 0.15f;
		private LimitlessGlitch11 horizontalVhsScanline;
		private LimitlessGlitch13 glitchedScanLinesSegmented;
		private LimitlessGlitch17 rgbDistortion;
		private LimitlessGlitch20 tvStatic;
		private Limitless_Glitch21 coolStatic;

		public override UniTask Initialize()
		{
			// There is nothing to await here because the lookups and event hooks are done in
			// Awake.
			return UniTask.CompletedTask;
		}

		public void Awake()
		{
			if (Instance && Instance != this)
			{
				// Destroy is deferred to the end of the frame, so the rest of Awake still runs on
				// the duplicate, and its OnDestroy then removes the handlers it just added.
				Destroy(gameObject);
			}
			else
			{
				Instance = this;
				// The object survives scene loads, which is why sceneLoaded is needed to reach
				// screensaver controllers in later scenes.
				DontDestroyOnLoad(gameObject);
			}

			FetchPostProcessingFX();

			// These must stay paired with the removals in OnDestroy, because both events are
			// static and would otherwise keep calling a destroyed object.
			RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		private void OnDestroy()
		{
			RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		public override DESceneType[] GetTargetScenes()
		{
			// Returns a one-element array that holds the enum's default value.
			return new DESceneType[1];
		}

		public void SetAntiAliasing(DEAntiAliasingMode mode)
		{
			// Only records the choice, and OnBeginCameraRendering applies it on the next rendered
			// camera. Values not listed leave the previous mode in place.
			switch (mode)
			{
				case DEAntiAliasingMode.Off:
					currentAAMode = AntialiasingMode.None;
					break;

				case DEAntiAliasingMode.FXAA:
					currentAAMode = AntialiasingMode.FastApproximateAntialiasing;
					break;

				case DEAntiAliasingMode.SMAA:
					currentAAMode = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
					// SMAA always resets quality to High, so within this class currentAAQuality
					// never holds another value.
					currentAAQuality = AntialiasingQuality.High; // choose Low/Med/High here if you want a UI slider
					break;
				case DEAntiAliasingMode.TAA:
					currentAAMode = AntialiasingMode.TemporalAntiAliasing;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Runs for every camera before it renders, each frame, so the stored mode overrides any
		/// other change to a camera's antialiasing.
		/// </summary>
		private void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
		{
			// ignore cinemachine cameras
			if (camera.TryGetComponent(out CinemachineBrain cineBrain))
			{
				return;
			}

			// Cameras without URP's additional camera data cannot carry an antialiasing mode, so
			// they are skipped.
			if (!camera.TryGetComponent(out UniversalAdditionalCameraData data))
				return;

			// enforce the current mode
			data.antialiasing = currentAAMode;
			// Quality applies only to SMAA; other modes leave the camera's stored quality
			// untouched.
			if (currentAAMode == AntialiasingMode.SubpixelMorphologicalAntiAliasing)
				data.antialiasingQuality = currentAAQuality;
		}

		
		/// <summary>
		/// Each TryGet fills the field with the profile's component of that type or leaves it null.
		/// A miss is only logged, and the matching setter later dereferences that field, so the
		/// profile must contain every component listed here.
		/// </summary>
		private void FetchPostProcessingFX()
		{
			postProcessVolume.profile.TryGet(out crtFilterVolume);
			if (!crtFilterVolume)
				Debug.LogError("Couldn't find crtFilter profile");

			postProcessVolume.profile.TryGet(out lensDistortionVolume);
			if (!lensDistortionVolume)
				Debug.LogError("Couldn't find Lens Distortion profile");

			postProcessVolume.profile.TryGet(out filmGrainVolume);
			if (!filmGrainVolume)
				Debug.LogError("Couldn't find filmGrainVolume profile");

			postProcessVolume.profile.TryGet(out horizontalBlurDistortion);
			if(!horizontalBlurDistortion)
				Debug.LogError("Couldn't find horizontalBlurDistortion profile");
			
			postProcessVolume.profile.TryGet(out staticDistortion);
			if(!staticDistortion)
				Debug.LogError("Couldn't find staticDistortion profile");

			postProcessVolume.profile.TryGet(out erraticChromaticAberration);
			if(!erraticChromaticAberration)
				Debug.LogError("Couldn't find threeDimensionalChromaticAberration profile");

			postProcessVolume.profile.TryGet(out horizontalGlitchDistortion);
			if(!horizontalGlitchDistortion)
				Debug.LogError("Couldn't find glitchedScanLines profile");

			postProcessVolume.profile.TryGet(out darkChromaticHorizontalGlitch);
			if(!darkChromaticHorizontalGlitch)
				Debug.LogError("Couldn't find chromaticGlitched profile");

			postProcessVolume.profile.TryGet(out sharpenNoiseArtifact);
			if(!sharpenNoiseArtifact)
				Debug.LogError("Couldn't find threeDimensionalNoise profile");

			postProcessVolume.profile.TryGet(out horizontalVhsScanline);
			if(!horizontalVhsScanline)
				Debug.LogError("Couldn't find horizontalScanLines profile");

			postProcessVolume.profile.TryGet(out invertedFuckedUpShit);
			if(!invertedFuckedUpShit)
				Debug.LogError("Couldn't find invertedFuckedUpShit profile");

			postProcessVolume.profile.TryGet(out glitchedScanLinesSegmented);
			if(!glitchedScanLinesSegmented)
				Debug.LogError("Couldn't find glitchedScanLinesSegmented profile");

			postProcessVolume.profile.TryGet(out textureDisplacement);
			if(!textureDisplacement)
				Debug.LogError("Couldn't find textureDisplacement profile");

			postProcessVolume.profile.TryGet(out darkDistortionGlitch);
			if(!darkDistortionGlitch)
				Debug.LogError("Couldn't find flickeringLightDistortion profile");

			postProcessVolume.profile.TryGet(out rgbDistortion);
			if(!rgbDistortion)
				Debug.LogError("Couldn't find rgbDistortion profile");

			postProcessVolume.profile.TryGet(out megaGlitch);
			if(!megaGlitch)
				Debug.LogError("Couldn't find threeDimensionalPosterize profile");

			postProcessVolume.profile.TryGet(out tvStatic);
			if(!tvStatic)
				Debug.LogError("Couldn't find tvStatic profile");

			postProcessVolume.profile.TryGet(out coolStatic);
			if(!coolStatic)
				Debug.LogError("Couldn't find coolStatic profile");

			
			postProcessVolume.profile.TryGet(out rippleVolume);
			if (!rippleVolume)
				Debug.LogError("Couldn't find rippleVolume profile");
			
			postProcessVolume.profile.TryGet(out safeModeVolume);
			if(!safeModeVolume)
				Debug.LogError("Couldn't find saveModeVolume profile");

		}

		// Ripple volume
		public void SetRippleDistortionActive(bool isActive) => rippleVolume.active = isActive;

		/// <summary>
		/// Override sets both the value and the override flag, so the ripple parameters take effect
		/// even when the profile left them unticked.
		/// </summary>
		public void SetRippleVolumeSettings(Vector2 rippleCenter, float rippleAmount, float rippleSpeed, float rippleStrength,
			Color rippleTint)
		{
			rippleVolume.rippleAmount.Override(rippleAmount);
			rippleVolume.rippleSpeed.Override(rippleSpeed);
			rippleVolume.rippleStrength.Override(rippleStrength);
			rippleVolume.rippleCenter.Override(rippleCenter);
			rippleVolume.tintColor.Override(rippleTint);
		}
		// Safe mode
		public void SetSafeModeVolumeSettings(float colorFuckUpStrength, float colorFuckUpSpeed,float screenTearStrength, Vector2 xyMultiplier, float screenTearSpeed,  Vector2 screenTearOffset)
		{
			// Unlike the ripple setter, this writes only value and leaves each parameter's
			// override flag as the profile has it.
			safeModeVolume.ColorFuckUpStrength.value = colorFuckUpStrength;
			safeModeVolume.ColorFuckUpSpeed.value = colorFuckUpSpeed;
			safeModeVolume.ScreenTearStrength.value = screenTearStrength;
			safeModeVolume.XYMultiplier.value = xyMultiplier;
			safeModeVolume.ScreenTearSpeed.value = screenTearSpeed;
			safeModeVolume.ScreenTearOffset.value = screenTearOffset;
		}
		public void SetSafeModeActive(bool isActive)
		{
			// Sets both the component's active flag and its own On parameter, so the two agree
			// after every call.
			safeModeVolume.active = isActive;
			safeModeVolume.On.value = isActive;
		}

		
		
		/// <summary>
		/// Lens distortion and film grain follow the CRT filter only when their user settings are
		/// also on. For example, with CRT on and FILM_GRAIN off, grain ends up inactive.
		/// </summary>
		public void ToggleCrtFilter(bool crtEnabled)
		{
			ssCrtFilterEnabled = crtEnabled;
			crtFilterVolume.active = crtEnabled;
			lensDistortionVolume.active = crtEnabled && DESettingsProvider.LENS_DISTORTION.GetValue();
			filmGrainVolume.active = crtEnabled && DESettingsProvider.FILM_GRAIN.GetValue();
			
			// apply this to the screensaver settings if there is one
			var instances = Utils.DESceneUtils.FindAllObjectsOfTypeAcrossScenes<SS_PostProcessingVFXController>();
			// The null and count check keeps First from throwing when no screensaver controller is
			// loaded.
			if(instances != null && instances.Count > 0)
				instances?.First().ToggleCrtFilter(crtEnabled);
		}
		
		public void SetChromaticAberrationEnabled(bool isEnabled)
		{
			ssChromaticAberrationEnabled = isEnabled;
			// The cached flag is read only when replaying to a screensaver, while the main volume
			// is written directly.
			crtFilterVolume.chromaticOffset.value = isEnabled ? ChromaticEnabledValue : 0f;

			// apply this to the screensaver settings if there is one
			var instances = Utils.DESceneUtils.FindAllObjectsOfTypeAcrossScenes<SS_PostProcessingVFXController>();
			if(instances != null && instances.Count > 0)
				instances?.First().SetChromaticAberrationEnabled(isEnabled);
		}

		public void SetScanlineStrengthEnabled(bool isEnabled)
		{
			ssScanlineStrengthEnabled = isEnabled;
			crtFilterVolume.scanlineContrast.value = isEnabled ? ScanlineEnabledValue : 0f;

			// apply this to the screensaver
			var instances = Utils.DESceneUtils.FindAllObjectsOfTypeAcrossScenes<SS_PostProcessingVFXController>();
			if(instances != null && instances.Count > 0)
				instances?.First().SetScanlineStrengthEnabled(isEnabled);
		}
		
		public void ToggleLensDistortion(bool isEnabled)
		{
			ssLensDistortionEnabled = isEnabled;
			lensDistortionVolume.active = isEnabled;
			// Curvature moves between two fixed values in step with the lens-distortion toggle,
			// and the screensaver copy uses the same pair.
			crtFilterVolume.curvature.value = isEnabled ? 0.564f : 0.5f;
			// apply this to the screensaver settings if there is one
			var instances = Utils.DESceneUtils.FindAllObjectsOfTypeAcrossScenes<SS_PostProcessingVFXController>();
			if(instances != null && instances.Count > 0)
				instances?.First().ToggleLensDistortion(isEnabled);
		}

		public void ToggleFilmGrain(bool filmGrainEnabled)
		{
			ssFilmGrainEnabled = filmGrainEnabled;
			filmGrainVolume.active = filmGrainEnabled;
			// apply this to the screensaver settings if there is one
			var instances = Utils.DESceneUtils.FindAllObjectsOfTypeAcrossScenes<SS_PostProcessingVFXController>();
			if(instances != null && instances.Count > 0)
				instances?.First().ToggleFilmGrain(filmGrainEnabled);
		}

		/// <summary>
		/// Apply the cached CRT + VFX settings to a screensaver volume.
		/// </summary>
		private void ApplyCachedSettingsToScreensaver(SS_PostProcessingVFXController ss)
		{
			if (!ss) return;

			// Order matters here. ToggleCrtFilter first sets lens distortion and grain from user
			// settings, then the later calls overwrite them with the cached toggles. For example,
			// with CRT on, the LENS_DISTORTION setting off and ssLensDistortionEnabled true, lens
			// distortion ends up active.
			ss.ToggleCrtFilter(ssCrtFilterEnabled);
			ss.SetChromaticAberrationEnabled(ssChromaticAberrationEnabled);
			ss.SetScanlineStrengthEnabled(ssScanlineStrengthEnabled);
			ss.ToggleLensDistortion(ssLensDistortionEnabled);
			ss.ToggleFilmGrain(ssFilmGrainEnabled);
		}
		
		/// <summary>
		/// Called after the given scene is fully loaded
		/// Applies the current global settings to every screensaver controller in the scene.
		/// </summary>
		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			// Runs for single and additive loads alike. Controllers in the scene just loaded are
			// found by that scene's name, and each one gets the cached toggles.
			var ssControllers = Utils.DESceneUtils.FindObjectsOfTypeInScene<SS_PostProcessingVFXController>(scene.name);
			foreach (var vfx in ssControllers)
			{
				ApplyCachedSettingsToScreensaver(vfx);
			}
		}

		public void SetStaticDistortionActive(bool isActive) => staticDistortion.active = isActive;
		public void SetHorizontalGlitchDistortionActive(bool isActive) => horizontalGlitchDistortion.active = isActive;

		/// <summary>
		/// Each call starts an independent coroutine that turns the effect on, waits, then turns it
		/// off, and overlapping calls share one flag. A 3 s trigger at t=0 and another 3 s trigger
		/// at t=2 leave the effect off from t=3, not t=5, and the same holds for the other Trigger
		/// methods.
		/// </summary>
		public void TriggerHorizontalGlitchDistortionWithDuration(float duration) =>
			StartCoroutine(HoriGlitchDistortionCoroutine(duration));

		private IEnumerator HoriGlitchDistortionCoroutine(float duration)
		{
			// Goes through Instance, so the coroutine acts on the singleton's effect fields, which
			// must still be set when the wait ends.
			Instance.SetHorizontalGlitchDistortionActive(true);
			yield return new WaitForSeconds(duration);
			Instance.SetHorizontalGlitchDistortionActive(false);
		}

		public void SetErraticChromaticAberrationActive(bool isActive) =>
			erraticChromaticAberration.active = isActive;

		public void TriggerErraticChromaticAberrationWithDuration(float duration) =>
			StartCoroutine(ErraticChromaticAberrationCoroutine(duration));

		private IEnumerator ErraticChromaticAberrationCoroutine(float duration)
		{
			Instance.SetErraticChromaticAberrationActive(true);
			yield return new WaitForSeconds(duration);
			Instance.SetErraticChromaticAberrationActive(false);
		}

		public void SetDarkChromaticHorizontalGlitchActive(bool isActive) =>
			darkChromaticHorizontalGlitch.active = isActive;

		public void SetSharpenNoiseArtifactActive(bool isActive) => sharpenNoiseArtifact.active = isActive;
		/// <summary>
		/// Intensity goes into the effect's width parameter, while on and off are controlled
		/// separately by SetSharpenNoiseArtifactActive.
		/// </summary>
		public void SetSharpenNoiseArtifactIntensity(float intensity) => sharpenNoiseArtifact.width.value = intensity;

		public void TriggerSharpenNoiseArtifactWithDuration(float duration) =>
			StartCoroutine(SharpenNoiseArtifactCoroutine(duration));

		private IEnumerator SharpenNoiseArtifactCoroutine(float duration)
		{
			Instance.SetSharpenNoiseArtifactActive(true);
			yield return new WaitForSeconds(duration);
			Instance.SetSharpenNoiseArtifactActive(false);
		}

		public void TriggerDarkDistortionGlitchWithDuration(float duration) =>
			StartCoroutine(DarkDistortionGlitchCoroutine(duration));

		private IEnumerator DarkDistortionGlitchCoroutine(float duration)
		{
			Instance.SetDarkDistortionGlitchActive(true);
			yield return new WaitForSeconds(duration);
			Instance.SetDarkDistortionGlitchActive(false);
		}

		public void SetDarkDistortionGlitchActive(bool isActive) => darkDistortionGlitch.active = isActive;
		public void TriggerMegaGlitchWithDuration(float duration) => StartCoroutine(MegaGlitchCoroutine(duration));

		private IEnumerator MegaGlitchCoroutine(float duration)
		{
			Instance.SetMegaGlitchActive(true);
			yield return new WaitForSeconds(duration);
			Instance.SetMegaGlitchActive(false);
		}

		public void SetMegaGlitchActive(bool isActive) => megaGlitch.active = isActive;

		/// <summary>
		/// Stopping sets Speed to 0 and resuming sets it to 1, not to any earlier speed.
		/// </summary>
		public void ToggleStopHorizontalGlitchDistortion(bool isStopped) =>
			horizontalGlitchDistortion.Speed.value = isStopped ? 0f : 1f;

		public void SetHorizontalBlurDistortionActive(bool isActive) => horizontalBlurDistortion.active = isActive;

		public void SetTextureDisplacementActive(bool isActive) => textureDisplacement.active = isActive;
		public void SetInvertedFuckedUpShitActive(bool isActive) => invertedFuckedUpShit.active = isActive;

		private void TriggerHorizontalGlitchDistortion() => StartCoroutine(HoriGlitchDistortionCoroutine(vfxDuration));
		public void SetHorizontalVhsScanlineActive(bool isActive) => horizontalVhsScanline.active = isActive;

		public void SetGlitchedScanLinesSegmentedActive(bool isActive) => glitchedScanLinesSegmented.active = isActive;

		public void SetRgbDistortionActive(bool isActive) => rgbDistortion.active = isActive;

		public void SetTvStaticActive(bool isActive) => tvStatic.active = isActive;
		public void SetCoolStaticActive(bool isActive) => coolStatic.active = isActive;

		/// <summary>
		/// Besides turning effects off, this resets horizontalBlurDistortion's speed to 1.
		/// staticDistortion is not in this list, and neither are the CRT, ripple and safe-mode
		/// components, so they keep their current state.
		/// </summary>
		public void DisableAllLimitlessGlitchEffects()
		{
			horizontalBlurDistortion.active = false;
			erraticChromaticAberration.active = false;
			horizontalGlitchDistortion.active = false;
			horizontalBlurDistortion.speed.value = 1f;
			darkChromaticHorizontalGlitch.active = false;
			sharpenNoiseArtifact.active = false;
			horizontalVhsScanline.active = false;
			invertedFuckedUpShit.active = false;
			glitchedScanLinesSegmented.active = false;
			textureDisplacement.active = false;
			darkDistortionGlitch.active = false;
			rgbDistortion.active = false;
			megaGlitch.active = false;
			tvStatic.active = false;
			coolStatic.active = false;
		}

	}
}
