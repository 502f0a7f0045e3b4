/*
 * Holds display, graphics and language settings: window sizes, minimum resolution, selectable
 * frame rates, quality options with their display labels, layer numbers and the post-process
 * resource path. Two helpers check a size against the minimum and against a display's usable area.
 * DISPLAY_INFOS reads the current display layout on demand.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameConfig
{
    public const int MIN_SCREEN_WIDTH = 1024;
    public const int MIN_SCREEN_HEIGHT = 720;
    public const string MIN_RESOLUTION = "1280x720";

    // Width x Height used Window mode
    public static readonly List<string> WINDOW_SIZES = new List<string> { MIN_RESOLUTION, "1600x900", "1920x1080", "2560x1440" };

    // Extra vertical room reserved for the window title bar / taskbar margin
    public const int WINDOW_FRAME_MARGIN = 40;

    /// <summary>
    /// Selectable framerates
    /// </summary>
    
    public static List<int> SUPPORTED_FPS = new List<int> { 30, 60, 90, 120, 144, 165, 240, 360 };

    public enum SUPPORTED_LANGUAGES
    {
        ENGLISH,
        FRENCH,
        SPANISH,
        PORTUGUESE,
        GERMAN,
        ITALIAN,
        JAPANESE,
        KOREAN,
        DUTCH,
        POLISH,
        RUSSIAN,
        SIMPLIFIED_CHINESE,
        TRADITIONAL_CHINESE
    }
    /// <summary>
    /// Holds one label per SUPPORTED_LANGUAGES value, in the same order: index 0 is English and
    /// index 12 is traditional Chinese, 13 entries in each.
    /// </summary>
    public static List<string> LANGUAGES_SETTINGS_DISPLAYED = new List<string> { "English", "Français", "Español", "Português", "Deutsch", "Italiano", "日本語", "한국어","Nederlands","Polski","Русский","简体中文","繁體中文" };

    /// <summary>
    /// Four labels in the order of POST_PROCESS_QUALITY_SETTINGS; the anti-aliasing and shadow
    /// label lists below follow their enums the same way, with shadow NONE shown as "Off".
    /// </summary>
    public static List<string> POST_PROCESS_QUALITY_SETTINGS_DISPLAYED = new List<string> { "None", "Low", "Medium", "High" };
    public enum POST_PROCESS_QUALITY_SETTINGS
    {
        NONE,
        LOW,
        MEDIUM,
        HIGH
    }

    public static List<string> ANTI_ALIASING_SETTINGS_DISPLAYED = new List<string> { "None", "FXAA", "MSAA"};
    public enum ANTI_ALIASING_SETTINGS
    {
        NONE,
        FXAA,
        MSAA
    }

    public static string GAME_VERSION = "2.2.2";

    /// <summary>
    /// Each read allocates a new list and has Screen.GetDisplayLayout fill it, so callers get a
    /// fresh snapshot and every repeated read repeats the work.
    /// </summary>
    public static List<DisplayInfo> DISPLAY_INFOS
    {
        get
        {
            List<DisplayInfo> resolutions = new List<DisplayInfo>();
            Screen.GetDisplayLayout(resolutions);
            return resolutions;
        }
    }

    /// <summary>
    /// Layer where the UI is rendered. No gameplay or physics object should be in it.
    /// </summary>
    public const int UI_LAYER_MASK = 32;
    /// <summary>
    /// Checks each side on its own against 1024 and 720: 1024x720 passes and 1280x719 fails.
    /// </summary>
    public static bool MeetsMinimumResolution(int width, int height)
    {
        return width >= MIN_SCREEN_WIDTH && height >= MIN_SCREEN_HEIGHT;
    }

    /// <summary>True when a window of the given size comfortably fits the given display (with its taskbar margin).</summary>
    public static bool WindowFits(int width, int height, DisplayInfo display)
    {
        // A work area of zero width or zero height falls back to the display's full size, for that
        // side only.
        RectInt usableArea = display.workArea;
        int usableWidth = usableArea.width > 0 ? usableArea.width : display.width;
        int usableHeight = usableArea.height > 0 ? usableArea.height : display.height;
        // The margin applies to height only. On a 1920x1040 work area, 1920x1080 fails (1120 >
        // 1040) and 1600x900 fits (940).
        return width <= usableWidth && (height + WINDOW_FRAME_MARGIN) <= usableHeight;
    }

    public static List<string> SHADOWS_QUALITY_SETTINGS_DISPLAYED = new List<string> { "Off", "Low", "Medium", "High", "Ultra" };
    public enum SHADOWS_QUALITY_SETTINGS
    {
        NONE,
        LOW,
        MEDIUM,
        HIGH,
        ULTRA
    }


    /// <summary>
    /// MSAA sample count. 4 is a good balance of quality and performance.
    /// </summary>
    public const int MSAA_SAMPLES = 4;

    /// <summary>
    /// Layer where the fullscreen post-process effect is rendered (via the PostProcess camera).
    /// </summary>
    public const int POST_PROCESS_LAYER = 6;

    /// <summary>
    /// Path to the PostProcess resources inside Resources.
    /// </summary>
    public const string POST_PROCESS_RESOURCES_PATH = "PostProcess/PostProcessResources";
}
