/* Stand-in for UnityEngine.Application, Screen, SystemInfo and their types: Application reports
   a settable platform (LinuxPlayer by default), is always playing, keeps persistent data under
   EngineHost.DataPath, raises logMessageReceived for every Debug line, quits through
   EngineHost.Quit and opens URLs in the browser stand-in. Screen is a settable 1920x1080 display
   (safe area included) with one DisplayInfo; SystemInfo reads the real machine where that is easy. */
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isPlaying => true;
        public static string version => "1.0.0";
        public static string persistentDataPath => EngineHost.DataPath;
        public static int targetFrameRate { get; set; } = -1;

        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(condition, stackTrace, type);

        public static void Quit() => EngineHost.Quit();

        public static void OpenURL(string url) => Networking.Browser.Open(url);
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
        public RectInt workArea;
        public string name;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        static Rect? s_safeArea;

        /// <summary>The part clear of notches, in pixels from the bottom left: the whole screen unless set.</summary>
        public static Rect safeArea { get => s_safeArea ?? new Rect(0f, 0f, width, height); set => s_safeArea = value; }

        public static bool fullScreen { get; set; }

        // The window takes the size at once: there is no real window to resize.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(new DisplayInfo { width = 1920, height = 1080, workArea = new RectInt(0, 0, 1920, 1040), name = "Display 1" });
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel => System.Environment.MachineName;
        public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;

        /// <summary>Memory in megabytes, as the machine reports it.</summary>
        public static int systemMemorySize => (int)(System.GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }
}
