using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace OS.PostProcessing.SafeMode
{
	/// <summary>
	/// URP volume for the safe mode screen corruption (colour distortion and screen tearing).
	/// </summary>
	[Serializable]
	public class SafeModeVolume : VolumeComponent
	{
		/// <summary>
		/// Off by default. Strengths and speeds start at 0, XYMultiplier at one and
		/// ScreenTearOffset at zero.
		/// </summary>
		public BoolParameter On = new BoolParameter(false);
		public FloatParameter ColorFuckUpStrength = new FloatParameter(0f);
		public FloatParameter ColorFuckUpSpeed = new FloatParameter(0f);
		public FloatParameter ScreenTearStrength = new FloatParameter(0f);
		public Vector2Parameter XYMultiplier = new Vector2Parameter(Vector2.one);
		public FloatParameter ScreenTearSpeed = new FloatParameter(0f);
		public Vector2Parameter ScreenTearOffset = new Vector2Parameter(Vector2.zero);
	}
}
