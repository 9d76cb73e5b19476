using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace OS.PostProcessing.Ripple
{
	/// <summary>
	/// URP volume for the screen ripple distortion (tower daemon and ripple VFX).
	/// </summary>
	[Serializable]
	public class RippleVolume : VolumeComponent
	{
		/// <summary>
		/// Amount, speed and strength default to 0 and the tint to white, so a volume must override
		/// them to show any ripple.
		/// </summary>
		public FloatParameter rippleAmount = new FloatParameter(0f);
		public FloatParameter rippleSpeed = new FloatParameter(0f);
		public FloatParameter rippleStrength = new FloatParameter(0f);
		public Vector2Parameter rippleCenter = new Vector2Parameter(new Vector2(0.5f, 0.5f));
		public ColorParameter tintColor = new ColorParameter(Color.white);
	}
}
