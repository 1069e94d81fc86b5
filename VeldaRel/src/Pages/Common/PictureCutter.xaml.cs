/*
 * Lets the user pick a rectangle of a bitmap and hands back the cropped image through the
 * CropResult event. SetPicture fits the image into a 1140 by 630 display area, or enlarges a very
 * small one, keeps the pixel-per-display ratio in _scale, and starts with the crop covering the
 * whole image. Dragging the crop border moves the rectangle and dragging the stretch handle
 * resizes it, by mouse or stylus, with the two devices excluding each other. Both preview on every
 * move from the committed _cropRect and commit it only on release; UpdateMarkLayout redraws the
 * border and masks, and OnOk maps _cropRect back to pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Common;
using VeldaRel.Pages.Whiteboard;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// 图片剪裁承载容器
    /// </summary>
    public partial class PictureCutter
    {
        #region private field

        private const int Inset = 0;                           //Mark默认inset
        private const double BorderThicknessWidth = 2;         //边框宽度
        public const double MinImageWidth = 40;                //图片的最小宽度
        public const double MinImageHeight = 40;               //图片的最小高度

        private BitmapImage _bitmapImage;                      //图片
        private Rect _cropRect;                                //裁剪区域

        /// <summary>
        /// Pixel units per display unit: 1 when shown at pixel size, above 1 when shrunk, below 1
        /// when enlarged; OnOk multiplies by it to get back to pixels.
        /// </summary>
        private double _scale = 1;                             //比例
        /// <summary>
        /// Display size after SetPicture's scaling, not the pixel size; every clamp and mask uses
        /// these.
        /// </summary>
        private double _witdh = 1;                             //图片宽度
        private double _height = 1;                            //图片高度

        private bool _selectMoved;                             //是否被移动鼠标和钢笔的选择

        private bool _isMoveMouseDone;                         //是否移动鼠标完成
        private bool _isMoveStylusDone;                        //是否移动笔完成
        /// <summary>
        /// Stylus that started the current move; moves and ups from other styluses are ignored.
        /// </summary>
        private int _currentDeviceId;                          //当前设备Id
        /// <summary>
        /// Pointer position at the start of a move; every move offset is measured from here, not
        /// from the previous move.
        /// </summary>
        private Point _moveStartPt;                            //移动操作

        private bool _isStretchMouseDone;                      //是否拉伸鼠标完成
        private bool _isStretchStylusDone;                     //是否拉伸笔完成
        private Point _stretchStartPt;                         //拉伸操作
        #endregion

        #region 构造
        /// <summary>
        /// 构造函数
        /// </summary>
        public PictureCutter()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Throws on null. Example: a 2280 by 1260 image gives scalew 2 and scaleh 2, so _scale is
        /// 2 and it is shown at 1140 by 630.
        /// </summary>
        public void SetPicture(BitmapImage image)
        {
            if (null == image)
            {
                throw new Exception("图片为null"); 
            }
            _bitmapImage = image;
            _witdh = _bitmapImage.PixelWidth;
            _height = _bitmapImage.PixelHeight;

            var scalew = _witdh / 1140;
            var scaleh = _height / 630;
            _scale = Math.Max(scalew, scaleh);
            if (_scale > 1)
            {
                _witdh = _witdh / _scale;
                _height = _height / _scale;
            }
            else if(_scale<0.05)
            {
                //如果不足可放大
                var resizescale = 0.1/_scale;
                // Enlarge so the larger ratio becomes 0.1: a 40 by 20 image has _scale 40/1140 ≈
                // 0.0351, resizescale ≈ 2.85, display 114 by 57 and _scale ≈ 0.351.
                _witdh = _witdh*resizescale;
                _height = _height*resizescale;
                _scale = 1/resizescale;
            }
            else
            {
                // From 0.05 up to 1 the image is shown at pixel size; a 57 by 31 image gives
                // max(0.05, 0.049) = 0.05 and lands here.
                _scale = 1;
            }

            boardCanvas.Width = _witdh;
            boardCanvas.Height = _height;

            BoardImage.ImageSource = _bitmapImage;
            // The crop starts as the whole displayed image.
            _cropRect = new Rect(0, 0, _witdh, _height);
            UpdateMarkLayout(_cropRect);
        }
        /// <summary>
        /// Lays out the border around rect and four masks covering the rest of the canvas: left and
        /// right masks run the full height, top and bottom only span the crop width between them,
        /// so the masks never overlap.
        /// </summary>
        private void UpdateMarkLayout(Rect rect)
        {
            //剪裁框
            Canvas.SetLeft(cropBox, rect.Left - BorderThicknessWidth);
            Canvas.SetTop(cropBox, rect.Top - BorderThicknessWidth);
            // Width and height grow by two thicknesses, matching the outward shift of left and
            // top, so the border lies just outside rect.
            cropBox.Width = rect.Width + BorderThicknessWidth * 2;
            cropBox.Height = rect.Height + BorderThicknessWidth * 2;

            //左遮罩
            Canvas.SetLeft(leftMask, 0);
            Canvas.SetTop(leftMask, 0);
            leftMask.Width = rect.Left;
            leftMask.Height = _height;

            //上遮罩
            Canvas.SetLeft(topMask, rect.Left);
            Canvas.SetTop(topMask, 0);
            topMask.Width = rect.Width;
            topMask.Height = rect.Top;
            
            //右遮罩
            Canvas.SetLeft(rightMask, rect.Right);
            Canvas.SetTop(rightMask, 0);
            rightMask.Width = _witdh - rect.Right;
            rightMask.Height = _height;

            //下遮罩
            Canvas.SetLeft(bottomMask, rect.Left);
            Canvas.SetTop(bottomMask, rect.Bottom);
            bottomMask.Width = rect.Width;
            bottomMask.Height = _height - rect.Bottom;
        }
        /// <summary>
        /// The event args must match type or the cast throws InvalidCastException; positions are in
        /// canvas display units, and a type not handled here returns (0, 0).
        /// </summary>
        private Point GetPosition(PointType type,InputEventArgs e)
        {
            Point position = default(Point);
            switch (type)
            {
                case PointType.Mouse:
                    position = ((MouseEventArgs) e).GetPosition(boardCanvas);
                    break;
                case PointType.Touch:
                    position = ((TouchEventArgs) e).GetTouchPoint(boardCanvas).Position;
                    break;
                case PointType.Stylus:
                    position = ((StylusEventArgs)e).GetPosition(boardCanvas);
                    break;
            }
            return position;
        }
        /// <summary>
        /// Clamps a point into the canvas's actual size less Inset.
        /// </summary>
        private Point GetValidPoint(Point pt)
        {
            var wx = boardCanvas.ActualWidth;
            var wy = boardCanvas.ActualHeight;
            if (pt.X < 0)
            {
                pt.X = 0;
            }
            if (pt.X > wx - Inset)
            {
                pt.X = wx - Inset;
            }
            if (pt.Y < 0)
            {
                pt.Y = 0;
            }
            if (pt.Y > wy - Inset)
            {
                pt.Y = wy - Inset;
            }
            return pt;
        }
        #endregion

        public event CropResultEventHandler CropResult;

        /// <summary>
        /// The delegate is copied before the null check so an unsubscribe between check and call
        /// cannot lead to invoking null.
        /// </summary>
        protected virtual void OnCropResult(bool success, BitmapImage image)
        {
            CropResultEventHandler handler = CropResult;
            if (handler != null) handler(success, image);
        }
        /// <summary>
        /// Hides the cutter and reports failure with no image.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            OnCropResult(false, null);
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Maps the display-space crop back to pixels; with _scale 2, crop (100, 50, 200, 100)
            // becomes pixel rect (200, 100, 400, 200). The int casts drop fractions.
            var left = (_cropRect.Left) * _scale;
            var top = (_cropRect.Top) * _scale;
            var width = (_cropRect.Width) * _scale;
            var height = (_cropRect.Height) * _scale;

            var tempImage = new CroppedBitmap(_bitmapImage, new Int32Rect((int)left, (int)top, (int)width, (int)height));
            var result = BitmapConverter.BitmapSourceToBitmapImage(tempImage);

            Visibility = Visibility.Collapsed;
            OnCropResult(true, result);
        }

        /// <summary>
        /// Handled stops the press from bubbling on. Mouse capture keeps moves and the release
        /// coming here when the pointer leaves the border; an active stylus move blocks a mouse
        /// move from starting.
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

            if(!_isMoveMouseDone)
            {
                return;
            }
            OnMoving(PointType.Mouse, e);
        }

        /// <summary>
        /// Ends the move only if a mouse move is active, committing the final rect in OnEndMove.
        /// </summary>
        private void CropBox_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isMoveMouseDone)
            {
                return;
            }
            _isMoveMouseDone = false;
            if (CropBorder.IsMouseCaptured) CropBorder.ReleaseMouseCapture();
            OnEndMove(PointType.Mouse, e);
        }

        /// <summary>
        /// Starts a stylus move only when no mouse move or other stylus move is active, remembering
        /// the device so a second stylus cannot take over.
        /// </summary>
        private void CropBox_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            if (_isMoveMouseDone)
            {
                return;
            }

            if (_isMoveStylusDone == false)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _isMoveStylusDone = true;
                CropBorder.CaptureStylus();
                OnBeginMove(PointType.Stylus, e);
                _selectMoved = false;
            }
        }
        private void CropBox_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;

            if(!_isMoveStylusDone)
            {
                return;
            }
            if (_selectMoved)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _selectMoved = false;
            }

            // Moves from any other stylus are ignored.
            if (_currentDeviceId != e.StylusDevice.Id)
                return;
            OnMoving(PointType.Stylus, e);
        }

        private void CropBox_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isMoveStylusDone)
            {
                return;
            }
            // Only the stylus that began the move may end it.
            if (_currentDeviceId != e.StylusDevice.Id)
                return;
            _isMoveStylusDone = false;
            if (CropBorder.IsStylusCaptured) CropBorder.ReleaseStylusCapture();

            OnEndMove(PointType.Stylus, e);
        }

        protected virtual void OnBeginMove(PointType type,InputEventArgs e)
        {
            _moveStartPt = GetPosition(type,e);
        }
        //固定大小来移动框
        protected virtual void OnMoving(PointType type,InputEventArgs e)
        {
            // Preview only: _cropRect is left unchanged so the next offset is again applied to the
            // rect from the start of the move.
            var rect = ChangeMovePos(type,e);
            UpdateMarkLayout(rect);
        }
        //结束移动框
        protected virtual void OnEndMove(PointType type,InputEventArgs e)
        {
            var rect = ChangeMovePos(type,e);
            UpdateMarkLayout(rect);
            // Commit the rect; later moves and stretches start from it.
            _cropRect = rect;
        }
        /// <summary>
        /// 改变移动的位置
        /// </summary>
        private Rect ChangeMovePos(PointType type,InputEventArgs e)
        {
            var endpos = GetPosition(type, e);
            var offsetx = endpos.X - _moveStartPt.X;
            var offsety = endpos.Y - _moveStartPt.Y;
            // The offset is the total drag since the press, applied to the committed rect.
            var tempRect = GetValidMovePos(_cropRect, offsetx,offsety);
            return tempRect;
        }

        /// <summary>
        /// Shifts source by the offset and clamps it inside the display area, keeping its size.
        /// Example: display width 1140, rect x 900 width 200, offset +100 gives x 1000; 1000 + 200
        /// exceeds 1140, so x becomes 940.
        /// </summary>
        private Rect GetValidMovePos(Rect source,double offsetX,double offsetY)
        {
            var x = source.Left + offsetX;
            var y = source.Top + offsetY;
            var width = source.Width;
            var height = source.Height;
            
            if (x < 0)
            {
                x = 0;
            }
            if (y < 0)
            {
                y = 0;
            }
            if (x + width > _witdh)
            {
                x = _witdh - width;
            }
            if (y + height > _height)
            {
                y = _height - height;
            }
            return new Rect(x,y,width,height);
        }

        #region 拉伸处理
        /// <summary>
        /// Same scheme as the move handlers, on the stretch handle with its own flags, so move and
        /// stretch keep separate state.
        /// </summary>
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

            if (!_isStretchMouseDone)
            {
                return;
            }
            OnStretching(PointType.Mouse, e);
        }

        private void StretchImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isStretchMouseDone)
            {
                return;
            }
            _isStretchMouseDone = false;
            if (StretchImage.IsMouseCaptured) StretchImage.ReleaseMouseCapture();
            OnEndStretch(PointType.Mouse, e);
        }

        /// <summary>
        /// Starts a stylus stretch unless a mouse stretch is active.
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

            if (!_isStretchStylusDone)
            {
                return;
            }

            OnStretching(PointType.Stylus, e);
        }

        private void StretchImage_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isStretchStylusDone)
            {
                return;
            }
            _isStretchStylusDone = false;
            if (StretchImage.IsStylusCaptured) StretchImage.ReleaseStylusCapture();
            OnEndStretch(PointType.Stylus, e);
        }
        protected virtual void OnBeginStretch(PointType type,InputEventArgs e)
        {
            _stretchStartPt = GetPosition(type, e);
        }
        //拉伸框
        protected virtual void OnStretching(PointType type, InputEventArgs e)
        {
            // Preview only; _cropRect changes in OnEndStretch.
            var rect = ChangeStretchPos(type, e);
            UpdateMarkLayout(rect);
        }
        /// <summary>
        /// 改变拉伸的位置
        /// </summary>
        private Rect ChangeStretchPos(PointType type, InputEventArgs e)
        {
            var endpos = GetPosition(type, e);
            var offsetx = endpos.X - _stretchStartPt.X;
            var offsety = endpos.Y - _stretchStartPt.Y;
            var tempRect = GetValidStretchPos(_cropRect, offsetx, offsety);
            return tempRect;
        }

        /// <summary>
        /// The top-left corner stays fixed and only the size changes. The 40 minimum is applied
        /// before the edge clamp, so near an edge the rect can end up smaller: at x 1120 on a 1140
        /// wide display the width is at most 20.
        /// </summary>
        private Rect GetValidStretchPos(Rect source, double offsetX, double offsetY)
        {
            var x = source.Left;
            var y = source.Top;
            var width = source.Width + offsetX;
            var height = source.Height + offsetY;
            if (width < MinImageWidth)
            {
                width = MinImageWidth;
            }
            if (height < MinImageHeight)
            {
                height = MinImageHeight;
            }
            if (x + width > _witdh)
            {
                width = _witdh - x;
            }
            if (y + height > _height)
            {
                height = _height - y;
            }
            return new Rect(x, y, width, height);
        }
        //结束拉伸框
        protected virtual void OnEndStretch(PointType type, InputEventArgs e)
        {
            var rect = ChangeStretchPos(type, e);
            UpdateMarkLayout(rect);
            // Commit the stretched rect as the new crop.
            _cropRect = rect;
        }
        #endregion
    }
}
