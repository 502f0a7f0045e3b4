/*
 * What the missions presenter needs from the game: the missions, season and stories, contract
 * tasks, translated texts, the contract claim and the dare answers.
 */
using System;
using System.Collections.Generic;

namespace UR.Game.Screens.MissionsScreen
{
	public interface IMissionsData
	{
		bool SeasonsUnlocked { get; }
		void LoadMissions(bool priority, Action<Dictionary<int, List<PlayerMission>>> done);
		void LoadSeasonInfos(Action<MissionSeason, SeasonPlayer> done);
		void LoadStories(Action<List<MissionStory>> done);
		bool IsContractTask(int missionId);
		string Text(string key, string arg);
		void ClaimContract();
		void AcceptDare(Dare d, Action done);
		void DeclineDare(Dare d, Action done);
	}
}
