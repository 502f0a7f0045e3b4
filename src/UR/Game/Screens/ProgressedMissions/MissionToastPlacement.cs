/*
 * Where the mission toast sits: at the top (home and screens), at the bottom of a fight, beside the
 * fight result's mode logo, or bottom-left in the Rift.
 */
namespace UR.Game.Screens.ProgressedMissions
{
	public enum MissionToastPlacement
	{
		Top,
		Fight,
		FightResult,
		Rift,
	}
}
