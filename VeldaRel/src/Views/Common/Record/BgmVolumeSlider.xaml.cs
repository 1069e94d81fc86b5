/*
 * Implements a horizontal slider whose value, from 0 to 1, sets the thumb's left margin inside
 * SliderHost and the width of the filled CacheGrid. A click on the track moves the thumb so it is
 * centred on the click, while dragging the thumb with a mouse or stylus moves it by the pointer's
 * offset from where it was pressed. During a drag, Press records the starting point, PressMove
 * turns the offset into a value through CalcXChanged, and Pop applies the final position and
 * raises DragThumbCompleted. The _mouseDone and _stylusDone flags stop the other input kind from
 * starting a drag while one is active.
 */
namespace VeldaRel.Views.Common.Record
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using VeldaRel.Log;
    public partial class BgmVolumeSlider : UserControl
    {
        #region Event Handle
        public delegate void ValueChangeEventHandle(double value);
        public delegate void DragThumbStartedEventHandle();
        public delegate void DragThumbCompletedEventHandle();
        #endregion

        #region Fields

        private double _value;
        /// <summary>
        /// Pointer x in SliderHost coordinates at the moment the thumb was pressed.
        /// </summary>
        private double _pressedX;
        /// <summary>
        /// Thumb left margin at the moment of the press, the base that drag offsets are added to.
        /// </summary>
        private double _pressedThumbX;
        /// <summary>
        /// True while a drag started by that input kind is in progress; cleared on release or by
        /// Close.
        /// </summary>
        private bool _mouseDone;
        private bool _stylusDone;

        /// <summary>
        /// Id of the stylus that started the current drag, so moves and lifts from other stylus
        /// devices are ignored.
        /// </summary>
        private int _currentDeviceId;
        #endregion
        #region Events
        public event ValueChangeEventHandle ValueChange;
        public event DragThumbStartedEventHandle DragThumbStarted;
        public event DragThumbCompletedEventHandle DragThumbCompleted;
        protected virtual void OnValueChange(double value)
        {
            if (this.ValueChange != null)
                this.ValueChange(value);
        }
        protected virtual void OnDragThumbStarted()
        {
            if (this.DragThumbStarted != null)
                this.DragThumbStarted();
        }
        protected virtual void OnDragThumbCompleted()
        {
            if (this.DragThumbCompleted != null)
                this.DragThumbCompleted();
        }
        #endregion

        #region Ctor
        public BgmVolumeSlider()
        {
            this.InitializeComponent();
        }
        #endregion


        #region Properties

        public double Value
        {
            get { return this._value; }
            // Out-of-range input is clamped, so 1.3 becomes 1.0 and -0.2 becomes 0.0. Setting
            // Value does not raise ValueChange; only clicks and drags do.
            set
            {
                this._value = value;
                if (this._value < 0.0)
                {
                    this._value = 0.0;
                }
                if (this._value > 1.0)
                {
                    this._value = 1.0;
                }
                this.SetSliderThumbX(this._value);
                this.UpdateCacheWidth();
            }
        }
        #endregion


        /// <summary>
        /// Releases any capture held by a drag that is still in progress, clears both drag flags
        /// and resets the value to 0, raising neither ValueChange nor DragThumbCompleted.
        /// </summary>
        public void Close()
        {
            if (this._mouseDone)
            {
                if (this.SliderThumb.IsMouseCaptured)
                    this.SliderThumb.ReleaseMouseCapture();
            }
            if (this._stylusDone)
            {
                if (this.SliderThumb.IsStylusCaptured)
                    this.SliderThumb.ReleaseStylusCapture();
            }
            this._mouseDone = false;
            this._stylusDone = false;
            this.Value = 0.0;
        }

        public void UpdateCacheWidth()
        {
            if (double.IsNaN(this.SliderHost.ActualWidth))
            {
                return;
            }
            // The fill covers the same fraction of the host as the value, so 0.25 on a 200-wide
            // host gives a width of 50.
            var w = this.Value * this.SliderHost.ActualWidth;
            if (w > this.SliderHost.ActualWidth)
            {
                w = this.SliderHost.ActualWidth;
            }
            this.SetCacheWidth(w);
        }

        private void SetCacheWidth(double width)
        {
            this.CacheGrid.Width = width;
        }

        /// <summary>
        /// Reapplies position and fill on each layout pass so they follow size changes, since
        /// ActualWidth is 0 until the host has been laid out.
        /// </summary>
        private void SliderHost_OnLayoutUpdated(object sender, EventArgs e)
        {
            this.SetSliderThumbX(this._value);
            this.UpdateCacheWidth();
        }

        private void SetSliderThumbX(double value)
        {
            try
            {
                if (double.IsNaN(this.SliderHost.ActualWidth) || double.IsNaN(this.SliderThumb.Width))
                {
                    return;
                }

                // The thumb travels over the host width minus its own width so it stays inside the
                // host: host 200, thumb 20, value 0.5 gives a margin of 90.
                var w = value * (this.SliderHost.ActualWidth - this.SliderThumb.Width);
                this.SliderThumb.Margin = new Thickness(w, 0, 0, 0);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Takes a proposed thumb left margin and maps it to a value, pinning anything left of 0 to
        /// 0 and anything past the travel width to 1. Host 200 and thumb 20 give a travel of 180,
        /// so x = 45 yields 0.25.
        /// </summary>
        private void CalcXChanged(double x)
        {
            double value;
            var w = this.SliderHost.ActualWidth - this.SliderThumb.Width;
            if (x < 0)
            {
                value = 0;
            }
            else if (x > w)
            {
                value = 1;
            }
            else
            {
                value = x / w;
            }
            // Changes of 0.001 or less are dropped, so small jitters raise no event. ValueChange
            // fires before _value is stored, so a handler reading Value still sees the old value.
            if (Math.Abs(this.Value - value) > 0.001)
            {
                this.OnValueChange(value);
                this._value = value;
                this.UpdateCacheWidth();
                this.SetSliderThumbX(value);
            }

        }



        /// <summary>
        /// Centres the thumb on the click point, with clicks within half a thumb of either end
        /// pinned to that end. Host 200 and thumb 20: a click at 110 gives x = 100, and the value
        /// is 100 / 180, about 0.556.
        /// </summary>
        private void SliderHost_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var x = e.GetPosition(this.SliderHost).X;

            if (x < this.SliderThumb.Width / 2.0)
            {
                x = 0;
            }
            if (x > this.SliderHost.ActualWidth - this.SliderThumb.Width / 2.0)
            {
                x = this.SliderHost.ActualWidth - this.SliderThumb.Width / 2.0;
            }
            x = x - this.SliderThumb.Width / 2.0;
            this.CalcXChanged(x);


        }

        private void SliderThumb_OnMouseEnter(object sender, MouseEventArgs e)
        {

        }


        private void SliderThumb_OnMouseLeave(object sender, MouseEventArgs e)
        {
        }

        #region Mouse

        private void SliderThumb_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it bubbling further up the tree. A press is ignored
            // while a stylus drag is active.
            e.Handled = true;
            if (this._stylusDone)
            {
                return;
            }
            this._mouseDone = true;
            this.Press(e.GetPosition(this.SliderHost));
            // Capture keeps move and up events arriving even when the pointer leaves the thumb.
            this.SliderThumb.CaptureMouse();
        }

        private void SliderThumb_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!this._mouseDone)
            {
                return;
            }
            this.PressMove(e.GetPosition(this.SliderHost));
        }

        private void SliderThumb_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!this._mouseDone)
            {
                return;
            }
            this._mouseDone = false;
            if (this.SliderThumb.IsMouseCaptured)
                this.SliderThumb.ReleaseMouseCapture();
            // The release position is applied as a last move before the drag is reported complete.
            this.Pop(e.GetPosition(this.SliderHost));
        }
        #endregion
        #region Pen

        private void SliderThumb_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            // Mirrors the mouse path but also records which stylus device owns the drag.
            if (this._mouseDone)
            {
                return;
            }
            this._stylusDone = true;
            this._currentDeviceId = e.StylusDevice.Id;
            this.Press(e.GetPosition(this.SliderHost));
            this.SliderThumb.CaptureStylus();
        }

        private void SliderThumb_OnStylusMove(object sender, StylusEventArgs e)
        {
            if (!this._stylusDone)
            {
                return;
            }
            if (this._currentDeviceId != e.StylusDevice.Id)
            {
                return;
            }
            this.PressMove(e.GetPosition(this.SliderHost));
        }

        private void SliderThumb_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!this._stylusDone)
            {
                return;
            }
            if (this._currentDeviceId != e.StylusDevice.Id)
            {
                return;
            }
            this._stylusDone = false;
            if (this.SliderThumb.IsStylusCaptured)
                this.SliderThumb.ReleaseStylusCapture();
            this.Pop(e.GetPosition(this.SliderHost));
        }
        #endregion



        #region Common

        private void Press(Point pt)
        {
            this._pressedX = pt.X;
            this._pressedThumbX = this.SliderThumb.Margin.Left;
            this.OnDragThumbStarted();

        }
        /// <summary>
        /// The new margin is the starting margin plus the pointer's displacement, so the grab
        /// offset inside the thumb is kept: pressed at 60 with margin 50, then moved to 90, gives a
        /// margin of 80.
        /// </summary>
        private void PressMove(Point pt)
        {
            var ptX = pt.X;
            var margin = ptX - this._pressedX;
            var thumbX = this._pressedThumbX;
            var changeX = thumbX + margin;
            this.CalcXChanged(changeX);
        }
        private void Pop(Point pt)
        {
            this.PressMove(pt);
            this.OnDragThumbCompleted();
        }
        #endregion
    }
}
