/*
 * What changed on the format infos sheet: a format was shown.
 */
namespace UR.Game.Screens.FormatInfos
{
	public enum FormatInfosChange
	{
		Format,
	}
}
