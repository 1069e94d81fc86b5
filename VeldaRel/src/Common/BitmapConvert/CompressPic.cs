/*
 * Produces a JPEG of an image file scaled to fit inside a maximum width and height while keeping
 * its aspect ratio. Save loads the file, calls ResizeImage and writes the result into the output
 * folder under the source file name. ResizeImage picks a single scale factor and redraws the whole
 * source with high-quality bicubic settings.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace VeldaRel.Common.BitmapConvert
{
    public class CompressPic
    {
        /// <summary>   
        /// 缩放   
        /// </summary>   
        /// <param name="sourcefullname">图片的绝对路径</param>   
        /// <param name="dispMaxWidth">输出的最大宽度</param>   
        /// <param name="dispMaxHeight">输出的最大高度</param>   
        public static void Save(string sourcefullname, int dispMaxWidth, int dispMaxHeight, string output)
        {
            using (Bitmap img = new Bitmap(sourcefullname))
            {
                var size = new Size(dispMaxWidth, dispMaxHeight);
                //压缩后的图片宽高
                var bitmap = ResizeImage(img, size);

                // The output file keeps the source file name, including its original extension,
                // even though the content is written as JPEG.
                if (bitmap != null) bitmap.Save(Path.Combine(output, Path.GetFileName(sourcefullname)), ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// 图片按设定比例生成缩略图
        /// </summary>
        /// <param name="mg"></param>
        /// <param name="newSize"></param>
        /// <returns></returns>
        public static Bitmap ResizeImage(Bitmap mg, Size newSize)
        {
            // These are the source-to-box ratios per axis, and the larger one is used so that both
            // sides fit. For 1920×1080 into 800×600: 2.4 and 1.8, so r = 2.4, giving 800×450.
            // Images smaller than the box get r < 1 and are enlarged.
            double rWidth = mg.Width/System.Convert.ToDouble(newSize.Width);
            double rHeight = mg.Height/System.Convert.ToDouble(newSize.Height);

            double r = Math.Max(rWidth, rHeight);

            // Ceiling rounds fractional sizes up, for example 1000/3 becomes 334, so a very thin
            // image never ends up 0 pixels wide.
            double width = Math.Ceiling(mg.Width/r);
            double height = Math.Ceiling(mg.Height/r);
            Size resSize = new Size((int) width, (int) height);

            var bmp = new Bitmap(resSize.Width, resSize.Height);
            Graphics gc = Graphics.FromImage(bmp);
            
            gc.SmoothingMode = SmoothingMode.HighQuality;
            gc.InterpolationMode = InterpolationMode.HighQualityBicubic;
            gc.PixelOffsetMode = PixelOffsetMode.HighQuality;
            var rect = new Rectangle(0, 0, resSize.Width, resSize.Height);
            // Draws the full source rectangle, in pixels, stretched into the whole new bitmap.
            gc.DrawImage(mg, rect, 0, 0, mg.Width, mg.Height, GraphicsUnit.Pixel);

            return bmp;
        }
    }
}
