/*
 * One criterion of a deck format: its rich-text description, and Error when the player's deck
 * does not meet it.
 */
namespace UR.Game.Screens.FormatInfos
{
	public sealed class FormatCriterion
	{
		public bool Error { get; }
		public string Description { get; }

		public FormatCriterion(string description, bool error)
		{
			Description = description;
			Error = error;
		}
	}
}
