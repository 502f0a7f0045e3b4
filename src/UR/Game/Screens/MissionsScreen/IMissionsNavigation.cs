/*
 * Where the missions presenter sends the player: alerts, prize previews, the season details,
 * home, the rules page, a dare and a profile.
 */
using System.Collections.Generic;

namespace UR.Game.Screens.MissionsScreen
{
	public interface IMissionsNavigation
	{
		void Alert(string title, string text);
		void PreviewPrizes(string title, string sub, List<string> lines);
		void ShowSeasonLevel(MissionSeason season, SeasonPlayer player);
		void Home();
		void OpenRules();
		void StartDare(Player target);
		void ShowProfile(Player p);
	}
}
