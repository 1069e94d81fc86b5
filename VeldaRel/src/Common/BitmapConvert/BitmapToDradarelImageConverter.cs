/*
 * Converts a System.Drawing Bitmap into a DradarelImage. It locks the bitmap's bits as 32bpp ARGB,
 * copies them into a managed byte array, pins that array, and stores its address together with the
 * width, height and stride. The pinned copy lives until Dispose or the finalizer frees the handle,
 * so Image.data is valid only while this object is undisposed. Log lines mark creation and
 * release.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using VeldaRel.Log;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.BitmapConvert
{
    public class BitmapToDradarelImageConverter : IDisposable
    {
        #region 属性及变量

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

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="bitmap">bitmap图片</param>
        public BitmapToDradarelImageConverter(Bitmap bitmap)
        {
            // A null bitmap or any failure inside CreateDradarelImage leaves Image at its default;
            // the exception is only logged.
            CreateDradarelImage(bitmap);
            LogHelper.Write("BitmapToDradarelImageConverter create");
        }

        ~BitmapToDradarelImageConverter()
        {
            Dispose(false);
        }

        #endregion

        #region 协议方法

        /// <summary>
        /// 根据Bitmap大小，转换成WKT图像格式
        /// </summary>
        /// <param name="bmp"></param>
        private void CreateDradarelImage(Bitmap bmp)
        {
            try
            {
                if (bmp == null)
                {
                    return;
                }

                BitmapData bmpData;
                //Format32bppRgb 目标的格式,因IK不支持RGB格式，所以必须用ARGB格式，在传递到IK后转化成RGB格式。
                bmpData = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

                _image = new DradarelImage();
                _image.width = bmpData.Width;
                _image.height = bmpData.Height;
                _image.pixel_format = DradarelPixelFormat.Bgra32;
                // The GDI+ stride is used as the pitch, so any row padding is carried over into
                // the copy.
                _image.pitch = bmpData.Stride;

                var ptr = bmpData.Scan0;
                // Copy size is stride × rows, for example an 800-byte stride for a 200-pixel row ×
                // 100 rows = 80000 bytes.
                var bytes = bmpData.Stride * bmp.Height;
                var bitmapData = new byte[bytes];

                Marshal.Copy(ptr, bitmapData, 0, bytes);

                // The bits are unlocked right after the copy, because the image's data points at
                // the managed copy rather than at the locked GDI+ memory.
                bmp.UnlockBits(bmpData);
                // Pinning fixes the copy's address so that the pointer in _image.data stays valid
                // until Release.
                _handle = GCHandle.Alloc(bitmapData, GCHandleType.Pinned);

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
        /// 释放实例
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 真实释放内存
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

        private void Release()
        {
            // The handle is unallocated when conversion failed or the input was null; in that case
            // there is nothing to free.
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }
            LogHelper.Write("BitmapToDradarelImageConverter release");
        }

        #endregion

        #region 属性

        /// <summary>
        /// wkt图片转换实例
        /// </summary>
        public DradarelImage Image
        {
            get { return _image; }
        }
        #endregion
    }
}
