/*
 * Provides the frame that sits over a selected whiteboard shape, with a move area (EditImage), a
 * stretch handle and a rotate handle. BeginSelect asks DradarelWhiteboard for a shape, turns its
 * three corner points into a ShapePosition, places the frame with SetPos and shows a preview in
 * BeEditImage. Presses and drags on the three parts capture the device and raise Begin/ing/End
 * events tagged with PointType. New positions come in through SetNewPosition; it applies them only
 * at a throttled rate, and a DispatcherTimer running between Start and Stop applies the latest one
 * on each tick. EndEdit writes the position back to the whiteboard, or inserts the shape when
 * IsInsertImage is set. It then disposes any held shape objects, hides the frame and stops the
 * timer.
 */
using VeldaRel.Bridger;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Record;
using Point = System.Windows.Point;

namespace VeldaRel.Views.Common.Whiteboard
{

    /// <summary>
    ///     图片编辑
    /// </summary>
    public partial class ImageEditer
    {
        #region Constants

        /// <summary>
        ///     固定直线宽度
        /// </summary>
        public const double MinImageWidth = 10.0;

        /// <summary>
        ///     固定直线高度
        /// </summary>
        public const double MinImageHeight = 10.0;

        /// <summary>
        ///     默认插入图片宽度
        /// </summary>
        public const double DefaultWidth = 400.0;

        /// <summary>
        ///     默认插入图片高度
        /// </summary>
        public const double DefaultHeight = 225.0;

        /// <summary>
        ///     边框宽
        /// </summary>
        private const double BorderWidth = 4.0;

        /// <summary>
        ///     TabletPC上设备监听时间间隔
        /// </summary>
        private const int TabletPCInterval = 100;

        /// <summary>
        ///     非TabletPC上设备监听时间间隔
        /// </summary>
        private const int PCInterval = 20;

        #endregion Constants

        #region Attributes

        /// <summary>
        /// Ticks at the same throttle interval, so a position held back by SetNewPosition is still
        /// applied within about one interval.
        /// </summary>
        private readonly DispatcherTimer _imageEditTimer;

        /// <summary>
        /// Last position passed to SetPos; compared with _newPos so that SetPos is skipped when
        /// nothing moved.
        /// </summary>
        private ShapePosition _prevPosition;
        /// <summary>
        /// Within this class it is set only when a shape is selected, yet EndEdit and InsertImage
        /// build the polygon they write from it, so a moved position has to be stored here before
        /// EndEdit.
        /// </summary>
        public ShapePosition Posistion;

        /// <summary>
        /// Latest position requested through SetNewPosition; it may not be applied yet.
        /// </summary>
        private ShapePosition _newPos;

        /// <summary>
        /// Time of the last applied position, in the same units as the interval constants it is
        /// compared with.
        /// </summary>
        private int _timestamp;
        /// <summary>
        /// While true, presses on the stretch handle are ignored.
        /// </summary>
        public bool IsAnimation;

        /// <summary>
        /// True means the edited shape is not on the whiteboard yet: EndEdit inserts it and
        /// DeleteImage skips the erase. Every successful selection sets it back to false.
        /// </summary>
        public bool IsInsertImage;

        public DradarelWhiteboard DradarelWhiteboard;
        /// <summary>
        /// Whiteboard id of the selected shape; EndEdit resets it to 0 after writing back.
        /// </summary>
        private ushort _selectedShapeId;

        /// <summary>
        /// Chooses what EndEdit does: Stroke writes nothing back, and the other values pick the
        /// insert call in InsertImage.
        /// </summary>
        public DradarelSelectedShapeType SelectedShapeType;
        public DradarelTextShape TextShape;
        public DradarelGraphicsShape GraphicsShape;
        public DradarelGifShape GifShape;
        public DradarelAnimateShape AnimateShape;
        #endregion Attributes

        #region Constructor

