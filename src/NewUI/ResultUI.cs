/*
 * The fight result panel, as IFightHud names it.
 */
namespace NewUI
{
    public class ResultUI
    {
    }
}
