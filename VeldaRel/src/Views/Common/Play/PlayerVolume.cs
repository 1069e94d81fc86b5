/*
 * A vertical volume bar. Value from 0 to 1 is mapped to the thumb's bottom margin, and pointer
 * positions are measured upward from the host's bottom edge. CacheGrid height fills up to the
 * larger of Value and CacheValue. Clicking the track moves the thumb's centre to the click point.
 * Dragging works by mouse only, moving the thumb by the pointer's offset from the press point.
 * Changes made by the user raise ValueChange and are then applied through the Value setter, which
 * clamps the value and redraws the bar.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Common.Play
{
    /// <summary>
    /// PlayerVolume.xaml 的交互逻辑
    /// </summary>
    public partial class PlayerVolume : UserControl
    {
        public delegate void ValueChangeEventHandle(double value);

        private double _value;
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
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                if (_value < 0)
                {
                    _value = 0;
                }
                if (_value > 1)
                {
                    _value = 1;
                }
                SetSliderThumbY(_value);
                UpdateCacheHeight();
            }
        }
        public double CacheValue
        {
            get { return _cacheValue; }
            set
            {
                _cacheValue = value;
                UpdateCacheHeight();
            }
        }

        public void UpdateCacheHeight()
        {
            if (double.IsNaN(SliderHost.ActualHeight)) return;

            // Example: Value 0.3, CacheValue 0.5 and host height 120 give a cache height of 60;
            // anything above 1 is capped at the host height.
            var cache = Math.Max(Value, CacheValue);
            if (cache < 0)
            {
                cache = 0;
            }
            var height = cache * SliderHost.ActualHeight;
            if (height > SliderHost.ActualHeight)
            {
                height = SliderHost.ActualHeight;
            }
            SetCacheWidth(height);
        }

        private void SetCacheWidth(double height)
        {
            CacheGrid.Height = height;
        }

        public PlayerVolume()
        {
            InitializeComponent();
        }

        private void SliderHost_LayoutUpdated(object sender, EventArgs e)
        {
            // Re-places the thumb and cache on every layout pass, since ActualHeight is only known
            // after layout.
            SetSliderThumbY(_value);
            UpdateCacheHeight();
        }

        private void SetSliderThumbY(double value)
        {
            if (double.IsNaN(SliderHost.ActualHeight) || double.IsNaN(SliderThumb.Height)) return;
            var y = value*(SliderHost.ActualHeight - SliderThumb.Height);
            // A bottom margin means value 0 rests the thumb at the bottom, and value 1 puts it
            // flush with the top.
            SliderThumb.Margin = new Thickness(0, 0, 0, y);
        }

        private void CalcYChanged(double y)
        {
            double v;
            double max = SliderHost.ActualHeight - SliderThumb.Height;
            if (y < 0)
            {
                v = 0;
            }
            else if (y > max)
            {
                v = 1;
            }
            else
            {
                // Example: max 90 and y 45 give 0.5.
                v = y/max;
            }

            // Changes of 0.001 or less raise no event and cause no redraw.
            if (Math.Abs(Value - v) > 0.001)
            {
                OnValueChange(v);
                // The event is raised first, then the setter clamps the value and redraws both the
                // thumb and the cache.
                Value = v;
            }
        }

        private void SliderHost_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Flips WPF's downward Y. With host 100 and thumb 10, a click at Y 25 gives 75, which
            // shifts to 70 and maps to a value of about 0.78.
            double y = SliderHost.ActualHeight - e.GetPosition(SliderHost).Y;
            if (y < SliderThumb.Height/2)
            {
                y = 0;
            }
            if (y > SliderHost.ActualHeight - SliderThumb.Height / 2)
            {
                y = SliderHost.ActualHeight - SliderThumb.Height / 2;
            }
            y -= SliderThumb.Height/2;
            CalcYChanged(y);
        }

        /// <summary>
        /// True between a mouse press on the thumb and the following mouse-up; move events are
        /// ignored otherwise.
        /// </summary>
        private bool _thumbCaptured;
        private double _pressedY;
        private double _pressedThumbY;
        private void SliderThumb_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnDragThumbStarted();
            SliderThumb.CaptureMouse();
            _thumbCaptured = true;
            // Stores the upward pointer position and the thumb's bottom margin at the press; moves
            // are measured from these values.
            _pressedY = SliderHost.ActualHeight - e.GetPosition(SliderHost).Y;
            _pressedThumbY = SliderThumb.Margin.Bottom;
            e.Handled = true;
        }

        private void SliderThumb_OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_thumbCaptured) return;
            double y1 = SliderHost.ActualHeight - e.GetPosition(SliderHost).Y;
            double y = y1 - _pressedY;
            double bottom = _pressedThumbY + y;
            CalcYChanged(bottom);
        }

        private void SliderThumb_OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragThumbCompleted is raised only if a thumb press started the drag.
            if (_thumbCaptured)
            {
                if (SliderThumb.IsMouseCaptured) SliderThumb.ReleaseMouseCapture();
                OnDragThumbCompleted();
            }
            _thumbCaptured = false;
        }

        private void SliderThumb_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void SliderThumb_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
    }
}
