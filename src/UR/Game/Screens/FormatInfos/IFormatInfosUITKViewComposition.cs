/*
 * The platform's layout of the format infos view: mounting it.
 */
namespace UR.Game.Screens.FormatInfos
{
	public interface IFormatInfosUITKViewComposition
	{
		void Mount();
	}
}
