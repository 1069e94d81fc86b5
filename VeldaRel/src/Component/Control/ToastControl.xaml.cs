/*
 * Shows a message inline as a toast. Toast sets the text, fades opacity from 0.5 to 1 over 200 ms
 * and makes the control visible. It also starts a delay timer whose tick collapses the control. A
 * left click collapses it early and stops that timer.
 */
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// ToastControl.xaml 的交互逻辑
    /// </summary>
    public partial class ToastControl
    {
        private DelayTimer _delayTimer;

        public ToastControl()
        {
            InitializeComponent();
        }

        public void Toast(string msg)
        {
            // The timer is created on the first call and reused afterwards, so the tick handler is
            // attached only once.
            if (_delayTimer == null)
            {
                _delayTimer = new DelayTimer(SiteConst.ToastInterval);
                _delayTimer.TimerTick += _delayTimer_TimerTick;
            }
            _delayTimer.Start();
            StartAnimation();
            HintTextBlock.Text = msg;
            Visibility = Visibility.Visible;
        }

        private void StartAnimation()
        {
            var dbAnimation = new System.Windows.Media.Animation.DoubleAnimation(0.5, 1, new Duration(new System.TimeSpan(200 * System.TimeSpan.TicksPerMillisecond)));
            // FadeOutCompleted detaches itself from the animation clock passed as sender once the
            // fade finishes.
            dbAnimation.Completed += new System.EventHandler(this.FadeOutCompleted);
            this.BeginAnimation(UIElement.OpacityProperty, dbAnimation);
        }

        private void FadeOutCompleted(object sender, System.EventArgs e)
        {
            ((System.Windows.Media.Animation.AnimationClock) sender).Completed -= FadeOutCompleted;
        }

        private bool _delayTimer_TimerTick()
        {
            Visibility = Visibility.Collapsed;
            return true;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 手动关闭
            _delayTimer.Stop();
            Visibility = Visibility.Collapsed;
            // Leaving Handled false lets the mouse-down keep bubbling to parent elements.
            e.Handled = false;
        }
    }
}
