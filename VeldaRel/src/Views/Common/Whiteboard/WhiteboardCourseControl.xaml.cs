/*
 * Code-behind for the course-mode whiteboard screen: it turns toolbar clicks and popup choices
 * into calls on a DradarelWhiteboard, and it updates page counters, undo and redo buttons, and
 * background-music controls from callbacks. The whiteboard object arrives through the
 * ContainerControl_OnWhiteboardCreated callback, and most handlers do nothing or need it to be set
 * first; _inited, set by the init callback, gates the grid and flip toggles. Tool choices are
 * written into the shared WhiteboardInfo object, followed by WhiteboardRecordInfoManager.Save.
 * Popups are created lazily and kept. PPT and music imports run on worker threads with the main
 * window disabled, and re-enable it through the dispatcher.
 */
using VeldaRel.Bridger;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Business.ViewModel.Whiteboard;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Component.Photo;
using VeldaRel.Log;
using VeldaRel.Views.Common.Record;
using VeldaRel.Views.Container;
using Point = System.Windows.Point;
using DradarelSize = VeldaRel.Bridger.Whiteboard.DradarelSize;
using System.Windows.Threading;

namespace VeldaRel.Views.Common.Whiteboard
{
    public partial class WhiteboardCourseControl
    {
        /// <summary>
        /// Fires every 40 ms, which is 25 ticks per second, on the UI thread and drives
        /// _whiteboard.OnTimer. It is started by the init callback and StartWhiteboardTimer, and
        /// stopped by StopWhiteboardTimer and Uninitialize.
        /// </summary>
        private readonly DispatcherTimer _whiteboardTimer;
        /// <summary>
        /// Defers applying background-music volume. The slider handler only stores _volume and
        /// starts this timer; the tick reads _volume when it fires, so it applies whatever value
        /// was stored last.
        /// </summary>
        private readonly DelayTimer _volumeDelayTimer;
        /// <summary>
        /// Slider value times 100, truncated by the int cast. For example, 0.357 becomes 35.
        /// </summary>
        private int _volume;
        /// <summary>
        /// Baseline for timer_Tick. It is reset only in the constructor and in Config, never per
        /// tick.
        /// </summary>
        private int _tickCount;
        /// <summary>
        /// Passed to the insert-picture popup so it shows the course layout.
        /// </summary>
        private const WhiteboardMode Mode = WhiteboardMode.Course;

        public WhiteboardCourseControl()
        {
            InitializeComponent();

            _whiteboardTimer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(40)};
            _whiteboardTimer.Tick += timer_Tick;

            // The 300 passed here sets the deferral for applying volume changes.
            _volumeDelayTimer = new DelayTimer(300);
            _volumeDelayTimer.TimerTick += _volumeDelayTimer_TimerTick;

            // The first baseline is taken at construction. Config retakes it when a session is
            // configured.
            _tickCount = Environment.TickCount;

            // Calling the lazy accessor here creates the insert-picture popup, with its
            // InsertImage subscription, at construction time rather than on first click.
            ShowLayoutByWhiteboardMode(Mode);
        }

        /// <summary>
        /// Applies the stored volume together with the current recording time, so the change is
        /// tied to that point of the recording. Only _voice is checked here; _recorder is set
        /// together with _voice in SetVoice.
        /// </summary>
        private bool _volumeDelayTimer_TimerTick()
        {
            if (_voice != null)
            {
                var msec = _recorder.RecordingTime();
                _voice?.SetBackgroundMusicVolume(msec, _volume);
            }
            return true;
        }

