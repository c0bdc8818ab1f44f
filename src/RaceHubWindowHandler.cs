using Windows;

/// <summary>
/// The player window: minimizing it, telling whether it is the top window, and centring it on
/// the screen.
/// </summary>
public static class RaceHubWindowHandler
{
    public static void MinimizeWindow()
    {
        User32.ShowWindow(User32.GetActiveWindow(), User32.SW_MINIMIZE);
    }

    public static bool CheckIfTopWindow()
    {
        return User32.GetForegroundWindow() == User32.GetActiveWindow();
    }

    /// <summary>Shows the window again and centres it, keeping its size.</summary>
    public static void ResetWindow()
    {
        var window = User32.GetActiveWindow();
        User32.GetWindowRect(window, out User32.RECT rect);
        int width = rect.Right - rect.Left;
        int height = rect.Bottom - rect.Top;
        User32.ShowWindow(window, User32.SW_RESTORE);
        User32.SetWindowPos(window, System.IntPtr.Zero, (User32.GetSystemMetrics(User32.SM_CXSCREEN) - width) / 2,
            (User32.GetSystemMetrics(User32.SM_CYSCREEN) - height) / 2, width, height, 0);
    }
}
