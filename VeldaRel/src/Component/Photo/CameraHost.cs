using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;

namespace VeldaRel.Component.Photo
{
    /// <summary>
    /// Hosts the Windows video-capture window (avicap32), which previews one camera and saves
    /// its current frame. The camera is connected when the window is built and released with it.
    /// </summary>
    public class CameraHost : HwndHost
    {
        private const int WsChild = 0x40000000;
        private const int WsVisible = 0x10000000;
        private const int WmCapStart = 0x400;
        private const int WmCapFileSaveDib = WmCapStart + 25;
        private const int WmCapDriverConnect = WmCapStart + 10;
        private const int WmCapDriverDisconnect = WmCapStart + 11;
        private const int WmCapSetPreview = WmCapStart + 50;
        private const int WmCapSetPreviewRate = WmCapStart + 52;
        private const int WmCapSetScale = WmCapStart + 53;
        private const int WmCapGrabFrame = WmCapStart + 60;

        [DllImport("avicap32.dll")]
        private static extern IntPtr capCreateCaptureWindowA(string lpszWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, int nID);

        [DllImport("avicap32.dll")]
        private static extern bool capGetDriverDescriptionA(short wDriverIndex, StringBuilder lpszName, int cbName, StringBuilder lpszVer, int cbVer);

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, string lParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        private IntPtr _hwnd;

        /// <summary>
        /// Which capture driver to connect; set before the control is shown.
        /// </summary>
        public int CameraIndex { get; set; }

        /// <summary>
        /// Whether Windows lists any capture driver (it numbers them 0 to 9).
        /// </summary>
        public static bool HasDriver()
        {
            for (short i = 0; i < 10; i++)
            {
                if (capGetDriverDescriptionA(i, new StringBuilder(80), 80, new StringBuilder(80), 80))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Grabs the current frame and saves it as a bitmap file; false when the camera gave none.
        /// </summary>
        public bool SaveFrame(string file)
        {
            if (_hwnd == IntPtr.Zero)
                return false;
            SendMessage(_hwnd, WmCapGrabFrame, 0, 0);
            return SendMessage(_hwnd, WmCapFileSaveDib, 0, file) != 0;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            _hwnd = capCreateCaptureWindowA("", WsChild | WsVisible, 0, 0, 640, 480, hwndParent.Handle, 0);
            SendMessage(_hwnd, WmCapDriverConnect, CameraIndex, 0);
            SendMessage(_hwnd, WmCapSetScale, 1, 0);
            SendMessage(_hwnd, WmCapSetPreviewRate, 66, 0);
            SendMessage(_hwnd, WmCapSetPreview, 1, 0);
            return new HandleRef(this, _hwnd);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            SendMessage(hwnd.Handle, WmCapDriverDisconnect, 0, 0);
            DestroyWindow(hwnd.Handle);
            _hwnd = IntPtr.Zero;
        }
    }
}
