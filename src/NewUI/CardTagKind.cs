/*
 * The look of a tag pinned to a card in the Rift, as IRiftHud names it.
 */
namespace NewUI
{
    public enum CardTagKind
    {
    }
}
