/*
 * Permission ranks start at 1, so default zero matches no member.
 */
namespace OS
{
	public enum DEPermission
	{
		Halibut = 1,
		Masaccio = 2,
		Admin = 3,
		DesktopExplorer = 4,
		System = 5
	}
}
