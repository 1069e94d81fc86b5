/*
 * Recording toolbar that shows elapsed time as four LED digit images (MM:SS) and swaps between a
 * record button and a pause button. The host drives the display by setting Time and Recording;
 * both setters refresh the visuals at once but raise no events. Button clicks only raise Preview
 * or Record, so the host must set Recording itself for the other button to appear. Reset returns
 * the bar to 00:00 with the record button visible.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;


namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// RecorderControlBar.xaml 的交互逻辑
    /// </summary>
    public partial class RecorderControlBar : UserControl
    {
        #region Private Member Variable
        /// <summary>
        /// Elapsed seconds, assigned through Time so the digit images stay in step with it.
        /// </summary>
        private int _time = 0;

        /// <summary>
        /// Digit images indexed by the digit they show, so position 0 must hold the image for 0
        /// through position 9 for 9.
        /// </summary>
        private readonly BitmapImage[] _timeImages =
        {
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_0.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_1.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_2.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_3.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_4.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_5.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_6.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_7.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_8.png", UriKind.RelativeOrAbsolute)),
            new BitmapImage(new Uri(@"\Images\ui\Teacher_Record_LedNumber_9.png", UriKind.RelativeOrAbsolute))
        };

        private bool _recording=false;
        #endregion // end Priavte Member Variable

        public RecorderControlBar()
        {
            InitializeComponent();
        }

        #region Time
        public int Time
        {
            get { return _time; }
            set
            {
                _time = value;
                UpdateTimeImage();
            }
        }

        private void UpdateTimeImage()
        {
            // A negative time leaves the previously shown digits in place.
            if (_time < 0)
            {
                return;
            }
            // Values of 6000 (100 minutes) and above wrap around modulo 6000, so 6005 shows as
            // 00:05.
            int time = _time % (60 * 100);

            // Example: 125 seconds gives m = 2 and s = 5, shown as 02:05. After the wrap m is at
            // most 99, so every digit index stays within 0 to 9.
            int m = time / 60;
            int s = time % 60;

            int tm = m / 10;
            M1Image.Source = _timeImages[tm];

            int dm = m % 10;
            M2Image.Source = _timeImages[dm];

            int ts = s / 10;
            S1Image.Source = _timeImages[ts];

            int ds = s % 10;
            S2Image.Source = _timeImages[ds];
        }
        #endregion // end Time

        #region Preview Button
        public delegate void PreviewEventHandle();
        public event PreviewEventHandle Preview;

        protected virtual void OnPreview()
        {
            var handle = Preview;
            if (handle != null) handle();
        }

        private void OnClickPreviewButton(object sender, RoutedEventArgs e)
        {
            OnPreview();
        }
        #endregion  // end Preview Button

        #region Control Button

        public bool Recording
        {
            get { return _recording; }
            set 
            { 
                _recording = value;
                UpdateRecordButton();
            }
        }

        /// <summary>
        /// Exactly one of the two buttons is visible: Record while not recording, Pause while
        /// recording.
        /// </summary>
        private void UpdateRecordButton()
        {
            if (!_recording)
            {
                RecordButton.Visibility = Visibility.Visible;
                PauseButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                RecordButton.Visibility = Visibility.Collapsed;
                PauseButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// pause is false when the record button is clicked and true when the pause button is
        /// clicked.
        /// </summary>
        public delegate void RecordEventHandle(bool pause);
        public event RecordEventHandle Record;

        protected virtual void OnRecord(bool pause)
        {
            var handle = Record;
            if (handle != null) handle(pause);
        }

        private void OnClickRecord(object sender, RoutedEventArgs e)
        {
            OnRecord(false);
        }

        private void OnClikPause(object sender, RoutedEventArgs e)
        {
            OnRecord(true);
        }

        /// <summary>
        /// Sets the button state and then the time, leaving the record button showing and the
        /// display at 00:00.
        /// </summary>
        public void Reset()
        {
            Recording = false;
            Time = 0;
        }

       


        #endregion //end Control Button
    }
}
