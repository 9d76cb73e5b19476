/*
 * Tower cutscene ids; None is zero, so unset means no cutscene.
 */
namespace Program.Tower.Cutscene
{
	public enum DETowerCutscene
	{
		None = 0,
		MainMenu = 1,
		GoToTowerOutside = 2,
		OpenOutsideDoor = 3
	}
}
