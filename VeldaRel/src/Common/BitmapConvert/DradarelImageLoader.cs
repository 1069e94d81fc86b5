/*
 * Loads an image file through the native DradarelLoadImage in a requested pixel format, holds the
 * returned native pointer, and frees it with DradarelReleaseImage on Dispose or finalization.
 * BitmapImage() turns the held pointer into a WPF BitmapImage, returning null when nothing was
 * loaded.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Bridger.Common;

namespace VeldaRel.Common.BitmapConvert
{
    public class DradarelImageLoader : IDisposable
    {
        private bool _disposed;
        private IntPtr _imagePtr = IntPtr.Zero;

        public DradarelImageLoader(string file, DradarelPixelFormat format = DradarelPixelFormat.Bgra32)
        {
            // A missing file leaves _imagePtr at zero, so BitmapImage() returns null and Release
            // does nothing.
            if (!System.IO.File.Exists(file))
            {
                return;
            }

            // The path is marshalled into unmanaged memory as an ANSI string for the native
            // loader.
            IntPtr buffer = Marshal.StringToHGlobalAnsi(file);
            _imagePtr = DradarelKernel.DradarelLoadImage(buffer, format);
        }

        ~DradarelImageLoader()
        {
            Dispose(false);
        }
        #region IDisposable 成员

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }
                Release();
            }
            _disposed = true;
        }

        private void Release()
        {
            // Zero when the file was missing or the native load returned no image.
            if (_imagePtr == IntPtr.Zero) return;
            DradarelKernel.DradarelReleaseImage(ref _imagePtr);
        }
        #endregion
       
        public BitmapImage BitmapImage()
        {
            if (_imagePtr == IntPtr.Zero)
            {
                return null;
            }
            // The pointer is passed by ref, so the helper can change _imagePtr, and Release later
            // acts on whatever value remains.
            BitmapImage image = BitmapImageConvertFunc.DradarelImagePtrToBitmapImage(ref _imagePtr);
            return image;
        }
    }
}
