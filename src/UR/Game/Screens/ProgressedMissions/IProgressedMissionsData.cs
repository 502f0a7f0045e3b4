/*
 * What the progressed-missions presenter reads from the game: the scene context that places the
 * toast, whether a mission is a contract task, the current objectives, and the next queued
 * progressed mission.
 */
using System.Collections.Generic;

namespace UR.Game.Screens.ProgressedMissions
{
	public interface IProgressedMissionsData
	{
		bool InFight { get; }
		bool InRift { get; }
		bool OnFightResult { get; }
		bool Landscape { get; }
		bool IsTask(int missionId);
		List<PlayerMission> Objectives { get; }
		void ShowNextProgressedMission();
	}
}
