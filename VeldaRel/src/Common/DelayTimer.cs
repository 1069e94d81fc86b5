/*
 * Wraps a WPF DispatcherTimer that raises TimerTick after a delay and then stops, unless the
 * handler asks to keep going. Start always restarts the delay from the current moment, and Dispose
 * stops the timer.
 */
using System;
using System.Windows.Threading;

namespace VeldaRel.Common
{
    /// <summary>
    /// 支持延时开始的计时器。
    /// </summary>
    public class DelayTimer : IDisposable
    {
        /// <summary>
        /// 确定该实例是否已经释放了非托管资源。
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// 内部计时器。
        /// </summary>
        private readonly DispatcherTimer _timer = null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeat calls do nothing, and both the Dispose path and the
        /// finalizer path stop the timer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Release managed resource
            }

            //Release unmanaged resource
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

        /// <summary>
        /// 定时结束后触发的事件。
        /// </summary>
        public event TimerTickEventHandle TimerTick;

        /// <summary>
        /// 定时结束后触发的函数。
        /// </summary>
        protected virtual bool OnTimerTick()
        {
            var handler = TimerTick;
            // With a handler attached, its return value decides: true stops the timer and false
            // keeps it ticking at the same interval. With no handler, the timer stops after one
            // tick.
            if (null != handler) return handler();

            return true;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="interval">定时时长。精度毫秒。</param>
        public DelayTimer(int interval = 1000)
        {
            // Ticks run on the dispatcher of the thread that creates the instance, and the default
            // of 1000 gives a one-second delay.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
            _timer.Tick += _timer_Tick;
        }
        
        /// <summary>
        /// Set Timer Interval
        /// </summary>
        /// <param name="interval"></param>
        public void SetInterval(int interval)
        {
            _timer.Interval = TimeSpan.FromMilliseconds(interval);
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            if (OnTimerTick())
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// 开启计时器。
        /// </summary>
        public void Start()
        {
            // Stopping first resets the countdown, so calling Start on a running timer pushes the
            // tick back by a full interval.
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// 停止计时器。
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
        }
    }
}
