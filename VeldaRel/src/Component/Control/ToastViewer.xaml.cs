/*
 * Shows a message as a positioned toast using two delay timers. Toast sets placement, offsets,
 * StaysOpen and the hide interval, then starts a 50 ms show timer. When that timer ticks it calls
 * Show and starts the hide timer, whose tick calls Hide.
 */
using VeldaRel.Common.Other;

namespace VeldaRel.Component.Control
{
    /// <summary>
    /// ToastViewer.xaml 的交互逻辑
    /// </summary>
    public partial class ToastViewer
    {
        private readonly DelayTimer _delayTimer;
        private readonly DelayTimer _showTimer;

        public ToastViewer()
        {
            InitializeComponent();

            _delayTimer = new DelayTimer(Common.Const.SiteConst.ToastInterval);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            _showTimer = new DelayTimer(50);
            _showTimer.TimerTick += _showTimer_TimerTick;
            MaxWidth = 430;
        }

        public void Toast(string message, System.Windows.UIElement placementTarget = null, bool staysOpen = false, double horizontalOffset = 0, double verticalOffset = 0, System.Windows.Controls.Primitives.PlacementMode placement = System.Windows.Controls.Primitives.PlacementMode.Center, int interval = 2000)
        {
            StaysOpen = staysOpen;
            PlacementTarget = placementTarget;
            Placement = placement;
            HorizontalOffset = horizontalOffset;
            VerticalOffset = verticalOffset;

            // The interval argument defaults to 2000 and replaces the SiteConst.ToastInterval
            // value set in the constructor.
            _delayTimer.SetInterval(interval);

            HintTextBlock.Text = message;
            // Stopping the hide timer first keeps a hide still pending from an earlier toast from
            // closing this one. The hide countdown restarts only after the show timer fires.
            _delayTimer.Stop();
            _showTimer.Start();
        }

        private bool _showTimer_TimerTick()
        {
            Show();
            _delayTimer.Start();
            return true;
        }

        private bool _delayTimer_TimerTick()
        {
            Hide();
            return true;
        }
    }
}
