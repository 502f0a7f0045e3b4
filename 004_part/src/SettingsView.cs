/*
 * The settings overlay on its own UI document: the current language, frame rate and window size,
 * with a close button. The shell opens it over a fight or the Rift and cancels it as its top layer.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SettingsView : MonoBehaviour
{
    static SettingsView instance;

    public static SettingsView Instance
    {
        get
        {
            if (instance == null) instance = new GameObject("SettingsView").AddComponent<SettingsView>();
            return instance;
        }
    }

    UIDocument document;

    public bool IsOpen { get; private set; }

    void Awake()
    {
        document = gameObject.AddComponent<UIDocument>();
        document.sortingOrder = 80;
        document.rootVisualElement.style.display = DisplayStyle.None;
    }

    public void Show()
    {
        VisualElement root = document.rootVisualElement;
        root.Clear();
        root.Add(new Label(T._("Settings")));
        SettingsMng settings = SettingsMng.Instance;
        if (settings != null)
        {
            root.Add(new Label(T._("Language: {0}", GameConfig.LANGUAGES_SETTINGS_DISPLAYED[(int)settings.Language])));
            root.Add(new Label(T._("Frame rate: {0}", settings.FPS)));
            root.Add(new Label(T._("Window: {0}", settings.WindowSize)));
        }
        root.Add(new Button(Hide) { text = T._("Close") });
        root.style.display = DisplayStyle.Flex;
        IsOpen = true;
    }

    public void Hide()
    {
        document.rootVisualElement.style.display = DisplayStyle.None;
        IsOpen = false;
    }
}
