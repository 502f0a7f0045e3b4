/*
 * The outcome of a fight, as IFightHud names it.
 */
namespace NewUI
{
    public class Result
    {
    }
}
