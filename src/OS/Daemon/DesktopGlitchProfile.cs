using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OS.Daemon
{
	/// <summary>
	/// Tunables for the desktop glitch system, one config per level (0 = off,
	/// 3 = strongest). The controller reads whichever config matches the current
	/// level — writing <see cref="GlitchLevelConfig.materialGlitchValue"/> into the
	/// wallpaper shader and spawning the configured VFX at the configured cadence.
	/// </summary>
	[CreateAssetMenu(fileName = "DesktopGlitchProfile", menuName = "DesktopExplorer/Desktop Glitch Profile")]
	public class DesktopGlitchProfileSO : ScriptableObject
	{
		[SerializeField] private List<GlitchLevelConfig> levels = new List<GlitchLevelConfig>();

		public GlitchLevelConfig GetConfig(int level)
		{
			// The first config with a matching level wins, and later duplicates are never read. No
			// match returns null, which the controller treats as value 0 with no VFX.
			return levels.FirstOrDefault(config => config.level == level);
		}

		[System.Serializable]
		public class GlitchLevelConfig
		{
			[Range(0, 4)]
			public int level;

			[Tooltip("Value written to the wallpaper material's _GlitchLevel property.")]
			[Range(0f, 1f)]
			public float materialGlitchValue;

			[Tooltip("Seconds between consecutive glitch activations at this level (min, max).")]
			public Vector2 intervalRange = new Vector2(1f, 8f);
			/// <summary>
			/// An empty pool starts no scheduler, so only the material value applies at this level.
			/// </summary>
			public List<GlitchVFXSchedule> vfxPool = new List<GlitchVFXSchedule>();
		}

		[System.Serializable]
		public class GlitchVFXSchedule
		{
			public DesktopGlitchVFX vfx;

			[Tooltip("Weight in the weighted-random pick. Higher = activates more often.")]
			[Range(1, 4)]
			public int frequencyRank = 1;

			[Tooltip("How long the effect stays on screen, in seconds (min, max).")]
			public Vector2 activationTimeRange = new Vector2(0.1f, 0.4f);
		}
	}
}
