/*
 * Full-view image viewer that zooms with a slider or a pinch, pans with a touch drag or a mouse
 * drag, and closes when a short, nearly motionless press is detected. All zoom and pan state lives
 * in LookImage's MatrixTransform, with _scale mirroring the zoom factor within 1 to 3 and the
 * slider mirroring _scale. Mouse input runs through BeginMove, OnMoving and EndMove. Stylus input
 * only records the press so it can be checked for a click on release. Either kind of click calls
 * Reset and then raises GoBack.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Annotations;
using VeldaRel.Common.Const;
using VeldaRel.Utils.Converter;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.Views.Common.Whiteboard;

using Point = System.Windows.Point;

namespace VeldaRel.Component.PictureLooker
{
    public partial class PictureWatcher
    {
        /// <summary>
        /// Current zoom factor, kept from 1 to 3; slider value v maps to 2v + 1.
        /// </summary>
        private double _scale = 1;
        /// <summary>
        /// Set while a pinch writes the slider, so the slider handler does not rebuild the matrix
        /// and discard the pinch's translation.
        /// </summary>
        private bool _manual;
        /// <summary>
        /// Pointer position at press and latest move, both in LookImage's local coordinates.
        /// </summary>
        private Point _pressedPoint;
        private Point _movePoint;
        /// <summary>
        /// Mark an active stylus press or mouse press, so a stylus press suppresses mouse handling.
        /// </summary>
        private bool _stylusDone;
        private bool _mouseDone;
        /// <summary>
        /// Raw press position in TouchPad coordinates, before clamping, used only for click
        /// detection.
        /// </summary>
        private Point _downPt;
        /// <summary>
        /// Id of the stylus being tracked; 0 means none.
        /// </summary>
        private int _currentDeviceId;
        private int _pressTime;

        public PictureWatcher()
        {
            InitializeComponent();
        }

        public void SetPicture(BitmapImage image)
        {
            // Bindings left by the URL overload must be removed first, or a later ImageTask update
            // would overwrite the image and the overlay set here.
            BindingOperations.ClearBinding(LookImage, Image.SourceProperty);
            BindingOperations.ClearBinding(WaitingGrid, UIElement.VisibilityProperty);

            WaitingGrid.Visibility = Visibility.Hidden;

            Reset();
            LookImage.Source = image;
        }
        public void SetPicture(string url)
        {
            var imageTask = new ImageTask()
            {
                ImgUrl = url,
                Type = ThumbnailType.Answer
            };

            // Both bindings watch the same ImageTask.Image, so the image appears and the waiting
            // overlay's visibility flips together when loading finishes.
            var binding = new Binding
            {
                Source = imageTask,
                Path = new PropertyPath("Image"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(LookImage, Image.SourceProperty, binding);

            var binding2 = new Binding
            {
                Source = imageTask,
                Path = new PropertyPath("Image"),
                Mode = BindingMode.OneWay,
                Converter = new BitmapImageToReversalVisibilityConverter(),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            BindingOperations.SetBinding(WaitingGrid, UIElement.VisibilityProperty, binding2);

            // Loading starts only after the bindings exist, so an immediate result is still picked
            // up.
            ImageLoader.LoadImage(imageTask);
        }

        /// <summary>
        /// Every use assumes RenderTransform is a MatrixTransform; any other transform makes these
        /// casts throw.
        /// </summary>
        private void Reset()
        {
            _scale = 1;
            ScaleSlider.Value = 0;
            ((MatrixTransform)LookImage.RenderTransform).Matrix = new Matrix();
        }

        #region INotifyPropertyChanged成员

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so a concurrent unsubscribe cannot null it
            // between the check and the call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        public event VeldaRel.Views.Student.MyClass.GoBackEventHandle GoBack;
        protected virtual void OnGoBack()
        {
            var handler = GoBack;
            if (handler != null) handler();
        }
        private void OnClose(object sender, RoutedEventArgs e)
        {
            Reset();
            OnGoBack();
        }
        private void ScaleSlider_OnValueChange(double value)
        {
            // Skipped while a pinch is updating the slider, because the pinch has already applied
            // its own scale.
            if (_manual)
                return;
            // For example, 0 gives 1×, 0.5 gives 2× and 1 gives 3×.
            _scale = (value / 1.0) * 2 + 1;

            // A fresh identity matrix drops any pan, so the transform of the center point is the
            // center itself and the zoom happens about the image's middle.
            var matrix = new Matrix();

            var point = new Point(LookImage.ActualWidth / 2, LookImage.ActualHeight / 2);
            point = matrix.Transform(point);

            matrix.ScaleAt(_scale, _scale, point.X, point.Y);
            ((MatrixTransform)LookImage.RenderTransform).Matrix = matrix;
        }
        private void TouchPad_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Reporting deltas relative to TouchPad with only translate and scale modes means
            // rotation gestures are ignored.
            e.ManipulationContainer = TouchPad;
            e.Mode = ManipulationModes.TranslateX | ManipulationModes.TranslateY | ManipulationModes.Scale;
            e.Handled = true;
        }

        private void TouchPad_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            var element = (FrameworkElement)e.Source;
            var matrix = ((MatrixTransform)element.RenderTransform).Matrix;
            var deltaManipulation = e.DeltaManipulation;

            var point = new Point(element.ActualWidth / 2, element.ActualHeight / 2);
            point = matrix.Transform(point);

            // Only the X scale factor is checked. For example, with _scale at 2.8 and a delta of
            // 1.1 the result is 3.08, so the zoom is rejected but the translation below still
            // applies.
            var scale = _scale * deltaManipulation.Scale.X;
            if (scale <= 3 && scale >= 1)
            {
                matrix.ScaleAt(deltaManipulation.Scale.X, deltaManipulation.Scale.Y, point.X, point.Y);
                _manual = true;
                _scale = scale;
                SetSliderValue(scale);
                _manual = false;
            }

            matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);

            ((MatrixTransform)element.RenderTransform).Matrix = matrix;

            e.Handled = true;
        }

        private void TouchPad_OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
        }
        private void SetSliderValue(double scale)
        {
            // Inverse of the slider mapping: 3× gives 1 and 1× gives 0.
            ScaleSlider.Value = (scale - 1) / 2;
        }


        #region 鼠标触摸笔点击

        /// <summary>
        /// Clamps to a band SiteConst.Inset wide inside TouchPad's edges, so a drag that leaves the
        /// pad pans no further than the band.
        /// </summary>
        private Point GetValidPoint(Point pt)
        {
            var width = TouchPad.ActualWidth;
            var height = TouchPad.ActualHeight;

            if (pt.X < SiteConst.Inset)
            {
                pt.X = SiteConst.Inset;
            }
            if (pt.X > width - SiteConst.Inset)
            {
                pt.X = width - SiteConst.Inset;
            }
            if (pt.Y < SiteConst.Inset)
            {
                pt.Y = SiteConst.Inset;
            }
            if (pt.Y > height - SiteConst.Inset)
            {
                pt.Y = height - SiteConst.Inset;
            }

            return pt;
        }

        private void LookImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF also promotes stylus input to mouse events, so a press already tracked as a
            // stylus press is not handled a second time as a mouse press.
            if (_stylusDone)
                return;

            _mouseDone = true;

            // Capture keeps the move and up events coming even when the pointer leaves the image.
            LookImage.CaptureMouse();
            BeginMove(PointType.Mouse, e);
        }

        private void LookImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_mouseDone)
            {
                OnMoving(PointType.Mouse, e);
            }
        }

        private void LookImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_mouseDone)
            {
                if (LookImage.IsMouseCaptured)
                    LookImage.ReleaseMouseCapture();
            }
            if (!_mouseDone)
                return;
            _mouseDone = false;
            EndMove(PointType.Mouse, e);
        }

        private void LookImage_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            // Only the first stylus is tracked, and other devices are ignored until it lifts.
            if (_currentDeviceId == 0)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _pressTime = e.Timestamp;
                _downPt = GetPosition(PointType.Stylus, e);
                _stylusDone = true;
            }
        }

        private void LookImage_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_stylusDone)
                return;

            if (_currentDeviceId != e.StylusDevice.Id)
                return;

            _currentDeviceId = 0;
            _stylusDone = false;

            if (IsUserClickGoBack(_pressTime, e.Timestamp, _downPt, GetPosition(PointType.Stylus, e)))
            {
                Reset();
                OnGoBack();
            }
        }

        /// <summary>
        /// A click requires both the time gap and each axis offset to be strictly below their
        /// thresholds, and the time gap is taken as an absolute value.
        /// </summary>
        private bool IsUserClickGoBack(int startTime, int endTime, Point startPoint, Point endPoint)
        {
            var isClickGo = false;

            if (Math.Abs(endTime - startTime) < SiteConst.ContinuingInterval)
            {
                if (Math.Abs(startPoint.X - endPoint.X) < SiteConst.ContinuingDistance
                   && Math.Abs(startPoint.Y - endPoint.Y) < SiteConst.ContinuingDistance)
                {
                    isClickGo = true;
                }
            }

            return isClickGo;
        }

        //开始移动
        private void BeginMove(PointType type, InputEventArgs e)
        {
            _pressTime = e.Timestamp;

            Cursor = Cursors.Hand;

            var point = GetPosition(type, e);
            _downPt = point;
            point = GetValidPoint(point);

            // Both points start equal, so the first move translates by the drift away from the
            // spot that was grabbed.
            _movePoint = _pressedPoint = TouchPad.TranslatePoint(point, LookImage);
        }

        //正在移动
        private void OnMoving(PointType type, InputEventArgs e)
        {
            var position = GetPosition(type, e);
            position = GetValidPoint(position);

            _movePoint = TouchPad.TranslatePoint(position, LookImage);
            var matrix = ((MatrixTransform)LookImage.RenderTransform).Matrix;

            // _pressedPoint is in image-local coordinates and the image moves with each
            // translation, so this difference is the pointer's remaining offset from the grabbed
            // spot, and each move pulls that spot back toward the pointer.
            matrix.Translate(_movePoint.X - _pressedPoint.X, _movePoint.Y - _pressedPoint.Y);

            ((MatrixTransform)LookImage.RenderTransform).Matrix = matrix;
        }

        //结束移动
        private void EndMove(PointType type, InputEventArgs e)
        {
            Cursor = Cursors.Arrow;

            if (IsUserClickGoBack(_pressTime, e.Timestamp, _downPt, GetPosition(PointType.Mouse, e)))
            {
                Reset();
                OnGoBack();
            }
        }

        //获取当前坐标
        private Point GetPosition(PointType type, InputEventArgs e)
        {
            // Any type outside the switch returns (0, 0). Each case casts the event arguments, so
            // a type that does not match the event throws.
            Point point = new Point();

            switch (type)
            {
                case VeldaRel.Views.Common.Whiteboard.PointType.Mouse:

                    var eventA = (MouseEventArgs)e;
                    point = eventA.GetPosition(TouchPad);

                    break;
                case VeldaRel.Views.Common.Whiteboard.PointType.Touch:

                    var eventB = (TouchEventArgs)e;
                    point = eventB.GetTouchPoint(TouchPad).Position;

                    break;
                case VeldaRel.Views.Common.Whiteboard.PointType.Stylus:

                    var eventC = (StylusEventArgs)e;
                    point = eventC.GetPosition(TouchPad);

                    break;
            }
            return point;
        }
        #endregion
    }
}
