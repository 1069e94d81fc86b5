/*
 * A row of pen colour buttons. ConfigPenColor checks the button for a colour chosen elsewhere
 * without raising SelectColor. Clicking a button raises SelectColor with that colour. The
 * IsAnswerMode dependency property, through OnModeChanged and Config, collapses the red, blue,
 * green and yellow buttons, while black and white are never touched by this code.
 */
using System.Windows;
using VeldaRel.Bridger;

using System.Windows.Controls;

using Telerik.Windows.Controls;

namespace VeldaRel.Pages.RecordPlay {
    public partial class PenColorSelector : UserControl {
        /// <summary>
        /// Defaults to false. The callback runs only when the value changes, so the buttons keep
        /// their markup visibility until the property is first changed.
        /// </summary>
        public static readonly DependencyProperty IsAnswerModeProperty = DependencyProperty.Register("IsAnswerMode", typeof(bool), typeof(PenColorSelector), 
            new PropertyMetadata(false, new PropertyChangedCallback(OnModeChanged)));
        public bool IsAnswerMode {
            get {
                return (bool)GetValue(IsAnswerModeProperty);
            }
            set {
                SetValue(IsAnswerModeProperty, value);
            }
        }

       

        /// <summary>
        /// Static callback required by the dependency property. The type check guards the cast, and
        /// NewValue is a bool because the property is registered with that type.
        /// </summary>
        private static void OnModeChanged(object sender,  DependencyPropertyChangedEventArgs args) {
            if (sender!=null && sender is PenColorSelector)
            {
                PenColorSelector pc = (PenColorSelector) sender;
                pc.Config((bool) args.NewValue);
            }
        }

        /// <summary>
        /// True collapses the four colour buttons and false shows them again. Black and white are
        /// not changed here.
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

        public PenColorSelector() {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the matching button without raising SelectColor. A colour outside the six cases
        /// checks nothing.
        /// </summary>
        public void ConfigPenColor(DradarelPenColor penColor) {
            switch (penColor) {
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
            }
        }

        /// <summary>
        /// Each handler forwards its fixed colour to OnSelectColor.
        /// </summary>
        private void OnSelectBlackColorPen(object sender, RoutedEventArgs e) {
            OnSelectColor(DradarelPenColor.Black);
        }

        private void OnSelectWhiteColorPen(object sender, RoutedEventArgs e) {
            OnSelectColor(DradarelPenColor.White);
        }

        private void OnSelectRedColorPen(object sender, RoutedEventArgs e) {
            OnSelectColor(DradarelPenColor.Red);
        }

        private void OnSelectBlueColorPen(object sender, RoutedEventArgs e) {
            OnSelectColor(DradarelPenColor.Blue);
        }

        private void OnSelectGreenColorPen(object sender, RoutedEventArgs e) {
            OnSelectColor(DradarelPenColor.Green);
        }

        private void OnSelectYellowColorPen(object sender, RoutedEventArgs e) {
            OnSelectColor(DradarelPenColor.Yellow);
        }

        public event SelectColorEventHandle SelectColor;
        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected virtual void OnSelectColor(DradarelPenColor color) {
            if (SelectColor != null)
                SelectColor(color);
        }
    }
}
