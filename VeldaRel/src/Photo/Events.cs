using System.Windows.Media.Imaging;

namespace VeldaRel.Photo
{
    /// <summary>
    /// Reports a success flag together with the resulting bitmap.
    /// </summary>
    public delegate void PhotoFinishEventHandle(bool ok, BitmapImage image);
}
