using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VeldaRel.Component.QuestionHtml
{
    /// <summary>
    /// Takes a picture of what a hosted WinForms control shows on screen, so WPF can show the
    /// picture in its place while the control is hidden. An empty control gives null.
    /// </summary>
    public static class WebScreenshot
    {
        public static ImageSource SnapshotToImage(System.Windows.Forms.Control control)
        {
            if (control.Width <= 0 || control.Height <= 0)
            {
                return null;
            }
            var stream = new MemoryStream();
            using (var bitmap = new Bitmap(control.Width, control.Height))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(control.PointToScreen(Point.Empty), Point.Empty, bitmap.Size);
                }
                bitmap.Save(stream, ImageFormat.Png);
            }
            stream.Position = 0;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
