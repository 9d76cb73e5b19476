/*
 * Pizarro behavior modes; Default is zero, None is 3.
 */
namespace Program
{
	public enum DEPizarroMode
	{
		Default = 0,
		FastCorrupted = 1,
		SlowCreepy = 2,
		None = 3,
		RMCutsceneMode = 4
	}
}
