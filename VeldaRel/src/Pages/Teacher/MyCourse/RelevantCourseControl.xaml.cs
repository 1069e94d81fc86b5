/*
 * A WPF control lets a teacher pick a course to relate, from either a cloud course list or a
 * school resource list, and shows the chosen list as pages in an incremental viewer. Config,
 * search, the source toggles, the viewer's refresh and scroll actions, and the retry path all post
 * a paged list command to App.CommandManager, tagged with a HandleType. Each result comes back
 * through a NotifyResult handler, which discards it if the selected source has changed since, and
 * otherwise updates the shared list view model. Clicking an item collapses the control and raises
 * RelateCourse, Cancel raises it with no course, and the play button raises PlayCourse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Type;
using VeldaRel.Business.ViewModel;
using VeldaRel.Pages.Teacher.MyClass;
using VeldaRel.Pages.RecordPlay;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 关联课件控件
    /// </summary>
    public partial class RelevantCourseControl
    {
        /// <summary>
        /// Set only by Config; when it is Visitor, no list request is ever posted, and video
        /// courses cannot be played.
        /// </summary>
        private CourseUserType _courseUserType;
        /// <summary>
        /// Picks which list command gets posted, and which results are accepted, so a reply for the
        /// other source is ignored.
        /// </summary>
        private CourseSourceType _courseSourceType;
        /// <summary>
        /// Shared by every load path and used as the viewer's DataContext; its Items are indexed by
        /// the list box's selected index when a course is chosen.
        /// </summary>
        private readonly OnlineCourseListViewModel _onlineCourseListViewModel = new OnlineCourseListViewModel();

        /// <summary>
        /// Sent with every page request, so refresh and paging keep the filter of the last search;
        /// it changes only in ToSearch and is cleared by Config.
        /// </summary>
        private string _keyword;

        public RelevantCourseControl()
        {
            InitializeComponent();

            CourseIncrementalViewer.DataContext = _onlineCourseListViewModel;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            // Raised with false, a null course and the None location type.
            OnRelateCourse(false, null, DradarelCourseLocationType.DradarelCourseLocationTypeNone);
        }

        private void OnSearch(object sender, RoutedEventArgs e)
        {
            ToSearch();
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        /// <summary>
        /// Call before showing the control: it drops any earlier list and keyword, and goes back to
        /// the cloud source.
        /// </summary>
        public void Config(CourseUserType userType)
        {
            _courseUserType = userType;
            _courseSourceType = CourseSourceType.Cloud;
            _keyword = string.Empty;
            _onlineCourseListViewModel.Reset();
            CloudCourseButton.IsChecked = true;

            // Visitors get an empty list shown as loaded, since each request carries the current
            // user's Id as TeacherId.
            if (_courseUserType == CourseUserType.Visitor)
            {
                ShowLoadStateLayout(LoadState.Success);
                return;
            }

            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadCloudCourseList();
        }

        private void ToSearch()
        {
            if (_courseUserType == CourseUserType.Visitor)
            {
                return;
            }

            // Trimmed, so a search of only spaces sends an empty keyword.
            _keyword = KeywordTextBox.Text.Trim();

            ShowLoadStateLayout(LoadState.Loading);
            // The old items are cleared before the first page of the new search is requested, so
            // results from the earlier keyword are not shown.
            _onlineCourseListViewModel.Reset();

            if (_courseSourceType == CourseSourceType.Cloud)
            {
                FirstLoadCloudCourseList();
                return;
            }

            FirstLoadResourceCourseList();
        }

        private void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // Assumes the list box shows the view model's Items in the same order; -1 means
            // nothing is selected.
            var index = CourseIncrementalViewer.IncreaseListBox.SelectedIndex;
            if (index < 0)
            {
                return;
            }

            Visibility = Visibility.Collapsed;
            var viewModel = _onlineCourseListViewModel.Items[index];

            var type = DradarelCourseLocationType.DradarelCourseLocationTypeNone;
            // IsChecked is a nullable bool; when neither toggle is checked, the location type
            // stays None.
            if (CloudCourseButton.IsChecked != null && CloudCourseButton.IsChecked.Value)
            {
                type = DradarelCourseLocationType.DradarelCourseLocationTypeCloud;
            }
            else if (ResourceCourseButton.IsChecked != null && ResourceCourseButton.IsChecked.Value)
            {
                type = DradarelCourseLocationType.DradarelCourseLocationTypeSchoolLibrary;
            }

            // Passes true with the chosen item, where OnCancel passes false with null.
            OnRelateCourse(true, viewModel, type);
        }

        #region events.

        public event RelateCourseEventHandle RelateCourse;

        protected virtual void OnRelateCourse(bool cancel, CourseInfosViewModel courseInfo, DradarelCourseLocationType type)
        {
            // The delegate is copied to a local first, so a handler removed between the check and
            // the call cannot cause a null call.
            var notify = RelateCourse;
            if (notify != null)
            {
                notify(cancel, courseInfo, type);
            }
        }

        #endregion

        #region CourseList.

        /// <summary>
        /// Refresh reloads page 1 and replaces the list, while Increase fetches the next page and
        /// appends it; other actions are ignored.
        /// </summary>
        private void CourseIncrementalViewer_OnLoadActionHandle(VeldaRel.IncrementalViewer.LoadAction loadaction)
        {
            switch (loadaction)
            {
                case VeldaRel.IncrementalViewer.LoadAction.Refresh:
                    CourseIncrement_OnRefresh();
                    break;
                case VeldaRel.IncrementalViewer.LoadAction.Increase:
                    CourseIncrement_OnIncrease();
                    break;
            }
        }

        private void CourseIncrement_OnRefresh()
        {
            if (_courseSourceType == CourseSourceType.Cloud)
            {
                RefreshLoadCloudCourseList();
                return;
            }

            RefreshLoadResourceCourseList();
        }

        private void CourseIncrement_OnIncrease()
        {
            if (_courseSourceType == CourseSourceType.Cloud)
            {
                IncreaseLoadCloudCourseList();
                return;
            }

            IncreaseLoadResourceCourseList();
        }

        /// <summary>
        /// The retry path for the failed state, which starts over with a first load of whichever
        /// source is current.
        /// </summary>
        private void OnTryLoadCourseList()
        {
            ShowLoadStateLayout(LoadState.Loading);

            if (_courseSourceType == CourseSourceType.Cloud)
            {
                FirstLoadCloudCourseList();
                return;
            }

            FirstLoadResourceCourseList();
        }

        private void FirstLoadCloudCourseList()
        {
            // The viewer is reset before page 1 is requested, so a new first load starts from a
            // clean paging state.
            CourseIncrementalViewer.Reset();
            PostNewGetCloudCourseListCommand(HandleType.FirstLoad, 1, _onlineCourseListViewModel.OnePageSize);
        }

        private void RefreshLoadCloudCourseList()
        {
            PostNewGetCloudCourseListCommand(HandleType.Refresh, 1, _onlineCourseListViewModel.OnePageSize);
        }

        private void IncreaseLoadCloudCourseList()
        {
            // The page number comes from the view model: with PageIndex 2, page 3 is requested at
            // the same page size.
            PostNewGetCloudCourseListCommand(HandleType.IncreaseLoad, _onlineCourseListViewModel.PageIndex + 1, _onlineCourseListViewModel.OnePageSize);
        }

        private void PostNewGetCloudCourseListCommand(HandleType type, int pageIndex, int pageSize)
        {
            var cmd = new CommandOfGetRelevantCloudCourseList
            {
                HandleType = type,
                DeliveryParam = new Business.Params.CloudCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = App.UserConfigInfos().Id,
                    KeyWord = _keyword
                }
            };

            // Each command gets its own subscription, and the result goes to the handler for the
            // source it was posted for.
            cmd.NotifyResult += CloudCourseList_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        private void CloudCourseList_NotifyResult(Command cmd)
        {
            // Drops a cloud reply that arrives after the user has switched to the resource list.
            if (_courseSourceType != CourseSourceType.Cloud)
            {
                return;
            }

            HandleCourseList_NotifyResult(cmd, CourseTemplateType.Cloud);
        }

        private void HandleCourseList_NotifyResult(Command cmd, CourseTemplateType type)
        {
            // The viewer is told of every result, failed or not, before the list is changed.
            CourseIncrementalViewer.Notify(cmd.LoadResult, cmd.ErrorMessage);
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    // For every HandleType, a failure switches to the failed layout and shows a
                    // toast, and the list is left as it was.
                    if (cmd.LoadResult == VeldaRel.IncrementalViewer.LoadResult.Failed)
                    {
                        ShowLoadStateLayout(LoadState.Failed);
                        ToastMessage("加载课件列表失败.");
                        return;
                    }

                    ShowLoadStateLayout(LoadState.Success);

                    // The command model is cast to a paged list of teacher course models; any
                    // other model type would throw here.
                    var pageList = ((Util.Paged.PagedList<Business.Model.TeacherCourseInfoModel>)cmd.Model).Items;
                    // Reset again, because the list may have been filled while this request was in
                    // flight.
                    _onlineCourseListViewModel.Reset();
                    // An empty first page still counts as a success: the empty list is shown along
                    // with a toast.
                    if (pageList == null || pageList.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        return;
                    }

                    _onlineCourseListViewModel.AddCourseList(pageList, type);
                    break;
                case HandleType.Refresh:
                    if (cmd.LoadResult == VeldaRel.IncrementalViewer.LoadResult.Failed)
                    {
                        ShowLoadStateLayout(LoadState.Failed);
                        ToastMessage("加载课件列表失败.");
                        return;
                    }

                    var refreshList = ((Util.Paged.PagedList<Business.Model.TeacherCourseInfoModel>)cmd.Model).Items;
                    // Refresh replaces the list with the new page 1 without an emptiness check, so
                    // whatever Items holds is passed straight to AddCourseList.
                    _onlineCourseListViewModel.Reset();
                    _onlineCourseListViewModel.AddCourseList(refreshList, type);
                    break;
                case HandleType.IncreaseLoad:
                    if (cmd.LoadResult == VeldaRel.IncrementalViewer.LoadResult.Failed)
                    {
                        ShowLoadStateLayout(LoadState.Failed);
                        ToastMessage("加载课件列表失败.");
                        return;
                    }

                    var increaseList = ((Util.Paged.PagedList<Business.Model.TeacherCourseInfoModel>)cmd.Model).Items;
                    // Increase appends without a reset, so earlier pages stay in the list.
                    _onlineCourseListViewModel.AddCourseList(increaseList, type);
                    break;
            }
        }

        private void FirstLoadResourceCourseList()
        {
            CourseIncrementalViewer.Reset();
            PostNewGetResourceCourseListCommand(HandleType.FirstLoad, 1, _onlineCourseListViewModel.OnePageSize);
        }

        private void RefreshLoadResourceCourseList()
        {
            PostNewGetResourceCourseListCommand(HandleType.Refresh, 1, _onlineCourseListViewModel.OnePageSize);
        }

        private void IncreaseLoadResourceCourseList()
        {
            // Pages through the resource list in the same way as the cloud list, sharing PageIndex
            // and OnePageSize.
            PostNewGetResourceCourseListCommand(HandleType.IncreaseLoad, _onlineCourseListViewModel.PageIndex + 1, _onlineCourseListViewModel.OnePageSize);
        }

        private void PostNewGetResourceCourseListCommand(HandleType type, int pageIndex, int pageSize)
        {
            var cmd = new CommandOfGetRelevantResourceCourseList
            {
                HandleType = type,
                DeliveryParam = new Business.Params.ResourcePoolCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = App.UserConfigInfos().Id,
                    KeyWord = _keyword
                }
            };

            cmd.NotifyResult += ResourceCourseList_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        private void ResourceCourseList_NotifyResult(Command cmd)
        {
            // Drops a resource reply that arrives after the user has switched back to the cloud
            // list.
            if (_courseSourceType != CourseSourceType.Resource)
            {
                return;
            }

            HandleCourseList_NotifyResult(cmd, CourseTemplateType.Resource);
        }

        #endregion

        #region ui.

        private void ToastMessage(string message)
        {
            VeldaRel.App.ToastMessage(message);
        }

        /// <summary>
        /// 显示课程列表内容布局。
        /// </summary>
        private void ShowCourseListLayout(bool visible)
        {
            CourseIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 显示课程列表内容等待。
        /// </summary>
        private void ShowCourseListWaiting(bool visible, bool? loading = null)
        {
            // When loading is null, the waiting panel's inner state is left as it is and only its
            // visibility changes.
            if (loading != null)
            {
                CourseListWaiting.SetLayoutState(loading.Value);
            }

            CourseListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 课程列表内容设置加载状态.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            // Loading and Failed both hide the list and show the waiting panel, set to loading or
            // failed, while Success shows the list and hides the panel.
            switch (state)
            {
                case LoadState.Loading:
                    ShowCourseListLayout(false);
                    ShowCourseListWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowCourseListLayout(false);
                    ShowCourseListWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowCourseListLayout(true);
                    ShowCourseListWaiting(false);
                    break;
            }
        }

        private void OnSelectCloudCourse(object sender, RoutedEventArgs e)
        {
            // The list is cleared before the source changes, so items from the other source never
            // stay on screen while the new one loads.
            _onlineCourseListViewModel.Reset();
            _courseSourceType = CourseSourceType.Cloud;

            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadCloudCourseList();
        }

        private void OnSelectSchoolCourse(object sender, RoutedEventArgs e)
        {
            _onlineCourseListViewModel.Reset();
            _courseSourceType = CourseSourceType.Resource;

            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row's view model; a missing or wrong-typed tag makes
            // this a no-op.
            var tag = ((Button)sender).Tag as CourseInfosViewModel;
            if (tag == null)
            {
                return;
            }

            // Cloud courses are played by Guid with PlayType.Cloud; other courses use
            // PlayType.Online with an empty guid. Both pass no course object, class 0 and
            // isNewCourse false.
            if (tag.TemplateType == CourseTemplateType.Cloud)
            {
                DoPlayCourse(PlayType.Cloud, tag.CourseContentType, tag.Name, null, 0, tag.Id, tag.Guid, false);
            }
            else
            {
                DoPlayCourse(PlayType.Online, tag.CourseContentType, tag.Name, null, 0, tag.Id, string.Empty, false);
            }
        }

        private void DoPlayCourse(PlayType type, CourseContentType contentType, string name, DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse)
        {
            // Visitors are blocked only from video content; other content types still raise
            // PlayCourse.
            if (_courseUserType == CourseUserType.Visitor && contentType == CourseContentType.Video)
            {
                ToastMessage("请登录后再播放视频课件");
                return;
            }

            // The final true marks the play request as coming from the relevant course picker.
            OnPlayCourse(type, contentType, name, course, classId, courseId, guid, isNewCourse, true);
        }

        #endregion

        public event PlayCourseEventHandle PlayCourse;

        protected virtual void OnPlayCourse(PlayType type, CourseContentType contentType, string name, DradarelCourse course, int classId, int courseId, string guid, bool isNewCourse, bool isRelevantCourse)
        {
            // Same copy-then-invoke pattern as OnRelateCourse; with no subscriber, nothing
            // happens.
            var notify = PlayCourse;
            if (notify != null)
            {
                notify(type, contentType, name, course, classId, courseId, guid, isNewCourse, isRelevantCourse);
            }
        }
    }
}
