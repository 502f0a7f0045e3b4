/*
 * Holds fixed asset-bundle settings: a year range, a last-update timestamp, one folder name per
 * platform, and constant average bundle sizes for SD and HD.
 */
using UnityEngine;

public class AssetBundleConfig
{
    public static int STARTING_YEAR = 2006;
    public static int END_YEAR = 2026;

    public static long TIMESTAMP_LAST_UPDATE = 1790687700;
    public static string ANDROID_FOLDER = "Android";
    public static string IOS_FOLDER = "IOS";
    public static string WINDOWS_FOLDER = "Windows";
    public static string MACOS_FOLDER = "MacOS";
    public static string LINUX_FOLDER = "Linux";
    public static string WEBGL_FOLDER = "WebGL";

    /// <summary>
    /// Has no platform check and returns WINDOWS_FOLDER on every call.
    /// </summary>
    public static string GetCurrentPlatformAssetFolder()
    {
        return WINDOWS_FOLDER;
    }

    public static int GetSDBundleAverageSize()
    {
        return 6;
    }

    public static int GetHDBundleAverageSize()
    {
        return 20;
    }
}
