/*
 * Shows a picture scaled to fit a fixed view area, lets the user drag and resize a crop rectangle
 * over it with mouse or stylus, and reports the cropped bitmap through CropResult. SetPicture must
 * run first: it fixes the scale factor, sizes the canvas and starts the crop rectangle at the full
 * picture. Dragging the crop box moves the rectangle, and dragging the stretch handle moves its
 * right and bottom edges. Both drags build a candidate from the committed _cropRect plus the
 * pointer offset, redraw the masks on each move, and commit only on release. OnOk maps the
 * committed rectangle back to source pixels by the scale.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Views.Common.Whiteboard;

namespace VeldaRel.Component.Cutter
{
    public partial class PictureCutter
    {
        public PictureCutter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Throws for a null image. Sets the canvas to the scaled size, so every later rectangle is
        /// in canvas units rather than source pixels, and resets the crop rectangle to cover the
        /// whole picture.
        /// </summary>
        public void SetPicture(BitmapImage image)
        {
            if (image == null)
            {
                throw new Exception("图片为null");
            }
            _bitmapImage = image;
            _witdh = _bitmapImage.PixelWidth;
            _height = _bitmapImage.PixelHeight;
            _scale = CountScale(_witdh, _height);
            _witdh = _witdh / _scale;
            _height = _height / _scale;
            BoardCanvas.Width = _witdh;
            BoardCanvas.Height = _height;
            BoardImage.ImageSource = _bitmapImage;
            _cropRect = new Rect(0, 0, _witdh, _height);
            UpdateMarkLayout(_cropRect);
        }

        /// <summary>
        /// Returns the factor that source pixels are divided by for display, from the larger of the
        /// width and height ratios to the 1140x630 view. Above 1 the picture shrinks to fit:
        /// 2280x630 gives ratios 2 and 1, so a factor of 2 and a 1140x315 canvas. Between 0.2 and 1
        /// it is shown at natural size. Below 0.2 it is enlarged until its larger ratio reaches
        /// 0.2: 114x63 gives 0.1, ratio 2, factor 0.5 and a 228x126 canvas.
        /// </summary>
        private double CountScale(double width, double height)
        {
            double scaleWidth = width / ViewWidth;
            double scaleHeight = height / ViewHeight;
            double maxScaleSize = Math.Max(scaleWidth, scaleHeight);
            if (maxScaleSize > 1)
            {
                // The picture is larger than the view, so the ratio itself is the shrink factor.
                ;
            }
            else if (maxScaleSize < MinScale)
            {
                double ratio = MinScale / maxScaleSize;
                maxScaleSize = 1 / ratio;
            }
            else
            {
                maxScaleSize = 1;
            }
            return maxScaleSize;
        }

        /// <summary>
        /// Positions the crop box and four dimming masks around rect, in canvas units. The box sits
        /// 2 units outside the rectangle on every side, hence the -2 offsets and the +4 sizes. The
        /// left and right masks span the full height, while the top and bottom masks span only the
        /// rectangle's width, so the four never overlap. Only the visuals change; _cropRect is left
        /// as it is.
        /// </summary>
        private void UpdateMarkLayout(Rect rect)
        {
            Canvas.SetLeft(CropBox, rect.Left - 2);
            Canvas.SetTop(CropBox, rect.Top - 2);
            CropBox.Width = rect.Width + 4;
            CropBox.Height = rect.Height + 4;

            Canvas.SetLeft(LeftMask, 0);
            Canvas.SetTop(LeftMask, 0);
            LeftMask.Width = rect.Left;
            LeftMask.Height = _height;

            Canvas.SetLeft(TopMask, rect.Left);
            Canvas.SetTop(TopMask, 0);
            TopMask.Width = rect.Width;
            TopMask.Height = rect.Top;

            Canvas.SetLeft(RightMask, rect.Right);
            Canvas.SetTop(RightMask, 0);
            RightMask.Width = _witdh - rect.Right;
            RightMask.Height = _height;

            Canvas.SetLeft(BottomMask, rect.Left);
            Canvas.SetTop(BottomMask, rect.Bottom);
            BottomMask.Width = rect.Width;
            BottomMask.Height = _height - rect.Bottom;
        }

        /// <summary>
        /// _scale is the source-pixels-per-canvas-unit factor from CountScale; _witdh and _height
        /// hold the canvas size after scaling, not the source size.
        /// </summary>
        private double _scale = 1;
        private double _witdh = 1;
        private double _height = 1;
        private const double BorderThicknessWidth = 2;

        /// <summary>
        /// Smallest crop size a stretch allows, in canvas units; the canvas bound still wins when
        /// the rectangle sits near the right or bottom edge.
        /// </summary>
        public const double MinImageWidth = 40;
        public const double MinImageHeight = 40;
        private BitmapImage _bitmapImage;
        /// <summary>
        /// Used by CountScale: the view area the picture is fitted to, and the smallest ratio to
        /// that area up to which a small picture is enlarged.
        /// </summary>
        private const double MinScale = 0.2;
        private const double ViewWidth = 1140;
        private const double ViewHeight = 630;
        /// <summary>
        /// Committed crop rectangle in canvas units; drags read it as their base and replace it
        /// only when they end.
        /// </summary>
        private Rect _cropRect;

        /// <summary>
        /// The flags keep a mouse drag and a stylus drag on the crop box from running together.
        /// _currentDeviceId ties a stylus drag to one stylus, and _selectMoved, when set, lets the
        /// next stylus move adopt its own device as the tracked one.
        /// </summary>
        private bool _selectMoved;
        private bool _isMoveMouseDone;
        private bool _isMoveStylusDone;
        private int _currentDeviceId;
        private Point _moveStartPt;

        /// <summary>
        /// Reads the pointer position relative to BoardCanvas, the coordinate space of _cropRect.
        /// The args must match the given type; an unmatched type gives (0,0).
        /// </summary>
        private Point GetPosition(PointType type, InputEventArgs e)
        {
            Point pt = new Point();
            switch (type)
            {
                case PointType.Mouse:
                    pt = (e as MouseEventArgs).GetPosition(BoardCanvas);
                    break;
                case PointType.Touch:
                    pt = (e as TouchEventArgs).GetTouchPoint(BoardCanvas).Position;
                    break;
                case PointType.Stylus:
                    pt = (e as StylusEventArgs).GetPosition(BoardCanvas);
                    break;
            }
            return pt;
        }

        public event CropResultEventHandler CropResult;

        /// <summary>
        /// The handler is copied to a local before the null check, so a listener removed on another
        /// thread between the check and the call can't leave a null to invoke.
        /// </summary>
        protected virtual void OnCropResult(bool success, BitmapImage image)
        {
            CropResultEventHandler handler = CropResult; if (handler != null) handler(success, image);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            OnCropResult(false, null);
        }

        /// <summary>
        /// Multiplies the committed canvas rectangle by the scale to get source pixels, then
        /// truncates each value to int. With scale 2, a rectangle at left 10.6 with width 100 crops
        /// from pixel 21 with width 200. The control hides itself before raising CropResult.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            double left = _cropRect.Left * _scale;
            double top = _cropRect.Top * _scale;
            double width = _cropRect.Width * _scale;
            double height = _cropRect.Height * _scale;
            CroppedBitmap cropped = new CroppedBitmap(_bitmapImage,
                new Int32Rect((int)left, (int)top, (int)width, (int)height));
            BitmapImage bitmap = BitmapImageConvertFunc.BitmapSourceToBitmapImage(cropped);
            Visibility = Visibility.Collapsed;
            OnCropResult(true, bitmap);
        }

        /// <summary>
        /// The event is marked handled even when it is ignored. A running stylus drag blocks a
        /// mouse drag, and capturing the mouse on CropBorder keeps move and up events coming after
        /// the pointer leaves it.
        /// </summary>
        private void CropBox_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (_isMoveStylusDone)
            {
                return;
            }
            _isMoveMouseDone = true;
            CropBorder.CaptureMouse();
            OnBeginMove(PointType.Mouse, e);
        }

        private void CropBox_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isMoveMouseDone) return;

            OnMoving(PointType.Mouse, e);
        }

        /// <summary>
        /// Capture is dropped first, then the final position is committed through OnEndMove.
        /// </summary>
        private void CropBox_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isMoveMouseDone) return;

            _isMoveMouseDone = false;
            if (CropBorder.IsMouseCaptured) CropBorder.ReleaseMouseCapture();
            OnEndMove(PointType.Mouse, e);
        }

        /// <summary>
        /// A second stylus down while a stylus drag runs is ignored, so the first stylus keeps
        /// control of the drag.
        /// </summary>
        private void CropBox_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            if (_isMoveMouseDone)
            {
                return;
            }
            if (!_isMoveStylusDone)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _isMoveStylusDone = true;
                CropBorder.CaptureStylus();
                OnBeginMove(PointType.Stylus, e);
                _selectMoved = false;
            }
        }

        /// <summary>
        /// Moves from any stylus other than the tracked one are dropped.
        /// </summary>
        private void CropBox_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isMoveStylusDone) return;

            if (_selectMoved)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _selectMoved = false;
            }
            if (_currentDeviceId != e.StylusDevice.Id) return;

            OnMoving(PointType.Stylus, e);
        }

        /// <summary>
        /// Only the tracked stylus can end the drag.
        /// </summary>
        private void CropBox_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isMoveStylusDone) return;

            if (_currentDeviceId != e.StylusDevice.Id) return;

            _isMoveStylusDone = false;
            if (CropBorder.IsStylusCaptured) CropBorder.ReleaseStylusCapture();
            OnEndMove(PointType.Stylus, e);
        }


        protected virtual void OnBeginMove(PointType type, InputEventArgs e)
        {
            _moveStartPt = GetPosition(type, e);
        }

        /// <summary>
        /// Redraws at the candidate position without storing it. Each candidate is built from the
        /// unchanged _cropRect plus the total offset since the press, so successive moves don't add
        /// up.
        /// </summary>
        protected virtual void OnMoving(PointType type, InputEventArgs e)
        {
            Rect rect = ChangeMovePos(type, e);
            UpdateMarkLayout(rect);
        }

        /// <summary>
        /// Recomputes the position from the release point and stores it as the base for the next
        /// drag.
        /// </summary>
        protected virtual void OnEndMove(PointType type, InputEventArgs e)
        {
            Rect rect = ChangeMovePos(type, e);
            UpdateMarkLayout(rect);
            _cropRect = rect;
        }

        private Rect ChangeMovePos(PointType type, InputEventArgs e)
        {
            Point pt = GetPosition(type, e);
            double offsetX = pt.X - _moveStartPt.X;
            double offsetY = pt.Y - _moveStartPt.Y;
            return GetValidMovePos(_cropRect, offsetX, offsetY);
        }

        /// <summary>
        /// Shifts the rectangle by the offset and clamps it inside the canvas without changing its
        /// size. The near-edge checks run first, then the far-edge ones. Example: canvas 500 wide,
        /// width 200, left 280 and offset 50 give 330, which is then cut back to 300 so the right
        /// edge stays at 500.
        /// </summary>
        private Rect GetValidMovePos(Rect source, double offsetX, double offsetY)
        {
            double left = source.Left + offsetX;
            double top = source.Top + offsetY;
            double width = source.Width;
            double height = source.Height;

            if (left < 0)
            {
                left = 0;
            }
            if (top < 0)
            {
                top = 0;
            }
            if (left + width > _witdh)
            {
                left = _witdh - width;
            }
            if (top + height > _height)
            {
                top = _height - height;
            }
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Same mouse-versus-stylus exclusion as the move flags, for the stretch handle; a stretch
        /// tracks no stylus device id.
        /// </summary>
        private bool _isStretchMouseDone;
        private bool _isStretchStylusDone;
        private Point _stretchStartPt;

        private void StretchImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (_isStretchStylusDone)
            {
                return;
            }
            _isStretchMouseDone = true;
            StretchImage.CaptureMouse();
            OnBeginStretch(PointType.Mouse, e);
        }

        private void StretchImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchMouseDone) return;

            OnStretching(PointType.Mouse, e);
        }

        private void StretchImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isStretchMouseDone) return;

            _isStretchMouseDone = false;
            if (StretchImage.IsMouseCaptured) StretchImage.ReleaseMouseCapture();
            OnEndStretch(PointType.Mouse, e);
        }

        /// <summary>
        /// Unlike the crop box, a further stylus down during a stylus stretch restarts the stretch
        /// from the new point.
        /// </summary>
        private void StretchImage_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            if (_isStretchMouseDone)
            {
                return;
            }
            _isStretchStylusDone = true;
            StretchImage.CaptureStylus();
            OnBeginStretch(PointType.Stylus, e);
        }

        private void StretchImage_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchStylusDone) return;

            OnStretching(PointType.Stylus, e);
        }

        private void StretchImage_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isStretchStylusDone) return;

            _isStretchStylusDone = false;
            if (StretchImage.IsStylusCaptured) StretchImage.ReleaseStylusCapture();
            OnEndStretch(PointType.Stylus, e);
        }

        protected virtual void OnBeginStretch(PointType type, InputEventArgs e)
        {
            _stretchStartPt = GetPosition(type, e);
        }

        protected virtual void OnStretching(PointType type, InputEventArgs e)
        {
            Rect rect = ChangeStretchPos(type, e);
            UpdateMarkLayout(rect);
        }

        private Rect ChangeStretchPos(PointType type, InputEventArgs e)
        {
            Point pt = GetPosition(type, e);
            double offsetX = pt.X - _stretchStartPt.X;
            double offsetY = pt.Y - _stretchStartPt.Y;
            return GetValidStretchPos(_cropRect, offsetX, offsetY);
        }

        /// <summary>
        /// Keeps the top-left corner fixed and grows width and height by the offset. Each size is
        /// first raised to 40 and then cut to the canvas edge, so the edge wins: with canvas width
        /// 500 and left 480, width ends at 20. A width of 100 with offset -80 gives 20, which is
        /// raised to 40.
        /// </summary>
        private Rect GetValidStretchPos(Rect source, double offsetX, double offsetY)
        {
            double left = source.Left;
            double top = source.Top;
            double width = source.Width + offsetX;
            double height = source.Height + offsetY;
            if (width < MinImageWidth)
            {
                width = MinImageWidth;
            }
            if (height < MinImageHeight)
            {
                height = MinImageHeight;
            }
            if (left + width > _witdh)
            {
                width = _witdh - left;
            }
            if (top + height > _height)
            {
                height = _height - top;
            }
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// Commits like OnEndMove, so the next move or stretch starts from the stretched rectangle.
        /// </summary>
        protected virtual void OnEndStretch(PointType type, InputEventArgs e)
        {
            Rect rect = ChangeStretchPos(type, e);
            UpdateMarkLayout(rect);
            _cropRect = rect;
        }
    }
}
