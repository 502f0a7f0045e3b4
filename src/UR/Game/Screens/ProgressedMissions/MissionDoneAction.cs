/*
 * What a completed mission's toast offers: nothing, the "reward in Kate's box" line of a contract
 * task, or a button that shows the mission's rewards.
 */
namespace UR.Game.Screens.ProgressedMissions
{
	public enum MissionDoneAction
	{
		None,
		KateBox,
		EventClaim,
	}
}
