/*
 * Pizarro animations numbered 0–16, each tagged with an EnumMember string that name-aware
 * serializers use instead of the member name, so renaming a member keeps such data but editing a
 * string does not.
 */
using System.Runtime.Serialization;

namespace Program
{
	public enum DEPizarroAnimation
	{
		[EnumMember(Value = "None")]
		None = 0,
		[EnumMember(Value = "Corrupted")]
		Corrupted = 1,
		[EnumMember(Value = "Glitching")]
		Glitching = 2,
		[EnumMember(Value = "Hide")]
		Hide = 3,
		/// <summary>
		/// Its string holds a space and differs from the member name.
		/// </summary>
		[EnumMember(Value = "Puzzle completed")]
		PuzzleBeat = 4,
		
		// Emotive Animations
		[EnumMember(Value = "glitch_emotive")]
		GlitchEmotive = 5,
		
		[EnumMember(Value = "idle_glitched")]
		IdleGlitched = 6,
		
		[EnumMember(Value = "sus")]
		Suspicious = 7,
		
		[EnumMember(Value = "sassy")]
		Sassy = 8,
		
		[EnumMember(Value = "surprised")]
		Surprised = 9,
		
		[EnumMember(Value = "wink")]
		Wink = 10,
		
		[EnumMember(Value = "shrug")]
		Shrug = 11,
		
		[EnumMember(Value = "ouch")]
		Ouch = 12,
		
		[EnumMember(Value = "mischevious")]
		Mischevious = 13,
		
		[EnumMember(Value = "mad")]
		Mad = 14,
		
		[EnumMember(Value = "hearts")]
		Hearts = 15,
		
		[EnumMember(Value = "ahem")]
		Ahem = 16
	}
}