        /// <summary>
        ///     图片编辑
        /// </summary>
        public ImageEditer()
        {
            InitializeComponent();
            // Tablet input is applied every 100, other input every 20, both for the timer and for
            // the SetNewPosition throttle.
            var interval = SystemParameters.IsTabletPC ? TabletPCInterval : PCInterval;
            _imageEditTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
            _imageEditTimer.Tick += imagEditTimer_Tick;
        }

        #endregion Constructor

        #region Eventer

        private void imagEditTimer_Tick(object sender, EventArgs e)
        {
            // Null on either side counts as different, so the tick then calls SetPos.
            if (!CompareSame(_prevPosition, _newPos))
            {
                SetPos(_newPos, false);
            }
        }

        private bool CompareSame(ShapePosition a, ShapePosition b)
        {
            if (b == null || a == null)
                return false;
            // Compares only the three defining points, each coordinate within SiteConst.Tolerance.
            return Math.Abs(a.Pt0.X - b.Pt0.X) < SiteConst.Tolerance &&
                   Math.Abs(a.Pt0.Y - b.Pt0.Y) < SiteConst.Tolerance &&
                   Math.Abs(a.Pt1.X - b.Pt1.X) < SiteConst.Tolerance &&
                   Math.Abs(a.Pt1.Y - b.Pt1.Y) < SiteConst.Tolerance &&
                   Math.Abs(a.Pt2.X - b.Pt2.X) < SiteConst.Tolerance &&
                   Math.Abs(a.Pt2.Y - b.Pt2.Y) < SiteConst.Tolerance;
        }



        /// <summary>
        /// 需要重置图片展示的样式
        /// </summary>
        public void ResetGridWidthHeight()
        {
            // Fresh ScaleTransforms have identity scale, which undoes any scaling set on the two
            // parts.
            EditImage.RenderTransform = new ScaleTransform();
            StretchImage.RenderTransform = new ScaleTransform();
        }

        #endregion Eventer

        #region Utilits

        /// <summary>
        ///     设置编辑图片
        /// </summary>
        public BitmapImage BeEditImage
        {
            get { return (BitmapImage)GetValue(BeEditImageProperty); }
            set { SetValue(BeEditImageProperty, value); }
        }

        /// <summary>
        ///     设置编辑图片
        /// </summary>
        public static readonly DependencyProperty BeEditImageProperty =
            DependencyProperty.Register("BeEditImage", typeof(BitmapImage), typeof(ImageEditer));

        /// <summary>
        ///     设定被编辑图形新位置
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="timestamp"></param>
        public void SetNewPosition(ShapePosition pos, int timestamp)
        {
            // Always stored, even when not applied now, so the timer or UpdatePosition can apply
            // it later.
            _newPos = pos;

            if (SystemParameters.IsTabletPC)
            {
                // Example with PCInterval 20 and _timestamp 1000: a call at 1015 is only stored; a
                // call at 1021 is applied and moves the baseline to 1021.
                if (timestamp - _timestamp > TabletPCInterval)
                {
                    _timestamp = timestamp;
                    SetPos(_newPos, false);
                }
            }
            else
            {
                if (timestamp - _timestamp > PCInterval)
                {
                    _timestamp = timestamp;
                    SetPos(_newPos, false);
                }
            }
        }

        /// <summary>
        ///     设定编辑图像位置
        /// </summary>
        /// <param name="pos">图形位置</param>
        /// <param name="init"></param>
        public void SetPos(ShapePosition pos, bool init)
        {
            // The frame is the shape size plus the border (4) and a 40 margin for the handles on
            // each side. For example, a 400×225 shape gives a 488×313 frame, placed 44 left of and
            // above the shape.
            Width = pos.Width + BorderWidth * 2 + 40 * 2;
            Height = pos.Height + BorderWidth * 2 + 40 * 2;
            Canvas.SetLeft(this, pos.Left - BorderWidth - 40);
            Canvas.SetTop(this, pos.Top - BorderWidth - 40);
            // The padding is the same on all sides, so the frame centre is the shape centre and
            // the rotation turns the frame around the shape's own centre.
            RenderTransform = new RotateTransform(pos.Angle, Width / 2, Height / 2);
            if (init)
            {
                // Setting _newPos at selection keeps the timer from moving the frame back to a
                // pending position from an earlier shape.
                _newPos = pos;
            }
            _prevPosition = pos;
        }

