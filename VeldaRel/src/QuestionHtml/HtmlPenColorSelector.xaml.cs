/*
 * Shows the color swatch buttons for the HTML pen and reports the chosen color through the
 * SelectColor event. Setting IsAnswerMode to true hides the red, blue, green and yellow swatches,
 * leaving black and white; setting it back to false shows them again. ConfigPenColor checks the
 * swatch that matches a given color, so the selector can show state chosen elsewhere. Each swatch
 * handler raises SelectColor with a fixed color.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Pages.RecordPlay;
using Telerik.Windows.Controls;

namespace VeldaRel.QuestionHtml
{
    /// <summary>
    /// HtmlPenColorSelector.xaml 的交互逻辑
    /// </summary>
    public partial class HtmlPenColorSelector : UserControl
    {
        #region Dependency
        /// <summary>
        /// The default is false, and OnModeChanged runs whenever the value changes.
        /// </summary>
        public static readonly DependencyProperty IsAnswerModeProperty =
            DependencyProperty.Register("IsAnswerMode", typeof(bool), typeof(HtmlPenColorSelector), new PropertyMetadata(false, OnModeChanged));

        #endregion
        #region ctor

        public HtmlPenColorSelector()
        {
            this.InitializeComponent();
        }
        #endregion
        #region Properties

        public bool IsAnswerMode
        {
            get { return (bool)GetValue(IsAnswerModeProperty); }
            set { SetValue(IsAnswerModeProperty, value); }
        }




        #endregion
        #region Handle

        /// <summary>
        /// WPF calls this only when the value changes, so with the default of false the swatches
        /// keep their XAML visibility until IsAnswerMode is first set to true.
        /// </summary>
        private static void OnModeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is HtmlPenColorSelector)
            {
                var selector = (HtmlPenColorSelector)sender;
                
                selector.Config((bool)args.NewValue);
            }
        }

        private void Config(bool isAnswerMode)
        {
            if (isAnswerMode)
            {
                this.RedPenButton.Visibility = Visibility.Collapsed;
                this.BluePenButton.Visibility = Visibility.Collapsed;
                this.GreenPenButton.Visibility = Visibility.Collapsed;
                this.YellowPenButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.RedPenButton.Visibility = Visibility.Visible;
                this.BluePenButton.Visibility = Visibility.Visible;
                this.GreenPenButton.Visibility = Visibility.Visible;
                this.YellowPenButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Checks the swatch for the given color; a value with no case leaves the checked swatch as
        /// it is.
        /// </summary>
        public void ConfigPenColor(DradarelPenColor penColor)
        {
            switch (penColor)
            {
                case DradarelPenColor.Black:
                    this.BlackPenButton.IsChecked = true;
                    break;

                case DradarelPenColor.White:
                    this.WhitePenButton.IsChecked = true;
                    break;

                case DradarelPenColor.Red:
                    this.RedPenButton.IsChecked = true;
                    break;

                case DradarelPenColor.Blue:
                    this.BluePenButton.IsChecked = true;
                    break;

                case DradarelPenColor.Green:
                    this.GreenPenButton.IsChecked = true;
                    break;

                case DradarelPenColor.Yellow:
                    this.YellowPenButton.IsChecked = true;
                    break;

            }
        }

        #endregion



        #region event

        public event SelectColorEventHandle SelectColor;

        /// <summary>
        /// Raises SelectColor only when there are subscribers; with none, a swatch click has no
        /// effect beyond the button itself.
        /// </summary>
        protected virtual void OnSelectColor(DradarelPenColor color)
        {
            
            if (this.SelectColor != null)
            {
                this.SelectColor(color);
            }
        }

        /// <summary>
        /// Each swatch handler maps its button to one fixed DradarelPenColor.
        /// </summary>
        private void OnSelectBlackColorPen(object sender, RoutedEventArgs e)
        {
            this.OnSelectColor(DradarelPenColor.Black);
        }

        private void OnSelectWhiteColorPen(object sender, RoutedEventArgs e)
        {
            this.OnSelectColor(DradarelPenColor.White);
        }

        private void OnSelectRedColorPen(object sender, RoutedEventArgs e)
        {
            this.OnSelectColor(DradarelPenColor.Red);
        }

        private void OnSelectBlueColorPen(object sender, RoutedEventArgs e)
        {
            this.OnSelectColor(DradarelPenColor.Blue);
        }

        private void OnSelectGreenColorPen(object sender, RoutedEventArgs e)
        {
            this.OnSelectColor(DradarelPenColor.Green);
        }

        private void OnSelectYellowColorPen(object sender, RoutedEventArgs e)
        {
            this.OnSelectColor(DradarelPenColor.Yellow);
        }

        #endregion

    }
}
