/*
 * Turns mouse and stylus input on the whiteboard canvas into pen strokes, erasing, or selection of
 * a shape that is then moved, stretched or rotated through ImageEditer callbacks. Each gesture
 * runs through OnPress, OnMove and OnPop, which act on the draw type fetched from the host once at
 * press time. The host supplies draw state, screen appends, scroll offsets, GIF and animation
 * attachment, cropping and text editing through events. It pushes scroll offsets, screen counts
 * and rendered pixel regions back through the public callbacks ScreenOffsetChanged,
 * ScreenCountChanged and InvalidateRect. ConfigPens must run before any stroke or erase input,
 * because OnPress and OnMove call the pen and eraser it stores without a null check.
 */
using VeldaRel.Bridger;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.ViewModel.Whiteboard;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Cutter;
using VeldaRel.Log;
using VeldaRel.Views.Common.Record;
using VeldaRel.Views.Container;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using UserControl = System.Windows.Controls.UserControl;

namespace VeldaRel.Views.Common.Whiteboard
{
    public partial class WhiteboardCanvasControl : UserControl
    {
        /// <summary>
        /// Margin that GetValidPoint keeps between a dragged point and every canvas edge; on a
        /// canvas 800 wide, x = 795 is clamped to 780 and x = 5 to 20.
        /// </summary>
        private const int Inset = 20;

        /* 白板笔 */
        private WhiteboardPen _whiteboardPen;

        /* 笔擦 */
        private StrokeEraser _strokeEraser;

        /* 移动图片参考点 */
        private Point _imageMoveStartPt;

        /* 课件区参考 */
        private double _scrollviewerPos;

        /* 滚动条 */
        private ScrollBar _outScrollViewer;
        /// <summary>
        /// Started on every scroll change of OutScrollViewer; its tick reads _scrollviewerPos and
        /// decides whether to report the offset to the host.
        /// </summary>
        private readonly DelayTimer _scrollDelayTimer;

        /* 绘制类型 */
        private DrawType _drawType;

        /* 白板类型 */
        private WhiteboardMode _mode;

        /* 便笺是否发生了偏移 */
        private bool _offseted;

        /* 便笺默认偏移Y值 */
        private double _whiteboarInitOffsetY;

        /* 白板图片 */
        private WriteableBitmap _whiteboardBitmap;
        /* 笔顺序变化标记 */
        private bool _startStroke;

        /* 鼠标状态（TouchDown->TouchMove过程中Mouse会触发MouseDown和MouseMove，所以增加此标记进行过滤处理） */
        private bool _isMouseDone;

        /* 光笔状态 */
        private bool _isStylusDone;

        /* 绘制起点 */
        private Point _startPt;

        /* 矩阵绘制中 */
        private bool _canDrawRect;

        /* 图片裁切弹窗 */
        private PictureCutter _pictureCutter;

        /* 图像属性设置 */
        private PicturePositionPop _picturePositionPop;

        /* 开始移动时间戳 */
        private int _beginTime;

        /* 开始移动的时候那一点的位置 */
        private Point _downPoint;

        /* 图片缩放参考点 */
        private Point _stretchStartPt;

        /* 图片缩放参考距离 */
        private double _stretchStartDistance;

        /* 图片旋转参考点 */
        private Point _rotateStartPt;

        public WhiteboardCanvasControl()
        {
            InitializeComponent();

            // The timer is readonly and is only created here, so every instance has it before any
            // ScrollChanged event can call Start on it.
            _scrollDelayTimer = new DelayTimer(SiteConst.OffsetScreenInterval);
            _scrollDelayTimer.TimerTick += _scrollDelayTimer_TimerTick;
        }

        /// <summary>
        /// Stops the pen and cancels any erase in progress; the null-conditional calls let this run
        /// before ConfigPens has supplied a pen and eraser.
        /// </summary>
        public void Release()
        {
            _whiteboardPen?.Stop();
            _strokeEraser?.CancelErase();
        }

        /// <summary>
        /// Hides the selection frame and the edit bar and scrolls the content back to the top; it
        /// leaves the drawn canvas as it is, which Init clears instead.
        /// </summary>
        public void Reset()
        {
            FrameGrid.Visibility = Visibility.Collapsed;
            EditBarGrid.Visibility = Visibility.Collapsed;
            ContentScrollViewer.ScrollToTop();
        }

        /// <summary>
        /// Reports the scroll offset once the position differs from the host's initial offset by
        /// more than 0.1. After one report, _offseted stays set in this file, so every later tick
        /// reports. Example: the host sets offset y = -300, so the scroll goes to 300 and 300 +
        /// (-300) = 0, and nothing is sent; after the user scrolls to 450, 450 - 300 = 150 &gt;
        /// 0.1, so the offset is sent.
        /// </summary>
        private bool _scrollDelayTimer_TimerTick()
        {
            // The initial offset is cast to short before the comparison, so any fraction in it is
            // dropped first.
            if (_offseted || Math.Abs(_scrollviewerPos + (short)_whiteboarInitOffsetY) > 0.1)
            {
                _offseted = true;

                ScrollWhiteboard();
            }

            return true;
        }

        /// <summary>
        /// Converts the scroll position into a host offset by negating it and truncating it to
        /// short; a position of 300.7 becomes y = -300.
        /// </summary>
        private void ScrollWhiteboard()
        {
            /* 滚动便笺 */
            var dradarelPt = new DradarelPoint
            {
                x = 0, y = (short)(-_scrollviewerPos)
            };
            OnOffsetScreen(dradarelPt);
        }

        /// <summary>
        /// Clears the show canvas, passing true, and hides the image editor, so no previous
        /// selection stays visible over a fresh board.
        /// </summary>
        public void Init()
        {
            WhiteBoardShowCanvas.Clear(true);
            ImageEditer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The mode stored here decides later whether rectangle selection is allowed (Course only),
        /// whether cropping goes to the host (Answer), and which layout the edit bar shows.
        /// </summary>
        public void ConfigPens(WhiteboardMode mode, WhiteboardPen pen, StrokeEraser strokeEraser, DradarelWhiteboard whiteboard)
        {
            _mode = mode;

            /* 设置笔 */
            _whiteboardPen = pen;
            ImageEditer.DradarelWhiteboard = whiteboard;
            // The pen reports stroke start and end through this event; _startStroke then chooses
            // how InvalidateRect writes pixels.
            _whiteboardPen.StartStroke += _whiteboardPen_StartStroke;
            _strokeEraser = strokeEraser;
        }

        /// <summary>
        /// Acts only when the reported state changes, so a repeated true or false is ignored. A
        /// change to true only records the flag. A change to false clears the canvas and raises
        /// FlushWhitboard so the host can redraw the board.
        /// </summary>
        private void _whiteboardPen_StartStroke(bool start)
        {
            if (start == _startStroke)
            {
                return;
            }
            _startStroke = start;

            /* 停止绘制 */
            if (start)
            {
                return;
            }

            /* 清空白板 */
            WhiteBoardShowCanvas.Clear(true);
            // Raised after the clear, so the host's redraw lands on an empty canvas.
            OnFlushWhitboard();
        }

        /* 白板区域滚动 */
        private void OutScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The latest vertical offset is stored on every change, so the timer tick always reads
            // the most recent position.
            _scrollDelayTimer.Start();
            _scrollviewerPos = e.VerticalOffset;
        }

