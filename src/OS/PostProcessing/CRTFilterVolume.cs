using System;
using UnityEngine.Rendering;

namespace OS.PostProcessing
{
	/// <summary>
	/// URP volume for the CRT screen filter (chromatic offset, scanlines and screen curvature).
	/// </summary>
	[Serializable]
	public class CRTFilterVolume : VolumeComponent
	{
		/// <summary>
		/// Chromatic offset is clamped to 0–0.01 and the others to 0–1. Only curvature is non-zero
		/// by default.
		/// </summary>
		public ClampedFloatParameter chromaticOffset = new ClampedFloatParameter(0f, 0f, 0.01f);
		public ClampedFloatParameter scanlineContrast = new ClampedFloatParameter(0f, 0f, 1f);
		public ClampedFloatParameter curvature = new ClampedFloatParameter(0.5f, 0f, 1f);
	}
}
