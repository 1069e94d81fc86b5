using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.BitmapConvert;

namespace VeldaRel.Bridger.Common
{
    /// <summary>
    /// Screen capture of the engine: the user picks a screen region and ScreenCaptureNotify
    /// reports it as an image, on the WPF dispatcher. Callers subscribe before Capture and
    /// unsubscribe in their handler.
    /// </summary>
    public class DradarelScreenCapture
    {
        private static DradarelScreenCapture _screenCapture;

        /// <summary>
        /// image is a native RGBA image that stays valid only during the call.
        /// </summary>
        private delegate void InnerScreenCaptureCompletedEventHandle([MarshalAs(UnmanagedType.I1)] bool suc, IntPtr image);

        /// <summary>
        /// Kept in a field so the engine's function pointer stays valid.
        /// </summary>
        private readonly InnerScreenCaptureCompletedEventHandle _completedCallback;

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int DradarelStartScreenCapture(int flag, InnerScreenCaptureCompletedEventHandle callback);

        [DllImport("DradarelKernel.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void DradarelCancelScreenCapture();

        public static DradarelScreenCapture Instance()
        {
            return _screenCapture ?? (_screenCapture = new DradarelScreenCapture());
        }

        private DradarelScreenCapture()
        {
            _completedCallback = ScreenCaptureCompletedCallback;
        }

        public delegate void ScreenCaptureNotifyEventHandle(bool suc, BitmapImage image);

        public event ScreenCaptureNotifyEventHandle ScreenCaptureNotify;

        protected virtual void OnScreenCaptureNotify(bool suc, BitmapImage image)
        {
            var handle = ScreenCaptureNotify;
            if (handle != null) handle(suc, image);
        }

        /// <summary>
        /// Starts a capture; the result comes with ScreenCaptureNotify.
        /// </summary>
        public int Capture(int flag = 0)
        {
            return DradarelStartScreenCapture(flag, _completedCallback);
        }

        /// <summary>
        /// Ends a pending capture without a notification.
        /// </summary>
        public void Cancel()
        {
            DradarelCancelScreenCapture();
        }

        private void ScreenCaptureCompletedCallback(bool suc, IntPtr image)
        {
            // Invoke, not BeginInvoke: the native image must be copied before the call returns.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                Notify(suc, image);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => Notify(suc, image)));
            }
        }

        private void Notify(bool suc, IntPtr image)
        {
            BitmapImage bitmap = null;
            if (suc && image != IntPtr.Zero)
            {
                using (var converter = new RGBA32ToBGRA32ImageConverter(image, DradarelPixelFormat.Bgra32))
                {
                    bitmap = converter.BitmapImage();
                }
            }
            OnScreenCaptureNotify(bitmap != null, bitmap);
        }
    }
}
