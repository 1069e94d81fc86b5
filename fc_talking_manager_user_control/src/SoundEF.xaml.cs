/*
 * A WPF control that plays one voice message clip through a MediaPlayer and animates a three-frame
 * wave icon while it plays. The Loaded handler opens the audio file, shows the clip length in
 * whole seconds, and builds the frame images for the side chosen by hAlignment. A click on bd
 * toggles playback. Starting playback marks the message read through the NIM client SDK, raises
 * onStartPlay, plays the clip and starts two timers: one rotates the frames and one ends the
 * animation after LastingTime. StartTimer and StopTimer need frame3, so they only work once Loaded
 * has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using fc_talking_manager_org_datalib;
using fc_talking_manager_user_control;
using NIM.Messagelog;

namespace fc_talking_manager_user_control
{
    /// <summary>
    /// SoundEF.xaml 的交互逻辑
    /// </summary>
    public partial class SoundEF : UserControl
    {
        public static readonly DependencyProperty LastingTimeProperty =
            DependencyProperty.Register("LastingTime", typeof(int), typeof(SoundEF));
        public static readonly DependencyProperty BorderLengthProperty =
            DependencyProperty.Register("BorderLength", typeof(int), typeof(SoundEF));
        public static readonly DependencyProperty hAlignmentProperty =
            DependencyProperty.Register("hAlignment", typeof(HorizontalAlignment), typeof(SoundEF));
        public static readonly DependencyProperty strLastSecProperty =
            DependencyProperty.Register("strLastSec", typeof(string), typeof(SoundEF));

        public static readonly DependencyProperty fullPathProperty =
            DependencyProperty.Register("fullPath", typeof(string), typeof(SoundEF));

        /// <summary>
        /// Read only in UserControl_Loaded, so it must be set before the control loads; a later
        /// change does not reopen the player.
        /// </summary>
        public string fullPath { get { return (string)GetValue(fullPathProperty); } set { SetValue(fullPathProperty, value); } }
        /// <summary>
        /// Read once in UserControl_Loaded to pick the left or right frame images; the duration
        /// text goes on the opposite side.
        /// </summary>
        public HorizontalAlignment hAlignment { get { return (HorizontalAlignment)GetValue(hAlignmentProperty); } set { SetValue(hAlignmentProperty, value); } }
        public int BorderLength { get { return (int)GetValue(BorderLengthProperty); } set { SetValue(BorderLengthProperty, value); } }

        /// <summary>
        /// Clip length in milliseconds; it sets both the shown seconds and the clipTimer interval.
        /// </summary>
        public int LastingTime { get { return (int)GetValue(LastingTimeProperty); } set { SetValue(LastingTimeProperty, value); } }
        private string strLastSec { get { return (string)GetValue(strLastSecProperty); } set { SetValue(strLastSecProperty, value); } }

        private DispatcherTimer frameTimer = new DispatcherTimer();
        private DispatcherTimer clipTimer = new DispatcherTimer();
        /// <summary>
        /// Frame index to image; frameTimer_Tick shows the entry whose key equals nIndex and hides
        /// the rest.
        /// </summary>
        private Dictionary<int, Image> listImg = new Dictionary<int, Image>();

        private MediaPlayer _player = new MediaPlayer();
        /// <summary>
        /// Set after the first Loaded so a repeat Loaded event does not add the frames twice;
        /// listImg.Add would throw on the duplicate keys.
        /// </summary>
        private bool bLoaded;
        /// <summary>
        /// Becomes true only after the read status was actually sent, so the status is sent at most
        /// once per control.
        /// </summary>
        private bool bSetRead;
        /// <summary>
        /// Next frame to show, cycling 0, 1, 2; it is not reset on stop, so a new playback resumes
        /// the cycle where the last one left off.
        /// </summary>
        private int nIndex;
        private Image frame1;
        private Image frame2;
        private Image frame3;
        private string _msgID = "";

        public delegate void OnStartPlayAudioDelegate(SoundEF soundObj);

        public event OnStartPlayAudioDelegate onStartPlay;
        /// <summary>
        /// The unread marker EL shows only when bRead is false; a read message instead loses the bd
        /// margin that the marker otherwise takes up.
        /// </summary>
        public SoundEF(string msgID,bool bRead = false)
        {
            InitializeComponent();
            // Makes the control its own binding source, so the XAML can bind to its dependency
            // properties.
            this.DataContext = this;
            if(!bRead)
            {
                EL.Visibility = System.Windows.Visibility.Visible;
            }
            else
            { 
                bd.Margin = new Thickness(0);
            } 
      
            _msgID = msgID;


            frameTimer.Tick += frameTimer_Tick;
            clipTimer.Tick += clipTimer_Tick;
        }
        /// <summary>
        /// Raised before _player.Play in StartOrStopPlay, so each handler runs while this clip is
        /// still stopped.
        /// </summary>
        private void OnStartPlayInner()
        {
            if(onStartPlay != null)
            {
                onStartPlay(this);
            }
        }
        /// <summary>
        /// Each tick shows exactly one frame. Starting from nIndex 0, the ticks show frame1,
        /// frame2, frame3, then frame1 again, one frame every 300 ms.
        /// </summary>
        void frameTimer_Tick(object sender, EventArgs e)
        {
            foreach (KeyValuePair<int,Image> img in listImg)
            { 
                if(img.Key == nIndex)
                {
                    img.Value.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    img.Value.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            if (nIndex >= 2)
            {
                nIndex = 0;
            }
            else
            {
                nIndex++;
            }
        }
        /// <summary>
        /// One-shot end of the animation: it stops both timers and shows frame3. Playback itself
        /// ends when the media runs out.
        /// </summary>
        void clipTimer_Tick(object sender, EventArgs e)
        {
            frameTimer.Stop();
            clipTimer.Stop();

            frame3.Visibility = System.Windows.Visibility.Visible;          
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (bLoaded)
            {
                return;
            }

            // The path may be relative or absolute; the file is opened here but not played until
            // the first click.
            _player.Open(new Uri(fullPath, UriKind.RelativeOrAbsolute));
            _player.Volume = 1.0;

            bLoaded = true;

            // Example: 2600 ms gives 2.6, which rounds to 3 and shows 3". 400 ms rounds to 0 and
            // is raised to 1, so a clip never shows 0". Math.Round rounds halves to even by
            // default, so 2500 ms shows 2".
            double seconds = LastingTime / 1000.0;
            seconds = Math.Round(seconds);
            if (seconds == 0)
            {
                seconds = 1;
            }
            tbLastingTime.Text = seconds.ToString() + "\"";

            tbLastingTime.VerticalAlignment = VerticalAlignment.Center;
            // frameTimer steps the wave frame every 300 ms.
            frameTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            // clipTimer fires once after the clip length and ends the animation; its interval is
            // LastingTime milliseconds.
            clipTimer.Interval = new TimeSpan(0, 0, 0, 0, LastingTime);

            // Left uses the AudioLeft images and puts the duration text on the right; any other
            // value uses the AudioRight images with the text on the left.
            if (hAlignment == HorizontalAlignment.Left)
            {
                tbLastingTime.HorizontalAlignment = HorizontalAlignment.Right;

                frame1 = new Image
                {
                    Source = new BitmapImage(new Uri(GlobalMethod._dicRes["AudioLeft1"], UriKind.RelativeOrAbsolute)),
                    MaxHeight = 30,
                    MaxWidth = 30,
                    Tag = GlobalMethod._dicRes["AudioLeft1"],
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                frame2 = new Image
                {
                    Source = new BitmapImage(new Uri(GlobalMethod._dicRes["AudioLeft2"], UriKind.RelativeOrAbsolute)),
                    MaxHeight = 30,
                    MaxWidth = 30,
                    Tag = GlobalMethod._dicRes["AudioLeft2"],
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                frame3 = new Image
                {
                    Source = new BitmapImage(new Uri(GlobalMethod._dicRes["AudioLeft3"], UriKind.RelativeOrAbsolute)),
                    MaxHeight = 30,
                    MaxWidth = 30,
                    Tag = GlobalMethod._dicRes["AudioLeft3"],

                    HorizontalAlignment = HorizontalAlignment.Left
                };
            }
            else
            {
                tbLastingTime.HorizontalAlignment = HorizontalAlignment.Left;

                frame1 = new Image
                {
                    Source = new BitmapImage(new Uri(GlobalMethod._dicRes["AudioRight1"], UriKind.RelativeOrAbsolute)),
                    MaxHeight = 30,
                    MaxWidth = 30,
                    Tag = GlobalMethod._dicRes["AudioRight1"],
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                frame2 = new Image
                {
                    Source = new BitmapImage(new Uri(GlobalMethod._dicRes["AudioRight2"], UriKind.RelativeOrAbsolute)),
                    MaxHeight = 30,
                    MaxWidth = 30,
                    Tag = GlobalMethod._dicRes["AudioRight2"],
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                frame3 = new Image
                {
                    Source = new BitmapImage(new Uri(GlobalMethod._dicRes["AudioRight3"], UriKind.RelativeOrAbsolute)),
                    MaxHeight = 30,
                    MaxWidth = 30,
                    Tag = GlobalMethod._dicRes["AudioRight3"],
                    HorizontalAlignment = HorizontalAlignment.Right
                };
            }  
            
            // All three frames share gIner and overlap, so the animation comes only from toggling
            // their visibility.
            gIner.Children.Add(frame1);
            gIner.Children.Add(frame2);
            gIner.Children.Add(frame3);

            // Keys 0 to 2 must match the frame index that frameTimer_Tick cycles through.
            listImg.Add(0, frame1);
            listImg.Add(1, frame2);
            listImg.Add(2, frame3);

            foreach (KeyValuePair<int, Image> img in listImg)
            {
                img.Value.Visibility = System.Windows.Visibility.Hidden;
            }
            // Idle state shows only the third frame; StopTimer and clipTimer_Tick restore this same
            // state.
            frame3.Visibility = System.Windows.Visibility.Visible;

        }
        /// <summary>
        /// Both timers start together, so clipTimer stops the frame rotation LastingTime
        /// milliseconds after it begins.
        /// </summary>
        public void StartTimer()
        {
            frameTimer.Start();
            clipTimer.Start();
        }
        /// <summary>
        /// Relies on frame3, so it must not run before UserControl_Loaded has built the images.
        /// </summary>
        public void StopTimer()
        {
            frameTimer.Stop();
            clipTimer.Stop();

            frame3.Visibility = System.Windows.Visibility.Visible;
        }
        private void bd_Click(object sender, RoutedEventArgs e)
        {
            StartOrStopPlay();
        }
        private void StartOrStopPlay()
        {
            EL.Visibility = System.Windows.Visibility.Hidden;

            // Either timer running means playback is in progress, so a click stops it; otherwise a
            // click starts it. clipTimer stops both timers after LastingTime, so the state returns
            // to idle on its own when the clip ends.
            if (frameTimer.IsEnabled || clipTimer.IsEnabled)
            {
                _player.Stop();

                StopTimer();
            }
            else
            {
                // Stopping before playing rewinds MediaPlayer, so each new playback starts from
                // the beginning of the clip.
                _player.Stop();

                // Marking the message read happens on every start click, but SetAudioRead sends
                // the status only once.
                SetAudioRead();

                OnStartPlayInner(); 
                _player.Play();                

                StartTimer();
            }
        }

        public void SetAudioRead()
        {
            if (!bSetRead)
            {
                // If the SDK is not initialized, bSetRead stays false and a later play tries
                // again. The null argument means no completion callback is passed.
                if(NIM.ClientAPI.SdkInitialized)
                { 
                    NIM.Messagelog.MessagelogAPI.SetMsglogStatus(_msgID, NIMMsgLogStatus.NIMMsgLogStatusRead, null);

                    bSetRead = true;
                }
            }
        }

        /// <summary>
        /// Lets other code stop this clip, for example from an onStartPlay handler. Like StopTimer,
        /// it needs the control to have loaded first.
        /// </summary>
        public void StopPlay()
        {
            _player.Stop();

            StopTimer();
        }
    }
}
