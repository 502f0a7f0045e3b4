/*
 * The format infos view as its composition sees it: the sheet to build.
 */
namespace UR.Game.Screens.FormatInfos
{
	public interface IFormatInfosUITKViewCompositionHost
	{
		void MountSheet();
	}
}
