/*
 * The Rift effects layer, as IRiftHud names it, with its text colours.
 */
namespace NewUI
{
    public class RiftFXsUI
    {
        public enum TEXT_COLOR
        {
        }
    }
}