        /// <summary>
        ///     开始编辑
        /// </summary>
        /// <param name="timestamp"></param>
        public void Start(int timestamp)
        {
            // Resets the throttle baseline so that the first SetNewPosition after Start is
            // measured from this time.
            _timestamp = timestamp;
            _imageEditTimer.Start();
        }

        /// <summary>
        ///     结束编辑
        /// </summary>
        public void Stop()
        {
            _imageEditTimer.Stop();
        }

        /// <summary>
        ///     更新编辑框位置
        /// </summary>
        public void UpdatePosition()
        {
            // Applies a pending position on demand, with the same check as the timer tick.
            if (!CompareSame(_prevPosition, _newPos))
            {
                SetPos(_newPos, false);
            }
        }

        /// <summary>
        /// 当前是否处于编辑状态
        /// 兼容手写的图片选取和编辑
        /// </summary>
        /// <returns></returns>
        public bool IsEditing()
        {
            // Editing is judged only by visibility; EndEdit and DeleteImage hide the frame, and
            // this code never makes it visible again.
            return Visibility == Visibility.Visible;
        }

        public bool BeginSelect(Point p1, Point p2)
        {
            try
            {
                if (DradarelWhiteboard == null) return false;
                bool result;
                // The two corners may come in any order. For example, (50,80) and (10,20) give X
                // 10, Y 20, W 40, H 60; the fractions are truncated.
                var rect = new DradarelRect { X = (int)Math.Min(p1.X, p2.X), Y = (int)Math.Min(p1.Y, p2.Y), W = (int)Math.Abs(p1.X - p2.X), H = (int)Math.Abs(p1.Y - p2.Y) };

                // Animate shapes are tried first; ordinary shapes are searched only when none lies
                // in the rectangle.
                result = SelectAvShape(rect);

                if (!result)
                {
                    result = SelectShape(rect);
                }

                return result;
            }
            catch (Exception ex)
            {
                // Clearing it means that a later EndEdit will not try to insert a shape from
                // before the failure.
                IsInsertImage = false;
                LogHelper.WriteException(ex);
                return false;
            }
        }

        private bool SelectAvShape(DradarelRect rect)
        {
            var dradarelAvShape = DradarelWhiteboard.SelectAnimateShapeInRect(rect);
            if (dradarelAvShape != null)
            {
                // Stroke mode disables the move area and hides the stretch and rotate handles, so
                // this shape can only be shown, not changed.
                SetEditMode(true);
                AnimateShape = dradarelAvShape;
                // Marking it as Stroke makes EndEdit write nothing back for this shape.
                SelectedShapeType = DradarelSelectedShapeType.Stroke;
                var polygon = DradarelWhiteboard.GetAvShapePos(dradarelAvShape);
                var pt0 = new Point { X = polygon.Pt0.x, Y = polygon.Pt0.y };
                var pt1 = new Point { X = polygon.Pt1.x, Y = polygon.Pt1.y };
                var pt2 = new Point { X = polygon.Pt2.x, Y = polygon.Pt2.y };

                var pos = new ShapePosition(pt0, pt1, pt2);

                SetPos(pos, true);
                Posistion = pos;
                // The preview comes from the shape itself, since the whiteboard returns no image
                // for animate shapes here.
                BeEditImage = AnimateShape.AvShapeThumbnail();

                IsInsertImage = false;

            }
            return dradarelAvShape != null;
        }

