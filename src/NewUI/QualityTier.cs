/*
 * Sorts the running device into motion tiers from what the engine reports: any player that is not
 * a phone or tablet counts as desktop-class hardware, and full animation needs desktop-class
 * hardware or a mobile device with at least 3 GB of memory.
 */
using UnityEngine;

namespace NewUI
{
    public static class QualityTier
    {
        public static bool DesktopClass => !Application.isMobilePlatform;

        public static bool RichMotion => DesktopClass || SystemInfo.systemMemorySize >= 3072;
    }
}
