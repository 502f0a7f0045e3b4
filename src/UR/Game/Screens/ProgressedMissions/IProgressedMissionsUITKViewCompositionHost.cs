/*
 * The progressed-missions view as its composition sees it: the toast and sheets to build.
 */
namespace UR.Game.Screens.ProgressedMissions
{
	public interface IProgressedMissionsUITKViewCompositionHost
	{
		void MountToast();
	}
}
