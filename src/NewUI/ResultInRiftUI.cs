/*
 * The fight result shown inside the Rift, as IRiftHud names it.
 */
namespace NewUI
{
    public class ResultInRiftUI
    {
    }
}
