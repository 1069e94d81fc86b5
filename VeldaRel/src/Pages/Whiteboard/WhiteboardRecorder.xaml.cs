/*
 * Runs a whiteboard recording page. StartRecord stores the course, disables the page and calls
 * whiteboardControl.Config(). WhiteboardControl_OnWhiteboardInited then creates the voice plugin,
 * offers to restore an autosaved copy, and builds a DradarelRecorder with the whiteboard and voice
 * plugins attached. SaveTempCourse keeps an autosave copy in the temp course manager under the
 * course guid. It is called on recorder pauses, template changes, added questions, preview, finish
 * and window close. Finishing, previewing and adding a question are handed to subscribers through
 * events, and the template, background and shape pickers are overlays added to the app's view
 * container on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VeldaRel.Bridger;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Controls;
using VeldaRel.Log;
using VeldaRel.Pages.RecordPlay;

namespace VeldaRel.Pages.Whiteboard
{
    /// <summary>
    /// WhiteboardRecorder.xaml 的交互逻辑
    /// </summary>

    public partial class WhiteboardRecorder
    {
        /// <summary>
        /// Baseline for the autosave throttle: set when recording starts and after each successful
        /// temp save, and compared with DateTime.Now in SaveTempCourse.
        /// </summary>
        private DateTime _dateTime;

        /// <summary>
        /// Set by the first Win_Closed call so the close cleanup runs at most once.
        /// </summary>
        private bool _winClose = false;

        /// <summary>
        /// Overlay pickers are created lazily and kept here only while shown; the Hide methods set
        /// them back to null.
        /// </summary>
        private TemplateChangeControl _templateChangeControl = null;
        private TemplateSelectPopup _templateSelectPopup = null;

         //topic
        private DradarelCourse _dradarelCourse = null;
        /// <summary>
        /// When false, the course is appended to the local course manager once the whiteboard has
        /// initialised.
        /// </summary>
        private bool _isEdit;
        private ObservableCollection<PublishClassInfos> _classList = null;

        /// <summary>
        /// Keeps the course exactly as passed to StartRecord, whereas _dradarelCourse may be
        /// swapped by a restore or by an AddQuestion handler.
        /// </summary>
        private DradarelCourse _course;
        /// <summary>
        /// Ensures Uninitialize detaches Win_Closed from the main window only once.
        /// </summary>
        private bool _removedEvent = false;

        //Plugin
        private DradarelVoice _dradarelVoice = null;

        //Recorder
        private DradarelRecorder _recorder = null;
        /// <summary>
        /// Holds RecordBar.Recording as it was when preview was entered, so it is true when
        /// recording was running at that moment.
        /// </summary>
        private bool _prevPaused;

        //Preview
        private DradarelCourse _previewDradarelCourse = null;

        // WhiteboardControl
        WhiteboardTemplateBuilder _whiteboardTemplateBuilder = null;
        /// <summary>
        /// Same lazy create/remove pattern as the template overlays, driven by notifications from
        /// whiteboardControl.
        /// </summary>
        private BackgroundPatternControl _backgroundPatternControl = null ;
        private ShapeSelectControl _shapeSelectControl = null;

        /// <summary>
        /// Hooks the main window's Closed event so that an app shutdown during recording still
        /// autosaves and releases the recorder.
        /// </summary>
        public WhiteboardRecorder()
        {
            InitializeComponent();

            MainWindow win = Application.Current.MainWindow as MainWindow;
            if (null != win)
            {
                win.Closed += Win_Closed;
            }
        }


        /// <summary>
        /// Order matters: image editing is ended and the temp copy saved while the recorder still
        /// exists, because SaveTempCourse returns early without _recorder; only then are the
        /// whiteboard and recorder torn down.
        /// </summary>
        private void Win_Closed(object sender, EventArgs e)
        {
            if (_winClose)
                return;
            _winClose = true;
            
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            SaveTempCourse();

            whiteboardControl.Uninitialize();
            if (null != _recorder)
            {
                _recorder.Dispose();
                _recorder = null;
            }
        }

        #region 控制按键响应

        /// <summary>
        /// The complete button goes straight to FinishRecord, which hides the page and raises
        /// SaveCourse.
        /// </summary>
        private void OnComplete(object sender, RoutedEventArgs e)
        {
            FinishRecord();
        }

        /// <summary>
        /// Stops the eraser, commits any image edit and autosaves before opening the template
        /// picker, so the current board is saved before the template is replaced.
        /// </summary>
        private void OnTemplate(object sender, RoutedEventArgs e)
        {
            whiteboardControl.StopRaser();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            SaveTempCourse();

            ShowTemplateChangeControl();
            _templateChangeControl.Config();
        }

        /// <summary>
        /// Creates the template picker only if none is shown, so repeated clicks reuse one overlay.
        /// </summary>
        private void ShowTemplateChangeControl()
        {
            if (null == _templateChangeControl)
            {
                _templateChangeControl = new TemplateChangeControl();
                _templateChangeControl.WhiteboardTemplateChanged += TemplateChangeControl_OnWhiteboardTemplateChanged;
                App.ViewContainer().Add(_templateChangeControl);
            }
        }


        /// <summary>
        /// Removes the overlay and detaches its handler before dropping the reference, so a
        /// discarded picker cannot call back into this page.
        /// </summary>
        private void HideTemplateChangeControl()
        {
            if (null != _templateChangeControl)
            {
                App.ViewContainer().Remove(_templateChangeControl);
                _templateChangeControl.WhiteboardTemplateChanged -= TemplateChangeControl_OnWhiteboardTemplateChanged;
                _templateChangeControl = null;
            }
        }

        /// <summary>
        /// A null template means the picker closed without a choice; the picker is hidden in both
        /// cases.
        /// </summary>
        private void TemplateChangeControl_OnWhiteboardTemplateChanged(WhiteboardTemplate? template)
        {
            if (null != template)
            {
                ChangeTemplate((WhiteboardTemplate)template);
            }
            HideTemplateChangeControl();
        }


        /// <summary>
        /// Empty clears the template, System and User apply template.Temp directly, and New and
        /// Edit open the template builder, empty or preloaded with template.Temp, which applies the
        /// result later in TemplateBuilder_OnCompleteTemplate.
        /// </summary>
        private void ChangeTemplate(WhiteboardTemplate template)
        {
            switch (template.Type)
            {
                case WhiteboardTemplateType.Empty:
                    whiteboardControl.Whiteboard.SetTemplate(null);
                    break;
                case WhiteboardTemplateType.New:
                    ShowWhiteboardTemplateBuilder();
                    _whiteboardTemplateBuilder.Open(null);
                    break;
                case WhiteboardTemplateType.System:
                    whiteboardControl.Whiteboard.SetTemplate(template.Temp);
                    break;
                case WhiteboardTemplateType.User:
                    whiteboardControl.Whiteboard.SetTemplate(template.Temp);
                    break;
                case WhiteboardTemplateType.Edit:
                    ShowWhiteboardTemplateBuilder();
                    _whiteboardTemplateBuilder.Open(template.Temp);
                    break;
            }
        }


        /// <summary>
        /// Builds the popup once and returns the cached one afterwards; StaysOpen = false lets WPF
        /// close it when the user clicks outside it, and it opens below TemplateButton.
        /// </summary>
        private TemplateSelectPopup TemplateSelectPopup()
        {
            if (null != _templateSelectPopup)
                return _templateSelectPopup;

            _templateSelectPopup = new TemplateSelectPopup()
            {
                StaysOpen = false,
                PlacementTarget = TemplateButton,
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                HorizontalOffset = 0
            };

            _templateSelectPopup.TemplateSelect += _templateSelectPopup_TemplateSelect;

            return _templateSelectPopup;
        }

        /// <summary>
        /// Only Change has an action, opening the same template picker as OnTemplate; Edit falls
        /// through with nothing to do.
        /// </summary>
        private void _templateSelectPopup_TemplateSelect(TemplateSelectType type)
        {
            switch (type)
            {
                case TemplateSelectType.Edit:
                    break;
                case TemplateSelectType.Change:
                    ShowTemplateChangeControl();
                    _templateChangeControl.Config();
                    break;
            }
        }

        #endregion

        #region Utility Funcion
        
        //启动录制
        public void StartRecord(DradarelCourse course, bool isEdit, ObservableCollection<PublishClassInfos> classList)
        {
            try
            {
                // The page stays disabled with the waiting overlay shown until the whiteboard
                // reports its init result in WhiteboardControl_OnWhiteboardInited.
                IsEnabled = false;
                WaitingGrid.Visibility  = Visibility.Visible;

                _dradarelCourse = course;
                _isEdit = isEdit;
                _classList = classList;
                _course = course;
                // Starting the throttle clock here means the first unforced autosave is skipped
                // until SaveInterval has passed.
                _dateTime =DateTime.Now ;
                RecordBar.Reset();
                whiteboardControl.Config();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }

        }

        /// <summary>
        /// On failure the page is re-enabled, the whiteboard released and the message toasted, and
        /// no recorder is created. On success, new courses are registered locally before the temp
        /// copy is checked.
        /// </summary>
        private void WhiteboardControl_OnWhiteboardInited(bool suc, string msg)
        {
            if (!suc)
            {
                IsEnabled = true;

                whiteboardControl.Uninitialize();
                ToastMessage("白板创建失败。" + msg);
            }
            else
            {
                IsEnabled = true;

                if (!_isEdit)
                {
                    App.LocalDradarelCourseManager().Append(_course);
                }

                // The voice plugin must exist before LoadTempCourse, because CreateRecorder calls
                // _dradarelVoice.RecorderPlugin(); with _dradarelVoice null that throws and is only logged,
                // leaving a recorder without plugins or recording time.
                CreateVoice();
                LoadTempCourse(_course);

                WaitingGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Lets the whiteboard control ask for an autosave; this call is unforced, so the
        /// SaveInterval throttle applies.
        /// </summary>
        private void WhiteboardControl_OnNotifySaveTempCourse()
        {
            SaveTempCourse();
        }

        /// <summary>
        /// Teardown without autosave: the close handler is detached once, then the voice plugin,
        /// whiteboard and recorder are released in that order.
        /// </summary>
        public void Uninitialize()
        {
            if (!_removedEvent)
            {
                MainWindow win = Application.Current.MainWindow as MainWindow;
                if (null != win)
                {
                    win.Closed -= Win_Closed;
                }

                _removedEvent = true;
            }
            
            _classList = null;

            //Plugin
            ReleaseVoice();

            whiteboardControl.Uninitialize();

            //recorder
            ReleaseRecorder();
        }

        //声音插件
        private void CreateVoice()
        {
            // Idempotent: an existing voice plugin is kept, and exceptions from construction or
            // Init are only logged.
            try
            {
                if (null != _dradarelVoice) return;
                _dradarelVoice = new DradarelVoice();
                _dradarelVoice.Init();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void ReleaseVoice()
        {
           if (null == _dradarelVoice) return;
            _dradarelVoice.Dispose();
            _dradarelVoice = null;
        }

        //录制器
        private void CreateRecorder(DradarelCourse course)
        {
            try
            {
                if (null != _recorder) return;
                _recorder = new DradarelRecorder();
                _recorder.RecorderStateChanged += OnRecorderStateChanged;
                _recorder.RecordTimeChanged += OnRecordTimeChanged;

                // Init is called before the plugins are appended; the whiteboard plugin is added
                // first, then the voice plugin.
                _recorder.Init(course);

                //白板组件
                if (null == whiteboardControl.Whiteboard)
                {
                    MessageBox.Show(Application.Current.MainWindow, "录制器中白板组件创建失败");
                    return;
                }

                DradarelPlugin wbPlugin = whiteboardControl.Whiteboard.RecorderPlugin();
                if (null != wbPlugin)
                {
                    _recorder.AppendPlugIn(wbPlugin);
                }

                //声音插件
                wbPlugin = _dradarelVoice.RecorderPlugin();
                if (null != wbPlugin)
                {
                    _recorder.AppendPlugIn(wbPlugin);
                }

                // The recorder's clock is set to the course's existing duration.
                int duration = course.CoureDuration();
                _recorder.SetRecordingTime(duration);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
           
        }

        /// <summary>
        /// PauseRecord is called while the state and time handlers are still attached; after
        /// Dispose the field is cleared so CreateRecorder can build a new one.
        /// </summary>
        private void ReleaseRecorder()
        {
            if (null == _recorder) return;
            _recorder.PauseRecord();
            _recorder.RecorderStateChanged -= OnRecorderStateChanged;
            _recorder.RecordTimeChanged -= OnRecordTimeChanged;
            _recorder.Dispose();
            _recorder = null;
        }

        //录制状态改变
        private int OnRecorderStateChanged(DradarelRecorderState state)
        {
            // StateNone and StatePaused both force an autosave, because focus = true skips the
            // time throttle; SaveTempCourse still requires the recorder to report StatePaused. The
            // handler always returns 0.
            switch (state)
            {
                case DradarelRecorderState.StateNone:
                case DradarelRecorderState.StatePaused:
                    RecordBar.Recording = false;
                    SaveTempCourse(true);
                    whiteboardControl.SetRecording(false);
                    break;
                case DradarelRecorderState.StateRecording:
                    RecordBar.Recording = true;
                    whiteboardControl.SetRecording(true);
                    break;
            }
            return 0;
        }

        //录制时间改变
        private void OnRecordTimeChanged(int time)
        {
            // Integer division drops the remainder, so a time of 2500 shows as 2.
            RecordBar.Time = time/1000;

            // The template button is visible only while the time is 0, so the template can no
            // longer be switched once anything has been recorded.
            TemplateButton.Visibility = time > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        //显示录制器
        public void Show()
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Visible;
            whiteboardControl.StartWhiteboardTimer();
        }

        //继续录制
        public void ContinueRecord(int time)
        {
            // -1 means keep the recorder's current time; any other value is written to the
            // recorder before the whiteboard timer restarts.
            if (-1 != time)
            {
                _recorder.SetRecordingTime(time);
            }
            whiteboardControl.StartWhiteboardTimer();
        }

        //完成录制
        public void FinishRecord()
        {
            // The page is hidden and the recorder paused before the final autosave, which is
            // unforced and therefore subject to the SaveInterval throttle.
            whiteboardControl.StopWhiteboardTimer();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Collapsed;
            PauseRecord();
            SaveTempCourse();
            // _recorder and _classList are passed by ref so a SaveCourse handler can take over or
            // replace them.
            OnSaveCourse(ref _recorder, _dradarelCourse, _isEdit, ref _classList);
        }

        private void OnAddQuestion(object sender, RoutedEventArgs e)
        {
            // Like OnTemplate, this ends editing and autosaves, but also pauses recording before
            // handing the course to subscribers.
            whiteboardControl.StopRaser();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            PauseRecord();
            SaveTempCourse();
            // Passed by ref so an AddQuestion handler can replace _dradarelCourse.
            OnAddQuestion(ref _dradarelCourse);
        }

        public event AddQuestionEventHandle AddQuestion;
        /// <summary>
        /// Copies the delegate to a local before the null check so a concurrent unsubscribe cannot
        /// leave a null delegate to be invoked.
        /// </summary>
        protected virtual void OnAddQuestion(ref DradarelCourse dradarelCourse)
        {
            AddQuestionEventHandle handle = AddQuestion;
            if (null != handle) handle(ref dradarelCourse);
        }


        //录制按钮状态改变
        private void OnStartPause(bool pause)
        {
           // The pause argument set to true starts recording and set to false pauses it. Any image
           // edit is committed first, even when there is no recorder.
           whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            if (null == _recorder) return;

            if (pause)
            {
                // StartRecord returns 0 on success. The code -50001 is shown with
                // SiteConst.RecorderAudioCaptureFailed, and any other nonzero code is shown as a
                // number in a generic message.
                int ret =_recorder.StartRecord();
                if (-50001 == ret )
                {
                    MessageBox.Show(Application.Current.MainWindow, SiteConst.RecorderAudioCaptureFailed);
                }
                else if (ret != 0)
                {
                    MessageBox.Show(Application.Current.MainWindow,string.Format("启动录制失败，错误信息:{0}",ret));
                }
            }
            else
            {
                _recorder.PauseRecord();
            }
        }

        /// <summary>
        /// Null-tolerant pause used by finish, preview and add question, which can run when no
        /// recorder was ever created.
        /// </summary>
        private void PauseRecord()
        {
            if (null == _recorder) return;
            _recorder.PauseRecord();
        }

        #endregion

        // 保存课件
        public event SaveCourseEventHandle SaveCourse;

        /// <summary>
        /// Same local-copy raise pattern as OnAddQuestion; with no subscriber the recorder and
        /// class list stay with this page.
        /// </summary>
        protected virtual void OnSaveCourse(ref DradarelRecorder recorder,DradarelCourse course, bool isEdit, ref ObservableCollection<PublishClassInfos> classList)
        {
            SaveCourseEventHandle handle = SaveCourse;
            if (null != handle) handle(ref recorder,course, isEdit, ref classList);
        }

        
        #region 预览课件
        /// <summary>
        /// Stops the timer, commits edits, records whether recording was active, pauses and
        /// autosaves, then exports a preview copy.
        /// </summary>
        private void OnPreview()
        {
            whiteboardControl.StopWhiteboardTimer();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);

            _prevPaused = RecordBar.Recording;
            PauseRecord();
            SaveTempCourse();
            GoToPreview();
        }

        private void GoToPreview()
        {
            // One preview course is created in the temp manager on first use and reused, each
            // preview overwriting it through SaveAs.
            if (null == _previewDradarelCourse )
            {
                _previewDradarelCourse =  App.TempSaveDradarelCourseManager().CreateCourse(null,DradarelCourseContentType.Dradarel);
            }
            // A missing recorder and a nonzero SaveAs result both end in the same failure message,
            // and PreviewCourse is raised only on success.
            if (null == _recorder || 0 != _recorder.SaveAs(_previewDradarelCourse ))
            {
                MessageBox.Show(Application.Current.MainWindow, "创建预览课件失败");
            }
            else
                OnPreviewCourse(_previewDradarelCourse);
         }

        public event PreviewCourseEventHandle PreviewCourse;

        protected virtual void OnPreviewCourse(DradarelCourse course)
        {
            PreviewCourseEventHandle handle = PreviewCourse;
            if (null != handle) handle(course);
        }

        
        #endregion


        #region WhiteboardControl

        #region WhiteboardTemplateBuilder

        /// <summary>
        /// Opened from ChangeTemplate for the New and Edit choices; the instance is reused while
        /// shown.
        /// </summary>
        private void ShowWhiteboardTemplateBuilder()
        {
            if (null == _whiteboardTemplateBuilder)
            {
                _whiteboardTemplateBuilder = new WhiteboardTemplateBuilder();
                _whiteboardTemplateBuilder.CompleteTemplate += TemplateBuilder_OnCompleteTemplate;
                App.ViewContainer().Add(_whiteboardTemplateBuilder);
            }
        }

        private void HideWhiteboardTemplateBuilder()
        {
            if (null != _whiteboardTemplateBuilder)
            {
                App.ViewContainer().Remove(_whiteboardTemplateBuilder);
                _whiteboardTemplateBuilder.CompleteTemplate -= TemplateBuilder_OnCompleteTemplate;
                _whiteboardTemplateBuilder = null;
            }
        }

        /// <summary>
        /// A null template means the builder was closed without saving; the builder overlay is
        /// removed either way.
        /// </summary>
        private void TemplateBuilder_OnCompleteTemplate(DradarelWhiteboardTemplate template)
        {
            if (null != template)
            {
                whiteboardControl.Whiteboard.SetTemplate(template);
            }

            HideWhiteboardTemplateBuilder();
        }
        #endregion

        #region BackgroundPatternControl
        private void ShowBackgroundPatternControl()
        {
            if (null == _backgroundPatternControl)
            {
                _backgroundPatternControl = new BackgroundPatternControl();
                _backgroundPatternControl.BackgroundPatternChanged += BackgroundPatternControl_OnBackgroundPatternChanged;
                App.ViewContainer().Add(_backgroundPatternControl);
            }
        }

        private void HideBackgroundPatternControl()
        {
            if (null != _backgroundPatternControl)
            {
                App.ViewContainer().Remove(_backgroundPatternControl);
                _backgroundPatternControl.BackgroundPatternChanged -= BackgroundPatternControl_OnBackgroundPatternChanged;
                _backgroundPatternControl = null;
            }
        }

        /// <summary>
        /// A null pattern leaves the background unchanged; the overlay is removed either way.
        /// </summary>
        private void BackgroundPatternControl_OnBackgroundPatternChanged(BackgroundPattern pattern)
        {
            if (null != pattern)
            {
                whiteboardControl.SetBackgroundPattern(pattern);
            }
            HideBackgroundPatternControl();
        }

        /// <summary>
        /// Init is called each time the whiteboard asks for the picker, including when an existing
        /// overlay is reused.
        /// </summary>
        private void WhiteboardControl_OnNotifyBackgrounVisible()
        {
            ShowBackgroundPatternControl();
            _backgroundPatternControl.Init();
        }
        #endregion

        #region ShapeSelectControl

        private void ShowShapeSelectControl()
        {
            if (null == _shapeSelectControl)
            {
                _shapeSelectControl = new ShapeSelectControl();
                _shapeSelectControl.InsertShape += ShapeSelectControl_OnInsertShape;
                App.ViewContainer().Add(_shapeSelectControl);
            }
        }

        private void HideShapeSelectControl()
        {
            if (null != _shapeSelectControl)
            {
                App.ViewContainer().Remove(_shapeSelectControl);
                _shapeSelectControl.InsertShape -= ShapeSelectControl_OnInsertShape;
                _shapeSelectControl = null;
            }
        }

        /// <summary>
        /// A null shape means no shape was chosen; nothing is inserted and the picker is closed.
        /// </summary>
        private void ShapeSelectControl_OnInsertShape(WhiteboardShape shape)
        {
            if (null != shape)
            {
                whiteboardControl.InsertShape(shape);
            }

            HideShapeSelectControl();
        }

        /// <summary>
        /// The picker is shown with the whiteboard info and WhiteboardMode.Course.
        /// </summary>
        private void WhiteboardControl_OnNotifyShapeSelectVisible(WhiteboardInfo info)
        {
            ShowShapeSelectControl();
            _shapeSelectControl.Show(info, WhiteboardMode.Course);
        }

        #endregion
        #endregion

        #region 临时课件

        /// <summary>
        /// Looks up an autosave copy by the course guid. Yes restores it into the local course, and
        /// No deletes the temp copy. If the restore fails the method returns before CreateRecorder,
        /// so no recorder exists afterwards.
        /// </summary>
        private void LoadTempCourse(DradarelCourse course)
        {
            string guid = course.CourseGuid();

            DradarelCourse tempDradarelCourse = App.TempSaveDradarelCourseManager().Find(guid);
            LogHelper.Write("LoadTempCourse Find Guid:" + guid);
            if (null != tempDradarelCourse)
            {
                if (MessageBox.Show(Application.Current.MainWindow, SiteConst.AutoSaveNotifyMsg, "提示", MessageBoxButton.YesNo)
                    == MessageBoxResult.Yes)
                {
                    LogHelper.Write("LoadTempCourse ReplaceContentFrom Guid:" + guid);
                    // Restoring copies the temp content into the local course; _dradarelCourse is then
                    // fetched again by guid so the recorder below is built on the restored course.
                    if (0 != App.LocalDradarelCourseManager().ReplaceContentFrom(tempDradarelCourse))
                    {
                        LogHelper.Write("LoadTempCourse ReplaceContentFrom Failed Guid:" + guid);
                        ToastMessage("替换临时课件失败");
                        return;
                    }
                    _dradarelCourse = App.LocalDradarelCourseManager().Find(guid);
                }
                else
                {
                    LogHelper.Write("LoadTempCourse remove Guid:" + guid);
                    App.TempSaveDradarelCourseManager().Remove(tempDradarelCourse);
                }
            }

            // Uses _dradarelCourse, which may have just been replaced, not the course argument.
            CreateRecorder(_dradarelCourse);
        }

        /// <summary>
        /// focus = true skips the time throttle. Either way, nothing is saved without a course and
        /// a recorder, or when the recorder is in any state other than StatePaused.
        /// </summary>
        private void SaveTempCourse(bool focus = false)
        {
            if (null == _dradarelCourse) return;
            if (null == _recorder) return;

            if (!focus)
            {
                // The window is symmetric so a clock moved backwards also counts. If SaveInterval
                // were 60, a gap of 30 or -30 seconds returns early, while 75 goes on to save.
                double totalSec = (DateTime.Now - _dateTime).TotalSeconds;
                if (totalSec < SiteConst.SaveInterval && totalSec > -SiteConst.SaveInterval)
                {
                    return;
                }
            }

            if (!(DradarelRecorderState.StatePaused == _recorder.State())) return;

            string guid = _dradarelCourse.CourseGuid();
            // The temp copy reuses the course guid, which is how LoadTempCourse finds it on the
            // next start.
            DradarelCourse tempDradarelCourse = App.TempSaveDradarelCourseManager().Find(guid);

            if (null == tempDradarelCourse)
            {
                LogHelper.Write("SaveTempCourse CreateCourse Guid:" + guid);
                tempDradarelCourse = App.TempSaveDradarelCourseManager().CreateCourse(guid, DradarelCourseContentType.Dradarel);
            }
            LogHelper.Write("SaveTempCourse SaveAs Guid:" + guid);
            // A failed SaveAs removes the temp entry rather than leave partial content behind;
            // _dateTime is not reset, so the next unforced call retries at once.
            if (0 != _recorder.SaveAs(tempDradarelCourse))
            {
                ToastMessage("自动保存-保存白板失败");
                App.TempSaveDradarelCourseManager().Remove(tempDradarelCourse);
                LogHelper.Write("SaveTempCourse SaveAs Failed Guid:" + guid);
            }
            else
            {
                LogHelper.Write("SaveTempCourse Append Guid:" + guid);
                if (0 != App.TempSaveDradarelCourseManager().Append(tempDradarelCourse))
                {
                    LogHelper.Write("SaveTempCourse Append Failed Guid:" + guid);
                    ToastMessage("自动保存-课件Append失败");
                }
                // The throttle restarts after a successful SaveAs even when Append failed.
                _dateTime = DateTime.Now;
            }
            
        }

        #endregion

        /// <summary>
        /// Short centered toast used for whiteboard init, restore and autosave failures.
        /// </summary>
        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg, null, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

       
    }
}
