/*
 * Drives a whiteboard lesson recording for a course. StartRecord stores the course and options and
 * disables the control; once the whiteboard reports it is ready, a new course is registered
 * locally, a voice source and a recorder carrying the whiteboard and voice plugins are built, and
 * an earlier auto-saved temporary copy may be restored. During recording the work is saved as a
 * temporary course at intervals, and template changes, adding a question, preview, finishing and
 * window closing first pause and save. Finishing, adding a question and previewing pass the course
 * or recorder on to subscribers through events.
 */
using VeldaRel.Bridger;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Whiteboard;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Utils.Log;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Container;
using System.Collections.ObjectModel;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Record;

namespace VeldaRel.Views.Common.Whiteboard
{
    public partial class WhiteboardRecorder : UserControl
    {
        /// <summary>
        /// Working course the recorder is built on; LoadTempCourse can replace it with the restored
        /// local copy and AddQuestion handlers can replace it through the ref argument.
        /// </summary>
        private DradarelCourse _dradarelCourse;
        private bool _isEdit;
        private ObservableCollection<PublishClassInfos> _classList;
        /// <summary>
        /// Course exactly as passed to StartRecord; used to register a new course and to look up
        /// its temporary copy.
        /// </summary>
        private DradarelCourse _course;
        private bool _canDelete;
        /// <summary>
        /// Time of the last successful temporary save, also set at StartRecord, so the first
        /// unforced save waits one full interval.
        /// </summary>
        private DateTime _dateTime;
        /// <summary>
        /// Guards Win_Closed so the shutdown sequence runs at most once.
        /// </summary>
        private bool _winClose;
        private TemplateChangeControl _templateChangeControl;
        /// <summary>
        /// Set once Uninitialize has detached Win_Closed, so the detach is not repeated.
        /// </summary>
        private bool _removedEvent;
        private DradarelVoice _dradarelVoice;
        private DradarelRecorder _recorder;
        /// <summary>
        /// Temporary course reused for every preview; created on the first preview.
        /// </summary>
        private DradarelCourse _previewDradarelCourse;
        private WhiteboardTemplateBuilder _whiteboardTemplateBuilder;

        public WhiteboardRecorder()
        {
            InitializeComponent();

            MainWindow win = Application.Current.MainWindow as MainWindow;
            if (win != null)
            {
                win.Closing += Win_Closing;
                win.Closed += Win_Closed;
            }

        }

        #region MainWinClose
        /// <summary>
        /// Logs the state of the control's buttons before the main window closes.
        /// </summary>
        private void Win_Closing(object sender, CancelEventArgs e)
        {
            ControlStateLog.LogState<Button>(this);
        }
        private void Win_Closed(object sender, EventArgs e)
        {
            if (_winClose) return;
            _winClose = true;

            // Steps run in this order so the recorder is paused before the forced save, because
            // SaveTempCourse only writes while the recorder is paused, and the voice and recorder
            // are released only after the save has used the recorder.
            whiteboardControl.StopWhiteboardTimer();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            PauseRecord();
            SaveTempCourse(true);
            ReleaseVoice();
            ReleaseRecorder();
            whiteboardControl.Uninitialize();
        }
        #endregion

        #region Control

        private void OnComplete(object sender, RoutedEventArgs e)
        {
            FinishRecord();
        }
        
