/*
 * Converts a WPF BitmapImage into a DradarelImage whose data field points at a pinned managed copy
 * of its pixels in 32-bit BGRA layout. The constructor does all the work, and the Image property
 * then exposes the result. The pixel buffer stays fixed in memory until Dispose or the finalizer
 * frees the GCHandle. Anything reading through Image.data must therefore finish before this object
 * is disposed, because after that the garbage collector may move or reclaim the buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Log;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.BitmapConvert
{
    /// <summary>
    /// BitmapImage到WktImage转换
    /// </summary>
    public class BitmapImageToDradarelImageConverter : IDisposable
    {
        #region 构造析构

        /// <summary>
        /// 实例化BitmapImage到WktImage转换对象
        /// </summary>
        /// <param name="bitmap"></param>
        public BitmapImageToDradarelImageConverter(BitmapImage bitmap)
        {
            // If the bitmap is null or conversion throws, _image stays default and _handle stays
            // unallocated; exceptions are logged, not rethrown.
            CreateDradarelImage(bitmap);
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        ~BitmapImageToDradarelImageConverter()
        {
            Dispose(false);
        }

        #endregion

        #region 属性及变量

        /// <summary>
        /// Set after the first Dispose pass so that Release runs at most once, whether it is
        /// reached through Dispose or the finalizer.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// wkt图片转换实例
        /// </summary>
        private DradarelImage _image;
        /// <summary>
        /// bitmap指针句柄
        /// </summary>
        private GCHandle _handle;

        #endregion

        #region 协议方法

        /// <summary>
        /// 转化图片格式bitmap到WktImage
        /// </summary>
        /// <param name="bitmap"></param>
        private void CreateDradarelImage(BitmapImage bitmap)
        {
            try
            {
                if (bitmap == null)
                {
                    return;
                }
                FormatConvertedBitmap fcb = new FormatConvertedBitmap();
                fcb.BeginInit();
                fcb.Source = bitmap;
                fcb.DestinationFormat = PixelFormats.Bgra32;
                fcb.EndInit();

                // Row stride in bytes, rounded up to whole bytes: Bgra32 has 32 bits per pixel, so
                // a width of 100 gives (100*32+7)/8 = 400.
                var pitch = (bitmap.PixelWidth * PixelFormats.Bgra32.BitsPerPixel + 7) / 8;

                _image = new DradarelImage
                {
                    pixel_format = DradarelPixelFormat.Bgra32,
                    pitch = pitch,
                    width = fcb.PixelWidth,
                    height = fcb.PixelHeight
                };
                // The buffer holds pitch × height bytes, for example 400 × 50 = 20000 for a 100×50
                // image.
                var data = new byte[pitch * bitmap.PixelHeight];
                fcb.CopyPixels(data, pitch, 0);
                // Pinning keeps the array at a fixed address, so the raw pointer stored in
                // _image.data stays valid for native consumers until Release frees the handle.
                _handle = GCHandle.Alloc(data, GCHandleType.Pinned);

                _image.data = _handle.AddrOfPinnedObject();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the handle has already been freed here.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        /// <param name="disposing"></param>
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

        /// <summary>
        /// 释放
        /// </summary>
        private void Release()
        {
            // When no buffer was pinned (null input or a failed conversion), IsAllocated is false
            // and Release does nothing.
            if (!_handle.IsAllocated) return;
            _handle.Free();
        }

        #endregion

        #region 属性
        /// <summary>
        /// wkt图片转换实例
        /// </summary>
        public DradarelImage Image
        {
            // The data pointer in the returned image refers to the buffer pinned by this instance,
            // so it is usable only until disposal.
            get { return _image; }
        }
        #endregion
    }
}
