/*
 * The pillz box of the fight HUD, as IFightHud names it.
 */
namespace NewUI
{
    public class PillzBoxUI
    {
    }
}
