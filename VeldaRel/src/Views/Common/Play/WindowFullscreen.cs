using System.Windows;

namespace VeldaRel.Views.Common.Play
{
    /// <summary>
    /// 播放器全屏：主窗口去掉边框并最大化，退出时恢复边框和原来的窗口状态。
    /// </summary>
    public static class WindowFullscreen
    {
        /// <summary>
        /// One saved state is shared by all windows, so making a second window fullscreen
        /// overwrites it.
        /// </summary>
        private static WindowState _oldState;

        public static bool IsFullscreen(this Window window)
        {
            return window.WindowStyle == WindowStyle.None && window.WindowState == WindowState.Maximized;
        }

        public static void GoFullscreen(this Window window)
        {
            // The early return keeps a repeated call from saving Maximized as the state to
            // restore.
            if (window.IsFullscreen()) return;
            _oldState = window.WindowState;
            // 先还原再最大化，无边框的窗口才会盖住任务栏
            window.WindowState = WindowState.Normal;
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.WindowState = WindowState.Maximized;
        }

        public static void ExitFullscreen(this Window window)
        {
            if (!window.IsFullscreen()) return;
            // Always restores a single border and resizing, whatever style the window had before.
            window.WindowStyle = WindowStyle.SingleBorderWindow;
            window.ResizeMode = ResizeMode.CanResize;
            window.WindowState = _oldState;
        }
    }
}
