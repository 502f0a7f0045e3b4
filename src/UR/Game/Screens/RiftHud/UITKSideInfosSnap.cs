/*
 * A snapshot of one side's infos for the Rift HUD side panels; null clears the panel.
 */
namespace UR.Game.Screens.RiftHud
{
    public class UITKSideInfosSnap
    {
    }
}
