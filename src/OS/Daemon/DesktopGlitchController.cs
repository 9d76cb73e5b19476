/*
 * Turns an integer glitch level into two effects: a float written to the wallpaper material, and a
 * coroutine that now and then switches on one weighted-random post-processing effect with a sound.
 * Configure has to supply the material and profile first; with no profile, the material gets 0 and
 * no scheduler runs. ApplyGlitchLevel and SetGlitchLevel both clamp the level, update the material
 * and restart the scheduler, and SetGlitchLevel also saves the level. The component registers
 * itself as Current while enabled, and disabling it stops the scheduler.
 */
using System.Collections;
using Audio;
using UnityEngine;

namespace OS.Daemon
{
	/// <summary>
	/// Drives the desktop/system-level glitch feedback: ramps the desktop wallpaper
	/// shader up from level 0 (off) to 3 (strongest) and periodically pops random
	/// screen-space VFX on top.
	/// </summary>
	public class DesktopGlitchController : MonoBehaviour
	{
		/// <summary>
		/// The property id is looked up once and reused for every SetFloat and HasProperty call.
		/// </summary>
		private static readonly int GlitchLevelPropertyId = Shader.PropertyToID("_GlitchLevel");

		private const int MinLevel = 0;
		private const int MaxLevel = 3;
		private const string MaterialGlitchProperty = "_GlitchLevel";

		private DesktopGlitchProfileSO profile;
		private Material wallpaperMaterial;
		private Coroutine schedulerRoutine;
		private int currentLevel;

		/// <summary>
		/// The most recently enabled instance wins; OnDisable clears it only if it still points
		/// here.
		/// </summary>
		public static DesktopGlitchController Current { get; private set; }

		private void OnEnable()
		{
			Current = this;
		}

		private void OnDisable()
		{
			if (Current == this)
			{
				Current = null;
			}
			StopScheduler();
		}

		/// <summary>
		/// Provides the wallpaper material + authored glitch profile. Must be
		/// called before the first <see cref="ApplyGlitchLevel"/>.
		/// </summary>
		public void Configure(Material wallpaperMaterialInstance, DesktopGlitchProfileSO glitchProfile)
		{
			wallpaperMaterial = wallpaperMaterialInstance;
			profile = glitchProfile;
		}

		/// <summary>
		/// Sets the desktop glitch level (clamped to 0–3).
		/// </summary>
		public void ApplyGlitchLevel(int level)
		{
			// Out-of-range input is clamped, e.g. 5 becomes 3 and -1 becomes 0.
			currentLevel = Mathf.Clamp(level, MinLevel, MaxLevel);
			ApplyMaterialGlitch(currentLevel);
			RestartScheduler(currentLevel);
		}
		
		public void SetGlitchLevel(int level)
		{
			currentLevel = Mathf.Clamp(level, MinLevel, MaxLevel);
			// Unlike ApplyGlitchLevel, this saves the clamped level before applying it.
			Progress.SaveData.Tower.GuppyPersistenceRepository.Instance.SetDesktopGlitchLevel(currentLevel);
			ApplyMaterialGlitch(currentLevel);
			RestartScheduler(currentLevel, shouldDisableRunningVFX: currentLevel == 4);
		}

		private void ApplyMaterialGlitch(int level)
		{
			var config = profile ? profile.GetConfig(level) : null;
			// A missing profile or missing level config leaves the wallpaper at 0.
			float value = config?.materialGlitchValue ?? 0f;
			// Materials without the property are skipped silently.
			if (wallpaperMaterial && wallpaperMaterial.HasProperty(GlitchLevelPropertyId))
			{
				wallpaperMaterial.SetFloat(GlitchLevelPropertyId, value);
			}
		}

		private void RestartScheduler(int level, bool shouldDisableRunningVFX = false)
		{
			// Stopping first ensures only one scheduler coroutine runs at a time.
			StopScheduler(shouldDisableRunningVFX);

			var config = profile ? profile.GetConfig(level) : null;
			// A level whose pool is missing or empty gets no scheduler at all.
			if (config?.vfxPool == null || config.vfxPool.Count == 0)
			{
				return;
			}

			schedulerRoutine = StartCoroutine(GlitchScheduler(config));
		}

