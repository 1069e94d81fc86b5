using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Const;

namespace VeldaRel.Common.BitmapConvert
{
    /// <summary>
    /// Conversions between the picture forms the screens and the native whiteboard use.
    /// </summary>
    public static class BitmapImageConvertFunc
    {
        public enum PictureType
        {
            Jpg
        }

        /// <summary>
        /// Copies any BitmapSource (a cropped or rendered picture) into a frozen BitmapImage, through
        /// a PNG stream so no pixel is lost.
        /// </summary>
        public static BitmapImage BitmapSourceToBitmapImage(BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;

            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Copies the pixels of a native image (Rgb24 or Bgra32, rows pitch bytes apart); the native
        /// image may be released afterwards.
        /// </summary>
        public static BitmapImage DradarelImageToBitmapImage(DradarelImage image)
        {
            var format = image.pixel_format == DradarelPixelFormat.Rgb24 ? PixelFormats.Rgb24 : PixelFormats.Bgra32;
            var source = BitmapSource.Create(image.width, image.height, 96, 96, format, null,
                image.data, image.pitch * image.height, image.pitch);
            return BitmapSourceToBitmapImage(source);
        }

        public static DradarelImage DradarelImagePtrToDradarelImage(IntPtr imagePtr)
        {
            return Marshal.PtrToStructure<DradarelImage>(imagePtr);
        }

        /// <summary>
        /// A zero pointer gives null.
        /// </summary>
        public static BitmapImage DradarelImagePtrToBitmapImage(ref IntPtr imagePtr)
        {
            if (imagePtr == IntPtr.Zero)
            {
                return null;
            }
            return DradarelImageToBitmapImage(DradarelImagePtrToDradarelImage(imagePtr));
        }

        /// <summary>
        /// Copies the image header (not the pixels) into unmanaged memory that the caller frees with
        /// Marshal.FreeHGlobal.
        /// </summary>
        public static IntPtr DradarelImageToIntPtr(DradarelImage image)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DradarelImage)));
            Marshal.StructureToPtr(image, ptr, false);
            return ptr;
        }

        /// <summary>
        /// Shrinks the picture to fit size, keeping its proportions (done by the native kernel); a
        /// picture that cannot be converted gives null.
        /// </summary>
        public static BitmapImage LimitTo(this BitmapImage image, DradarelSize size)
        {
            using (var source = new BitmapImageToDradarelImageConverter(image))
            using (var limit = new DradarelImageLimitToBitmapImageConverter(source.Image, size))
            {
                return limit.Image;
            }
        }

        /// <summary>
        /// Writes the picture to a new file under SitePathConst.ImageRecyclerPath and returns its path.
        /// </summary>
        public static string BitmapImageToFile(BitmapImage image, PictureType type)
        {
            Directory.CreateDirectory(SitePathConst.ImageRecyclerPath);
            var file = SitePathConst.ImageRecyclerPath + Guid.NewGuid().ToString("N") + ".jpg";
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var stream = File.Create(file))
            {
                encoder.Save(stream);
            }
            return file;
        }
    }
}
