/*
 * A tip shown during a team fight, as IFightHud names it.
 */
namespace NewUI
{
    public class TeamBattleTipUI
    {
    }
}
