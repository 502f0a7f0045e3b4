/*
 * A ranking line of the fight result screen, as IFightHud names it.
 */
namespace NewUI
{
    public class ResultRankingLine
    {
    }
}
