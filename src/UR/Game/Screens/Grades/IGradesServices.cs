/*
 * The player's card collection as the grades presenter reads it: whether it is loaded, the
 * distinct cards owned and the cards in the game.
 */
namespace UR.Game.Screens.Grades
{
	public interface IGradesServices
	{
		bool HasCollection { get; }
		int OwnedDistinct { get; }
		int TotalCards { get; }
	}
}
