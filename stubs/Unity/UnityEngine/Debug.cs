/* Stand-in for UnityEngine.Debug and LogType: Log, LogWarning, LogError and LogException write one
   line to Console.Out (warnings prefixed `[warn]`, errors and exceptions `[error]`) and raise
   Application.logMessageReceived with the condition, a stack trace and the LogType. A line logged
   on another thread reaches logMessageReceived on the main thread's next frame. */
using System.Globalization;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        static readonly object s_lock = new object();

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogException(System.Exception exception) => LogException(exception, null);

        public static void LogException(System.Exception exception, Object context) =>
            Emit(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, exception.ToString());

        static void Write(LogType type, object message)
        {
            string text = message is System.IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message?.ToString() ?? "Null";
            Emit(type, text, new System.Diagnostics.StackTrace(2, false).ToString(), text);
        }

        static void Emit(LogType type, string condition, string stackTrace, string printed)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "[warn] " : "[error] ";
            lock (s_lock) System.Console.Out.WriteLine(prefix + printed);
            if (EngineHost.OnMainThread) Application.RaiseLog(condition, stackTrace, type);
            else EngineHost.RunOnMainThread(() => Application.RaiseLog(condition, stackTrace, type));
        }
    }
}