		private void StopScheduler(bool shouldDisableRunningVFX = false)
		{
			if (schedulerRoutine != null)
			{
				StopCoroutine(schedulerRoutine);
				schedulerRoutine = null;
			}

			// Effects are switched off when the flag is false, which is the default; a coroutine
			// stopped between its on and off steps would otherwise leave its effect on screen.
			if (!shouldDisableRunningVFX)
			{
				DisableAllManagedVfx();
			}
		}

		private IEnumerator GlitchScheduler(DesktopGlitchProfileSO.GlitchLevelConfig config)
		{
			int totalRank = 0;
			foreach (var entry in config.vfxPool)
			{
				// Ranks below 1 count as 1, the same as in PickWeighted; ranks 1 and 3 give a
				// total of 4.
				totalRank += Mathf.Max(1, entry.frequencyRank);
			}

			while (true)
			{
				
				// A fresh wait is drawn on each cycle, so activations come at irregular times.
				float interval = Random.Range(config.intervalRange.x, config.intervalRange.y);
				yield return new WaitForSeconds(interval);

				var picked = PickWeighted(config.vfxPool, totalRank);
				if (picked == null)
				{
					continue;
				}
				
				float activeTime = Random.Range(picked.activationTimeRange.x, picked.activationTimeRange.y);

				SetVfxActive(picked.vfx, true);
				var evtInstance = AudioController.Instance.PlayOneShotEvent(FMODEvents.Instance.guppy_desktopGlitch);
				yield return new WaitForSeconds(activeTime);

				// The sound is cut off at the same moment the effect ends.
				evtInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
				SetVfxActive(picked.vfx, false);
			}
		}

		private static DesktopGlitchProfileSO.GlitchVFXSchedule PickWeighted(
			System.Collections.Generic.List<DesktopGlitchProfileSO.GlitchVFXSchedule> pool, int totalRank)
		{
			// The integer Range excludes its maximum, so with a total of 4 a roll of 0 picks the
			// first entry and 1–3 pick the second.
			int roll = Random.Range(0, totalRank);
			int cumulative = 0;
			foreach (var entry in pool)
			{
				cumulative += Mathf.Max(1, entry.frequencyRank);
				if (roll < cumulative)
				{
					return entry;
				}
			}

			// Reached only if no cumulative sum exceeds the roll; the scheduler then skips that
			// cycle.
			return null;
		}

		/// <summary>
		/// Routes a random-glitch VFX activation to the post-processing layer.
		/// </summary>
		private static void SetVfxActive(DesktopGlitchVFX vfx, bool isActive)
		{
			// With no post-processing controller, activations and resets do nothing.
			var postFx = PostProcessingVFXController.Instance;
			if (!postFx)
			{
				return;
			}
			

			// Enum values without a case are ignored.
			switch (vfx)
			{
				case DesktopGlitchVFX.StaticDistortion6:
					postFx.SetStaticDistortionActive(isActive);
					break;
				case DesktopGlitchVFX.ErraticChromaticAberration7:
					postFx.SetErraticChromaticAberrationActive(isActive);
					break;
				case DesktopGlitchVFX.HorizontalGlitchDistortion8:
					postFx.SetHorizontalGlitchDistortionActive(isActive);
					break;
				case DesktopGlitchVFX.DarkChromaticHorizontalGlitch9:
					postFx.SetDarkChromaticHorizontalGlitchActive(isActive);
					break;
				case DesktopGlitchVFX.InvertedFuckedUpShit12:
					postFx.SetInvertedFuckedUpShitActive(isActive);
					break;
			}
		}

		private static void DisableAllManagedVfx()
		{
			var postFx = PostProcessingVFXController.Instance;
			if (!postFx)
			{
				return;
			}
			postFx.SetStaticDistortionActive(false);
			postFx.SetErraticChromaticAberrationActive(false);
			postFx.SetHorizontalGlitchDistortionActive(false);
			postFx.SetDarkChromaticHorizontalGlitchActive(false);
			postFx.SetInvertedFuckedUpShitActive(false);
		}
	}
}
