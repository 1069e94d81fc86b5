/*
 * Calls the whiteboard's OnTimer(0) on each tick of a DispatcherTimer started in the constructor
 * with the given millisecond interval. Ticks continue until Stop, which the finalizer also calls.
 */
using System;
using VeldaRel.Bridger;
using System.Windows.Threading;

namespace VeldaRel.Pages.RecordPlay {
    public class LaserPen {
        private readonly VeldaRel.Bridger.DradarelWhiteboard _whiteboard;

        private readonly DispatcherTimer _timer;

        public LaserPen(VeldaRel.Bridger.DradarelWhiteboard whiteboard, int millisecond) {
            _whiteboard = whiteboard;

            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(millisecond);
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        ~LaserPen() {
            Stop();
        }

        private void timer_Tick(object sender, EventArgs e) {
            _whiteboard.OnTimer(0);
        }

        public void Stop() {
            _timer.Stop();
        }
    }
}
