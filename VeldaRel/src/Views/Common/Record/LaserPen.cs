/*
 * Drives the whiteboard's laser effect by calling OnTimer(0) on it at a fixed interval. A
 * DispatcherTimer started in the constructor does this, and it runs until Stop is called.
 */
using System;
using System.Windows.Threading;
using VeldaRel.Bridger.Whiteboard;

namespace VeldaRel.Views.Common.Record
{
    public class LaserPen
    {
        private readonly DradarelWhiteboard _whiteboard;
        private readonly DispatcherTimer _timer;

        public LaserPen(DradarelWhiteboard whiteboard, int millisecond)
        {
            _whiteboard = whiteboard;
            // The millisecond argument sets the period; for example 50 gives 20 ticks per second,
            // raised on the dispatcher thread.
            _timer = new DispatcherTimer(){Interval = TimeSpan.FromMilliseconds(millisecond)};
            _timer.Tick += new EventHandler(timer_Tick);
            _timer.Start();
        }

        ~LaserPen()
        {
            Stop();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            _whiteboard.OnTimer(0);
        }

        /// <summary>
        /// After Stop the pen can't be restarted, because Start is only called in the constructor.
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
        }
    }
}
