/*
 * Recording toolbar that shows elapsed time as four LED-style digit images and swaps a record
 * button for a pause button. The owner drives it by setting Time, which redraws the digits, and
 * Recording, which toggles button visibility. Clicks only raise the Preview or Record events and
 * change no state of their own. Reset puts both back to not recording and zero.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Common.BitmapConvert;

namespace VeldaRel.Views.Common.Record
{
    /// <summary>
    /// RecorderControlBar.xaml 的交互逻辑
    /// </summary>
    public partial class RecorderControlBar
    {
        private int _time;
        /// <summary>
        /// Ten digit images, one per decimal digit, loaded from the application's base directory
        /// for each instance. A digit value from 0 to 9 indexes straight into this array.
        /// </summary>
        private readonly BitmapImage[] _timeImages = {
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_0.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_1.png"),                                  BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_2.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_3.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_4.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_5.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_6.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_7.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_8.png"),
            BitmapImageLoader.CreateNoPosition(AppDomain.CurrentDomain.BaseDirectory + @"\Images\ui\Teacher_Record_LedNumber_9.png")
        };
        private bool _recording;

        public RecorderControlBar()
        {
            InitializeComponent();
        }

        public int Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                UpdateTimeImage();
            }
        }

        /// <summary>
        /// Draws the seconds count as mm:ss. A negative value returns early and leaves the previous
        /// digits on screen. Example: 754 gives m = 12 and s = 34, so the images for 1, 2, 3 and 4
        /// are shown.
        /// </summary>
        private void UpdateTimeImage()
        {
            if (_time < 0)
            {
                return;
            }

            var t = _time;
            // 6000 s is 100 minutes, so wrapping modulo 6000 keeps minutes within two digits. Example: 6125
            // becomes 125, giving m = 2 and s = 5, shown as 02:05.
            if (t >= 6000)
            {
                t %= 6000;
            }

            var m = t / 60;
            var s = t % 60;

            // After wrapping, t is below 6000, so m is at most 99 and every digit index stays
            // within 0 to 9.
            var m1 = m / 10;
            M1Image.Source = _timeImages[m1];
            var m2 = m % 10;
            M2Image.Source = _timeImages[m2];

            var s1 = s / 10;
            S1Image.Source = _timeImages[s1];
            var s2 = s % 10;
            S2Image.Source = _timeImages[s2];
        }

        #region 预览事件
        public delegate void PreviewEventHandle();

        public event PreviewEventHandle Preview;

        protected virtual void OnPreview()
        {
            var handle = this.Preview;
            if (handle != null)
            {
                handle();
            }
        }


        private void OnClickPreviewButton(object sender, System.Windows.RoutedEventArgs e)
        {
            OnPreview();
        }
        #endregion

        public bool Recording
        {
            get
            {
                return _recording;
            }
            set
            {
                _recording = value;
                UpdateRecordButton();
            }
        }

        /// <summary>
        /// Exactly one of the two buttons is visible: Record while idle, Pause while recording.
        /// </summary>
        private void UpdateRecordButton()
        {
            if (!_recording)
            {
                RecordButton.Visibility = System.Windows.Visibility.Visible;
                PauseButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                RecordButton.Visibility = System.Windows.Visibility.Collapsed;
                PauseButton.Visibility = System.Windows.Visibility.Visible;
            }
        }

        #region 录制事件
        public delegate void RecordEventHandle(bool pause);

        public event RecordEventHandle Record;

        protected virtual void OnRecord(bool pause)
        {
            var handle = this.Record;
            if (handle != null)
            {
                handle(pause);
            }
        }

        /// <summary>
        /// Neither click handler sets Recording, so a Record subscriber has to set it for the
        /// buttons to swap.
        /// </summary>
        private void OnClickRecord(object sender, System.Windows.RoutedEventArgs e)
        {
            OnRecord(false);
        }

        private void OnClikPause(object sender, System.Windows.RoutedEventArgs e)
        {
            OnRecord(true);
        }
        #endregion

        /// <summary>
        /// Going through the properties rather than the fields runs UpdateRecordButton and
        /// UpdateTimeImage, so the bar shows the record button and 00:00.
        /// </summary>
        public void Reset()
        {
            Recording = false;
            Time = 0;
        }
    }
}
