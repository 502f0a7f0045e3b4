/*
 * One grade of the ladder as the grades modal draws it: its code, whether it is the player's grade
 * or one below it, whether it shows the player's avatar in its frame, and its requirement as a
 * translation key with an argument (an empty key for none, an argument below 0 for none).
 */
namespace UR.Game.Screens.Grades
{
	public sealed class GradeTile
	{
		public string Code;
		public bool Mine;
		public bool Below;
		public bool Framed;
		public string RequirementKey;
		public int RequirementArg;
	}
}
