/*
 * Runs a teacher's in-class test activity for one class and mirrors its state in this control.
 * Config stores the class and subject data and creates the activity manager, and it must run
 * before an activity is started. Starting an activity picks a subject, fetches the class roster
 * through a business command, and then builds and starts a DradarelInClassTeacher whose network,
 * start, student and sub-activity events drive the layout. Questions added from the library or
 * from a screen capture become question sub-activities shown in a testing overlay. Ending an
 * activity uploads a summary and defers release until the upload result arrives; the _exit flag
 * decides whether the control then raises Complete.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.ViewModel;
using VeldaRel.Waiting;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Teacher.MyCourse;
using VeldaRel.Pages.StudentLeanring.Homework;
using System.Windows.Media.Imaging;
using VeldaRel.Log;
using VeldaRel.Common;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;

namespace VeldaRel.Pages.ClassTest
{
	/// <summary>
	/// TeacherTestActivityControl.xaml 的交互逻辑
	/// </summary>
	public partial class TeacherTestActivityControl : UserControl
	{
		/// <summary>
		/// Bound to ClassMembersListBox in the constructor, so every Clear or Add here redraws the
		/// roster; it holds gray placeholders until the first roster refresh.
		/// </summary>
		readonly ObservableCollection<ActivityCLassMember> _cLassMembers;

        int _classId;
        string _className;
        IList<SubjectInfoModel> _subjectList;
        /// <summary>
        /// Chosen in OnStartActivity and stamped onto the activity's course category when the start
        /// succeeds.
        /// </summary>
        int _subjectId;
        int _stageId;
        int _gradeId;

        /// <summary>
        /// Created on the first successful start and reused by later starts until
        /// ReleaseInClassTeacher sets it back to null.
        /// </summary>
        DradarelInClassTeacher _inClassTeacher;
        DradarelActivityManager _activityManager;
        /// <summary>
        /// Drives reconnect attempts after a network exception; the interval is changed to 50 or
        /// 3000 ms before each start.
        /// </summary>
        readonly DelayTimer _delayTimer = new DelayTimer(3000);
        /// <summary>
        /// Non-null only while the reconnect prompt is open; it is created on the first timer tick
        /// and closed when the network reports Running again.
        /// </summary>
        ResumeTestActivityWindow _testActivityWindow;
        /// <summary>
        /// Records whether the pending end should also close the control once the summary upload
        /// succeeds.
        /// </summary>
        bool _exit;
        /// <summary>
        /// True from a successful Capture call until the capture notification, so ExitActivity
        /// knows to cancel a pending capture.
        /// </summary>
        bool _screenCapture;

        TeacherTestActivityRecordControl _teacherTestActivityRecordControl;
        QuestionLibraryAddQuestionControl _questionLibraryAddQuestionControl;
        ScreenCaptureAddQuestionControl _screenCaptureAddQuestionControl;
        TeacherInActivityTestingControl _inTestControl;
        
        public TeacherTestActivityControl()
		{
            InitializeComponent();
			_cLassMembers = new ObservableCollection<ActivityCLassMember>();
			ClassMembersListBox.ItemsSource = _cLassMembers;

			// Closing the main window runs the full teardown; OnComplete removes this subscription
			// once, so it does not outlive the control.
			Application.Current.MainWindow.Closed += TeacherTestActivityControl_Closed;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
		}
        /// <summary>
        /// Counts reconnect attempts for the prompt text and is reset to 0 when the network reaches
        /// Running.
        /// </summary>
        private int _tryCount = 0; 
        /// <summary>
        /// Each tick makes one reconnect attempt and stops the timer, so another attempt happens
        /// only when another NetworkException restarts it. Example: the first exception sets a 50
        /// ms interval, this tick shows attempt 1, creates the window and sets 3000 ms; the next
        /// exception then waits 3000 ms for attempt 2.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            string info = string.Format("您的网络出现异常，请检查。程序正在第{0}次尝试网络连接...", ++_tryCount);
            if (_testActivityWindow == null)
            {
                // The prompt exists from here on, so later restarts keep the 3000 ms interval
                // instead of the quick first tick.
                _delayTimer.SetInterval(3000);
                _testActivityWindow = ResumeTestActivityWindow.Create(Application.Current.MainWindow, info, "提示");
                _testActivityWindow.CancelResume += OnCancelResume;
            }
            _testActivityWindow.Show(info);
            _delayTimer.Stop();

            // The reconnect outcome comes back through NetworkStateChanged, which closes the
            // prompt on Running or restarts the timer on another exception.
            _inClassTeacher.ResumeNetwork();
            return false;
        }
		/// <summary>
		/// Teardown order matters: ExitActivity may stop the activity and post the summary upload
		/// before the overlays are removed and both managers are disposed, even if that upload is
		/// still pending.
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

        /// <summary>
        /// Resets the control for a newly selected class. The activity manager is built here, so
        /// the start, record and upload paths depend on this call happening first.
        /// </summary>
        public void Config(int classId, string className, IList<SubjectInfoModel> list, int stageId, int gradeId)
		{
            IsEnabled = true;
			HideTeacherInTestControl();

			// Clears any roster and overlays left from a previous class before the new values are
			// stored.
			UpdateLayoutOnStop();

			_subjectList = list;
			_classId = classId;
			_stageId = stageId;
			_gradeId = gradeId;
			_className = className;

            // The activity manager's data path combines the user id and the class id, so each
            // class keeps separate local records.
            CreateActivityManager(App.UserConfigInfos().Id, _classId);
        }

		#region 界面响应
		/// <summary>
		/// Disables both buttons and shows the spinner while the roster request is in flight;
		/// UpdateStartedActivityLayout or UpdateLayoutOnStop undoes this.
		/// </summary>
		void UpdateStartingActivityLayout()
		{
			StartActivityButton.IsEnabled = false;
			ActivityRecordButton.IsEnabled = false;
			LoadingWaiting.Visibility = Visibility.Visible;
		}

		void UpdateStartedActivityLayout()
		{
			StartActivityButton.Visibility = Visibility.Collapsed;
			StopActivityButton.Visibility = Visibility.Visible;
			StartActivityButton.IsEnabled = true;
            LoadingWaiting.Visibility = Visibility.Collapsed;
        }

		/// <summary>
		/// Called after the roster loads; everyone counts as offline until the first roster refresh
		/// arrives. Example: a 30-student class shows 0 online and 30 offline.
		/// </summary>
		void UpdateLayoutOnRunning()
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
		/// Returns the control to its idle state: roster emptied and hidden, Start shown, Stop
		/// hidden, add-question buttons disabled until a start succeeds again.
		/// </summary>
		void UpdateLayoutOnStop()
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
		#endregion


		/// <summary>
		/// 创建活动管理器。
		/// </summary>
		void CreateActivityManager(int id, int classId)
		{
			// Init takes a per-user, per-class folder path and a cap on locally kept courses from
			// SiteConst.
			_activityManager = new DradarelActivityManager();
            _activityManager.Init(SiteConst.BaseUserPath + id + "\\" + classId + SiteConst.BaseActivityManagerPath, SiteConst.MaxLocalCourseCount);

			// Both the answer packages and the question library come from application-wide
			// managers, so this manager shares them with the rest of the app.
			_activityManager.SetAnswerPackageManager(App.UserAnswerPackageManager());
			_activityManager.SetQuestionManager(App.LocalDradarelCourseManager().QuestionLibrary());
		}

		#region 班级
		/// <summary>
		/// Asynchronous: the class members arrive later in cmd_NotifyResult, which continues the
		/// start sequence.
		/// </summary>
		private void PostNewClassMembersCommand(int classId)
		{
			CommandOfClassMembersOfMyClassInTeacher cmd = new CommandOfClassMembersOfMyClassInTeacher()
			{
				UriParam = classId,
			};

            cmd.NotifyResult += cmd_NotifyResult;
            BusinessCommandManager.Start(cmd);
		}

		/// <summary>
		/// Second half of starting an activity. On failure the layout returns to idle; on success
		/// the roster is filled, the in-class teacher is created and started, and the layout is
		/// reverted if that fails.
		/// </summary>
		void cmd_NotifyResult(Command cmd)
		{
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(this, cmd.GetErrorMessage(), false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                UpdateLayoutOnStop();
            }
            else
            {
                // A null model is treated as an empty list below, and CreateInClassTeacher then
                // refuses to start.
                List<StudentListModel> list = (List<StudentListModel>)cmd.Model;
                _cLassMembers.Clear();
                foreach (var member in
                    from t in list ?? new List<StudentListModel>()
                    select new ActivityCLassMember { Id = t.StudentId, Name = t.NickName, Color = "#939191" })
                {
                    _cLassMembers.Add(member);
                }
                // The running layout is applied even when creation fails, then immediately undone
                // by the branch below, so the final state is idle.
                bool f = CreateInClassTeacher(list);
                UpdateLayoutOnRunning();
                if (!f)
                {
                    UpdateLayoutOnStop();
                    StartActivityButton.Visibility = Visibility.Visible;
                    StopActivityButton.Visibility = Visibility.Collapsed;
                }
            }
		}
        #endregion

        #region 创建班级管理器,大活动,启动大活动
		/// <summary>
		/// Returns false without throwing for an empty roster, a nonzero Init result, a nonzero
		/// StartActivity result or any exception, and toasts a message in each case; true means the
		/// activity start was requested.
		/// </summary>
		bool CreateInClassTeacher(IList<StudentListModel> list)
		{
            try
            {
                if (list == null || !list.Any())
                {
                    Toaster.Toast(this, "没有班级成员，不能开展活动", false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                    return false;
                }
                // The roster and teacher are copied into the native objects only when a new
                // instance is made; a retained instance keeps the roster it was created with.
                if (_inClassTeacher == null)
                {
                    DradarelStudents students = new DradarelStudents();
                    foreach (var t in list)
                    {
                        DradarelStudent student = new DradarelStudent();
                        student.SetId(t.StudentId);
                        student.SetName(t.NickName);
                        students.AppendStudent(student);
                    }
                    DradarelClass className = new DradarelClass();
                    className.SetId(_classId);
                    className.SetName(_className);
                    className.SetStudents(students);
                    DradarelTeacher teacher = new DradarelTeacher();
                    teacher.SetId(App.UserConfigInfos().Id);
                    teacher.SetName(App.UserConfigInfos().NickName);
                    _inClassTeacher = new DradarelInClassTeacher();
                    // Init returns 0 on success; on any other value the half-built instance is
                    // disposed and cleared so the next start builds a fresh one.
                    if (_inClassTeacher.Init(className, teacher, _activityManager) != 0)
                    {
                        Toaster.Toast(this, "课中活动教师初始化失败。", false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                        _inClassTeacher.Dispose();
                        _inClassTeacher = null;
                        return false;
                    }
                    // Handlers are attached once per instance, which is why they live inside the
                    // creation branch.
                    _inClassTeacher.NetworkStateChanged += _inClassTeacher_NetworkStateChanged;
                    _inClassTeacher.InClassStartActivity += _inClassTeacher_InClassStartActivity;
                    _inClassTeacher.StudentStateChanged += _inClassTeacher_StudentStateChanged;
                    _inClassTeacher.InClassSubActivityUpdated += _inClassTeacher_InClassSubActivityUpdated;
                }
                // A failed start keeps the instance, so a later attempt reuses it and its event
                // handlers.
                if (_inClassTeacher.StartActivity() != 0)
                {
                    Toaster.Toast(this, "启动活动失败。", false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                Toaster.Toast(this, "启动活动出现异常:"+ex.Message+"。", false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                return false;
            }
			return true;
		}

		/// <summary>
		/// 释放班级管理器
		/// </summary>
		void ReleaseInClassTeacher()
		{
			// Close runs before Dispose and the field is cleared, so a repeated call does nothing.
			if (_inClassTeacher != null)
			{
				_inClassTeacher.Close();
                _inClassTeacher.Dispose();
				_inClassTeacher = null;
			}
		}
        void ReleaseActivityManager()
        {
            if (_activityManager != null)
            {
                _activityManager.Dispose();
                _activityManager = null;
            }
        }
        #endregion

        #region 网络
		/// <summary>
		/// 班级网络状态变化事件
		/// </summary>
		int _inClassTeacher_NetworkStateChanged(DradarelInClassTeacher inclassTeacher, DradarelNetworkState state, int code, string errorDescription)
		{
            // Every notification is logged with its state, code and description, and the control
            // is re-enabled before the state is handled; only NetworkException disables it again.
            string message = string.Format("_inClassTeacher_NetworkStateChanged:state:{0},code:{1},errorDescription:{2}", state, code, errorDescription);
            LogHelper.Write(message);
            IsEnabled = true;
            switch (state)
			{
				case DradarelNetworkState.DradarelNetworkStateNone:
					break;
                case DradarelNetworkState.DradarelNetworkStateOpening:
                    {
                        ScreenCaptureAppenQuestionButton.IsEnabled = false;
                        LibraryAppendQuestionButton.IsEnabled = false;
                        StateTextBlock.Text = "网络状态：启动中";
                    }
                    break;
				// Running also ends a reconnect cycle: the timer stops, the prompt closes and the
				// attempt count restarts at 0.
				case DradarelNetworkState.DradarelNetworkStateRunning:
                    StateTextBlock.Text = "网络状态：运行中";
                    TeacherNetStateProgressBar.Visibility = Visibility.Visible;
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
                    {
                        ScreenCaptureAppenQuestionButton.IsEnabled = false;
                        LibraryAppendQuestionButton.IsEnabled = false;
                        TeacherNetStateProgressBar.Visibility = Visibility.Collapsed;
                        // Closed and Exception share this branch; the code value tells an ended or
                        // abandoned activity apart from a lost connection or a takeover, and other
                        // codes only disable the buttons.
                        switch ((InClassCode)code)
                        {
                            case InClassCode.Ok://服务端结束了本次活动
                            case InClassCode.TeacherGiveup://放弃答题
                                {
                                    if (_inTestControl != null)
                                    {
                                        _inTestControl.SetStateText("网络状态：结束");
                                        _inTestControl.EndTest();
                                    }
                                }
                                break;
                            case InClassCode.NetworkException:
                                {
                                    LogHelper.Write("InClassCode.NetworkException");
                                    // Disabling the control blocks input while reconnecting; the
                                    // next NetworkStateChanged or OnCancelResume re-enables it.
                                    IsEnabled = false;
                                    if (_testActivityWindow == null)
                                    {
                                        // A short interval only when no prompt exists yet makes
                                        // the first attempt nearly immediate.
                                        _delayTimer.SetInterval(50);
                                    }
                                    _delayTimer.Start();
                                    StateTextBlock.Text = "网络状态：异常";
                                    if (_inTestControl != null)
                                    {
                                        _inTestControl.SetStateText("网络状态：异常");
                                    }
                                }
                                break;
                            case InClassCode.InClassSequeezeOut:
                                {
                                    SingleButtonMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示", "我知道了");
                                    // A takeover runs the full exit path, which may end with the
                                    // control raising Complete.
                                    ExitActivity();
                                    if (_inTestControl != null)
                                    {
                                        _inTestControl.SetStateText("网络状态：异常");
                                        _inTestControl.EndTest();
                                    }
                                }
                                break;
                        }
                    }
                    break;
			}
			return 0;
		}

        /// <summary>
        /// Cancelling the reconnect prompt ends the activity but keeps the control open, because
        /// exit is false.
        /// </summary>
        void OnCancelResume()
        {
            _delayTimer.Stop();
            IsEnabled = true;
            EndActivity(false);
        }
		#endregion

		/// <summary>
		/// 启动活动通知
		/// </summary>
		int _inClassTeacher_InClassStartActivity(DradarelInClassTeacher inclassTeacher, int flag, string errorDescription)
		{
            // The returned int is the answer handed back to the in-class teacher; only the two
            // asking flags return something other than 0.
            string message = string.Format("_inClassTeacher_InClassStartActivity:flag:{0},errorDescription:{1}", flag, errorDescription);
            LogHelper.Write(message);
			switch ((InClassTeacherStartActivityFlag)flag)
			{
				case InClassTeacherStartActivityFlag.AskSequeezeOut:
					{
						// Returns 0 to continue and take over the session, or -1 to refuse it.
						bool choice = DoubleButtonMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示", "仍然继续", "取消");
						if (choice)
						{
							return 0;
						}
						return -1;
					}
                case InClassTeacherStartActivityFlag.AskResume:
                    {
                        // The resume dialog's result is passed through unchanged.
                        int result = AskActivityResumeMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示");
                        return result;
                    }
				case InClassTeacherStartActivityFlag.Failed:
					{
						Toaster.Toast(this, errorDescription, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);

						//释放
						ReleaseInClassTeacher();
						// A failed start discards the in-class teacher so the next start builds a
						// new one.
						UpdateLayoutOnStop();
					}
					break;
                case InClassTeacherStartActivityFlag.ResumeFailed:
                    {
                        Toaster.Toast(this, errorDescription, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                    }
                    break;
                // After a resume, the question currently running is shown again in the testing
                // overlay; the overlay is removed if its Config returns false.
                case InClassTeacherStartActivityFlag.ResumeOk:
                    {
                        DradarelActivity activity = inclassTeacher.Activity();
                        DradarelQuestionSubActivity testsub = inclassTeacher.QuestionSubactivity();
                        if (activity != null && testsub != null)
                        {
                            ShowTeacherInTestControl();
                            if (!_inTestControl.Config(testsub, inclassTeacher, activity))
                            {
                                HideTeacherInTestControl();
                            }
                        }
                    }
                    break;
				case InClassTeacherStartActivityFlag.Ok:
					{
						// Stores the stage, grade and subject chosen at start on the activity,
						// where UploadActivityTotalInfo later reads the subject.
						DradarelActivity activity = inclassTeacher.Activity();
						if (activity != null)
						{
                            DradarelCourseCategoryName subjectName = new DradarelCourseCategoryName()
                            {
                                study_stage_name = PublicBusiness.GetStageName(_stageId),
                                grade_name = PublicBusiness.GetGradeName(_gradeId),
                                subject_name = PublicBusiness.GetSubjectName(_subjectId),
                            };
                            DradarelCourseCategory subjectInfo = new DradarelCourseCategory()
                            {
                                StudyStage = _stageId,
                                Grade = _gradeId,
                                Subject = _subjectId
                            };
							activity.SetCourseCategory(subjectInfo,subjectName);
						}
						// Questions can only be added once the activity has started.
						ScreenCaptureAppenQuestionButton.IsEnabled = true;
                        LibraryAppendQuestionButton.IsEnabled = true;
						UpdateStartedActivityLayout();
					}
					break;
			}

			return 0;
		}

		/// <summary>
		/// Only a null student is handled: it signals a whole-roster refresh read from
		/// GetTreeDescByColor. Per-student notifications change nothing here.
		/// </summary>
		int _inClassTeacher_StudentStateChanged(DradarelInClassTeacher inclassTeacher,DradarelStudent student, bool online, int code, string errorDescription)
		{
			if (student == null)
			{
				AtivityTreeInfo info = inclassTeacher.GetTreeDescByColor();
				if (info == null)
				{
					return 0;
				}
				// The roster is rebuilt from scratch each time, so its order and colors follow the
				// tree description.
				_cLassMembers.Clear();
				OnlineStudentCounTextBlock.Text = info.online_count + "人";
				OfflineStudentCounTextBlock.Text = info.offline_count + "人";
                if (info.owner != null)
                {
                    // The progress bar shows the teacher's own network state as a value taken from
                    // the tree's owner entry.
                    TeacherNetStateProgressBar.Value = info.owner.net_state;
                }
                if (info.student_list != null)
                {
                    foreach (StudentTreeItem t in info.student_list)
                    {
                        ActivityCLassMember m = new ActivityCLassMember()
                        {
                            Id = t.id,
                            Color = t.color,
                            Name = t.name,
                            NetState = t.net_state
                        };
                        _cLassMembers.Add(m);
                    }
                }
			}
			return 0;
		}

        /// <summary>
        /// 子活动状态更新
        /// </summary>
        int _inClassTeacher_InClassSubActivityUpdated(DradarelInClassTeacher inclassTeacher, string activityGuid, string subactivityGuid)
        {
            // Updates for an activity other than the current one are ignored; matching ones
            // refresh the statistics of that sub-activity in the testing overlay.
            string message = string.Format("_inClassTeacher_InClassSubActivityUpdated:activityGuid:{0},subactivityGuid:{1}", activityGuid, subactivityGuid);
            LogHelper.Write(message);
            DradarelActivity curActivity = _inClassTeacher.Activity();
            if (curActivity == null)
            {
                return 0;
            }
            if (activityGuid != curActivity.Guid())
            {
                return 0;
            }
            if (_inTestControl != null)
            {
                _inTestControl.UpdateStat(subactivityGuid);
            }
            return 0;
        }

		#region 返回
		private void OnGoBack(object sender, RoutedEventArgs e)
		{
			// The Stop button is visible only while an activity runs, so its visibility decides
			// whether to ask before leaving.
			if (StopActivityButton.Visibility == Visibility.Visible)
			{
				if (MessageBoxResult.Yes == MessageBox.Show(Application.Current.MainWindow, "正在进行活动中，是否退出。", "提示", MessageBoxButton.YesNo))
				{
					ExitActivity();
				}
			}
			else
			{
				ExitActivity();
			}
		}
        /// <summary>
        /// Returns true when everything was released at once, and false when a running activity was
        /// stopped and its summary upload was posted; cleanup then happens in
        /// AddActivity_NotifyResult. _exit is set first so that callback knows whether to close the
        /// control.
        /// </summary>
        bool EndActivity(bool exit)
        {
            _exit = exit;
            //释放挂起的课中活动。
            if (_inClassTeacher != null)
            {
                // The activity is read before StopActivity so its summary can still be uploaded
                // afterwards.
                DradarelActivity activity = _inClassTeacher.Activity();
                _inClassTeacher.StopActivity();
                if (activity != null)//挂起的课中活动结束以后上传汇总信息。
                {
                    UploadActivityTotalInfo(activity);
                    return false;
                }
            }
            ReleaseInClassTeacher();
            UpdateLayoutOnStop();
            return true;
        }

        /// <summary>
        /// 退出
        /// </summary>
        void ExitActivity()
        {
            // A pending capture is cancelled so its notification does not open a panel after the
            // activity ends.
            if (_screenCapture)
            {
                App.ScreenCapture().Cancel();
            }

            // When the end is deferred by an upload, AddActivity_NotifyResult releases the manager
            // and raises Complete only if the upload succeeds.
            bool bRet = EndActivity(true);
            if (bRet)
            {
                ReleaseActivityManager();
                OnComplete();
            }
        }
		#endregion

		/// <summary>
		/// 截屏截取题干
		/// </summary>
		private void OnScreenCapture(object sender, RoutedEventArgs e)
		{
			// The handler is attached before Capture so a notification raised during capture is
			// not missed; if Capture throws, the flag stays false.
			try
			{
				Application.Current.MainWindow.WindowState = WindowState.Minimized;
				App.ScreenCapture().ScreenCaptureNotify += WhiteboardControl_ScreenCaptureNotify;
				App.ScreenCapture().Capture(0);

                _screenCapture = true;
			}
			catch (Exception ex)
			{
                _screenCapture = false;
				LogHelper.WriteException(ex);
			}
		}
		/// <summary>
		/// Runs once per capture: it clears the pending flag, restores the minimized window, and
		/// detaches itself at the end so the next capture attaches again.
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
                // On success a panel opens with the question library and the captured image as the
                // question stem.
                ShowScreenCaptureAddQuestionControl();
				DradarelQuestionManager questionManager = App.LocalDradarelCourseManager().QuestionLibrary();
				_screenCaptureAddQuestionControl.SetQuestionManager(ref questionManager);
				_screenCaptureAddQuestionControl.SetQuestionStemImage(image);
			}
			App.ScreenCapture().ScreenCaptureNotify -= WhiteboardControl_ScreenCaptureNotify;
		}

        /// <summary>
        /// 添加个人题库题目
        /// </summary>
        private void OnAddLibraryQuestion(object sender, RoutedEventArgs e)
        {
            ShowQuestionLibraryAddQuestionControl();
            _questionLibraryAddQuestionControl.Config(DradarelClientType.Teacher, true);
        }

        private void OnWatchTestRecord(object sender, RoutedEventArgs e)
        {
            // The record panel receives the same activity manager that stores this class's
            // activities.
            ShowTeacherTestActivityRecordControl();
            _teacherTestActivityRecordControl.Config(_classId, _activityManager);
        }

		private void ShowTeacherTestActivityRecordControl()
		{
			// Each overlay follows the same pattern: created once, its events attached and added
			// to the app's view container; its Hide method removes it, detaches the events and
			// clears the field so the next Show creates a fresh one.
			if (_teacherTestActivityRecordControl == null)
			{
				_teacherTestActivityRecordControl = new TeacherTestActivityRecordControl();
                _teacherTestActivityRecordControl.Complete += _teacherTestActivityRecordControl_Complete;
				App.ViewContainer().Add(_teacherTestActivityRecordControl);
			}
		}
		private void HideTeacherTestActivityRecordControl()
		{
			if (_teacherTestActivityRecordControl != null)
			{
				App.ViewContainer().Remove(_teacherTestActivityRecordControl);
                _teacherTestActivityRecordControl.Complete -= _teacherTestActivityRecordControl_Complete;
				_teacherTestActivityRecordControl = null;
			}
		}
        void _teacherTestActivityRecordControl_Complete()
        {
            HideTeacherTestActivityRecordControl();
        }
		private void ShowQuestionLibraryAddQuestionControl()
		{
            if (_questionLibraryAddQuestionControl == null)
			{
				_questionLibraryAddQuestionControl = new QuestionLibraryAddQuestionControl();
                _questionLibraryAddQuestionControl.AppendLibraryQuestion += LibraryAddQuestionControl_OnAppendLibraryQuestion;
                _questionLibraryAddQuestionControl.Complete += _questionLibraryAddQuestionControl_Complete;
				App.ViewContainer().Add(_questionLibraryAddQuestionControl);
			}
		}
		private void HideQuestionLibraryAddQuestionControl()
		{
            if (_questionLibraryAddQuestionControl != null)
			{
				App.ViewContainer().Remove(_questionLibraryAddQuestionControl);
                _questionLibraryAddQuestionControl.AppendLibraryQuestion -= LibraryAddQuestionControl_OnAppendLibraryQuestion;
                _questionLibraryAddQuestionControl.Complete -= _questionLibraryAddQuestionControl_Complete;
                // Unlike the other overlays, the library panel is also disposed when hidden.
                _questionLibraryAddQuestionControl.Dispose();
                _questionLibraryAddQuestionControl = null;
			}
		}
        int LibraryAddQuestionControl_OnAppendLibraryQuestion(IList<QuestionAppendInfo> list)
        {
            // Only the first appended question is started; the AddSubActivity result goes back to
            // the panel.
            int ret = AddSubActivity(list[0].Guid, true);
            return ret;
        }
		void _questionLibraryAddQuestionControl_Complete()
		{
			HideQuestionLibraryAddQuestionControl();
		}
		private void ShowScreenCaptureAddQuestionControl()
		{
			if (_screenCaptureAddQuestionControl == null)
			{
				_screenCaptureAddQuestionControl = new ScreenCaptureAddQuestionControl();
				_screenCaptureAddQuestionControl.AppendScreenCaptureQuestion += CaptureAddQuestionControl_OnAppendScreenCaptureQuestion;
                _screenCaptureAddQuestionControl.Complete += _screenCaptureAddQuestionControl_Complete;
				App.ViewContainer().Add(_screenCaptureAddQuestionControl);
			}
		}
		private void HideScreenCaptureAddQuestionControl()
		{
			if (_screenCaptureAddQuestionControl != null)
			{
				App.ViewContainer().Remove(_screenCaptureAddQuestionControl);
				_screenCaptureAddQuestionControl.AppendScreenCaptureQuestion -= CaptureAddQuestionControl_OnAppendScreenCaptureQuestion;
                _screenCaptureAddQuestionControl.Complete -= _screenCaptureAddQuestionControl_Complete;
				_screenCaptureAddQuestionControl = null;
			}
		}
		int CaptureAddQuestionControl_OnAppendScreenCaptureQuestion(string guid)
		{
            // Screen-capture questions skip the duplicate check because isLib is false.
            int ret = AddSubActivity(guid, false);
            return ret;
		}
		void _screenCaptureAddQuestionControl_Complete()
		{
			HideScreenCaptureAddQuestionControl();
		}

		private void ShowTeacherInTestControl()
		{
			if (_inTestControl == null)
			{
				_inTestControl = new TeacherInActivityTestingControl();
				_inTestControl.Complete += _inTestControl_Complete;
				App.ViewContainer().Add(_inTestControl);
			}
		}
		private void HideTeacherInTestControl()
		{
			if (_inTestControl != null)
			{
				App.ViewContainer().Remove(_inTestControl);
				_inTestControl.Complete -= _inTestControl_Complete;
				_inTestControl = null;
			}
		}

		void _inTestControl_Complete()
		{
			HideTeacherInTestControl();
		}
		#region 功能

		/// <summary>
		/// A single subject is used directly; with several, the selection window opens with the
		/// current subject and 0 means cancelled. Example: a list holding one subject with Id 5
		/// sets _subjectId to 5 and starts loading the roster.
		/// </summary>
		private void OnStartActivity(object sender, RoutedEventArgs e)
		{
            if (_subjectList == null || _subjectList.Count == 0)
            {
                Toaster.Toast(this, "教师在该班没有教授科目，不能开始课中活动。", false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
            }
            else
            {
                if (_subjectList.Count > 1)
                {
                    var m = SubjectSelectWindow.Show(_subjectList, _subjectId);
                    if (m == 0)
                    {
                        return;
                    }
                    _subjectId = m;
                }
                else
                {
                    _subjectId = _subjectList[0].Id;
                }
                UpdateStartingActivityLayout();
                PostNewClassMembersCommand(_classId);
            }
		}

		/// <summary>
		/// Stopping keeps the control open because exit is false.
		/// </summary>
		private void OnStopActivity(object sender, RoutedEventArgs e)
		{
			EndActivity(false);
		}

        /// <summary>
        /// 添加子活动
        /// </summary>
        int AddSubActivity(string guid, bool isLib = false)
		{
            // Result codes: -1 when there is no in-class teacher, activity, question library,
            // question or sub-activity; 2 when a library question is already in the activity; 0
            // when the sub-activity started, even if the testing overlay could not be configured
            // and was removed.
            if (_inClassTeacher == null) return -1;

			DradarelActivity activity = _inClassTeacher.Activity();
            if (activity == null)
            {
                return -1;
            }
            if (isLib)
            {
                // Only library questions are checked for duplicates, by looking up the question
                // guid in the current activity.
                DradarelQuestionSubActivity existingSubActivity = activity.FindByQuestion(guid);
                if (existingSubActivity != null)
                {
                    return 2;
                }
            }

            DradarelQuestionManager questionLibrary = App.LocalDradarelCourseManager().QuestionLibrary();
            if (questionLibrary == null)
            {
                return -1;
            }
            DradarelQuestion question = questionLibrary.Find(guid);
            if (question == null) return -1;

            // Starting the sub-activity happens before the overlay opens, so a failed overlay
            // Config does not stop the question already sent.
            DradarelQuestionSubActivity test = _inClassTeacher.StartQuestionSubActivity(question);
            if (test == null) return -1;

            ShowTeacherInTestControl();
            if (!_inTestControl.Config(test, _inClassTeacher, activity))
            {
                HideTeacherInTestControl();
            }
            return 0;
		}

		/// <summary>
		/// 上传活动信息
		/// </summary>
        void UploadActivityTotalInfo(DradarelActivity activity)
		{
            // Reads everything from the activity: its name, guid, answer statistics, the course
            // category stored at start, and the number of sub-activities used as the question
            // count.
            if (activity == null) return;

            string name = activity.Name();
            string guid = activity.Guid();
            ActivityQuestionStatBaseModel stat = activity.StatBase();

			DradarelCourseCategory subject = new DradarelCourseCategory();
            DradarelCourseCategoryName subjectName = new DradarelCourseCategoryName();
            activity.CourseCategory(ref subject, ref subjectName);

            int questionCount = activity.SubactivityCount();

            // The rates are converted to decimal for upload. The subject sent is the one stored on
            // the activity.
            PostAddActivityCommand(name, _classId, subject.Subject, questionCount, guid, (decimal)stat.answered_rate,
                (decimal)stat.correct_rate);
		}

		void PostAddActivityCommand(string name, int classId, int subjectId, int questionCount, string guid,
			decimal answerRate, decimal correctRate)
		{
			// The spinner shows and hit testing is off until AddActivity_NotifyResult, so no other
			// button can act during the upload.
			LoadingWaiting.Visibility = Visibility.Visible;
			IsHitTestVisible = false;
			CommandOfAddActivity cmd = new CommandOfAddActivity()
			{
                DeliveryParam = new ActivityInfoParams()
                {
                    Guid = guid,
                    Name = name,
                    ClassId = classId,
                    SubjectId = subjectId,
                    QuestionCount = questionCount,
                    AnswerRate = answerRate,
                    CorrectRate = correctRate,
                    AccountId = App.UserConfigInfos().Id,
                    TypeCode = 2
                }
			};
			cmd.NotifyResult += AddActivity_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		/// <summary>
		/// Cleanup runs whatever the result: input comes back, the in-class teacher is released and
		/// the layout resets. Only a successful upload with a model during an exit also releases
		/// the manager and raises Complete.
		/// </summary>
		void AddActivity_NotifyResult(Command cmd)
		{
			LoadingWaiting.Visibility = Visibility.Collapsed;
			IsHitTestVisible = true;

            ReleaseInClassTeacher();
            UpdateLayoutOnStop();
			if (cmd.LoadResult != LoadResult.Failed && cmd.Model != null)
			{
                if (_exit)
                {
                    ReleaseActivityManager();
                    OnComplete();
                }
			}
		}
		#endregion

		public event CompleteEventHandle Complete;
        bool _removedEvent = false;
		/// <summary>
		/// The main window's Closed handler is removed on the first call only, and Complete may
		/// still be raised by later calls.
		/// </summary>
		protected virtual void OnComplete()
		{
            if (!_removedEvent)
            {
                Application.Current.MainWindow.Closed -= TeacherTestActivityControl_Closed;
                _removedEvent = true;
            }
			if (Complete != null)
				Complete();
		}
	}
}
