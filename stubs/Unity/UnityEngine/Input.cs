/* Stand-in for UnityEngine.Input and KeyCode: no keyboard or mouse is read. A key pressed with
   EngineHost.PressKey reads as down (GetKeyDown, GetKey, anyKeyDown) during the next frame only;
   the mouse stays at the origin. */
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public static class Input
    {
        static readonly List<KeyCode> s_queued = new List<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        public static bool anyKeyDown => s_down.Count > 0;
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        /// <summary>
        /// GetKey reads the same one-frame set as GetKeyDown, so a pressed key counts as held for a
        /// single frame only, unlike Unity, where GetKey stays true for as long as the key is held
        /// down.
        /// </summary>
        public static bool GetKey(KeyCode key) => s_down.Contains(key);

        internal static void Press(KeyCode key) { lock (s_queued) s_queued.Add(key); }

        internal static void BeginFrame()
        {
            lock (s_queued)
            {
                foreach (var k in s_queued) s_down.Add(k);
                s_queued.Clear();
            }
        }

        internal static void EndFrame() => s_down.Clear();

        internal static void Reset()
        {
            lock (s_queued) s_queued.Clear();
            s_down.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
