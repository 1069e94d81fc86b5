/*
 * A horizontal seek bar. Value is a fraction from 0 to 1 that is mapped to the thumb's left margin
 * across the host width minus the thumb width. CacheGrid is drawn to the larger of Value and
 * CacheValue. Clicking the track moves the thumb's centre to the click point, and dragging by
 * mouse or stylus moves the thumb by the pointer's offset from where it was pressed. User moves
 * raise ValueChange, but setting Value from code does not. Mouse and stylus drags exclude each
 * other through two flags, and a stylus drag follows only the device that started it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.Play
{
    /// <summary>
    /// PlayerSlider.xaml 的交互逻辑
    /// </summary>
    public partial class PlayerSlider : UserControl
    {
        public delegate void ValueChangeEventHandle(double value);

        /// <summary>
        /// Kept within 0..1 by the Value setter and by CalcXChanged.
        /// </summary>
        private double _value;
        /// <summary>
        /// Not clamped when stored; UpdateCacheWidth clamps it when drawing.
        /// </summary>
        private double _cacheValue;

        public event ValueChangeEventHandle ValueChange;
        protected virtual void OnValueChange(double value)
        {
            var handle = ValueChange;
            if (handle != null) handle(value);
        }

        public delegate void DragThumbStartedEventHandle();
        public event DragThumbStartedEventHandle DragThumbStarted;
        protected virtual void OnDragThumbStarted()
        {
            DragThumbStartedEventHandle handle = DragThumbStarted;
            if (handle != null) handle();
        }

        public delegate void DragThumbCompletedEventHandle();
        public event DragThumbCompletedEventHandle DragThumbCompleted;
        protected virtual void OnDragThumbCompleted()
        {
            DragThumbCompletedEventHandle handle = DragThumbCompleted;
            if (handle != null) handle();
        }
        public PlayerSlider()
        {
            InitializeComponent();
        }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // For example, 1.3 is stored as 1 and -0.2 as 0.
                if (_value < 0)
                {
                    _value = 0;
                }
                if (_value > 1)
                {
                    _value = 1;
                }
                SetSliderThumbX(_value);
                UpdateCacheWidth();
            }
        }
        public double CacheValue
        {
            get { return _cacheValue; }
            set
            {
                _cacheValue = value;
                UpdateCacheWidth();
            }
        }

        /// <summary>
        /// True from a mouse press on the thumb until its mouse-up; blocks stylus presses
        /// meanwhile.
        /// </summary>
        private bool _mouseDone;
        /// <summary>
        /// True during a stylus drag; blocks mouse presses meanwhile.
        /// </summary>
        private bool _stylusDone;
        /// <summary>
        /// Pointer X and thumb left margin at the moment of the press, used as the base for drag
        /// offsets.
        /// </summary>
        private double _pressedX;
        private double _pressedThumbX;
        /// <summary>
        /// Id of the stylus that started the current drag; other devices' moves and ups are
        /// ignored.
        /// </summary>
        private int _currentDeviceId;

        public void Close()
        {
            // Releases any capture still held by an unfinished drag, then resets both values
            // through their setters so the thumb and cache are redrawn at zero.
            if (_mouseDone)
            {
                if (SliderThumb.IsMouseCaptured) SliderThumb.ReleaseMouseCapture();
            }
            if (_stylusDone)
            {
                if (SliderThumb.IsStylusCaptured) SliderThumb.ReleaseStylusCapture();
            }

            _mouseDone = false;
            _stylusDone = false;
            Value = 0;
            CacheValue = 0;
        }

        /// <summary>
        /// 更新缓存
        /// </summary>
        public void UpdateCacheWidth()
        {
            if (double.IsNaN(SliderHost.ActualWidth)) return;

            // Example: Value 0.4, CacheValue 0.7 and host width 300 give a cache width of 210. A
            // cache value above 1 is capped at the full host width.
            var cache = Math.Max(Value, CacheValue);
            if (cache < 0)
            {
                cache = 0;
            }
            var width = cache * SliderHost.ActualWidth;
            if (width > SliderHost.ActualWidth)
            {
                width = SliderHost.ActualWidth;
            }
            SetCacheWidth(width);
        }

        private void SetCacheWidth(double width)
        {
            CacheGrid.Width = width;
        }

        private void SliderHost_OnLayoutUpdated(object sender, EventArgs e)
        {
            // ActualWidth is only known after layout and changes on resize, so the thumb and cache
            // are placed again on every layout pass.
            SetSliderThumbX(_value);
            UpdateCacheWidth();
        }

        private void SetSliderThumbX(double value)
        {
            try
            {
                if (double.IsNaN(SliderHost.ActualWidth) || double.IsNaN(SliderThumb.Width))
                {
                    return;
                }
                // The travel is host width minus thumb width, so at value 1 the thumb sits flush
                // with the right edge. For example, host 300, thumb 20 and value 0.5 give a margin
                // of 140.
                var x = value * (SliderHost.ActualWidth - SliderThumb.Width);
                SliderThumb.Margin = new Thickness(x, 0, 0, 0);
            }
            catch (Exception e)
            {
                // On an exception the margin keeps its previous value and the error is logged.
                LogHelper.WriteException(e);
            }
        }

        private void CalcXChanged(double x)
        {
            double v;
            // x is the thumb's intended left edge. For example, with max 280, x = 70 gives 0.25
            // and x = 300 gives 1.
            double max = SliderHost.ActualWidth - SliderThumb.Width;
            if (x < 0)
            {
                v = 0;
            }
            else if (x > max)
            {
                v = 1;
            }
            else
            {
                v = x/max;
            }

            // Changes of 0.001 or less are dropped, with no event and no redraw.
            if (Math.Abs(Value - v) > 0.001)
            {
                // The event is raised before _value is assigned, so a handler that reads Value
                // still sees the old position.
                OnValueChange(v);
                // Writes the field directly; v is already within 0..1, so the setter's clamp is
                // not needed.
                _value = v;
                UpdateCacheWidth();
                SetSliderThumbX(v);
            }
        }

        private void SliderHost_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Aims the thumb's centre at the click point. With host 300 and thumb 20, a click at
            // 150 gives x = 140 and value 0.5. A click at 5 becomes -10, giving 0. A click at 295
            // is capped at 290 and becomes 280, giving 1.
            double x = e.GetPosition(SliderHost).X;
            if (x < SliderThumb.Width/2)
            {
                x = 0;
            }
            if (x > SliderHost.ActualWidth - SliderThumb.Width/2)
            {
                x = SliderHost.ActualWidth - SliderThumb.Width/2;
            }
            x -= SliderThumb.Width/2;
            CalcXChanged(x);
        }

        private void SliderThumb_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void SliderThumb_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void SliderThumb_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling further as a routed event.
            e.Handled = true;
            if (_stylusDone) return;
            _mouseDone = true;

            Point pt = e.GetPosition(SliderHost);
            Press(pt);
            // Capturing keeps move and up events coming to the thumb even after the pointer leaves
            // it.
            SliderThumb.CaptureMouse();
        }

        private void SliderThumb_OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_mouseDone) return;
            Point pt = e.GetPosition(SliderHost);
            PressMove(pt);
        }

        private void SliderThumb_OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!_mouseDone) return;
            _mouseDone = false;
            if (SliderThumb.IsMouseCaptured) SliderThumb.ReleaseMouseCapture();
            Point pt = e.GetPosition(SliderHost);
            Pop(pt);
        }

        private void SliderThumb_OnStylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            e.Handled = true;
            if (_mouseDone) return;
            _stylusDone = true;
            _currentDeviceId = e.StylusDevice.Id;
            Point pt = e.GetPosition(SliderHost);
            Press(pt);
            SliderThumb.CaptureStylus();
        }

        private void SliderThumb_OnStylusMove(object sender, System.Windows.Input.StylusEventArgs e)
        {
            if (!_stylusDone) return;
            if (_currentDeviceId != e.StylusDevice.Id) return;
            Point pt = e.GetPosition(SliderHost);
            PressMove(pt);
        }

        private void SliderThumb_OnStylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            if (!_stylusDone) return;
            if (_currentDeviceId != e.StylusDevice.Id) return;
            _stylusDone = false;
            if (SliderThumb.IsStylusCaptured) SliderThumb.ReleaseStylusCapture();
            Point pt = e.GetPosition(SliderHost);
            Pop(pt);
        }
        private void Press(Point pt)
        {
            _pressedX = pt.X;
            _pressedThumbX = SliderThumb.Margin.Left;
            OnDragThumbStarted();
        }

        private void PressMove(Point pt)
        {
            double x1 = pt.X;
            // Example: pressed at X 100 with margin 80, then moved to 130, gives a left edge of
            // 110.
            double x = x1 - _pressedX;
            double left = _pressedThumbX + x;
            CalcXChanged(left);
        }

        private void Pop(Point pt)
        {
            // The release point is applied as a final move before DragThumbCompleted is raised.
            PressMove(pt);
            OnDragThumbCompleted();
        }

    }
}