        /* 绑定ScrollBar的鼠标和光笔事件 */
        private void OutScrollViewer_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once; this check keeps the scroll bar handlers from being
            // attached a second time.
            if (_outScrollViewer != null) return;

            // The vertical scroll bar is taken from the ScrollViewer template by its part name; if
            // the template has no such part, no release handlers are attached and AppendScreen is
            // never triggered from the bar.
            _outScrollViewer = OutScrollViewer.Template.FindName("PART_VerticalScrollBar", OutScrollViewer) as ScrollBar;
            if (_outScrollViewer != null)
            {
                // Preview events run before the scroll bar's own handling, so releasing the thumb
                // or arrows still reaches AppendScreen.
                _outScrollViewer.PreviewMouseLeftButtonUp += _outScrollViewer_MouseLeftButtonUp;
                _outScrollViewer.PreviewStylusUp += _outScrollViewer_StylusUp;
            }
        }

        private void _outScrollViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppendScreen();
        }

        private void _outScrollViewer_StylusUp(object sender, StylusEventArgs e)
        {
            AppendScreen();
        }

        /// <summary>
        /// Asks the host for one more screen only when the view sits at the bottom, that is when
        /// offset plus viewport equals the extent within SiteConst.Tolerance. Example: extent 2000,
        /// viewport 800 and offset 1200 give 0, so a screen is appended; offset 1100 gives -100, so
        /// nothing happens. A non-zero host result shows a failure toast.
        /// </summary>
        private void AppendScreen()
        {
            if (Math.Abs(OutScrollViewer.VerticalOffset + OutScrollViewer.ViewportHeight - OutScrollViewer.ExtentHeight) < SiteConst.Tolerance)
            {
                /* 已经滚动到底部 */
                var result = OnAppendOneScreen();
                if (result != 0)
                {
                    ToastMessage("追加失败");
                }
            }
        }

        /* 鼠标状态 */
        private void WhiteBoardCanvas_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps parent elements from also reacting to the press on
            // the canvas.
            e.Handled = true;

            // While a stylus gesture is in progress, the mouse events raised for the same contact
            // are dropped so that one contact is not drawn twice.
            if (_isStylusDone)
            {
                return;
            }

            _isMouseDone = true;

            // OnPress returns true when the press only closed an open shape edit; the flag is then
            // cleared so the following move and up events are ignored.
            var result = OnPress(PointType.Mouse, e);
            if (!result)
            {
                // Capturing the mouse keeps move and up events arriving at the canvas even when
                // the pointer leaves it mid-stroke.
                WhiteBoardCanvas.CaptureMouse();
            }
            else
            {
                /* 按下仅用于结束图片编辑，不开始绘制 */
                _isMouseDone = false;
            }
        }

        private void WhiteBoardCanvas_OnMouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;

            if (!_isMouseDone) return;

            OnMove(PointType.Mouse, e);
        }

        private void WhiteBoardCanvas_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // An up event without a matching accepted down, for example after a press that only
            // ended an edit, is ignored.
            if (!_isMouseDone) return;

            _isMouseDone = false;

            OnPop(PointType.Mouse, e);
            // Capture is released only after OnPop has processed the final point, so the end of
            // the stroke still comes from this canvas.
            if (WhiteBoardCanvas.IsMouseCaptured) WhiteBoardCanvas.ReleaseMouseCapture();
        }

        /* 触发笔状态 */
        private void WhiteBoardCanvas_OnStylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;

            // A mouse gesture already in progress blocks stylus input until the mouse button is
            // released.
            if (_isMouseDone)
            {
                return;
            }

            _isStylusDone = true;
            // The image editor is disabled for the length of the stylus gesture; it is re-enabled
            // on stylus up, or at once if the press only ended an edit.
            ImageEditer.IsEnabled = false;

            var result = OnPress(PointType.Stylus, e);
            if (!result)
            {
                WhiteBoardCanvas.CaptureStylus();
            }
            else
            {
                /* 按下仅用于结束图片编辑，不开始绘制 */
                _isStylusDone = false;
                ImageEditer.IsEnabled = true;
            }
        }

        private void WhiteBoardCanvas_OnStylusMove(object sender, StylusEventArgs e)
        {
            e.Handled = true;

            if (!_isStylusDone) return;

            OnMove(PointType.Stylus, e);
        }

        private void WhiteBoardCanvas_OnStylusUp(object sender, StylusEventArgs e)
        {
            // Clearing _isStylusDone after OnPop leaves mouse input blocked until the stylus
            // gesture is fully finished.
            if (!_isStylusDone) return;

            OnPop(PointType.Stylus, e);
            if (WhiteBoardCanvas.IsStylusCaptured) WhiteBoardCanvas.ReleaseStylusCapture();

            _isStylusDone = false;
            ImageEditer.IsEnabled = true;
        }

        /// <summary>
        /// Starts a gesture. An open shape edit is closed first, and if one was closed, nothing
        /// else happens. Otherwise the start point is recorded, rectangle framing is enabled, and
        /// the draw type is fetched once from the host. OnMove and OnPop then use that same type,
        /// even if the host's state changes mid-gesture.
        /// </summary>
        private bool OnPress(PointType type, InputEventArgs e)
        {
            /* 处理可能未关闭的编辑 */
            var edit = EndEditImage();
            if (edit)
            {
                return true;
            }

            var pt = GetPosition(type, e);
            /* 开始绘制的位置 */
            _startPt = pt;
            /* 允许画矩形边框 */
            _canDrawRect = true;

            // With no GetDrawState handler this is Select, so a bare control only selects and
            // never draws.
            _drawType = OnGetDrawState();
            switch (_drawType)
            {
                case DrawType.Select:
                    break;
                case DrawType.Stroke:
                    /* 开始绘制 */
                    var points = GetDradarelPressurePoints(type, e);
                    var id = 0;
                    if (type == PointType.Stylus)
                    {
                        // The stylus device id tells the pen which device the points come from;
                        // mouse points use id 0.
                        id = ((StylusEventArgs)e).StylusDevice.Id;
                    }
                    // GetDradarelPressurePoints always returns at least one point, so points[0]
                    // exists. The pressure flag is true only for stylus input whose first point's
                    // pressure differs from 127.
                    _whiteboardPen.BeginStroke(points, e.Timestamp, type == PointType.Stylus && points[0].Pressure != 127, type, id);
                    break;
                case DrawType.Eraser:
                    /* 开始擦除 */
                    _strokeEraser.BeginErase(pt, e.Timestamp);
                    break;
            }

            return false;
        }

        /// <summary>
        /// Continues the gesture using the draw type fixed at press time. In Select mode the
        /// rubber-band frame is drawn only on a Course board, and only until OnPop clears
        /// _canDrawRect.
        /// </summary>
        private void OnMove(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            switch (_drawType)
            {
                case DrawType.Select:
                    /* 处理矩形框绘制 */
                    if (_mode == WhiteboardMode.Course && _canDrawRect)
                    {
                        /* 绘制中，每次只允许结束旧的，开启新的 */
                        UpdateMarkLayout(_startPt, pt);
                    }
                    break;

                case DrawType.Stroke:
                    /* 触笔信息 */
                    var points = GetDradarelPressurePoints(type, e);

                    //这里有一个可能，上一阶段触笔未触发MouseLeftButtonUP，却出现了MouseDown
                    var id = 0;
                    if (type == PointType.Stylus)
                    {
                        id = ((StylusEventArgs)e).StylusDevice.Id;
                    }
                    // Each move forwards every stylus point collected since the previous event,
                    // with the event timestamp, to the pen's current stroke.
                    _whiteboardPen.AddPoint(points, e.Timestamp, type, id);
                    break;
                case DrawType.Eraser:
                    _strokeEraser.AddPoint(pt, e.Timestamp);
                    break;
            }
        }

        /// <summary>
        /// Ends the gesture. _canDrawRect is cleared first, so a stray move after release cannot
        /// redraw the selection frame.
        /// </summary>
        private void OnPop(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            //  不允许画矩形边框
            _canDrawRect = false;

            switch (_drawType)
            {
                case DrawType.Select:
                    /* 结束格子选择 */
                    EndSelect(type, pt, e);
                    break;
                case DrawType.Stroke:
                    var points = GetDradarelPressurePoints(type, e);

                    //这里有一个可能，上一阶段触笔未触发MouseLeftButtonUP，却出现了MouseDown
                    var id = 0;
                    if (type == PointType.Stylus)
                    {
                        id = ((StylusEventArgs)e).StylusDevice.Id;
                    }

                    // The final points are sent as a last AddPoint with the end flag set, and then
                    // the same points close the stroke through EndStroke.
                    _whiteboardPen.AddPoint(points, e.Timestamp, type, id, true);
                    _whiteboardPen.EndStroke(points, e.Timestamp);
                    break;
                case DrawType.Eraser:
                    // The eraser is given the release point and time, so the erase path ends
                    // exactly where the pointer was lifted.
                    _strokeEraser.EndErase(pt, e.Timestamp);
                    break;
            }
        }

        /* 格子绘制结束 */
        private void EndSelect(PointType type, Point point, InputEventArgs e)
        {
            //没有选择格子时不画格子的边框
            if (_mode == WhiteboardMode.Course)
            {
                /* 结束绘制 */
                UpdateMarkLayout(_startPt, point, false);
            }

            // A drag of more than 5 units on either axis counts as a frame selection, which only a
            // Course board accepts. A smaller movement selects the shape under the release point
            // on any board.
            if (IsFrameSelection(_startPt, point))
            {
                /* 框绘制 */
                if (_mode == WhiteboardMode.Course)
                {
                    // BeginSelect returns true only when the frame caught something. The canvas
                    // capture is then released so the editor can receive input, the edit bar is
                    // shown, and editing starts without calling ImageEditer.Selected.
                    if (BeginSelect(_startPt, point))
                    {
                        /* 如果形成选中框，则下面移动编辑的时候就不应该让鼠标处于捕获编辑图片状态 */
                        if (WhiteBoardCanvas.IsMouseCaptured) WhiteBoardCanvas.ReleaseMouseCapture();
                        if (WhiteBoardCanvas.IsStylusCaptured) WhiteBoardCanvas.ReleaseStylusCapture();

                        ImageEditer.Visibility = Visibility.Visible;
                        ShowImageEditBar(true, ImageEditer.SelectedShapeType);
                        StartMoveImageEditer(point, type, e, false);
                    }
                }
            }
            else
            {
                /* 点绘制 */
                if (BeginSelect(point))
                {
                    /* 如果形成选中框，则下面移动编辑的时候就不应该让鼠标处于捕获编辑图片状态 */
                    if (type == PointType.Mouse)
                    {
                        // In the point branch, only the capture belonging to the input type that
                        // made the selection is released.
                        if (WhiteBoardCanvas.IsMouseCaptured) WhiteBoardCanvas.ReleaseMouseCapture();
                    }

                    if (type == PointType.Stylus)
                    {
                        if (WhiteBoardCanvas.IsStylusCaptured) WhiteBoardCanvas.ReleaseStylusCapture();
                    }
                    ImageEditer.Visibility = Visibility.Visible;
                    ShowImageEditBar(true, ImageEditer.SelectedShapeType);
                    StartMoveImageEditer(point, type, e, false);
                }
            }
        }

        /// <summary>
        /// Returns the pointer position relative to WhiteBoardCanvas for the given input type; an
        /// unmatched type yields (0,0).
        /// </summary>
        private Point GetPosition(PointType type, InputEventArgs e)
        {
            var pt = new Point();

            switch (type)
            {
                case PointType.Mouse:
                    pt = ((MouseEventArgs)e).GetPosition(WhiteBoardCanvas);
                    break;
                case PointType.Touch:
                    pt = ((TouchEventArgs)e).GetTouchPoint(WhiteBoardCanvas).Position;
                    break;
                case PointType.Stylus:
                    pt = ((StylusEventArgs)e).GetPosition(WhiteBoardCanvas);
                    break;
            }

            return pt;
        }

        /// <summary>
        /// Hides the edit bar and then ends the editor's current edit. By default no fixed position
        /// is applied and the shape is disposed. The result tells OnPress whether an edit was
        /// actually open.
        /// </summary>
        public bool EndEditImage(DradarelFixedPos pos = DradarelFixedPos.DradarelFixedPosNone, bool dispose = true)
        {
            ShowImageEditBar(false, DradarelSelectedShapeType.Image);
            return OnEndEdit(pos, dispose);
        }

        /// <summary>
        /// Builds pen points with coordinates truncated to short. Stylus points carry pressure
        /// scaled from PressureFactor (0 to 1) to a byte, so 0.8 becomes 204. Mouse and touch
        /// points, and the stylus fallback point, use full pressure 255.
        /// </summary>
        private List<DradarelPressurePoint> GetDradarelPressurePoints(PointType type, InputEventArgs e)
        {
            var points = new List<DradarelPressurePoint>();
            if (type == PointType.Stylus)
            {
                var stylusPoints = ((StylusEventArgs)e).GetStylusPoints(WhiteBoardCanvas);
                points.AddRange(stylusPoints.Select(t => new DradarelPressurePoint
                {
                    x = (short)t.X,
                    y = (short)t.Y,
                    Pressure = (byte)(t.PressureFactor * 255)
                }));
                /* PressureFactor有时候听了个0的数据（WTProfiler会报-32768等错误数据） */
                if (points.Count == 0)
                {
                    // If the event carried no stylus points, the event position is used instead,
                    // so the list is never empty when BeginStroke reads points[0].
                    var stylusPointF = ((StylusEventArgs)e).GetPosition(WhiteBoardCanvas);
                    points.Add(new DradarelPressurePoint
                    {
                        x = (short)stylusPointF.X,
                        y = (short)stylusPointF.Y,
                        Pressure = 255
                    });
                }
            }
            else if (type == PointType.Touch)
            {
                var touchPoint = ((TouchEventArgs)e).GetTouchPoint(WhiteBoardCanvas).Position;
                points.Add(new DradarelPressurePoint
                {
                    x = (short)touchPoint.X,
                    y = (short)touchPoint.Y,
                    Pressure = 255
                });
            }
            else
            {
                var mousePoint = ((MouseEventArgs)e).GetPosition(WhiteBoardCanvas);
                points.Add(new DradarelPressurePoint
                {
                    x = (short)mousePoint.X,
                    y = (short)mousePoint.Y,
                    Pressure = 255
                });
            }
            return points;
        }

        /// <summary>
        /// Frame selection: the editor selects what lies within the rectangle spanned by the two
        /// corners and reports whether anything was selected.
        /// </summary>
        private bool BeginSelect(Point p1, Point p2)
        {
            return ImageEditer.BeginSelect(p1, p2);
        }

        /// <summary>
        /// Point selection: the editor hit-tests a single point.
        /// </summary>
        private bool BeginSelect(Point pt)
        {
            return ImageEditer.BeginSelect(pt);
        }

        /// <summary>
        /// Normalises two corners into a top-left position and a size for the frame. p1 (100,50)
        /// and p2 (40,80) give left 40, top 50, width 60 and height 30. Passing visible false only
        /// collapses the frame.
        /// </summary>
        private void UpdateMarkLayout(Point p1, Point p2, bool visible = true)
        {
            if (visible)
            {
                var x = p1.X < p2.X ? p1.X : p2.X;
                var y = p1.Y < p2.Y ? p1.Y : p2.Y;
                var w = Math.Abs(p1.X - p2.X);
                var h = Math.Abs(p1.Y - p2.Y);
                Canvas.SetLeft(FrameGrid, x);
                Canvas.SetTop(FrameGrid, y);
                FrameGrid.Width = w;
                FrameGrid.Height = h;
                FrameGrid.Visibility = Visibility.Visible;
            }
            else
            {
                FrameGrid.Visibility = Visibility.Collapsed;
            }
        }

        /* 宿主及其他模块 处理裁切 [课程白板不会遇到裁切图片,这个是答题白板的功能] */
        public event Action<BitmapImage> CropRequest;
        protected virtual void OnCropRequest(BitmapImage bitmap)
        {
            // In Answer mode the host subscribes here and later replies through HandleCropResult.
            CropRequest?.Invoke(bitmap);
        }

        /// <summary>
        /// On an Answer board the host crops the image under edit; every other board opens its own
        /// PictureCutter on the same image.
        /// </summary>
        private void OnCrop()
        {
            if (_mode == WhiteboardMode.Answer)
            {
                /* 答题白板由宿主处理裁切 */
                OnCropRequest(ImageEditer.BeEditImage);
            }
            else
            {
                /* 其他白板自行裁切 */
                OnCrop(ImageEditer.BeEditImage);
            }
        }

        private void OnCrop(BitmapImage bitmap)
        {
            // ShowPictureCutter guarantees _pictureCutter is set before the picture is handed
            // over.
            ShowPictureCutter();
            _pictureCutter.SetPicture(bitmap);
        }

        /* 外面调用该方法,设置截图请求的结果 */
        public void HandleCropResult(bool success, BitmapImage image)
        {
            // A failed crop changes nothing, so the original shape stays in the editor. On success
            // the shape under edit is deleted and the cropped image is inserted fitted and centred
            // as a new image.
            if (success)
            {
                DeleteShape();
                SetFitImage(image);
            }
        }

        /// <summary>
        /// Creates the cutter view once through ViewManager and subscribes to its result; while it
        /// is open, later calls reuse it.
        /// </summary>
        private void ShowPictureCutter()
        {
            if (_pictureCutter == null)
            {
                _pictureCutter = ViewManager.Instance().Add<PictureCutter>();
                _pictureCutter.CropResult += PictureCutter_OnCropResult;
            }
        }

        /// <summary>
        /// Applies the result and then removes the cutter, so the next crop creates a new one.
        /// </summary>
        private void PictureCutter_OnCropResult(bool success, BitmapImage image)
        {
            HandleCropResult(success, image);
            HidePictureCutter();
        }

        private void HidePictureCutter()
        {
            // Removing the view, unsubscribing and nulling the field together let
            // ShowPictureCutter build and subscribe a fresh cutter next time.
            if (_pictureCutter != null)
            {
                ViewManager.Instance().Remove(_pictureCutter);
                _pictureCutter.CropResult -= PictureCutter_OnCropResult;
                _pictureCutter = null;
            }
        }

        /// <summary>
        /// Hands the current text shape to the host for editing. hadPos is true, so
        /// HandleInsertText will keep this position if it is still visible.
        /// </summary>
        private void OnEdit()
        {
            var shape = ImageEditer.TextShape;
            // A clone is passed, so changes the host makes to the position do not alter the
            // editor's stored Posistion.
            var pos = ImageEditer.Posistion.Clone();
            OnStartTextInsert(shape, pos, ImageEditer.IsInsertImage, true);
        }

        public event StartTextInsertEventHandle StartTextInsert;
        protected virtual void OnStartTextInsert(DradarelTextShape shape, ShapePosition pos, bool isInsert, bool hadPos)
        {
            StartTextInsert?.Invoke(shape, pos, isInsert, hadPos);
        }

        /// <summary>
        /// Ends the edit without disposing it, so ImageEditer.GifShape is still available, and then
        /// asks the host to attach and control the GIF. The editor shape is disposed on both the
        /// failure and the success path.
        /// </summary>
        private void OnAddGif()
        {
            /* 附加之前编辑的 */
            EndEditImage(DradarelFixedPos.DradarelFixedPosNone, false);

            /* 附加并控制Gif */
            var result = OnAppendGif(ImageEditer.GifShape);
            // A non-zero host result counts as failure and is shown in the toast together with the
            // code.
            if (result != 0)
            {
                ImageEditer.DisposeShape();
                ToastMessage("Gif加入控制失败:" + result);
                return;
            }
            /* FIXBUG8521关闭Gif窗口操作,DisposeShape关闭窗口，不会立刻删掉就在后面又不显示控制操作栏 */
            ImageEditer.DisposeShape();
            ShowImageEditBar(false, DradarelSelectedShapeType.Image);
        }

        /// <summary>
        /// Chooses among three paths. A freshly inserted image is ended and disposed, and the host
        /// is asked to insert with no shape. A selected stroke is ended without disposing, so
        /// AnimateShape can be passed, and is disposed afterwards. Any other selected shape is
        /// ended and identified to the host only by its id.
        /// </summary>
        private void OnAddAnimation()
        {
            if (ImageEditer.IsInsertImage)
            {
                EndEditImage();
                var result = OnAppendAnimation(true, null, 0);
                if (result != 0)
                {
                    ToastMessage("添加视频表情失败");
                    return;
                }
            }
            else
            {
                // The id and type are read before any EndEditImage call, and the default branch
                // uses the id after the edit has ended.
                var shapeId = ImageEditer.SelectedShapeId;
                var type = ImageEditer.SelectedShapeType;
                switch (type)
                {
                    case DradarelSelectedShapeType.Stroke:
                        EndEditImage(DradarelFixedPos.DradarelFixedPosNone, false);
                        var result = OnAppendAnimation(false, ImageEditer.AnimateShape, 0);
                        if (result != 0)
                        {
                            ToastMessage("添加视频表情失败");
                        }
                        ImageEditer.DisposeShape();
                        break;
                    default:
                        EndEditImage();
                        var result2 = OnAppendAnimation(false, null, shapeId);
                        if (result2 != 0)
                        {
                            ToastMessage("添加视频表情失败");
                        }
                        break;
                }
            }
        }

        private void OnDelete()
        {
            DeleteShape();
            ShowImageEditBar(false, DradarelSelectedShapeType.Image);
        }

        /// <summary>
        /// Only deletes when the editor reports an active edit, so a Delete with nothing selected
        /// does nothing.
        /// </summary>
        private void DeleteShape()
        {
            if (ImageEditer.IsEditing())
            {
                ImageEditer.DeleteImage();
            }
        }

        /// <summary>
        /// The popup is created once, tied to the target of the first call and set to close on an
        /// outside click; later calls reuse it with that original target.
        /// </summary>
        private void ShowPicturePositionPop(UIElement target)
        {
            if (_picturePositionPop == null)
            {
                _picturePositionPop = new PicturePositionPop
                {
                    StaysOpen = false,
                    PlacementTarget = target,
                    Placement = PlacementMode.Top
                };
                _picturePositionPop.UpdatePicturePosition += _picturePositionPop_UpdatePicturePosition;
            }

            _picturePositionPop.Show();
        }

        /// <summary>
        /// The chosen fixed position ends the current edit with that position applied, and the
        /// shape is disposed by default.
        /// </summary>
        private void _picturePositionPop_UpdatePicturePosition(DradarelFixedPos pos)
        {
            EndEditImage(pos);
        }

        /* helper */
        private void ToastMessage(string message, int interval = 2000)
        {
            // Toasts are centred on this control and shown for 2000 by default.
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, interval);
        }

        /// <summary>
        /// Uses a strict threshold of 5 on either axis. From (10,10), an end at (14,16) moves 6 in
        /// y and counts as a frame, while (15,15) moves exactly 5 on both axes and counts as a
        /// point.
        /// </summary>
        private bool IsFrameSelection(Point start, Point end)
        {
            if (Math.Abs(start.X - end.X) > 5 || Math.Abs(start.Y - end.Y) > 5)
            {
                return true;
            }

            return false;
        }

        /* 图片编辑栏 */
        private void ShowImageEditBar(bool visible, DradarelSelectedShapeType type = DradarelSelectedShapeType.Image)
        {
            // The layout is refreshed even when the bar is being hidden, so it already matches the
            // shape type and mode when it is next shown.
            EditBar.ShowLayout(type, _mode);
            EditBarGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /* 开始移动编辑图片 */
        private void StartMoveImageEditer(Point pt, PointType type, InputEventArgs e, bool capture = true)
        {
            // Stores the reference point for GetImageEditerMovedPos. Only a capture request calls
            // Selected. The editor then restarts from its current position at the event time.
            _imageMoveStartPt = pt;
            if (capture)
            {
                ImageEditer.Selected(type);
            }
            ImageEditer.SetNewPosition(ImageEditer.Posistion, e.Timestamp);
            ImageEditer.Start(e.Timestamp);
        }

        /* 添加图片 */
        public void SetFitImage(BitmapImage image)
        {
            //  图片比率
            var ratio = (double)image.PixelHeight / image.PixelWidth;
            //  同比例缩放到400x225范围内
            var newsize = WindowParameters.GetSameRatioSize(ratio, 400, 225);

            //  计算在中间
            var pos = GetCenterPosition(newsize.Width, newsize.Height);

            /* 设置编辑图片 */
            ImageEditer.SelectedShapeType = DradarelSelectedShapeType.Image;
            // The editor receives the image, a position centred in the visible viewport from the
            // fitted size, and the inserted flag; OnAddAnimation later reads that flag.
            ImageEditer.BeEditImage = image;
            ImageEditer.SetPos(pos, true);
            ImageEditer.Posistion = pos;
            ImageEditer.Visibility = Visibility.Visible;
            ImageEditer.IsInsertImage = true;

            ShowImageEditBar(true, ImageEditer.SelectedShapeType);
        }

        /// <summary>
        /// Centres a box of the given size in the visible part of the content. With offsets
        /// (0,600), a viewport of 1000x800 and a size of 400x225, the top-left corner is (300,
        /// 887.5).
        /// </summary>
        private ShapePosition GetCenterPosition(double width, double height)
        {
            //  当前课件Viewport的常量值
            var contentHorizontalOffset = ContentScrollViewer.ContentHorizontalOffset;
            var contentVerticalOffset = ContentScrollViewer.ContentVerticalOffset;
            var viewportWidth = ContentScrollViewer.ViewportWidth;
            var viewportHeight = ContentScrollViewer.ViewportHeight;

            //  图片实际尺寸（课件尺寸）
            var newWidth = width;
            var newHeight = height;

            //  定义角点
            var pt1X = contentHorizontalOffset + (viewportWidth - newWidth) / 2;
            var pt1Y = contentVerticalOffset + (viewportHeight - newHeight) / 2;

            // The position is given by three corners: top-left, top-right and bottom-left.
            var pos = new ShapePosition(new Point(pt1X, pt1Y),
                                                new Point(pt1X + newWidth, pt1Y),
                                                new Point(pt1X, pt1Y + newHeight));
            return pos;
        }

        /* 开始移动图片 */
        private void ImageEditer_OnBeginMove(PointType type, InputEventArgs e)
        {
            /*记下开始位置*/
            _beginTime = e.Timestamp;

            /* 开始移动 */
            var pt = GetPosition(type, e);
            // The press time and point are kept, so that on release IsUserClickGoBack can tell a
            // tap from a drag.
            _downPoint = pt;
            StartMoveImageEditer(pt, type, e);
        }

        /// <summary>
        /// Each move is computed as a delta from the press point, applied to the stored Posistion.
        /// That position is only replaced at the end of the move, so deltas do not accumulate
        /// between events.
        /// </summary>
        private void ImageEditer_OnMoving(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            /* 防止书写内容到边上 */
            pt = GetValidPoint(pt);

            var pos = GetImageEditerMovedPos(pt);
            ImageEditer.SetNewPosition(pos, e.Timestamp);
        }

        /// <summary>
        /// Commits the clamped move. The tap test uses the raw release position rather than the
        /// clamped one, and a short tap that barely moves ends the edit, deselecting the shape.
        /// </summary>
        private void ImageEditer_OnEndMove(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            /* 防止书写内容到边上 */
            pt = GetValidPoint(pt);

            var pos = GetImageEditerMovedPos(pt);

            ImageEditer.Stop();
            ImageEditer.SetPos(pos, false);
            ImageEditer.Posistion = pos;
            /*判断用户点击有没有移动过，如果没有，需要退出编辑*/
            if (IsUserClickGoBack(_beginTime, e.Timestamp, _downPoint, GetPosition(type, e)))
            {
                EndEditImage();
            }
        }

        /// <summary>
        /// Returns true only when the press lasted less than SiteConst.ContinuingInterval and moved
        /// less than SiteConst.ContinuingDistance on both axes. Reaching either threshold makes it
        /// a drag.
        /// </summary>
        private bool IsUserClickGoBack(int startTime, int endTime, Point startPoint, Point endPoint)
        {
            var isClick = false;
            // 持续时间
            if (Math.Abs(endTime - startTime) >= SiteConst.ContinuingInterval)
            {
                return isClick;
            }

            // 距离
            if (Math.Abs(startPoint.X - endPoint.X) >= SiteConst.ContinuingDistance)
            {
                return isClick;
            }

            if (Math.Abs(startPoint.Y - endPoint.Y) >= SiteConst.ContinuingDistance)
            {
                return isClick;
            }

            isClick = true;
            return isClick;
        }

        /* 开始缩放图片 */
        private void ImageEditer_OnBeginStretch(PointType type, InputEventArgs e)
        {
            /* 开始缩放 */
            _stretchStartPt = GetPosition(type, e);

            /* 中心点 */
            var ptCenter = ImageEditer.Posistion.PtCenter;
            // The distance from the shape's centre to the grab point becomes the reference; later
            // distances are divided by it to get the scale.
            _stretchStartDistance = WhiteboardMath.Distance(ptCenter, _stretchStartPt);

            ImageEditer.SetNewPosition(ImageEditer.Posistion, e.Timestamp);
            ImageEditer.Start(e.Timestamp);
        }

        /// <summary>
        /// Each stretch step scales the stored position by the ratio of current to starting
        /// distance, so steps do not compound.
        /// </summary>
        private void ImageEditer_OnStretching(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            /* 防止书写内容到边上 */
            pt = GetValidPoint(pt);

            var pos = GetStretchPos(pt);
            ImageEditer.SetNewPosition(pos, e.Timestamp);
        }

        private void ImageEditer_OnEndStretch(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            /* 防止书写内容到边上 */
            pt = GetValidPoint(pt);

            var pos = GetStretchPos(pt);
            // Commits the final stretched position both to the editor's layout and to Posistion,
            // which later moves and stretches start from.
            ImageEditer.SetPos(pos, false);
            ImageEditer.Posistion = pos;
            ImageEditer.Stop();
        }

        /* 开始旋转图片 */
        private void ImageEditer_OnBeginRotate(PointType type, InputEventArgs e)
        {
            /* 开始旋转 */
            _rotateStartPt = GetPosition(type, e);

            // The position is not changed at rotation start; only the starting grab point is
            // recorded for the angle.
            ImageEditer.SetNewPosition(ImageEditer.Posistion, e.Timestamp);
            ImageEditer.Start(e.Timestamp);
        }

        private void ImageEditer_OnRotating(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            /* 防止书写内容到边上 */
            pt = GetValidPoint(pt);

            var pos = GetRotatePos(pt);
            ImageEditer.SetNewPosition(pos, e.Timestamp);
        }

        private void ImageEditer_OnEndRotate(PointType type, InputEventArgs e)
        {
            var pt = GetPosition(type, e);

            /* 防止书写内容到边上 */
            pt = GetValidPoint(pt);

            var pos = GetRotatePos(pt);

            // The committed position becomes the new Posistion, so the next rotation starts from
            // the rotated shape.
            ImageEditer.SetPos(pos, false);
            ImageEditer.Posistion = pos;
            ImageEditer.Stop();
        }

        /// <summary>
        /// Translates a clone of the stored position by the pointer's offset from the press point;
        /// the stored position itself stays unchanged.
        /// </summary>
        private ShapePosition GetImageEditerMovedPos(Point pt)
        {
            double deltaX = pt.X - _imageMoveStartPt.X;
            double deltaY = pt.Y - _imageMoveStartPt.Y;

            var pos = ImageEditer.Posistion.Clone();
            pos.Translate(deltaX, deltaY);
            return pos;
        }

        /// <summary>
        /// Scales a clone about its centre by current distance over starting distance. A start of
        /// 100 and a current distance of 150 give 1.5. A pointer closer to the centre than
        /// SiteConst.MinDistance is treated as that distance, which limits how small the shape can
        /// become.
        /// </summary>
        private ShapePosition GetStretchPos(Point pt)
        {
            var pos = ImageEditer.Posistion.Clone();

            /* 中心点 */
            var ptCenter = pos.PtCenter;

            double curDistance = WhiteboardMath.Distance(ptCenter, pt);
            if (curDistance < SiteConst.MinDistance)
            {
                curDistance = SiteConst.MinDistance;
            }

            var perCent = curDistance / _stretchStartDistance;
            pos.ScaleAt(perCent, 10, 10);
            return pos;
        }

        /// <summary>
        /// Rotates a clone by the angle at the shape centre between the grab point and the current
        /// pointer, always measured from the stored position.
        /// </summary>
        private ShapePosition GetRotatePos(Point pt)
        {
            var pos = ImageEditer.Posistion.Clone();

            /* 中心点 */
            var ptCenter = pos.PtCenter;
            /* 旋转的角度 */
            var angle = WhiteboardMath.Angle(ptCenter, _rotateStartPt, pt);
            pos.RotateAt(angle);
            return pos;
        }

        /* 获取有效的点 */
        private Point GetValidPoint(Point pt)
        {
            // Clamps each axis to the range Inset to size minus Inset. On an 800x600 canvas,
            // (5,590) becomes (20,580). Point is a value type, so only the returned copy changes.
            double viewWidth = WhiteBoardCanvas.ActualWidth;
            double viewHeight = WhiteBoardCanvas.ActualHeight;
            if (pt.X < Inset)
            {
                pt.X = Inset;
            }
            if (pt.X > (viewWidth - Inset))
            {
                pt.X = viewWidth - Inset;
            }
            if (pt.Y < Inset)
            {
                pt.Y = Inset;
            }
            if (pt.Y > (viewHeight - Inset))
            {
                pt.Y = viewHeight - Inset;
            }
            return pt;
        }

        /* 刷新白板 */
        public event Action FlushWhitboard;
        protected virtual void OnFlushWhitboard()
        {
            // The pen handler raises this after clearing the canvas when a stroke ends.
            FlushWhitboard?.Invoke();
        }

        /* 追加屏幕 */
        public event Func<int> AppendOneScreen;
        /// <summary>
        /// With no handler the result is 0, which AppendScreen treats as success.
        /// </summary>
        protected virtual int OnAppendOneScreen()
        {
            var result = 0;
            if (AppendOneScreen != null)
            {
                result = AppendOneScreen();
            }
            return result;
        }

        /* 获取绘制状态 */
        public event Func<DrawType> GetDrawState;
        /// <summary>
        /// The host is asked once per press; without a handler every gesture is a selection.
        /// </summary>
        protected virtual DrawType OnGetDrawState()
        {
            var type = DrawType.Select;
            if (GetDrawState != null)
            {
                type = GetDrawState();
            }
            return type;
        }

        /* 结束编辑 */
        protected virtual bool OnEndEdit(DradarelFixedPos pos, bool dispose)
        {
            // Returns the editor's report of whether an edit was ended; OnPress depends on it to
            // swallow the press.
            return ImageEditer.EndEdit(pos, dispose);
        }

        /* 附加Gif动画 */
        public event Func<DradarelGifShape, int> AppendGif;
        /// <summary>
        /// Returns 0 when no host is listening, so OnAddGif takes its success path.
        /// </summary>
        protected virtual int OnAppendGif(DradarelGifShape shape)
        {
            var result = 0;
            if (AppendGif != null)
            {
                result = AppendGif(shape);
            }
            return result;
        }

        /* 附加视频表情 */
        public event Func<bool, DradarelAnimateShape, int, int> AppendAnimation;
        /// <summary>
        /// Returns 0 when no host is listening, so no failure toast appears.
        /// </summary>
        protected virtual int OnAppendAnimation(bool isInsert, DradarelAnimateShape shape, int shapeId)
        {
            var result = 0;
            if (AppendAnimation != null)
            {
                result = AppendAnimation(isInsert, shape, shapeId);
            }
            return result;
        }

        /* 滚动图片回调 */
        public event Action<DradarelPoint> OffsetScreen;
        protected virtual void OnOffsetScreen(DradarelPoint point)
        {
            // Receives the negated scroll position built in ScrollWhiteboard.
            OffsetScreen?.Invoke(point);
        }

        /* 根据白板类型显示窗口布局 */
        public void ShowLayoutByWhiteboardMode(WhiteboardMode mode)
        {
            // Every mode except Template shows an automatic vertical scroll bar and insets the
            // content by 17 on the right; Template disables scrolling and uses no inset.
            // Annotation and AcivityExplain use a white background and the others black. Any other
            // mode leaves the layout as it was, and _mode is not changed here.
            switch (mode)
            {
                case WhiteboardMode.Course:
                    /* 课件白板 */
                    OutScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    ContentScrollViewer.Margin = new Thickness(0, 0, 17, 0);
                    OutScrollViewer.Background = new SolidColorBrush(Colors.Black);
                    break;
                case WhiteboardMode.Annotation:
                    /* 标注白板 */
                case WhiteboardMode.AcivityExplain:
                    /* 活动判定/范文批注白板 */
                    OutScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    ContentScrollViewer.Margin = new Thickness(0, 0, 17, 0);
                    OutScrollViewer.Background = new SolidColorBrush(Colors.White);
                    break;
                case WhiteboardMode.Template:
                    /* 模板白板 */
                    OutScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    ContentScrollViewer.Margin = new Thickness(0, 0, 0, 0);
                    OutScrollViewer.Background = new SolidColorBrush(Colors.Black);
                    break;
                case WhiteboardMode.AddQuestion:
                    /* 考点白板 */
                    OutScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    ContentScrollViewer.Margin = new Thickness(0, 0, 17, 0);
                    OutScrollViewer.Background = new SolidColorBrush(Colors.Black);
                    break;
                case WhiteboardMode.Answer:
                    /* 答题白板 */
                    OutScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    ContentScrollViewer.Margin = new Thickness(0, 0, 17, 0);
                    OutScrollViewer.Background = new SolidColorBrush(Colors.Black);
                    break;
            }
        }

        /* 插入Gif动画 */
        public void InsertGif(DradarelGifShape shape, BitmapImage image)
        {
            /* 添加图片 */
            ImageEditer.IsInsertImage = true;
            // The GIF is sized from its own shape size and centred in the viewport, and the shape
            // is kept so OnAddGif can hand it to the host.
            ImageEditer.SelectedShapeType = DradarelSelectedShapeType.Gif;
            ImageEditer.BeEditImage = image;
            var size = shape.Size();

            var pos = GetCenterPosition(size.w, size.h);
            ImageEditer.SetPos(pos, true);
            ImageEditer.Posistion = pos;
            ImageEditer.Visibility = Visibility.Visible;
            ImageEditer.GifShape = shape;

            ShowImageEditBar(true, ImageEditer.SelectedShapeType);
        }

        /* 插入图形 */
        public void InsertShape(WhiteboardShape shape)
        {
            // Does nothing when no shape or graphics are given; otherwise any open edit is closed
            // before the new shape is placed.
            if (shape?.Graphics == null) return;

            // 服务端需要最近插入的在最上层
            EndEditImage();

            // The graphics shape gets its fill colour and fill mode, and its thumbnail becomes the
            // image the editor moves and scales.
            var dradarelGraphicsShape = shape.Graphics.CreateShape();
            dradarelGraphicsShape.SetFillColor(shape.Color);
            dradarelGraphicsShape.SetFill(shape.Fill);
            var width = dradarelGraphicsShape.Width();
            var height = dradarelGraphicsShape.Height();
            var pos = GetCenterPosition(width, height);

            ImageEditer.SelectedShapeType = DradarelSelectedShapeType.PolygonGraphics;
            var graphics = dradarelGraphicsShape.Thumbnail();
            ImageEditer.BeEditImage = graphics;
            ImageEditer.SetPos(pos, true);
            ImageEditer.Posistion = pos;
            ImageEditer.Visibility = Visibility.Visible;
            //   常规的图片和图形都是通过插入进来的
            ImageEditer.IsInsertImage = true;
            ImageEditer.GraphicsShape = dradarelGraphicsShape;

            ShowImageEditBar(true, ImageEditer.SelectedShapeType);
        }

        //  外面调用该方法,插入文字
        public void HandleInsertText(DradarelTextShape shape, BitmapImage image, bool first, ShapePosition pos, bool hadPos, DradarelSize size)
        {
            /* 添加图片 */
            ImageEditer.IsInsertImage = first;
            // first decides whether the text counts as a new insert, which OnAddAnimation and
            // OnEdit read later.
            ImageEditer.SelectedShapeType = DradarelSelectedShapeType.Text;
            ImageEditer.BeEditImage = image;

            var width = size.w;
            var height = size.h;

            ShapePosition newPos;
            // Without a position, the text is centred at its own size. A position given by the
            // host is kept only if it intersects the rectangle from (0,0) to the viewport size;
            // with an 800-high viewport, a box at y 1200 to 1300 is recentred.
            if (!hadPos)
            {
                //  初次添加 用课件的尺寸 & 放在课件的中间
                newPos = GetCenterPosition(width, height);
            }
            else
            {
                //  从服务端获取的位置坐标
                newPos = pos.Clone();
                var viewRect = new Rect(0, 0, ContentScrollViewer.ViewportWidth, ContentScrollViewer.ViewportHeight);
                //  修改确保元素在课件区内可见
                var visible = newPos.IntersectsWith(viewRect);
                if (!visible)
                {
                    newPos = GetCenterPosition(width, height);
                }
            }
            ImageEditer.SetPos(newPos, true);
            ImageEditer.Posistion = newPos;
            ImageEditer.Visibility = Visibility.Visible;
            ImageEditer.TextShape = shape;

            ShowImageEditBar(true, ImageEditer.SelectedShapeType);
        }

        /* 屏幕滚动偏移回调 */
        public int ScreenOffsetChanged(ref DradarelPoint offset, bool user, bool loadedPack)
        {
            // A user scroll shifts a selected stroke's editor by offset.y. A host offset scrolls
            // the view to the negated y, so y = -600 scrolls to 600, and unless a pack has just
            // loaded it also records y as the initial offset. The result is always 0.
            if (user)
            {
                /* 滚动条滚动了 */
                if (ImageEditer.Visibility == Visibility.Visible && ImageEditer.SelectedShapeType == DradarelSelectedShapeType.Stroke)
                {
                    var posistion = ImageEditer.Posistion.Clone();
                    posistion.Translate(0, offset.y);
                    ImageEditer.Stop();
                    ImageEditer.SetPos(posistion, false);
                }
            }
            else
            {
                /* 宿主通知过来的偏移 */
                if (!loadedPack)
                {
                    /* 未滚动之前加载的那部分画片便笺默认是一张的Y值 */
                    _whiteboarInitOffsetY = offset.y;
                }
                /* 滚动滚动条 */
                var posistionY = -offset.y;
                // This scroll raises ScrollChanged and starts the timer; because the initial
                // offset was recorded first, the tick finds no difference and does not echo the
                // host's own offset back.
                OutScrollViewer.ScrollToVerticalOffset(posistionY);
            }
            return 0;
        }

        /* 屏幕数量变化 */
        public int ScreenCountChanged(int count, int height)
        {
            // The content height becomes count times screen height, so 3 screens of 1080 give
            // 3240. That height sets the scroll extent AppendScreen compares against.
            var content = (FrameworkElement)OutScrollViewer.Content;
            if (content == null)
            {
                MessageBox.Show("测试时去掉的内容区，忘了加回来了");
                return 0;
            }
            ((FrameworkElement)OutScrollViewer.Content).Height = count * height;
            return 0;
        }

        /* 刷新矩形区域 */
        public int InvalidateRect(ref DradarelImage image, ref DradarelRect rect)
        {
            // The copy assumes 3 bytes per pixel, matching the Rgb24 bitmaps; a 1920x1080 image
            // copies 6,220,800 bytes from image.data.
            var int32Rect = new Int32Rect(rect.X, rect.Y, rect.W, rect.H);
            var pitch = image.pitch;

            var length = image.width * image.height * 3;
            var data = new byte[length];
            Marshal.Copy(image.data, data, 0, data.Length);

            /* Ptr指向一块被pin了的内存, 即分配内存的地址不会被CLR改变 (WriteablBitmap.WritePixels 需要) */
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            var ptr = handle.AddrOfPinnedObject();

            try
            {
                /* 这里会刷新2次 会有闪的问题 */
                if (!_startStroke)
                {
                    // The retained bitmap exists only after CreateWriteableBitmap; until then,
                    // updates outside a stroke draw nothing.
                    if (_whiteboardBitmap != null)
                    {
                        _whiteboardBitmap.WritePixels(int32Rect, ptr, length, pitch);
                        WhiteBoardShowCanvas.SetBitmap2(_whiteboardBitmap, new Rect(0, 0, _whiteboardBitmap.Width, _whiteboardBitmap.Height));
                    }
                }
                else
                {
                    /* 笔顺序变化刷新整块区域 */
                    var localBitmap = new WriteableBitmap(image.width, image.height, 96, 96, PixelFormats.Rgb24, BitmapPalettes.Halftone256);
                    localBitmap.WritePixels(new Int32Rect(0, 0, image.width, image.height), ptr, length, pitch);
                    var newRect = new Rect(rect.X, rect.Y, rect.W, rect.H);
                    WhiteBoardShowCanvas.SetBitmap(localBitmap, newRect);
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Failures are logged with the rectangle, pitch and byte count and still return 0,
                // so the host always sees success.
                LogHelper.Write($"InvalidateRect rc:{int32Rect} pitch:{pitch} bytes length:{data.Length}");
                LogHelper.WriteException(ex);
                return 0;
            }
            finally
            {
                // The pinned handle is freed on every path, including after an exception.
                if (handle.IsAllocated) handle.Free();
            }
        }

        /* 创建WriteableBitmap */
        public void CreateWriteableBitmap(int width, int height)
        {
            // Creates a 96 dpi Rgb24 bitmap to match the 3-byte pixel layout InvalidateRect
            // copies, replacing any previous one.
            _whiteboardBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Rgb24, BitmapPalettes.Halftone256);
        }

        /* 编辑Bar回调 */
        private void EditBar_OnShapeEdit(ShapeEditType type, object obj)
        {
            // Dispatches edit bar commands; for Position, the sender passes the UI element the
            // popup is placed above.
            switch (type)
            {
                case ShapeEditType.Edit:
                    OnEdit();
                    break;
                case ShapeEditType.AddGif:
                    OnAddGif();
                    break;
                case ShapeEditType.AddAnimation:
                    OnAddAnimation();
                    break;
                case ShapeEditType.Delete:
                    OnDelete();
                    break;
                case ShapeEditType.Position:
                    ShowPicturePositionPop((UIElement)obj);
                    break;
                case ShapeEditType.Crop:
                    OnCrop();
                    break;
            }
        }
    }
}
