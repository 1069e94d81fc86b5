/*
 * Crop callback that passes a success flag and the resulting BitmapImage.
 */
using System;
using System.Windows.Media.Imaging;
namespace VeldaRel.Component.Cutter
{
    public delegate void CropResultEventHandler(Boolean success, BitmapImage image);
}
