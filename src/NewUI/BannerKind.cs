/*
 * The look of a Rift transition banner, as IRiftHud names it.
 */
namespace NewUI
{
    public enum BannerKind
    {
    }
}
