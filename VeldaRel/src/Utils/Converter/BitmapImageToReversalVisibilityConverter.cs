using System;
using System.Windows;
using System.Windows.Data;

namespace VeldaRel.Utils.Converter
{
    /// <summary>
    /// Visible while there is no image yet, Collapsed once there is one: shows a waiting overlay
    /// until a picture has loaded.
    /// </summary>
    public class BitmapImageToReversalVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
