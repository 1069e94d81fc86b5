/*
 * Produces a native-usable pointer for an image given as a file path or a BitmapImage by chaining
 * two converters. BitmapImageToDradarelImageConverter pins the BGRA pixels, and
 * DradarelImageToPtrConverter turns the resulting DradarelImage into Ptr. Both converters are held
 * and disposed together in Release, so Ptr and the pixel data behind it should be used only while
 * this object is undisposed. Create has no try/catch, so exceptions from either converter
 * propagate out of the constructor.
 */
using System;
using System.Windows.Media.Imaging;
using VeldaRel.Log;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.BitmapConvert
{
    /// <summary>
    /// 将选中图形数据转换为用于传输的指针数据
    /// </summary>
    internal class DradarelImagePtrConverter : IDisposable
    {
        #region 属性及变量

        private bool _disposed;

        /// <summary>
        /// BitmapImage到WktImage转换
        /// </summary>
        private BitmapImageToDradarelImageConverter _converter;

        /// <summary>
        /// DradarelImage到指针数据转换
        /// </summary>
        private DradarelImageToPtrConverter _imageToPtrConverter;

        #endregion

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="file"></param>
        public DradarelImagePtrConverter(string file)
        {
            Create(file);
            LogHelper.Write("DradarelImagePtrConverter create");
        }

        public DradarelImagePtrConverter(BitmapImage bitmapImage)
        {
            Create(bitmapImage);
            LogHelper.Write("DradarelImagePtrConverter create");
        }

        ~DradarelImagePtrConverter()
        {
            Dispose(false);
        }

        #endregion

        #region 协议方法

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

        /// <summary>
        /// Both converters are disposed here, pixel owner first; the null checks cover a
        /// construction that threw before assignment.
        /// </summary>
        private void Release()
        {
            if (_converter != null)
            {
                _converter.Dispose();
            }

            if (_imageToPtrConverter != null)
            {
                _imageToPtrConverter.Dispose();
            }
            LogHelper.Write("DradarelImagePtrConverter release");
        }

        #endregion

        #endregion

        #region 方法

        /// <summary>
        /// 从文件创建转换
        /// </summary>
        /// <param name="file"></param>
        private void Create(string file)
        {
            // A file path is loaded into a BitmapImage and then follows the same route as the
            // BitmapImage constructor.
            BitmapImage bitmapImage = BitmapImageLoader.CreateNoPosition(file);
            Create(bitmapImage);
        }

        private void Create(BitmapImage bitmapImage)
        {
            // The pixel converter must exist first, because the pointer converter is built from
            // its Image, whose data points at that converter's pinned buffer.
            _converter = new BitmapImageToDradarelImageConverter(bitmapImage);
            _imageToPtrConverter = new DradarelImageToPtrConverter(_converter.Image);
            Ptr = _imageToPtrConverter.Ptr;
        }
        #endregion

        #region 属性

        public IntPtr Ptr { get; private set; }

        #endregion
    }
}
