/*
 * The fight effects layer, as IFightHud names it, with its text colours.
 */
namespace NewUI
{
    public class FightFXsUI
    {
        public enum TEXT_COLOR
        {
        }
    }
}