        private void OnTemplate(object sender, RoutedEventArgs e)
        {
            whiteboardControl.StopRaser();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            // Unforced save, so it may be skipped if the last temporary save was recent.
            SaveTempCourse();
            ShowTemplateChangeControl();
            _templateChangeControl.Config();
        }
        private void ShowTemplateChangeControl()
        {
            // Created lazily; HideTemplateChangeControl removes it and clears the field, so each
            // opening after a close gets a new instance.
            if (_templateChangeControl == null)
            {
                _templateChangeControl = ViewManager.Instance().Add<TemplateChangeControl>();
                _templateChangeControl.WhiteboardTemplateChanged += TemplateChangeControl_OnWhiteboardTemplateChanged;
            }
        }
        private void HideTemplateChangeControl()
        {
            if (_templateChangeControl != null)
            {
                ViewManager.Instance().Remove(_templateChangeControl);
                _templateChangeControl.WhiteboardTemplateChanged -= TemplateChangeControl_OnWhiteboardTemplateChanged;
                _templateChangeControl = null;
            }
        }
        /// <summary>
        /// A null template means the picker was closed without a choice; the picker is hidden
        /// either way.
        /// </summary>
        private void TemplateChangeControl_OnWhiteboardTemplateChanged(WhiteboardTemplate? template)
        {
            if (template != null)
            {
                ChangeTemplate(template.Value);
            }
            HideTemplateChangeControl();
        }
        private void ChangeTemplate(WhiteboardTemplate template)
        {
            // New and Edit open the template builder (with no template or the chosen one), and the
            // builder's completion handler applies the result; Empty clears the template, and
            // System and User apply the chosen template directly.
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
                case WhiteboardTemplateType.User:
                    whiteboardControl.Whiteboard.SetTemplate(template.Temp);
                    break;
                case WhiteboardTemplateType.Edit:
                    ShowWhiteboardTemplateBuilder();
                    _whiteboardTemplateBuilder.Open(template.Temp);
                    break;
            }
        }

        #endregion

        #region PublicInterface

        /// <summary>
        /// Only stores state and starts whiteboard setup; the control is re-enabled in
        /// WhiteboardControl_OnWhiteboardInited, where the voice and recorder are built. Both
        /// course fields start as the same instance. Exceptions are logged and leave the control
        /// disabled.
        /// </summary>
        public void StartRecord(DradarelCourse course, bool isEdit, ObservableCollection<PublishClassInfos> classList, bool canDelete)
        {
            try
            {
                IsEnabled = false;
                WaitingGrid.Visibility = Visibility.Visible;

                _dradarelCourse = course;
                _isEdit = isEdit;
                _classList = classList;
                _course = course;
                _dateTime = DateTime.Now;
                _canDelete = canDelete;

                RecordBar.Reset();
                whiteboardControl.Config();
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        #endregion



        #region WhiteboardEvent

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
                // Only a course not opened for editing is appended to the local course manager;
                // the result code is logged but not checked.
                if (!_isEdit)
                {
                    LogHelper.Write(string.Format("App.LocalDradarelCourseManager().Append:{0}", _course.CourseGuid()));
                    int result = App.LocalDradarelCourseManager().Append(_course);
                    LogHelper.Write(string.Format("App.LocalDradarelCourseManager().Append:{0}", result));
                }
                // The voice must exist before LoadTempCourse, because CreateRecorder reads the
                // voice's recorder plugin, and SetVoice must follow LoadTempCourse, which creates
                // _recorder and may replace _dradarelCourse whose duration is passed here.
                CreateVoice();
                LoadTempCourse(_course);
                whiteboardControl.SetVoice(_dradarelVoice, _dradarelCourse.Duration(), _recorder);

                WaitingGrid.Visibility = Visibility.Collapsed;

            }
        }

        private void WhiteboardControl_OnNotifySaveTempCourse()
        {
            SaveTempCourse();
        }


        #endregion

        #region Private
     
        /// <summary>
        /// Detaches only Win_Closed, so a later window close does not rerun the shutdown sequence,
        /// then drops the class list and releases voice, recorder and whiteboard.
        /// </summary>
        public void Uninitialize()
        {
            if (!_removedEvent)
            {
                MainWindow win = Application.Current.MainWindow as MainWindow;
                if (win != null)
                {
                    win.Closed -= Win_Closed;
                }
                _removedEvent = true;
            }

            _classList = null;
            ReleaseVoice();
            ReleaseRecorder();
            whiteboardControl.Uninitialize();

        }

