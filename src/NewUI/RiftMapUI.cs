/*
 * The Rift map panel, as IRiftHud names it.
 */
namespace NewUI
{
    public class RiftMapUI
    {
    }
}
