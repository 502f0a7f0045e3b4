/*
 * Tells which UI platform the game runs on: a phone layout, another touch-first device (tablet),
 * or a desktop.
 */
using UR.Game.Screens;

namespace NewUI
{
    public static class UiPlatforms
    {
        public static UiPlatform Current() =>
            UITK.PhoneLayout ? UiPlatform.Phone : UITK.TouchFirst ? UiPlatform.Tablet : UiPlatform.Desktop;
    }
}
