/*
 * Builds a DradarelImage from an image file path or a BitmapImage by delegating to
 * BitmapImageToDradarelImageConverter and keeping that converter as owned state. A file path is
 * first loaded through BitmapImageLoader.CreateNoPosition and then follows the same BitmapImage
 * route. Image shares the inner converter's pinned pixel buffer, so it stays readable only until
 * this object is disposed, which in turn disposes the inner converter.
 */
using System;
using System.Windows.Media.Imaging;
using VeldaRel.Log;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Common.BitmapConvert
{
    /// <summary>
    /// 将选中图形数据转换为用于传输的WKT图片数据
    /// </summary>
    internal class DradarelImageConverter : IDisposable
    {
        #region 属性及变量

        /// <summary>
        /// Guards Release so that the inner converter is disposed at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// BitmapImage到WktImage转换
        /// </summary>
        private BitmapImageToDradarelImageConverter _converter;

        #endregion

        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="file"></param>
        public DradarelImageConverter(string file)
        {
            // Failures inside Create are logged, not thrown, and leave Image at its default.
            Create(file);
            LogHelper.Write("DradarelImageConverter create");
        }

        public DradarelImageConverter(BitmapImage bitmapImage)
        {
            Create(bitmapImage);
            LogHelper.Write("DradarelImageConverter create");
        }

        ~DradarelImageConverter()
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

        private void Release()
        {
            // Null only when construction threw before the inner converter was assigned.
            if (_converter != null)
            {
                _converter.Dispose();
            }
            LogHelper.Write("DradarelImageConverter release");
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
            // If the loader returns null, the inner converter receives null and yields a default
            // image.
            BitmapImage bitmapImage = BitmapImageLoader.CreateNoPosition(file);
            Create(bitmapImage);
        }

        private void Create(BitmapImage bitmapImage)
        {
            try
            {
                _converter = new BitmapImageToDradarelImageConverter(bitmapImage);
                // Copies the inner converter's image; its data pointer still refers to the buffer
                // pinned by _converter, which is why _converter is kept until Release.
                Image = _converter.Image;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #endregion

        #region 属性

        public DradarelImage Image { get; private set; }

        #endregion
    }
}
