/*
 * Wraps a WPF DispatcherTimer so that each tick asks TimerTick whether to stop: a true result, or
 * having no subscriber, stops the timer, making it fire once by default, while false keeps it
 * ticking at the set interval. Disposing also stops the timer.
 */
using System;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

namespace VeldaRel.Common.Other
{
	public delegate bool TimerTickEventHandle();


    public class DelayTimer:IDisposable
    {
        private bool _disposed;

        private readonly DispatcherTimer _timer;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
            }
            Release();
            _disposed = true;
        }

        private void Release()
        {
            _timer.Stop();
        }

        ~DelayTimer()
        {
            Dispose(false);
        }

        public event TimerTickEventHandle TimerTick;

        protected virtual bool OnTimerTick()
        {
            TimerTickEventHandle handler = TimerTick;
            // With several subscribers only the last one's return value decides, as with any
            // multicast delegate.
            if (handler != null) return handler();
            return true;
        }

        public DelayTimer(int interval=1000)
        {
            _timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(interval)
            };
            _timer.Tick += _timer_Tick;
        }

        public void SetInterval(int interval)
        {
            _timer.Interval = TimeSpan.FromMilliseconds(interval);
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (OnTimerTick())
            {
                _timer.Stop();
            }
        }

        public void Start()
        {
            // Stop then Start makes each call begin a fresh interval, even when the timer is
            // already running.
            _timer.Stop();
            _timer.Start();
        }
        public void Stop()
        {
            _timer.Stop();
        }
    }
}
