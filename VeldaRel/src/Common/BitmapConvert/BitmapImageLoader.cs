using System;
using System.IO;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Log;

namespace VeldaRel.Common.BitmapConvert
{
    /// <summary>
    /// Loads a picture file fully into memory (the file is not kept open) as a frozen BitmapImage.
    /// Create also turns the picture upright by its EXIF orientation, as a camera stores it;
    /// CreateNoPosition takes the pixels as stored. A file that cannot be read gives null.
    /// </summary>
    public class BitmapImageLoader
    {
        public static BitmapImage Create(string file)
        {
            return Load(file, true, null);
        }

        /// <summary>
        /// Larger pictures are decoded down to fit maxSize, keeping their proportions.
        /// </summary>
        public static BitmapImage Create(string file, DradarelSize maxSize)
        {
            return Load(file, true, maxSize);
        }

        public static BitmapImage CreateNoPosition(string file)
        {
            return Load(file, false, null);
        }

        private static BitmapImage Load(string file, bool upright, DradarelSize? maxSize)
        {
            try
            {
                var bytes = File.ReadAllBytes(file);
                var frame = BitmapFrame.Create(new MemoryStream(bytes), BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                var metadata = frame.Metadata as BitmapMetadata;
                if (upright && metadata != null && metadata.ContainsQuery("System.Photo.Orientation"))
                {
                    switch (Convert.ToInt32(metadata.GetQuery("System.Photo.Orientation")))
                    {
                        case 3:
                            image.Rotation = Rotation.Rotate180;
                            break;
                        case 6:
                            image.Rotation = Rotation.Rotate90;
                            break;
                        case 8:
                            image.Rotation = Rotation.Rotate270;
                            break;
                    }
                }
                if (maxSize.HasValue && (frame.PixelWidth > maxSize.Value.w || frame.PixelHeight > maxSize.Value.h))
                {
                    if ((long)frame.PixelWidth * maxSize.Value.h > (long)frame.PixelHeight * maxSize.Value.w)
                    {
                        image.DecodePixelWidth = maxSize.Value.w;
                    }
                    else
                    {
                        image.DecodePixelHeight = maxSize.Value.h;
                    }
                }
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex, file);
                return null;
            }
        }
    }
}
