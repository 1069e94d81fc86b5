/*
 * Shows one class's details and its course list for the signed-in teacher, using WPF controls
 * bound to a shared view model. SetClassItemInfos stores the class id and starts a delay timer,
 * whose tick requests the details; a successful details response resets the date filter and loads
 * page 1 of the course list. Later pages and refreshes come from the incremental viewer, and each
 * request's HandleType decides whether the result replaces or extends the list. The edit toolbar
 * switches the list into multi-select for batch deletion and pauses refresh and auto-load
 * meanwhile. Members, players, class tests and notices open as lazily created views in ViewManager
 * and are removed when they signal completion.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.DateFilter;
using VeldaRel.ViewModel.Class;
using VeldaRel.Component.Control;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Component.NewEdit;
using VeldaRel.Component.Waiting;
using VeldaRel.Views.Common.ClassTest.Teacher;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;
using VeldaRel.Views.Student.MyClass;
using VeldaRel.Views.Teacher.MyClass.Class;
using VeldaRel.Views.Common.Query;

#endregion

namespace VeldaRel.Views.Teacher.MyClass.Class
{
    public partial class ClassDetailsControl
    {
        /// <summary>
        /// Started by SetClassItemInfos. Its tick reads _classId when it fires, so the details
        /// request goes out for whichever class was set most recently.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Shared state for the view. DetailsModel holds the class header data, and ListModel holds
        /// the loaded course pages together with the paging values used for the next request.
        /// </summary>
        private readonly ClassDetailsInTeacherViewModel _detailsInTeacherViewModel = new ClassDetailsInTeacherViewModel();

        /// <summary>
        /// Set by SetClassItemInfos. It is used to drop details responses for other classes and is
        /// sent with every course list request.
        /// </summary>
        private int _classId;
        /// <summary>
        /// The last submitted search text. Only ToSearch and ResetQueryKeyword change it; reloads
        /// triggered by date or query changes write it back into KeywordTextBox, which discards any
        /// typed but unsubmitted text.
        /// </summary>
        private string _keyword;
        /// <summary>
        /// Grade, subject and content-type filters. OnQuery replaces the whole object when the
        /// dialog succeeds, and ResetQueryKeyword restores its defaults.
        /// </summary>
        private ClassCourseQuery _query = new ClassCourseQuery();

        /// <summary>
        /// Child views are created on first use through ViewManager and set back to null when
        /// removed, so null means the view is not currently shown.
        /// </summary>
        private ClassMembersControl _classMembersControl;
        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        private TeacherTestActivityControl _teacherTestActivityControl;
        private SendNoticeViewer _sendNoticeViewer;

        #region 初始化

        public ClassDetailsControl()
        {
            InitializeComponent();

            // Only DetailGrid is bound to the view model; the other controls are driven directly
            // from this code.
            DetailGrid.DataContext = _detailsInTeacherViewModel;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// Posts the details request only for ids above -1.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (_classId > -1)
            {
                PostNewClassDetailsCommand(_classId);
            }
            return true;
        }

        #endregion

        #region 班级详细信息

        /// <summary>
        /// Entry point for showing a class. The view model is initialised and all filters are
        /// cleared before the id is stored and the timer started. The detail grid stays hidden
        /// behind the loading indicator until ClassDetails_NotifyResult runs.
        /// </summary>
        public void SetClassItemInfos(ClassItemInfos info)
        {
            _detailsInTeacherViewModel.Init(info);
            ResetQueryKeyword();

            _classId = info.Id;

            _delayTimer.Start();
            ShowDetailLayoutByState(LoadState.Loading);
        }

        /// <summary>
        /// Sends the class id together with the current teacher's id from UserConfigInfos. The
        /// result handler is attached to this command instance only.
        /// </summary>
        private void PostNewClassDetailsCommand(int classId)
        {
            var command = new CommandOfClassDetailsIsDetailsOfMyClassInTeacher
            {
                UriParam = new ClassDetailOfTeacherParam
                {
                    ClassId = classId,
                    TeacherId = UserConfigInfos.Instance().Id
                }
            };
            command.NotifyResult += ClassDetails_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// On failure the waiting control switches to its Repeat state and the error is toasted. On
        /// success the header is filled in and a fresh course list load starts.
        /// </summary>
        private void ClassDetails_NotifyResult(Command cmd)
        {
            // A response for a class other than the one currently set is ignored.
            if (((ClassDetailOfTeacherParam)cmd.UriParam).ClassId != _classId) return;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowDetailLayoutByState(LoadState.Repeat);
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                ShowDetailLayoutByState(LoadState.Complete);

                var detail = (ClassDetailOfTeacherModel)cmd.Model;
                _detailsInTeacherViewModel.DetailsModel.SetClassDetailOfTeacherModel(detail);

                // Resetting the date filter here means the first course page is requested with the
                // filter's default range, because PrepareLoadClassCoursesList reads
                // DateFilter.Info.
                DateFilter.Reset();

                _classId = ((ClassDetailOfTeacherParam)cmd.UriParam).ClassId;
                FirstLoadClassCourseList();
            }
        }


        /// <summary>
        /// Builds the course list request. Results are ordered by modify time, newest first, since
        /// OrderAsc is false. HandleType travels with the command and is read back in
        /// LoadClassCourseList_NotifyResult to choose between replacing and appending.
        /// </summary>
        private void PostNewLoadClassCourseListCommand(HandleType type,
            int classId, int pageIndex, int pageSize,
            DateTime? startTime, DateTime? endTime,
            int gradeId, int subjectId, string keyword, int courseTypes)
        {
            var command = new CommandOfLoadClassCourseListOfTeacher
            {
                HandleType = type,
                DeliveryParam = new ClassCourseOfTeacherParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    ClassId = classId,
                    TeacherId = UserConfigInfos.Instance().Id,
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
            command.NotifyResult += LoadClassCourseList_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        private void LoadClassCourseList_NotifyResult(Command cmd)
        {
            // The viewer is told about every result, success or failure, before any further
            // handling.
            CourseIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load replaces the list with the Repeat state. A failed
                // refresh or increase keeps the items already shown and just toasts the error.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowCourseListLayoutByState(LoadState.Repeat);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var model = _detailsInTeacherViewModel.ListModel;
                var detail = _detailsInTeacherViewModel.DetailsModel;
                // Only the Items of the paged result are used. ClassType from the detail model is
                // passed along with each batch added to the list.
                var list = ((PagedList<ClassCourseListOfTeacherModel>)cmd.Model).Items;

                switch (cmd.HandleType)
                {
                    // A first load clears the list. An empty or null page still shows the list
                    // layout, left empty, and toasts a "no course list" message.
                    case HandleType.FirstLoad:
                        {
                            ShowCourseListLayoutByState(LoadState.Complete);
                            model.Reset();
                            if (list == null || list.Count == 0)
                            {
                                ToastMessage("暂无课件列表.");
                                break;
                            }
                            model.AddCourseList(list, detail.ClassType);
                        }
                        break;
                    // A refresh replaces the whole list with page 1.
                    case HandleType.Refresh:
                        {
                            model.Reset();
                            model.AddCourseList(list, detail.ClassType);
                        }
                        break;
                    // Appends the next page. IncreaseClassCourseList derives that page number from
                    // ListModel.PageIndex.
                    case HandleType.IncreaseLoad:
                        {
                            model.AddCourseList(list, detail.ClassType);
                        }
                        break;
                }

            }
        }

        #endregion

        #region 班级课件

        /// <summary>
        /// Adds the date range that DateFilter holds at the moment of the call, so date changes
        /// take effect on the next request.
        /// </summary>
        private void PrepareLoadClassCoursesList(HandleType type,
            int classId, int pageIndex, int pageSize,
            int gradeId, int subjectId, string keyword, int courseTypes)
        {
            DateFilterInfo dateInfo = DateFilter.Info;
            PostNewLoadClassCourseListCommand(type, classId, pageIndex, pageSize, dateInfo.StartDate, dateInfo.EndDate,
                gradeId, subjectId, keyword, courseTypes);
        }

        /// <summary>
        /// Maps the viewer's pull-to-refresh and scroll-to-end actions to page-1 refresh and
        /// next-page loads.
        /// </summary>
        private void CourseIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshClassCourseList();
                    break;
                case LoadAction.Increase:
                    IncreaseClassCourseList();
                    break;
            }
        }

        /// <summary>
        /// Shows the loading state and resets the viewer, then requests page 1 with OnePageSize,
        /// the current grade, subject and keyword. The stored content type is cast and converted
        /// with FunConst.DradarelCourseTypeToEnum before it is sent.
        /// </summary>
        private void FirstLoadClassCourseList()
        {
            ShowCourseListLayoutByState(LoadState.Loading);
            CourseIncrementalViewer.Reset();
            PrepareLoadClassCoursesList(HandleType.FirstLoad, _classId, 1, _detailsInTeacherViewModel.ListModel.OnePageSize, _query.GradeId, _query.SubjectId, _keyword, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        /// <summary>
        /// Requests the page after ListModel.PageIndex; for example, with PageIndex 2 it asks for
        /// page 3, using the same filters as the first load.
        /// </summary>
        private void IncreaseClassCourseList()
        {
            PrepareLoadClassCoursesList(HandleType.IncreaseLoad, _classId, _detailsInTeacherViewModel.ListModel.PageIndex + 1, _detailsInTeacherViewModel.ListModel.OnePageSize, _query.GradeId, _query.SubjectId, _keyword, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        /// <summary>
        /// Re-requests page 1 with the current filters without showing the loading layout; the
        /// result replaces the list.
        /// </summary>
        private void RefreshClassCourseList()
        {
            PrepareLoadClassCoursesList(HandleType.Refresh, _classId, 1, _detailsInTeacherViewModel.ListModel.OnePageSize, _query.GradeId, _query.SubjectId, _keyword, FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        #endregion

        #region 编辑班级课件

        /// <summary>
        /// 班级课件批量操作状态改变
        ///     状态 编辑|完成
        /// </summary>
        /// <param name="state">编辑|完成</param>
        private void ClassCourse_OnEditStateChanged(ToolbarState state)
        {
            // While editing, refresh and auto-load stay off so that a Refresh result, which resets
            // the list, cannot replace the items being selected for deletion.
            if (state == ToolbarState.Editing)
            {
                //禁用刷新和自动加载
                EnableRefreshIncrease(false);
            }
            else
            {
                //启用刷新和自动加载
                EnableRefreshIncrease(true);
            }
        }

        /// <summary>
        /// 班级课件批量操作编辑
        /// </summary>
        private void ClassCourseNewEditBar_OnEdit()
        {
            // Switching to multi-select and clearing the previous single selection means only
            // items picked during this edit session are counted and deleted.
            ChangeCourseListBoxSelectionMode(true);
            ResetClassCourseSelected();
        }

        /// <summary>
        /// 班级课件批量操作删除
        /// </summary>
        private void ClassCourseNewEditBar_OnDelete()
        {
            // The modal confirmation is owned by the main window. Any answer other than Yes leaves
            // both the selection and the toolbar unchanged.
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的课件都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) !=
                MessageBoxResult.Yes)
            {
                return;
            }
            // The delete command is built synchronously from the current selection, so it must run
            // before the toolbar is reset.
            PostDeleteCourseCommand();
            ClassCourseNewEditBar.Reset();
        }

        private void PostDeleteCourseCommand()
        {
            var selItems = CourseIncrementalViewer.IncreaseListBox.SelectedItems;
            if (selItems == null || selItems.Count == 0) return;

            // Each selected item is read as ClassCourseInfos, and only its Id is sent.
            var cidList = selItems.Cast<object>().Select(t => t as ClassCourseInfos).Select(item => item.Id).ToList();

            // The class id is taken from DetailsModel, and the current user's id is sent as
            // AccountId.
            var command = new CommandOfDeleteCourse
            {
                DeliveryParam = new DeleteClassCourseParams
                {
                    ClassId =
                        _detailsInTeacherViewModel.DetailsModel.ClassId,
                    CourseIdList = cidList,
                    AccountId = UserConfigInfos.Instance().Id
                }
            };
            command.NotifyResult += DeleteCourse_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        private void DeleteCourse_NotifyResult(Command cmd)
        {
            // The list returns to single selection whatever the outcome. On success the list
            // reloads from page 1 so that removed courses disappear.
            ChangeCourseListBoxSelectionMode(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                FirstLoadClassCourseList();
            }
        }

        /// <summary>
        /// 班级课件批量操作完成
        /// </summary>
        private void ClassCourseNewEditBar_OnFinish()
        {
            ChangeCourseListBoxSelectionMode(false);
        }

        #endregion

        #region 编辑-点击事件

        private void ResetClassCourseSelected()
        {
            // An index of -1 clears the current selection.
            CourseIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        private void ChangeCourseListBoxSelectionMode(bool multi)
        {
            CourseIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }




        /// <summary>
        /// While the toolbar is editing, clicks only select items. Otherwise the click raises
        /// ShowCourseDetails with the class id, course id, class type and the item's content type.
        /// </summary>
        private void CourseIncrementalViewer_OnClickItemChanged(System.Windows.Controls.ListBoxItem sender)
        {
            if (ClassCourseNewEditBar.State == ToolbarState.Editing)
                return;

            var item = (ClassCourseInfos)sender.Content;
            if (item == null) return;

            OnShowCourseDetails(new ShowCourseDetailInfo(_classId, item.Id, _detailsInTeacherViewModel.DetailsModel.ClassType,item.CourseContentType));
        }

        private void CourseIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ClassCourseNewEditBar.State == ToolbarState.Editing)
            {
                // Keeps the toolbar's delete count equal to the number of selected items during
                // editing.
                ClassCourseNewEditBar.WillDeleteCount = CourseIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }

        #endregion

        #region 班级成员

        /// <summary>
        /// Creates and subscribes only once; later calls reuse the existing view.
        /// </summary>
        private void ShowClassMembersControl()
        {
            if (_classMembersControl == null)
            {
                _classMembersControl = ViewManager.Instance().Add<ClassMembersControl>();
                _classMembersControl.Complete += _classMembersControl_Complete;
            }
        }

        /// <summary>
        /// Removes the view, unsubscribes and clears the field, so the next show creates a new
        /// instance.
        /// </summary>
        private void HideClassMembersControl()
        {
            if (_classMembersControl != null)
            {
                ViewManager.Instance().Remove(_classMembersControl);
                _classMembersControl.Complete -= _classMembersControl_Complete;
                _classMembersControl = null;
            }
        }

        private void _classMembersControl_Complete()
        {
            HideClassMembersControl();
        }

        #endregion

        #region 班级课件播放

        /// <summary>
        /// Video content opens in the video player; every other content type opens in PlayerViewer,
        /// both as the teacher client type. Each player is created on first use.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(Bridger.Common.DradarelClientType.Teacher, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(Bridger.Common.DradarelClientType.Teacher, info);
            }
        }

        #region 播放器

        private void ShowPlayerViewer()
        {
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.FinishRecord += PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord += PlayerViewer_OnContinueRecord;
                _playerViewer.Goback += PlayerViewer_OnGoback;
            }
        }

        /// <summary>
        /// Each of the three player events only removes the player; their arguments are not used.
        /// </summary>
        private void PlayerViewer_OnFinishRecord()
        {
            RemovePlayer();
        }

        private void PlayerViewer_OnContinueRecord(int time)
        {
            RemovePlayer();
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            RemovePlayer();
        }

        /// <summary>
        /// Unsubscribes all three handlers before clearing the field, so a new player gets a clean
        /// set of subscriptions.
        /// </summary>
        private void RemovePlayer()
        {
            if (_playerViewer != null)
            {
                ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.FinishRecord -= PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord -= PlayerViewer_OnContinueRecord;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        #endregion

        #region 视频播放器

        /// <summary>
        /// 展示视频播放器
        /// </summary>
        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
            }
        }

        /// <summary>
        /// Unsubscribes, removes the view and clears the field, so the next video opens in a new
        /// viewer.
        /// </summary>
        private void _baiduVideoPlayerViewer_Goback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        #endregion

        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Marking the event handled stops the routed stylus-down event from reaching handlers
            // on ancestor elements.
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// The button's Tag carries the ClassCourseInfos of its row. The class id comes from
        /// DetailsModel, and NeedWatchLog is always set to true for playback started here.
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var model = (ClassCourseInfos)((Button)sender).Tag;
            if (model == null) return;

            CoursePlayInfo info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = model.CourseContentType,
                Name = model.Name,
                Course = null,
                ClassId = _detailsInTeacherViewModel.DetailsModel.ClassId,
                CourseId = model.Id,
                Guid = string.Empty,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = true
            };
            OnPlayCourse(info);
        }

        #region 班级成员点击事件

        /// <summary>
        /// Public classes do not open the members view. For other class types the view is shown or
        /// reused and then configured with the class id.
        /// </summary>
        private void ClassMembersButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (_detailsInTeacherViewModel.DetailsModel.ClassType == ClassTypeCode.Public)
            {
                return;
            }
            ShowClassMembersControl();
            _classMembersControl.Config(_detailsInTeacherViewModel.DetailsModel.ClassId);
        }

        #endregion


        #region 筛选条件

        /// <summary>
        /// A date change resets the edit toolbar, restores the last submitted keyword and reloads
        /// from page 1.
        /// </summary>
        private void DateFilter_OnDateSelectionChanged()
        {
            ClassCourseNewEditBar.Reset();
            KeywordTextBox.Text = _keyword;
            FirstLoadClassCourseList();
        }

        #endregion

        #region 功能 - 刷新|自动加载

        /// <summary>
        /// 启用班级课件列表的刷新和自动加载功能
        /// </summary>
        /// <param name="enable"></param>
        private void EnableRefreshIncrease(bool enable)
        {
            // Refresh and auto-load are always switched together.
            CourseIncrementalViewer.CanRefresh = enable;
            CourseIncrementalViewer.CanIncrease = enable;
        }

        #endregion

        #region 界面状态

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        private void ShowClassDetailGrid(bool visible)
        {
            ClassDetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCourseListGrid(bool visible)
        {
            CoursesListGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #region 状态切换

        /// <summary>
        /// The detail grid is visible only in the Complete state; in every other state the waiting
        /// control shows Loading or Repeat in its place.
        /// </summary>
        private void ShowDetailLayoutByState(LoadState state)
        {
            ShowClassDetailGrid(state == LoadState.Complete);
            ClassDetailsLoadWaiting.State = state;
        }

        private void ShowCourseListLayoutByState(LoadState state)
        {
            // Re-enables the course grid, which PostUpdateClassCourseIsWatchCommand disables while
            // its request is in flight.
            CoursesListGrid.IsEnabled = true;
            ShowCourseListGrid(state == LoadState.Complete);
            CourseListLoadWaiting.State = state;
        }

        #endregion

        /// <summary>
        /// Re-sends the details request for the stored _classId and shows the loading state until
        /// it returns.
        /// </summary>
        private void TryLoadDetails()
        {
            ShowDetailLayoutByState(LoadState.Loading);
            PostNewClassDetailsCommand(_classId);
        }

        private void TryLoadCourseList()
        {
            FirstLoadClassCourseList();
        }

        #endregion

        #region "测"


        /// <summary>
        /// Configures the test activity with the class id, name, subject list, school stage and
        /// grade from DetailsModel.
        /// </summary>
        private void OnClassTest(object sender, RoutedEventArgs e)
        {
            ShowTeacherTestActivityControl();
            ClassDetailsViewModel model = _detailsInTeacherViewModel.DetailsModel;
            _teacherTestActivityControl.Config(model.ClassId, model.ClassName, model.SubjectList, model.SchoolStageId, model.GradeId);
        }

        private void ShowTeacherTestActivityControl()
        {
            if (_teacherTestActivityControl == null)
            {
                _teacherTestActivityControl = ViewManager.Instance().Add<TeacherTestActivityControl>();
                _teacherTestActivityControl.Complete += _teacherTestActivityControl_Complete;
            }
        }

        private void HideTeacherTestActivityControl()
        {
            if (_teacherTestActivityControl != null)
            {
                ViewManager.Instance().Remove(_teacherTestActivityControl);
                _teacherTestActivityControl.Complete -= _teacherTestActivityControl_Complete;
                _teacherTestActivityControl = null;
            }
        }

        private void _teacherTestActivityControl_Complete()
        {
            HideTeacherTestActivityControl();
        }

        #endregion

        #region "问"


        private void ShowSendNoticeViewer()
        {
            if (_sendNoticeViewer == null)
            {
                _sendNoticeViewer = ViewManager.Instance().Add<SendNoticeViewer>();
                _sendNoticeViewer.Complete += _sendNoticeViewer_Complete;
            }
        }

        private void HideSendNoticeViewer()
        {
            if (_sendNoticeViewer != null)
            {
                ViewManager.Instance().Remove(_sendNoticeViewer);
                _sendNoticeViewer.Complete -= _sendNoticeViewer_Complete;
                _sendNoticeViewer = null;
            }
        }

        private void _sendNoticeViewer_Complete()
        {
            HideSendNoticeViewer();
        }

        /// <summary>
        /// Opens the notice view for this class with the current user's id; the remaining arguments
        /// are passed as 0, an empty string and false.
        /// </summary>
        private void OnSendNotice(object sender, RoutedEventArgs e)
        {
            ShowSendNoticeViewer();
            ClassDetailsViewModel model = _detailsInTeacherViewModel.DetailsModel;
            _sendNoticeViewer.Show(model.ClassId, model.ClassName, UserConfigInfos.Instance().Id, 0, string.Empty,
                false);
        }

        #endregion



        /// <summary>
        /// Requests the inverse of the row's current AllowWatch value.
        /// </summary>
        private void OnSetAllowWatch(object sender, RoutedEventArgs e)
        {
            var model = ((Button)sender).Tag as ClassCourseInfos;
            if (model == null) return;

            PostUpdateClassCourseIsWatchCommand(model.Id, !model.AllowWatch);
        }

        private void PostUpdateClassCourseIsWatchCommand(int courseId, bool allowWatch)
        {
            // Uses the detail waiting control as the busy indicator and disables the course grid,
            // so the list cannot be clicked while the update is pending.
            ClassDetailsLoadWaiting.State = LoadState.Loading;
            CoursesListGrid.IsEnabled = false;

            // AllowWatch is sent as an integer: true becomes 1 and false becomes 0.
            var command = new CommandOfUpdateClassCourseIsWatch
            {
                UriParam = new AllowStudentWatchParams
                {
                    ClassId = _detailsInTeacherViewModel.DetailsModel.ClassId,
                    CourseId = courseId,
                    AllowWatch = Convert.ToInt32(allowWatch)
                }
            };
            command.NotifyResult += UpdateClassCourseIsWatch_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        private void UpdateClassCourseIsWatch_NotifyResult(Command cmd)
        {
            // The busy state is cleared before the result is checked, so it ends on both failure
            // and success.
            ClassDetailsLoadWaiting.State = LoadState.Complete;
            CoursesListGrid.IsEnabled = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var param = cmd.UriParam as AllowStudentWatchParams;
                if (param == null)
                {
                    return;
                }

                // On success the new value comes from the parameters that were sent, not from the
                // response; for example, a sent 1 sets AllowWatch to true. Only the first item
                // with a matching id is updated.
                foreach (var item in _detailsInTeacherViewModel.ListModel.Items)
                {
                    if (param.CourseId == item.Id)
                    {
                        item.AllowWatch = Convert.ToBoolean(param.AllowWatch);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the date range, the keyword and the query filters. The query button's style then
        /// reflects whether the query matches its defaults.
        /// </summary>
        private void ResetQueryKeyword()
        {
            DateFilter.Reset();
            KeywordTextBox.Text = string.Empty;
            _keyword = string.Empty;

            _query.Reset();
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());
        }

        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // Opens a modal query dialog with the current grade, subject and content type. A
            // successful result replaces the whole query and reloads from page 1; otherwise
            // nothing changes.
            ClassCourseQuery info = ClassCourseQueryWindow.Show(Application.Current.MainWindow, _query.GradeId, _query.SubjectId, (DradarelCourseContentType)_query.DradarelType, _classId);
            if (info.Suc)
            {
                _query = info;
                KeywordTextBox.Text = _keyword;
                SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());
                FirstLoadClassCourseList();
            }
        }

        public event ShowCourseDetailsEventHandle ShowCourseDetails;

        protected virtual void OnShowCourseDetails(ShowCourseDetailInfo info)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = ShowCourseDetails;
            if (handler != null) handler(info);
        }

        /// <summary>
        /// Only Enter submits the search.
        /// </summary>
        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            // The text is trimmed before it is stored, and the list reloads from page 1 with the
            // new keyword.
            _keyword = KeywordTextBox.Text.Trim();
            FirstLoadClassCourseList();
        }

        private void CourseCategoryTabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
