/*
 * The UI platform a screen lays itself out for: a desktop window, a tablet or a phone.
 */
namespace UR.Game.Screens
{
	public enum UiPlatform
	{
		Desktop,
		Tablet,
		Phone,
	}
}
