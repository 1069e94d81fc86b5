/*
 * A pen colour selector for question content, with six colour buttons whose click handlers raise
 * SelectColor carrying the matching colour. Setting IsAnswerMode to true collapses the red, blue,
 * green and yellow buttons, leaving black and white. Setting it back to false shows them again.
 * ConfigPenColor lets calling code mark the current colour's button as checked.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Component.QuestionHtml
{
    /// <summary>
    /// HtmlPenColorSelector.xaml 的交互逻辑
    /// </summary>
    public partial class HtmlPenColorSelector : UserControl
    {
        /// <summary>
        /// The callback only runs when the value actually changes. A control left at the default
        /// false never runs Config, so it keeps the visibility set in its markup.
        /// </summary>
        public static readonly DependencyProperty IsAnswerModeProperty = DependencyProperty.Register("IsAnswerMode", typeof(bool), typeof(HtmlPenColorSelector), new PropertyMetadata(false, OnModeChanged));
        public bool IsAnswerMode
        {
            get { return (bool)GetValue(IsAnswerModeProperty); }
            set { SetValue(IsAnswerModeProperty, value); }
        }

        private static void OnModeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is HtmlPenColorSelector)
            {
                HtmlPenColorSelector view = (HtmlPenColorSelector)sender;
                view.Config((bool)args.NewValue);
            }
        }
        public HtmlPenColorSelector()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Only four of the six buttons are toggled; black and white stay as they are in both
        /// modes.
        /// </summary>
        private void Config(bool isAnswerMode)
        {
            if (isAnswerMode)
            {
                RedPenButton.Visibility = Visibility.Collapsed;
                BluePenButton.Visibility = Visibility.Collapsed;
                GreenPenButton.Visibility = Visibility.Collapsed;
                YellowPenButton.Visibility = Visibility.Collapsed;

            }
            else
            {
                RedPenButton.Visibility = Visibility.Visible;
                BluePenButton.Visibility = Visibility.Visible;
                GreenPenButton.Visibility = Visibility.Visible;
                YellowPenButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Checks the button for the given colour and leaves the others alone. A colour outside the
        /// six listed cases changes nothing.
        /// </summary>
        public void ConfigPenColor(DradarelPenColor penColor)
        {
            switch (penColor)
            {
                case DradarelPenColor.Black:
                    BlackPenButton.IsChecked = true;
                    break;
                case DradarelPenColor.White:
                    WhitePenButton.IsChecked = true;
                    break;
                case DradarelPenColor.Red:
                    RedPenButton.IsChecked = true;
                    break;
                case DradarelPenColor.Blue:
                    BluePenButton.IsChecked = true;
                    break;
                case DradarelPenColor.Green:
                    GreenPenButton.IsChecked = true;
                    break;
                case DradarelPenColor.Yellow:
                    YellowPenButton.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raised only from the button handlers below; ConfigPenColor does not call it directly.
        /// </summary>
        public event SelectColorEventHandle SelectColor;
        protected virtual void OnSelectColor(DradarelPenColor color)
        {
            if (SelectColor != null)
            {
                SelectColor(color);
            }
        }
        /// <summary>
        /// Each handler maps one button to one colour, and all of them go through OnSelectColor,
        /// which skips the call when no handler is attached.
        /// </summary>
        private void OnSelectBlackColorPen(object sender, RoutedEventArgs e)
        {
            OnSelectColor(DradarelPenColor.Black);
        }

        private void OnSelectWhiteColorPen(object sender, RoutedEventArgs e)
        {
            OnSelectColor(DradarelPenColor.White);
        }

        private void OnSelectRedColorPen(object sender, RoutedEventArgs e)
        {
            OnSelectColor(DradarelPenColor.Red);
        }

        private void OnSelectBlueColorPen(object sender, RoutedEventArgs e)
        {
            OnSelectColor(DradarelPenColor.Blue);
        }

        private void OnSelectGreenColorPen(object sender, RoutedEventArgs e)
        {
            OnSelectColor(DradarelPenColor.Green);
        }

        private void OnSelectYellowColorPen(object sender, RoutedEventArgs e)
        {
            OnSelectColor(DradarelPenColor.Yellow);
        }
    }
}
