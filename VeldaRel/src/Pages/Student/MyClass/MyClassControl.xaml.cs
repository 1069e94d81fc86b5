/*
 * Drives a student's class page, where a paged class list sits on one side and the chosen class's
 * details and subjects on the other. Every load goes out as a command through
 * BusinessCommandManager, and each command's NotifyResult callback updates the view models and the
 * loading, failed or success layout of its region. Clicking a class only arms a delay timer, and
 * the timer's tick asks for the class details. A successful details result then asks for that
 * class's subject list, so the two requests always run one after the other. The _classId and _step
 * fields carry state between these callbacks and the retry handlers.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.PublicBusiness;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.IncrementalViewer;
using VeldaRel.Util.Paged;

namespace VeldaRel.Pages.Student.MyClass
{
    public partial class MyClassControl : UserControl
    {
        /// <summary>
        /// Set after the first Config call so later calls skip loading; retries go through
        /// OnTryLoadClassList instead.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Records which detail request answered last: 0 after the class details callback, 2 after
        /// the subject list callback. OnTryLoadClassDetail reads it to pick which request to
        /// resend.
        /// </summary>
        private int _step;
        private readonly ClassListViewModel _classListViewModel = new ClassListViewModel();
        private readonly ClassDetailsInStudentViewModel _detailsViewModel = new ClassDetailsInStudentViewModel();
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// The class last clicked in the list. The timer tick, the subject list request, subject
        /// detail and the activity record all read it when they run, not when they were scheduled.
        /// </summary>
        private int _classId = 0;
        /// <summary>
        /// Created on first use and set back to null when it completes, so each viewing after a
        /// completion builds a new instance.
        /// </summary>
        private ClassTest.StudentActivityRecordControl _activityRecordControl;

        public MyClassControl()
        {
            InitializeComponent();

            // The list and the detail area bind to separate view models, so resetting one does not
            // touch the other.
            IncrementalViewer.DataContext = _classListViewModel;
            DetailGrid.DataContext = _detailsViewModel;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// Fires after the SelectInterval delay started by a list click and asks for the details of
        /// whichever class _classId holds at that moment.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            PostNewClassDetailsCommand(_classId); 
            return true;
        }

        /// <summary>
        /// 把配置放到这里，当用户需要查看时加载和初始化数据.
        /// 这样可以提速.
        /// </summary>
        public void Config()
        {
            // A second call returns at once, so the first load happens only once per control.
            if (_inited)
                return;

            ShowDetailGrid(false);
            ShowLoadStateLayout(0, LoadState.Loading);
            LoadFirstClassListData();

            _inited = true;
        }

        private void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // A content that is not a ClassItemInfos would make this cast throw; the null check
            // only covers empty content.
            var classItemInfo = (ClassItemInfos) sender.Content;
            if (classItemInfo == null)
                return;

            ShowDetailGrid(true);
            ShowLoadStateLayout(1, LoadState.Loading);
            // Clears the previous class's data before the delayed request, so stale details are
            // not shown while it loads.
            _detailsViewModel.Reset();
            _detailsViewModel.ClassType = classItemInfo.ClassType;
            // Activities are only allowed for classes of type Normal; every other class type gets
            // false.
            _detailsViewModel.CanActivity = (classItemInfo.ClassType == ClassTypeCode.Normal);
            // The request is deferred through the timer rather than posted here; the tick reads
            // _classId, which is assigned right after.
            _delayTimer.Start();
            _classId = classItemInfo.Id;
        }

        private void LoadFirstClassListData()
        {
            IncrementalViewer.Reset();
            ShowDetailGrid(false);
            // First load always asks for page 1 with the view model's page size.
            PostNewClassListCommand(HandleType.FirstLoad, 1, _classListViewModel.OnePageSize);
        }

        private void PostNewClassListCommand(HandleType type, int pageIndex, int pageSize)
        {
            var cmd = new CommandOfClassListOfMyClassInStudent
                          {
                              HandleType = type,
                              DeliveryParam = new ClassOfStudentParams
                                                  {
                                                      PageIndex = pageIndex,
                                                      PageSize = pageSize,
                                                      StudentId = App.UserConfigInfos().Id,
                                                  }
                          };
            // Every list request, whatever its HandleType, comes back through
            // ClassList_NotifyResult.
            cmd.NotifyResult += ClassList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void ClassList_NotifyResult(Command cmd)
        {
            // The viewer is told the outcome before any branching, so it learns of failures as
            // well as successes.
            IncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches the list region to its failed layout with the
                // retry option. A failed refresh or incremental load keeps the current list and
                // only shows the toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }


            // Assumes the model is a PagedList of ClassListModel for every list command.
            var classModels = ((PagedList<ClassListModel>) cmd.Model).Items;

            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(0, LoadState.Success);
                    // Reset comes before the empty check, so an empty first page still clears any
                    // old entries before the toast.
                    _classListViewModel.Reset();

                    if (classModels == null || classModels.Count == 0)
                    {
                        ToastMessage("暂无班级列表.");
                        return;
                    }

                    _classListViewModel.AddClassList(classModels, App.UserConfigInfos().TrialDays);
                    break;

                // Unlike the first load, a refresh shows no toast for an empty page; the list is
                // simply emptied.
                case HandleType.Refresh:
                    _classListViewModel.Reset();
                    _classListViewModel.AddClassList(classModels, App.UserConfigInfos().TrialDays);
                    break;

                // Appends without resetting, so earlier pages stay in the list.
                case HandleType.IncreaseLoad:
                    _classListViewModel.AddClassList(classModels, App.UserConfigInfos().TrialDays);
                    break;
            }
        }

        private void PostNewClassDetailsCommand(int classId)
        {
            var cmd = new CommandOfClassDetailsOfMyClassInStudent()
                          {
                              UriParam = new ClassDetailsOfStudentParam
                                             {
                                                 ClassId = classId,
                                                 StudentId = App.UserConfigInfos().Id,
                                             }
                          };
            cmd.NotifyResult += ClassDetails_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostPostNewGetClassSubjectListCommand(int classId)
        {
            var cmd = new CommandOfClassDetailsIsListInfoOfMyClassInStudent()
                          {
                              UriParam = new ClassSubjectListOfStudentParam
                                             {
                                                 ClassId = classId,
                                                 StudentId = App.UserConfigInfos().Id,
                                             }
                          };
            cmd.NotifyResult += ListInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }


        /// <summary>
        /// Handles the details reply. On failure it shows the detail region's failed layout. On
        /// success it either shows the expiration reminder or fills the details and chains the
        /// subject list request.
        /// </summary>
        private void ClassDetails_NotifyResult(Command cmd)
        {
            // Marks the details step, so a retry after a failure here resends the details request.
            _step = 0;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(1, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }


            var detailModel = (ClassStudentDetailModel) cmd.Model;
            // When YesOrNo is true, the detail area is hidden and the reminder window gets the
            // expiration date as yyyy-MM-dd and the payment type. No subject list is requested in
            // this case.
            if (detailModel.YesOrNo)
            {
                ShowDetailGrid(false);
                if (Pages.Common.ExpirationReminderWindow.Show(detailModel.ExpirationTime.ToString("yyyy-MM-dd"),
                                                               (PaymentType) detailModel.PaymentType))
                {
                }
            }
            else
            {
                _detailsViewModel.Name = detailModel.Name;
                _detailsViewModel.StartDate = detailModel.CreateTime.ToString("yyyy-MM-dd");
                _detailsViewModel.Count = detailModel.HeadCount;
                _detailsViewModel.PayType = (PaymentType) detailModel.PaymentType;
                // The expiration notice appears only when Days holds non-blank text. For example,
                // a Days of "  " hides the button.
                ExpirationButton.Visibility = string.IsNullOrWhiteSpace(detailModel.Days)
                                                  ? Visibility.Collapsed
                                                  : Visibility.Visible;

                // The button can only be clicked when PaymentType is 2, even though it can be
                // visible for other payment types.
                ExpirationButton.IsEnabled = (detailModel.PaymentType == 2);
                string days = string.Format("您所在的班级将在{0}天后过期，", detailModel.Days);
                // The message says the class expires in Days days. PaymentType 1 adds a request to
                // tell the administrator to renew, and any other type asks the student to renew
                // promptly.
                if (detailModel.PaymentType == 1)
                {
                    days += "请通知管理员续费。";
                }
                else
                {
                    days += "请即时续费。";
                }
                
                ExpirationButton.Content = days;
                // Uses the _classId field, not an id from the reply, so a class clicked during the
                // request decides which subjects are loaded.
                PostPostNewGetClassSubjectListCommand(_classId);
            }
        }

        private void ListInfo_NotifyResult(Command cmd)
        {
            // Marks the subject step, so a retry after this point resends only the subject list,
            // not the details.
            _step = 2;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(1, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // Success is shown before the empty check, so an empty subject list still shows the
            // detail grid along with the toast.
            ShowLoadStateLayout(1, LoadState.Success);
            // Cleared before the empty check so a class with no subjects does not keep the
            // previous class's entries.
            _detailsViewModel.ResetSubjectList();

            var subjectModels = (IList<ClassSubjectModel>) cmd.Model;
            if (subjectModels == null || subjectModels.Count == 0)
            {
                ToastMessage("暂无科目列表.");
                return;
            }

            foreach (var subjectModel in subjectModels)
            {
                _detailsViewModel.Items.Add(new SubjectInfos
                                                {
                                                    SubjectName = subjectModel.SubjectName,
                                                    SubjectId = subjectModel.SubjectId,
                                                    LessionCount = subjectModel.CourseCount,
                                                    IsNewCourse = subjectModel.IsNewCourse,
                                                    TeacherName = subjectModel.TeacherName,
                                                });
            }

            // Scrolls back to the first subject after each reload, for example after returning
            // from subject detail.
            if (SubjectListBox.Items.Count > 0)
            {
                SubjectListBox.ScrollIntoView(SubjectListBox.Items[0]);
            }
        }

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
            // Asks for the page after the view model's current PageIndex. With PageIndex 2 this
            // requests page 3.
            PostNewClassListCommand(HandleType.IncreaseLoad, _classListViewModel.PageIndex + 1, _classListViewModel.OnePageSize);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        private void PullListBox_OnClickItem(ListBoxItem sender)
        {
            var subjectInfo = (SubjectInfos)sender.Content;
            if (subjectInfo == null)
                return;

            // A subject with zero lessons shows a toast and does not open the subject detail.
            if(subjectInfo.LessionCount == 0)
            {
                ToastMessage("该科目还没有课件.");
                return;
            }

            SubjectDetailControl.Config(_classId, subjectInfo.SubjectId, _detailsViewModel.ClassType);
            SubjectDetailControl.Visibility = Visibility.Visible;
        }

        private void SubjectDetailControl_OnGoBack()
        {
            // Re-requests the subject list when subject detail closes. The reply goes through
            // ListInfo_NotifyResult, which rebuilds the items and sets _step to 2.
            PostPostNewGetClassSubjectListCommand(_classId);
        }

        private void ShowClassListGrid(bool visible)
        {
            IncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When loading is null, the waiting control's layout state is left as it is and only its
        /// visibility changes.
        /// </summary>
        private void ShowClassListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                ClassListLoadWaiting.SetLayoutState(loading.Value);
            }

            ClassListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetailGrid(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowClassDetailGrid(bool visible)
        {
            ClassDetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowClassDetailWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                ClassDetailLoadWaiting.SetLayoutState(loading.Value);
            }

            ClassDetailLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 drives the class list region; any other value drives the class detail region.
        /// Loading and Failed both hide the content and show the waiting control, and the bool
        /// passed to it tells the two apart. Success shows the content and hides the waiting
        /// control.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowClassListGrid(false);
                        ShowClassListWaiting(true, true);
                        break;

                    case LoadState.Failed:
                        ShowClassListGrid(false);
                        ShowClassListWaiting(true, false);
                        break;

                    case LoadState.Success:
                        ShowClassListGrid(true);
                        ShowClassListWaiting(false);
                        break;
                }
            }
            else
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowClassDetailGrid(false);
                        ShowClassDetailWaiting(true, true);
                        break;

                    case LoadState.Failed:
                        ShowClassDetailGrid(false);
                        ShowClassDetailWaiting(true, false);
                        break;

                    case LoadState.Success:
                        ShowClassDetailGrid(true);
                        ShowClassDetailWaiting(false);
                        break;
                }
            }
        }

        private void OnTryLoadClassList()
        {
            ShowDetailGrid(false);
            ShowLoadStateLayout(0, LoadState.Loading);
            LoadFirstClassListData();
        }

        /// <summary>
        /// Retries whichever detail request ran last. With _step 0, for example after the details
        /// failed, the details are resent, and their success chains the subject list again. With
        /// _step 2 only the subject list is resent.
        /// </summary>
        private void OnTryLoadClassDetail()
        {
            if (_step == 0)
            {
                ShowLoadStateLayout(1, LoadState.Loading);
                PostNewClassDetailsCommand(_classId);
            }
            else
            {
                ShowLoadStateLayout(1, LoadState.Loading);
                PostPostNewGetClassSubjectListCommand(_classId);
            }
        }

        private void OnRecharge(object sender, RoutedEventArgs e)
        {
            // When the link does not open, the toast shows the URL that was tried.
            if (Browser.OpenLink(RootUrlListModel.TopUpLoginUrl) == false)
            {
                Toaster.Toast(this, "打开充值链接失败:" + RootUrlListModel.TopUpLoginUrl, false, 0, 0,
                              System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
            }
        }

        private void OnWatchTestActivity(object sender, RoutedEventArgs e)
        {
            // Makes sure the record control exists and is in the view container before Config is
            // called on it.
            ShowStudentActivityRecordControl();
            _activityRecordControl.Config(_classId);
        }

        private void ShowStudentActivityRecordControl()
        {
            if (_activityRecordControl == null)
            {
                _activityRecordControl = new ClassTest.StudentActivityRecordControl();
                _activityRecordControl.Complete += _activityRecordControl_Complete;
                App.ViewContainer().Add(_activityRecordControl);
            }
        }

        private void _activityRecordControl_Complete()
        {
            HideStudentActivityRecordControl();
        }

        private void HideStudentActivityRecordControl()
        {
            // Removes the control from the container, detaches the Complete handler and clears the
            // field, so the next viewing creates and adds a new one.
            if (_activityRecordControl != null)
            {
                App.ViewContainer().Remove(_activityRecordControl);
                _activityRecordControl.Complete -= _activityRecordControl_Complete;
                _activityRecordControl = null; 
            }
        }

        private void OnJoinClass(object sender, RoutedEventArgs e)
        {
           bool ok =  Pages.Common.JoinClassWindow.Show();
            // The class list is refreshed only when the join dialog returns true.
            if (ok)
            {
                RefreshClassList();
            }
        }
    }
}
