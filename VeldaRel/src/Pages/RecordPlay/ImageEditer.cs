/*
 * Shows a floating editor over a whiteboard shape, picked by rectangle or by point, and writes the
 * edit back when editing ends. BeginSelect asks DradarelWhiteboard for the shape, turns its native
 * image into a bound BitmapImage and places the control around the shape's three corner points.
 * Position updates come through SetNewPosition, which throttles them by timestamp. A
 * DispatcherTimer, running between Start and Stop, applies any position the throttle held back.
 * EndEdit converts the image back and either inserts a new shape or moves the selected one by id,
 * then disposes the shape wrappers, hides the control and stops the timer. Mouse and stylus
 * presses on the move, stretch and rotate handles only raise Begin, ongoing and End events, and
 * paired flags keep one input kind from starting a drag while the other is active.
 */
#pragma warning disable 1591

namespace VeldaRel.Pages.RecordPlay
{
    /// <summary>
    /// ImageEditer.xaml 的交互逻辑
    /// </summary>
    public partial class ImageEditer : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Setting DataContext to this lets the XAML bindings, such as the one on BeEditImage,
        /// resolve against this control. The timer interval is 100 ms on a tablet PC and 20 ms
        /// otherwise, the same values SetNewPosition uses for throttling. The timer is created
        /// stopped; Start runs it.
        /// </summary>
        public ImageEditer()
        {
            InitializeComponent();
            this.DataContext = this;
            int timespan = System.Windows.SystemParameters.IsTabletPC ? TabletPCInterval : PCInterval;
            _imageEditTimer = new System.Windows.Threading.DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(timespan) };
            _imageEditTimer.Tick += _imageEditTimer_Tick;
        }

        /// <summary>
        /// Catches up on throttled updates: when SetNewPosition stored a position but skipped
        /// applying it because it came too soon, the next tick applies it. When nothing is pending,
        /// the tick does nothing.
        /// </summary>
        private void _imageEditTimer_Tick(object sender, System.EventArgs e)
        {
            if (!CompareSame(_prevPosition, _newPos))
            {
                SetPos(_newPos,false);
            }
        }

        /// <summary>
        /// Only the three corner points are compared, each coordinate against SiteConst.Tolerance.
        /// A null on either side counts as different, so the caller goes on to apply the position.
        /// </summary>
        private bool CompareSame(ShapePosition a, ShapePosition b)
        {
            if (b == null || a == null) return false;
            return System.Math.Abs(a.Pt0.X - b.Pt0.X) < VeldaRel.Common.SiteConst.Tolerance &&
                   System.Math.Abs(a.Pt0.Y - b.Pt0.Y) < VeldaRel.Common.SiteConst.Tolerance &&
                   System.Math.Abs(a.Pt1.X - b.Pt1.X) < VeldaRel.Common.SiteConst.Tolerance &&
                   System.Math.Abs(a.Pt1.Y - b.Pt1.Y) < VeldaRel.Common.SiteConst.Tolerance &&
                   System.Math.Abs(a.Pt2.X - b.Pt2.X) < VeldaRel.Common.SiteConst.Tolerance &&
                   System.Math.Abs(a.Pt2.Y - b.Pt2.Y) < VeldaRel.Common.SiteConst.Tolerance;
        }

        /// <summary>
        /// Puts fresh identity ScaleTransforms on the move and stretch handles, dropping any
        /// scaling that was set on them.
        /// </summary>
        public void ResetGridWidthHeight()
        {
            EditImage.RenderTransform = new System.Windows.Media.ScaleTransform();
            StretchImage.RenderTransform = new System.Windows.Media.ScaleTransform();
        }

        public const double MinImageWidth = 10;
        public const double MinImageHeight = 10;
        public const double DefaultWidth = 400;
        public const double DefaultHeight = 225;
        /// <summary>
        /// Added on every side of the shape in SetPos, on top of a fixed 40-unit margin.
        /// </summary>
        private const double BorderWidth = 4;
        /// <summary>
        /// Milliseconds; it serves as both the timer interval and the minimum gap SetNewPosition
        /// needs between applied updates.
        /// </summary>
        private const int TabletPCInterval = 100;
        private const int PCInterval = 20;
        private readonly System.Windows.Threading.DispatcherTimer _imageEditTimer;
        private System.Windows.Media.Imaging.BitmapImage _beEditImage;
        /// <summary>
        /// The position SetPos last applied; it is compared with _newPos so the same layout is not
        /// applied twice.
        /// </summary>
        private ShapePosition _prevPosition;
        /// <summary>
        /// Within this class it is set only when a shape is selected, and EndEdit builds the
        /// polygon it writes back from it. SetNewPosition does not change it.
        /// </summary>
        public ShapePosition Posistion;
        /// <summary>
        /// The latest requested position, which may not be applied yet.
        /// </summary>
        private ShapePosition _newPos;
        /// <summary>
        /// Timestamp of the last applied update, measured in the caller's units and compared
        /// against the millisecond intervals.
        /// </summary>
        private int _timestamp;
        /// <summary>
        /// When true, presses on the stretch handle are ignored by both mouse and stylus; rotating
        /// and moving are not affected.
        /// </summary>
        public bool IsAnimation;
        /// <summary>
        /// True means EndEdit inserts the shape as new; false means it moves the existing shape
        /// found by _selectedShapeId. Every BeginSelect path resets it to false.
        /// </summary>
        public bool IsInsertImage;

        public VeldaRel.Bridger.DradarelWhiteboard DradarelWhiteboard;
        /// <summary>
        /// Whiteboard id of the selected shape, used by SetShapePos and EraseShape. EndEdit resets
        /// it to 0 after a successful write.
        /// </summary>
        private ushort _selectedShapeId;
        public VeldaRel.Bridger.DradarelSelectedShapeType SelectedShapeType;
        public VeldaRel.Bridger.DradarelTextShape TextShape;
        public VeldaRel.Bridger.DradarelGraphicsShape GraphicsShape;
        public VeldaRel.Bridger.DradarelGifShape GifShape;
        public VeldaRel.Bridger.DradarelAnimateShape AnimateShape;

        public System.Windows.Media.Imaging.BitmapImage BeEditImage
        {
            get { return _beEditImage; }
            set
            {
                _beEditImage = value;
                OnPropertyChanged("BeEditImage");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local keeps a subscriber that leaves between the null check and
        /// the call from causing a null dereference. CallerMemberName fills in the name when none
        /// is passed.
        /// </summary>
        [Annotations.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// _newPos is always updated, but it is applied only when more than one interval has passed
        /// since the last applied update. For example, on a PC with _timestamp 1000, a call at 1015
        /// only stores the position, and a call at 1025 applies it and sets _timestamp to 1025. A
        /// call at exactly 1020 is also skipped because the test is strict. The timer tick applies
        /// the skipped positions.
        /// </summary>
        public void SetNewPosition(ShapePosition pos, int timestamp)
        {
            _newPos = pos;
            if (System.Windows.SystemParameters.IsTabletPC)
            {
                if (timestamp - _timestamp > TabletPCInterval)
                {
                    _timestamp = timestamp;
                    SetPos(_newPos,false);
                }
            }
            else
            {
                if (timestamp - _timestamp > PCInterval)
                {
                    _timestamp = timestamp;
                    SetPos(_newPos,false);
                }
            }
        }

        /// <summary>
        /// Makes the control larger than the shape by BorderWidth plus 40 on every side, 88 in
        /// total, so the handles outside the shape still fit. For example, a shape at Left 200, Top
        /// 300, Width 100, Height 50 gives a control at 156, 256 sized 188 by 138.
        /// </summary>
        public void SetPos(ShapePosition pos,bool init)
        {
            Width = pos.Width + BorderWidth * 2 + 80;
            Height = pos.Height + BorderWidth * 2 + 80;

            System.Windows.Controls.Canvas.SetLeft(this, pos.Left - BorderWidth - 40);
            System.Windows.Controls.Canvas.SetTop(this, pos.Top - BorderWidth - 40);

            // Rotates about the control's centre. Because the margins are equal on all sides, that
            // centre is the shape's centre: 156 + 188/2 = 200 + 100/2.
            RenderTransform = new System.Windows.Media.RotateTransform(pos.Angle, Width / 2, Height / 2);
            // On init, _newPos is set to the same position, so the tick and UpdatePosition find
            // nothing pending.
            if (init)
            {
                _newPos = pos;
            }
            _prevPosition = pos;
        }

        /// <summary>
        /// Seeds _timestamp, so the first SetNewPosition is measured from the start time. After
        /// Start(5000), a PC update at 5010 is held back.
        /// </summary>
        public void Start(int timestamp)
        {
            _timestamp = timestamp;
            _imageEditTimer.Start();
        }
        public void Stop()
        {
            _imageEditTimer.Stop();
        }
        /// <summary>
        /// Runs the same check as the timer tick but at once, so a held-back position is applied
        /// without waiting for the next tick.
        /// </summary>
        public void UpdatePosition()
        {
            if (!CompareSame(_prevPosition, _newPos))
            {
                SetPos(_newPos,false);
            }
        }

        /// <summary>
        /// Visibility serves as the editing state; EndEdit and DeleteImage set it to Collapsed.
        /// </summary>
        public bool IsEditing()
        {
            return Visibility == System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Selects by rectangle. An animated shape inside the rectangle is taken first; otherwise
        /// SelectRect picks any other shape. Returns true only when a shape was selected and its
        /// position and image were loaded.
        /// </summary>
        public bool BeginSelect(System.Windows.Point p1, System.Windows.Point p2)
        {
            try
            {
                if (DradarelWhiteboard == null) return false;

                // The corners are normalised in either drag direction. For p1 (50, 80) and p2 (10,
                // 20), this gives left 10, top 20, width 40 and height 60. The int casts drop any
                // fractional part.
                double left = p1.X < p2.X ? p1.X : p2.X;
                double top = p1.Y < p2.Y ? p1.Y : p2.Y;
                double width = System.Math.Abs(p1.X - p2.X);
                double height = System.Math.Abs(p1.Y - p2.Y);

                Bridger.DradarelRect p = new Bridger.DradarelRect
                {
                    X = (int)left,
                    Y = (int)top,
                    W = (int)width,
                    H = (int)height
                };

                VeldaRel.Bridger.DradarelAnimateShape animateShape = DradarelWhiteboard.SelectAnimateShapeInRect(p);
                if (animateShape != null)
                {
                    // Stroke edit mode disables moving and hides the stretch and rotate handles,
                    // so the animated shape can only be viewed.
                    SetEditMode(true);
                    AnimateShape = animateShape;
                    // The Stroke type makes EndEdit skip converting the image and writing it back.
                    SelectedShapeType = VeldaRel.Bridger.DradarelSelectedShapeType.Stroke;
                    VeldaRel.Bridger.DradarelPolygon pos = DradarelWhiteboard.GetAvShapePos(animateShape);
                    System.Windows.Point pt0 = new System.Windows.Point {X = pos.Pt0.x, Y = pos.Pt0.y};
                    System.Windows.Point pt1 = new System.Windows.Point {X = pos.Pt1.x, Y = pos.Pt1.y};
                    ShapePosition tmppos = new ShapePosition(pt0, pt1, new System.Windows.Point {X = pos.Pt2.x, Y = pos.Pt2.y});
                    // init true also sets _newPos, so no move is left pending from an earlier
                    // selection.
                    SetPos(tmppos,true);
                    Posistion = tmppos;
                    BeEditImage = AnimateShape.AvShapeThumbnail();
                    IsInsertImage = false;
                }
                else
                {
                    // Re-enables the move handle and shows the stretch and rotate handles before
                    // the selection is tried, so they stay visible even when it fails.
                    SetEditMode(false);
                    // Starting from type 0 and a zero image pointer lets the check below catch a
                    // call that reports success but fills in no shape.
                    VeldaRel.Bridger.DradarelSelectedShape ws = new VeldaRel.Bridger.DradarelSelectedShape
                    {
                        type = 0,
                        image = System.IntPtr.Zero,
                    };

                    // A non-zero result means failure; the method returns before changing any
                    // editor state.
                    if (DradarelWhiteboard.SelectRect(p, ref ws) != 0)
                    {
                        return false;
                    }

                    if (ws.type == 0 || ws.image == System.IntPtr.Zero)
                    {
                        return false;
                    }
                    SelectedShapeType = (VeldaRel.Bridger.DradarelSelectedShapeType)ws.type;
                    _selectedShapeId = ws.id;
                    // Two steps: the native pointer becomes a DradarelImage struct, which then
                    // becomes a BitmapImage the view can bind to.
                    VeldaRel.Bridger.DradarelImage imgworker = VeldaRel.Common.BitmapImageConverter.DradarelImagePtrToDradarelImage(ref ws.image);
                    System.Windows.Media.Imaging.BitmapImage temp = VeldaRel.Common.BitmapImageConverter.DradarelImageToBitmapImage(ref imgworker);

                    System.Windows.Point pt0 = new System.Windows.Point {X = ws.Pos.Pt0.x, Y = ws.Pos.Pt0.y};
                    System.Windows.Point pt1 = new System.Windows.Point {X = ws.Pos.Pt1.x, Y = ws.Pos.Pt1.y};
                    ShapePosition pos = new ShapePosition(pt0, pt1, new System.Windows.Point {X = ws.Pos.Pt2.x, Y = ws.Pos.Pt2.y});
                    SetPos(pos,true);
                    Posistion = pos;
                    BeEditImage = temp;
                    IsInsertImage = false;

                    // Only text and gif shapes get their wrapper fetched, so EndEdit can insert
                    // them again when IsInsertImage is set. Other types get no wrapper here.
                    if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Text)
                    {
                        TextShape = DradarelWhiteboard.GetTextShape(_selectedShapeId);
                    }
                    else if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Gif)
                    {
                        GifShape = DradarelWhiteboard.GetGifShape(_selectedShapeId);
                    }
                    // Release comes last, after the image, id and position have been read out
                    // of ws and the text or gif shape has been fetched by id.
                    VeldaRel.Bridger.DradarelWhiteboard.ReleaseShape(ws);
                }
                return true;
            }
            catch (System.Exception e)
            {
                // Any failure is logged and returns false; fields that were set before the
                // exception keep their new values.
                IsInsertImage = false;
                VeldaRel.Log.LogHelper.WriteException(e);
                return false;
            }
        }

        /// <summary>
        /// Selects the shape at a point. Unlike the rectangle version, it does not look for
        /// animated shapes and always uses the full edit mode.
        /// </summary>
        public bool BeginSelect(System.Windows.Point pt)
        {
            try
            {
                SetEditMode(false);
                if (DradarelWhiteboard == null) return false;

                VeldaRel.Bridger.DradarelSelectedShape ws = new VeldaRel.Bridger.DradarelSelectedShape
                {
                    type = 0,
                    image = System.IntPtr.Zero,
                };

                // The casts to short drop any fractional part of the coordinates.
                VeldaRel.Bridger.DradarelPoint point = new VeldaRel.Bridger.DradarelPoint { x = (short)pt.X, y = (short)pt.Y };
                // Any of the three conditions means no usable selection: a non-zero result, no
                // type, or no image.
                if (DradarelWhiteboard.SelectAt(point, 22, ref ws) != 0 || ws.type == 0 || ws.image == System.IntPtr.Zero)
                {
                    return false;
                }
                SelectedShapeType = (VeldaRel.Bridger.DradarelSelectedShapeType)ws.type;
                _selectedShapeId = ws.id;
                VeldaRel.Bridger.DradarelImage imgworker = VeldaRel.Common.BitmapImageConverter.DradarelImagePtrToDradarelImage(ref ws.image);
                System.Windows.Media.Imaging.BitmapImage temp = VeldaRel.Common.BitmapImageConverter.DradarelImageToBitmapImage(ref imgworker);
                System.Windows.Point pt0 = new System.Windows.Point { X = ws.Pos.Pt0.x, Y = ws.Pos.Pt0.y };
                System.Windows.Point pt1 = new System.Windows.Point { X = ws.Pos.Pt1.x, Y = ws.Pos.Pt1.y };
                ShapePosition pos = new ShapePosition(pt0, pt1, new System.Windows.Point { X = ws.Pos.Pt2.x, Y = ws.Pos.Pt2.y });
                SetPos(pos, true);
                Posistion = pos;
                BeEditImage = temp;
                IsInsertImage = false;

                if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Text)
                {
                    TextShape = DradarelWhiteboard.GetTextShape(_selectedShapeId);
                }
                else if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Gif)
                {
                    GifShape = DradarelWhiteboard.GetGifShape(_selectedShapeId);
                }
                VeldaRel.Bridger.DradarelWhiteboard.ReleaseShape(ws);
                return true;
            }
            catch (System.Exception e)
            {
                IsInsertImage = false;
                VeldaRel.Log.LogHelper.WriteException(e);
                return false;
            }
        }

        /// <summary>
        /// Commits the edit. A Stroke selection writes nothing. Other types convert BeEditImage
        /// back, then insert it when IsInsertImage is set or move the shape by id otherwise.
        /// Returns true only when something was written and a gif insert was not refused. With
        /// dispose set to false, the text, gif, graphics and animation wrappers stay alive.
        /// </summary>
        public bool EndEdit(VeldaRel.Bridger.DradarelFixedPos pos,bool dispose=true)
        {
            SetEditMode(false);
            // A hidden editor returns at once, skipping disposal, hiding and stopping the timer.
            if (Visibility != System.Windows.Visibility.Visible)return false;
            bool imageedited = false;
            try
            {
                if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Stroke)
                {
                }
                else
                {
                    VeldaRel.Common.BitmapImageToDradarelImageConverter tmpc = new VeldaRel.Common.BitmapImageToDradarelImageConverter(BeEditImage);
                    VeldaRel.Bridger.DradarelImage imgworker = tmpc.Image();
                    // A zero-sized conversion result is treated as nothing to write; the control
                    // is still hidden and the timer stopped.
                    if (imgworker.width>0&&imgworker.height>0)
                    {
                        // Uses the position captured at selection; the short casts drop fractions.
                        VeldaRel.Bridger.DradarelPolygon newpos = new VeldaRel.Bridger.DradarelPolygon
                        {
                            Pt0 = new VeldaRel.Bridger.DradarelPoint { x = (short)Posistion.Pt0.X, y = (short)Posistion.Pt0.Y },
                            Pt1 = new VeldaRel.Bridger.DradarelPoint { x = (short)Posistion.Pt1.X, y = (short)Posistion.Pt1.Y },
                            Pt2 = new VeldaRel.Bridger.DradarelPoint { x = (short)Posistion.Pt2.X, y = (short)Posistion.Pt2.Y }
                        };
                        // Set only when the whiteboard refuses a gif because the page already has
                        // one. The id is then kept and the method returns false.
                        bool gifRejected = false;
                        if (IsInsertImage)
                        {
                            if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Image)
                            {
                                DradarelWhiteboard.InsertImage(imgworker, newpos,pos);
                            }
                            else if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Text)
                            {
                                DradarelWhiteboard.InsertTextShape(TextShape, newpos);
                            }
                            else if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.Gif)
                            {
                                var a=DradarelWhiteboard.InsertGifShape(GifShape, newpos);
                                if (a== VeldaRel.Common.DradarelSiteConst.DradarelErrorWhiteboardOnePageAllowOneGif)
                                {
                                    // Tells the user that inserting the gif failed because a page
                                    // can hold only one gif animation.
                                    VeldaRel.Common.Toaster.Toast("插入gif失败，一页上只能插入一个gif动画！");
                                    gifRejected = true;
                                }
                            }
                            else if (SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.CircleGraphics ||
                                     SelectedShapeType == VeldaRel.Bridger.DradarelSelectedShapeType.PolygonGraphics)
                            {
                                DradarelWhiteboard.InsertGraphicsShape(GraphicsShape, newpos);
                            }
                        }
                        else
                        {
                            // Moves the existing shape by id. The fixed-position argument is
                            // passed through here, as it is for image inserts.
                            DradarelWhiteboard.SetShapePos(_selectedShapeId, 22, newpos,pos);
                        }
                        if (!gifRejected)
                        {
                            _selectedShapeId = 0;
                            imageedited = true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // The exception is swallowed. The method still disposes, hides and stops, and
                // returns whatever imageedited held before the failure.
                VeldaRel.Log.LogHelper.WriteException(e);
            }
            if (dispose)
            {
                DisposeShape();
            }
            Visibility = System.Windows.Visibility.Collapsed;
            Stop();
            return imageedited;
        }

        /// <summary>
        /// Each wrapper is disposed and set to null, so calling this again does nothing and the
        /// next selection starts without old wrappers.
        /// </summary>
        public void DisposeShape()
        {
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

        private void DelButton_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Marking the event handled stops it from routing on to elements behind the button.
            e.Handled = true;
            DeleteImage();
        }

        private void DelButton_OnStylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            e.Handled = true;
            DeleteImage();
        }

        /// <summary>
        /// Only a shape that is already on the whiteboard is erased by id; a shape not yet inserted
        /// is just dropped along with its wrappers.
        /// </summary>
        public void DeleteImage()
        {
            if (!IsInsertImage)
            {
                DradarelWhiteboard.EraseShape(_selectedShapeId);
            }
            DisposeShape();
            Visibility = System.Windows.Visibility.Collapsed;
        }

        #region Move
        /// <summary>
        /// A mouse press is ignored while a stylus drag is running. Capturing the mouse keeps move
        /// and up events coming here even when the pointer leaves the handle. BeginMove subscribers
        /// do the actual moving.
        /// </summary>
        private void EditImage_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
	        if (_isMoveStylusDone)
            {
                return;
            }

            _isMoveMouseDone = true;
            EditImage.CaptureMouse();
            OnBeginMove(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        private void EditImage_OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isMoveMouseDone)
            {
                return;
            }
            OnMoving(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        private void EditImage_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
	        if (!_isMoveMouseDone)
	        {
		        return;
	        }

            // The flag is cleared before capture is released and EndMove is raised.
            _isMoveMouseDone = false; 
            if (EditImage.IsMouseCaptured) EditImage.ReleaseMouseCapture();
            OnEndMove(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        /// <summary>
        /// A stylus press is ignored while either kind of drag is running. The device id is stored
        /// so that other touch points cannot drive or end this drag.
        /// </summary>
        private void EditImage_OnStylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            e.Handled = true;

            if (_isMoveMouseDone)
            {
                return;
            }
            if (_isMoveStylusDone)
            {
                return;
            }
            _currentDeviceId = e.StylusDevice.Id;
            _isMoveStylusDone = true;
            EditImage.CaptureStylus();
            OnBeginMove(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
            // Cleared after BeginMove, so a drag begun by pressing here keeps the device id
            // recorded above.
            _selectMoved = false;
        }

        private void EditImage_OnStylusMove(object sender, System.Windows.Input.StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isMoveStylusDone)
            {
                return;
            }
            // After Selected starts a stylus drag, no device id is known yet. The first move
            // adopts its device id, and moves from other devices are ignored after that.
            if (_selectMoved)
            {
                _currentDeviceId = e.StylusDevice.Id;
                _selectMoved = false;
            }
            if (_currentDeviceId != e.StylusDevice.Id) return;
            OnMoving(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        private void EditImage_OnStylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            if (!_isMoveStylusDone)
            {
                return;
            }
            // Only the device that owns the drag can end it.
            if (_currentDeviceId != e.StylusDevice.Id) return;

            _isMoveStylusDone = false; 
            if (EditImage.IsStylusCaptured) EditImage.ReleaseStylusCapture();
            OnEndMove(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        /// <summary>
        /// Each move event carries the input kind and the raw input arguments, so subscribers can
        /// read the pointer position themselves.
        /// </summary>
        public delegate void BeginMoveEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);

        public event BeginMoveEventHandle BeginMove;
        protected virtual void OnBeginMove(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            BeginMoveEventHandle handler = BeginMove;
            if (handler != null) handler(type, e);
        }

        public delegate void MovingEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);
        public event MovingEventHandle Moving;
        protected virtual void OnMoving(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            MovingEventHandle handler = Moving;
            if (handler != null) handler(type, e);
        }

        public delegate void EndMoveEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);

        public event EndMoveEventHandle EndMove;
        protected virtual void OnEndMove(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            EndMoveEventHandle handler = EndMove;
            if (handler != null) handler(type, e);
        }


        /// <summary>
        /// Paired flags, one per input kind, mark which kind owns the move drag; each down handler
        /// checks the other flag.
        /// </summary>
        private bool _isMoveMouseDone;
        private bool _isMoveStylusDone;
        private int _currentDeviceId;

        #endregion

        #region Stretch

        private void StretchImage_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The IsAnimation check comes before Handled is set, so a refused press stays
            // unhandled and keeps routing.
            if (IsAnimation) return;
            e.Handled = true;
            if (_isStretchStylusDone)
            {
                return;
            }

            _isStretchMouseDone = true;
            StretchImage.CaptureMouse();
            OnBeginStretch(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        private void StretchImage_OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchMouseDone)
            {
                return;
            }
            OnStretching(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        private void StretchImage_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!_isStretchMouseDone)
            {
                return;
            }
            _isStretchMouseDone = false; 
            if (StretchImage.IsMouseCaptured) StretchImage.ReleaseMouseCapture();
            OnEndStretch(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        /// <summary>
        /// Unlike moving, the stylus stretch drag does not record a device id, so any stylus move
        /// or up event while it runs is accepted.
        /// </summary>
        private void StretchImage_OnStylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            if (IsAnimation) return;
            e.Handled = true;
            if (_isStretchMouseDone)
            {
                return;
            }

            _isStretchStylusDone = true;
            StretchImage.CaptureStylus();
            OnBeginStretch(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        private void StretchImage_OnStylusMove(object sender, System.Windows.Input.StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isStretchStylusDone)
            {
                return;
            }
            OnStretching(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        private void StretchImage_OnStylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            if (!_isStretchStylusDone)
            {
                return;
            }
            _isStretchStylusDone = false;
            if (StretchImage.IsStylusCaptured) StretchImage.ReleaseStylusCapture();
            OnEndStretch(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        public delegate void BeginStretchEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);

        public event BeginStretchEventHandle BeginStretch;
        protected virtual void OnBeginStretch(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            BeginStretchEventHandle handler = BeginStretch;
            if (handler != null) handler(type, e);
        }

        public delegate void StretchingEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);
        public event StretchingEventHandle Stretching;
        protected virtual void OnStretching(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            StretchingEventHandle handler = Stretching;
            if (handler != null) handler(type, e);
        }

        public delegate void EndStretchEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);

        public event EndStretchEventHandle EndStretch;
        protected virtual void OnEndStretch(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            EndStretchEventHandle handler = EndStretch;
            if (handler != null) handler(type, e);
        }


        private bool _isStretchMouseDone;
        private bool _isStretchStylusDone;

        #endregion

        #region Rotary

        /// <summary>
        /// Rotating does not check IsAnimation; otherwise it follows the same mouse and stylus
        /// rules as stretching.
        /// </summary>
        private void RotaryImage_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
	        if (_isRotaryStylusDone)
            {
                return;
            }

            _isRotaryMouseDone = true;
            RotaryImage.CaptureMouse();
            OnBeginRotate(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        private void RotaryImage_OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            e.Handled = true;
            if (!_isRotaryMouseDone)
            {
                return;
            }
            OnRotating(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        private void RotaryImage_OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!_isRotaryMouseDone)
            {
                return;
            }
            _isRotaryMouseDone = false; 
            if (RotaryImage.IsMouseCaptured) RotaryImage.ReleaseMouseCapture();
            OnEndRotate(VeldaRel.Pages.Whiteboard.PointType.Mouse, e);
        }

        private void RotaryImage_OnStylusDown(object sender, System.Windows.Input.StylusDownEventArgs e)
        {
            e.Handled = true;
            if (_isRotaryMouseDone)
            {
                return;
            }

            _isRotaryStylusDone = true;
            RotaryImage.CaptureStylus();
            OnBeginRotate(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        private void RotaryImage_OnStylusMove(object sender, System.Windows.Input.StylusEventArgs e)
        {
            e.Handled = true;
            if (!_isRotaryStylusDone)
            {
                return;
            }
            OnRotating(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        private void RotaryImage_OnStylusUp(object sender, System.Windows.Input.StylusEventArgs e)
        {
            if (!_isRotaryStylusDone)
            {
                return;
            }
            _isRotaryStylusDone = false;
            if (RotaryImage.IsStylusCaptured) RotaryImage.ReleaseStylusCapture();
            OnEndRotate(VeldaRel.Pages.Whiteboard.PointType.Stylus, e);
        }

        public delegate void BeginRotateEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);

        public event BeginRotateEventHandle BeginRotate;
        protected virtual void OnBeginRotate(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            BeginRotateEventHandle handler = BeginRotate;
            if (handler != null) handler(type, e);
        }

        public delegate void RotatingEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);
        public event RotatingEventHandle Rotating;
        protected virtual void OnRotating(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            RotatingEventHandle handler = Rotating;
            if (handler != null) handler(type, e);
        }

        public delegate void EndRotateEventHandle(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e);

        public event EndRotateEventHandle EndRotate;
        protected virtual void OnEndRotate(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            EndRotateEventHandle handler = EndRotate;
            if (handler != null) handler(type, e);
        }


        private bool _isRotaryMouseDone;


        private bool _isRotaryStylusDone;

        #endregion

        /// <summary>
        /// Set by Selected for stylus drags, so the next stylus move claims the drag for its
        /// device.
        /// </summary>
        private bool _selectMoved;
        /// <summary>
        /// Starts a move drag right after a selection, without a separate press on the move handle:
        /// it sets the flag and captures input. BeginMove is not raised here.
        /// </summary>
        public void Selected(VeldaRel.Pages.Whiteboard.PointType type, System.Windows.Input.InputEventArgs e)
        {
            switch (type)
            {
                case VeldaRel.Pages.Whiteboard.PointType.Mouse:
                    _isMoveMouseDone=true;
                    EditImage.CaptureMouse();
                    break;
                case VeldaRel.Pages.Whiteboard.PointType.Stylus:
                    _isMoveStylusDone=true;
                    _selectMoved = true;
                    EditImage.CaptureStylus();
                    break;
            }
        }

        /// <summary>
        /// Forwards the routed click to the InsertAnimation event.
        /// </summary>
        private void OnInsertAnimation(object sender, System.Windows.RoutedEventArgs e)
        {
            OnInsertAnimation();
        }

        public event InsertAnimationEventHandle InsertAnimation;

        protected virtual void OnInsertAnimation()
        {
            InsertAnimationEventHandle handler = InsertAnimation;
            if (handler != null) handler();
        }

        /// <summary>
        /// True is the view-only mode used for animated shapes: moving is disabled and the stretch
        /// and rotate handles are hidden. False restores all three.
        /// </summary>
        private void SetEditMode(bool isStroke)
        {
            if (isStroke)
            {
                EditImage.IsEnabled = false;
                StretchImage.Visibility = System.Windows.Visibility.Collapsed;
                RotaryImage.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                EditImage.IsEnabled = true;
                StretchImage.Visibility = System.Windows.Visibility.Visible;
                RotaryImage.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Holds the last selected id; it is 0 after a successful EndEdit.
        /// </summary>
        public int SelectedShapeId()
        {
            return _selectedShapeId;
        }
    }
}
#pragma warning restore 1591
