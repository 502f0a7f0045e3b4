/*
 * Gives a screen root the current platform's look: the class "platform-<name>" (desktop, tablet,
 * phone) and the platform's style sheet, Resources "UITK/Platform-<name>", when there is one.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace UR.Bootstrap
{
    public static class PlatformStyles
    {
        public static void Add(VisualElement root)
        {
            string name = NewUI.UiPlatforms.Current().ToString().ToLowerInvariant();
            root.AddToClassList("platform-" + name);
            StyleSheet sheet = Resources.Load<StyleSheet>("UITK/Platform-" + name);
            if (sheet != null) root.styleSheets.Add(sheet);
        }
    }
}
