/*
 * Runs a teacher's in-class test activity for one class, from setup to the upload of its
 * statistics. Config stores the class, subject list, stage and grade and creates an activity
 * manager. Starting fetches the class members with a business command, then builds a
 * DradarelInClassTeacher and starts the activity. The teacher object's callbacks then drive the
 * UI: network state, start result, the student snapshot and sub-activity statistics. Questions
 * added from the library or a screen capture become sub-activities shown in a test view. Ending
 * uploads the activity's statistics, and that upload's result releases the teacher and, when
 * exiting, raises Complete.
 */
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Class;
using VeldaRel.Views.Common.ClassTest.Common;
using VeldaRel.Views.Common.Messge;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.MyCourse.Question;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    /// <summary>
    /// TeacherTestActivityControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherTestActivityControl : UserControl
    {
        /// <summary>
        /// Binds the member list box to an observable collection that the callbacks refill in
        /// place. It also hooks the main window's Closed event, so closing the application still
        /// tears the activity down.
        /// </summary>
        public TeacherTestActivityControl()
        {
            InitializeComponent();
            _cLassMembers = new ObservableCollection<ActivityCLassMember>();
            ClassMembersListBox.ItemsSource = _cLassMembers;

            // This subscription stays in place until OnComplete removes it, and _removedEvent
            // keeps that removal to a single time.
            Application.Current.MainWindow.Closed += TeacherTestActivityControl_Closed;
            
            // The timer drives the reconnect prompt loop. NetworkException handling starts it,
            // each tick stops it again, and a return to the running state or a cancelled resume
            // ends the loop.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// Created with interval 3000. The first network exception shortens it to 50 so the first
        /// prompt shows at once, and the first tick sets it back to 3000.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(3000);

        /// <summary>
        /// Each tick raises _tryCount and shows it in the resume window, then stops the timer and
        /// asks the teacher object to resume the network. Trace: on the first exception no window
        /// exists, so the tick runs after 50, creates the window, restores 3000 and shows "第1次". If
        /// the resume fails again, a new NetworkException restarts the timer at 3000 and the next
        /// tick shows "第2次".
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            string text = string.Format("您的网络出现异常，请检查。程序正在第{0}次尝试网络连接...", ++_tryCount);
            if (_testActivityWindow == null)
            {
                // The window is created only on the first tick of a loop, and it is nulled again
                // once the network reaches the running state. This restores the normal retry
                // interval after the short first wait.
                _delayTimer.SetInterval(3000);
                _testActivityWindow = ResumeTestActivityWindow.Create(Application.Current.MainWindow, text, "提示");
                // Hooked once per window instance, because the window is reused for every retry
                // until it is closed.
                _testActivityWindow.CancelResume += OnCancelResume;
            }

            _testActivityWindow.Show(text);
            _delayTimer.Stop();
            // The outcome of the resume arrives later through NetworkStateChanged, not through
            // this call.
            _inClassTeacher.ResumeNetwork();

            return false;
        }

        /// <summary>
        /// Exiting first lets StopActivity and the statistics upload run on the live teacher
        /// object. The child views and the teacher and manager are then released directly, because
        /// an upload may still be pending when the window closes.
        /// </summary>
        private void TeacherTestActivityControl_Closed(object sender, EventArgs e)
        {
            ExitActivity();

            HideQuestionLibraryAddQuestionControl();
            HideScreenCaptureAddQuestionControl();
            HideTeacherInTestControl();
            HideTeacherTestActivityRecordControl();
            ReleaseInClassTeacher();
            ReleaseActivityManager();
        }

        #region Public
        /// <summary>
        /// Must run before a start. OnStartActivity reads _subjectList, and CreateInClassTeacher
        /// needs the activity manager created here. Each call resets the control to the idle layout
        /// and creates a fresh manager for the given class.
        /// </summary>
        public void Config(int classId, string className,IList<SubjectInfoModel> list,int stageId,int gradeId)
        {
            // Undoes the disabled state a pending network reconnect may have left on the control.
            IsEnabled = true;

            HideTeacherInTestControl();
            UpdateLayoutOnStop();

            _subjectList = list;
            _classId = classId;
            _stageId = stageId;
            _gradeId = gradeId;
            _className = className;

            CreateActivityManager(UserConfigInfos.Instance().Id, _classId);
        }

        #endregion

        /// <summary>
        /// Pending state while the member fetch and the start result are outstanding. The Ok start
        /// flag or UpdateLayoutOnStop ends it.
        /// </summary>
        private void UpdateStartingActivityLayout()
        {
            StartActivityButton.IsEnabled = false;
            ActivityRecordButton.IsEnabled = false;
            LoadingWaiting.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applied only when the teacher object reports the Ok start flag.
        /// </summary>
        private void UpdateStartedActivityLayout()
        {
            StartActivityButton.Visibility = Visibility.Collapsed;
            StopActivityButton.Visibility = Visibility.Visible;
            StartActivityButton.IsEnabled = true;
            LoadingWaiting.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Every fetched member counts as offline until StudentStateChanged delivers a full
        /// snapshot with real counts.
        /// </summary>
        private void UpdateLayoutOnRunning()
        {
            TeacherNetStateProgressBar.Visibility = Visibility.Visible;
            ActivityRecordButton.IsEnabled = false;
            HideQuestionLibraryAddQuestionControl();
            HideScreenCaptureAddQuestionControl();
            StudentListGrid.Visibility = Visibility.Visible;
            OnlineStudentCounTextBlock.Text = "0人";
            OfflineStudentCounTextBlock.Text = _cLassMembers.Count + "人";
        }

        /// <summary>
        /// Idle layout. The member list is emptied, and both add-question buttons stay disabled
        /// until a start is reported as Ok.
        /// </summary>
        private void UpdateLayoutOnStop()
        {
            StateTextBlock.Text = string.Empty;
            TeacherNetStateProgressBar.Visibility = Visibility.Collapsed;
            HideQuestionLibraryAddQuestionControl();
            HideScreenCaptureAddQuestionControl();
            _cLassMembers.Clear();
            StudentListGrid.Visibility = Visibility.Collapsed;
            StartActivityButton.IsEnabled = true;
            StartActivityButton.Visibility = Visibility.Visible;
            StopActivityButton.Visibility = Visibility.Collapsed;
            ActivityRecordButton.IsEnabled = true;
            ScreenCaptureAppenQuestionButton.IsEnabled = false;
            LibraryAppendQuestionButton.IsEnabled = false;
            LoadingWaiting.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The store path is BaseUserPath + user id + "\\" + class id + BaseActivityManagerPath, so
        /// each user and class pair gets its own folder. For example, user 12 in class 7 gives
        /// BaseUserPath + "12\\7" + BaseActivityManagerPath. Uploaded answers and question lookups
        /// go through the application-wide managers set here.
        /// </summary>
        private void CreateActivityManager(int id, int classId)
        {
            _activityManager = new DradarelActivityManager();
            _activityManager.Init(SitePathConst.BaseUserPath + id + "\\" + classId + SitePathConst.BaseActivityManagerPath,
                SiteConst.MaxLocalCourseCount);
            _activityManager.SetAnswerPackageManager(App.UserAnswerPackageManager());
            _activityManager.SetQuestionManager(App.LocalDradarelCourseManager().QuestionLibrary());
        }

        private readonly ObservableCollection<ActivityCLassMember> _cLassMembers;
        private int _classId;
        private string _className;
        private IList<SubjectInfoModel> _subjectList;
        /// <summary>
        /// Set at each start from the subject choice, and later written into the activity's course
        /// category.
        /// </summary>
        private int _subjectId;
        private int _stageId;
        private int _gradeId;
        private DradarelInClassTeacher _inClassTeacher;
        private DradarelActivityManager _activityManager;
        /// <summary>
        /// Counts reconnect attempts for the prompt text, and is reset to 0 when the network runs
        /// again.
        /// </summary>
        private int _tryCount;
        private ResumeTestActivityWindow _testActivityWindow;
        /// <summary>
        /// Set by EndActivity. It tells AddActivity_NotifyResult whether a successful upload should
        /// also close the control.
        /// </summary>
        private bool _exit;
        /// <summary>
        /// True while a screen capture is pending, so that ExitActivity can cancel it.
        /// </summary>
        private bool _screenCapture;
        private TeacherTestActivityRecordControl _teacherTestActivityRecordControl;
        private QuestionLibraryAddQuestionControl _questionLibraryAddQuestionControl;
        private ScreenCaptureAddQuestionControl _screenCaptureAddQuestionControl;
        private TeacherInActivityTestingControl _inTestControl;
        private bool _removedEvent;

        /// <summary>
        /// The fetch runs asynchronously, and its result is handled in cmd_NotifyResult.
        /// </summary>
        private void PostNewClassMembersCommand(int classId)
        {
            var cmd = new CommandOfClassMembersOfMyClassInTeacher { UriParam = classId };
            cmd.NotifyResult += cmd_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failed fetch shows the error and returns to idle. On success the members are listed in
        /// a neutral grey before any state is known, and the teacher is then created and started. A
        /// null model is shown as an empty list but reaches CreateInClassTeacher as null, which
        /// refuses to start.
        /// </summary>
        private void cmd_NotifyResult(VeldaRel.Business.Cmd.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(this, cmd.GetErrorMessage(), false, 0, 0, PlacementMode.Center, 2000);
                UpdateLayoutOnStop();
                return;
            }

            var list = (List<StudentListModel>)cmd.Model;
            _cLassMembers.Clear();
            foreach (var t in (list ?? new List<StudentListModel>()).Select(t => new ActivityCLassMember
            {
                Id = t.StudentId,
                Name = t.NickName,
                Color = "#939191"
            }))
            {
                _cLassMembers.Add(t);
            }

            ////进行课中活动
            var success = CreateInClassTeacher(list);
            // Runs before success is checked, so a failed start shows the running layout briefly
            // before UpdateLayoutOnStop reverts it and clears the members.
            UpdateLayoutOnRunning();
            if (!success)
            {
                UpdateLayoutOnStop();

                StartActivityButton.Visibility = Visibility.Visible;
                StopActivityButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns true only when StartActivity returns 0. The teacher object is built only when
        /// none exists, so after a StartActivity failure the same instance is reused on the next
        /// try. Its four callbacks are therefore hooked only once. Any exception is logged and
        /// reported as a start failure.
        /// </summary>
        private bool CreateInClassTeacher(IList<StudentListModel> list)
        {
            try
            {
                if (list == null || !list.Any())
                {
                    Toaster.Toast(this, "没有班级成员，不能开展活动", false, 0, 0, PlacementMode.Center, 2000);
                    return false;
                }

                if (_inClassTeacher == null)
                {
                    var dradarelClassForInClassActivity = CreateDradarelClass(list);
                    var dradarelTeacher = new DradarelTeacher();
                    dradarelTeacher.SetId(UserConfigInfos.Instance().Id);
                    dradarelTeacher.SetName(UserConfigInfos.Instance().NickName);

                    _inClassTeacher = new DradarelInClassTeacher();
                    // A nonzero Init result means failure. The instance is disposed and nulled so
                    // that the next start builds a new one.
                    if (_inClassTeacher.Init(dradarelClassForInClassActivity, dradarelTeacher, _activityManager) != 0)
                    {
                        _inClassTeacher.Dispose();
                        _inClassTeacher = null;
                        Toaster.Toast(this, "课中活动教师初始化失败。", false, 0, 0, PlacementMode.Center, 2000);
                        return false;
                    }

                    // These callbacks carry all later progress. The switch to the started layout,
                    // for instance, happens only when the Ok start flag arrives.
                    _inClassTeacher.NetworkStateChanged += _inClassTeacher_NetworkStateChanged;
                    _inClassTeacher.InClassStartActivity += _inClassTeacher_InClassStartActivity;
                    _inClassTeacher.StudentStateChanged += _inClassTeacher_StudentStateChanged;
                    _inClassTeacher.InClassSubActivityUpdated += _inClassTeacher_InClassSubActivityUpdated;
                }
                int errorCode = _inClassTeacher.StartActivity();
                if (errorCode != 0)
                {
                    Toaster.Toast(this, "启动活动失败。", false, 0, 0, PlacementMode.Center, 2000);
                    return false;
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                Toaster.Toast(this, "启动活动出现异常:" + e.Message + "。", false, 0, 0, PlacementMode.Center, 2000);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The class handed to the teacher object takes its students from the fetched list and its
        /// id and name from Config.
        /// </summary>
        private DradarelClass CreateDradarelClass(IList<StudentListModel> list)
        {
            var dradarelStudents = new DradarelStudents();
            foreach (var t in list)
            {
                var dradarelStudent = new DradarelStudent();
                dradarelStudent.SetId(t.StudentId);
                dradarelStudent.SetName(t.NickName);
                dradarelStudents.AppendStudent(dradarelStudent);
            }

            var dradarelClass = new DradarelClass();
            dradarelClass.SetId(_classId);
            dradarelClass.SetName(_className);
            dradarelClass.SetStudents(dradarelStudents);

            return dradarelClass;
        }

        /// <summary>
        /// Close comes before Dispose. The field is nulled so the next start rebuilds the teacher
        /// and the null-guarded callers skip it.
        /// </summary>
        private void ReleaseInClassTeacher()
        {
            if (_inClassTeacher != null)
            {
                _inClassTeacher.Close();
                _inClassTeacher.Dispose();
                _inClassTeacher = null;
            }
        }

        private void ReleaseActivityManager()
        {
            if (_activityManager != null)
            {
                _activityManager.Dispose();
                _activityManager = null;
            }
        }


        /// <summary>
        /// Logs every state change and returns 0 to the teacher object in every case. States that
        /// are not listed are ignored.
        /// </summary>
        private int _inClassTeacher_NetworkStateChanged(DradarelInClassTeacher inclassTeacher, DradarelNetworkState state, int code, string errorDescription)
        {
            string text = string.Format("_inClassTeacher_NetworkStateChanged:state:{0},code:{1},errorDescription:{2}",
                state, code, errorDescription);
            LogHelper.Write(text);
            // The control is re-enabled first, and the NetworkException branch below disables it
            // again. So it stays disabled only while a reconnect loop is pending.
            IsEnabled = true;

            switch (state)
            {
                case DradarelNetworkState.DradarelNetworkStateNone:
                    break;
                case DradarelNetworkState.DradarelNetworkStateOpening:
                    ScreenCaptureAppenQuestionButton.IsEnabled = false;
                    LibraryAppendQuestionButton.IsEnabled = false;
                    StateTextBlock.Text = "网络状态：启动中";
                    break;
                case DradarelNetworkState.DradarelNetworkStateRunning:
                    StateTextBlock.Text = "网络状态：运行中";
                    TeacherNetStateProgressBar.Visibility = Visibility.Visible;
                    // Reaching the running state ends a reconnect loop: the timer stops, the
                    // prompt closes and the attempt count starts again from zero.
                    if (_testActivityWindow != null)
                    {
                        _delayTimer.Stop();
                        _testActivityWindow.Close();
                        _testActivityWindow = null;
                    }
                    _tryCount = 0;
                    break;
                case DradarelNetworkState.DradarelNetworkStateClosed:
                case DradarelNetworkState.DradarelNetworkStateException:
                    ScreenCaptureAppenQuestionButton.IsEnabled = false;
                    LibraryAppendQuestionButton.IsEnabled = false;
                    TeacherNetStateProgressBar.Visibility = Visibility.Collapsed;
                    // The int code from the callback is read as an InClassCode to choose the
                    // follow-up.
                    HandleDradarelNetworkStateClosedOrException((InClassCode)code, errorDescription);
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Ok and TeacherGiveup end the open test view. NetworkException disables the control and
        /// starts the reconnect timer. InClassSequeezeOut shows errorDescription and exits the
        /// whole control. Any other code does nothing.
        /// </summary>
        private void HandleDradarelNetworkStateClosedOrException(InClassCode code, string errorDescription)
        {
            switch (code)
            {
                case InClassCode.Ok:
                case InClassCode.TeacherGiveup:
                    if (_inTestControl != null)
                    {
                        _inTestControl.SetStateText("网络状态：结束");
                        _inTestControl.EndTest();
                    }
                    break;
                case InClassCode.NetworkException:
                    LogHelper.Write("InClassCode.NetworkException");
                    IsEnabled = false;
                    if (_testActivityWindow == null)
                    {
                        // Only the first exception of a loop uses the short interval. Later ones
                        // keep the 3000 the tick restored.
                        _delayTimer.SetInterval(50);
                    }
                    _delayTimer.Start();

                    StateTextBlock.Text = "网络状态：异常";
                    if (_inTestControl != null)
                    {
                        _inTestControl.SetStateText("网络状态：异常");
                    }
                    break;
                case InClassCode.InClassSequeezeOut:
                    SingleButtonMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示", "我知道了");
                    // Exits with the exit flag set, so the control closes once no upload is
                    // pending or the upload succeeds.
                    ExitActivity();
                    if (_inTestControl != null)
                    {
                        _inTestControl.SetStateText("网络状态：异常");
                        _inTestControl.EndTest();
                    }
                    break;
            }
        }

        /// <summary>
        /// Giving up on a reconnect stops the retries and ends the activity without closing the
        /// control. Any existing activity still has its statistics uploaded.
        /// </summary>
        private void OnCancelResume()
        {
            _delayTimer.Stop();
            IsEnabled = true;
            EndActivity(false);
        }

        /// <summary>
        /// The return value answers the teacher object. For AskSequeezeOut, 0 means continue and -1
        /// means cancel. For AskResume it is the message box result as is. Every other flag returns
        /// 0.
        /// </summary>
        private int _inClassTeacher_InClassStartActivity(DradarelInClassTeacher inclassTeacher, int flag, string errorDescription)
        {
            string text = string.Format(
                "_inClassTeacher_InClassStartActivity:flag:{0},errorDescription:{1}",
                flag, errorDescription);
            LogHelper.Write(text);

            switch ((InClassTeacherStartActivityFlag)flag)
            {
                case InClassTeacherStartActivityFlag.AskSequeezeOut:
                    bool ok = DoubleButtonMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示", "仍然继续", "取消");
                    if (ok)
                    {
                        return 0;
                    }
                    return -1;
                case InClassTeacherStartActivityFlag.AskResume:
                    return AskActivityResumeMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示");
                case InClassTeacherStartActivityFlag.Failed:
                    Toaster.Toast(this, errorDescription, false, 0, 0, PlacementMode.Center, 2000);
                    // A failed start drops the teacher object so the next start creates a new one.
                    ReleaseInClassTeacher();
                    UpdateLayoutOnStop();
                    break;
                case InClassTeacherStartActivityFlag.ResumeFailed:
                    Toaster.Toast(this, errorDescription, false, 0, 0, PlacementMode.Center, 2000);
                    break;
                case InClassTeacherStartActivityFlag.ResumeOk:
                    // After a resume, the test view reopens for the current question sub-activity.
                    // It is hidden again if its Config rejects the data.
                    DradarelActivity dradarelActivity = inclassTeacher.Activity();
                    DradarelQuestionSubActivity dradarelQuestionSubActivity = inclassTeacher.QuestionSubactivity();
                    if (dradarelActivity != null && dradarelQuestionSubActivity != null)
                    {
                        ShowTeacherInTestControl();
                        if (!_inTestControl.Config(dradarelQuestionSubActivity, inclassTeacher, dradarelActivity))
                        {
                            HideTeacherInTestControl();
                        }
                    }
                    break;
                case InClassTeacherStartActivityFlag.Ok:
                    // Stores the stage, grade and subject chosen at start on the activity.
                    // UploadActivityTotalInfo later reads the subject back from it.
                    DradarelActivity dradarelActivity1 = inclassTeacher.Activity();
                    if (dradarelActivity1 != null)
                    {
                        var courseCategoryName = new DradarelCourseCategoryName
                        {
                            study_stage_name = PublicBusiness.GetStageName(_stageId),
                            grade_name = PublicBusiness.GetGradeName(_gradeId),
                            subject_name = PublicBusiness.GetSubjectName(_subjectId)
                        };
                        var courseCategory = new DradarelCourseCategory
                        {
                            StudyStage = _stageId,
                            Grade = _gradeId,
                            Subject = _subjectId
                        };
                        dradarelActivity1.SetCourseCategory(courseCategory, courseCategoryName);
                    }

                    // The add-question buttons become usable only once the activity has actually
                    // started.
                    ScreenCaptureAppenQuestionButton.IsEnabled = true;
                    LibraryAppendQuestionButton.IsEnabled = true;

                    UpdateStartedActivityLayout();
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Only a null student is handled, as a full snapshot. The list and counts are rebuilt from
        /// GetTreeDescByColor, and notifications for a single student return 0 without changes.
        /// </summary>
        private int _inClassTeacher_StudentStateChanged(DradarelInClassTeacher inclassTeacher, DradarelStudent student, bool online, int code, string errorDescription)
        {
            if (student == null)
            {
                AtivityTreeInfo ativityTreeInfo = inclassTeacher.GetTreeDescByColor();
                if (ativityTreeInfo == null)
                {
                    return 0;
                }
                // The list is cleared before it is refilled, so the displayed members always match
                // the latest snapshot, including its colours and network states.
                _cLassMembers.Clear();
                OnlineStudentCounTextBlock.Text = ativityTreeInfo.online_count + "人";
                OfflineStudentCounTextBlock.Text = ativityTreeInfo.offline_count + "人";
                var owner = ativityTreeInfo.owner;
                if (owner != null)
                {
                    // The teacher's own network state drives the progress bar value.
                    TeacherNetStateProgressBar.Value = owner.net_state;
                }

                var list = ativityTreeInfo.student_list;
                if (list != null)
                {
                    foreach (var t in list)
                    {
                        var activityCLassMember = new ActivityCLassMember
                        {
                            Id = t.id,
                            Color = t.color,
                            Name = t.name,
                            NetState = t.net_state
                        };
                        _cLassMembers.Add(activityCLassMember);
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Updates for any activity other than the current one are ignored. A matching update asks
        /// the open test view to refresh its statistics for that sub-activity.
        /// </summary>
        private int _inClassTeacher_InClassSubActivityUpdated(DradarelInClassTeacher inclassTeacher, string activityGuid, string subactivityGuid)
        {
            string text = string.Format(
                "_inClassTeacher_InClassSubActivityUpdated:activityGuid:{0},subactivityGuid:{1}",
                activityGuid, subactivityGuid);
            LogHelper.Write(text);
            DradarelActivity dradarelActivity = _inClassTeacher.Activity();
            if (dradarelActivity == null)
            {
                return 0;
            }

            if (activityGuid != dradarelActivity.Guid())
            {
                return 0;
            }

            if (_inTestControl != null)
            {
                _inTestControl.UpdateStat(subactivityGuid);
            }

            return 0;
        }

        #region 按钮点击事件

        /// <summary>
        /// A visible stop button means an activity is running, so exiting first asks for
        /// confirmation. Answering No leaves everything as it was.
        /// </summary>
        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            if (StopActivityButton.Visibility == Visibility.Visible)
            {
                if (MessageBoxResult.Yes == MessageBox.Show(Application.Current.MainWindow, "正在进行活动中，是否退出。", "提示", MessageBoxButton.YesNo))
                {
                    ExitActivity();
                }

                return;
            }

            ExitActivity();
        }

        /// <summary>
        /// Returns true when the cleanup finished here and false when an upload was posted instead.
        /// The activity handle is taken before StopActivity so its statistics can still be read.
        /// For example, a teacher with an activity gets stopped and uploaded, and the call returns
        /// false. With no teacher, it releases, resets the layout and returns true.
        /// </summary>
        private bool EndActivity(bool exit)
        {
            // Kept for AddActivity_NotifyResult, which finishes the exit only after a successful
            // upload.
            _exit = exit;
            if (_inClassTeacher != null)
            {
                DradarelActivity dradarelActivity = _inClassTeacher.Activity();
                _inClassTeacher.StopActivity();
                if (dradarelActivity != null)
                {
                    UploadActivityTotalInfo(dradarelActivity);
                    return false;
                }
            }

            ReleaseInClassTeacher();
            UpdateLayoutOnStop();

            return true;
        }

        /// <summary>
        /// Cancels any pending capture before ending the activity. The manager is released and
        /// Complete raised here only when nothing was uploaded; otherwise AddActivity_NotifyResult
        /// does it.
        /// </summary>
        private void ExitActivity()
        {
            if (_screenCapture)
            {
                DradarelScreenCapture.Instance().Cancel();
            }

            if (EndActivity(true))
            {
                ReleaseActivityManager();
                OnComplete();
            }
        }

        /// <summary>
        /// Minimises the main window so the capture sees the screen behind it. The handler is
        /// hooked before Capture, and the pending flag is set only if Capture did not throw.
        /// </summary>
        private void OnScreenCapture(object sender, RoutedEventArgs e)
        {
            try
            {
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
                DradarelScreenCapture.Instance().ScreenCaptureNotify += WhiteboardControl_ScreenCaptureNotify;
                DradarelScreenCapture.Instance().Capture(0);

                _screenCapture = true;
            }
            catch (Exception exception)
            {
                _screenCapture = false;
                LogHelper.WriteException(exception);
            }
        }

        /// <summary>
        /// Clears the pending flag, restores the window and unhooks itself, so the next capture
        /// does not trigger this handler twice. On success, the captured image is limited to
        /// SiteConst.MaxImageSize and opened in the screen-capture question editor with the local
        /// question library.
        /// </summary>
        private void WhiteboardControl_ScreenCaptureNotify(bool suc, BitmapImage image)
        {
            _screenCapture = false;
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }

            if (suc)
            {
                ShowScreenCaptureAddQuestionControl();
                var qm = App.LocalDradarelCourseManager().QuestionLibrary();
                _screenCaptureAddQuestionControl.SetQuestionManager(ref qm);
                var newImage = image.LimitTo(SiteConst.MaxImageSize);
                _screenCaptureAddQuestionControl.SetQuestionStemImage(newImage);
            }

            DradarelScreenCapture.Instance().ScreenCaptureNotify -= WhiteboardControl_ScreenCaptureNotify;
        }

        /// <summary>
        /// The library picker is set up for the teacher client, and its appended questions reach
        /// AddSubActivity.
        /// </summary>
        private void OnAddLibraryQuestion(object sender, RoutedEventArgs e)
        {
            ShowQuestionLibraryAddQuestionControl();
            _questionLibraryAddQuestionControl.Config(DradarelClientType.Teacher, true);
        }

        /// <summary>
        /// The record view reads past activities for this class through the current activity
        /// manager.
        /// </summary>
        private void OnWatchTestRecord(object sender, RoutedEventArgs e)
        {
            ShowTeacherTestActivityRecordControl();
            _teacherTestActivityRecordControl.Config(_classId, _activityManager);
        }


        /// <summary>
        /// Each Show method creates its view through ViewManager only once and hooks Complete. The
        /// matching Hide removes the view, unhooks it and nulls the field, so the next Show builds
        /// a new one.
        /// </summary>
        private void ShowTeacherTestActivityRecordControl()
        {
            if (_teacherTestActivityRecordControl == null)
            {
                _teacherTestActivityRecordControl = ViewManager.Instance().Add<TeacherTestActivityRecordControl>();
                _teacherTestActivityRecordControl.Complete += _teacherTestActivityRecordControl_Complete;
            }
        }

        private void HideTeacherTestActivityRecordControl()
        {
            if (_teacherTestActivityRecordControl != null)
            {
                ViewManager.Instance().Remove(_teacherTestActivityRecordControl);
                _teacherTestActivityRecordControl.Complete -= _teacherTestActivityRecordControl_Complete;
                _teacherTestActivityRecordControl = null;
            }
        }

        private void _teacherTestActivityRecordControl_Complete()
        {
            HideTeacherTestActivityRecordControl();
        }


        private void ShowQuestionLibraryAddQuestionControl()
        {
            if (_questionLibraryAddQuestionControl == null)
            {
                _questionLibraryAddQuestionControl = ViewManager.Instance().Add<QuestionLibraryAddQuestionControl>();
                _questionLibraryAddQuestionControl.AppendLibraryQuestion += LibraryAddQuestionControl_OnAppendLibraryQuestion;
                _questionLibraryAddQuestionControl.Complete += _questionLibraryAddQuestionControl_Complete;
            }
        }

        private void HideQuestionLibraryAddQuestionControl()
        {
            if (_questionLibraryAddQuestionControl != null)
            {
                ViewManager.Instance().Remove(_questionLibraryAddQuestionControl);
                _questionLibraryAddQuestionControl.AppendLibraryQuestion -= LibraryAddQuestionControl_OnAppendLibraryQuestion;
                _questionLibraryAddQuestionControl.Complete -= _questionLibraryAddQuestionControl_Complete;
                // Of the child views, only the library picker is also disposed when it is hidden.
                _questionLibraryAddQuestionControl.Dispose();
                _questionLibraryAddQuestionControl = null;
            }
        }

        /// <summary>
        /// Only the first appended question is started. isLib makes AddSubActivity return 2 when
        /// that question already has a sub-activity, and the result goes back to the picker.
        /// </summary>
        private int LibraryAddQuestionControl_OnAppendLibraryQuestion(IList<QuestionAppendInfo> list)
        {
            return AddSubActivity(list[0].Guid, true);
        }

        private void _questionLibraryAddQuestionControl_Complete()
        {
            HideQuestionLibraryAddQuestionControl();
        }


        private void ShowScreenCaptureAddQuestionControl()
        {
            if (_screenCaptureAddQuestionControl == null)
            {
                _screenCaptureAddQuestionControl = ViewManager.Instance().Add<ScreenCaptureAddQuestionControl>();

                _screenCaptureAddQuestionControl.AppendScreenCaptureQuestion += CaptureAddQuestionControl_OnAppendScreenCaptureQuestion;
                _screenCaptureAddQuestionControl.Complete += _screenCaptureAddQuestionControl_Complete;
            }
        }

        private void HideScreenCaptureAddQuestionControl()
        {
            if (_screenCaptureAddQuestionControl != null)
            {
                ViewManager.Instance().Remove(_screenCaptureAddQuestionControl);
                _screenCaptureAddQuestionControl.AppendScreenCaptureQuestion -= CaptureAddQuestionControl_OnAppendScreenCaptureQuestion;
                _screenCaptureAddQuestionControl.Complete -= _screenCaptureAddQuestionControl_Complete;
                _screenCaptureAddQuestionControl = null;
            }
        }

        /// <summary>
        /// Screen-capture questions skip the duplicate check, since isLib defaults to false.
        /// </summary>
        private int CaptureAddQuestionControl_OnAppendScreenCaptureQuestion(string guid)
        {
            return AddSubActivity(guid);
        }

        private void _screenCaptureAddQuestionControl_Complete()
        {
            HideScreenCaptureAddQuestionControl();
        }

        private void ShowTeacherInTestControl()
        {
            if (_inTestControl == null)
            {
                _inTestControl = ViewManager.Instance().Add<TeacherInActivityTestingControl>();
                _inTestControl.Complete += _inTestControl_Complete;
            }
        }

        private void HideTeacherInTestControl()
        {
            if (_inTestControl != null)
            {
                ViewManager.Instance().Remove(_inTestControl);
                _inTestControl.Complete -= _inTestControl_Complete;
                _inTestControl = null;
            }
        }

        private void _inTestControl_Complete()
        {
            HideTeacherInTestControl();
        }

        /// <summary>
        /// A start is refused when there are no subjects. With several subjects,
        /// SubjectSelectWindow preselects the last choice, and 0 means the teacher cancelled. With
        /// one subject, it is used directly. The teacher object is created later, in
        /// cmd_NotifyResult, after the members arrive.
        /// </summary>
        private void OnStartActivity(object sender, RoutedEventArgs e)
        {
            if (_subjectList == null || _subjectList.Count == 0)
            {
                Toaster.Toast(this, "教师在该班没有教授科目，不能开始课中活动。", false, 0, 0, PlacementMode.Center, 2000);
                return;
            }


            if (_subjectList.Count > 1)
            {
                int subjectId = SubjectSelectWindow.Show(_subjectList, _subjectId);
                if (subjectId == 0)
                {
                    return;
                }
                _subjectId = subjectId;
            }
            else
            {
                _subjectId = _subjectList[0].Id;
            }

            // 添加活动
            UpdateStartingActivityLayout();
            PostNewClassMembersCommand(_classId);
        }

        /// <summary>
        /// Stopping keeps the control open, because exit is false.
        /// </summary>
        private void OnStopActivity(object sender, RoutedEventArgs e)
        {
            EndActivity(false);
        }

        #endregion

        /// <summary>
        /// Returns -1 when there is no teacher, activity or library, when the question is not
        /// found, or when the sub-activity fails to start. It returns 2 for a library question
        /// already in the activity, and 0 once the sub-activity has started and the test view is
        /// configured.
        /// </summary>
        private int AddSubActivity(string guid, bool isLib = false)
        {
            if (_inClassTeacher == null) return -1;

            DradarelActivity dradarelActivity = _inClassTeacher.Activity();
            if (dradarelActivity == null)
            {
                return -1;
            }

            if (isLib)
            {
                DradarelQuestionSubActivity dradarelQuestionSubActivity = dradarelActivity.FindByQuestion(guid);
                if (dradarelQuestionSubActivity != null)
                {
                    return 2;
                }
            }

            var qlib = App.LocalDradarelCourseManager().QuestionLibrary();
            if (qlib == null)
                return -1;
            var dradarelQuestion = qlib.Find(guid);

            if (dradarelQuestion == null) return -1;

            var dradarelQuestionSubActivity1 = _inClassTeacher.StartQuestionSubActivity(dradarelQuestion);
            if (dradarelQuestionSubActivity1 == null) return -1;

            ShowTeacherInTestControl();
            if (!_inTestControl.Config(dradarelQuestionSubActivity1, _inClassTeacher, dradarelActivity))
            {
                HideTeacherInTestControl();
            }
            return 0;
        }


        /// <summary>
        /// 上传活动统计信息
        /// </summary>
        private void UploadActivityTotalInfo(DradarelActivity activity)
        {
            // With no activity there is nothing to upload, and the caller has already stopped it.
            if (activity == null)
            {
                return;
            }

            string name = activity.Name();
            string guid = activity.Guid();
            var stat = activity.StatBase();
            DradarelCourseCategory dradarelCourseCategory = new DradarelCourseCategory();
            DradarelCourseCategoryName dradarelCourseCategoryName = new DradarelCourseCategoryName();
            // Reads back the category stored when the Ok start flag arrived. If it was never set,
            // the newly constructed defaults are what gets sent.
            activity.CourseCategory(ref dradarelCourseCategory, ref dradarelCourseCategoryName);
            // The number of sub-activities is sent as the question count.
            int count = activity.SubactivityCount();
            // The answer and correct rates come from the activity's statistics and are converted
            // to decimal for the request. The subject sent is the one stored on the activity.
            PostAddActivityCommand(name, _classId, dradarelCourseCategory.Subject, count, guid, (decimal)stat.answered_rate, (decimal)stat.correct_rate);
        }

        /// <summary>
        /// 提交添加活动
        /// </summary>
        private void PostAddActivityCommand(string name, int classId, int subjectId, int questionCount, string guid, decimal answerRate, decimal correctRate)
        {
            // Blocks all input while the upload runs. AddActivity_NotifyResult is the only place
            // that restores it.
            LoadingWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;

            var cmd = new CommandOfAddActivity
            {
                DeliveryParam = new ActivityInfoParams
                {
                    Guid = guid,
                    Name = name,
                    ClassId = classId,
                    SubjectId = subjectId,
                    QuestionCount = questionCount,
                    AnswerRate = answerRate,
                    CorrectRate = correctRate,
                    AccountId = UserConfigInfos.Instance().Id,
                    TypeCode = 2
                }
            };

            cmd.NotifyResult += AddActivity_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Whatever the result, input is restored, the teacher is released and the layout returns
        /// to idle. Only a successful upload with a model, while exiting, also releases the manager
        /// and raises Complete. A failed upload leaves the control open, even when exiting.
        /// </summary>
        private void AddActivity_NotifyResult(Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsHitTestVisible = true;
            ReleaseInClassTeacher();
            UpdateLayoutOnStop();

            if (cmd.LoadResult == LoadResult.Failed || cmd.Model == null)
            {
                return;
            }

            if (_exit)
            {
                ReleaseActivityManager();
                OnComplete();
            }
        }

        #region 提供给外部的事件

        public event CompleteEventHandle Complete;

        /// <summary>
        /// Unhooks the main window's Closed handler once, so a finished control no longer tears
        /// down on close, then raises Complete if anyone subscribed.
        /// </summary>
        protected virtual void OnComplete()
        {
            if (!_removedEvent)
            {
                Application.Current.MainWindow.Closed -= TeacherTestActivityControl_Closed;
                _removedEvent = true;
            }

            if (Complete != null)
            {
                Complete();
            }
        }

        #endregion
    }
}