        /// <summary>
        /// Passes the milliseconds elapsed since the last baseline, not since the previous tick.
        /// For example, if Config ran when TickCount was 10000 and TickCount is now 12040, OnTimer
        /// receives 2040. Nothing happens until a whiteboard has been created.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            if (_whiteboard != null)
            {
                // Subtracting two int tick counts keeps a correct difference across a TickCount
                // wrap, because unchecked int arithmetic wraps the same way.
                var interval = Environment.TickCount - _tickCount;
                _whiteboard.OnTimer(interval);
            }
        }

        /// <summary>
        /// The null-conditional call does nothing if the timer is missing. The timer field is
        /// readonly and is always assigned in the constructor.
        /// </summary>
        public void StartWhiteboardTimer()
        {
            _whiteboardTimer?.Start();
        }

        public void StopWhiteboardTimer()
        {
            _whiteboardTimer?.Stop();
        }

        void ShowLayoutByWhiteboardMode(WhiteboardMode mode)
        {
            // Creates the popup on first use and stores the mode on it.
            InsertPictureSelectPop().SetWhiteboardMode(mode);
        }

        /// <summary>
        /// Null until ContainerControl reports the created whiteboard.
        /// </summary>
        public DradarelWhiteboard Whiteboard => _whiteboard;

        /// <summary>
        /// Returns the stored course-mode settings, or a new default object when none is stored.
        /// Callers change fields on the returned object and then call
        /// WhiteboardRecordInfoManager.Save without passing it back.
        /// </summary>
        private WhiteboardInfo WhiteboardInfo()
        {
            var info = WhiteboardRecordInfoManager.Get(WhiteboardMode.Course);
            return info ?? new WhiteboardInfo();
        }

        public event Action<bool, string> WhiteboardInited;
        /// <summary>
        /// Raised from ContainerControl_OnWhiteboardInited with the success flag and message it
        /// received.
        /// </summary>
        protected virtual void OnWhiteboardInited(bool suc, string msg)
        {
            WhiteboardInited?.Invoke(suc, msg);
        }

        /// <summary>
        /// Prepares the control for a session. It clears any existing board, shows zero in both
        /// page counters, hides the preview-animation button, makes the control visible, configures
        /// the container and resets the timer baseline. Clear runs before ContainerControl.Config,
        /// so it acts on the board left from before.
        /// </summary>
        public void Config()
        {
            Clear();

            PageIndexText.Text = Convert.ToString(0);
            PageCountText.Text = Convert.ToString(0);

            PreviewNextAnimationButton.Visibility = Visibility.Collapsed;

            Visibility = Visibility.Visible;

            ContainerControl.Config();

            _tickCount = Environment.TickCount;
        }

        private void Clear()
        {
 // Does nothing before any whiteboard has been created.
 if (Whiteboard != null)
            {
                Whiteboard.Clear();
            }
        }

        /// <summary>
        /// Pushes the stored eraser, pen, color and indicator settings into their popups and the
        /// color selector. Each accessor creates its popup on first use. It runs when
        /// ContainerControl raises its config-tool-window callback, and it ends with the pen button
        /// selected.
        /// </summary>
        private void ConfigToolWindow()
        {
            WhiteboardInfo info = WhiteboardInfo();
            var eraserWindow = EraserSelectPop();
            eraserWindow.ConfigEraserSize(info.EraserSize);
            var penWindow = PenSelectPop();
            penWindow.ConfigPenMode(info.PenMode);
            penWindow.ConfigPenSize(info.PenSize);
            this.PenColorSelector.ConfigPenColor(info.PenColor);
            var indicatorWindow = IndicatorSelectPop();
            indicatorWindow.ConfigIndicatorMode(info.IndicatorMode);
            indicatorWindow.ConfigLaserSize(info.LaserSize);
            PenButton.IsSelected = true;
        }

        /// <summary>
        /// Teardown order: the container first, then the timer is stopped so OnTimer is not called
        /// during release, then the GIF list sink, the whiteboard and both manage controls are
        /// released.
        /// </summary>
        public void Uninitialize()
        {
            ContainerControl.Uninitialize();

            _whiteboardTimer?.Stop();

            ReleaseAvControlListSink();
            
            ReleaseWhiteboard();

            AnimationManageControl.Dispose();

            GifManageControl.Dispose();
        }

        /// <summary>
        /// Clears _inited before the null check, so the grid and flip toggles stop acting even when
        /// no whiteboard exists. Any image edit is then ended, the control is disabled, and import
        /// threads that are still alive are aborted and their fields cleared.
        /// </summary>
        private void ReleaseWhiteboard()
        {
            _inited = false;

            if (_whiteboard == null) return;
            
            ContainerControl.ReleaseWhiteboard();

            EndEditImage();
            
            IsEnabled = false;
            // Import thread fields are cleared only here. A thread that finished normally keeps
            // its field until the next import replaces it.
            if (_importPptThread != null && _importPptThread.IsAlive)
            {
                _importPptThread.Abort();
                _importPptThread = null;
            }

            if (_importMusicThread != null && _importMusicThread.IsAlive)
            {
                _importMusicThread.Abort();
                _importMusicThread = null;
            }
        }

        //for button status
        public event Action<bool> UndoChanged;
        /// <summary>
        /// Raises UndoChanged with whether an undo is possible.
        /// </summary>
        protected virtual void OnUndoChanged(bool can)
        {
            UndoChanged?.Invoke(can);
        }

        public event Action<bool> RedoChanged;
        protected virtual void OnRedoChanged(bool can)
        {
            RedoChanged?.Invoke(can);
        }

        public event PageIndexChangedEventHandle WhiteboardPageIndexChanged;
        /// <summary>
        /// Returns the first handler's result through the delegate call, or 0 when nobody
        /// subscribes.
        /// </summary>
        protected virtual int OnWhiteboardPageIndexChanged(int index)
        {
            var h = WhiteboardPageIndexChanged;
            return h != null ? h(index) : 0;
        }

        public event PageCountChangedEventHandle WhiteboardPageCountChanged;

        /// <summary>
        /// Same pattern as the page-index version: the delegate result is returned, and 0 is
        /// returned when there are no handlers.
        /// </summary>
        protected virtual int OnWhiteboardPageCountChanged(int count)
        {
            var h = WhiteboardPageCountChanged;
            return h != null ? h(count) : 0;
        }

        //insert
        private void OnInsertPicture(object sender, RoutedEventArgs e)
        {
            // Most toolbar handlers below repeat this pair: finish any image being edited, then
            // ask subscribers to save the temporary course before the action.
            EndEditImage();

            OnNotifySaveTempCourse();
            InsertPictureSelectPop().Show();
        }

        private void OnInsertText(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            OnNotifySaveTempCourse();

            // A new text shape starts with the first font in the library and the first pen color.
            var shape = this.Whiteboard.CreateTextShape();

            shape.SetFontName(DradarelFontLibrary.DradarelFontFamilys[0].FontName);
            shape.SetColor(SiteConst.PenColors[0]);

            // An all-default position. StartTextInsert is called with hadPos left false and first
            // left true, marking a fresh insert with no prior placement.
            var pos = new ShapePosition(new Point(), new Point(), new Point());
            StartTextInsert(shape, pos);
        }

        private void StartTextInsert(DradarelTextShape shape, ShapePosition pos, bool first = true, bool hadPos = false)
        {
            // Makes sure the inserter exists before Config is called on it.
            ShowTextInserterControl();
            _textInserterControl.Config(shape, first, WhiteboardMode.Course, _whiteboard, pos, hadPos);
        }

        private TextInserterControl _textInserterControl;
        private void ShowTextInserterControl()
        {
            // Created once through ViewManager and subscribed once. HideTextInserterControl
            // removes it and clears the field, so the next insert builds a new one.
            if (_textInserterControl == null)
            {
                _textInserterControl = ViewManager.Instance().Add<TextInserterControl>();
                _textInserterControl.TextInsert += TextInserterControl_OnTextInsert;
            }
        }

        /// <summary>
        /// The result, including the cancel flag, goes to the container first, and then the
        /// inserter is removed.
        /// </summary>
        void TextInserterControl_OnTextInsert(DradarelTextShape shape, BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            HandleInsertText(shape, image, first, cancel, pos, hadPos);
            HideTextInserterControl();
        }

        void HideTextInserterControl()
        {
            if (_textInserterControl != null)
            {
                ViewManager.Instance().Remove(_textInserterControl);
                // Unsubscribing before clearing the field stops a removed inserter from calling
                // back into this control.
                _textInserterControl.TextInsert -= TextInserterControl_OnTextInsert;
                _textInserterControl = null;
            }
        }


        public event Action<DradarelTextShape, bool, ShapePosition, bool> TextInsertRequest;
        protected virtual void OnTextInsertRequest(DradarelTextShape shape, bool first, ShapePosition pos, bool hadPos)
        {
            // Forwards a text-insert request with the same shape, flag and position arguments the
            // inserter works with.
            TextInsertRequest?.Invoke(shape, first ,pos, hadPos);
        }

        public void HandleInsertText(DradarelTextShape shape, BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            // All handling of the inserted text, including cancel and first-time placement, is
            // delegated to ContainerControl.
            ContainerControl.HandleInsertText(shape, image, first, cancel, pos,hadPos);
        }

        private void OnInsertShape(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            OnNotifySaveTempCourse();

            ShowShapeSelectControl();
            // Shows the shape picker with the current stored settings and the course mode.
            _shapeSelectControl.Show(WhiteboardInfo(), WhiteboardMode.Course);
        }

        private ShapeSelectControl _shapeSelectControl;

        private void ShowShapeSelectControl()
        {
            // Same lifecycle as the text inserter: it is added and subscribed once here, then
            // removed, unsubscribed and cleared in HideShapeSelectControl.
            if (_shapeSelectControl == null)
            {
                _shapeSelectControl = ViewManager.Instance().Add<ShapeSelectControl>();
                _shapeSelectControl.InsertShape += ShapeSelectControl_OnInsertShape;
            }
        }

        private void HideShapeSelectControl()
        {
            if (_shapeSelectControl != null)
            {
                ViewManager.Instance().Remove(_shapeSelectControl);
                _shapeSelectControl.InsertShape -= ShapeSelectControl_OnInsertShape;
                _shapeSelectControl = null;
            }
        }

        void ShapeSelectControl_OnInsertShape(WhiteboardShape shape)
        {
            // A null shape means nothing was chosen. The picker is hidden in both cases.
            if (shape != null)
            {
                InsertShape(shape);
            }
            HideShapeSelectControl(); 
        }

        private void OnSelectErase(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            OnNotifySaveTempCourse();

            // When the sender's IsSelected is true, the eraser popup opens under the button.
            // Otherwise the last popup choice is applied directly without opening it.
            if (((SelectRadioButton)sender).IsSelected)
            {
                EraserSelectPop().PlacementTarget = (UIElement)sender;
                EraserSelectPop().Show();
            }
            else
            {
                // Pixel erasing is a pen mode (Erase) inside Pen edit mode, while stroke erasing
                // is its own edit mode.
                if (EraserSelectPop().EraserRadRadioButton.IsChecked == true)
                {
                    // The PenSize enum value is used as an index. For example, a value of 2 picks
                    // SiteConst.EraserWeights[2].
                    var size = (int)EraserSelectPop().PenSize;
                    SetEditMode(DradarelWhiteboardEditMode.Pen);
                    SetPenMode(DradarelPenMode.Erase);
                    SetPenSize(SiteConst.EraserWeights[size]);

                    var info = WhiteboardInfo();
                    info.EraserSize = EraserSelectPop().PenSize;
                    WhiteboardRecordInfoManager.Save();
                }
                else
                {
                    SetEditMode(DradarelWhiteboardEditMode.Erase);
                }
            }
        }

        private void OnSelect(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            OnNotifySaveTempCourse();

            // Switches to select mode; no popup is involved.
            SetEditMode(DradarelWhiteboardEditMode.Select);
        }

        private void OnSelectPen(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            OnNotifySaveTempCourse();

            var penWindow = PenSelectPop();
            // Same split as the eraser: open the popup when IsSelected is true, otherwise restore
            // the popup's last mode and size.
            if (((SelectRadioButton) sender).IsSelected)
            {
                penWindow.PlacementTarget = (UIElement)sender;
                penWindow.Show();
            }
            else
            {
                var mode = penWindow.PenMode;
                SetEditMode(DradarelWhiteboardEditMode.Pen);
                SetPenMode(mode);
                var weight = (int)penWindow.PenSize;
                // The enum value indexes SiteConst.PenWeights, the table for pens, not the eraser
                // table.
                SetPenSize(SiteConst.PenWeights[weight]);
                
                var info = WhiteboardInfo();
                // Pen color comes from stored info rather than the popup, and the selector is
                // updated first so the UI matches the board.
                PenColorSelector.ConfigPenColor(info.PenColor);
                SetPenColor(info.PenColor);
                info.PenMode = mode;
                WhiteboardRecordInfoManager.Save();
            }
        }

        private void OnSelectIndicator(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            OnNotifySaveTempCourse();

            var eraserWindow = IndicatorSelectPop();
            if (((SelectRadioButton)sender).IsSelected)
            {
                eraserWindow.Show();
            }
            else
            {
                SetEditMode(DradarelWhiteboardEditMode.Indicator);
                // Laser uses a pen size. The arrow and aperture variants both use IconIndicator
                // mode and differ only in the icon number, 1 or 2.
                switch (eraserWindow.IndicatorMode)
                {
                    case IndicatorMode.Laser:
                        SetPenMode(DradarelPenMode.Laser);
                        SetPenSize(SiteConst.PenWeights[(int)eraserWindow.PenSize]);
                        break;
                    case IndicatorMode.Indicator:
                        SetPenMode(DradarelPenMode.IconIndicator); //指示箭头
                        SetIndicatorIcon(1);
                        break;
                    case IndicatorMode.Aperture:
                        SetPenMode(DradarelPenMode.IconIndicator);
                        SetIndicatorIcon(2);
                        break;
                }

                var info = WhiteboardInfo();
                // Indicator mode keeps its own color, LaserColor, separate from PenColor, and that
                // color is shown in the selector and applied to the board.
                PenColorSelector.ConfigPenColor(info.LaserColor);
                SetPenColor(info.LaserColor);
            }
        }

        private void OnAddOnePage(object sender, RoutedEventArgs e)
        {
            //add page of course
            EndEditImage();

            OnNotifySaveTempCourse();

            // Adds a page to the course. Page counters are refreshed by the container's page-count
            // callback, not here.
            _whiteboard.AppendPage();

        }

        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            EndEditImage();
            var penWindow = PenSelectPop();
            WhiteboardInfo info = WhiteboardInfo();

            // In indicator mode only the laser color is stored. Otherwise the board is switched to
            // pen mode with the popup's mode and size, and both the mode and the pen color are
            // stored. The color is applied to the board in both cases.
            if (_whiteboard.EditMode() != DradarelWhiteboardEditMode.Indicator)
            {
                SetEditMode(DradarelWhiteboardEditMode.Pen);
                var mode = penWindow.PenMode;
                SetEditMode(DradarelWhiteboardEditMode.Pen);
                SetPenMode(mode);
                var weight = (int) penWindow.PenSize;
                SetPenSize(SiteConst.PenWeights[weight]);
                // Selects the pen button so the toolbar matches the switch to pen mode.
                PenButton.IsSelected = true;

                info.PenMode = mode;
                info.PenColor = color;
            }
            else
            {
                info.LaserColor = color;
            }

            WhiteboardRecordInfoManager.Save();

            // Applied after Save, whichever branch ran.
            SetPenColor(color);
        }

        private void OnUndo(object sender, RoutedEventArgs e)
        {
            // Ends any image edit first so the undo acts on committed content.
            EndEditImage();
            Undo();
        }

        private void OnRedo(object sender, RoutedEventArgs e)
        {
            EndEditImage();
            Redo();
        }

        private void OnSwitchPage(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            OnNotifySaveTempCourse();

            // Scrolls the page list to the current page before showing it.
            SwitchPagePop().ScrollCurrentPage();
            SwitchPagePop().Show();
        }

        /// <summary>
        /// Returns ContainerControl's result. The defaults request no fixed position and disposal
        /// of the edited image.
        /// </summary>
        public bool EndEditImage(DradarelFixedPos pos = DradarelFixedPos.DradarelFixedPosNone, bool dispose = true)
        {
            return ContainerControl.EndEditImage(pos,dispose);
        }

        private SwitchPagePop _switchPageWindow;
        private SwitchPagePop SwitchPagePop()
        {
            // Lazy accessor: the popup is built, subscribed and kept for the control's lifetime.
            // StaysOpen false makes the WPF popup close on an outside click.
            if (_switchPageWindow != null) return _switchPageWindow;
            _switchPageWindow = new SwitchPagePop
            {
                StaysOpen = false,
                PlacementTarget = SwitchPageButton,
                Placement = PlacementMode.Bottom,
                HorizontalOffset = -120
            };
            _switchPageWindow.PageCountSwitch += _switchPageWindow_PageCountSwitch;
            return _switchPageWindow;
        }

        private void _switchPageWindow_PageCountSwitch(int index)
        {
            // The popup supplies the target index directly. Counters update later through the
            // page-index callback.
            if (_whiteboard != null)
            {
                _whiteboard.SetPageIndex(index);
            }
        }

        private IndicatorSelectPop _indicatorWindow;

        private IndicatorSelectPop IndicatorSelectPop()
        {
            // Created once with the indicator button as the placement target. The change handler
            // is attached only at creation, so it is never attached twice.
            if (_indicatorWindow != null) return _indicatorWindow;
            _indicatorWindow = new IndicatorSelectPop
            {
                StaysOpen = false,
                PlacementTarget = IndicatorButton
            };
            _indicatorWindow.IndicatorChanged += _indicatorWindow_IndicatorChanged;
            return _indicatorWindow;
        }

        private void _indicatorWindow_IndicatorChanged(IndicatorMode mode, PenSize size)
        {
            // Ignored until a whiteboard exists. The chosen mode is stored for all three cases,
            // but a size is stored only for the laser.
            if (_whiteboard == null) return;
            SetEditMode(DradarelWhiteboardEditMode.Indicator);
            WhiteboardInfo info = WhiteboardInfo();
            switch (mode)
            {
                case IndicatorMode.Laser:
                    SetPenMode(DradarelPenMode.Laser);
                    // The laser size indexes SiteConst.IndicatorWeights here.
                    SetPenSize(SiteConst.IndicatorWeights[(int)size]);
                    info.IndicatorMode = IndicatorMode.Laser;
                    info.LaserSize = size;
                    break;
                case IndicatorMode.Indicator:
                    info.IndicatorMode = IndicatorMode.Indicator;
                    SetPenMode(DradarelPenMode.IconIndicator);
                    SetIndicatorIcon(1);
                    break;
                case IndicatorMode.Aperture:
                    info.IndicatorMode = IndicatorMode.Aperture;
                    SetPenMode(DradarelPenMode.IconIndicator);
                    SetIndicatorIcon(2);
                    break;
            }

            WhiteboardRecordInfoManager.Save();
        }

        private EraserSelectPop _eraserWindow;

        private EraserSelectPop EraserSelectPop()
        {
            // Created once with the eraser button as the placement target and opens below it.
            if (_eraserWindow != null) return _eraserWindow;
            _eraserWindow = new EraserSelectPop
            {
                StaysOpen = false,
                PlacementTarget = EraserButton,
                Placement = PlacementMode.Bottom
            };
            _eraserWindow.EraserChanged += _eraserWindow_EraserChanged;
            return _eraserWindow;
        }

        private void _eraserWindow_EraserChanged(EraserMode mode, PenSize size)
        {
            // Unlike the pen and indicator handlers, this one has no whiteboard null check; the
            // Set and Erase wrappers themselves skip a missing board.
            switch (mode)
            {
                case EraserMode.Eraser:
                    SetEditMode(DradarelWhiteboardEditMode.Pen);
                    SetPenMode(DradarelPenMode.Erase);
                    SetPenSize(SiteConst.EraserWeights[(int)size]);

                    var info = WhiteboardInfo();
                    info.EraserSize = size;
                    WhiteboardRecordInfoManager.Save();
                    break;
                case EraserMode.Stroke:
                    SetEditMode(DradarelWhiteboardEditMode.Erase);
                    break;
                // Clearing the screen ends any image edit and erases everything, but leaves the
                // current edit mode unchanged.
                case EraserMode.Screen:
                    EndEditImage();
                    EraseAll();
                    break;
            }
        }

        private PenSelectPop _penWindow;
        private PenSelectPop PenSelectPop()
        {
            // Created once with the pen button as the placement target.
            if (_penWindow != null) return _penWindow;
            _penWindow = new PenSelectPop
            {
                StaysOpen = false,
                PlacementTarget = PenButton
            };
            _penWindow.PenChanged += _penWindow_PenChanged;
            return _penWindow;
        }

        private void _penWindow_PenChanged(DradarelPenMode mode, PenSize size)
        {
            // Stores both the mode and the size, unlike the pen button path, which stores only the
            // mode.
            if (_whiteboard == null) return;
            SetEditMode(DradarelWhiteboardEditMode.Pen);
            SetPenMode(mode);
            var weight = (int)size;
            SetPenSize(SiteConst.PenWeights[weight]);

            WhiteboardInfo info = WhiteboardInfo();
            info.PenMode = mode;
            info.PenSize = size;
            WhiteboardRecordInfoManager.Save();
        }

        private InsertPictureSelectPop _insertPictureSelectPop;
        private InsertPictureSelectPop InsertPictureSelectPop()
        {
            // Created once with the insert-picture button as the placement target. The constructor
            // triggers this first call.
            if (_insertPictureSelectPop != null) return _insertPictureSelectPop;
            _insertPictureSelectPop = new InsertPictureSelectPop
            {
                StaysOpen = false,
                PlacementTarget = InsertPictureButton,
            };
            _insertPictureSelectPop.InsertImage += InsertPictureSelectPop_InsertImage;
            return _insertPictureSelectPop;
        }

        void InsertPictureSelectPop_InsertImage(ImageAction action)
        {
            // Routes each popup action to its handler. ScreenCapture2 minimizes the main window
            // before capturing, and ScreenCapture does not.
            switch (action)
            {
                case ImageAction.Photo:
                    OnPhoto();
                    break;
                case ImageAction.InsertPicture:
                    OnSelectPicture();
                    break;
                case ImageAction.Background:
                    OnInsertBackground();
                    break;
                case ImageAction.Watermark:
                    OnSelectWatermark();
                    break;
                case ImageAction.ScreenCapture:
                    OnScreenCapture();
                    break;
                case ImageAction.ScreenCapture2:
                    OnScreenCapture(true);
                    break;
                case ImageAction.ImportPpt:
                    OnImportPpt();
                    break;
            }
        }

        private void OnSelectPicture()
        {
            var file = FileFilterDialog.OpenPictureWithGif("选择图片", "图片文件|*.jpg;*.bmp;*.png;*.gif|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png|gif文件|*.gif");
            // A blank path means the dialog was cancelled.
            if (string.IsNullOrWhiteSpace(file))
            {
                return;
            }
            EndEditImage();
            //gif 处理    
            var fileExt = Path.GetExtension(file);
            // The extension is compared case-insensitively, so ".GIF" also takes the GIF route.
            if (string.Compare(".gif", fileExt, StringComparison.OrdinalIgnoreCase) == 0)
            {
                FileInfo gifFileInfo = new FileInfo(file);
                // The file size is checked against SiteConst.MaxGifFileLenth before a shape is
                // created, and larger files are rejected with a toast.
                if (gifFileInfo.Length > SiteConst.MaxGifFileLenth)
                {
                    Toaster.Toast(this, "您插入的gif文件超过5M，请重新选择。");
                    return;
                }
                var gifShape = _whiteboard.CreateGifShape(file);
                if (gifShape == null)
                {
                    ToastMessage("");
                    return;
                }

                // The GIF shape goes to the container together with its thumbnail. Other images
                // are loaded as a bitmap and fitted.
                var image = gifShape.AvShapeThumbnail();
                ContainerControl.InsertGif(gifShape, image);
            }
            else
            {

                var image = BitmapImageLoader.Create(file);

                SetFitImage(image);
            }
        }

        private void OnPhoto()
        {
            // Opens the camera viewer only when a video capture device is reported, and otherwise
            // shows a message box.
            if (PhotoViewer.HadVideoCapture())
            {
                ShowPhotoViewer();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。");
            }
        }

        public event Action PhotoRequest;
        protected virtual void OnPhotoRequest()
        {
            // Raises PhotoRequest with no arguments.
            PhotoRequest?.Invoke();
        }

        private PhotoViewer _photoViewer;
        private void ShowPhotoViewer()
        {
            // Added, initialized and subscribed once. HidePhotoViewer tears it down after each
            // photo, so Init runs for every new viewer.
            if (_photoViewer == null)
            {
                _photoViewer = ViewManager.Instance().Add<PhotoViewer>();
                _photoViewer.Init();
                _photoViewer.PhotoFinish += PhotoViewer_PhotoFinish;
            }
        }

        private void HidePhotoViewer()
        {
            if (_photoViewer != null)
            {
                _photoViewer.PhotoFinish -= PhotoViewer_PhotoFinish;
                ViewManager.Instance().Remove(_photoViewer);
                _photoViewer = null;
            }
        }

        void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            HandlePhotoResult(ok, image);
            HidePhotoViewer();
        }

        public void HandlePhotoResult(bool ok, BitmapImage image)
        {
            // Nothing is inserted when the photo was cancelled or produced no image.
            if (ok && image != null)
            {
                SetFitImage(image);
            }
        }

        private BackgroundPatternControl _backgroundPatternControl;
        private void OnInsertBackground()
        {
            ShowBackgroundPatternControl();
            // Init runs each time, including on an existing control.
            _backgroundPatternControl.Init();
        } 

        private void ShowBackgroundPatternControl()
        {
            if (_backgroundPatternControl == null)
            {
                _backgroundPatternControl = ViewManager.Instance().Add<BackgroundPatternControl>();
                _backgroundPatternControl.BackgroundPatternChanged += BackgroundPatternControl_OnBackgroundPatternChanged;
            }
        }

        private void HideBackgroundPatternControl()
        {
            if (_backgroundPatternControl != null)
            {
                ViewManager.Instance().Remove(_backgroundPatternControl);
                _backgroundPatternControl.BackgroundPatternChanged -= BackgroundPatternControl_OnBackgroundPatternChanged;
                _backgroundPatternControl = null;
            }
        }

        void BackgroundPatternControl_OnBackgroundPatternChanged(BackgroundPattern pattern)
        {
            // A null pattern means the picker was closed without a choice. The control is hidden
            // either way.
            if (pattern != null)
            {
                SetBackgroundPattern(pattern);
            }
            HideBackgroundPatternControl();
        }

        private void OnSelectWatermark()
        {
            // Opens the watermark popup, which offers delete or choose-image.
            WatermarkPop().Show();
        }

        private void OnScreenCapture(bool hide=false)
        {
            try
            {
                if (hide)
                {
                    // Minimizing first keeps the main window out of the capture. The notify
                    // handler restores it.
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                }
                // The subscription is made before Capture(0) and removed by the handler itself, so
                // each capture attaches the handler once and detaches it once notified.
                DradarelScreenCapture.Instance().ScreenCaptureNotify += WhiteboardControl_ScreenCaptureNotify;
                DradarelScreenCapture.Instance().Capture(0);


            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        void WhiteboardControl_ScreenCaptureNotify(bool suc, BitmapImage image)
        {
            // The window is restored whether or not the capture succeeded.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
            if (suc)
            {
                SetFitImage(image);
            }
            DradarelScreenCapture.Instance().ScreenCaptureNotify -= WhiteboardControl_ScreenCaptureNotify;
        }

        private Thread _importPptThread;

        private void OnImportPpt()
        {
            // A blank path means the dialog was cancelled, and the import is confirmed before it
            // starts because it cannot be stopped once begun.
            var file = FileFilterDialog.OpenPpt("选择PPT", "PPT文件|*.ppt;*.pptx");
            if (string.IsNullOrWhiteSpace(file))
            {
                return;
            }

            if (MessageBoxResult.No == MessageBox.Show(Application.Current.MainWindow, "确定要导入" + file + "文件吗？开始导入后将不能取消", "", MessageBoxButton.YesNo))
            {
                return;
            }

            // The window is disabled and the progress grid shown before the thread starts. The
            // worker's finally block undoes both.
            Application.Current.MainWindow.IsEnabled = false;
            ImportFileGrid.Visibility = Visibility.Visible;
            LogHelper.Write("ImportPptThread IsEnabled False");
            _importPptThread = new Thread(() => ImportPptThread(file));
            _importPptThread.Start();
        }

        /// <summary>
        /// Runs off the UI thread. The finally block returns to the dispatcher because WPF elements
        /// can only be changed on their own thread, and it re-enables the UI on failure as well.
        /// </summary>
        private void ImportPptThread(string file)
        {
            LogHelper.Write("ImportPptThread");
            try
            {
                Whiteboard.ImportOfficeFle(DradarelMsOfficeFileType.DradarelMsOfficeFileTypePpt, file);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            finally
            {

                // Queued at Background priority, so it runs after pending higher-priority UI work.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    ImportFileGrid.Visibility = Visibility.Collapsed;
                    Application.Current.MainWindow.IsEnabled = true;
                    LogHelper.Write("ImportPptThread IsEnabled True");
                }));
            }
        }

        /// <summary>
        /// Set only by SetVoice, and only when both arguments are non-null, so the two are assigned
        /// together.
        /// </summary>
        private DradarelVoice _voice;
        private DradarelRecorder _recorder;

        /// <summary>
        /// Ignores the call unless both voice and recorder are given. The music row is shown only
        /// when a nickname exists. Volume is scaled to 0..1 for the control, so 80 becomes 0.8.
        /// </summary>
        public void SetVoice(DradarelVoice voice, int time, DradarelRecorder recorder)
        {
            if (voice == null || recorder == null)
            {
                return;
            }
            _voice = voice;
            _recorder = recorder;

            _voice.SetBackgroundMusicProgress += _voice_SetBackgroundMusicProgress;
            _voice.SetBackgroundMusicCompleted += _voice_SetBackgroundMusicCompleted;
            var name = _voice.BackgroundMusicNickName();
            if (!string.IsNullOrEmpty(name))
            {
                BgmVolumeControl.SetMusicName(name);
                var volume = _voice.BackgroundMusicVolume(time);
                BgmVolumeControl.SetMusicVolume(volume / 100d);
                BgmVolumeControl.Visibility = Visibility.Visible;
            }
        }

        // 继续录制 加载课件音乐
        public void ContinueMusic(int time)
        {
            // Reloads the name and the volume at the given time for the music of a course whose
            // recording continues.
            if (_voice == null)
            {
                return;
            }
            var name = _voice.BackgroundMusicNickName();
            BgmVolumeControl.SetMusicName(name);
            var volume = _voice.BackgroundMusicVolume(time);
            BgmVolumeControl.SetMusicVolume(volume / 100d);
        }

        /// <summary>
        /// Updates the import progress display. The P format multiplies by 100, so 0.42 displays as
        /// about 42 percent with two decimals. The bar receives the raw value.
        /// </summary>
        private bool _voice_SetBackgroundMusicProgress(float progress)
        {
            this.ImportProgressBar.Value = progress;
            ImportTextBlock.Text = string.Format("正在转换背景音乐:{0:P}", progress);
            return true;
        }

        /// <summary>
        /// Ends a music import: it re-enables the window and hides the grid. On success it reads
        /// the volume at the current recording time into the control, and on failure it shows the
        /// description. The MarshalAs attribute marshals the bool as one byte.
        /// </summary>
        private void _voice_SetBackgroundMusicCompleted([MarshalAs(UnmanagedType.I1)] bool suc, string desc)
        {
            Application.Current.MainWindow.IsEnabled = true;
            ImportFileGrid.Visibility = Visibility.Collapsed;
            if (suc)
            {
                if (_recorder != null && _voice != null)
                {
                    var time = _recorder.RecordingTime();
                    var volume = _voice.BackgroundMusicVolume(time);
                    BgmVolumeControl.SetMusicVolume(volume / 100d);
                }
                BgmVolumeControl.Visibility = Visibility.Visible;
            }
            else
            {
                ToastMessage(desc);
            }
        }

        Thread _importMusicThread;
        WatermarkPop _watermarkPop;
        private void OnImportMusic()
        {
            // A failed temp-course replace leaves no recorder, and no music can be imported then.
            if (_recorder == null || _voice == null)
            {
                return;
            }

            var file = FileFilterDialog.OpenMusicFile("选择音乐文件", "音乐文件|*.wav;*.mp3;*.wma;");
            if (string.IsNullOrWhiteSpace(file))
            {
                return;
            }

            FileInfo fileInfo = new FileInfo(file);
            var fileLenth = fileInfo.Length;
            // Files over SiteConst.MaxAudioFileLenth are rejected before confirmation.
            if (fileLenth > SiteConst.MaxAudioFileLenth)
            {
                Toaster.Toast(this, "您导入的音频文件超过10M，请重新选择。");
                return;
            }

            if (MessageBoxResult.No == MessageBox.Show(Application.Current.MainWindow, "确定要导入" + file + "文件吗？开始导入后将不能取消", "", MessageBoxButton.YesNo))
            {
                return;
            }

            Application.Current.MainWindow.IsEnabled = false;
            ImportFileGrid.Visibility = Visibility.Visible;
            LogHelper.Write("ImportMusciThread IsEnabled False");

            FileInfo musicFileInfo = new FileInfo(file);
            var fileName = musicFileInfo.Name;

            // The music row shows the file name as soon as the import starts.
            BgmVolumeControl.SetMusicName(fileName);

            // Recording is paused before the import thread starts. This file does not resume it.
            _recorder.PauseRecord();
            _importMusicThread = new Thread(() => ImportMusicThread(file));
            _importMusicThread.Start();
        }

        /// <summary>
        /// Sets the background music from the worker thread. Completion is also reported through
        /// SetBackgroundMusicCompleted, and both that handler and this finally block re-enable the
        /// window.
        /// </summary>
        private void ImportMusicThread(string file)
        {
            LogHelper.Write("ImportMusicThread");
            try
            {
                FileInfo fileInfo = new FileInfo(file);
                var fileName = fileInfo.Name;

                _voice.SetBackgroundMusic(file, fileName);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            finally
            {

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    ImportFileGrid.Visibility = Visibility.Collapsed;
                    Application.Current.MainWindow.IsEnabled = true;
                    LogHelper.Write("ImportMusicThread IsEnabled True");
                }));
            }
        }

        private void BgmVolumeControl_OnDeleteMusic()
        {
            // Music is removed only after a Yes answer.
            var result = MessageBox.Show(Application.Current.MainWindow, "是否删除背景音乐？", "提示", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            _voice?.RemoveMusic();
            BgmVolumeControl.Visibility = Visibility.Collapsed;
        }

        private void BgmVolumeControl_OnMusicVolumeChanged(double value)
        {
            // Ignored without a voice and recorder, which keeps the delay-timer tick from running
            // without them.
            if (_recorder == null || _voice == null)
            {
                return;
            }

            _volume = (int)(value * 100);
            _volumeDelayTimer.Start();
        }

        public void InsertShape(WhiteboardShape shape)
        {
            // Shape insertion is delegated to ContainerControl.
            ContainerControl.InsertShape(shape);
        }

        private WatermarkPop WatermarkPop()
        {
            // Created once with the insert-picture button as the placement target. StaysOpen is
            // left at its default.
            if (_watermarkPop != null) return _watermarkPop;
            _watermarkPop = new WatermarkPop { PlacementTarget = InsertPictureButton };
            _watermarkPop.NotifyWatermarkChanged += _watermarkPop_NotifyWatermarkChanged;
            return _watermarkPop;
        }

        void _watermarkPop_NotifyWatermarkChanged(bool delete)
        {
            // The popup reports either a delete or a request to choose a new image.
            if (delete)
            {
                _whiteboard.DeleteWatermark();
            }
            else
            {
                var file =
                    FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
                if (string.IsNullOrWhiteSpace(file)) return;
                // The converter is disposed when the using block ends, right after SetWatermark,
                // so the pointer is valid only for that call.
                using (var converter = new DradarelImagePtrConverter(file))
                {
                    var ptr = converter.Ptr;
                    _whiteboard.SetWatermark(ref ptr);
                }
            }
        }

        public void SetBackgroundPattern(BackgroundPattern pattern)
        {
            // A null pattern is ignored. Only the System and Solid cases write to info; the User
            // case applies the image alone.
            if (pattern == null) return;
            var info = WhiteboardInfo();

            switch (pattern.Type)
            {
                case BackgroundPatternType.System:
                    // The pattern value is cast to byte for the whiteboard call.
                    _whiteboard.SetBackgroundPattern((byte)pattern.Pattern);
                    info.BoardType = BackgroundPatternType.System;
                    info.BoardPattern = pattern.Pattern;
                    break;
                case BackgroundPatternType.User:
                    using (var converter = new DradarelImageConverter(pattern.PicUrl))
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

            WhiteboardRecordInfoManager.Save();
        }

        private void OnPreviousPage(object sender, RoutedEventArgs e)
        {
            if (_whiteboard == null) return;
            // Steps one page from the current index. The previous and next buttons are enabled or
            // disabled by the page callbacks, for example disabled at index 0 and at the last
            // index.
            int index = _whiteboard.PageIndex();
            SetPageIndex(index - 1);
        }

        private void OnNextPage(object sender, RoutedEventArgs e)
        {
            if (_whiteboard == null) return;
            int index = _whiteboard.PageIndex();
            SetPageIndex(index + 1);
        }

        private void SetPageIndex(int index)
        {
            // Every page change, whether from the arrows or this helper, ends image editing and
            // requests a temp save first.
            EndEditImage();

            OnNotifySaveTempCourse();

            _whiteboard.SetPageIndex(index);
        }

        private void EnablePreviousPageButton(bool enable)
        {
            PreviousPageButton.IsEnabled = enable;
        }

        private void EnableNextPageButton(bool enable)
        {
            NextPageButton.IsEnabled = enable;
        }

        public void SetFitImage(BitmapImage image)
        {
            ContainerControl.SetFitImage(image);
        }

        //whiteboard content managenment
        public void SetEditMode(DradarelWhiteboardEditMode editMode)
        {
            _whiteboard?.SetEditMode(editMode);
        }

        public void SetPenColor(DradarelPenColor penColor)
        {
            // The enum value indexes SiteConst.PenColors, so the enum order must match that table.
            _whiteboard?.SetPenColor(SiteConst.PenColors[(int) penColor]);
        }

        public void SetPenMode(DradarelPenMode mode)
        {
            // The pen mode enum is passed as its byte value.
            _whiteboard?.SetPenMode((byte) mode);
        }

        public void SetIndicatorIcon(byte icon)
        {
            _whiteboard?.SetIndicatorIcon(icon);
        }

        public void SetPenSize(float size)
        {
            _whiteboard?.SetPenSize(size);
        }

        public void Undo()
        {
            _whiteboard?.Undo();
        }

        public void Redo()
        {
            _whiteboard?.Redo();
        }

        public void EraseAll()
        {
            _whiteboard?.EraseAll();
        }

        public DradarelWhiteboardEditMode WhiteboardEditMode()
        {
            if (_whiteboard != null) return _whiteboard.EditMode();
            // Reports Pen when no whiteboard exists.
            return DradarelWhiteboardEditMode.Pen;
        }

        private void ToastMessage(string message, int interval = 2000)
        {
            // Shows the message centered for interval milliseconds, 2000 by default.
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, interval);
        }

        //tempdata
        public event Action NotifySaveTempCourse;
        protected virtual void OnNotifySaveTempCourse()
        {
            // Raised before most toolbar actions so subscribers can save the temporary course.
            NotifySaveTempCourse?.Invoke();
        }

        //gif
        private void ConfigGifData()
        {
            // Loads the GIF controls of the current page. It is called from the page-index
            // callback.
            var avControlList = _whiteboard.CurrentAvControlList();
            GifManageControl.ConfigGifData(avControlList);
        }

        private void ReleaseAvControlListSink()
        {
            GifManageControl.ReleaseAvControlListSink();
        }

        public void ShowGifControl(bool visible)
        {
            GifManageControl.Show(visible);
        }

        //animation
        private void ConfigAnimateData()
        {
            // Loads the animated shapes of the current page into the animation panel.
            var list = _whiteboard.CurrentAnimateShapeList();
            AnimationManageControl.ConfigAnimateData(list);
        }

        public void ShowAnimationControl(bool visible)
        {
            AnimationManageControl.Show(visible);
        }

        private void OnPreviewNextAnimation(object sender, RoutedEventArgs e)
        {
            // A nonzero result is treated as failure, and its code is shown in the toast.
            var ret = AnimationManageControl.PreviewNext();
            if (ret !=  0)
            {
                ToastMessage("播放下一个动画失败：" + ret);
            }
        }

        private void AnimationManageControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue carries the new IsVisible value.
            ShowPreviewAnimationButton((bool) e.NewValue, _recording);
        }


        private void ShowPreviewAnimationButton(bool visible, bool recording)
        {
            // The preview button appears only when the animation panel is visible and recording is
            // on. With bool operands, & gives the same result as &&.
            if (visible & recording)
            {
                PreviewNextAnimationButton.Visibility = Visibility.Visible;
            }
            else
            {
                PreviewNextAnimationButton.Visibility = Visibility.Collapsed;
            }
        }

        private bool _recording;
        /// <summary>
        /// The recording flag is stored here because the visibility handler reads it later.
        /// </summary>
        public void SetRecording(bool recording)
        {
            _recording = recording;
            AnimationManageControl.SetRecording(recording);
            ShowPreviewAnimationButton(AnimationManageControl.Visibility == Visibility.Visible, _recording);
        }


        private void OnDeletePage(object sender, RoutedEventArgs e)
        {
            if (_whiteboard == null) return;
            var result = MessageBox.Show(Application.Current.MainWindow, "删除此页面，将无法恢复，确实删除？", "提示", MessageBoxButton.YesNo);
            if (result != MessageBoxResult.Yes) return;
            var ret = _whiteboard.RemovePage(DradarelWhiteboardRemovePageType.Current);
            // Only these two codes produce a message. Any other result, including success, shows
            // nothing here.
            if (ret == DradarelSiteConst.DradarelErrorWhiteboardCantRemoveTemplatePage)
            {
                ToastMessage("该页面不能删除");
            }
            else if (ret == DradarelSiteConst.DradarelErrorWhiteboardCantRemoveAllPage)
            {
                ToastMessage("最后一页不能删除");
            }
        }

        private void OnSwitchPagePos(object sender, RoutedEventArgs e)
        {
            EndEditImage();
            ShowPagePositionPop();
        }

        private PagePositionPop _pagePositionPop;
        private void ShowPagePositionPop()
        {
            // Created once with offsets relative to its button, and shown again on each click.
            if (_pagePositionPop == null)
            {
                _pagePositionPop = new PagePositionPop
                {
                    StaysOpen = false,
                    PlacementTarget = SwitchPagePosButton,
                    HorizontalOffset = -90,
                    VerticalOffset = 10
                };
                _pagePositionPop.PagePositionChange += OnPagePositionChange;
            }
            _pagePositionPop.Show();
        }

        private void OnPagePositionChange(DradarelWhiteboardInsertPageType pos)
        {
            if (_whiteboard != null)
            {
                // Inserts a page at the position chosen in the popup.
                _whiteboard.InsertPage(pos);
            }
        }

        public void StopRaser()
        {
            // Calls BeginStroke(false) and EndStroke(false) back to back, with no points added
            // between them.
            if (_whiteboard != null)
            {
                _whiteboard.BeginStroke(false);
                _whiteboard.EndStroke(false);
            }
        }

        private void GridButton_OnChecked(object sender, RoutedEventArgs e)
        {
            // Toggle events can fire before the whiteboard reports init, and after
            // ReleaseWhiteboard clears _inited. The guard keeps those from reaching the board.
            if (!_inited) return;
            EndEditImage();
            _whiteboard?.ShowGrid(true);
        }

        private void GridButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            EndEditImage();
            _whiteboard?.ShowGrid(false);
        }

        private void FlipEffectButton_OnChecked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            EndEditImage();
            _whiteboard?.SwitchPageTransition(true);
        }

        private void FlipEffectButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (!_inited) return;
            EndEditImage();
            _whiteboard?.SwitchPageTransition(false);
        }

        private void OnInsertBgm(object sender, RoutedEventArgs e)
        {
            EndEditImage();

            // Ends any image edit and then runs the music import with its checks and confirmation.
            OnImportMusic();
        }

        private DradarelSize ContainerControl_OnGetWhiteBoardSize()
        {
            // The board size always comes from the SiteConst width and height constants.
            var size = new DradarelSize
            {
                w = SiteConst.WhiteboardWidth,
                h = SiteConst.WhiteboardHeight
            };
            return size;
        }

        private void ContainerControl_OnConfigToolWindow()
        {
            // Lets the container trigger loading of the stored tool settings.
            ConfigToolWindow();
        }

        private void ContainerControl_OnUndoChanged(bool can)
        {
            // Enables or disables the undo button from the container's report.
            UndoButton.IsEnabled = can;
        }

        private void ContainerControl_OnRedoChanged(bool can)
        {
            RedoButton.IsEnabled = can;
        }

        private int ContainerControl_OnWhiteboardPageCountChanged(int count)
        {
            // The next button is enabled only when a page follows the current one. For example,
            // index 2 with count 3 gives 2 < 2, which is false, so it is disabled.
            PageCountText.Text = Convert.ToString(count);
            var index = _whiteboard.PageIndex();
            SwitchPagePop().SetPage(index, count);
            EnableNextPageButton(index < count - 1);
            return 0;
        }

        private int ContainerControl_OnWhiteboardPageIndexChanged(int index)
        {
            // Animation and GIF lists are reloaded per page, so each page shows only its own
            // items.
            ConfigAnimateData();

            ConfigGifData();

            // Pages are stored from zero and shown from one, so index 0 displays as 1.
            PageIndexText.Text = Convert.ToString(index + 1);
            var count = _whiteboard.PageCount();
            SwitchPagePop().SetPage(index, count);
            EnablePreviousPageButton(index != 0);
            EnableNextPageButton(index < count - 1);
            return 0;
        }

        private void ContainerControl_OnImportProgress(bool suc, float progress, string desc)
        {
            // On success, the progress text and bar update. On failure, the description is toasted
            // for SiteConst.ToastImportFailedInterval.
            if (suc)
            {
                ImportTextBlock.Text = desc;
                ImportProgressBar.Value = progress;
            }
            else
            {
                ToastMessage(desc, SiteConst.ToastImportFailedInterval);
            }
        }

        private bool _inited;
        private void ContainerControl_OnWhiteboardInited(bool suc, string msg)
        {
            // _inited follows the success flag, and the timer starts whether or not init
            // succeeded. timer_Tick still checks that _whiteboard exists.
            _inited = suc;
            _whiteboardTimer?.Start();
            OnWhiteboardInited(suc, msg);
        }


        private void ContainerControl_OnWhiteboardCreated(DradarelWhiteboard whiteboard)
        {
            // The only place _whiteboard is assigned; handlers that use it directly depend on this
            // running first.
            _whiteboard = whiteboard;
        }

        private DradarelWhiteboard _whiteboard;

        /// <summary>
        /// Picks the append route. isInsert appends the last inserted shape, and otherwise a given
        /// shape or a shape id is appended. A result of 0 counts as success and shows the animation
        /// panel.
        /// </summary>
        private int ContainerControl_OnAppendAnimation(bool isInsert, DradarelAnimateShape shape, int shapeId)
        {
            int ret;
            if (isInsert)
            {
                ret = AnimationManageControl.AppendByLastInsert();
            }
            else
            {
                if (shape != null)
                {
                    ret = AnimationManageControl.Append(shape);
                }
                else
                {
                    ret = AnimationManageControl.AppendById(shapeId);
                }
            }
            if (ret == 0) ShowAnimationControl(true);
            return ret;
        }


        private int ContainerControl_OnAppendGif(DradarelGifShape shape)
        {
            // The GIF panel is shown only when the append returns 0.
            int ret = GifManageControl.Append(shape);
            if (ret==0)
            {
                ShowGifControl(true);
            }
            return ret;
        }
    }
}
