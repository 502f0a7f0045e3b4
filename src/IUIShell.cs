/*
 * The UI shell: CJK font fallbacks for received text (ScanCjk runs on a worker thread), touch
 * mode, stacked modal layers, the Rift and settings overlays.
 */
public interface IUIShell
{
    void ScanCjk(string text);
    void ApplyCjkIfWanted();
    bool IsTouch { get; }
    bool HasStackedLayer { get; }
    bool TryCancelTopLayer();
    bool RiftLive { get; }
    bool SettingsLive { get; }
    void ShowSettings();
}
