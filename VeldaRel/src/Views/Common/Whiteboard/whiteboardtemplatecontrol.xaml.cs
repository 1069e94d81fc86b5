/*
 * Hosts a whiteboard in template mode: a toolbar of pen, eraser, selector, shape, text and picture
 * tools drives a whiteboard object that the embedded ContainerControl creates and hands back
 * through its callbacks. Each toolbar handler usually finishes any image edit first, raises
 * NotifySaveTempCourse, and then either applies a setting to the whiteboard or opens a popup. The
 * popups are built lazily, cached in fields, and report choices back through events. Pen mode,
 * sizes, colours and background choices are read from and written to the shared template record in
 * WhiteboardRecordInfoManager, which is saved after each change. Until the whiteboard has been
 * created, the null-guarded setters do nothing.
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
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Common.Whiteboard
{
    public partial class WhiteboardTemplateControl : UserControl
    {
        /// <summary>
        /// Template mode handed to the text inserter in StartTextInsert. The constructor passes the
        /// same enum value as a literal.
        /// </summary>
        private const WhiteboardMode Mode = WhiteboardMode.Template;
        
        /// <summary>
        /// Lays out the toolbar for template mode as soon as the XAML is loaded. This also builds
        /// the insert-picture popup eagerly, through its lazy getter.
        /// </summary>
        public WhiteboardTemplateControl()
        {
            this.InitializeComponent();
            
            this.ShowLayoutByWhiteboardMode(WhiteboardMode.Template);
        }

        private void ShowLayoutByWhiteboardMode(WhiteboardMode mode)
        {
            ShowLayoutOnTemplateMode();
            // The getter creates and caches the popup on first use, so this call also subscribes
            // to its InsertImage event once.
            this.InsertPictureSelectPop().SetWhiteboardMode(mode);
        }

        private void ShowLayoutOnTemplateMode()
        {
            // Clears the backgrounds of the three tool borders, then shows the toolbar, pen colour
            // picker and template tools.
            this.InsertBlockBorder.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            this.PenBorder.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            this.PenColorBorder.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            
            this.ToolbarGrid.Visibility = Visibility.Visible;
            this.PenColorBorder.Visibility = Visibility.Visible;
            
            this.ShapeButton.Visibility = Visibility.Visible;
            this.InsertPictureButton.Visibility = Visibility.Visible;
            this.SelectorButton.Visibility = Visibility.Visible;
        }
        
    	//白板
		 
        private Bridger.Whiteboard.DradarelWhiteboard _whiteboard;
        /// <summary>
        /// Stays null until ContainerControl_OnWhiteboardCreated stores the instance the container
        /// built.
        /// </summary>
        public DradarelWhiteboard Whiteboard => this._whiteboard;
        
        /// <summary>
        /// Returns the stored template-mode record, or a new default WhiteboardInfo when none
        /// exists, so callers never get null. Changes reach disk only through
        /// WhiteboardRecordInfoManager.Save.
        /// </summary>
        private WhiteboardInfo WhiteboardInfo()
        {
            var info = WhiteboardRecordInfoManager.Get(WhiteboardMode.Template);
            if (info == null) return new WhiteboardInfo();
            return info;
        }

        /// <summary>
        /// 白板初始化完成信号
        /// </summary>
        public event Action<bool, String> WhiteboardInited;

        /// <summary>
        /// 白板初始化完成信号
        /// </summary>
        protected virtual void OnWhiteboardInited(bool suc, string msg)
        {
            // Copies the delegate to a local before invoking it, so a handler removed in between
            // cannot leave a null to call. The other On* raisers use the same pattern.
            var evt = this.WhiteboardInited;
            evt?.Invoke(suc, msg);
        }

        /// <summary>
        /// 显示白板
        /// </summary>
        public void Config()
        {
            // Clears any existing content before showing the control, then lets the container run
            // its own setup.
            this.Clear();
            this.Visibility = Visibility.Visible;
            
            this.ContainerControl.Config();
        }

        /// <summary>
        /// 清除白板
        /// </summary>
        private void Clear()
        {
            // Null-conditional, because Config may run before the container has created the
            // whiteboard.
            this.Whiteboard?.Clear();
        }

        #region 设置工具栏窗口
        
        /// <summary>
        /// Restores eraser size, pen mode, pen size and pen colour from the saved template record
        /// into the popups and the colour selector. The container requests this through
        /// ContainerControl_OnConfigToolWindow.
        /// </summary>
        private void ConfigToolWindow()
        {
            var info = WhiteboardInfo();
            
            this.EraserSelectPop().ConfigEraserSize(info.EraserSize);

            var penPop = this.PenSelectPop();
            penPop.ConfigPenMode(info.PenMode);
            penPop.ConfigPenSize(info.PenSize);
            this.PenColorSelector.ConfigPenColor(info.PenColor);
            
            //新建时，选中笔工具
            this.PenButton.IsSelected = true;
        }

        #endregion
        
        /// <summary>
        /// 白板配置改变信号
        /// </summary>
        public event Action<DradarelPenMode, PenSize, DradarelPenColor, PenSize> WhiteboardConfigNotify;

        /// <summary>
        /// 白板配置改变信号
        /// </summary>
        protected virtual void OnWhiteboardConfigNotify(DradarelPenMode mode, PenSize size, DradarelPenColor color, PenSize erasersize)
        {
            var evt = this.WhiteboardConfigNotify;
            evt?.Invoke(mode, size, color, erasersize);
        }

        /// <summary>
        /// 白板释放
        /// </summary>
        public void Uninitialize()
        {
            // The container is torn down before this control's own whiteboard release runs.
            this.ContainerControl.Uninitialize();
            this.ReleaseWhiteboard();
        }
        
        private void ReleaseWhiteboard()
        {
            // Does nothing when no whiteboard was ever created. Otherwise it tells the container
            // to release it, ends any image edit and disables the whole control.
            if (_whiteboard == null) return;
            
            this.ContainerControl.ReleaseWhiteboard();
            
            this.EndEditImage();
            this.IsEnabled = false;
        }

        public event Action<bool> UndoChanged;

        protected virtual void OnUndoChanged(bool can)
        {
            var evt = this.UndoChanged;
            evt?.Invoke(can);
        }

        public event Action<bool> RedoChanged;

        protected virtual void OnRedoChanged(bool can)
        {
            var evt = this.RedoChanged;
            evt?.Invoke(can);
        }

        #region 白板翻页事件处理函数

        /// <summary>
        /// 白板当前关联的页变化事件
        /// </summary>
        public event PageIndexChangedEventHandle WhiteboardPageIndexChanged;
        /// <summary>
        /// 白板当前关联的页变化事件
        /// </summary>
        protected virtual int OnWhiteboardPageIndexChanged(int index)
        {
            var evt = this.WhiteboardPageIndexChanged;
            // With no subscriber the result is 0. With several subscribers, the value returned by
            // the last handler is used.
            return evt?.Invoke(index) ?? 0;
        }
        
        /// <summary>
        /// 白板页数变化事件
        /// </summary>
        public event PageCountChangedEventHandle WhiteboardPageCountChanged;
        /// <summary>
        /// 白板页数变化事件
        /// </summary>
        protected virtual int OnWhiteboardPageCountChanged(int count)
        {
            var evt = this.WhiteboardPageCountChanged;
            return evt?.Invoke(count) ?? 0;
        }

        #endregion
        
        #region 工具栏
        /// <summary>
        /// Ends image editing and requests a temporary save before opening the picture source
        /// popup.
        /// </summary>
        private void OnInsertPicture(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.OnNotifySaveTempCourse();
            
            this.InsertPictureSelectPop().Show();
        }

        private void OnInsertText(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.OnNotifySaveTempCourse();
            
            // Builds a text shape with the first font family and the first pen colour. The
            // position uses three default points, and the inserter is opened as a first insert
            // with no prior position.
            var shape = this.Whiteboard.CreateTextShape();
            
            shape.SetFontName(DradarelFontLibrary.DradarelFontFamilys[0].FontName);
            shape.SetColor(SiteConst.PenColors[0]);
            
            var pos = new ShapePosition(new Point(), new Point(), new Point());
            this.StartTextInsert(shape, pos, true);
        }

        private void StartTextInsert(DradarelTextShape shape, ShapePosition pos, bool first = true, bool hadPos = false)
        {
            this.ShowTextInserterControl();
            // The inserter receives this control's template mode and the live whiteboard along
            // with the shape.
            _textInserterControl.Config(shape, first, Mode, _whiteboard, pos, hadPos);
        }
        
        private TextInserterControl _textInserterControl;
        private void ShowTextInserterControl()
        {
            // Creates the inserter view once and subscribes to it. It stays in place until the
            // TextInsert callback hides it.
            if (this._textInserterControl == null)
            {
                this._textInserterControl = ViewManager.Instance().Add<TextInserterControl>();
                this._textInserterControl.TextInsert += TextInserterControl_OnTextInsert;
            }
        }

        /// <summary>
        /// Passes the result, or the cancel flag, to the container, and only then removes the
        /// inserter view.
        /// </summary>
        private void TextInserterControl_OnTextInsert(DradarelTextShape shape, System.Windows.Media.Imaging.BitmapImage image, bool first, bool cancel, ShapePosition pos, bool hadPos)
        {
            this.HandleInsertText(shape, image, first, cancel, pos, hadPos);

            this.HideTextInserterControl();
        }
        
        private void HideTextInserterControl()
        {
            if (this._textInserterControl != null)
            {
                // Removes the view, unsubscribes and clears the field, so the next text insert
                // builds a fresh inserter.
                ViewManager.Instance().Remove(this._textInserterControl);
                this._textInserterControl.TextInsert -= TextInserterControl_OnTextInsert;
                this._textInserterControl = null;
            }
        }
        
        /// <summary>
        /// 请求插入文本信号
        /// </summary>
        public event Action<DradarelTextShape, bool, ShapePosition, bool> TextInsertRequest;

        /// <summary>
        /// 请求插入文本信号
        /// </summary>
        protected virtual void OnTextInsertRequest(DradarelTextShape shape, bool first, ShapePosition pos, bool hadPos)
        {
            var evt = this.TextInsertRequest;
            evt?.Invoke(shape, first, pos, hadPos);
        }
        
        /// <summary>
        /// 插入文本
        /// </summary>
        public void HandleInsertText(DradarelTextShape shape, System.Windows.Media.Imaging.BitmapImage image, bool first, bool cancel,
            ShapePosition pos, bool hadPos)
        {
            // Inserting or cancelling the text is entirely the container's work. The caller's
            // flags and position are passed through unchanged.
            this.ContainerControl.HandleInsertText(shape, image, first, cancel, pos, hadPos);
        }

        private void OnInsertShape(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.OnNotifySaveTempCourse();
            // Passes the current template record so the shape panel shown by the subscriber can
            // reflect saved settings.
            this.OnNotifyShapeSelectVisible(WhiteboardInfo());
        }

        /// <summary>
        /// 请求显示形状选择面板
        /// </summary>
        public event Action<WhiteboardInfo> NotifyShapeSelectVisible;

        /// <summary>
        /// 请求显示形状选择面板
        /// </summary>
        protected virtual void OnNotifyShapeSelectVisible(WhiteboardInfo info)
        {
            var evt = this.NotifyShapeSelectVisible;
            evt?.Invoke(info);
        }

        private void OnSelectErase(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.OnNotifySaveTempCourse();

            // When the eraser button reports IsSelected, the eraser popup opens under it.
            // Otherwise the popup's last choice is applied directly.
            if (((SelectRadioButton)sender).IsSelected)
            {
                //显示橡皮布局
                this.EraserSelectPop().PlacementTarget = (UIElement)sender;
                this.EraserSelectPop().Show();
            }
            else if (this.EraserSelectPop().EraserRadRadioButton.IsChecked == true)
            {
                // The popup's PenSize enum value indexes SiteConst.EraserWeights. For example, a
                // size whose value is 1 applies EraserWeights[1] as the pen width.
                var size = (int)EraserSelectPop().PenSize;
                // Area erasing is done as a pen in Erase mode, so the edit mode must be Pen before
                // the pen mode and size are set.
                this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                this.SetPenMode(DradarelPenMode.Erase);
                this.SetPenSize(SiteConst.EraserWeights[size]);

                this.WhiteboardInfo().EraserSize = EraserSelectPop().PenSize;
                WhiteboardRecordInfoManager.Save();
            }
            else
            {
                // When the area radio button is not checked, the whiteboard's own erase edit mode
                // is used and nothing is saved.
                this.SetEditMode(DradarelWhiteboardEditMode.Erase);
            }
            
        }

        private void OnSelect(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.OnNotifySaveTempCourse();
            
            this.SetEditMode(DradarelWhiteboardEditMode.Select);
        }
        
        private void OnSelectPen(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.OnNotifySaveTempCourse();
            // Same split as the eraser: a selected button opens the popup, and otherwise the
            // popup's current mode and size are applied.
            var penWind = this.PenSelectPop();
            if (((SelectRadioButton)sender).IsSelected)
            {
                penWind.PlacementTarget = (UIElement)sender;
                penWind.Show();
            }
            else
            {
                var mode = penWind.PenMode;

                this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                this.SetPenMode(mode);
                var size = (int)penWind.PenSize;
                // PenSize is cast to int to index SiteConst.PenWeights, so every PenSize value
                // must be a valid index there.
                this.SetPenSize(SiteConst.PenWeights[size]);

                var info = this.WhiteboardInfo();
                // Restores the saved colour into both the selector and the whiteboard, because
                // switching pen mode does not carry the colour.
                this.PenColorSelector.ConfigPenColor(info.PenColor);
                this.SetPenColor(info.PenColor);
                
                // Only the pen mode is written back here; the size is persisted by
                // _penWindow_PenChanged.
                info.PenMode = mode;
                WhiteboardRecordInfoManager.Save();
            }
        }

        private void PenColorSelector_OnSelectColor(DradarelPenColor color)
        {
            // _whiteboard is dereferenced directly below, so this handler relies on the whiteboard
            // already existing.
            this.EndEditImage();

            var penWind = this.PenSelectPop();
            var info = this.WhiteboardInfo();
            // Outside Indicator mode, picking a colour also switches to the pen with the popup's
            // mode and size and selects the pen button. In Indicator mode, only the laser colour
            // is recorded.
            if (this._whiteboard.EditMode() != DradarelWhiteboardEditMode.Indicator)
            {
                this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                var mode = penWind.PenMode;
                
                this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                this.SetPenMode(mode);
                var size = (int)penWind.PenSize;
                this.SetPenSize(SiteConst.PenWeights[size]);

                this.PenButton.IsSelected = true;

                info.PenMode = mode;
                info.PenColor = color;
            }
            else
            {
                info.LaserColor = color;
            }
            
            // Saves the record in both branches, then applies the colour to the whiteboard
            // whichever mode is active.
            WhiteboardRecordInfoManager.Save();
            
            this.SetPenColor(color);
        }

        private void OnUndo(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.Undo();
        }

        private void OnRedo(object sender, RoutedEventArgs e)
        {
            this.EndEditImage();
            this.Redo();
        }
        
        /// <summary>
        /// 结束编辑图像
        /// </summary>
        /// <returns>是否需要保存</returns>
        public bool EndEditImage(DradarelFixedPos pos = DradarelFixedPos.DradarelFixedPosNone, bool dispose = true)
        {
            // Defaults end the edit with no fixed position and with disposal. Per its
            // documentation, the return value tells whether a save is needed.
            return this.ContainerControl.EndEditImage(pos, dispose);
        }

        private EraserSelectPop _eraserWindow;
        private EraserSelectPop EraserSelectPop()
        {
            // Lazy getter: the first call builds the popup, which closes when focus leaves it
            // because StaysOpen is false, and hooks EraserChanged exactly once.
            if (this._eraserWindow != null) return this._eraserWindow;
            
            this._eraserWindow = new EraserSelectPop
            {
                StaysOpen = false,
                PlacementTarget = this.EraserButton,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom
            };

            this._eraserWindow.EraserChanged += _eraserWindow_EraserChanged;
            return _eraserWindow;
        }

        private void _eraserWindow_EraserChanged(EraserMode mode, PenSize size)
        {
            // Eraser mode erases with the pen at a width from EraserWeights and persists the size.
            // Stroke mode uses whiteboard erase editing. Screen mode ends any image edit and
            // erases all strokes.
            switch (mode)
            {
                case EraserMode.Eraser:
                    this.SetEditMode(DradarelWhiteboardEditMode.Pen);
                    this.SetPenMode(DradarelPenMode.Erase);
                    this.SetPenSize(SiteConst.EraserWeights[(int)size]);

                    this.WhiteboardInfo().EraserSize = size;
                    WhiteboardRecordInfoManager.Save();
                    break;
                case EraserMode.Stroke:
                    this.SetEditMode(DradarelWhiteboardEditMode.Erase);
                    break;
                case EraserMode.Screen:
                    this.EndEditImage();
                    this.EraseAll();
                    break;
            }
        }

        private PenSelectPop _penWindow;
        private PenSelectPop PenSelectPop()
        {
            // Built once and anchored to the pen button, with PenChanged hooked once.
            if (_penWindow != null) return this._penWindow;
            
            this._penWindow = new PenSelectPop()
            {
                StaysOpen = false,
                PlacementTarget = this.PenButton};

            this._penWindow.PenChanged += _penWindow_PenChanged;
            return this._penWindow;
        }

        private void _penWindow_PenChanged(DradarelPenMode mode, PenSize size)
        {
            // Ignores popup changes until the whiteboard exists, so nothing is saved before then
            // either.
            if (this._whiteboard == null) return;
            
            this.SetEditMode(DradarelWhiteboardEditMode.Pen);
            this.SetPenMode(mode);
            var th = (int)size;
            this.SetPenSize(SiteConst.PenWeights[th]);
            
            var info = this.WhiteboardInfo();
            // Persists both mode and size, so ConfigToolWindow restores them on the next setup.
            info.PenMode = mode;
            info.PenSize = size;
            WhiteboardRecordInfoManager.Save();
        }

        private InsertPictureSelectPop _insertPictureSelectPop;
        private InsertPictureSelectPop InsertPictureSelectPop()
        {
            // Cached after the first call; the constructor's layout step is what creates it.
            if (_insertPictureSelectPop != null) return this._insertPictureSelectPop;
            
            this._insertPictureSelectPop = new InsertPictureSelectPop
            {
                StaysOpen = false,
                PlacementTarget = this.InsertPictureButton
            };

            this._insertPictureSelectPop.InsertImage += InsertPictureSelectPop_InsertImage;
            return this._insertPictureSelectPop;
        }

        private void InsertPictureSelectPop_InsertImage(ImageAction action)
        {
            // Routes each picture source to its handler. ScreenCapture2 runs the same capture but
            // minimises the main window first.
            switch (action)
            {
                case ImageAction.Photo:
                    this.OnPhoto();
                    break;
                case ImageAction.InsertPicture:
                    this.OnSelectPicture();
                    break;
                case ImageAction.Background:
                    this.OnInsertBackground();
                    break;
                case ImageAction.Watermark:
                    this.OnSelectWatermark();
                    break;
                case ImageAction.ScreenCapture:
                    this.OnScreenCapture();
                    break;
                case ImageAction.ScreenCapture2:
                    this.OnScreenCapture(true);
                    break;
                case ImageAction.ImportPpt:
                    break;
            }
        }

        private void OnSelectPicture()
        {
            // A null or blank result means no file was chosen, and nothing changes.
            var file = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            if (string.IsNullOrWhiteSpace(file)) return;
            
            // The current image edit is ended only after a file is confirmed, and before the new
            // image is fitted.
            this.EndEditImage();

            var image = BitmapImageLoader.Create(file);
            this.SetFitImage(image);
        }
        
        private void OnPhoto()
        {
            // Opens the photo viewer only when a capture device is found. Otherwise a message box
            // owned by the main window reports it.
            if (PhotoViewer.HadVideoCapture())
            {
                this.ShowPhotoViewer();
            }
            else
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。");
            }
        }
        
        /// <summary>
        /// 请求拍照信号
        /// </summary>
        public event Action PhotoRequest;

        /// <summary>
        /// 请求拍照信号
        /// </summary>
        protected virtual void OnPhotoRequest()
        {
            var evt = this.PhotoRequest;
            evt?.Invoke();
        }
        
        private PhotoViewer _photoViewer;
        private void ShowPhotoViewer()
        {
            // Creates and initialises the viewer once and subscribes to PhotoFinish. Repeated
            // calls while it is open do nothing.
            if (_photoViewer == null)
            {
                this._photoViewer = ViewManager.Instance().Add<PhotoViewer>();
                this._photoViewer.Init();
                this._photoViewer.PhotoFinish += PhotoViewer_PhotoFinish;
            }
        }

        private void HidePhotoViewer()
        {
            if (_photoViewer != null)
            {
                // Unsubscribes before removing the view, then clears the field so the next photo
                // builds a new viewer.
                this._photoViewer.PhotoFinish -= PhotoViewer_PhotoFinish;
                
                ViewManager.Instance().Remove(_photoViewer);
                
                _photoViewer = null;
            }
        }

        private void PhotoViewer_PhotoFinish(bool ok, System.Windows.Media.Imaging.BitmapImage image)
        {
            // The result is handled before the viewer is removed.
            this.HandlePhotoResult(ok, image);

            this.HidePhotoViewer();
        }
        
        /// <summary>
        /// 拍照结果
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="image"></param>
        public void HandlePhotoResult(bool ok, System.Windows.Media.Imaging.BitmapImage image)
        {
            // Inserts the photo only when capture succeeded and produced an image. Anything else
            // is dropped silently.
            if (ok && image != null)
            {
                this.SetFitImage(image);
            }
        }
        
        private void OnInsertBackground()
        {
            // The background panel itself belongs to the subscriber of NotifyBackgrounVisible.
            this.OnNotifyBackgrounVisible();
        }

        /// <summary>
        /// 请求显示背景选择面板
        /// </summary>
        public event Action NotifyBackgrounVisible;

        /// <summary>
        /// 请求显示背景选择面板
        /// </summary>
        protected virtual void OnNotifyBackgrounVisible()
        {
            var evt = this.NotifyBackgrounVisible;
            evt?.Invoke();
        }

        private void OnSelectWatermark()
        {
            // The getter creates the popup on first use.
            this.WatermarkPop().Show();
        }

        private void OnScreenCapture(bool hide = false)
        {
            try
            {
                if (hide)
                {
                    // Minimises the main window first when hide is true, so it is out of the
                    // captured screen.
                    System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Minimized;
                }

                // Subscribes to the shared capture singleton before starting, so the result cannot
                // be missed. The notify handler removes the subscription again. Exceptions are
                // logged and not rethrown.
                DradarelScreenCapture.Instance().ScreenCaptureNotify += WhiteboardControl_ScreenCaptureNotify;
                DradarelScreenCapture.Instance().Capture(0);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        private void WhiteboardControl_ScreenCaptureNotify(bool suc, System.Windows.Media.Imaging.BitmapImage image)
        {
            // Restores the main window if it is still minimised from a hidden capture, whatever
            // the outcome.
            if (System.Windows.Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                System.Windows.Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
            }

            if (suc)
            {
                this.SetFitImage(image);
            }
            
            // Unsubscribing after each result stops a later capture from delivering twice to this
            // control.
            DradarelScreenCapture.Instance().ScreenCaptureNotify -= WhiteboardControl_ScreenCaptureNotify;
        }

        public void InsertShape(WhiteboardShape shape)
        {
            // Shape insertion is done by the container.
            this.ContainerControl.InsertShape(shape);
        }
        
        private WatermarkPop _watermarkPop;
        private WatermarkPop WatermarkPop()
        {
            // Cached popup anchored to the insert-picture button. StaysOpen is left at its default
            // here.
            if (this._watermarkPop != null) return this._watermarkPop;

            this._watermarkPop = new WatermarkPop
            {
                PlacementTarget = this.InsertPictureButton,
            };

            this._watermarkPop.NotifyWatermarkChanged += _watermarkPop_NotifyWatermarkChanged;
            return this._watermarkPop;
        }
        
        private void _watermarkPop_NotifyWatermarkChanged(bool delete)
        {
            // A true flag removes the watermark. Otherwise the user picks an image file, and a
            // blank result cancels.
            if (delete)
            {
                this._whiteboard.DeleteWatermark();
            }
            else
            {
                var file = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
                if (string.IsNullOrWhiteSpace(file)) return;

                // The converter is disposed as soon as SetWatermark returns. Its image is passed
                // by ref.
                using (var convert = new DradarelImageConverter(file))
                {
                    var image = convert.Image;
                    this._whiteboard.SetWatermark(ref image);
                }
            }
        }

        public void SetBackgroundPattern(BackgroundPattern pattern)
        {
            // A null pattern returns before anything is applied or saved.
            if (pattern == null) return;
            
            var info = WhiteboardInfo();
            switch (pattern.Type)
            {
                // System patterns pass the pattern as a byte and record its type and pattern.
                // Solid records type and colour.
                case BackgroundPatternType.System:
                    this._whiteboard.SetBackgroundPattern((byte)pattern.Pattern);
                    info.BoardType = BackgroundPatternType.System;
                    info.BoardPattern = pattern.Pattern;
                    break;
                case BackgroundPatternType.User:
                    // User images are applied through a converter that is disposed right after.
                    // The record's board fields are not changed in this case.
                    using (var convert = new DradarelImageConverter(pattern.PicUrl))
                    {
                        this._whiteboard.SetBackgroundImage(convert.Image);
                    }
                    break;
                case BackgroundPatternType.Solid:
                    this._whiteboard.SetBackgroundColor(pattern.Color);
                    info.BoardType = BackgroundPatternType.Solid;
                    info.BoardColor = pattern.Color;
                    break;
            }
                        
            // Saved after every non-null pattern, including the User case.
            WhiteboardRecordInfoManager.Save();
        }
        
        #endregion

        public void SetFitImage(System.Windows.Media.Imaging.BitmapImage image)
        {
            // Fitting and placing the image is done by the container.
            this.ContainerControl.SetFitImage(image);
        }

        /// <summary>
        /// 设置编辑模式
        /// </summary>
        public void SetEditMode(DradarelWhiteboardEditMode editMode)
        {
            // These setters are null-conditional, so calls made before
            // ContainerControl_OnWhiteboardCreated are silently ignored.
            this._whiteboard?.SetEditMode(editMode);
        }

        /// <summary>
        /// 设置笔颜色
        /// </summary>
        public void SetPenColor(DradarelPenColor penColor)
        {
            // The colour enum's numeric value indexes `SiteConst.PenColors`, so each `DradarelPenColor`
            // value must be a valid index there.
            this._whiteboard?.SetPenColor(SiteConst.PenColors[(int)penColor]);
        }

        /// <summary>
        /// 设置笔触模式
        /// </summary>
        public void SetPenMode(DradarelPenMode mode)
        {
            // The whiteboard takes the pen mode as its byte value.
            this._whiteboard?.SetPenMode((byte)mode);
        }

        /// <summary>
        /// 设置指示器图标
        /// </summary>
        public void SetIndicatorIcon(byte icon)
        {
            this._whiteboard?.SetIndicatorIcon(icon);
        }
        
        /// <summary>
        /// 设置笔触粗细
        /// </summary>
        public void SetPenSize(float size)
        {
            this._whiteboard?.SetPenSize(size);
        }

        /// <summary>
        /// 撤销操作
        /// </summary>
        public void Undo()
        {
            this._whiteboard?.Undo();
        }

        /// <summary>
        /// 反撤销操作
        /// </summary>
        public void Redo()
        {
            this._whiteboard?.Redo();
        }

        /// <summary>
        /// 擦除所有笔触
        /// </summary>
        public void EraseAll()
        {
            this._whiteboard?.EraseAll();
        }

        /// <summary>
        /// 返回白板编辑模式
        /// </summary>
        public DradarelWhiteboardEditMode WhiteboardEditMode()
        {
            // Reports Pen when no whiteboard exists yet.
            if (_whiteboard != null) return _whiteboard.EditMode();
            return DradarelWhiteboardEditMode.Pen;
        }
        
        /// <summary>
        /// 请求保存临时课程信号
        /// </summary>
        public event Action NotifySaveTempCourse;

        /// <summary>
        /// 请求保存临时课程信号
        /// </summary>
        protected virtual void OnNotifySaveTempCourse()
        {
            var evt = this.NotifySaveTempCourse;
            evt?.Invoke();
        }

        /// <summary>
        /// 停止划线
        /// </summary>
        public void StopRaser()
        {
            // Sends a BeginStroke(false) and then an EndStroke(false), in that order, and only
            // when a whiteboard exists.
            if (_whiteboard != null)
            {
                this._whiteboard.BeginStroke(false);
                this._whiteboard.EndStroke(false);
            }
        }

        private DradarelSize ContainerControl_OnGetWhiteBoardSize()
        {
            // Width is the configured whiteboard width plus 17 and height is unchanged, so a width
            // of 1000 gives w = 1017.
            return new DradarelSize { w = SiteConst.WhiteboardWidth + 17, h = SiteConst.WhiteboardHeight };
        }

        private void ContainerControl_OnConfigToolWindow()
        {
            this.ConfigToolWindow();
        }

        private void ContainerControl_OnUndoChanged(bool can)
        {
            // The container's undo and redo availability drives the toolbar buttons directly.
            this.UndoButton.IsEnabled = can;
        }

        private void ContainerControl_OnRedoChanged(bool can)
        {
            this.RedoButton.IsEnabled = can;
        }

        private int ContainerControl_OnWhiteboardPageCountChanged(int count)
        {
            // Forwards to subscribers but always returns 0 to the container, whatever the handlers
            // return. The page index callback below does the same.
            this.OnWhiteboardPageCountChanged(count);
            return 0;
        }

        private int ContainerControl_OnWhiteboardPageIndexChanged(int index)
        {
            this.OnWhiteboardPageIndexChanged(index);
            return 0;
        }

        private void ContainerControl_OnWhiteboardInited(bool suc, string msg)
        {
            this.OnWhiteboardInited(suc, msg);
        }

        private void ContainerControl_OnWhiteboardCreated(DradarelWhiteboard whiteboard)
        {
            // The only place _whiteboard is assigned. From here on, the setters and tool handlers
            // act on this instance.
            this._whiteboard = whiteboard;
        }
    }
}
