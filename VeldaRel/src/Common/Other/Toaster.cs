/*
 * Shows short toast messages through one shared ToastViewer, created on first use and reused by
 * every later call, placed either on a given element or on the main window.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using VeldaRel.Component.Control;

namespace VeldaRel.Common.Other
{
    public static class Toaster
    {
        private static ToastViewer _toastViewer;

        public static void Toast(string message,
            FrameworkElement placementTarget = null,
            bool staysOpen = false,
            double horizontalOffset = 0,
            double verticalOffset = 0,
            PlacementMode placement = PlacementMode.Center,
            int interval = 2000)
        {
            if (_toastViewer == null)
            {
                _toastViewer = new ToastViewer();
            }

            FrameworkElement desElement = placementTarget ?? Application.Current.MainWindow;
            // A toast on the main window, whether passed in or used because no target was given,
            // gets a vertical offset of -100, and the caller's vertical offset is ignored.
            double beVerticalOffset = Equals(desElement, Application.Current.MainWindow) ? -100 : verticalOffset;
            _toastViewer.Toast(message, desElement, staysOpen, horizontalOffset, beVerticalOffset, placement, interval);
        }

        public static void Toast(this FrameworkElement placementTarget,
            string message,
            bool staysOpen = false,
            double horizontalOffset = 0,
            double verticalOffset = 0,
            PlacementMode placement = PlacementMode.Center,
            int interval = 2000)
        {
            // A collapsed or not yet loaded target falls back to the main window, which then also
            // gets the fixed -100 offset.
            if (placementTarget.Visibility == Visibility.Collapsed || !placementTarget.IsLoaded)
            {
                Toast(message, Application.Current.MainWindow, staysOpen, horizontalOffset, verticalOffset, placement,
                    interval);
            }
            else
            {
                Toast(message, placementTarget, staysOpen, horizontalOffset, verticalOffset, placement, interval);
            }
        }

        public static void HideToastViewer()
        {
            _toastViewer?.Hide();
        }
    }
}
