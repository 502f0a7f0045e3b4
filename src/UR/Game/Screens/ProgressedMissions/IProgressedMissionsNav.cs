/*
 * Where the progressed-missions presenter sends the player: a mission's rewards, or its prize preview.
 */
namespace UR.Game.Screens.ProgressedMissions
{
	public interface IProgressedMissionsNav
	{
		void ShowRewards(PlayerMission m);
		void ShowPrizes(PlayerMission m);
	}
}
