using System.IO;
using UnityEngine;
using Windows;

/// <summary>
/// The player window: minimizing hides it to the tray icon, whose click and menu bring it back;
/// it also tells whether the window is the top window and centres it on the screen.
/// </summary>
public static class RaceHubWindowHandler
{
    private static bool _trayIconSetUp;

    public static void MinimizeWindow()
    {
        SetUpTrayIcon();
        User32.ShowWindow(NotifyIconWrapper.GetWindowPointer(), User32.SW_HIDE);
        NotifyIconWrapper.SetNotifyIconVisible(true);
    }

    public static bool CheckIfTopWindow()
    {
        return User32.GetForegroundWindow() == User32.GetActiveWindow();
    }

    /// <summary>Shows the window again and centres it, keeping its size.</summary>
    public static void ResetWindow()
    {
        ShowWindow();
        var window = User32.GetActiveWindow();
        User32.GetWindowRect(window, out User32.RECT rect);
        int width = rect.Right - rect.Left;
        int height = rect.Bottom - rect.Top;
        User32.SetWindowPos(window, System.IntPtr.Zero, (User32.GetSystemMetrics(User32.SM_CXSCREEN) - width) / 2,
            (User32.GetSystemMetrics(User32.SM_CYSCREEN) - height) / 2, width, height, 0);
    }

    private static void ShowWindow()
    {
        User32.ShowWindow(User32.GetActiveWindow(), User32.SW_RESTORE);
        if (_trayIconSetUp)
        {
            NotifyIconWrapper.SetNotifyIconVisible(false);
        }
    }

    private static void SetUpTrayIcon()
    {
        if (_trayIconSetUp)
        {
            return;
        }

        _trayIconSetUp = true;
        NotifyIconWrapper.SetNotifyIconIcon(Path.Combine(Application.streamingAssetsPath, "RaceHub.ico"));
        NotifyIconWrapper.SetWindowPointer(User32.GetActiveWindow());
        NotifyIconWrapper.SetNotifyIconTooltip(Application.productName);
        NotifyIconWrapper.AddNotifyClickEventAction(ShowWindow);
        NotifyIconWrapper.AddContextMenuExitAction(Application.Quit);
        NotifyIconWrapper.EnableContextMenuStrip();
    }
}
