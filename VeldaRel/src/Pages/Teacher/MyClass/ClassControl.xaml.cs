/*
 * Implements the teacher's "my class" page in three steps: a paged class list, the details of the
 * selected class, and a paged course list for that class. Each load builds a business command,
 * hooks a NotifyResult handler and hands the command to BusinessCommandManager; the handler then
 * updates a view model and calls ShowLoadStateLayout for its step. Picking a class stores its id
 * in _classId, resets the details, the course list and the query, and starts the delay timer. The
 * timer tick fetches the details, and the details result starts the first course-list load. The
 * course list can be filtered by date, keyword and a query dialog, and its items can be deleted in
 * bulk, opened, played or switched between allowed and not allowed to watch. Child views are
 * created on demand and dropped again when they raise Complete or Goback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.ClassTest;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Pages;
using VeldaRel.Pages.Query;
using VeldaRel.VideoImport;
using VeldaRel.Bridger;

namespace VeldaRel.Pages.Teacher.MyClass
{
    /// <summary>
    /// ClassControl.xaml 的交互逻辑
    /// </summary>
    public partial class ClassControl : UserControl
    {
        /// <summary>
        /// Guards Config so the first class-list load runs only once, however often the page is
        /// configured.
        /// </summary>
        bool _inited = false;
        /// <summary>
        /// Written by PrepareLoadClassCourseInfos before the delay timer starts, and read when the
        /// tick fires, so the tick always uses the most recent selection. It is also what
        /// ClassDetails_NotifyResult compares against to drop late responses.
        /// </summary>
        int _classId;// 班级编号

        // 流程界面
        ClassMembersControl _classMembersControl = null;// 查看班级成员列表

        /// <summary>
        /// Player for non-video courses. It is created on demand in ShowPlayerViewer, and
        /// RemovePlayer sets it back to null when the player finishes, continues or goes back.
        /// </summary>
        PlayerViewer _playerViewer = null;
        /// <summary>
        /// Player used only for courses whose content type is Video. It is cleared in its own
        /// Goback handler.
        /// </summary>
        BaiduVideoPlayerViewer _baiduVideoPlayerViewer = null;

        TeacherTestActivityControl _teacherTestActivityControl = null;// 开始班级检测

        SendNoticeViewer _sendNoticeViewer = null;// 发公告

        CourseDetailsControl _courseDetailsControl = null;// 课件详情

        /// <summary>
        /// Stays null until ResetQueryKeyword runs on a class click, so every course-list load that
        /// reads _query.GradeId needs a class to have been picked first.
        /// </summary>
        ClassCourseQuery _query;// 查询条件
        /// <summary>
        /// Already trimmed when set by ToSearch. It is cleared to an empty string whenever another
        /// class is picked.
        /// </summary>
        string _keyword;// 关键字

        // 不同步骤加载状态，0班级列表，1班级详情，2课件列表

        private readonly ClassListViewModel _classListViewModel = new ClassListViewModel();
        /// <summary>
        /// Bound to ClassDetailGrid. Its ClassId, ClassType and ClassName feed the delete, play,
        /// allow-watch, notice and class-test requests.
        /// </summary>
        private readonly ClassDetailsViewModel _detailsViewModel = new ClassDetailsViewModel();
        /// <summary>
        /// One instance serves both the edit bar and the course viewer, so Reset and AddCourseList
        /// change what both of them show.
        /// </summary>
        private readonly ClassCourseListViewModel _courseListViewModel = new ClassCourseListViewModel();

        /// <summary>
        /// Sits between a click on a class and the details request, so the request goes out from
        /// the tick rather than straight from the click.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);// 延时器

        public ClassControl()
        {
            // InitializeComponent must come first; the named elements used just below do not exist
            // until it has run.
            InitializeComponent();

            ClassDetailGrid.DataContext = _detailsViewModel;
            ClassListIncrementalViewer.DataContext = _classListViewModel;
            ClassCourseNewEditBar.DataContext = _courseListViewModel;
            CourseIncrementalViewer.DataContext = _courseListViewModel;

            // Subscribed once here. Every later call to PrepareLoadClassCourseInfos only restarts
            // the same timer.
            _delayTimer.TimerTick += _delayTimer_TimerTick;// 一次性事件
        }

        public void Config()
        {
            if (_inited)
            {
                return; ;
            }

            // Puts the class-list step into its loading layout before the request is sent, which
            // hides both the list and the detail grid.
            ShowLoadStateLayout(0, LoadState.Loading);
            // 班级列表
            LoadFirstClassList();

            // The flag is set after the request has been started, not after it finishes, so a
            // failed first load is not retried by calling Config again.
            _inited = true;
        }

        bool _delayTimer_TimerTick()
        {
            // _classId starts at 0, so this test passes for any id that is not negative.
            if (_classId > -1)
            {
                // The details come from here and not from the click handler, so the request runs
                // only once the timer has fired.
                LoadDetailInfos(_classId);
            }

            // Returns true after every tick, whether or not a load was started.
            return true;
        }

        private void ClassList_OnClickItemChanged(ListBoxItem sender)
        {
            // The list item's Content is expected to be a ClassItemInfos. A direct cast throws on
            // any other type, and a null Content falls through to the check below.
            ClassItemInfos info = (ClassItemInfos)sender.Content;
            if (info == null)
            {
                return;
            }

            // The detail area is shown at once, so the loading layout set next is visible while
            // the timer waits.
            ShowDetailGrid(true);

            ShowLoadStateLayout(1, LoadState.Loading);
            _detailsViewModel.Reset();
            // ClassType is copied early because the course-list handler passes it to AddCourseList
            // for every page it loads.
            _detailsViewModel.ClassType = info.ClassType;
            _detailsViewModel.Editable = info.Editable;
            // Class tests are offered only for classes of type Normal; public and other class
            // types get CanActivity false.
            _detailsViewModel.CanActivity = info.ClassType == ClassTypeCode.Normal;

            // Resetting the course list and the query before the new class loads keeps items and
            // filters from the previous class out of the first course-list request.
            _courseListViewModel.Reset();// 课件列表
            ResetQueryKeyword();// 条件查询

            // Ends the click handling. From here the chain continues through the timer tick,
            // LoadDetailInfos, the details handler and then the first course-list load.
            PrepareLoadClassCourseInfos(info.Id);
        }

        #region 班级列表

        private void IncrementalViewer_OnLoadActionHandle(VeldaRel.IncrementalViewer.LoadAction loadaction)
        {
            // Maps the viewer's pull actions to requests. Refresh reloads from page 1; Increase
            // asks for the next page. Any other action does nothing.
            switch (loadaction)
            {
                case VeldaRel.IncrementalViewer.LoadAction.Refresh:
                    RefreshClassList();
                    break;
                case VeldaRel.IncrementalViewer.LoadAction.Increase:
                    IncreaseClassList();
                    break;
            }
        }

        private void RefreshClassList()
        {
            // Hides the details while the class list is replaced, because the selected class may
            // not be in the new page.
            ShowDetailGrid(false);
            PostNewClassListCommand(HandleType.Refresh, 1, _classListViewModel.OnePageSize);
        }

        private void IncreaseClassList()
        {
            // Asks for the page after the last one loaded. For example, with PageIndex at 2 this
            // requests page 3 with the same page size.
            PostNewClassListCommand(HandleType.IncreaseLoad, _classListViewModel.PageIndex + 1, _classListViewModel.OnePageSize);
        }

        /// <summary>
        /// 强制刷新班级列表
        /// </summary>
        private void LoadFirstClassList()
        {
            // Clears the viewer's own refresh and increase state before a first load, so the
            // paging restarts from page 1.
            ClassListIncrementalViewer.Reset();
            SetDetailGridVisible(false);

            PostNewClassListCommand(HandleType.FirstLoad, 1, _classListViewModel.OnePageSize);
        }

        private void PostNewClassListCommand(HandleType type, int pageIndex, int pageSize)
        {
            // The teacher id comes from the logged-in user's settings at the time of the call.
            // Every list request is scoped to that account.
            CommandOfClassListOfMyClassInTeacher cmd = new CommandOfClassListOfMyClassInTeacher
            {
                HandleType = type,
                DeliveryParam = new VeldaRel.Business.Params.TeacherClassParams
                {
                    TeacherId = App.UserConfigInfos().Id,
                    PageIndex = pageIndex,
                    PageSize = pageSize
                }
            };

            // The handler is attached before Start, so a result that arrives right away is not
            // missed.
            cmd.NotifyResult += ClassList_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void ClassList_NotifyResult(Command cmd)
        {
            // The viewer is told the outcome first, on success or failure, so its pull indicator
            // always stops.
            ClassListIncrementalViewer.Notify(cmd.LoadResult);

            // A failure shows the failed layout only on a first load. A failed refresh or increase
            // keeps the items already shown and just shows a toast.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The model is cast straight to a paged list of ClassListModel, so a success
                // result with another model type throws here.
                IList<ClassListModel> items = ((VeldaRel.Util.Paged.PagedList<ClassListModel>)cmd.Model).Items;

                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0, LoadState.Success);

                        // On a first load the list is cleared before the empty check, so an empty
                        // result leaves the list empty rather than keeping old entries.
                        _classListViewModel.Reset();

                        if ((items == null) || (items.Count == 0))
                        {
                            // Shows the message and returns; the success layout has already been
                            // set, so the list area stays visible and empty.
                            ToastMessage("暂无班级列表");
                            return;
                        }

                        // TrialDays from the user settings goes along with every page added, for
                        // each of the three load types.
                        _classListViewModel.AddClassList(items, App.UserConfigInfos().TrialDays);

                        break;
                    case HandleType.Refresh:
                        // A refresh swaps the whole list for page 1. Increase, below, appends
                        // without clearing.
                        _classListViewModel.Reset();
                        _classListViewModel.AddClassList(items, App.UserConfigInfos().TrialDays);
                        break;
                    case HandleType.IncreaseLoad:
                        _classListViewModel.AddClassList(items, App.UserConfigInfos().TrialDays);
                        break;
                }

            }
        }
        #endregion

        #region 班级详情
        private void PrepareLoadClassCourseInfos(int classId)
        {
            // The id is stored before the timer starts, so a second click during the delay
            // overwrites it and the tick loads only the later class.
            _classId = classId;
            _delayTimer.Start();
        }

        /// <summary>
        /// Only wraps the command call. TryLoadDetails also calls it directly, without the delay
        /// timer.
        /// </summary>
        private void LoadDetailInfos(int classId)
        {
            // 加载班级详情
            PostNewClassDetailsCommand(classId);
        }

        /// <summary>
        /// 加载班级详情
        /// </summary>
        private void PostNewClassDetailsCommand(int classId)
        {
            // The class id and teacher id travel in UriParam. The handler reads that same object
            // back to tell which class a response belongs to.
            CommandOfClassDetailsIsDetailsOfMyClassInTeacher cmd = new CommandOfClassDetailsIsDetailsOfMyClassInTeacher
            {
                UriParam = new VeldaRel.Business.Params.ClassDetailOfTeacherParam
                {
                    ClassId = classId,
                    TeacherId = App.UserConfigInfos().Id
                }
            };
            cmd.NotifyResult += ClassDetails_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void ClassDetails_NotifyResult(Command cmd)
        {
            // A failure leaves the course-list step untouched, because the course list is loaded
            // only after the details succeed.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(1, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Details for a class other than the one last selected are ignored.
                if (((VeldaRel.Business.Params.ClassDetailOfTeacherParam)cmd.UriParam).ClassId != _classId)
                {
                    return;
                }

                // The success layout is shown only after the stale-response check, so a late reply
                // for an earlier class leaves the loading layout in place.
                ShowLoadStateLayout(1, LoadState.Success);

                // The model is cast directly, so a success result of any other type throws before
                // any field is copied.
                ClassDetailOfTeacherModel model = (ClassDetailOfTeacherModel)cmd.Model;
                _detailsViewModel.ClassId = model.Id;
                _detailsViewModel.ClassName = model.Name;
                _detailsViewModel.StudentCount = model.PersonCount;
                _detailsViewModel.CourseCount = model.TeacherCourseCount;
                // Formatted as a four-digit year, then a two-digit month and day, joined by
                // hyphens.
                _detailsViewModel.StartDate = model.CreateTime.ToString("yyyy-MM-dd");
                // SubjectList, SchoolStageId and GradeId are kept so that OnClassTest can pass
                // them on to the class-test view.
                _detailsViewModel.SubjectList = model.SubjectList;
                _detailsViewModel.SchoolStageId = model.SchoolStageId;
                _detailsViewModel.GradeId = model.GradeId;

                // The date filter goes back to its default before the first course-list load, so
                // that load does not reuse a range picked for another class.
                DateFilter.Reset();
                // The course list follows the class whose details just arrived; the check above
                // has made sure that is still the selected class in _classId.
                FirstLoadClassCourseList();
            }
        }
        #endregion

        # region 班级课件列表
        /// <summary>
        /// 加载班级课件列表
        /// </summary>
        private void PostNewLoadClassCourseListCommand(HandleType type, int classId, int pageIndex, int pageSize, DateTime? startTime, DateTime? endTime, int gradeId, int subjectId, string keyword, int courseTypes)
        {
            // Sorting is fixed here: descending on the SiteConst.ModifyTimeOrderBy key. Filters,
            // paging and class come from the caller.
            CommandOfLoadClassCourseListOfTeacher cmd = new CommandOfLoadClassCourseListOfTeacher
            {
                HandleType = type,
                DeliveryParam = new VeldaRel.Business.Params.ClassCourseOfTeacherParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    ClassId = classId,
                    TeacherId = App.UserConfigInfos().Id,
                    StartTime = startTime,
                    EndTime = endTime,
                    OrderAsc = false,
                    OrderBy = SiteConst.ModifyTimeOrderBy,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    KeyWord = keyword,
                    CourseTypes = courseTypes
                }
            };

            // Every load type shares this handler. The command's HandleType tells it whether to
            // replace or append.
            cmd.NotifyResult += LoadClassCourseList_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void LoadClassCourseList_NotifyResult(Command cmd)
        {
            // As with the class list, the viewer is told first, so its busy state always ends.
            CourseIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    // Only a failed first load swaps the course list for the failed layout. Paging
                    // and refresh failures keep the current items.
                    ShowLoadStateLayout(2, LoadState.Failed);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Cast straight to a paged list of ClassCourseListOfTeacherModel, so a success
                // result with another model type throws here.
                IList<ClassCourseListOfTeacherModel> models = ((VeldaRel.Util.Paged.PagedList<ClassCourseListOfTeacherModel>)cmd.Model).Items;

                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(2, LoadState.Success);
                        _courseListViewModel.Reset();
                        // An empty first page clears the list, shows a toast and returns with the
                        // success layout showing an empty list.
                        if ((models == null) || (models.Count == 0))
                        {
                            ToastMessage("暂无课件列表.");
                            return;
                        }

                        // Each page is added with the class type current at the time the response
                        // arrives, taken from the details view model.
                        _courseListViewModel.AddCourseList(models, _detailsViewModel.ClassType);

                        break;
                    case HandleType.Refresh:
                        _courseListViewModel.Reset();

                        _courseListViewModel.AddCourseList(models, _detailsViewModel.ClassType);
                        break;
                    case HandleType.IncreaseLoad:
                        _courseListViewModel.AddCourseList(models, _detailsViewModel.ClassType);
                        break;
                }
            }
        }

        private void PrepareLoadClassCoursesList(HandleType type, int classId, int pageIndex, int pageSize, int gradeId, int subjectId, string keyword, int courseTypes)
        {
            // When the filter covers all dates, both ends of the range are sent as null. Otherwise
            // the filter's start and end times are sent.
            if (DateFilter.IsAllDate)
            {
                PostNewLoadClassCourseListCommand(type, classId, pageIndex, pageSize, null, null, gradeId, subjectId, keyword, courseTypes);
            }
            else
            {
                PostNewLoadClassCourseListCommand(type, classId, pageIndex, pageSize,
                    DateFilter.StartDateTime, DateFilter.EndDateTime, gradeId, subjectId, keyword, courseTypes);
            }
        }

        private void CourseIncrementalViewer_OnLoadActionHandle(VeldaRel.IncrementalViewer.LoadAction loadaction)
        {
            // Same mapping as the class list: Refresh reloads page 1 for the current filters, and
            // Increase loads the next page.
            switch (loadaction)
            {
                case VeldaRel.IncrementalViewer.LoadAction.Refresh:
                    RefreshClassCourseList();
                    break;
                case VeldaRel.IncrementalViewer.LoadAction.Increase:
                    IncreaseClassCourseList();
                    break;
            }
        }

        /// <summary>
        /// 强制刷新课件列表
        /// </summary>
        private void FirstLoadClassCourseList()
        {
            // Shows the loading layout and resets the viewer's paging before asking for page 1.
            ShowLoadStateLayout(2, LoadState.Loading);
            CourseIncrementalViewer.Reset();

            // Reads _query, so it throws if no class has been clicked yet. The course type comes
            // from the query's DradarelType through FunConst.DradarelCourseTypeToEnum.
            PrepareLoadClassCoursesList(HandleType.FirstLoad, _classId, 1, _courseListViewModel.OnePageSize
                , _query.GradeId, _query.SubjectId, _keyword, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        private void IncreaseClassCourseList()
        {
            // Uses the same filters as the first load, so appended pages stay in line with the
            // query already on screen. For example, PageIndex 1 requests page 2.
            PrepareLoadClassCoursesList(HandleType.IncreaseLoad, _classId, _courseListViewModel.PageIndex + 1, _courseListViewModel.OnePageSize
                , _query.GradeId, _query.SubjectId, _keyword, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        private void RefreshClassCourseList()
        {
            // A refresh keeps the current filters and keyword and replaces the list with page 1.
            PrepareLoadClassCoursesList(HandleType.Refresh, _classId, 1, _courseListViewModel.OnePageSize
                , _query.GradeId, _query.SubjectId, _keyword, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        /// <summary>
        /// 进入编辑状态
        /// </summary>
        private void ClassCourse_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            // While the bar is Editing, pull-to-refresh and load-more are off on both lists, so
            // the items being picked for deletion cannot be replaced under the user.
            if (state == NewEditBar.ToolbarState.Editing)
            {
                EnableRefreshIncrease(false);
            }
            else
            {
                EnableRefreshIncrease(true);
            }
        }

        private void ClassCourseNewEditBar_OnEdit()
        {
            // Switches the list to multi-select before clearing the selection, so the edit starts
            // with nothing marked.
            ChangeCourseListBoxSelectionMode(true);
            ResetClassCourseSelected();
        }

        private void ClassCourseNewEditBar_OnDelete()
        {
            // The dialog is owned by the main window. Any answer other than Yes puts the list back
            // into single-select without sending a request.
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的课件都会被删除。\n确定要删除吗？", "提示",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                PostDeleteCourseCommand();
            }
            else
            {
                ChangeCourseListBoxSelectionMode(false);
            }
        }

        private void PostDeleteCourseCommand()
        {
            // Reads the selection straight from the list box, so only the items the user has
            // marked are sent.
            var list = CourseIncrementalViewer.IncreaseListBox.SelectedItems;

            if ((list == null) || (list.Count == 0))
            {
                return;
            }

            // Each selected item is cast to ClassCourseInfos and its Id is taken, so the order of
            // the ids follows the list box's selection order.
            List<int> courseIds = list.Cast<object>().Select(t => t as ClassCourseInfos).Select(item => item.Id).ToList();

            CommandOfDeleteCourse cmd = new CommandOfDeleteCourse
            {
                DeliveryParam = new VeldaRel.Business.Params.DeleteClassCourseParams
                {
                    ClassId = _detailsViewModel.ClassId,
                    CourseIdList = courseIds,
                    AccountId = App.UserConfigInfos().Id
                }
            };
            cmd.NotifyResult += DeleteCourse_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void DeleteCourse_NotifyResult(Command cmd)
        {
            // On success the list is reloaded from page 1 so the deleted courses disappear.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                RefreshClassCourseList();
            }

            // The list goes back to single-select whether the delete worked or not.
            ChangeCourseListBoxSelectionMode(false);
        }

        private void ClassCourseNewEditBar_OnFinish()
        {
            ChangeCourseListBoxSelectionMode(false);
        }

        private void ResetClassCourseSelected()
        {
            // -1 clears the selection in the list box.
            CourseIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        private void ChangeCourseListBoxSelectionMode(bool multi)
        {
            CourseIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        /// <summary>
        /// 查看课件详情
        /// </summary>
        private void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // Opening course details is blocked unless the edit bar is Normal, so taps made while
            // picking items for deletion only select them.
            if (ClassCourseNewEditBar.State != NewEditBar.ToolbarState.Normal)
            {
                return;
            }

            ClassCourseInfos info = (ClassCourseInfos)sender.Content;
            if (info == null)
            {
                return;
            }

            ShowCourseDetailsControl();
            // The details view gets the class id, the course id, the class type and the course's
            // content type. The last one decides, when the course is played, which player
            // OnPlayCourse opens.
            _courseDetailsControl.Config(_detailsViewModel.ClassId, info.Id, _detailsViewModel.ClassType, info.CourseContentType);
        }

        private void CourseIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The count shown on the edit bar is kept in step with the selection only while
            // editing.
            if (ClassCourseNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                ClassCourseNewEditBar.WillDeleteCount = CourseIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }
        #endregion

        #region 班级成员列表
        protected virtual void OnWatchClassMembers(int classId)
        {
            // The view is created and added only if it is not already open. Config runs every
            // time, with the class id passed in.
            ShowClassMembersControl();
            _classMembersControl.Config(classId);
        }

        private void ShowClassMembersControl()
        {
            if (_classMembersControl == null)
            {
                _classMembersControl = new ClassMembersControl();
                _classMembersControl.Complete += new CompleteEventHandle(_classMembersControl_Complete);
                // Added to the application's shared view container, so it is shown outside this
                // control's own layout.
                App.ViewContainer().Add(_classMembersControl);
            }
        }

        private void HideClassMembersControl()
        {
            if (_classMembersControl != null)
            {
                App.ViewContainer().Remove(_classMembersControl);
                // Removing the handler uses a new delegate over the same method, which takes off
                // the one attached in ShowClassMembersControl.
                _classMembersControl.Complete -= new CompleteEventHandle(_classMembersControl_Complete);
                // Setting the field to null makes the next ShowClassMembersControl build a fresh
                // view.
                _classMembersControl = null;
            }
        }

        void _classMembersControl_Complete()
        {
            HideClassMembersControl();
        }
        #endregion

        #region 播放课件
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            // Video content opens the Baidu player. Every other content type uses PlayerViewer,
            // set up as not preview, with no questions, and with the related-course flag taken
            // from the info.
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(DradarelClientType.Teacher, info);
            }
            else
            {
                ShowPlayerViewer(false, false, info.IsRelatedCourse);
                _playerViewer.OpenCourse(DradarelClientType.Teacher, info);
            }
        }

        /// <summary>
        /// Only the first call creates and registers the viewer. SetPlayerMode runs on every call,
        /// so a reused viewer still gets the new mode.
        /// </summary>
        private void ShowPlayerViewer(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            if (_playerViewer == null)
            {
                _playerViewer = new PlayerViewer();
                _playerViewer.FinishRecord += new FinishRecordEventHandle(PlayerViewer_OnFinishRecord);
                _playerViewer.ContinueRecord += new ContinueRecordEventHandle(PlayerViewer_OnContinueRecord);
                _playerViewer.Goback += new GobackEventHandle(PlayerViewer_OnGoback);
                App.ViewContainer().Add(_playerViewer);
            }
            _playerViewer.SetPlayerMode(isPreview, canHasQuestion, isRelevantCourse);
        }

        /// <summary>
        /// Finishing, continuing or going back all close the player in the same way. Their
        /// arguments are not used here.
        /// </summary>
        void PlayerViewer_OnFinishRecord()
        {
            RemovePlayer();
        }

        void PlayerViewer_OnContinueRecord(int time)
        {
            RemovePlayer();
        }

        void PlayerViewer_OnGoback(int courseId, bool isWacthLog)
        {
            RemovePlayer();
        }

        private void RemovePlayer()
        {
            // The null check makes a second call harmless. The fields are cleared after the
            // handlers are taken off.
            if (_playerViewer != null)
            {
                App.ViewContainer().Remove(_playerViewer);
                _playerViewer.FinishRecord -= new FinishRecordEventHandle(PlayerViewer_OnFinishRecord);
                _playerViewer.ContinueRecord -= new ContinueRecordEventHandle(PlayerViewer_OnContinueRecord);
                _playerViewer.Goback -= new GobackEventHandle(PlayerViewer_OnGoback);
                _playerViewer = null;
            }
        }

        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = new BaiduVideoPlayerViewer();
                _baiduVideoPlayerViewer.Goback += new GobackEventHandle(_baiduVideoPlayerViewer_Goback);
                App.ViewContainer().Add(_baiduVideoPlayerViewer);
            }
        }

        private void _baiduVideoPlayerViewer_Goback(int courseId, bool isWacthLog)
        {
            // The handler detaches itself first, then the view leaves the container and the field
            // is cleared, so the next video play builds a new player.
            _baiduVideoPlayerViewer.Goback -= new GobackEventHandle(_baiduVideoPlayerViewer_Goback);
            App.ViewContainer().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Marking the stylus press handled stops it from bubbling further up, so the enclosing
            // list item does not react to a press on the play button.
            e.Handled = true;
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the course item. The direct cast throws if the Tag is not a
            // ClassCourseInfos, and a null Tag returns below.
            ClassCourseInfos info = (ClassCourseInfos)(sender as Button).Tag;
            if (info == null)
            {
                return;
            }

            // Plays straight from the list as a Resource with no Course object and an empty Guid.
            // It is never marked as a related course, and NeedWatchLog is set to true.
            CoursePlayInfo courseInfo = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = info.CourseContentType,
                Name = info.Name,
                Course = null,
                ClassId = _detailsViewModel.ClassId,
                CourseId = info.Id,
                Guid = string.Empty,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = true
            };

            OnPlayCourse(courseInfo);
        }
        #endregion

        private void ClassMembersButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Public classes have no member list to open, so the button does nothing for them.
            if (_detailsViewModel.ClassType == ClassTypeCode.Public)
            {
                return;
            }

            OnWatchClassMembers(_detailsViewModel.ClassId);
        }

        private void DateFilter_OnDateSelectionChanged()
        {
            // The edit bar is reset before the reload, so a date change always ends any deletion
            // in progress.
            ClassCourseNewEditBar.Reset();// 复位课件编辑状态
            FirstLoadClassCourseList();
        }

        #region UI
        private void EnableRefreshIncrease(bool enable)
        {
            // Turns pull-to-refresh and load-more on or off for both lists together.
            ClassListIncrementalViewer.CanRefresh = enable;
            ClassListIncrementalViewer.CanIncrease = enable;

            CourseIncrementalViewer.CanRefresh = enable;
            CourseIncrementalViewer.CanIncrease = enable;
        }

        private void SetDetailGridVisible(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        private void ShowClassListGrid(bool visible)
        {
            ClassListIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When loading is left out, only visibility changes and the waiting control keeps its last
        /// loading or failed state.
        /// </summary>
        private void ShowClassListWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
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

        private void ShowClassDetailsWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                ClassDetailsLoadWaiting.SetLayoutState(loading.Value);
            }
            ClassDetailsLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCourseListGrid(bool visible)
        {
            CoursesListGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCourseListWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                CourseListLoadWaiting.SetLayoutState(loading.Value);
            }
            CourseListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 is the class list, step 1 the class details, and every other value, 2 as used
        /// here, the course list. Loading and Failed hide the content and show the waiting control,
        /// with true for loading and false for failed; Success does the reverse.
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
                        // Loading or failing the class list also hides the detail area, because no
                        // class can be selected in either state.
                        ShowDetailGrid(false);
                        break;

                    case LoadState.Failed:
                        ShowClassListGrid(false);
                        ShowClassListWaiting(true, false);
                        ShowDetailGrid(false);
                        break;

                    case LoadState.Success:
                        ShowClassListGrid(true);
                        ShowClassListWaiting(false);
                        break;
                }
            }
            else if (step == 1)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowClassDetailGrid(false);
                        ShowClassDetailsWaiting(true, true);
                        break;

                    case LoadState.Failed:
                        ShowClassDetailGrid(false);
                        ShowClassDetailsWaiting(true, false);
                        break;

                    case LoadState.Success:
                        ShowClassDetailGrid(true);
                        ShowClassDetailsWaiting(false);
                        break;
                }
            }
            else
            {
                // The course-list branch always re-enables the list grid first, undoing the
                // disabling done while an allow-watch request is pending.
                CoursesListGrid.IsEnabled = true;
                switch (state)
                {
                    case LoadState.Loading:
                        ShowCourseListGrid(false);
                        ShowCourseListWaiting(true, true);
                        break;

                    case LoadState.Failed:
                        ShowCourseListGrid(false);
                        ShowCourseListWaiting(true, false);
                        break;

                    case LoadState.Success:
                        ShowCourseListGrid(true);
                        ShowCourseListWaiting(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Each Try method re-runs one step's load from its start. TryLoadDetails uses the stored
        /// _classId directly and skips the delay timer.
        /// </summary>
        private void TryLoadClassList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            LoadFirstClassList();
        }

        private void TryLoadDetails()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            LoadDetailInfos(_classId);
        }

        private void TryLoadCourseList()
        {
            FirstLoadClassCourseList();
        }
        #endregion

        #region 班级检测
        private void OnClassTest(object sender, RoutedEventArgs e)
        {
            // Passes the details of the class currently shown, so it relies on a class's details
            // having loaded.
            OnStartClassTest(_detailsViewModel.ClassId, _detailsViewModel.ClassName, _detailsViewModel.SubjectList, _detailsViewModel.SchoolStageId, _detailsViewModel.GradeId);
        }

        protected virtual void OnStartClassTest(int classId, string className, IList<SubjectInfoModel> subjectList, int stageId, int gradeId)
        {
            // The test view is created once and reused until it completes, but Config runs again
            // with the current class on each call.
            ShowTeacherTestActivityControl();
            _teacherTestActivityControl.Config(classId, className, subjectList, stageId, gradeId);
        }

        private void ShowTeacherTestActivityControl()
        {
            if (_teacherTestActivityControl == null)
            {
                _teacherTestActivityControl = new TeacherTestActivityControl();
                _teacherTestActivityControl.Complete += new CompleteEventHandle(_teacherTestActivityControl_Complete);
                App.ViewContainer().Add(_teacherTestActivityControl);
            }
        }

        private void HideTeacherTestActivityControl()
        {
            if (_teacherTestActivityControl != null)
            {
                App.ViewContainer().Remove(_teacherTestActivityControl);
                _teacherTestActivityControl.Complete -= new CompleteEventHandle(_teacherTestActivityControl_Complete);
                _teacherTestActivityControl = null;
            }
        }

        void _teacherTestActivityControl_Complete()
        {
            HideTeacherTestActivityControl();
        }
        #endregion

        #region 发公告
        protected virtual void OnSendNotice(int classId, string className, int teacherId, int subjectId, string guid)
        {
            ShowSendNoticeViewer();
            // The final false is passed as is to SendNoticeViewer.Show.
            _sendNoticeViewer.Show(classId, className, teacherId, subjectId, guid, false);
        }

        private void ShowSendNoticeViewer()
        {
            if (_sendNoticeViewer == null)
            {
                _sendNoticeViewer = new SendNoticeViewer();
                _sendNoticeViewer.Complete += new CompleteEventHandle(_sendNoticeViewer_Complete);
                App.ViewContainer().Add(_sendNoticeViewer);
            }
        }

        private void HideSendNoticeViewer()
        {
            if (_sendNoticeViewer != null)
            {
                App.ViewContainer().Remove(_sendNoticeViewer);
                _sendNoticeViewer.Complete -= new CompleteEventHandle(_sendNoticeViewer_Complete);
                _sendNoticeViewer = null;
            }
        }

        void _sendNoticeViewer_Complete()
        {
            HideSendNoticeViewer();
        }

        private void OnSendNotice(object sender, RoutedEventArgs e)
        {
            // Sends subject id 0 and an empty guid along with the current class and the logged-in
            // teacher's id.
            OnSendNotice(_detailsViewModel.ClassId, _detailsViewModel.ClassName, App.UserConfigInfos().Id, 0, string.Empty);
        }
        #endregion

        #region 开放查看(权限)
        private void OnSetAllowWatch(object sender, RoutedEventArgs e)
        {
            // The Tag is read with "as", so a missing or other-type Tag returns quietly instead of
            // throwing.
            ClassCourseInfos info = (sender as Button).Tag as ClassCourseInfos;
            if (info == null)
            {
                return;
            }

            // Sends the opposite of the current flag. For example, a course with AllowWatch true
            // asks the server to set it to not allowed.
            PostUpdateClassCourseIsWatchCommand(info.Id, !info.AllowWatch);
        }

        private void PostUpdateClassCourseIsWatchCommand(int courseId, bool allowWatch)
        {
            // Called without a loading value, so only the visibility of the details waiting
            // control changes. The course grid is disabled until the reply comes back.
            ShowClassDetailsWaiting(true);
            CoursesListGrid.IsEnabled = false;
            CommandOfUpdateClassCourseIsWatch cmd = new CommandOfUpdateClassCourseIsWatch
            {
                UriParam = new VeldaRel.Business.Params.AllowStudentWatchParams
                {
                    ClassId = _detailsViewModel.ClassId,
                    CourseId = courseId,
                    AllowWatch = Convert.ToInt32(allowWatch)
                }
            };
            cmd.NotifyResult += UpdateClassCourseIsWatch_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        void UpdateClassCourseIsWatch_NotifyResult(Command cmd)
        {
            // The waiting control is hidden and the grid re-enabled before the result is checked,
            // so the page is usable again after success or failure.
            ShowClassDetailsWaiting(false);
            CoursesListGrid.IsEnabled = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The reply's own UriParam tells which course changed, so the right row is updated
                // even if others were toggled meanwhile.
                VeldaRel.Business.Params.AllowStudentWatchParams param = cmd.UriParam as VeldaRel.Business.Params.AllowStudentWatchParams;
                if (param == null)
                {
                    return;
                }

                var appendItems = _courseListViewModel.Items;
                // Updates only the first loaded item with that id. If the course is not among the
                // loaded pages, nothing changes.
                foreach (var item in appendItems)
                {
                    if (param.CourseId == item.Id)
                    {
                        // Convert.ToBoolean turns any non-zero value into true. The 1 or 0 sent in
                        // the request therefore comes back as the flag that was asked for.
                        item.AllowWatch = Convert.ToBoolean(param.AllowWatch);
                        break;
                    }
                }
            }
        }
        #endregion

        #region 课件详情
        private void ShowCourseDetailsControl()
        {
            // Unlike the other child views, course details are hosted in this control's own
            // content control, not in the shared view container.
            if (_courseDetailsControl == null)
            {
                _courseDetailsControl = new CourseDetailsControl();
                _courseDetailsControl.PlayCourse += new VeldaRel.Pages.RecordPlay.PlayCourseEventHandle(CourseDetailsControl_OnPlayCourse);
                _courseDetailsControl.Complete += new CompleteEventHandle(_courseDetailsControl_Complete);
                CourseDetailsContentControl.Content = _courseDetailsControl;
            }
            // Shown on every call, so a view that is already there is simply reused for the next
            // course.
            CourseDetailsContentControl.Visibility = Visibility.Visible;
        }

        void CourseDetailsControl_OnPlayCourse(CoursePlayInfo info)
        {
            // Play requests from the details view take the same route as the list's play button,
            // including the choice of player.
            OnPlayCourse(info);
        }

        private void _courseDetailsControl_Complete()
        {
            HideCourseDetailsControl();
        }

        private void HideCourseDetailsControl()
        {
            if (_courseDetailsControl != null)
            {
                // Both handlers come off before the content is cleared, so the dropped view can no
                // longer call into this page.
                _courseDetailsControl.PlayCourse -= new VeldaRel.Pages.RecordPlay.PlayCourseEventHandle(CourseDetailsControl_OnPlayCourse);
                _courseDetailsControl.Complete -= new CompleteEventHandle(_courseDetailsControl_Complete);
                CourseDetailsContentControl.Content = null;
                _courseDetailsControl = null;
            }
            // The host is collapsed even when no details view exists.
            CourseDetailsContentControl.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region 条件查询
        private void ResetQueryKeyword()
        {
            // Returns the date filter, the keyword box and the stored keyword to their defaults.
            // It also replaces _query with a new object, so the first course-list load for a new
            // class has no leftover filters.
            DateFilter.Reset();
            KeywordTextBox.Text = String.Empty;
            _keyword = String.Empty;
            _query = new ClassCourseQuery();
        }

        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // The dialog starts with the current grade, subject and course type, and it also gets
            // the selected class id.
            ClassCourseQuery q = ClassCourseQueryWindow.Show(Application.Current.MainWindow, _query.GradeId, _query.SubjectId, (DradarelCourseContentType)_query.DradarelType, _classId);
            // Only a successful dialog replaces the query and reloads. Otherwise the previous
            // query and list stay as they were.
            if (q.Suc)
            {
                _query = q;
                FirstLoadClassCourseList();
            }
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search. Other keys just edit the text.
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            // Spaces at both ends are trimmed before use, so "  math " is sent as "math", and a
            // box holding only spaces searches with an empty keyword.
            _keyword = KeywordTextBox.Text.Trim();

            FirstLoadClassCourseList();
        }
        #endregion

        #region 日志统计
        private void PostAddTeacherWatchLogCommand(int courseId)
        {
            // Records a watch by the current account for the given course.
            CommandOfAddCourseAccountWatch cmd = new CommandOfAddCourseAccountWatch
            {
                UriParam = new VeldaRel.Business.Params.CourseWatchLogParam
                {
                    CourseId = courseId,
                    AccountId = App.UserConfigInfos().Id
                }
            };
            cmd.NotifyResult += AddWatchLog_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        void AddWatchLog_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
            }
        }
        #endregion

        private void OnJoinClass(object sender, RoutedEventArgs e)
        {
            // The class list is refreshed only when the join dialog reports success. The refresh
            // also hides the detail area.
            bool suc = JoinClassWindow.Show();
            if (suc)
            {
                RefreshClassList();
            }
        }
    }
}
