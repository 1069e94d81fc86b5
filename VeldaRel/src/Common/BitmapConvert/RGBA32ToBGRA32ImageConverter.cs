/*
 * Passes a native image pointer to DradarelConvertImage with a target pixel format, keeps the new
 * native image it returns, and frees that image with DradarelReleaseImage on Dispose or
 * finalization. BitmapImage() wraps the converted image as a WPF BitmapImage, or returns null when
 * the native call returned zero. The input pointer is not released here.
 */
using System;
using System.Windows.Media.Imaging;
using VeldaRel.Log;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.BitmapConvert
{
    public class RGBA32ToBGRA32ImageConverter : IDisposable
    {
        private bool _disposed;
        private IntPtr _imagePtr;

        public RGBA32ToBGRA32ImageConverter(IntPtr imagePtr, DradarelPixelFormat format = DradarelPixelFormat.Bgra32)
        {
            // The target format defaults to Bgra32; a caller can pass another DradarelPixelFormat.
            _imagePtr = Bridger.Common.DradarelKernel.DradarelConvertImage(imagePtr, format);
        }

        ~RGBA32ToBGRA32ImageConverter()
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
            // Zero when the native conversion returned nothing, so there is nothing to release.
            if (_imagePtr == IntPtr.Zero) return;
            Bridger.Common.DradarelKernel.DradarelReleaseImage(ref _imagePtr);
        }
        #endregion

        public BitmapImage BitmapImage()
        {
            if (_imagePtr == IntPtr.Zero)
            {
                return null;
            }
            // Passed by ref, so the helper can change _imagePtr before Release uses it.
            BitmapImage image = BitmapImageConvertFunc.DradarelImagePtrToBitmapImage(ref _imagePtr);
            return image;
        }
    }
}
