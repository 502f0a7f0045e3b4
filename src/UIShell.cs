/*
 * The UI shell: CJK font fallbacks for the texts the server sends (handed on to NewUI.CjkFonts;
 * ScanCjk runs on a worker thread), touch mode, and the settings overlay, the one layer the shell
 * stacks over the screens. Registered as IUIShell before the first scene loads.
 */
using UnityEngine;

public class UIShell : IUIShell
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Register() => Services.Register<IUIShell>(new UIShell());

    public void ScanCjk(string text) => NewUI.CjkFonts.Scan(text);
    public void ApplyCjkIfWanted() => NewUI.CjkFonts.ApplyIfWanted();

    public bool IsTouch { get { return Application.isMobilePlatform; } }
    public bool HasStackedLayer { get { return SettingsView.Instance.IsOpen; } }
    public bool RiftLive { get { return ScenesMng.Instance != null && ScenesMng.Instance.CurrentScene == "Rift"; } }
    public bool SettingsLive { get { return SettingsMng.Instance != null; } }

    public bool TryCancelTopLayer()
    {
        if (!SettingsView.Instance.IsOpen) return false;
        SettingsView.Instance.Close();
        return true;
    }

    public void ShowSettings() => SettingsView.Instance.Show();
}
