/*
 * A team mate's panel in a team fight, as IFightHud names it.
 */
namespace NewUI
{
    public class TeamMateInBattleUI
    {
    }
}
