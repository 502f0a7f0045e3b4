/*
 * The player's display and language settings. Init loads the saved ones through SaveHandler;
 * ApplySettingsAtStart applies them as GameConfig declares: a supported frame rate, a window size
 * that meets the minimum and fits a display (else the largest listed size that does), and the
 * language, with its translations and CJK fonts.
 */
using System.Collections.Generic;
using UnityEngine;

public class SettingsMng : MonoBehaviour, IInit
{
    public static SettingsMng Instance { get; private set; }

    const string FPS_KEY = "SETTINGS_FPS";
    const string WINDOW_SIZE_KEY = "SETTINGS_WINDOW_SIZE";
    const string LANGUAGE_KEY = "SETTINGS_LANGUAGE";

    // Locale codes in the order of GameConfig.SUPPORTED_LANGUAGES.
    static readonly string[] Locales = { "en", "fr", "es", "pt", "de", "it", "ja", "ko", "nl", "pl", "ru", "zh-Hans", "zh-Hant" };

    public int FPS { get; private set; } = 60;
    public string WindowSize { get; private set; } = GameConfig.WINDOW_SIZES[1];
    public GameConfig.SUPPORTED_LANGUAGES Language { get; private set; } = GameConfig.SUPPORTED_LANGUAGES.ENGLISH;

    void Awake()
    {
        Instance = this;
    }

    public void Init()
    {
        FPS = SaveHandler.GetValue<int>(FPS_KEY, FPS);
        WindowSize = SaveHandler.GetValue<string>(WINDOW_SIZE_KEY, WindowSize);
        Language = (GameConfig.SUPPORTED_LANGUAGES)SaveHandler.GetValue<int>(LANGUAGE_KEY, (int)Language);
    }

    public void ApplySettingsAtStart()
    {
        Application.targetFrameRate = GameConfig.SUPPORTED_FPS.Contains(FPS) ? FPS : 60;

        if (!Application.isMobilePlatform)
        {
            List<DisplayInfo> displays = GameConfig.DISPLAY_INFOS;
            string size = Fits(WindowSize, displays) ? WindowSize : GameConfig.WINDOW_SIZES.FindLast(s => Fits(s, displays));
            if (size != null)
            {
                string[] wh = size.Split('x');
                Screen.SetResolution(int.Parse(wh[0]), int.Parse(wh[1]), false);
            }
        }

        int language = (int)Language;
        TranslationMng.Instance.SetLocale(language >= 0 && language < Locales.Length ? Locales[language] : Locales[0]);
        NewUI.CjkFonts.EnsureForLanguage(language);
    }

    static bool Fits(string size, List<DisplayInfo> displays)
    {
        string[] wh = (size ?? "").Split('x');
        if (wh.Length != 2 || !int.TryParse(wh[0], out int w) || !int.TryParse(wh[1], out int h)) return false;
        return GameConfig.MeetsMinimumResolution(w, h) && displays.Exists(d => GameConfig.WindowFits(w, h, d));
    }
}
