/*
 * The settings overlay: a sheet with the current language, frame rate and window size. The shell
 * opens it over a fight or the Rift and cancels it as its top layer.
 */
using UnityEngine.UIElements;
using NewUI;

public class SettingsView : UITKView<SettingsView>
{
    protected override float SortingOrder => 80f;

    public bool IsOpen { get { return Root.childCount > 0; } }

    public void Show()
    {
        VisualElement body = Sheet(T._("Settings"), "settings-sheet");
        SettingsMng settings = SettingsMng.Instance;
        if (settings == null) return;
        body.Add(UITK.L(null, T._("Language: {0}", GameConfig.LANGUAGES_SETTINGS_DISPLAYED[(int)settings.Language])));
        body.Add(UITK.L(null, T._("Frame rate: {0}", settings.FPS)));
        body.Add(UITK.L(null, T._("Window: {0}", settings.WindowSize)));
    }
}
