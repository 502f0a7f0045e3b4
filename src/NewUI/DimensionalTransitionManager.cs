/*
 * The dimensional transitions' manager and its device check: heavy effects (shader
 * filters, full-screen transitions) run on a native player with at least 2 GB of memory, not in
 * the web player.
 */
using UnityEngine;

namespace NewUI
{
    public class DimensionalTransitionManager
    {
        public static bool CapableDevice =>
            Application.platform != RuntimePlatform.WebGLPlayer && SystemInfo.systemMemorySize >= 2048;
    }
}
