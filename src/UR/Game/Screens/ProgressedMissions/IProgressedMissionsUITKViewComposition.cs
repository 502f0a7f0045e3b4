/*
 * The platform's layout of the progressed-missions view: mounting it, a hook for each mission
 * shown, and the fixed offsets of the toast on the fight result when the mode logo gives none.
 */
namespace UR.Game.Screens.ProgressedMissions
{
	public interface IProgressedMissionsUITKViewComposition
	{
		void Mount();
		void MissionShown(PlayerMission m);
		float ResultToastLogoGap { get; }
		float ResultToastTop { get; }
		float ResultToastRight { get; }
	}
}
