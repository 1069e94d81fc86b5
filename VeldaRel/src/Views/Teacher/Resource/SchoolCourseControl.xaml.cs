/*
 * Shows a school's resources in three tabs (courses, learning plans and teaching designs), with a
 * paged list, a detail panel, playback and downloads. Every search input funnels into the same
 * load path. The sort popup, the Enter key, the date filter, the query button, the tabs and a
 * delete copy the inputs into the shared _viewModel and call FirstLoadResourceCourseList. Upload
 * and the viewer's pull gestures use the Refresh or Increase paths instead. Each path branches on
 * _manager.ResourceType to one of three Post* methods, which build a paged command and start it
 * through BusinessCommandManager. The matching NotifyResult handler then updates the incremental
 * viewer and the view model according to the command's HandleType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ResourceDownload;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;
using VeldaRel.Views.Student.MyClass;
using VeldaRel.Views.Teacher.MyCourse.Course;
using VeldaRel.Component.Control;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Teacher.MyCourse.ExtInfo;

namespace VeldaRel.Views.Teacher.Resource
{
    /// <summary>
    /// 学校资源课件界面
    /// </summary>
    public partial class SchoolCourseControl : UserControl
    {
        /// <summary>
        /// Holds the active resource type. After every SetType, _viewModel is fetched again from
        /// here through GetCurrentModel.
        /// </summary>
        private readonly ResourceListManager _manager = new ResourceListManager();
        /// <summary>
        /// Shared by every load: list items, keyword, date filter, query, page index and page size.
        /// It stays null until Config or a tab handler assigns it, and the other handlers
        /// dereference it.
        /// </summary>
        private ResourceListViewModel _viewModel;
        /// <summary>
        /// Sent as an int SortType in every list request. Config and each tab switch reset it to
        /// Latest.
        /// </summary>
        private ResourceSortType _sortType;
        /// <summary>
        /// Guards Config so that its setup and first load run once per instance.
        /// </summary>
        private bool _inited;
        public SchoolCourseControl()
        {
            InitializeComponent();
            // Only the detail panel is hidden here. No list request is made until Config runs.
            ShowCourseDetailLayout(false);
        }

        /// <summary>
        /// 配置
        /// </summary>
        public void Config()
        {
            // Later calls return at once, so showing the control again keeps the current filters
            // and list rather than reloading.
            if (_inited)
                return;

            _inited = true;

            ShowCourseDetailLayout(false);

            DateFilter.Reset();

            KeywordTextBox.Text = string.Empty;
            SortButton.Content = "最新";
            _sortType = ResourceSortType.Latest;

            // Takes the model for whatever type the manager currently holds and resets it before
            // the viewer is bound to it.
            _viewModel = _manager.GetCurrentModel();
            _viewModel.Reset();

            // Passing true styles the query button as in its default state, the same flag later
            // computed from Query.IsSameWithDefault().
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, true);

            DetailControl.Visibility = Visibility.Collapsed;

            // The viewer is reset before it gets its DataContext, so no items from an earlier
            // binding remain.
            CourseIncrementalViewer.Reset();
            CourseIncrementalViewer.DataContext = _viewModel;

            // The list stays hidden behind the Loading state until the first NotifyResult switches
            // to Complete, or to Repeat on failure.
            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        /// <summary>
        /// 排序规则
        /// </summary>
        private void OnSort(object sender, RoutedEventArgs e)
        {
            SortTypePopup.IsOpen = true;
        }

        /// <summary>
        /// Also copies the typed keyword into the model, so a re-sort searches with what is
        /// currently in the box, then reloads from page 1.
        /// </summary>
        private void SelectSortType(ResourceSortType sortType, string sortName)
        {
            _sortType = sortType;
            SortButton.Content = sortName;

            SetKeyword();
            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        private void SortTypeSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SortTypePopup.IsOpen = false;

            // The handler expects the popup's ListBox as sender; any other sender is ignored.
            var selector = sender as ListBox;
            if (selector == null)
                return;

            if (selector.SelectedIndex < 0)
                return;


            // Row index maps to enum value index + 1. Row 0 gives value 1 and row 1 gives value 2,
            // so the popup rows must follow the enum's order starting at 1. Any type other than
            // Latest is labelled "最热".
            var type = (ResourceSortType)(selector.SelectedIndex + 1);
            var sortName = (type == ResourceSortType.Latest) ? "最新" : "最热";
            SelectSortType(type, sortName);

            // Clearing the selection lets the same row be chosen again and still raise
            // SelectionChanged.
            selector.SelectedIndex = -1;
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return starts a search; typing alone sends no request.
            if (e.Key == Key.Return)
            {
                SetKeyword();
                ShowLoadStateLayout(LoadState.Loading);
                FirstLoadResourceCourseList();
            }
        }

        private void SetKeyword()
        {
            // The keyword is stored trimmed. OnQuery, by contrast, stores the raw text.
            _viewModel.Keyword = KeywordTextBox.Text.Trim();
        }

        private string GetCurrentKeyword()
        {
            // The Post* methods read the keyword from the model, not the text box, so SetKeyword
            // must run first for a typed change to count.
            return _viewModel.Keyword;
        }

        private void SetDate()
        {
            // Copies the filter's selection into the model; GetCurrentDate reads it back when a
            // request is built.
            _viewModel.FilterInfo = DateFilter.Info;
        }

        private DateFilterInfo GetCurrentDate()
        {
            return _viewModel.FilterInfo;
        }

        /// <summary>
        /// 查询更多
        /// </summary>
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // SelectQuery reports whether the query changed. When it did not, nothing reloads and
            // the button style is left as is.
            bool isChanged = _viewModel.SelectQuery();

            if (isChanged)
            {
                ShowLoadStateLayout(LoadState.Loading);

                _viewModel.Keyword = KeywordTextBox.Text;
                // The button shows the default style only while the query still equals its
                // default.
                SwitchQueryButtonStyle.SwitchStyle(QueryButton, _viewModel.Query.IsSameWithDefault());
                FirstLoadResourceCourseList();
            }
        }

        /// <summary>
        /// A date change also picks up the current keyword text before reloading from page 1.
        /// </summary>
        private void DateFilter_OnDateSelectionChanged()
        {
            ShowLoadStateLayout(LoadState.Loading);
            SetKeyword();
            SetDate();
            FirstLoadResourceCourseList();
        }

        /// <summary>
        /// 上传课程/学案
        /// </summary>
        private void OnUpload(object sender, RoutedEventArgs e)
        {
            // The upload window is told whether the current tab is plans. On the course tab the
            // upload button is collapsed.
            var isPlan = _manager.ResourceType == ResourceType.Plan;

            var ok = UploadPlanDesignWindow.Show(isPlan);

            //刷新列表
            if (ok)
            {
                ShowCourseDetailLayout(false);
                // Uses the Refresh path, so the list is not hidden behind the loading state. The
                // handler resets the model and refills page 1.
                RefreshLoadResourceCourseList();
            }
        }


        #region 播放课件

        /// <summary>
        /// 打开课件
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            //视频课件
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                // Video content goes to the video player and all other content types to the
                // general player. Both players are created on first use.
                ShowBaiduVideoPlayer();
                _baiduVideoPlayerViewer.OpenVideoCourse(DradarelClientType.Teacher, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(DradarelClientType.Teacher, info);
            }
        }

        private PlayerViewer _playerViewer;
        private void ShowPlayerViewer()
        {
            // An existing viewer is reused, so its events are subscribed only once.
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.FinishRecord += PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord += PlayerViewer_OnContinueRecord;
                _playerViewer.Goback += PlayerViewer_OnGoback;
            }
        }

        /// <summary>
        /// Finishing or continuing a recording closes the player without touching the detail panel.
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
            // The detail panel is updated with the comment flag before the player is removed.
            DetailControl.UpdateComment(courseId, isMarkComment);
            RemovePlayer();
        }

        private void RemovePlayer()
        {
            if (_playerViewer != null)
            {
                ViewManager.Instance().Remove(_playerViewer);
                // Unsubscribing and clearing the field makes the next ShowPlayerViewer create and
                // wire a fresh viewer.
                _playerViewer.FinishRecord -= PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord -= PlayerViewer_OnContinueRecord;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
            }
        }

        /// <summary>
        /// The video viewer is torn down only on go-back, after its comment flag has been passed to
        /// the detail panel.
        /// </summary>
        void _baiduVideoPlayerViewer_Goback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            DetailControl.UpdateComment(courseId, isMarkComment);
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        /// <summary>
        /// 播放课件
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag holds the bound list item. A Tag of any other type ends the
            // handler.
            var model = (sender as Button).Tag as SchoolCourseInfo;
            if (model == null)
                return;

            // Resource playback is built from the list item alone, with no course object and a
            // ClassId of 0, and with watch logging and comments enabled.
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = model.CourseContentType,
                Name = model.Name,
                Course = null,
                ClassId = 0,
                CourseId = model.Id,
                Guid = string.Empty,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = true,
                NeedComment = true,
            };

            OnPlayCourse(info);
        }

        /// <summary>
        /// 下载课件
        /// </summary>
        private void OnDownloadCourse(object sender, RoutedEventArgs e)
        {
            var model = (sender as Button).Tag as SchoolCourseInfo;
            if (model == null)
                return;

            // Starts the download for the item's Id with the signed-in user's Id.
            var requester = new CourseDownloadRequester(model.Id, true, UserConfigInfos.Instance().Id);
            requester.Start();
        }
        #endregion

        #region 下载学案/教学设计
        /// <summary>
        /// 下载学案
        /// </summary>
        private void OnDownloadPlan(object sender, RoutedEventArgs e)
        {
            var model = (sender as Button).Tag as LearnPlanInfo;
            if (model == null)
                return;

            // Type 1 marks a learning plan. The same number comes back as the type argument of
            // DownloadComplete.
            var requester = new PlanDesignDownloadRequester(model.Id, 1);
            requester.DownloadComplete += Requester_DownloadComplete;
            requester.Start();
        }

        /// <summary>
        /// Only counts above -1 are applied, and only for types 1 and 2. The item is looked up
        /// among LearnPlanInfo entries of the current _viewModel. If the tab changed before the
        /// download finished, no item matches and nothing is updated.
        /// </summary>
        void Requester_DownloadComplete(int id, int type, int count)
        {
            if (count > -1)
            {
                if (type == 1 || type == 2)
                {
                    var model = _viewModel.Items.OfType<LearnPlanInfo>().Where(t => t.Id == id).FirstOrDefault();
                    if (model != null)
                    {
                        model.DownloadCount = count;
                    }
                }
            }
        }

        /// <summary>
        /// 下载教学设计
        /// </summary>
        private void OnDownloadDesign(object sender, RoutedEventArgs e)
        {
            var model = (sender as Button).Tag as TeachDesignInfo;
            if (model == null)
                return;

            // Type 2 marks a teaching design and reaches the same completion handler as plans.
            var requester = new PlanDesignDownloadRequester(model.Id, 2);
            requester.DownloadComplete += Requester_DownloadComplete;
            requester.Start();
        }
        #endregion

        #region 课件详情
        private void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // The list box index is used directly on _viewModel.Items, so the two must stay in the
            // same order. An index of -1 (no selection) does nothing.
            int index = CourseIncrementalViewer.IncreaseListBox.SelectedIndex;
            if (index < 0)
                return;

            ShowCourseDetailLayout(true);
            var item = _viewModel.Items[index];
            // The item is cast to the type that belongs to the active tab, so the list must hold
            // items of that tab's type.
            switch (_manager.ResourceType)
            {
                case ResourceType.Course:
                    DetailControl.WatchCourseDetailInfo((SchoolCourseInfo) item);
                    break;
                case ResourceType.Plan:
                    DetailControl.WatchPlanDetailInfo((LearnPlanInfo) item);
                    break;
                case ResourceType.Design:
                    DetailControl.WatchDesignDetailInfo((TeachDesignInfo) item);
                    break;
            }
        }
        #endregion

        #region 增量加载

        /// <summary>
        /// A pull to refresh hides the detail and reloads page 1 with HandleType.Refresh. An
        /// increase requests the next page.
        /// </summary>
        private void CourseIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    CourseIncrement_OnRefresh();
                    break;
                case LoadAction.Increase:
                    CourseIncrement_OnIncrease();
                    break;
            }
        }

        private void CourseIncrement_OnRefresh()
        {
            ShowCourseDetailLayout(false);

            //重新加载列表
            RefreshLoadResourceCourseList();
        }

        private void CourseIncrement_OnIncrease()
        {
            //加载列表
            IncreaseLoadResourceCourseList();
        }
        #endregion

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        #region 布局
        private void ShowCourseListLayout(bool visible)
        {
            CourseIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCourseDetailLayout(bool visible)
        {
            DetailControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Loading and Repeat both hide the list and Complete shows it. The waiting control
        /// receives every state, including Repeat, which follows a failed first load.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowCourseListLayout(false);
                    break;
                case LoadState.Repeat:
                    ShowCourseListLayout(false);
                    break;
                case LoadState.Complete:
                    ShowCourseListLayout(true);
                    break;
            }

            CourseListWaiting.State = state;
        }

        /// <summary>
        /// Shows Loading and starts again from page 1, the same as a new search.
        /// </summary>
        private void OnTryLoadCourseList()
        {
            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadResourceCourseList();
        }
        #endregion


        #region 请求课件列表

        /// <summary>
        /// 第一次请求课件列表
        /// </summary>
        private void FirstLoadResourceCourseList()
        {
            // Sends a FirstLoad request for page 1 after hiding the detail panel and resetting the
            // viewer.
            ShowCourseDetailLayout(false);

            //reset
            CourseIncrementalViewer.Reset();

            var keyword = GetCurrentKeyword();

            switch (_manager.ResourceType)
            {
                case ResourceType.Course:
                    // Only the course branch casts Query through object to SchoolCourseQuery. On
                    // the course tab the model's Query must really be one, or the cast throws
                    // InvalidCastException. The other tabs pass it on as a PlanDesignQuery.
                    PostNewGetResourceCourseListCommand(HandleType.FirstLoad, 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        (SchoolCourseQuery)(object)_viewModel.Query);
                    break;
                case ResourceType.Plan:
                    PostNewGetPlanListCommand(HandleType.FirstLoad, 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        _viewModel.Query);
                    break;
                case ResourceType.Design:
                    PostNewGetDesignListCommand(HandleType.FirstLoad, 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        _viewModel.Query);
                    break;
            }
        }

        /// <summary>
        /// 刷新请求课件列表
        /// </summary>
        private void RefreshLoadResourceCourseList()
        {
            // Unlike the first load, the viewer is not reset and the list stays visible. The
            // Refresh handler swaps in page 1.
            var keyword = GetCurrentKeyword();

            switch (_manager.ResourceType)
            {
                case ResourceType.Course:
                    PostNewGetResourceCourseListCommand(HandleType.Refresh, 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        (SchoolCourseQuery)(object)_viewModel.Query);
                    break;
                case ResourceType.Plan:
                    PostNewGetPlanListCommand(HandleType.Refresh, 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        _viewModel.Query);
                    break;
                case ResourceType.Design:
                    PostNewGetDesignListCommand(HandleType.Refresh, 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        _viewModel.Query);
                    break;
            }
        }

        /// <summary>
        /// 增量请求课件列表
        /// </summary>
        private void IncreaseLoadResourceCourseList()
        {
            var keyword = GetCurrentKeyword();

            switch (_manager.ResourceType)
            {
                case ResourceType.Course:
                    // Asks for the page after _viewModel.PageIndex, so a model at page 2 requests
                    // page 3 and the handler appends the result.
                    PostNewGetResourceCourseListCommand(HandleType.IncreaseLoad, _viewModel.PageIndex + 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        (SchoolCourseQuery)(object)_viewModel.Query);
                    break;
                case ResourceType.Plan:
                    PostNewGetPlanListCommand(HandleType.IncreaseLoad, _viewModel.PageIndex + 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        _viewModel.Query);
                    break;
                case ResourceType.Design:
                    PostNewGetDesignListCommand(HandleType.IncreaseLoad, _viewModel.PageIndex + 1,
                        _viewModel.OnePageSize,
                        keyword,
                        _sortType,
                        _viewModel.Query);
                    break;
            }
        }

        /// <summary>
        /// 课件列表请求
        /// </summary>
        private void PostNewGetResourceCourseListCommand(
            HandleType type,
            int pageIndex,
            int pageSize,
            string keyword,
            ResourceSortType sortType,
            SchoolCourseQuery query)
        {
            // The date range is read from the model when the request is sent, so SetDate must run
            // before a date change is reflected.
            var dateInfo = GetCurrentDate();
            var cmd = new CommandOfGetResourceCourseList
            {
                HandleType = type,
                DeliveryParam = new ResourcePoolCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = UserConfigInfos.Instance().Id,
                    SchoolId = query.SchoolId,
                    SchoolStageId = query.StageId,
                    GradeId = query.GradeId,
                    SubjectId = query.SubjectId,
                    SortType = (int)sortType,
                    KeyWord = keyword,
                    SearchType = 3, //资源课件搜索
                    CourseTypes = FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)((SchoolCourseQuery)(object)_viewModel.Query).DradarelType),
                    StartTime = dateInfo.StartDate,
                    EndTime = dateInfo.EndDate
                }
            };

            // The result arrives later through NotifyResult. Each request builds a new command
            // with its own subscription.
            cmd.NotifyResult += ResourceCourseList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void ResourceCourseList_NotifyResult(Command cmd)
        {
            // The viewer is told the outcome before anything else, including on failure, so it can
            // finish a pending refresh or increase.
            CourseIncrementalViewer.Notify(cmd.LoadResult);

            // A failed first load moves to Repeat and hides the list. A failed refresh or increase
            // keeps the current items. Either way the error message is toasted.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // The model is read as a paged list of course items, and Items may be null or empty.
            var items = (cmd.Model as PagedList<SchoolCourseListItemModel>).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    // The model is reset even when the result is empty. An empty first page
                    // therefore leaves an empty, visible list plus a toast.
                    _viewModel.Reset();

                    if (items == null || items.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        return;
                    }

                    _viewModel.Add(items);
                    break;
                case HandleType.Refresh:
                    // A refresh replaces the existing items with the new page 1, while an increase
                    // appends to them.
                    _viewModel.Reset();
                    _viewModel.Add(items);
                    break;
                case HandleType.IncreaseLoad:
                    _viewModel.Add(items);
                    break;
            }
        }

        /// <summary>
        /// 学案列表请求
        /// </summary>
        private void PostNewGetPlanListCommand(
            HandleType type,
            int pageIndex,
            int pageSize,
            string keyword,
            ResourceSortType sortType,
            PlanDesignQuery query)
        {
            var dateInfo = GetCurrentDate();
            var cmd = new CommandOfGetPlanDesignList
            {
                HandleType = type,
                DeliveryParam = new ResourcePoolCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = UserConfigInfos.Instance().Id,
                    SchoolId = query.SchoolId,
                    SchoolStageId = query.StageId,
                    GradeId = query.GradeId,
                    SubjectId = query.SubjectId,
                    SortType = (int)sortType,
                    KeyWord = keyword,
                    SearchType = 1, //学案搜索
                    StartTime = dateInfo.StartDate,
                    EndTime = dateInfo.EndDate
                }
            };

            cmd.NotifyResult += PlanList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PlanList_NotifyResult(Command cmd)
        {
            CourseIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // Plans and designs both come back as SchoolLearnPlanInfoModel pages.
            var items = (cmd.Model as PagedList<SchoolLearnPlanInfoModel>).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    // Same sequence as the course handler: Complete, reset, then a toast and early
                    // return when there are no items.
                    _viewModel.Reset();

                    if (items == null || items.Count == 0)
                    {
                        ToastMessage("暂无学案列表.");
                        return;
                    }

                    _viewModel.Add(items);
                    break;
                case HandleType.Refresh:
                    _viewModel.Reset();
                    _viewModel.Add(items);
                    break;
                case HandleType.IncreaseLoad:
                    _viewModel.Add(items);
                    break;
            }
        }

        /// <summary>
        /// 教学设计列表请求
        /// </summary>
        private void PostNewGetDesignListCommand(
            HandleType type,
            int pageIndex,
            int pageSize,
            string keyword,
            ResourceSortType sortType,
            PlanDesignQuery query)
        {
            var dateInfo = GetCurrentDate();
            var cmd = new CommandOfGetPlanDesignList
            {
                HandleType = type,
                DeliveryParam = new ResourcePoolCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = UserConfigInfos.Instance().Id,
                    SchoolId = query.SchoolId,
                    SchoolStageId = query.StageId,
                    GradeId = query.GradeId,
                    SubjectId = query.SubjectId,
                    SortType = (int)sortType,
                    KeyWord = keyword,
                    SearchType = 2, //教学设计搜索
                    StartTime = dateInfo.StartDate,
                    EndTime = dateInfo.EndDate
                }
            };

            cmd.NotifyResult += DesignList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void DesignList_NotifyResult(Command cmd)
        {
            CourseIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    // A failed first load of designs also falls back to the Repeat state.
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var items = (cmd.Model as PagedList<SchoolLearnPlanInfoModel>).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    _viewModel.Reset();

                    if (items == null || items.Count == 0)
                    {
                        ToastMessage("暂无教学设计列表.");
                        return;
                    }

                    _viewModel.Add(items);
                    break;
                case HandleType.Refresh:
                    _viewModel.Reset();
                    _viewModel.Add(items);
                    break;
                case HandleType.IncreaseLoad:
                    _viewModel.Add(items);
                    break;
            }
        }
        #endregion

        #region 关联内容
        private void RelevantInfoControl_OnRelatedInfoCountChanged(int count)
        {
            // Passes the related panel's count on to the detail panel.
            DetailControl.UpdateRelatedInfoCount(count);
        }
        #endregion

        #region Tab

        private void OnSelectCourse(object sender, RoutedEventArgs e)
        {
            // Choosing the tab that is already active does nothing, so the current list and
            // filters are kept.
            if(_manager.ResourceType == ResourceType.Course)
                return;

            _manager.SetType(ResourceType.Course);
            // _viewModel must be replaced before ResetQueryState, which reads the date and keyword
            // back from the new model.
            _viewModel = _manager.GetCurrentModel();

            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _viewModel.Query.IsSameWithDefault());
            ResetQueryState();

            // Uploads are offered only on the plan and design tabs.
            UploadPlanButton.Visibility = Visibility.Collapsed;

            // The model is reset and rebound to the viewer before the first load for this tab.
            _viewModel.Reset();
            CourseIncrementalViewer.DataContext = _viewModel;

            FirstLoadResourceCourseList();
        }

        private void OnSelectLearnPlan(object sender, RoutedEventArgs e)
        {
            if (_manager.ResourceType == ResourceType.Plan)
                return;

            _manager.SetType(ResourceType.Plan);
            // Same sequence as the course tab, switching to plans and showing the upload button.
            _viewModel = _manager.GetCurrentModel();

            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _viewModel.Query.IsSameWithDefault());
            ResetQueryState();

            UploadPlanButton.Visibility = Visibility.Visible;

            _viewModel.Reset();
            CourseIncrementalViewer.DataContext = _viewModel;

            FirstLoadResourceCourseList();
        }

        private void OnSelectTeachDesign(object sender, RoutedEventArgs e)
        {
            if (_manager.ResourceType == ResourceType.Design)
                return;

            _manager.SetType(ResourceType.Design);
            // Same sequence again for teaching designs.
            _viewModel = _manager.GetCurrentModel();

            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _viewModel.Query.IsSameWithDefault());
            ResetQueryState();

            UploadPlanButton.Visibility = Visibility.Visible;

            _viewModel.Reset();
            CourseIncrementalViewer.DataContext = _viewModel;

            FirstLoadResourceCourseList();
        }

        private void ResetQueryState()
        {
            // Fills the date and keyword controls from the model now in use. Sorting always
            // returns to Latest, and the detail panel is hidden behind the Loading state.
            DateFilter.SetDate(GetCurrentDate());
            KeywordTextBox.Text = GetCurrentKeyword();
            SortButton.Content = "最新";
            _sortType = ResourceSortType.Latest;

            DetailControl.Visibility = Visibility.Collapsed;
            ShowLoadStateLayout(LoadState.Loading);
        }
        #endregion

        #region 平板电脑下拉框事件

        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Marking the stylus press handled stops it at the play button, so ancestor handlers
            // that skip handled events never see it.
            e.Handled = true;
        }

        private void RelevantInfoControl_OnGoback()
        {
            // Hides the related-content panel and leaves the detail panel as it was.
            RelevantInfoControl.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region 详情回调

        private void DetailControl_OnWatchRelatedInfo(RelatedInfo info)
        {
            // Related content opens only when there is an ext file and a non-zero count; otherwise
            // the user gets a toast.
            if (string.IsNullOrWhiteSpace(info.ExtFile) || info.RelatedInfoCount == 0)
            {
                ToastMessage("当前没有关联内容");
            }
            else
            {
                // The panel is configured with the item's ext guid, version, file and client type
                // before it is shown.
                RelevantInfoControl.Config(info.ExtGuid, info.ExtVersion, info.ExtFile, info.ClientType);
                RelevantInfoControl.Visibility = Visibility.Visible;
            }
        }

        private void DetailControl_OnDeleteCourse()
        {
            // After a delete the list reloads from page 1 with the current keyword, date and sort.
            FirstLoadResourceCourseList();
        }
        #endregion
    }
}
