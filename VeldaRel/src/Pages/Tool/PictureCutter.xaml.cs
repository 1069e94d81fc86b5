/*
 * Lets the user pick a rectangular region of a bitmap and returns it cropped through the
 * CropResult event. SetPicture sizes the canvas to a display copy of the image and records _scale,
 * the factor that turns display units back into pixels. Handlers on the crop box move the region,
 * and handlers on the StretchImage handle resize it, with either mouse or stylus. During a gesture
 * only the masks and border are redrawn, from the committed _cropRect plus the pointer offset, and
 * _cropRect changes only when the gesture ends. OnOk multiplies the region by _scale, crops the
 * original bitmap, hides the control and raises the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VeldaRel.Pages.Whiteboard;

namespace VeldaRel.Pages.Tool
{
    //图片裁切结果
    public delegate void CropResultEventHandler(bool success, BitmapImage image);

    /// <summary>
    /// 图片剪裁
    /// </summary>
    public partial class PictureCutter
    {
        //裁剪框内边距
        private const int Inset = 0;
        //裁剪框边宽度
        private const double BorderThicknessWidth = 2;
        //裁剪框最小宽度
        public const double MinImageWidth = 40;
        //裁剪框最小高度
        public const double MinImageHeight = 40;

        private BitmapImage _bitmapImage;
        private Rect _cropRect;
        /// <summary>
        /// Pixels per display unit, used only when mapping the crop region back to the source
        /// bitmap; it is 1 when the image is shown at its own size.
        /// </summary>
        private double _scale = 1;
        /// <summary>
        /// Display width and height of the image on the canvas, in canvas units; every crop
        /// rectangle and mask is bounded by these, not by the pixel size.
        /// </summary>
        private double _witdh = 1;
        private double _height = 1;

        public PictureCutter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置要剪裁的图片
        /// </summary>
        /// <param name="image"></param>
        public void SetPicture(BitmapImage image)
        {
            // SetPicture must run before any drag or OK, since those handlers read _bitmapImage,
            // _cropRect and the display size that it sets.
            if (image == null)
                throw new System.Exception("图片为null");

            _bitmapImage = image;
            _witdh = _bitmapImage.PixelWidth;
            _height = _bitmapImage.PixelHeight;

            // Each ratio compares the image with a 1140 by 630 area, and the larger one decides
            // the fit; for example, 2280x630 pixels gives 2 and 1, so _scale is 2 and the image is
            // shown at 1140x315.
            var widthScale = _witdh/1140;
            var heightScale = _height/630;
            _scale = System.Math.Max(widthScale, heightScale);
            if (_scale > 1)
            {
                _witdh = _witdh/_scale;
                _height = _height/_scale;
            }
            else if (_scale < 0.05)
            {
                // Very small images are enlarged until their larger ratio reaches 0.1, and _scale
                // becomes the reciprocal of that enlargement; for example, 40x20 gives _scale
                // about 0.0351, _wScale about 2.85, a display of about 114x57 and a final _scale
                // of about 0.351, so 114 display units map back to 40 pixels.
                var _wScale = 0.1/_scale;
                _witdh = _witdh*_wScale;
                _height = _height*_wScale;
                _scale = 1/_wScale;
            }
            else
            {
                // Between 0.05 and 1 the image is shown at pixel size, so display units equal
                // pixels.
                _scale = 1;
            }
            boardCanvas.Width = _witdh;
            boardCanvas.Height = _height;
            BoardImage.ImageSource = _bitmapImage;

            // The crop region starts out covering the whole displayed image.
            _cropRect = new Rect(Inset, Inset, _witdh, _height);
            UpdateMarkLayout(_cropRect);
        }

        /// <summary>
        /// 更新裁切区域布局
        /// </summary>
        /// <param name="cropRect"></param>
        private void UpdateMarkLayout(Rect cropRect)
        {
            // The border is pushed outward by its thickness on each side, so it surrounds the
            // region without covering it; region (10,10,100,50) gives a box at (8,8) sized 104x54.
            Canvas.SetLeft(cropBox, cropRect.Left - BorderThicknessWidth);
            Canvas.SetTop(cropBox, cropRect.Top - BorderThicknessWidth);
            cropBox.Width = cropRect.Width + BorderThicknessWidth*2;
            cropBox.Height = cropRect.Height + BorderThicknessWidth*2;
            
            // Four masks shade everything outside the region: left and right span the full height,
            // while top and bottom span only the region's width between them, so no two masks
            // overlap.
            Canvas.SetLeft(leftMask, 0);
            Canvas.SetTop(leftMask, 0);
            leftMask.Width = cropRect.Left;
            leftMask.Height = _height;

            Canvas.SetLeft(topMask, cropRect.Left);
            Canvas.SetTop(topMask, 0);
            topMask.Width = cropRect.Width;
            topMask.Height = cropRect.Top;

            Canvas.SetLeft(rightMask, cropRect.Right);
            Canvas.SetTop(rightMask, 0);
            rightMask.Width = _witdh - cropRect.Right;
            rightMask.Height = _height;

            Canvas.SetLeft(bottomMask, cropRect.Left);
            Canvas.SetTop(bottomMask, cropRect.Bottom);
            bottomMask.Width = cropRect.Width;
            bottomMask.Height = _height - cropRect.Bottom;
        }

        /// <summary>
        /// 获取当前输入的相对于画板的坐标
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private Point GetPosition(PointType type, InputEventArgs e)
        {
            var currPt = new Point();
            // The type must match the runtime type of e, or the cast throws; a type not listed
            // here leaves the point at (0,0).
            switch (type)
            {
                case PointType.Mouse:
                    {
                        var ea = (MouseEventArgs)e;
                        currPt = ea.GetPosition(boardCanvas);
                        break;
                    }
                case PointType.Touch:
                    {
                        var ea = (TouchEventArgs)e;
                        currPt = ea.GetTouchPoint(boardCanvas).Position;
                        break;
                    }
                case PointType.Stylus:
                    {
                        var ea = (StylusEventArgs)e;
                        currPt = ea.GetPosition(boardCanvas);
                        break;
                    }
            }
            return currPt;
        }

        /// <summary>
        /// 获取有效点(保证坐标点都在画布范围内)
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private Point GetValidPoint(Point pt)
        {
            var width = boardCanvas.ActualWidth;
            var height = boardCanvas.ActualHeight;
            if (pt.X < Inset)
                pt.X = Inset;
            if (pt.X > width - Inset)
                pt.X = width - Inset;
            if (pt.Y < Inset)
                pt.Y = Inset;
            if (pt.Y > height - Inset)
                pt.Y = height - Inset;
            return pt;
        }

        #region 将变化后的图片进行保存

        /// <summary>
        /// 事件：裁剪结果返回
        /// </summary>
        public event CropResultEventHandler CropResult;

        /// <summary>
        /// 裁剪结果返回
        /// </summary>
        protected virtual void OnCropResult(bool success, BitmapImage image)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a call on null.
            var handle = CropResult;
            if (handle != null)
            {
                handle(success, image);
            }
        }

        #endregion

        //取消编辑
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            OnCropResult(false, null);
        }

        //确认裁剪
        private void OnOk(object sender, RoutedEventArgs e)
        {
            // The region is held in display units, and multiplying by _scale maps it to source
            // pixels; for example, (10.6,0,100,50) with _scale 2 gives (21.2,0,200,100), which the
            // int casts below truncate to (21,0,200,100).
            var left = _cropRect.Left*_scale;
            var top = _cropRect.Top*_scale;
            var width = _cropRect.Width*_scale;
            var height = _cropRect.Height*_scale;
            //进行图片裁剪
            var croppedBitmap = new CroppedBitmap(_bitmapImage, new Int32Rect((int)left, (int)top, (int)width, (int)height));
            var bitmapImage = Common.BitmapConverter.BitmapSourceToBitmapImage(croppedBitmap);

            Visibility = Visibility.Hidden;
            OnCropResult(true, bitmapImage);
        }

        #region 鼠标（整体）移动

        // Using a mouse to move a Shape.
        private bool _isMoveMouseDone;

        //响应左键按下
        private void CropBox_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; //使用 事件处理 隔离冒泡机制
            // A drag already running with the stylus blocks a mouse drag, so the two inputs cannot
            // move the box at the same time.
            if (_isMoveStylusDone) return;
            _isMoveMouseDone = true;
            // Capturing the mouse keeps move and up events coming to the box after the pointer
            // leaves it during a fast drag.
            CropBorder.CaptureMouse();

            //响应事件
            OnBeginMove(PointType.Mouse, e);
        }

        //响应移动
        private void CropBox_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true; //使用 事件处理 隔离冒泡机制
            if (!_isMoveMouseDone) return;

            //响应事件
            OnMoving(PointType.Mouse, e);
        }

        //响应左键释放
        private void CropBox_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // An up event with no matching down is ignored, so no capture release or commit
            // happens.
            if (!_isMoveMouseDone) return;
            _isMoveMouseDone = false;
            CropBorder.ReleaseMouseCapture();

            //响应事件
            OnEndMove(PointType.Mouse, e);
        }

        #endregion

        #region 笔（整体）移动

        // Using a stylus to move a Shape.
        private bool _isMoveStylusDone;
        //开始书写的设备ID
        private int _currentDeviceId = -1;
        /// <summary>
        /// When set, the next stylus move makes its own device the tracked one; each new stylus
        /// drag clears it.
        /// </summary>
        private bool _selectMoved;

        //响应笔按下
        private void CropBox_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true; //使用 事件处理 隔离冒泡机制
            if (_isMoveMouseDone) return;
            // A second stylus touching down during a drag neither restarts it nor changes the
            // tracked device.
            if (!_isMoveStylusDone)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _isMoveStylusDone = true;
                CropBorder.CaptureStylus();

                //响应事件
                OnBeginMove(PointType.Stylus, e);
                _selectMoved = false;
            }
        }

        //响应笔移动
        private void CropBox_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true; //使用 事件处理 隔离冒泡机制
            if (!_isMoveStylusDone) return;

            //如果是选择时移动，需更改设备ID
            if (_selectMoved)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _selectMoved = false;
            }

            // Moves from any stylus other than the tracked one are ignored.
            if (_currentDeviceId != e.StylusDevice.Id)
                return;
            //响应事件
            OnMoving(PointType.Stylus, e);
        }

        //响应笔起来
        private void CropBox_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isMoveStylusDone) return;
            // Only the tracked stylus lifting ends the drag, so another pen lifting leaves the
            // drag running.
            if (_currentDeviceId != e.StylusDevice.Id)
                return;
            _isMoveStylusDone = false;

            if (CropBorder.IsStylusCaptured)
            {
                CropBorder.ReleaseStylusCapture();
            }

            //响应事件
            OnEndMove(PointType.Stylus, e);
        }
        #endregion

        #region 鼠标、笔（整体）移动通用

        /// <summary>
        /// Pointer position at the start of a move; offsets are measured from it, not from the
        /// previous event.
        /// </summary>
        private Point _moveStartPt;

       
        /// <summary>
        /// 开始移动
        /// </summary>
        protected virtual void OnBeginMove(PointType type, InputEventArgs e)
        {
            _moveStartPt = GetPosition(type, e);
        }
        /// <summary>
        /// 移动中。时时更新坐标
        /// </summary>
        protected virtual void OnMoving(PointType type, InputEventArgs e)
        {
            // _cropRect is not changed here, so each frame applies the total offset since the
            // start to the committed region instead of adding up offsets from each event.
            var newRecRect = ChangeMovePos(type, e);
            UpdateMarkLayout(newRecRect);
        }
        /// <summary>
        /// 整体移动结束
        /// </summary>
        protected virtual void OnEndMove(PointType type, InputEventArgs e)
        {
            var newRecRect = ChangeMovePos(type, e);
            UpdateMarkLayout(newRecRect);
            _cropRect = newRecRect;    //	更新最新坐标
        }

        /// <summary>
        /// 更改选中移动后的位置
        /// </summary>
        /// <param name="type"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private Rect ChangeMovePos(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);
            var offsetX = pt.X - _moveStartPt.X;
            var offsetY = pt.Y - _moveStartPt.Y;
            var newElRect = GetValidMovePos(_cropRect, offsetX, offsetY);
            return newElRect;
        }

        /// <summary>
        /// 获取有效点(保证坐标点都在画布范围内)
        /// </summary>
        /// <returns></returns>
        private Rect GetValidMovePos(Rect source, double offsetX, double offsetY)
        {
            // Moving shifts the region and never resizes it: the left and top edges are held at 0
            // and the right and bottom edges at the display size; for example, width 100 in a
            // 500-wide display with a moved left of 450 gives a left of 400.
            var left = source.Left + offsetX;
            var top = source.Top + offsetY;
            var width = source.Width;
            var height = source.Height;
            if (left < 0)
                left = 0;
            if (top < 0)
                top = 0;
            if (left + width > _witdh)
                left = _witdh - width;
            if (top + height > _height)
                top = _height - height;
            return new Rect(left, top, width, height);
        }
        #endregion

        #region 鼠标拉伸
        private bool _isStretchMouseDone;
        private void StretchImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Mouse and stylus stretches exclude each other, just as they do when moving.
            if (_isStretchStylusDone) return;
            _isStretchMouseDone = true;
            StretchImage.CaptureMouse();
            //响应事件
            OnBeginStretch(PointType.Mouse, e);
        }

        private void StretchImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchMouseDone) return;

            //响应事件
            OnStretching(PointType.Mouse, e);
        }

        private void StretchImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isStretchMouseDone) return;
            _isStretchMouseDone = false;
            StretchImage.ReleaseMouseCapture();
            //响应事件
            OnEndStretch(PointType.Mouse, e);
        }
        #endregion

        #region 笔拉伸
        private bool _isStretchStylusDone;

        /// <summary>
        /// Unlike moving, the stylus stretch keeps no device id, so move and up events from any
        /// stylus drive it.
        /// </summary>
        private void StretchImage_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            if (_isStretchMouseDone) return;
            _isStretchStylusDone = true;
            StretchImage.CaptureStylus();
            //响应事件
            OnBeginStretch(PointType.Stylus, e);
        }

        private void StretchImage_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchStylusDone) return;

            //响应事件
            OnStretching(PointType.Stylus, e);
        }

        private void StretchImage_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isStretchStylusDone) return;
            _isStretchStylusDone = false;
            StretchImage.ReleaseStylusCapture();
            //响应事件
            OnEndStretch(PointType.Stylus, e);
        }
        #endregion

        #region 鼠标、笔（整体）拉伸通用

        /// <summary>
        /// Pointer position where the stretch began; like moving, offsets are measured from it
        /// against the committed _cropRect.
        /// </summary>
        private Point _stretchStartPt;

        /// <summary>
        /// 开始拉伸
        /// </summary>
        protected virtual void OnBeginStretch(PointType type, InputEventArgs e)
        {
            _stretchStartPt = GetPosition(type, e);
        }
        /// <summary>
        /// 拉伸中。时时更新坐标
        /// </summary>
        protected virtual void OnStretching(PointType type, InputEventArgs e)
        {
            var newRecRect = ChangeStretchPos(type, e);
            UpdateMarkLayout(newRecRect);
        }

        private Rect ChangeStretchPos(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);
            var offsetX = pt.X - _stretchStartPt.X;
            var offsetY = pt.Y - _stretchStartPt.Y;
            var newElRect = GetValidStretchPos(_cropRect, offsetX, offsetY);
            return newElRect;
        }

        /// <summary>
        /// 获取有效点(保证坐标点都在画布范围内)
        /// </summary>
        /// <returns></returns>
        private Rect GetValidStretchPos(Rect source, double offsetX, double offsetY)
        {
            // Stretching keeps the top-left corner fixed and adds the pointer offset to the size;
            // for example, region (0,0,200,100) dragged by (-180,0) gives width 20, which is
            // raised to the 40 minimum.
            var left = source.Left;
            var top = source.Top;
            var width = source.Width + offsetX;
            var height = source.Height + offsetY;
            if (width < MinImageWidth)
                width = MinImageWidth;
            if (height < MinImageHeight)
                height = MinImageHeight;
            // The display bound is applied after the minimum, so near the right or bottom edge it
            // takes precedence over MinImageWidth and MinImageHeight.
            if (left + width > _witdh)
                width = _witdh - left;
            if (top + height > _height)
                height = _height - top;
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// 拉伸结束
        /// </summary>
        protected virtual void OnEndStretch(PointType type, InputEventArgs e)
        {
            var newRecRect = ChangeStretchPos(type, e);
            UpdateMarkLayout(newRecRect);
            _cropRect = newRecRect;    //	更新最新坐标
        }
        #endregion
    }
}
