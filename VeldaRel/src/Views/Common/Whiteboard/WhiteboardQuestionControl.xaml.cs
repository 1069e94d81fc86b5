/*
 * Hosts the whiteboard toolbar for adding a question and passes each pen, eraser, colour, shape,
 * text and picture choice to a board owned by ContainerControl. The board arrives through the
 * container's created callback and is stored in _whiteboard. Until then, the null-conditional
 * setters do nothing. Popups are built lazily, once, and reused. Overlay controls for text, shapes
 * and photos are added through ViewManager and removed again once they report a result. Most
 * toolbar actions first call EndEditImage to close any image being edited. Tool choices are
 * written into the WhiteboardInfo record and persisted with WhiteboardRecordInfoManager.Save.
 * Pictures from a file, the camera or a screen capture all end in SetFitImage.
 */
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
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace VeldaRel.Views.Common.Whiteboard
{
    /// <summary>
    /// WhiteboardQuestionControl.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteboardQuestionControl : UserControl
    {
        /// <summary>
        /// Key passed to WhiteboardRecordInfoManager.Get, so every saved tool setting this control
        /// reads or writes belongs to the AddQuestion record.
        /// </summary>
        private const WhiteboardMode Mode = WhiteboardMode.AddQuestion;
        /// <summary>
        /// Filled only by ContainerControl_OnWhiteboardCreated; while it is null, the setter
        /// methods below silently skip their calls.
        /// </summary>
        private DradarelWhiteboard _whiteboard;
        private TextInserterControl _textInserterControl;
        private ShapeSelectControl _shapeSelectControl;
        private EraserSelectPop _eraserWindow;
        private PenSelectPop _penWindow;
        private InsertPictureSelectPop _insertPictureSelectPop;
        private PhotoViewer _photoViewer;

        public WhiteboardQuestionControl()
        {
            InitializeComponent();

            // Runs once at construction; this also creates the insert-picture popup early, because
            // the layout method asks it for the mode.
            this.ShowLayoutByWhiteboardMode(WhiteboardMode.AddQuestion);
        }

        /// <summary>
        /// The layout shown is always the AddQuestion one; the mode argument only reaches the
        /// insert-picture popup.
        /// </summary>
        private void ShowLayoutByWhiteboardMode(WhiteboardMode mode)
        {
            this.ShowLayoutOnAddQuestionMode();
            this.InsertPictureSelectPop().SetWhiteboardMode(mode);
        }

        private void ShowLayoutOnAddQuestionMode()
        {
            this.ToolbarGrid.Visibility = Visibility.Visible;
            this.PenColorBorder.Visibility = Visibility.Visible;
            this.ShapeButton.Visibility = Visibility.Visible;
            this.InsertPictureButton.Visibility = Visibility.Visible;
            this.SelectorButton.Visibility = Visibility.Visible;
        }

        public DradarelWhiteboard Whiteboard
        {
            get { return _whiteboard; }
        }

        /// <summary>
        /// Returns the stored record for Mode, or a new default instance when none is stored, so
        /// callers can read and assign properties without null checks.
        /// </summary>
        private WhiteboardInfo WhiteboardInfo()
        {
            var info = WhiteboardRecordInfoManager.Get(Mode);
            return info == null ? new WhiteboardInfo() : info;
        }

        public event Action<bool, string> WhiteboardInited;
        protected virtual void OnWhiteboardInited(bool suc, string msg)
        {
            if (this.WhiteboardInited != null)
                this.WhiteboardInited(suc, msg);
        }

        /// <summary>
        /// Clears any existing board content before the control is shown and the container
        /// configures itself; with no board yet, Clear does nothing.
        /// </summary>
        public void Config()
        {
            this.Clear();

            this.Visibility = Visibility.Visible;

            this.ContainerControl.Config();
        }

        private void Clear()
        {
            this.Whiteboard?.Clear();
        }

        /// <summary>
        /// Copies the saved eraser size, pen mode, pen size and pen colour into the popups and
        /// colour selector, then marks the pen button selected so the toolbar matches the restored
        /// tool.
        /// </summary>
        private void ConfigToolWindow()
        {
            WhiteboardInfo info = this.WhiteboardInfo();

            EraserSelectPop().ConfigEraserSize(info.EraserSize);

            var penPop = PenSelectPop();
            penPop.ConfigPenMode(info.PenMode);
            penPop.ConfigPenSize(info.PenSize);
            PenColorSelector.ConfigPenColor(info.PenColor);

            PenButton.IsSelected = true;
        }

        public event Action<DradarelPenMode, PenSize, DradarelPenColor, PenSize> WhiteboardConfigNotify;
        protected virtual void OnWhiteboardConfigNotify(DradarelPenMode mode, PenSize size, DradarelPenColor color, PenSize erasersize)
        {
            if (this.WhiteboardConfigNotify != null)
                this.WhiteboardConfigNotify(mode, size, color, erasersize);
        }

        /// <summary>
        /// The container is uninitialized before the board is released; ReleaseWhiteboard returns
        /// at once when no board was ever created.
        /// </summary>
        public void Uninitialize()
        {
            this.ContainerControl.Uninitialize();

            this.ReleaseWhiteboard();
        }

        private void ReleaseWhiteboard()
        {
            if (_whiteboard == null)
                return;

            this.ContainerControl.ReleaseWhiteboard();

            // Ends any open image edit with dispose set to true after the container has let go of
            // the board.
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
        }

        public event Action<bool> UndoChanged;
        protected virtual void OnUndoChanged(bool can)
        {
            if (this.UndoChanged != null)
                this.UndoChanged(can);
        }

        public event Action<bool> RedoChanged;
        protected virtual void OnRedoChanged(bool can)
        {
            if (this.RedoChanged != null)
                this.RedoChanged(can);
        }

        public event PageIndexChangedEventHandle WhiteboardPageIndexChanged;
        /// <summary>
        /// Returns the subscriber's result, or 0 when nobody is subscribed; the delegate is copied
        /// to a local first so the null check and the call see the same handler.
        /// </summary>
        protected virtual int OnWhiteboardPageIndexChanged(int index)
        {
            var handler = this.WhiteboardPageIndexChanged;
            return handler == null ? 0 : handler(index);
        }

        public event PageCountChangedEventHandle WhiteboardPageCountChanged;
        protected virtual int OnWhiteboardPageCountChanged(int count)
        {
            var handler = this.WhiteboardPageCountChanged;
            return handler == null ? 0 : handler(count);
        }

        private void OnInsertPicture(object sender, RoutedEventArgs e)
        {
            // Closes any image edit before the picture popup opens, so a new picture does not land
            // while an older one is still being adjusted.
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            InsertPictureSelectPop().Show();
        }

        private void OnInsertText(object sender, RoutedEventArgs e)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            // This requires the board to exist (set in ContainerControl_OnWhiteboardCreated).
            DradarelTextShape shape = this.Whiteboard.CreateTextShape();
            shape.SetFontName(DradarelFontLibrary.DradarelFontFamilys[0].FontName);
            shape.SetColor(SiteConst.PenColors[0]);

            // All three points start at the default origin, and hadPos is left false in the call
            // below.
            ShapePosition pos = new ShapePosition(new Point(), new Point(), new Point());
            StartTextInsert(shape, pos, true);
        }

        /// <summary>
        /// Creates the inserter if needed, then hands it the shape, the board and the position; the
        /// result comes back through TextInserterControl_OnTextInsert.
        /// </summary>
        private void StartTextInsert(DradarelTextShape shape, ShapePosition pos, bool first = true, bool hadPos = false)
        {
            ShowTextInserterControl();

            _textInserterControl.Config(shape, first, WhiteboardMode.Course, _whiteboard, pos, hadPos);
        }

        /// <summary>
        /// Creates the overlay only when none exists, so a second request while it is open reuses
        /// the same instance and does not subscribe twice.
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
        /// The shape and rendered image are passed to the container first, including a cancelled
        /// result, and the overlay is removed afterwards.
        /// </summary>
        private void TextInserterControl_OnTextInsert(DradarelTextShape shape, BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            this.HandleInsertText(shape, image, first, cancel, pos, hadPos);

            this.HideTextInserterControl();
        }

        /// <summary>
        /// Removes the overlay, detaches the handler and clears the field, so the next text insert
        /// builds a fresh control.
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

        //添加文本回调
        public event Action<DradarelTextShape, bool, ShapePosition, bool> TextInsertRequest;
        protected virtual void OnTextInsertRequest(DradarelTextShape shape, bool first, ShapePosition pos, bool hadPos)
        {
            if (this.TextInsertRequest != null)
                this.TextInsertRequest(shape, first, pos, hadPos);
        }

        public void HandleInsertText(DradarelTextShape shape, BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            this.ContainerControl.HandleInsertText(shape, image, first, cancel, pos, hadPos);
        }

        private void OnInsertShape(object sender, RoutedEventArgs e)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            ShowShapeSelectControl();

            // Passes the current tool record so the shape picker can start from the saved
            // settings.
            _shapeSelectControl.Show(WhiteboardInfo(), WhiteboardMode.Course);
        }

        private void ShowShapeSelectControl()
        {
            if(_shapeSelectControl==null)
            {
                _shapeSelectControl = ViewManager.Instance().Add<ShapeSelectControl>();
                _shapeSelectControl.InsertShape += ShapeSelectControl_OnInsertShape;
            }
        }

        private void HideShapeSelectControl()
        {
            if(_shapeSelectControl!=null)
            {
                ViewManager.Instance().Remove(_shapeSelectControl);
                _shapeSelectControl.InsertShape -= ShapeSelectControl_OnInsertShape;
                _shapeSelectControl = null;
            }
        }

        /// <summary>
        /// A null shape inserts nothing, but the picker is removed in both cases.
        /// </summary>
        private void ShapeSelectControl_OnInsertShape(WhiteboardShape shape)
        {
            if(shape!=null)
            {
                this.InsertShape(shape);
            }

            this.HideShapeSelectControl();
        }

        private void OnSelectErase(object sender, RoutedEventArgs e)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            // When the button reports itself selected, the eraser options popup opens under it;
            // otherwise the choice already held in the popup is applied directly.
            if (((SelectRadioButton)sender).IsSelected)
            {
                EraserSelectPop().PlacementTarget = (UIElement)sender;
                EraserSelectPop().Show();
            }
            else
            {
                // The radius eraser works as a pen in Erase mode with a width from EraserWeights;
                // any other choice switches the board to stroke-erase edit mode.
                if (EraserSelectPop().EraserRadRadioButton.IsChecked == true)
                {
                    // The PenSize enum value is used as the array index; for example, a size whose
                    // integer value is 2 reads SiteConst.EraserWeights[2].
                    var index = (int)EraserSelectPop().PenSize;

                    this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                    this.SetPenMode(DradarelPenMode.Erase);
                    this.SetPenSize(SiteConst.EraserWeights[index]);

                    // Only the radius eraser's size is persisted; stroke erase changes the edit
                    // mode and saves nothing.
                    this.WhiteboardInfo().EraserSize = EraserSelectPop().PenSize;
                    WhiteboardRecordInfoManager.Save();
                }
                else
                {
                    this.SetEditMode(DradarelWhiteboardEditMode.Erase);
                }
            }
        }

        private void OnSelect(object sender, RoutedEventArgs e)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            this.SetEditMode(DradarelWhiteboardEditMode.Select);
        }

        /// <summary>
        /// Same pattern as the eraser button: a selected button opens the pen popup, and otherwise
        /// the popup's current mode and size are applied.
        /// </summary>
        private void OnSelectPen(object sender, RoutedEventArgs e)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            PenSelectPop penSelectWindow = PenSelectPop();
            if (((SelectRadioButton)sender).IsSelected)
            {
                penSelectWindow.PlacementTarget = (UIElement)sender;
                penSelectWindow.Show();
            }
            else
            {
                // Mode, size and colour are all reapplied, because switching tools may have left
                // the board in another edit mode or pen mode.
                var mode = penSelectWindow.PenMode;

                this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                this.SetPenMode(mode);

                var index = (int)penSelectWindow.PenSize;
                this.SetPenSize(SiteConst.PenWeights[index]);

                // The colour comes from the saved record, not the popup, so the selector and the
                // board both show the last colour that was chosen.
                var info = this.WhiteboardInfo();
                PenColorSelector.ConfigPenColor(info.PenColor);
                this.SetPenColor(info.PenColor);

                info.PenMode = mode;

                // Only the pen mode is written back here; the pen size is saved when it is changed
                // in the popup.
                WhiteboardRecordInfoManager.Save();
            }
        }

        /// <summary>
        /// Picking a colour normally also switches back to the pen, using the popup's current mode
        /// and size, and stores the colour as the pen colour.
        /// </summary>
        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            var penSelectWindow = PenSelectPop();
            var info = this.WhiteboardInfo();
            // In Indicator mode, the colour is stored as the laser colour and the edit mode is
            // left as it is; the board colour is set in both branches by the final call.
            if (_whiteboard.EditMode() != DradarelWhiteboardEditMode.Indicator)
            {
                this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                DradarelPenMode mode = penSelectWindow.PenMode;

                this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                this.SetPenMode(mode);

                var index = (int)penSelectWindow.PenSize;
                this.SetPenSize(SiteConst.PenWeights[index]);

                PenButton.IsSelected = true;

                info.PenMode = mode;
                info.PenColor = color;
            }
            else
            {
                info.LaserColor = color;
            }

            WhiteboardRecordInfoManager.Save();

            this.SetPenColor(color);
        }

        private void OnUndo(object sender, RoutedEventArgs e)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            this.Undo();
        }

        private void OnRedo(object sender, RoutedEventArgs e)
        {
            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            this.Redo();
        }

        //退出编辑状态
        public bool EndEditImage(DradarelFixedPos pos = DradarelFixedPos.DradarelFixedPosNone, bool dispose = true)
        {
            // Passes the result of the container's call straight back; callers in this file ignore
            // it.
            bool res = this.ContainerControl.EndEditImage(pos, dispose);

            return res;
        }

        /// <summary>
        /// Created on first use and cached, with StaysOpen false so the WPF popup closes when the
        /// user clicks outside it.
        /// </summary>
        private EraserSelectPop EraserSelectPop()
        {
            if (_eraserWindow != null)
                return _eraserWindow;

            _eraserWindow = new EraserSelectPop
            {
                StaysOpen = false,
                PlacementTarget = EraserButton,
                Placement = PlacementMode.Bottom
            };

            // Subscribed once, when the popup is created, so a reused popup never raises
            // EraserChanged twice to this control.
            _eraserWindow.EraserChanged += _eraserWindow_EraserChanged;

            return _eraserWindow;
        }

        /// <summary>
        /// Raised from inside the eraser popup, so each option takes effect immediately instead of
        /// waiting for the next button click.
        /// </summary>
        private void _eraserWindow_EraserChanged(EraserMode mode, PenSize size)
        {
            switch (mode)
            {
                case EraserMode.Eraser:
                    {

                        this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                        this.SetPenMode(DradarelPenMode.Erase);
                        this.SetPenSize(SiteConst.EraserWeights[(int)size]);

                        this.WhiteboardInfo().EraserSize = size;
                        WhiteboardRecordInfoManager.Save();
                        break;
                    }
                case EraserMode.Stroke:
                    {
                        this.SetEditMode(DradarelWhiteboardEditMode.Erase);
                        break;
                    }
                // Clears the whole board after ending any image edit; nothing is saved to the
                // record for this option.
                case EraserMode.Screen:
                    {
                        this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
                        this.EraseAll();
                        break;
                    }
            }
        }

        /// <summary>
        /// Cached like the eraser popup; no Placement is set here, so the popup's own default
        /// placement applies.
        /// </summary>
        private PenSelectPop PenSelectPop()
        {
            if (_penWindow != null)
                return _penWindow;

            _penWindow = new PenSelectPop
            {
                StaysOpen = false,
                PlacementTarget = PenButton
            };

            _penWindow.PenChanged += _penWindow_PenChanged;

            return _penWindow;
        }

        /// <summary>
        /// Ignores changes until a board exists, so the saved record is not updated before the
        /// board has been created.
        /// </summary>
        private void _penWindow_PenChanged(DradarelPenMode mode, PenSize size)
        {
            if (_whiteboard == null)
                return;

            this.SetEditMode(DradarelWhiteboardEditMode.Pen);
            this.SetPenMode(mode);

            // Pen sizes use PenWeights while eraser sizes use EraserWeights, so the same PenSize
            // value can give different widths.
            var index = (int)size;
            this.SetPenSize(SiteConst.PenWeights[index]);

            WhiteboardInfo info = this.WhiteboardInfo();
            info.PenMode = mode;
            // Unlike OnSelectPen, this handler persists both mode and size, since both can change
            // in the popup.
            info.PenSize = size;

            WhiteboardRecordInfoManager.Save();
        }

        private InsertPictureSelectPop InsertPictureSelectPop()
        {
            if (_insertPictureSelectPop != null)
                return _insertPictureSelectPop;

            _insertPictureSelectPop = new InsertPictureSelectPop
            {
                StaysOpen = false,
                PlacementTarget = InsertPictureButton
            };

            _insertPictureSelectPop.InsertImage += InsertPictureSelectPop_InsertImage;

            return _insertPictureSelectPop;
        }

        /// <summary>
        /// Maps each popup action to an image source; ScreenCapture2 is the same capture with the
        /// main window minimized first.
        /// </summary>
        private void InsertPictureSelectPop_InsertImage(ImageAction action)
        {
            switch (action)
            {
                case ImageAction.Photo:
                    this.OnPhoto();
                    break;
                case ImageAction.InsertPicture:
                    this.OnSelectPicture();
                    break;
                case ImageAction.ScreenCapture:
                    this.OnScreenCapture();
                    break;
                case ImageAction.ScreenCapture2:
                    this.OnScreenCapture(true);
                    break;
            }
        }

        /// <summary>
        /// The dialog runs before EndEditImage, so cancelling it, which gives an empty or
        /// whitespace name, leaves any current image edit open.
        /// </summary>
        private void OnSelectPicture()
        {
            string filename = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            if (string.IsNullOrWhiteSpace(filename)) return;

            this.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            BitmapImage bitmap = BitmapImageLoader.Create(filename);

            this.SetFitImage(bitmap);
        }

        private void OnPhoto()
        {
            // Checks for a capture device before creating the viewer, so without a camera only a
            // message box is shown.
            if (PhotoViewer.HadVideoCapture())
            {
                ShowPhotoViewer();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。");
            }
        }

        //拍照请求
        public event Action PhotoRequest;
        protected virtual void OnPhotoRequest()
        {
            if (this.PhotoRequest != null)
                this.PhotoRequest();
        }

        /// <summary>
        /// Adds the viewer once and calls Init right after creation; a second request while it is
        /// open does nothing.
        /// </summary>
        private void ShowPhotoViewer()
        {
            if (_photoViewer == null)
            {
                _photoViewer = ViewManager.Instance().Add<PhotoViewer>();

                _photoViewer.Init();
                _photoViewer.PhotoFinish += PhotoViewer_PhotoFinish;
            }
        }

        /// <summary>
        /// Detaches the handler before removing the view, then clears the field so the next photo
        /// gets a new viewer.
        /// </summary>
        private void HidePhotoViewer()
        {
            if (_photoViewer != null)
            {
                _photoViewer.PhotoFinish -= PhotoViewer_PhotoFinish;
                ViewManager.Instance().Remove(_photoViewer);

                _photoViewer = null;
            }
        }

        /// <summary>
        /// The result is applied before the viewer is removed, using the same order as the text
        /// inserter.
        /// </summary>
        private void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            this.HandlePhotoResult(ok, image);

            this.HidePhotoViewer();
        }

        //处理拍照结果
        public void HandlePhotoResult(bool ok, BitmapImage image)
        {
            // A failed photo or a null image is dropped without any message.
            if (ok && image != null)
            {
                this.SetFitImage(image);
            }
        }

        /// <summary>
        /// Minimizing first lets the capture see the screen behind the application when hide is
        /// true.
        /// </summary>
        private void OnScreenCapture(bool hide = false)
        {
            try
            {
                if (hide)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                }

                // Subscribes before Capture starts so a result is not missed; the handler detaches
                // itself after its first call, and any exception is only logged.
                DradarelScreenCapture.Instance().ScreenCaptureNotify += WhiteboardControl_ScreenCaptureNotify;
                DradarelScreenCapture.Instance().Capture(0);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        private void WhiteboardControl_ScreenCaptureNotify(bool suc, BitmapImage image)
        {
            // Restores the main window if it was minimized for the capture, whether or not the
            // capture succeeded.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }

            if (suc)
            {
                this.SetFitImage(image);
            }

            // Unsubscribing here keeps each capture request tied to exactly one notification.
            DradarelScreenCapture.Instance().ScreenCaptureNotify -= WhiteboardControl_ScreenCaptureNotify;
        }

        //插入图形
        public void InsertShape(WhiteboardShape shape)
        {
            this.ContainerControl.InsertShape(shape);
        }

        //添加背景模式
        public void SetBackgroundPattern(BackgroundPattern pattern)
        {
            // A null pattern is ignored, so no board change and no save happen.
            if (pattern == null)
                return;

            var info = this.WhiteboardInfo();

            switch (pattern.Type)
            {
                case BackgroundPatternType.System:
                    {
                        // System patterns are sent to the board as a byte, and both the type and
                        // the pattern are recorded so the board can be restored later.
                        _whiteboard.SetBackgroundPattern((byte)pattern.Pattern);
                        info.BoardType = BackgroundPatternType.System;
                        info.BoardPattern = pattern.Pattern;
                        break;
                    }
                case BackgroundPatternType.User:
                    // The converter is disposed right after SetBackgroundImage returns, and this
                    // case writes nothing to the record.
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

            // Saves even for the User case, where the record itself was not changed.
            WhiteboardRecordInfoManager.Save();
        }

        /// <summary>
        /// Every image path, whether file, camera or screen capture, ends here, and the container
        /// decides how the image is fitted and placed.
        /// </summary>
        public void SetFitImage(BitmapImage image)
        {
            this.ContainerControl.SetFitImage(image);
        }


        public void SetEditMode(DradarelWhiteboardEditMode editMode)
        {
            _whiteboard?.SetEditMode(editMode);
        }

        public void SetPenColor(DradarelPenColor penColor)
        {
            // The enum value indexes SiteConst.PenColors, so every DradarelPenColor value must stay
            // within that array's bounds.
            _whiteboard?.SetPenColor(SiteConst.PenColors[(int)penColor]);
        }

        /// <summary>
        /// The pen mode enum is cast to a byte for the board API.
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
        /// Expects an actual width, such as a value read from PenWeights or EraserWeights, rather
        /// than a PenSize enum value.
        /// </summary>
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

        /// <summary>
        /// With no board yet, this reports Pen as the edit mode.
        /// </summary>
        public DradarelWhiteboardEditMode WhiteboardEditMode()
        {
            if (_whiteboard != null)
            {
                return _whiteboard.EditMode();
            }
            else
            {
                return DradarelWhiteboardEditMode.Pen;
            }
        }

        private void ContainerControl_OnConfigToolWindow()
        {
            this.ConfigToolWindow();
        }

        /// <summary>
        /// The undo and redo buttons are enabled only according to what the container reports, not
        /// from the board directly.
        /// </summary>
        private void ContainerControl_OnUndoChanged(bool can)
        {
            this.UndoButton.IsEnabled = can;
        }

        private void ContainerControl_OnRedoChanged(bool can)
        {
            this.RedoButton.IsEnabled = can;
        }

        /// <summary>
        /// Forwards the count and always returns 0 to the container, whatever the subscriber
        /// returns.
        /// </summary>
        private int ContainerControl_OnWhiteboardPageCountChanged(int count)
        {
            this.OnWhiteboardPageCountChanged(count);

            return 0;
        }

        private void ContainerControl_OnWhiteboardInited(bool suc, string msg)
        {
            this.OnWhiteboardInited(suc, msg);
        }

        /// <summary>
        /// The board size comes from fixed site constants, not from the control's current layout
        /// size.
        /// </summary>
        private DradarelSize ContainerControl_OnGetWhiteBoardSize()
        {
            var size = new DradarelSize
            {
                w = SiteConst.WhiteboardWidth,
                h = SiteConst.WhiteboardHeight
            };

            return size;
        }

        /// <summary>
        /// The only place _whiteboard is assigned; from now on the setters, Undo, Redo and the
        /// colour and background calls reach this board.
        /// </summary>
        private void ContainerControl_OnWhiteboardCreated(DradarelWhiteboard whiteboard)
        {
            _whiteboard = whiteboard;
        }
    }
}
