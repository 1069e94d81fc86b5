using System.Windows;
using System.Windows.Media;
using VeldaRel.Log;

namespace VeldaRel.Utils.Log
{
    /// <summary>
    /// 把界面中某类控件的状态（名称、可用、可见）写入日志，用于排查关闭时界面卡在什么状态。
    /// </summary>
    public static class ControlStateLog
    {
        /// <summary>
        /// Depth-first walk of the visual tree below root; root itself is never checked.
        /// </summary>
        public static void LogState<T>(DependencyObject root) where T : FrameworkElement
        {
            var count = VisualTreeHelper.GetChildrenCount(root);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                var element = child as T;
                if (element != null)
                {
                    LogHelper.Write(string.Format("{0} {1} IsEnabled:{2} Visibility:{3}", typeof(T).Name, element.Name, element.IsEnabled, element.Visibility));
                }
                // Recurses into every child, including matches, so controls of type T nested
                // inside each other are all logged.
                LogState<T>(child);
            }
        }
    }
}