        private bool SelectShape(DradarelRect rect)
        {
            // Runs before the selection attempt, so the handles are restored even when nothing is
            // selected.
            SetEditMode(false);
            // Type 0 and a zero image are the "nothing selected" values that
            // DradarelSelectedShapeToShape rejects.
            var dradarelSelectShape = new DradarelSelectedShape { type = 0, image = IntPtr.Zero };
            if (DradarelWhiteboard.SelectRect(rect, ref dradarelSelectShape) != DradarelErrorCode.Error_Ok)
            {
                return false;
            }
            return DradarelSelectedShapeToShape(dradarelSelectShape);
        }



        /// <summary>
        ///     选择编辑的Shape
        /// </summary>
        /// <param name="pt"></param>
        public bool BeginSelect(Point pt)
        {
            try
            {
                SetEditMode(false);
                if (DradarelWhiteboard == null) return false;
                var dradarelSelectShape = new DradarelSelectedShape { type = 0, image = IntPtr.Zero };
                // Coordinates are truncated to short, so values beyond ±32767 wrap.
                var dradarelPoint = new DradarelPoint { x = (short)pt.X, y = (short)pt.Y };
                // The hit test is asked for Image shapes only.
                if (DradarelWhiteboard.SelectAt(dradarelPoint, (ushort)DradarelSelectedShapeType.Image, ref dradarelSelectShape) != DradarelErrorCode.Error_Ok)
                {
                    return false; ;
                }
                return DradarelSelectedShapeToShape(dradarelSelectShape);
            }
            catch (Exception ex)
            {
                IsInsertImage = false;
                LogHelper.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Copies a selected native shape into the frame state and returns true. An empty selection
        /// returns false before any field changes.
        /// </summary>
        private bool DradarelSelectedShapeToShape(DradarelSelectedShape dradarelShape)
        {
            bool result = false;
            if (dradarelShape.type == 0 || dradarelShape.image == IntPtr.Zero) return result;
            SelectedShapeType = (DradarelSelectedShapeType)dradarelShape.type;
            _selectedShapeId = dradarelShape.id;

            // The native image is first wrapped and then converted to a WPF BitmapImage for the
            // preview.
            var bmp = BitmapImageConvertFunc.DradarelImagePtrToDradarelImage(dradarelShape.image);

            var bitmapImage = BitmapImageConvertFunc.DradarelImageToBitmapImage(bmp);

            var pt0 = new Point { X = dradarelShape.Pos.Pt0.x, Y = dradarelShape.Pos.Pt0.y };
            var pt1 = new Point { X = dradarelShape.Pos.Pt1.x, Y = dradarelShape.Pos.Pt1.y };
            var pt2 = new Point { X = dradarelShape.Pos.Pt2.x, Y = dradarelShape.Pos.Pt2.y };

            var pos = new ShapePosition(pt0, pt1, pt2);

            SetPos(pos, true);
            Posistion = pos;
            BeEditImage = bitmapImage;



            IsInsertImage = false;

            // Only text and gif shapes are fetched as separate objects; EndEdit's insert path
            // needs TextShape or GifShape when the shape is re-inserted.
            if (SelectedShapeType == DradarelSelectedShapeType.Text)
            {
                TextShape = DradarelWhiteboard.GetTextShape(_selectedShapeId);
            }
            else if (SelectedShapeType == DradarelSelectedShapeType.Gif)
            {
                GifShape = DradarelWhiteboard.GetGifShape(_selectedShapeId);
            }

            // The native selection is handed back once its image and points have been copied.
            DradarelWhiteboard.ReleaseShape(dradarelShape);
            result = true;
            return result;

        }

        /// <summary>
        ///     结束编辑
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="dispose"></param>
        /// <returns></returns>
        public bool EndEdit(DradarelFixedPos pos, bool dispose = true)
        {
            // Runs before the visibility check, so the handles are restored even when the call
            // returns false early. That early return neither disposes the shape objects nor stops
            // the timer.
            SetEditMode(false);
            if (Visibility != Visibility.Visible) return false;
            var result = false;

            try
            {
                // Stroke selections (animate shapes) are not written back; result stays false, but
                // the frame is still hidden below.
                if (SelectedShapeType == DradarelSelectedShapeType.Stroke)
                {
                }
                else
                {
                    if (IsInsertImage)
                    {
                        InsertImage(pos);
                    }
                    else
                    {
                        //是选择的原来的Image
                        var polygon = new DradarelPolygon
                        {
                            Pt0 = new DradarelPoint { x = (short)Posistion.Pt0.X, y = (short)Posistion.Pt0.Y },
                            Pt1 = new DradarelPoint { x = (short)Posistion.Pt1.X, y = (short)Posistion.Pt1.Y },
                            Pt2 = new DradarelPoint { x = (short)Posistion.Pt2.X, y = (short)Posistion.Pt2.Y }
                        };

                        // The shape type is always passed as Image, whatever SelectedShapeType is.
                        DradarelWhiteboard.SetShapePos(_selectedShapeId, (ushort)DradarelSelectedShapeType.Image, polygon, pos);
                        LogHelper.Write($"setpos:({polygon.Pt0.x},{polygon.Pt0.y}),({polygon.Pt1.x},{polygon.Pt1.y}),({polygon.Pt2.x},{polygon.Pt2.y})");
                    }

                    _selectedShapeId = 0;
                    result = true;
                }

            }

            catch (Exception ex)
            {
                // The exception is logged and then falls through, so the frame is still hidden and
                // the timer stopped.
                LogHelper.WriteException(ex);
            }
            // With dispose set to false, TextShape, GifShape, GraphicsShape and AnimateShape stay
            // alive after the edit.
            if (dispose)
            {
                DisposeShape();
            }
            Visibility = Visibility.Hidden;
            Stop();
            return result;

        }

        /// <summary>
        /// Chooses the insert call from SelectedShapeType; any type without a branch, such as
        /// Stroke, inserts nothing.
        /// </summary>
        private void InsertImage(DradarelFixedPos pos)
        {
            var polygon = new DradarelPolygon
            {
                Pt0 = new DradarelPoint { x = (short)Posistion.Pt0.X, y = (short)Posistion.Pt0.Y },
                Pt1 = new DradarelPoint { x = (short)Posistion.Pt1.X, y = (short)Posistion.Pt1.Y },
                Pt2 = new DradarelPoint { x = (short)Posistion.Pt2.X, y = (short)Posistion.Pt2.Y }
            };

            //新插入的图片，BeEditImage必须为32bits颜色格式
            if (SelectedShapeType == DradarelSelectedShapeType.Image)
            {
                // The converter is disposed as soon as the insert call returns.
                using (var convert = new DradarelImageConverter(BeEditImage))
                {
                    var bmp = convert.Image;
                    //图片太小时转换出的Image可能为空
                    if (bmp.width <= 0 || bmp.height <= 0)
                        return;
                    DradarelWhiteboard.InsertImage(bmp, polygon, pos);
                }
            }

            else if (SelectedShapeType == DradarelSelectedShapeType.Text)
                DradarelWhiteboard.InsertTextShape(TextShape, polygon);

            else if (SelectedShapeType == DradarelSelectedShapeType.Gif)
            {
                var res = DradarelWhiteboard.InsertGifShape(GifShape, polygon);
                // The whiteboard refuses a second gif on a page, and the toast tells the user so.
                if (res == DradarelSiteConst.DradarelErrorWhiteboardOnePageAllowOneGif)
                {
                    Toaster.Toast("插入gif失败，一页上只能插入一个gif动画！");
                }
            }

            else if (SelectedShapeType == DradarelSelectedShapeType.CircleGraphics || SelectedShapeType == DradarelSelectedShapeType.PolygonGraphics)
                DradarelWhiteboard.InsertGraphicsShape(GraphicsShape, polygon);
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void DisposeShape()
        {

            // Each field is set to null after Dispose, so a second call does nothing.
            if (TextShape != null)
            {
                TextShape.Dispose();
                TextShape = null;
            }

            if (GifShape != null)
            {
                GifShape.Dispose();
                GifShape = null;
            }

            if (GraphicsShape != null)
            {
                GraphicsShape.Dispose();
                GraphicsShape = null;
            }

            if (AnimateShape != null)
            {
                AnimateShape.Dispose();
                AnimateShape = null;
            }
        }

        #endregion Utilits

        #region Editing

        private void DelButton_OnClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The click and stylus handlers both delete.
            DeleteImage();
        }
        private void DelButton_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            DeleteImage();
        }

        public void DeleteImage()
        {
            // A shape that was never inserted has nothing to erase on the whiteboard; only its
            // objects are released.
            if (!IsInsertImage)
            {
                DradarelWhiteboard.EraseShape(_selectedShapeId);
            }
            DisposeShape();
            Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Mouse drag on the move area in progress. It and the stylus flag exclude each other.
        /// </summary>
        private bool _isMoveMouseDone;

        /// <summary>
        ///     按下移动钮
        /// </summary>
        private void EditImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // In WPF a stylus press also produces promoted mouse events; this check keeps one
            // gesture from starting two drags.
            if (_isMoveStylusDone)
            {
                return;
            }
            _isMoveMouseDone = true;
            // Capture keeps move and up events coming even when the pointer leaves the move area.
            EditImage.CaptureMouse();
            OnBeginMove(PointType.Mouse, e);
        }

        /// <summary>
        ///     正在移动
        /// </summary>
        private void EditImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isMoveMouseDone)
            {
                return;
            }
            OnMoving(PointType.Mouse, e);
        }

