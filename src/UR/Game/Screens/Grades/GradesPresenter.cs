/*
 * The collection grades ladder. A grade up to Divinity needs a share of the game's characters: the
 * share GradesConfig gives as the next-grade percent of the grade before it (all of them for
 * Divinity); the grades after Divinity need complete editions. From Divinity on a grade has an
 * avatar frame, shown around the player's picture. Show marks the player's grade and the ones
 * below it, and the collection progress when the collection is loaded.
 */
using System;
using UnityEngine;

namespace UR.Game.Screens.Grades
{
	public class GradesPresenter
	{
		private static readonly string[] Ladder =
			{ "Novice", "Senior", "Veteran", "Hero", "Master", "Guru", "Imperator", "Titan", "Legend", "Divinity", "Celestial", "Eternal" };
		private const int FirstFramed = 9;          // Divinity
		private static readonly int[] EditionsNeeded = { 1, 3 };   // Celestial, Eternal

		private readonly IGradesServices services;

		public GradeTile[] Tiles { get; private set; } = new GradeTile[0];
		public bool ShowProgress { get; private set; }
		public float Progress { get; private set; }

		public GradesPresenter(IGradesServices services)
		{
			this.services = services;
		}

		public void Show(string grade, bool hasPlayer)
		{
			int mine = grade == null ? -1 : Array.FindIndex(Ladder, g => string.Equals(g, grade, StringComparison.OrdinalIgnoreCase));
			Tiles = new GradeTile[Ladder.Length];
			for (int i = 0; i < Ladder.Length; i++)
			{
				var tile = new GradeTile { Code = Ladder[i], Mine = i == mine, Below = i < mine, Framed = hasPlayer && i >= FirstFramed, RequirementKey = "", RequirementArg = -1 };
				if (i > FirstFramed)
				{
					int editions = EditionsNeeded[i - FirstFramed - 1];
					tile.RequirementKey = editions == 1 ? "Every character and a complete edition" : "Every character and {0} complete editions";
					tile.RequirementArg = editions == 1 ? -1 : editions;
				}
				else if (i > 0)
				{
					int percent = GradesConfig.GetNextGradePercent(Ladder[i - 1]);
					tile.RequirementKey = percent >= 100 ? "Every character of the game" : "{0} % of the game's characters";
					tile.RequirementArg = percent >= 100 ? -1 : percent;
				}
				Tiles[i] = tile;
			}
			ShowProgress = hasPlayer && services.HasCollection && services.TotalCards > 0;
			Progress = ShowProgress ? Mathf.Clamp01((float)services.OwnedDistinct / services.TotalCards) : 0f;
		}
	}
}
