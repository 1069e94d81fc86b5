/*
 * Two one-way WPF converters for the edit toolbar. One maps ToolbarState to Visibility, and the
 * "Main" parameter inverts it. The other enables a control only when a delete count is positive.
 * Both throw on ConvertBack.
 */
using System;
using System.Windows;
using System.Windows.Data;
using VeldaRel.Business.Enum;

namespace VeldaRel.Component.NewEdit
{
    public class ToolbarStatePreToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            // A value that is not a ToolbarState, or a target other than Visibility, yields
            // Collapsed rather than an error.
            if (!(value is ToolbarState) || targetType != typeof (Visibility))
                return visibility;

            var state = (ToolbarState) value;
            var reverseString = parameter as string;
            // With parameter "Main", Editing gives Collapsed and PreEdit gives Visible; any other
            // or null parameter gives the reverse.
            if (reverseString != null && reverseString.Equals("Main"))
            {
                visibility = state == ToolbarState.Editing ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                visibility = state == ToolbarState.Editing ? Visibility.Visible : Visibility.Collapsed;
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class DeleteCountToIsEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isEnabled = false;
            // A non-int value or non-bool target returns false; for example 0 or -1 gives false
            // and 3 gives true.
            if (!(value is int) || targetType != typeof (bool))
                return isEnabled;

            int delCount = (int) value;
            isEnabled = delCount > 0;

            return isEnabled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