        /// <summary>
        ///     结束移动
        /// </summary>
        private void EditImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isMoveMouseDone)
            {
                return;
            }
            _isMoveMouseDone = false;
            if (EditImage.IsMouseCaptured) EditImage.ReleaseMouseCapture();
            OnEndMove(PointType.Mouse, e);
        }

        /// <summary>
        /// Set for the length of a stylus drag; only the stylus device in _currentDeviceId may move
        /// or end it.
        /// </summary>
        private bool _isMoveStylusDone;
        private int _currentDeviceId;

        /// <summary>
        ///     按下移动钮
        /// </summary>
        private void EditImage_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            if (_isMoveMouseDone)
            {
                return;
            }
            // Only the first device that touches starts a drag; presses from other devices are
            // marked handled and ignored.
            if (!_isMoveStylusDone)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _isMoveStylusDone = true;
                EditImage.CaptureStylus();
                OnBeginMove(PointType.Stylus, e);
                _selectMoved = false;
            }
        }

        /// <summary>
        ///     正在移动
        /// </summary>
        private void EditImage_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isMoveStylusDone)
            {
                return;
            }
            // Set by Selected when a drag started without a StylusDown here; the first move then
            // adopts its device as the owner.
            if (_selectMoved)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _selectMoved = false;

            }
            // Moves from any other stylus device, such as a second touch, are dropped.
            if (_currentDeviceId != e.StylusDevice.Id) return;
            OnMoving(PointType.Stylus, e);
        }

        /// <summary>
        ///     结束移动
        /// </summary>
        private void EditImage_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isMoveStylusDone)
            {
                return;
            }
            // A lift from another device leaves the drag active.
            if (_currentDeviceId != e.StylusDevice.Id) return;
            _isMoveStylusDone = false;
            if (EditImage.IsStylusCaptured) EditImage.ReleaseStylusCapture();
            OnEndMove(PointType.Stylus, e);
        }

        public delegate void BeginMoveEventHandle(PointType type, InputEventArgs e);

        public event BeginMoveEventHandle BeginMove;

        protected virtual void OnBeginMove(PointType type, InputEventArgs e)
        {
            // Raised once per drag start, with the input kind and the raw event, so a subscriber
            // can read positions relative to any element.
            if (BeginMove != null) BeginMove(type, e);
        }

        public delegate void MovingEventHandle(PointType type, InputEventArgs e);

        public event MovingEventHandle Moving;

        protected virtual void OnMoving(PointType type, InputEventArgs e)
        {
            if (Moving != null) Moving(type, e);
        }

        public delegate void EndMoveEventHandle(PointType type, InputEventArgs e);

        public event EndMoveEventHandle EndMove;

        protected virtual void OnEndMove(PointType type, InputEventArgs e)
        {
            if (EndMove != null) EndMove(type, e);
        }

        #endregion

        #region Stretch

        private bool _isStretchMouseDone;

        /// <summary>
        ///     按下拉伸钮
        /// </summary>
        private void StretchImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Returns before e.Handled is set, so during animation the press keeps routing to
            // other handlers.
            if (IsAnimation) return;

            e.Handled = true;
            // Same mouse/stylus exclusion as the move area, using the stretch flags.
            if (_isStretchStylusDone)
            {
                return;
            }
            _isStretchMouseDone = true;
            StretchImage.CaptureMouse();
            OnBeginStretch(PointType.Mouse, e);
        }

        /// <summary>
        ///     正在拉伸
        /// </summary>
        private void StretchImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchMouseDone)
            {
                return;
            }
            OnStretching(PointType.Mouse, e);
        }

        /// <summary>
        ///     结束拉伸
        /// </summary>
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

        private bool _isStretchStylusDone;

        /// <summary>
        ///     按下拉伸钮
        /// </summary>
        private void StretchImage_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            if (IsAnimation) return;

            e.Handled = true;
            // Unlike the move area, the stretch handle does not track the stylus device, so moves
            // from any stylus continue the stretch.
            if (_isStretchMouseDone)
            {
                return;
            }
            _isStretchStylusDone = true;
            StretchImage.CaptureStylus();

            OnBeginStretch(PointType.Stylus, e);

        }

        /// <summary>
        ///     正在拉伸
        /// </summary>
        private void StretchImage_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchStylusDone)
            {
                return;
            }
            OnStretching(PointType.Stylus, e);
        }

        /// <summary>
        ///     结束拉伸
        /// </summary>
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

        public delegate void BeginStretchEventHandle(PointType type, InputEventArgs e);

        public event BeginStretchEventHandle BeginStretch;

        protected virtual void OnBeginStretch(PointType type, InputEventArgs e)
        {
            if (BeginStretch != null) BeginStretch(type, e);
        }

        public delegate void StretchingEventHandle(PointType type, InputEventArgs e);

        public event StretchingEventHandle Stretching;

        protected virtual void OnStretching(PointType type, InputEventArgs e)
        {
            if (Stretching != null) Stretching(type, e);
        }

        public delegate void EndStretchEventHandle(PointType type, InputEventArgs e);

        public event EndStretchEventHandle EndStretch;

        protected virtual void OnEndStretch(PointType type, InputEventArgs e)
        {
            if (EndStretch != null) EndStretch(type, e);
        }



        #endregion Stretch

        #region Rotary

        private bool _isRotaryMouseDone;

        /// <summary>
        ///     按下旋转钮
        /// </summary>
        private void RotaryImage_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Rotation is not blocked by IsAnimation, unlike stretching.
            e.Handled = true;
            if (_isRotaryStylusDone)
            {
                return;
            }
            _isRotaryMouseDone = true;
            RotaryImage.CaptureMouse();
            OnBeginRotate(PointType.Mouse, e);
        }

        /// <summary>
        ///     正在旋转
        /// </summary>
        private void RotaryImage_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isRotaryMouseDone)
            {
                return;
            }
            OnRotating(PointType.Mouse, e);
        }

        /// <summary>
        ///     结束旋转
        /// </summary>
        private void RotaryImage_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isRotaryMouseDone)
            {
                return;
            }
            _isRotaryMouseDone = false;
            if (RotaryImage.IsMouseCaptured) RotaryImage.ReleaseMouseCapture();
            OnEndRotate(PointType.Mouse, e);
        }

        private bool _isRotaryStylusDone;

        /// <summary>
        ///     按下旋转钮
        /// </summary>
        private void RotaryImage_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
            // Same mouse/stylus exclusion as for the other handles, using the rotate flags.
            if (_isRotaryMouseDone)
            {
                return;
            }
            _isRotaryStylusDone = true;
            RotaryImage.CaptureStylus();
            OnBeginRotate(PointType.Stylus, e);
        }

        /// <summary>
        ///     正在旋转
        /// </summary>
        private void RotaryImage_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isRotaryStylusDone)
            {
                return;
            }
            OnRotating(PointType.Stylus, e);
        }

        /// <summary>
        ///     结束旋转
        /// </summary>
        private void RotaryImage_OnStylusUp(object sender, StylusEventArgs e)
        {
            if (!_isRotaryStylusDone)
            {
                return;
            }
            _isRotaryStylusDone = false;
            if (RotaryImage.IsStylusCaptured) RotaryImage.ReleaseStylusCapture();
            OnEndRotate(PointType.Stylus, e);
        }

        public delegate void BeginRotateEventHandle(PointType type, InputEventArgs e);

        public event BeginRotateEventHandle BeginRotate;

        protected virtual void OnBeginRotate(PointType type, InputEventArgs e)
        {
            if (BeginRotate != null) BeginRotate(type, e);
        }

        public delegate void RotatingEventHandle(PointType type, InputEventArgs e);

        public event RotatingEventHandle Rotating;

        protected virtual void OnRotating(PointType type, InputEventArgs e)
        {
            if (Rotating != null) Rotating(type, e);
        }

        public delegate void EndRotateEventHandle(PointType type, InputEventArgs e);

        public event EndRotateEventHandle EndRotate;

        protected virtual void OnEndRotate(PointType type, InputEventArgs e)
        {
            if (EndRotate != null) EndRotate(type, e);
        }

        #endregion Rotary

        #region Common
        private bool _selectMoved;
        /// <summary>
        /// Puts the move area into a drag state without a press on it, so the next moves and the
        /// release are handled as a move. It does not raise BeginMove.
        /// </summary>
        public void Selected(PointType type)
        {
            switch (type)
            {
                case PointType.Mouse:
                    _isMoveMouseDone = true;
                    EditImage.CaptureMouse();
                    break;
                case PointType.Stylus:
                    _isMoveStylusDone = true;
                    // The stylus device id is not known here, so the first stylus move takes
                    // ownership of the drag.
                    _selectMoved = true;
                    EditImage.CaptureStylus();
                    break;
            }
        }

        /// <summary>
        /// Exposes the ushort id as an int; it reads 0 after EndEdit has written back.
        /// </summary>
        public int SelectedShapeId
        {
            get
            {
                return _selectedShapeId;
            }
        }

        #endregion Common

        /// <summary>
        /// True disables the move area and hides the stretch and rotate handles; false turns all
        /// three back on.
        /// </summary>
        private void SetEditMode(bool isStroke)
        {
            if (isStroke)
            {
                EditImage.IsEnabled = false;
                StretchImage.Visibility = Visibility.Hidden;
                RotaryImage.Visibility = Visibility.Hidden;
            }
            else
            {
                EditImage.IsEnabled = true;
                StretchImage.Visibility = Visibility.Visible;
                RotaryImage.Visibility = Visibility.Visible;
            }
        }
    }
}
