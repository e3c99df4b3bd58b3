// Stand-in for UnityEngine.Input and KeyCode, driven by the console's key and mouse commands.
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
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<KeyCode> _pending = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _down = new HashSet<KeyCode>();
        // A touch screen has no pointer resting off centre: the mouse starts at the screen's centre.
        private static Vector3 _mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);

        public static Vector3 mousePosition
        {
            get
            {
                lock (_lock)
                {
                    return _mousePosition;
                }
            }
        }

        // A key pressed now is down (and held) for the whole of the next frame.
        public static void PressKey(KeyCode key)
        {
            lock (_lock)
            {
                _pending.Add(key);
            }
        }

        // Moves the mouse at once; button 0..2 is pressed for the next frame, -1 presses none.
        public static void SetMouse(Vector3 position, int button)
        {
            lock (_lock)
            {
                _mousePosition = position;
                if (button >= 0 && button <= 2)
                {
                    _pending.Add(KeyCode.Mouse0 + button);
                }
            }
        }

        internal static void BeginFrame()
        {
            lock (_lock)
            {
                _down = new HashSet<KeyCode>(_pending);
                _pending.Clear();
            }
        }

        public static bool GetKey(KeyCode key) => IsDown(key);
        public static bool GetKeyDown(KeyCode key) => IsDown(key);
        public static bool GetMouseButtonDown(int button) => IsDown(KeyCode.Mouse0 + button);

        private static bool IsDown(KeyCode key)
        {
            lock (_lock)
            {
                return _down.Contains(key);
            }
        }
    }
}
