// Stand-in for the window calls of Windows' user32.dll: one simulated player window on one
// screen. It keeps the window's place, size, shown state and focus; minimizing or hiding it takes
// the focus away, as Windows does, and Application.isFocused follows.
using System;

namespace Windows
{
    public static class User32
    {
        public const int SW_HIDE = 0;
        public const int SW_SHOWNORMAL = 1;
        public const int SW_RESTORE = 9;
        public const int SM_CXSCREEN = 0;
        public const int SM_CYSCREEN = 1;

        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        private static readonly IntPtr PlayerWindow = new IntPtr(0x10001);
        private static RECT _rect = new RECT { Left = 100, Top = 80, Right = 100 + 1600, Bottom = 80 + 900 };
        private static int _showState = SW_SHOWNORMAL;
        private static bool _foreground = true;

        public static int ScreenWidth { get; set; } = 2560;
        public static int ScreenHeight { get; set; } = 1440;

        public static IntPtr GetActiveWindow() => PlayerWindow;

        public static IntPtr GetForegroundWindow() => _foreground ? PlayerWindow : IntPtr.Zero;

        public static bool IsWindowVisible(IntPtr hWnd) => hWnd == PlayerWindow && _showState != SW_HIDE;

        public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
        {
            if (hWnd != PlayerWindow)
            {
                return false;
            }
            bool wasVisible = _showState != SW_HIDE;
            _showState = nCmdShow == SW_RESTORE ? SW_SHOWNORMAL : nCmdShow;
            _foreground = _showState == SW_SHOWNORMAL;
            UnityEngine.Application.isFocused = _foreground;
            return wasVisible;
        }

        public static bool GetWindowRect(IntPtr hWnd, out RECT rect)
        {
            rect = _rect;
            return hWnd == PlayerWindow;
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags)
        {
            if (hWnd != PlayerWindow)
            {
                return false;
            }
            _rect = new RECT { Left = x, Top = y, Right = x + cx, Bottom = y + cy };
            return true;
        }

        public static int GetSystemMetrics(int nIndex) => nIndex == SM_CXSCREEN ? ScreenWidth : nIndex == SM_CYSCREEN ? ScreenHeight : 0;

        /// <summary>Another program takes the focus, or the user clicks back onto the player.</summary>
        public static void SetForegroundWindow(IntPtr hWnd)
        {
            _foreground = hWnd == PlayerWindow && _showState == SW_SHOWNORMAL;
            UnityEngine.Application.isFocused = _foreground;
        }
    }
}
