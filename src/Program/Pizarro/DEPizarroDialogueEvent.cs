/*
 * Pizarro dialogue events; PlayAnimation is zero and therefore the default.
 */
namespace Program.Pizarro
{
	public enum DEPizarroDialogueEvent
	{
		PlayAnimation = 0,
		EndDialogue = 1,
		SetSpeed = 2,
		Unskippable = 3,
		ResumeCutscene = 4,
		StartShowCountdown = 5
	}
}
