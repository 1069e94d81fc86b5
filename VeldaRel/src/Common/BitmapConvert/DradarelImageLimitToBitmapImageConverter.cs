/*
 * Resizes a DradarelImage to a requested DradarelSize through the native DradarelLimitImage call
 * and exposes the result as a WPF BitmapImage. The source is wrapped by
 * DradarelImageToPtrConverter only for the duration of the native call and the conversions that
 * follow. The native result pointer is kept in _destPtr and released with DradarelReleaseImage on
 * Dispose or finalization. Image stays null when the native call returns false or an exception is
 * thrown.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using VeldaRel.Log;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.BitmapConvert
{
    /// <summary>
    /// wktimage转换为bitmap情势，并进行图片大小拉伸
    /// </summary>
    internal class DradarelImageLimitToBitmapImageConverter : IDisposable
    {
        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="dradarelImage">dradarelImage实例</param>
        /// <param name="size">转换大小</param>
        public DradarelImageLimitToBitmapImageConverter(DradarelImage dradarelImage, DradarelSize size)
        {
            Create(dradarelImage, size);
            LogHelper.Write("DradarelImageLimitToBitmapImageConverter create");
        }

        ~DradarelImageLimitToBitmapImageConverter()
        {
            Dispose(false);
        }

        #endregion

        #region 属性及变量

        private bool _disposed;
        /// <summary>
        /// Native image produced by DradarelLimitImage; this instance owns it and frees it in
        /// Release.
        /// </summary>
        private IntPtr _destPtr;

        #endregion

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
            // Zero means nothing was produced, so there is nothing to release.
            if (_destPtr == IntPtr.Zero) return;
            Bridger.Common.DradarelKernel.DradarelReleaseImage(ref _destPtr);
            LogHelper.Write("DradarelImageLimitToBitmapImageConverter release");
        }

        #endregion

        #region 协议方法

        private void Create(DradarelImage dradarelImage, DradarelSize size)
        {
            try
            {
                // The using block disposes the pointer wrapper as soon as the native call and both
                // conversions are done, since only they read from it.
                using (DradarelImageToPtrConverter wtPtrCov = new DradarelImageToPtrConverter(dradarelImage))
                {
                    // Reset before the ref call so that Release sees zero if the native call
                    // leaves it unassigned.
                    _destPtr = IntPtr.Zero;
                    bool b = Bridger.Common.DradarelKernel.DradarelLimitImage(ref _destPtr, wtPtrCov.Ptr, dradarelImage.pixel_format, ref size);
                    // When the call returns false, Image remains null.
                    if (b)
                    {
                        // Reads the native result into a managed DradarelImage, then builds a
                        // BitmapImage from it; both steps finish before the native image is
                        // released.
                        DradarelImage destIma = BitmapImageConvertFunc.DradarelImagePtrToDradarelImage(_destPtr);
                        Image = BitmapImageConvertFunc.DradarelImageToBitmapImage(destIma);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #endregion

        #region 属性

        public BitmapImage Image { get; private set; }

        #endregion
    }
}