        private void CreateVoice()
        {
            try
            {
                // Repeated calls keep the existing voice; an exception from Init is logged and the
                // created instance stays assigned.
                if (_dradarelVoice != null) return;
                _dradarelVoice = new DradarelVoice();
                _dradarelVoice.Init();
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        private void ReleaseVoice()
        {
            if (_dradarelVoice == null) return;
            _dradarelVoice.Dispose();
            _dradarelVoice = null;
        }

        private void CreateRecorder(DradarelCourse course)
        {
            try
            {
                // An existing recorder is kept, so only the first course given here is used to
                // initialize it.
                if (_recorder != null) return;

                _recorder = new DradarelRecorder();
                _recorder.RecorderStateChanged += OnRecorderStateChanged;
                _recorder.RecordTimeChanged += OnRecordTimeChanged;

                _recorder.Init(course);

                // With no whiteboard the recorder stays assigned with neither plugin attached and
                // no recording time set.
                if (whiteboardControl.Whiteboard == null)
                {
                    MessageBox.Show(Application.Current.MainWindow, "录制器中白板组件创建失败");
                    return;
                }
                DradarelPlugin plugin = whiteboardControl.Whiteboard.RecorderPlugin();
                if (plugin != null)
                {
                    _recorder.AppendPlugIn(plugin);
                }
                plugin = _dradarelVoice.RecorderPlugin();
                if (plugin != null)
                {
                    _recorder.AppendPlugIn(plugin);
                }
                // Sets the recorder's starting time to the course's recorded duration, so
                // recording continues after what the course already holds.
                int duration = course.Duration();
                _recorder.SetRecordingTime(duration);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        private void ReleaseRecorder()
        {
            if (_recorder == null) return;

            // Paused and unsubscribed before Dispose so no state or time callback reaches this
            // control during teardown.
            _recorder.PauseRecord();
            _recorder.RecorderStateChanged -= OnRecorderStateChanged;
            _recorder.RecordTimeChanged -= OnRecordTimeChanged;
            _recorder.Dispose();
            _recorder = null;
        }

        private int OnRecorderStateChanged(DradarelRecorderState state)
        {
            switch (state)
            {
                // Both the none and paused states trigger a forced temporary save; SaveTempCourse
                // still writes only if the recorder reports paused.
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

        private void OnRecordTimeChanged(int time)
        {
            // Time arrives in milliseconds and integer division truncates to whole seconds, for
            // example 2500 becomes 2.
            RecordBar.Time = time / 1000;
            // The template button is shown only while nothing has been recorded; any positive time
            // hides it.
            TemplateButton.Visibility = time > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public void Show(bool canDelete)
        {
            _canDelete = canDelete;
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Visible;
            whiteboardControl.StartWhiteboardTimer();
        }

        /// <summary>
        /// Moves the recorder and the background music to the same time position before restarting
        /// the whiteboard timer.
        /// </summary>
        public void ContinueRecord(int time)
        {
            _recorder.SetRecordingTime(time);
            whiteboardControl.ContinueMusic(time);
            whiteboardControl.StartWhiteboardTimer();
        }

        public void FinishRecord()
        {
            // Same preparation as preview: stop the timer, end image editing, pause, then save;
            // the save here is unforced and may be skipped by the interval check.
            whiteboardControl.StopWhiteboardTimer();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Collapsed;

            PauseRecord();
            SaveTempCourse();
            // Recorder and class list are passed by ref so a SaveCourse handler can take them over
            // or replace the fields.
            OnSaveCourse(ref _recorder, _dradarelCourse, _isEdit, ref _classList, _canDelete);
        }
        private void OnAddQuestion(object sender, RoutedEventArgs e)
        {
            whiteboardControl.StopRaser();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            PauseRecord();
            SaveTempCourse();
            // Passed by ref so an AddQuestion handler can swap the working course.
            OnAddQuestion(ref _dradarelCourse);

        }
        public event AddQuestionEventHandle AddQuestion;
        protected virtual void OnAddQuestion(ref DradarelCourse dradarelCourse)
        {
            AddQuestionEventHandle handle = AddQuestion;
            if (handle != null) handle(ref dradarelCourse);
        }
        private void OnStartPause(bool pause)
        {
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            if (_recorder == null) return;
            if (pause)
            {
                // StartRecord returns 0 on success; -50001 shows the SiteConst audio-capture
                // message and any other nonzero code is shown as a number.
                int result = _recorder.StartRecord();

                if (result == -50001)
                {
                    MessageBox.Show(Application.Current.MainWindow, SiteConst.RecorderAudioCaptureFailed);
                }
                else if (result != 0)
                {
                    MessageBox.Show(Application.Current.MainWindow, string.Format("启动录制失败，错误信息:{0}", result));
                }
            }
            else
            {
                _recorder.PauseRecord();
            }
        }

        /// <summary>
        /// No effect before a recorder exists, for example when restoring the temporary course
        /// failed.
        /// </summary>
        public void PauseRecord()
        {
            if (_recorder == null) return;
            _recorder.PauseRecord();
        }

        public event SaveCourseEventHandle SaveCourse;

        protected virtual void OnSaveCourse(ref DradarelRecorder recorder, DradarelCourse course, bool isEdit, ref ObservableCollection<PublishClassInfos> classList, bool canGiveup)
        {
            SaveCourseEventHandle handle = SaveCourse;
            if (handle != null) handle(ref recorder, course, isEdit, ref classList, canGiveup);
        }

        private void OnPreview()
        {
            whiteboardControl.StopWhiteboardTimer();
            whiteboardControl.EndEditImage(DradarelFixedPos.DradarelFixedPosNone, true);
            PauseRecord();
            SaveTempCourse();
            GoToPreview();
        }

        private void GoToPreview()
        {
            // Created in the temporary course manager with a null guid and reused, so each preview
            // overwrites the same course.
            if (_previewDradarelCourse == null)
            {
                _previewDradarelCourse = App.TempSaveDradarelCourseManager().CreateCourse(null, DradarelCourseContentType.Dradarel);
            }
            if (_recorder == null)
            {
                MessageBox.Show(Application.Current.MainWindow, "创建预览课件失败");
                return;
            }
            // The recorder writes its current content into the preview course; a nonzero result
            // stops the preview with a message.
            int result = _recorder.SaveAs(_previewDradarelCourse);
            if (result != 0)
            {
                MessageBox.Show(Application.Current.MainWindow, string.Format("创建预览课件失败:{0}", result));
                return;
            }
            OnPreviewCourse(_previewDradarelCourse);
        }

        public event PreviewCourseEventHandle PreviewCourse;

        protected virtual void OnPreviewCourse(DradarelCourse course)
        {
            PreviewCourseEventHandle handle = PreviewCourse;
            if (handle != null) handle(course);
        }
        #endregion

        #region WhiteboardTemplate
        private void ShowWhiteboardTemplateBuilder()
        {
            if (_whiteboardTemplateBuilder == null)
            {
                _whiteboardTemplateBuilder = ViewManager.Instance().Add<WhiteboardTemplateBuilder>();
                _whiteboardTemplateBuilder.CompleteTemplate += TemplateBuilder_OnCompleteTemplate;
            }
        }
        private void HideWhiteboardTemplateBuilder()
        {
            if (_whiteboardTemplateBuilder != null)
            {
                ViewManager.Instance().Remove(_whiteboardTemplateBuilder);
                _whiteboardTemplateBuilder.CompleteTemplate -= TemplateBuilder_OnCompleteTemplate;
                _whiteboardTemplateBuilder = null;
            }
        }
        /// <summary>
        /// A null template from the builder leaves the current template unchanged; the builder is
        /// hidden either way.
        /// </summary>
        private void TemplateBuilder_OnCompleteTemplate(DradarelWhiteboardTemplate template)
        {
            if (template != null)
            {
                whiteboardControl.Whiteboard.SetTemplate(template);
            }
            HideWhiteboardTemplateBuilder();
        }

        #endregion

        #region TempSaveCourse

        private void LoadTempCourse(DradarelCourse course)
        {
            // The temporary copy shares the local course's guid, which is how an earlier auto-save
            // is found.
            string guid = course.CourseGuid();

            DradarelCourse tempCourse = App.TempSaveDradarelCourseManager().Find(guid);
            LogHelper.Write("LoadTempCourse Find Guid:" + guid);
            if (tempCourse != null)
            {
                if (MessageBox.Show(Application.Current.MainWindow, SiteConst.AutoSaveNotifyMsg, "提示",
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    LogHelper.Write("LoadTempCourse ReplaceContentFrom Guid:" + guid);
                    // Yes copies the temporary content into the local course and re-reads it by
                    // guid, so the recorder is built on the restored version; No deletes the
                    // temporary copy.
                    int result = App.LocalDradarelCourseManager().ReplaceContentFrom(tempCourse);
                    if (result != 0)
                    {
                        LogHelper.Write("LoadTempCourse ReplaceContentFrom Failed Guid:" + guid);
                        ToastMessage(string.Format("替换临时课件失败:{0}", result));
                        // Returning here skips CreateRecorder, so _recorder stays null and saving,
                        // pausing, starting and preview do nothing or show an error.
                        return;
                    }
                    _dradarelCourse = App.LocalDradarelCourseManager().Find(guid);
                }
                else
                {
                    LogHelper.Write("LoadTempCourse remove Guid:" + guid);
                    App.TempSaveDradarelCourseManager().Remove(tempCourse);
                }
            }
            CreateRecorder(_dradarelCourse);
        }

        private void SaveTempCourse(bool focus = false)
        {
            if (_dradarelCourse == null) return;
            if (_recorder == null) return;
            // Unforced saves are throttled: with an interval of 60 seconds, a call 30 seconds
            // after the last save returns early, and so does one where the clock reads up to 60
            // seconds before the stored time, because the lower bound is negative.
            if (!focus)
            {
                double dif = (DateTime.Now - _dateTime).TotalSeconds;
                if (dif < SiteConst.SaveInterval && dif > -SiteConst.SaveInterval)
                {
                    return;
                }
            }
            // Only a paused recorder is saved, so a save never happens while recording is running.
            if (_recorder.State() != DradarelRecorderState.StatePaused)
            {
                return;
            }
            LogHelper.Write(string.Format("SaveTempCourse focus:{0}", focus));

            string guid = _dradarelCourse.CourseGuid();
            DradarelCourse tempCourse = App.TempSaveDradarelCourseManager().Find(guid);
            // The temporary course is created with the local course's guid, so LoadTempCourse can
            // find it on the next start.
            if (tempCourse == null)
            {
                LogHelper.Write("SaveTempCourse CreateCourse Guid:" + guid);
                tempCourse = App.TempSaveDradarelCourseManager().CreateCourse(guid, DradarelCourseContentType.Dradarel);
            }
            LogHelper.Write("SaveTempCourse SaveAs Guid:" + guid);
            int result = _recorder.SaveAs(tempCourse);
            if (result != 0)
            {
                ToastMessage(string.Format("自动保存-保存白板失败:{0}", result));
                // A failed SaveAs deletes the temporary course and leaves _dateTime unchanged, so
                // the next unforced call tries again.
                App.TempSaveDradarelCourseManager().Remove(tempCourse);
                LogHelper.Write("SaveTempCourse SaveAs Failed Guid:" + guid);
            }
            else
            {
                LogHelper.Write("SaveTempCourse Append Guid:" + guid);
                result = App.TempSaveDradarelCourseManager().Append(tempCourse);
                if (result != 0)
                {
                    LogHelper.Write("SaveTempCourse Append Failed Guid:" + guid);
                    ToastMessage(string.Format("自动保存-课件Append失败:{0}", result));
                }

                // Reached even when Append fails, so the throttle restarts after any successful
                // SaveAs.
                _dateTime = DateTime.Now;
            }
        }

        #endregion

        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg, null, false, 0, 0, PlacementMode.Center, 2000);
        }
    }
}
