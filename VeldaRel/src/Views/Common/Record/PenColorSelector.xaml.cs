/*
 * A row of pen colour buttons that raises SelectColor with a DradarelPenColor when one is clicked.
 * ConfigPenColor checks the button for a given colour, which lets the host show the current pen
 * colour. The IsAnswerMode dependency property switches the row between all six colours and black
 * and white only. When it changes, its callback calls ConfigMode on the instance.
 */
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    public partial class PenColorSelector : UserControl
    {
        /// <summary>
        /// Six image file names, in the same order as the colour cases in ConfigPenColor: black,
        /// white, red, blue, green, yellow.
        /// </summary>
        public string[] ColorPics = new string[6]
                                        {
                                            "Teacher_Record_Tools_Color_black.png",
                                            "Teacher_Record_Tools_Color_white.png",
                                            "Teacher_Record_Tools_Color_red.png",
                                            "Teacher_Record_Tools_Color_blue.png",
                                            "Teacher_Record_Tools_Color_green.png",
                                            "Teacher_Record_Tools_Color_yellow.png"
                                        };

        public PenColorSelector()
        {
            InitializeComponent();
        }

        public bool IsAnswerMode
        {
            get { return (bool) GetValue(IsAnswerModeProperty); }
            set { SetValue(IsAnswerModeProperty, value); }
        }

        /// <summary>
        /// The default is false. The callback only runs when the value changes, so until it is
        /// first set to true the button visibility comes from the XAML.
        /// </summary>
        public static readonly DependencyProperty IsAnswerModeProperty = DependencyProperty.Register("IsAnswerMode", typeof (bool), typeof (PenColorSelector), new PropertyMetadata(false, OnModeChanged));
        
        private static void OnModeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The type test also rejects null, so the cast below can't fail.
            if (sender != null && sender is PenColorSelector)
            {
                PenColorSelector selector = (PenColorSelector)sender;
                selector.ConfigMode((bool)args.NewValue);
            }
        }

        /// <summary>
        /// Answer mode hides the red, blue, green and yellow buttons, leaving black and white.
        /// Hiding a button does not uncheck it.
        /// </summary>
        private void ConfigMode(bool isAnswerMode)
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
        /// A colour outside the six cases leaves every button's check state unchanged.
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
            }
        }

        public event SelectColorEventHandle SelectColor;
        
        protected virtual void OnSelectColor(DradarelPenColor color)
        {
            // The delegate is copied first so that removing a handler cannot leave a null delegate
            // to call.
            SelectColorEventHandle handle = SelectColor;
            if (handle != null) handle(color);
        }

        /// <summary>
        /// Each click handler raises a fixed colour and does not look at IsAnswerMode; in answer
        /// mode, hidden buttons can't be clicked anyway.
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
