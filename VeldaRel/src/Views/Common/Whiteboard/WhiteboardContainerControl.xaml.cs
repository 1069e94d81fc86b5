/*
 * Hosts a native-backed whiteboard inside a WPF control, creating it lazily the first time the
 * control is both configured and visible, then forwarding drawing commands to it and relaying its
 * callbacks to the canvas and to subscribers. Config marks the board as needing setup, and the
 * visibility handler or Config itself starts a delay timer whose tick runs InitializeWhiteboard.
 * That method sizes the bitmap, creates and initialises the board, and applies the background and
 * pens from the saved per-mode settings. Callbacks from the board may come from other threads and
 * are moved onto the application dispatcher before they touch CanvasControl or raise events.
 * Uninitialize and ReleaseWhiteboard undo the setup, so a later Config builds a fresh board.
 */
using VeldaRel.Bridger;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.ViewModel.Whiteboard;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Record;
using VeldaRel.Views.Container;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// 白板控制器
    /// </summary>
    public partial class WhiteboardContainerControl : UserControl
    {
        /// <summary>
        /// Defers initialisation to a timer tick instead of running it inside the visibility or
        /// Config call that requested it.
        /// </summary>
        private readonly DelayTimer _initDelayTimer;
        /// <summary>
        /// Holds the last IsVisible value, so Config can tell whether to start the timer itself or
        /// leave that to the next visibility change.
        /// </summary>
        private bool _visible;
        /// <summary>
        /// Passed to the canvas with every screen-offset change; BeginLoaad clears it and EndLoad
        /// sets it back, and it starts as true.
        /// </summary>
        private bool _loadedPack = true;

        public WhiteboardContainerControl()
        {
            InitializeComponent();

            // The control is constructed without a board; none exists until Config has run and a
            // timer tick has called InitializeWhiteboard.
            _initDelayTimer = new DelayTimer(200);
            _initDelayTimer.TimerTick += _initDelayTimer_TimerTick;
            // Becoming visible is one of the two triggers for initialisation; the other is Config
            // when the control is already visible.
            IsVisibleChanged += WhiteboardControl_IsVisibleChanged;
        }

        /// <summary>
        /// Each tick runs the whole initialisation path; the true result is handed back to
        /// DelayTimer.
        /// </summary>
        private bool _initDelayTimer_TimerTick()
        {
            InitializeWhiteboard();

            return true;
        }

        /// <summary>
        /// Runs on every visibility change, and after _visible is updated it starts the timer only
        /// when the control has just become visible and a Config call has not yet been followed by
        /// a finished initialisation.
        /// </summary>
        private void WhiteboardControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool visible = (bool)e.NewValue;
            _visible = visible;

            if (!visible) return;
            // _needInit is cleared only when InitializeWhiteboard succeeds or finds the board
            // already initialised, so after a failure the next time the control becomes visible it
            // tries again.
            if (!_needInit) return;

            _initDelayTimer.Start();
        }

        #region DeviceMode

        public WhiteboardMode WhiteboardMode
        {
            get { return (WhiteboardMode)GetValue(WhiteboardModeProperty); }
            set { SetValue(WhiteboardModeProperty, value); }
        }

        // 使用 DependencyProperty 作为 WhiteboardMode 的后备存储。  这使得此属性支持样式设置和绑定。
        public static readonly DependencyProperty WhiteboardModeProperty =
            DependencyProperty.Register("WhiteboardMode", typeof(WhiteboardMode), typeof(WhiteboardContainerControl),
            new PropertyMetadata(WhiteboardMode.Course, OnModeChanged));

        /// <summary>
        /// Changing the mode after the board exists only switches the canvas layout; the screen
        /// count and resolution standard chosen in InitWhiteboard stay as they were until the board
        /// is released and created again.
        /// </summary>
        private static void OnModeChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != null && sender is WhiteboardContainerControl)
            {
                WhiteboardContainerControl ctl = (WhiteboardContainerControl)sender;

                ctl.ShowLayoutByWhiteboardMode((WhiteboardMode)args.NewValue);
            }
        }

        private void ShowLayoutByWhiteboardMode(WhiteboardMode mode)
        {
            CanvasControl.ShowLayoutByWhiteboardMode(mode);
        }
        #endregion

        #region Whiteboard
        /// <summary>
        /// Null until CreateWhiteboard succeeds and again after ReleaseWhiteboard, which is why
        /// most public setters reach it through the null-conditional operator.
        /// </summary>
        private DradarelWhiteboard _whiteboard;
        public DradarelWhiteboard Whiteboard { get { return _whiteboard; } }
        /// <summary>
        /// Updated from the size used at initialisation and passed to
        /// CanvasControl.ScreenCountChanged as the height of one screen.
        /// </summary>
        private int _oneScreenHeight = SiteConst.WhiteboardHeight;

        /// <summary>
        /// Reads the saved settings for the current mode and falls back to a default WhiteboardInfo
        /// when the manager has none, so callers never get null.
        /// </summary>
        private WhiteboardInfo WhiteboardInfo()
        {
            WhiteboardInfo info = WhiteboardRecordInfoManager.Get(WhiteboardMode);
            return info == null ? new WhiteboardInfo() : info;
        }

        /// <summary>
        /// Set only at the end of a successful initialisation and cleared by ReleaseWhiteboard;
        /// while it is set, InitializeWhiteboard only resets the canvas and reports success.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// 白板初始化结果消息
        /// </summary>
        public event Action<bool, string> WhiteboardInited;

        protected virtual void OnWhiteboardInited(bool suc, string msg)
        {
            if (WhiteboardInited != null)
            {
                WhiteboardInited(suc, msg);
            }
        }

        /// <summary>
        /// Set by Config and cleared on successful initialisation; the visibility handler starts
        /// the timer only while it is true.
        /// </summary>
        private bool _needInit;

        /// <summary>
        /// 配置白板
        /// </summary>
        public void Config()
        {
            // The flag is set before anything else so that a visibility change raised by the steps
            // below can already start initialisation.
            _needInit = true;

            // Clears the content of an existing board; if there is no board this does nothing.
            Clear();
            CanvasControl.Init();

            Visibility = Visibility.Visible;

            // If the control is already visible, no IsVisibleChanged will follow, so the timer is
            // started here.
            if (_visible)
            {
                _initDelayTimer.Start();
            }
        }


        /// <summary>
        /// 清除当前显示
        /// </summary>
        private void Clear()
        {
            Whiteboard?.Clear();
        }



        public event Func<DradarelSize> GetWhiteBoardSize;
        /// <summary>
        /// Starts from the SiteConst width and height and replaces them with the result of
        /// GetWhiteBoardSize when it has a subscriber; with several subscribers the value returned
        /// by the last one is used.
        /// </summary>
        protected virtual DradarelSize OnGetWhiteBoardSize()
        {
            var wtSize = new DradarelSize { w = SiteConst.WhiteboardWidth, h = SiteConst.WhiteboardHeight };
            if (GetWhiteBoardSize != null)
            {
                wtSize = GetWhiteBoardSize();
            }

            return wtSize;
        }


        /// <summary>
        /// 初始化白板
        /// </summary>
        private void InitializeWhiteboard()
        {
            // The canvas is reset on every tick, including the early return below for a board that
            // is already initialised.
            CanvasControl.Reset();
            if (_inited)
            {
                _needInit = false;
                OnWhiteboardInited(true, "");
                return;
            }

            try
            {
                // The same size feeds the bitmap, the one-screen height and the display resolution
                // passed to the native Init.
                DradarelSize wtSize = OnGetWhiteBoardSize();
                LogHelper.Write("CreateWriteableBitmap");
                CreateWriteableBitmap(wtSize.w, wtSize.h);

                _oneScreenHeight = wtSize.h;

                LogHelper.Write("Initialize Whiteboard Begin");
                // The control stays disabled and the init border stays shown until every step
                // succeeds; if one throws, the catch below reports the failure but does not
                // re-enable the control or hide the border.
                IsEnabled = false;

                InitBorder.Visibility = Visibility.Visible;
                // The annotation and activity-explain modes show the border with no text; every
                // other mode shows an initialising message.
                IniTextBlock.Text = (WhiteboardMode == WhiteboardMode.Annotation || WhiteboardMode == WhiteboardMode.AcivityExplain) ? string.Empty : "正在初始化...";

                // Must run before ConfigBackground and ConfigPens, because SetBackgroundPattern
                // calls _whiteboard directly and would throw on null.
                CreateWhiteboard(wtSize);

                ConfigBackground();

                LogHelper.Write("ConfigPens");
                ConfigPens();

                LogHelper.Write("ConfigToolWindow");
                OnConfigToolWindow();

                // The flags are set before WhiteboardInited is raised, so a subscriber that calls
                // back into this control sees the board as initialised.
                IsEnabled = true;

                _inited = true;
                _needInit = false;
                OnWhiteboardInited(true, "");

                InitBorder.Visibility = Visibility.Hidden;
                LogHelper.Write("Initialize Whiteboard End");
            }
            catch (Exception ex)
            {
                // On failure _inited stays false and _needInit stays true, so another timer run or
                // visibility change repeats the whole sequence.
                LogHelper.WriteException(ex, "白板调用初始化方法失败 Exception:");
                OnWhiteboardInited(false, ex.Message);
            }
        }

        /// <summary>
        /// Does nothing when a board already exists; otherwise it creates one, announces it through
        /// WhiteboardCreated before native Init, and wires its callbacks.
        /// </summary>
        private void CreateWhiteboard(DradarelSize size)
        {
            if (_whiteboard != null) return;

            LogHelper.Write("new DradarelWhiteboard");
            _whiteboard = new DradarelWhiteboard();
            OnWhiteboardCreated(_whiteboard);

            // All callbacks are attached before Init so that notifications raised during Init are
            // already handled; ReleaseWhiteboard detaches the same eleven handlers.
            _whiteboard.WhiteboardModeChanged += OnWhiteboardModeChanged;
            _whiteboard.EditModeChanged += OnEditModeChanged;
            _whiteboard.GetRecordTime += OnGetRecordTime;
            _whiteboard.CanUndoChanged += OnCanUndoChanged;
            _whiteboard.CanRedoChanged += OnCanRedoChanged;
            _whiteboard.PageIndexChanged += OnPageIndexChanged;
            _whiteboard.PageCountChanged += OnPageCountChanged;
            _whiteboard.ScreenOffsetChanged += OnScreenOffsetChanged;
            _whiteboard.ScreenCountChanged += OnScreenCountChanged;
            _whiteboard.InvalidateRect += OnInvalidateRect;
            _whiteboard.ImportProgress += OnImportProgress;

            // A non-zero result from the native Init counts as failure.
            int iRes = InitWhiteboard(size);
            if (iRes != 0)
            {
                LogHelper.Write("白板调用初始化方法失败:" + iRes);
                // Releasing before throwing leaves _whiteboard null, so the next attempt goes
                // through CreateWhiteboard again instead of returning early on a half-built board.
                ReleaseWhiteboard();
                throw new InvalidOperationException("白板调用初始化方法失败:" + iRes);
            }
            // Grid and page-transition defaults are applied only in Course mode, after a
            // successful Init.
            if (WhiteboardMode == WhiteboardMode.Course)
            {
                LogHelper.Write("设置默认网格、翻页效果");
                _whiteboard?.ShowGrid(true);
                _whiteboard?.SwitchPageTransition(false);
            }
        }

        public event Action<DradarelWhiteboard> WhiteboardCreated;
        protected virtual void OnWhiteboardCreated(DradarelWhiteboard obj)
        {
            if (WhiteboardCreated != null)
            {
                WhiteboardCreated(obj);
            }
        }

        /// <summary>
        /// Builds the init structure from the requested size, the device logical-to-device scales
        /// and fixed defaults, and returns the native result unchanged.
        /// </summary>
        private int InitWhiteboard(DradarelSize size)
        {
            // Compares against the enum's zero value: that mode gets five screens, any other mode
            // gets two.
            int iMaxScreenCount = WhiteboardMode == default(WhiteboardMode) ? 5 : 2;
            // Only Answer mode uses the 8:9 resolution standard (its board is 535 x 654). All other
            // modes use 16:9, like the 1123 x 630 board.
            DradarelWhiteboardResolutionStandard resStd = WhiteboardMode == WhiteboardMode.Answer
                ? DradarelWhiteboardResolutionStandard.DradarelWhiteboardResolutionStandard89
                : DradarelWhiteboardResolutionStandard.DradarelWhiteboardResolutionStandard169;
            // The default pen is a size-4 pen in white (all three channels 0xFF) on a pure white
            // background, in edit mode with the pen tool; ConfigPens then applies the saved pen
            // settings over these.
            var initInfo = new DradarelWhiteboardInitInfo
            {
                display_resolution = new DradarelSize { w = size.w, h = size.h },
                lp2dp_scale_x = DeviceManager.lp2dp_scale_x(),
                lp2dp_scale_y = DeviceManager.lp2dp_scale_y(),

                mode = DradarelWhiteboardMode.Edit,
                edit_mode = DradarelWhiteboardEditMode.Pen,

                default_pen_mode = (byte)DradarelPenMode.Pen,
                default_pen_size = 4,
                default_pen_color = new DradarelRgb24 { b = 0xFF, g = 0xFF, r = 0xFF },

                default_background_pattern = (byte)DradarelBackgroundPatternType.PureWhite,

                max_screen_count = (byte)iMaxScreenCount,

                resolution_standard = resStd,
            };

            // The return code goes back to CreateWhiteboard, which treats any non-zero value as
            // failure.
            int iRes = _whiteboard.Init(initInfo);

            return iRes;
        }
        #endregion

        #region Config
        /// <summary>
        /// Applies the saved pen mode, size and colour to the board, then hands a freshly built pen
        /// and eraser to the canvas for the current mode.
        /// </summary>
        private void ConfigPens()
        {
            bool isCoure = WhiteboardMode == WhiteboardMode.Course;

            // Tablet PCs get the SiteConst tablet intervals for the pen and the eraser, other
            // machines the PC intervals.
            var drawPen = new WhiteboardPen(_whiteboard, System.Windows.SystemParameters.IsTabletPC ? SiteConst.PenIntervalInTabletPC : SiteConst.PenIntervalInPC, isCoure);
            var eraser = new StrokeEraser(_whiteboard, System.Windows.SystemParameters.IsTabletPC ? SiteConst.EraserIntervalInTabletPC : SiteConst.EraserIntervalInPC);

            WhiteboardInfo info = WhiteboardInfo();
            SetPenMode(info.PenMode);
            // The saved PenSize enum value is used as an index into SiteConst.PenWeights, so each
            // PenSize value must have a matching entry there.
            SetPenSize(SiteConst.PenWeights[(int)info.PenSize]);
            SetPenColor(info.PenColor);

            // The canvas receives both tools together with the board they draw on.
            CanvasControl.ConfigPens(WhiteboardMode, drawPen, eraser, _whiteboard);
        }


        public event Action ConfigToolWindow;
        protected virtual void OnConfigToolWindow()
        {
            if (ConfigToolWindow != null)
            {
                ConfigToolWindow();
            }
        }

        public event Action<DradarelPenMode, PenSize, DradarelPenColor, PenSize> WhiteboardConfigNotify;
        protected virtual void OnWhiteboardConfigNotify(DradarelPenMode mode, PenSize size, DradarelPenColor color, PenSize erasersize)
        {
            if (WhiteboardConfigNotify != null)
            {
                WhiteboardConfigNotify(mode, size, color, erasersize);
            }
        }

        /// <summary>
        /// Rebuilds a BackgroundPattern from the saved type, pattern and colour and applies it
        /// through SetBackgroundPattern, which also saves the settings again.
        /// </summary>
        private void ConfigBackground()
        {
            WhiteboardInfo info = WhiteboardInfo();

            // No PicUrl is set here, so a saved User type reaches SetBackgroundPattern with no
            // image path.
            var background = new BackgroundPattern { Type = info.BoardType, Pattern = info.BoardPattern, Color = info.BoardColor };

            LogHelper.Write(string.Format("ConfigBackground:BoardType:{0},BoardPattern:{1},BoardColor:{2}", background.Type, background.Pattern, background.Color));
            SetBackgroundPattern(background);
        }
        #endregion

        /// <summary>
        /// Stops the timer first so that a pending tick cannot initialise again after teardown,
        /// then finishes any image edit, releases the canvas and releases the board.
        /// </summary>
        public void Uninitialize()
        {
            _initDelayTimer?.Stop();
            EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            CanvasControl.Release();
            ReleaseWhiteboard();
        }

        /// <summary>
        /// Clears _inited even when no board exists, so the next initialisation always goes through
        /// the full path.
        /// </summary>
        public void ReleaseWhiteboard()
        {
            _inited = false;
            if (_whiteboard == null) return;
            EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            IsEnabled = false;

            InitBorder.Visibility = Visibility.Hidden;

            // Detaches exactly the handlers CreateWhiteboard attached before disposing, so the
            // disposed board holds no references back into this control.
            _whiteboard.WhiteboardModeChanged -= OnWhiteboardModeChanged;
            _whiteboard.EditModeChanged -= OnEditModeChanged;
            _whiteboard.GetRecordTime -= OnGetRecordTime;
            _whiteboard.CanUndoChanged -= OnCanUndoChanged;
            _whiteboard.CanRedoChanged -= OnCanRedoChanged;
            _whiteboard.PageIndexChanged -= OnPageIndexChanged;
            _whiteboard.PageCountChanged -= OnPageCountChanged;
            _whiteboard.ScreenOffsetChanged -= OnScreenOffsetChanged;
            _whiteboard.ScreenCountChanged -= OnScreenCountChanged;
            _whiteboard.InvalidateRect -= OnInvalidateRect;
            _whiteboard.ImportProgress -= OnImportProgress;
            _whiteboard.Dispose();
            _whiteboard = null;

        }

        private void CreateWriteableBitmap(int width, int height)
        {
            CanvasControl.CreateWriteableBitmap(width, height);
        }

        private int OnEditModeChanged(DradarelWhiteboardEditMode mode)
        {
            return 0;
        }

        private int OnWhiteboardModeChanged(DradarelWhiteboardMode mode)
        {
            return 0;
        }

        /// <summary>
        /// The board always receives zero as the record time.
        /// </summary>
        private int OnGetRecordTime()
        {
            return 0;
        }

        /// <summary>
        /// Handlers for board callbacks follow one pattern: on the application dispatcher thread
        /// they act directly; otherwise they post themselves back with BeginInvoke and return zero
        /// at once, before the posted call has run.
        /// </summary>
        private int OnCanUndoChanged(bool can)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnUndoChanged(can);
            }
            else
            {
                // The re-posted call runs later on the dispatcher thread, where CheckAccess passes
                // and the event is raised.
                Application.Current.Dispatcher.BeginInvoke(new CanUndoChangedEventHandle(OnCanUndoChanged), can);
            }
            return 0;
        }

        private int OnCanRedoChanged(bool can)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnRedoChanged(can);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new CanRedoChangedEventHandle(OnCanRedoChanged), can);
            }
            return 0;
        }

        public event Action<bool> UndoChanged;
        protected virtual void OnUndoChanged(bool can)
        {
            if (UndoChanged != null)
            {
                UndoChanged(can);
            }
        }

        public event Action<bool> RedoChanged;
        protected virtual void OnRedoChanged(bool can)
        {
            if (RedoChanged != null)
            {
                RedoChanged(can);
            }
        }

        private int OnPageIndexChanged(int index)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnWhiteboardPageIndexChanged(index);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new PageIndexChangedEventHandle(OnPageIndexChanged), index);
            }
            return 0;
        }

        /// <summary>
        /// Raised on the dispatcher thread; with no subscriber the protected raiser returns zero.
        /// </summary>
        public event PageIndexChangedEventHandle WhiteboardPageIndexChanged;
        protected virtual int OnWhiteboardPageIndexChanged(int index)
        {
            PageIndexChangedEventHandle handle = WhiteboardPageIndexChanged;
            return handle?.Invoke(index) ?? 0;
        }

        private int OnPageCountChanged(int count)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnWhiteboardPageCountChanged(count);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new PageCountChangedEventHandle(OnPageCountChanged), count);
            }
            return 0;
        }

        public event PageCountChangedEventHandle WhiteboardPageCountChanged;
        protected virtual int OnWhiteboardPageCountChanged(int count)
        {
            PageCountChangedEventHandle handle = WhiteboardPageCountChanged;
            return handle?.Invoke(count) ?? 0;
        }

        /// <summary>
        /// The offset is copied into the posted call, so when this runs off the dispatcher thread
        /// the canvas only sees it later and any change it makes through ref does not reach the
        /// original caller.
        /// </summary>
        public int OnScreenOffsetChanged(ref DradarelPoint offset, bool user)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Besides the offset the canvas gets _loadedPack, which is false between
                // BeginLoaad and EndLoad.
                CanvasControl.ScreenOffsetChanged(ref offset, user, _loadedPack);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new ScreenOffsetChangedEventHandle(OnScreenOffsetChanged), offset, user);
            }
            return 0;
        }

        /// <summary>
        /// Returns the canvas result only when called on the dispatcher thread; from another thread
        /// the work is queued and zero is returned.
        /// </summary>
        public int OnScreenCountChanged(int count)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // The canvas uses the one-screen height saved in InitializeWhiteboard; before
                // initialisation that is still the SiteConst height.
                return CanvasControl.ScreenCountChanged(count, _oneScreenHeight);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new ScreenCountChangedEventHandle(OnScreenCountChanged), count);
                return 0;
            }
        }

        /// <summary>
        /// Unlike most callbacks here, this one blocks the calling thread until the canvas has
        /// handled the region.
        /// </summary>
        public int OnInvalidateRect(ref DradarelImage image, ref DradarelRect rect)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                CanvasControl.InvalidateRect(ref image, ref rect);
            }
            else
            {
                // Invoke with Send priority runs the call ahead of other queued dispatcher work
                // and returns only after it completes.
                Application.Current.Dispatcher.Invoke(new InvalidateRectEventHandle(OnInvalidateRect), DispatcherPriority.Send, image, rect);
            }
            return 0;
        }

        /// <summary>
        /// Also synchronous, so the board's thread waits until ImportProgress subscribers have run
        /// on the dispatcher thread.
        /// </summary>
        private void OnImportProgress(bool suc, float progress, string desc)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnDoImportProgress(suc, progress, desc);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new ImportProgressEventHandle(OnImportProgress), suc, progress, desc);
            }
        }

        public event ImportProgressEventHandle ImportProgress;
        protected virtual void OnDoImportProgress(bool suc, float progress, string desc)
        {
            if (ImportProgress != null)
            {
                ImportProgress(suc, progress, desc);
            }
        }

        /// <summary>
        /// Marks a load in progress; until EndLoad, screen-offset changes reach the canvas with the
        /// loaded flag false.
        /// </summary>
        public void BeginLoaad()
        {
            _loadedPack = false;
        }
        public void EndLoad()
        {
            _loadedPack = true;
        }

        /// <summary>
        /// Does nothing until a board exists and has finished initialisation; after that it asks
        /// the board to redraw everything.
        /// </summary>
        private void FlushWhitboard()
        {
            if (_whiteboard == null || !_inited) return;

            _whiteboard.RedrawAll();
        }

        #region Other
        /// <summary>
        /// Does nothing when the insert was cancelled; otherwise it measures the shape against the
        /// current board and passes the size to the canvas together with the image and position.
        /// </summary>
        public void HandleInsertText(DradarelTextShape shape, BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            if (cancel) return;

            DradarelSize shapeSize;
            // Called on _whiteboard without a null check, so it expects an initialised board.
            shape.GetSize(_whiteboard, out shapeSize);

            CanvasControl.HandleInsertText(shape, image, first, pos, hadPos, shapeSize);
        }

        public bool EndEditImage(DradarelFixedPos pos = DradarelFixedPos.DradarelFixedPosNone, bool dispose = true)
        {
            return CanvasControl.EndEditImage(pos, dispose);
        }

        public void InsertGif(DradarelGifShape shape, BitmapImage image)
        {
            CanvasControl.InsertGif(shape, image);
        }

        public event Action PhotoRequest;
        protected virtual void OnPhotoRequest()
        {
            if (PhotoRequest != null)
            {
                PhotoRequest();
            }
        }

        public event Action NotifyBackgrounVisible;
        protected virtual void OnNotifyBackgrounVisible()
        {
            if (NotifyBackgrounVisible != null)
            {
                NotifyBackgrounVisible();
            }
        }

        public void InsertShape(WhiteboardShape shape)
        {
            CanvasControl.InsertShape(shape);
        }

        /// <summary>
        /// 设置背景
        /// </summary>
        public void SetBackgroundPattern(BackgroundPattern pattern)
        {
            // A null pattern is ignored and nothing is saved.
            if (pattern == null) return;

            var info = WhiteboardInfo();
            // System and Solid record the choice in the per-mode settings, User only sets the
            // image, and Save runs after every case, including a type matching none of them.
            switch (pattern.Type)
            {
                case BackgroundPatternType.System:
                    _whiteboard.SetBackgroundPattern((byte)pattern.Pattern);

                    info.BoardType = BackgroundPatternType.System;
                    info.BoardPattern = pattern.Pattern;
                    break;
                // The converter is disposed as soon as SetBackgroundImage returns, so the board is
                // handed the image only for the length of that call.
                case BackgroundPatternType.User:
                    using (DradarelImageConverter converter = new DradarelImageConverter(pattern.PicUrl))
                    {
                        _whiteboard.SetBackgroundImage(converter.Image);
                    }
                    break;
                case BackgroundPatternType.Solid:
                    _whiteboard.SetBackgroundColor(pattern.Color);

                    info.BoardType = BackgroundPatternType.Solid;
                    info.BoardColor = pattern.Color;
                    break;
            }

            // The settings are saved even when nothing in them changed.
            WhiteboardRecordInfoManager.Save();
        }

        /// <summary>
        /// Maps the board's edit and pen mode to the canvas draw type, for example Erase while the
        /// pen mode is Fluorescence gives Stroke and not Eraser.
        /// </summary>
        private DrawType DrawState()
        {
            DradarelWhiteboardEditMode mode = _whiteboard.EditMode();
            byte penMode = _whiteboard.DradarelPenMode();
            DrawType type = DrawType.Select;
            // Select, and any edit mode not tested below, give DrawType.Select.
            if (mode == DradarelWhiteboardEditMode.Select)
            {
                type = DrawType.Select;
            }
            else if ((mode == DradarelWhiteboardEditMode.Pen || (mode == DradarelWhiteboardEditMode.Erase && penMode == (int)DradarelPenMode.Fluorescence))
                || mode == DradarelWhiteboardEditMode.Indicator)
            {
                type = DrawType.Stroke;
            }
            else if (mode == DradarelWhiteboardEditMode.Erase)
            {
                type = DrawType.Eraser;
            }

            return type;
        }
        #endregion

        #region PublicMethod

        /// <summary>
        /// 设置全屏插入的图片
        /// </summary>
        public void SetFitImage(BitmapImage image)
        {
            CanvasControl.SetFitImage(image);
        }

        /// <summary>
        /// 设置编辑模式
        /// </summary>
        public void SetEditMode(DradarelWhiteboardEditMode editMode)
        {
            _whiteboard?.SetEditMode(editMode);
        }

        /// <summary>
        /// 设置画笔颜色
        /// </summary>
        public void SetPenColor(DradarelPenColor penColor)
        {
            // The DradarelPenColor value is used as an index into SiteConst.PenColors.
            _whiteboard?.SetPenColor(SiteConst.PenColors[(int)penColor]);
        }

        /// <summary>
        /// 设置画笔类型
        /// </summary>
        public void SetPenMode(DradarelPenMode mode)
        {
            _whiteboard?.SetPenMode((byte)mode);
        }

        public void SetIndicatorIcon(byte icon)
        {
            _whiteboard?.SetIndicatorIcon(icon);
        }
        /// <summary>
        /// 设置画笔的粗细
        /// </summary>
        public void SetPenSize(float size)
        {
            _whiteboard?.SetPenSize(size);
        }

        /// <summary>
        /// 撤销
        /// </summary>
        public void Undo()
        {
            _whiteboard?.Undo();
        }

        /// <summary>
        /// 重做
        /// </summary>
        public void Redo()
        {
            _whiteboard?.Redo();
        }

        /// <summary>
        /// 清空当前屏
        /// </summary>
        public void EraseAll()
        {
            _whiteboard?.EraseAll();
        }

        public DradarelWhiteboardEditMode WhiteboardEditMode()
        {
            // With no board the edit mode is reported as Pen, the same mode InitWhiteboard starts
            // a new board in.
            return _whiteboard?.EditMode() ?? DradarelWhiteboardEditMode.Pen;
        }
        #endregion

        /// <summary>
        /// 保存临时课件
        /// </summary>
        public event Action NotifySaveTempCourse;
        protected virtual void OnNotifySaveTempCourse()
        {
            if (NotifySaveTempCourse != null)
            {
                NotifySaveTempCourse();
            }
        }

        /// <summary>
        /// 绘制模式相关
        /// </summary>
        public void StopRaser()
        {
            // Calls BeginStroke(false) and then EndStroke(false) on the board when one exists, and
            // does nothing otherwise.
            if (_whiteboard != null)
            {
                _whiteboard.BeginStroke(false);
                _whiteboard.EndStroke(false);
            }
        }

        #region WhiteboardCanvasControl

        private void WhiteboardCanvasControl_OnFlushWhitboard()
        {
            FlushWhitboard();
        }

        /// <summary>
        /// Returns zero when there is no board; otherwise it returns the board's AppendScreen
        /// result.
        /// </summary>
        private int WhiteboardCanvasControl_OnAppendOneScreen()
        {
            if (_whiteboard == null)
            {
                return 0;
            }
            return _whiteboard.AppendScreen();
        }

        /// <summary>
        /// Subscriptions are passed straight on to CanvasControl, so handlers are attached to and
        /// raised by the canvas event, not by this control.
        /// </summary>
        public event Func<bool, DradarelAnimateShape, int, int> AppendAnimation
        {
            add
            {
                CanvasControl.AppendAnimation += value;
            }
            remove
            {
                CanvasControl.AppendAnimation -= value;
            }
        }

        public event Func<DradarelGifShape, int> AppendGif
        {
            add
            {
                CanvasControl.AppendGif += value;
            }
            remove
            {
                CanvasControl.AppendGif -= value;
            }
        }

        /// <summary>
        /// Gives the canvas the current draw type from DrawState, which calls the board without a
        /// null check.
        /// </summary>
        private DrawType WhiteboardCanvasControl_OnGetDrawState()
        {
            return DrawState();
        }

        private void WhiteboardCanvasControl_OnOffsetScreen(DradarelPoint obj)
        {
            _whiteboard?.OffsetScreen(obj);
        }
        #endregion

        #region TextInsert
        /// <summary>
        /// Opens the text inserter, creating it on first use, and configures it for the given shape
        /// and position.
        /// </summary>
        private void CanvasControl_OnStartTextInsert(DradarelTextShape shape, ShapePosition pos, bool isInsert, bool hadpos)
        {
            ShowTextInserterControl();

            // The inserter is always configured with Course, whatever mode this control is in.
            _textInserterControl.Config(shape, isInsert, WhiteboardMode.Course, _whiteboard, pos, hadpos);
        }

        private TextInserterControl _textInserterControl;
        /// <summary>
        /// Creates the inserter through ViewManager only when none is open, so repeated starts
        /// reuse the same instance and its single TextInsert subscription.
        /// </summary>
        private void ShowTextInserterControl()
        {
            if (_textInserterControl == null)
            {
                _textInserterControl = ViewManager.Instance().Add<TextInserterControl>();
                _textInserterControl.TextInsert += TextInserterControl_OnTextInsert;
            }
        }

        /// <summary>
        /// The inserter is closed after every result, cancelled or not; HandleInsertText itself
        /// skips cancelled inserts.
        /// </summary>
        private void TextInserterControl_OnTextInsert(DradarelTextShape shape, BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            HandleInsertText(shape, image, first, cancel, pos, hadPos);
            HideTextInserterControl();
        }

        /// <summary>
        /// Removes the view, detaches the handler and clears the field, so the next text insert
        /// creates a new inserter.
        /// </summary>
        private void HideTextInserterControl()
        {
            if (_textInserterControl != null)
            {
                ViewManager.Instance().Remove(_textInserterControl);
                _textInserterControl.TextInsert -= TextInserterControl_OnTextInsert;
                _textInserterControl = null;
            }
        }
        #endregion
    }
}
