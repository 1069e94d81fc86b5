/*
 * Drives a student's class page: a paged class list on one side and, for the selected class, a
 * detail panel with expiry notice and subject list. All server work goes through commands started
 * on BusinessCommandManager, and each result handler sets the next step. Clicking a class first
 * asks whether a grade must be set, then a delay timer requests the class details, and the detail
 * result in turn requests the subject list. The shared fields _itemInfos, _classId and _step
 * decide which class a reply belongs to and which request a retry resends.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Common.Config;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Component.Waiting;
using VeldaRel.ViewModel.SelectGrade;
using VeldaRel.ViewModel.Class;
using VeldaRel.Views.Common.ClassTest.Student;
using VeldaRel.Views.Common.JoinClass;
using VeldaRel.Views.Container;

namespace VeldaRel.Views.Student.MyClass
{
	public partial class StudentMyClassControl
	{
		/// <summary>
		/// Backs the incremental class list; its PageIndex and OnePageSize drive paging requests.
		/// </summary>
		private readonly ClassListViewModel _classListViewModel = new ClassListViewModel();
		private readonly ClassDetailsInStudentViewModel _detailsViewModel = new ClassDetailsInStudentViewModel();
		/// <summary>
		/// Fires SiteConst.SelectInterval after Start; its tick sends the detail request for
		/// whatever _classId holds at that moment.
		/// </summary>
		private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

		/// <summary>
		/// Last clicked class item; grade-check replies for any other class id are ignored.
		/// </summary>
		private ClassItemInfos _itemInfos;

		public StudentMyClassControl()
		{
			this.InitializeComponent();

			this.IncrementalViewer.DataContext = _classListViewModel;
			this.DetailGrid.DataContext = _detailsViewModel;
			this._delayTimer.TimerTick += this._delayTimer_TimerTick;
		}

		/// <summary>
		/// Reads _classId when the tick fires rather than when the timer was started.
		/// </summary>
		private bool _delayTimer_TimerTick()
		{
			this.PostNewClassDetailsCommand(_classId);
			return true;
		}

		/// <summary>
		/// Class whose details are shown; set only once the grade check passes, and reused by
		/// retries, subject clicks and test records.
		/// </summary>
		private int _classId;
		private bool _inited;
		/// <summary>
		/// Runs the first load only once per instance; later calls return at once, and a reload
		/// goes through OnTryLoadClassList.
		/// </summary>
		public void Config()
		{
			if (_inited)
			{
				return;
			}
			this.ShowDetailGrid(false);
			ShowClassListLoadStateLayout(LoadState.Loading);
			this.LoadFirstClassListData();
			_inited = true;
		}

		private void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
		{
			var model = (ClassItemInfos)sender.Content;
			if (model == null)
			{
				return;
			}
			_itemInfos = model;
			// Details are not requested yet; the grade check must come back first.
			this.PostNewIsNeedSetGradeCommand(model.Id);
		}

		private void LoadFirstClassListData()
		{
			IncrementalViewer.Reset();
			ShowDetailGrid(false);
			// A first load always asks for page 1 with the view model's page size.
			PostNewClassListCommand(HandleType.FirstLoad, 1, _classListViewModel.OnePageSize);
		}

		#region 获取班级列表

		private void PostNewClassListCommand(HandleType type, int pageIndex, int pageSize)
		{
			var cmd = new CommandOfClassListOfMyClassInStudent();
			cmd.HandleType = type;

			var param = new ClassOfStudentParams();
			param.PageIndex = pageIndex;
			param.PageSize = pageSize;
			param.StudentId = UserConfigInfos.Instance().Id;
			cmd.NotifyResult += this.ClassList_NotifyResult;
			cmd.DeliveryParam = param;

			BusinessCommandManager.Start(cmd);
		}

		private void ClassList_NotifyResult(Command cmd)
		{
			// Runs before the failure check so the viewer ends its refresh or load-more state even
			// when the request fails.
			IncrementalViewer.Notify(cmd.LoadResult);
			if (cmd.LoadResult == LoadResult.Failed)
			{
				// Only a failed first load swaps the list for the retry layout; a failed refresh
				// or page load keeps the current rows and just shows a toast.
				if (cmd.HandleType == HandleType.FirstLoad)
				{
					ShowClassListLoadStateLayout(LoadState.Repeat);
				}
				ToastMessage(cmd.GetErrorMessage());
				return;
			}

			var model = (PagedList<ClassListModel>)cmd.Model;
			var list = model.Items;
			switch (cmd.HandleType)
			{
				case HandleType.FirstLoad:
					ShowClassListLoadStateLayout(LoadState.Complete);
					// Clears old rows before adding, so a first load replaces the list rather than
					// appending to it.
					_classListViewModel.Reset();
					if (list == null || list.Count == 0)
					{
						ToastMessage("暂无班级列表.");
						return;
					}
					_classListViewModel.AddClassList(list, UserConfigInfos.Instance().TrialDays);
					break;
				case HandleType.Refresh:
					_classListViewModel.Reset();
					_classListViewModel.AddClassList(list, UserConfigInfos.Instance().TrialDays);
					break;
				// Appends the next page to the rows already shown.
				case HandleType.IncreaseLoad:
					_classListViewModel.AddClassList(list, UserConfigInfos.Instance().TrialDays);
					break;
			}
		}

		#endregion

		#region 班级详情
		private void PostNewClassDetailsCommand(int classId)
		{
			var cmd = new CommandOfClassDetailsOfMyClassInStudent();
			var param = new ClassDetailsOfStudentParam();
			cmd.UriParam = param;
			param.ClassId = classId;
			param.StudentId = UserConfigInfos.Instance().Id;
			cmd.NotifyResult += this.ClassDetails_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		private void ClassDetails_NotifyResult(Command cmd)
		{
			// Marks the detail step, so a retry after a failure here resends the detail request.
			_step = 0;
			if (cmd.LoadResult == LoadResult.Failed)
			{
				ShowDetailLoadStateLayout(LoadState.Repeat);
				ToastMessage(cmd.GetErrorMessage());
				return;
			}
			var model = (ClassStudentDetailModel)cmd.Model;
			// When YesOrNo is set, the class has expired: the panel is hidden and the reminder
			// window shows the expiry date and payment type instead of details.
			if (model.YesOrNo)
			{
				this.ShowDetailGrid(false);
				ExpirationReminderWindow.Show(model.ExpirationTime.ToString("yyyy-MM-dd"), (PaymentType)model.PaymentType);
				return;
			}
			
			_detailsViewModel.Name = model.Name;
			_detailsViewModel.StartDate = model.CreateTime.ToString("yyyy-MM-dd");
			_detailsViewModel.Count = model.HeadCount;
			_detailsViewModel.PayType = (PaymentType)model.PaymentType;
			_detailsViewModel.GradeId = model.GradeId;
			_detailsViewModel.GradeName = model.GradeName;
			// Reflects the grade from the server and replaces the value set during the grade
			// check.
			_detailsViewModel.IsSelectGrade = model.GradeId > 0;

			// The notice shows only when Days is not blank and can be clicked only for payment
			// type 2. For example Days "3" with type 1 reads "您所在的班级将在3天后过期，请通知管理员续费。", while any
			// other type ends with "请即时续费。".
			this.ExpirationButton.Visibility = string.IsNullOrWhiteSpace(model.Days) ? Visibility.Collapsed : Visibility.Visible;

			this.ExpirationButton.IsEnabled = model.PaymentType == 2;
			var text = string.Format("您所在的班级将在{0}天后过期，", model.Days);
			text += model.PaymentType == 1 ? "请通知管理员续费。" : "请即时续费。";
			this.ExpirationButton.Content = text;
			// Subjects are requested only after the details succeed, so the two requests never run
			// at the same time for one class.
			this.PostPostNewGetClassSubjectListCommand(_classId);
		}

		private void PostPostNewGetClassSubjectListCommand(int classId)
		{
			var cmd = new CommandOfClassDetailsIsListInfoOfMyClassInStudent();
			var param = new ClassSubjectListOfStudentParam();
			param.ClassId = classId;
			param.StudentId = UserConfigInfos.Instance().Id;
			cmd.UriParam = param;
			cmd.NotifyResult += this.ListInfo_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		private void ListInfo_NotifyResult(Command cmd)
		{
			// From here on a retry reloads only the subject list, not the details.
			_step = 1;
			if (cmd.LoadResult == LoadResult.Failed)
			{
				ShowDetailLoadStateLayout(LoadState.Repeat);
				ToastMessage(cmd.GetErrorMessage());
				return;
			}
			ShowDetailLoadStateLayout(LoadState.Complete);
			// Old subjects are cleared before the empty check, so an empty reply leaves an empty
			// list.
			_detailsViewModel.ResetSubjectList();
			var list = (IList<ClassSubjectModel>)cmd.Model;
			if (list == null || list.Count == 0)
			{
				ToastMessage("暂无科目列表.");
				return;
			}
			foreach (var subject in list)
			{
				_detailsViewModel.Items.Add
				(new SubjectInfos
				{
					SubjectName = subject.SubjectName,
					SubjectId = subject.SubjectId,
					LessionCount = subject.CourseCount,
					IsNewCourse = subject.IsNewCourse,
					TeacherName = subject.TeacherName
				});
			}
			// Scrolls back to the top so a reloaded list does not keep the old scroll offset.
			if (SubjectListBox.Items.Count > 0)
			{
				SubjectListBox.ScrollIntoView(SubjectListBox.Items[0]);
			}
		}
		#endregion

		#region 列表刷新
		private void IncrementalViewer_OnLoadActionHandle(LoadAction loadAction)
		{
			switch (loadAction)
			{
				case LoadAction.Refresh:
					RefreshClassList();
					break;
				case LoadAction.Increase:
					IncreaseClassList();
					break;
			}
		}

		private void RefreshClassList()
		{
			ShowDetailGrid(false);
			PostNewClassListCommand(HandleType.Refresh, 1, _classListViewModel.OnePageSize);
		}

		private void IncreaseClassList()
		{
			// Asks for the page after the last one loaded, e.g. PageIndex 2 requests page 3.
			PostNewClassListCommand(HandleType.IncreaseLoad, _classListViewModel.PageIndex + 1, _classListViewModel.OnePageSize);
		}
		#endregion

		private void ToastMessage(string message)
		{
			Toaster.Toast(this, message);
		}

		private void PullListBox_OnClickItem(ListBoxItem sender)
		{
			var model = (SubjectInfos)sender.Content;
			if (model == null)
			{
				return;
			}

			// Subjects with no lessons do not open the detail view.
			if (model.LessionCount == 0)
			{
				ToastMessage("该科目还没有课件.");
				return;
			}

			this.SubjectDetailControl.Config(_classId, model.SubjectId,_detailsViewModel.ClassType,_detailsViewModel.GradeId);
			this.SubjectDetailControl.Visibility = Visibility.Visible;
		}

		private void SubjectDetailControl_OnGoBack()
		{
			// Returning from a subject reloads the subjects, which can bring back updated counts
			// such as IsNewCourse.
			this.PostPostNewGetClassSubjectListCommand(_classId);
		}

		private void ShowClassListGrid(bool visible)
		{
			this.IncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ShowDetailGrid(bool visible)
		{
			this.DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ShowClassDetailGrid(bool visible)
		{
			this.ClassDetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ShowClassListLoadStateLayout(LoadState state)
		{
			// The list is visible only in the Complete state; Loading and Repeat show the waiting
			// control alone.
			this.ShowClassListGrid(state == LoadState.Complete);
			this.ClassListLoadWaiting.State = state;
		}

		private void ShowDetailLoadStateLayout(LoadState state)
		{
			this.ShowClassDetailGrid(state == LoadState.Complete);
			this.ClassDetailLoadWaiting.State = state;
		}

		/// <summary>
		/// Retry handler for the list; unlike Config it ignores _inited.
		/// </summary>
		private void OnTryLoadClassList()
		{
			this.ShowDetailGrid(false);
			ShowClassListLoadStateLayout(LoadState.Loading);
			this.LoadFirstClassListData();
		}

		private int _step;
		private void OnTryLoadClassDetail()
		{
			// _step is 0 until a detail reply arrives and 1 after a subject reply, so a retry
			// resends only the request that last ran.
			if (_step == 0)
			{
				this.ShowDetailLoadStateLayout(LoadState.Loading);
				this.PostNewClassDetailsCommand(_classId);
			}
			else
			{
				this.ShowDetailLoadStateLayout(LoadState.Loading);
				this.PostPostNewGetClassSubjectListCommand(_classId);
			}
		}

		private void OnRecharge(object sender, RoutedEventArgs e)
		{
			if (!Browser.OpenLink(ViewModel.Account.PublicBusiness.RootUrlListModel.TopUpLoginUrl))
			{
				Toaster.Toast(this, "打开充值链接失败:" + ViewModel.Account.PublicBusiness.RootUrlListModel.TopUpLoginUrl);
			}
		}

		#region 考试列表计划

		private StudentActivityRecordControl _activityRecordControl;

		private void OnWatchTestActivity(object sender, RoutedEventArgs e)
		{
			this.ShowStudentActivityRecordControl();
			this._activityRecordControl.Config(_classId);
		}

		/// <summary>
		/// Creates the record view once and subscribes to Complete; while one exists, a repeat call
		/// only reconfigures it.
		/// </summary>
		private void ShowStudentActivityRecordControl()
		{
			if (this._activityRecordControl == null)
			{
				this._activityRecordControl = ViewManager.Instance().Add<StudentActivityRecordControl>();
				this._activityRecordControl.Complete += this._activityRecordControl_Complete;
			}
		}

		private void _activityRecordControl_Complete()
		{
			this.HideStudentActivityRecordControl();
		}


		/// <summary>
		/// Removes the view, unsubscribes and nulls it, so the next open builds a new instance.
		/// </summary>
		private void HideStudentActivityRecordControl()
		{
			if (this._activityRecordControl != null)
			{
				ViewManager.Instance().Remove(this._activityRecordControl);
				this._activityRecordControl.Complete -= this._activityRecordControl_Complete;
				this._activityRecordControl = null;
			}
		}

		#endregion

		private void OnJoinClass(object sender, RoutedEventArgs e)
		{
			var isSuccess = JoinClassWindow.Show();
			if (isSuccess)
			{
				// A newly joined class shows up only after the list is refreshed.
				RefreshClassList();
			}
		}

		private void PostNewIsNeedSetGradeCommand(int classId)
		{
			var cmd = new CommandOfIsNeedSetGrade();
			var param = new ClassIsNeedSetGradeParams();
			cmd.UriParam = param;
			param.ClassId = classId;
			param.StudentId = UserConfigInfos.Instance().Id;
			cmd.NotifyResult += this.IsNeedSetGrade_NotifyResult;
			BusinessCommandManager.Start(cmd);
		}

		private void IsNeedSetGrade_NotifyResult(Command cmd)
		{
			if (cmd.LoadResult == LoadResult.Failed)
			{
				ShowDetailLoadStateLayout(LoadState.Repeat);
				ToastMessage(cmd.GetErrorMessage());
				return;
			}
			var param = (ClassIsNeedSetGradeParams)cmd.UriParam;
			// Drops replies for a class that is no longer the last one clicked, so a slow reply
			// cannot open details for the wrong class.
			if (param.ClassId != _itemInfos.Id)
			{
				return;
			}
			var isNeedSetGrade = (bool)cmd.Model;
			// Details open when no grade is needed or when the grade window returns true;
			// cancelling the window leaves the panel as it was.
			if (!isNeedSetGrade || Component.SelectGrade.SelectGradeWindow.Show(Application.Current.MainWindow,
				new SelectGradeViewModel
				{
					ClassId = _itemInfos.Id,
					ClassName = _itemInfos.Name,
				}))
			{
				this.ShowDetailGrid(true);
				this.ShowDetailLoadStateLayout(LoadState.Loading);

				this._detailsViewModel.Reset();
				this._detailsViewModel.ClassType = _itemInfos.ClassType;
				this._detailsViewModel.CanActivity = _itemInfos.ClassType == ClassTypeCode.Normal;
				// _classId is assigned right after Start; since the tick comes only after the
				// delay, the request uses this id.
				this._delayTimer.Start();
				this._classId = _itemInfos.Id;
				this._detailsViewModel.IsSelectGrade = isNeedSetGrade;
			}
		}
	}
}
