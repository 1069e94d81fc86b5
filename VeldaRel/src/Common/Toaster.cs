using System.Windows;
using System.Windows.Controls.Primitives;
using VeldaRel.Control;

namespace VeldaRel.Common
{
    public static class Toaster
    {
        /// <summary>
        /// One viewer is shared by all calls. It is created on first use without locking, so call
        /// from a single thread.
        /// </summary>
        private static ToastViewer _toastViewer;

        /// <summary>
        /// Displays a brief, auto-expiring popup.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="placementTarget"></param>
        /// <param name="staysOpen"></param>
        /// <param name="horizontalOffset"></param>
        /// <param name="verticalOffset"></param>
        /// <param name="placement"></param>
        /// <param name="interval"></param>
        public static void Toast(string message, FrameworkElement placementTarget = null, bool staysOpen = false, double horizontalOffset = 0, double verticalOffset = 0, PlacementMode placement = PlacementMode.Center, int interval = 2000)
        {
            if (null == _toastViewer)
            {
                _toastViewer = new ToastViewer();
            }
            // A null target falls back to the main window.
            _toastViewer.Toast(message, placementTarget ?? Application.Current.MainWindow, staysOpen, horizontalOffset, verticalOffset, placement,interval);
        }

        /// <summary>
        /// Displays a brief, auto-expiring popup.
        /// </summary>
        /// <param name="placementTarget"></param>
        /// <param name="message"></param>
        /// <param name="staysOpen"></param>
        /// <param name="horizontalOffset"></param>
        /// <param name="verticalOffset"></param>
        /// <param name="placement"></param>
        /// <param name="interval"></param>
        public static void Toast(this FrameworkElement placementTarget, string message, bool staysOpen = false, double horizontalOffset = 0, double verticalOffset = 0, PlacementMode placement = PlacementMode.Center, int interval = 2000)
        {
            // A collapsed or unloaded element has no on-screen position, so the toast anchors to
            // the main window instead. A null placementTarget throws here, because it is read
            // before any check.
            if (placementTarget.Visibility == Visibility.Collapsed || !placementTarget.IsLoaded)
            {
                Toast(message, Application.Current.MainWindow as FrameworkElement, staysOpen, horizontalOffset, verticalOffset, placement, interval);
            }
            else
            {
                Toast(message, placementTarget, staysOpen, horizontalOffset, verticalOffset, placement, interval);
            }
        }

        public static void HideToastViewer()
        {
            // Does nothing until the first toast has created the viewer.
            if (null == _toastViewer)
                return;

            _toastViewer.Hide();
        }
    }
}
