/*
 * Provides a panel where a teacher picks a course to relate, from either the cloud list or the
 * school resource list, with keyword search, a filter query and paged incremental loading.
 * `_manager` holds which source is active and hands out the list model that the viewer binds to
 * and the request callbacks fill. Each load posts a business command whose result handler first
 * checks that the source is still active, then resets, replaces or appends items depending on the
 * command's HandleType. Picking an item raises `RelateCourse`, and a play button raises
 * `PlayCourse`. `Config` must run before any other handler, because it creates `_manager`.
 */
using VeldaRel.Bridger;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger.ExtInfo;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.ViewModel.Course;
using SchoolCourseQuery = VeldaRel.Common.Other.SchoolCourseQuery;
using VeldaRel.Component.Waiting;
using VeldaRel.Views.Common.Play;

namespace VeldaRel.Views.Teacher.MyCourse.ExtInfo
{   
    /// <summary>
    /// The first argument is true when a course was picked (with its info and source type) and
    /// false when the panel was dismissed (with null info and the None type).
    /// </summary>
    public delegate void RelatedCourseEventHandle(bool cancel, CourseInfosViewModel courseInfo, DradarelCourseLocationType type);

    /// <summary>
    /// 添加关联课件
    /// </summary>
    public partial class RelatedCourseControl
    {
        public RelatedCourseControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created only in Config, so every handler that reads it depends on Config having run
        /// first; its Type decides which request and which result handler are used.
        /// </summary>
        private RelatedCourseListManager _manager;

        /// <summary>
        /// Hides the panel and tells listeners nothing was chosen: cancel is false, the course is
        /// null and the type is None.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Hidden;
            OnRelateCourse(false, null, DradarelCourseLocationType.DradarelCourseLocationTypeNone);
        }

        /// <summary>
        /// Only the Return key starts a search; other keys just edit the text box.
        /// </summary>
        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        /// <summary>
        /// Each call builds a fresh manager, so the earlier source, keyword and items are dropped
        /// and the panel always restarts on the cloud list with an empty keyword. The query
        /// button's style reflects whether the current query still equals its default.
        /// </summary>
        public void Config()
        {
            _manager = new RelatedCourseListManager();
            _manager.SetType(RelateCourseType.Cloud);
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            model.Keyword = string.Empty;
            KeywordTextBox.Text = string.Empty;
            CourseIncrementalViewer.DataContext = model;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, model.Query.IsSameWithDefault());

            CloudCourseButton.IsChecked = true;
            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadCloudCourseList();
        }

        /// <summary>
        /// Stores the trimmed box text as the model's keyword, then reloads page 1 of whichever
        /// source is active.
        /// </summary>
        private void ToSearch()
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            model.Keyword = KeywordTextBox.Text.Trim();
            ShowLoadStateLayout(LoadState.Loading);
            if (_manager.Type == RelateCourseType.Cloud)
            {
                FirstLoadCloudCourseList();
            }
            else
            {
                FirstLoadResourceCourseList();
            }
        }

        /// <summary>
        /// 选择列表中的课件
        /// </summary>
        private void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // SelectedIndex is -1 when nothing is selected, and that case is ignored; otherwise it
            // indexes straight into the model's Items, so the list box and Items must stay in the
            // same order.
            int index = CourseIncrementalViewer.IncreaseListBox.SelectedIndex;
            if (index < 0) return;
            Visibility = Visibility.Hidden;
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            CourseInfosViewModel info = model.Items[index];
            // The source type comes from the toggle buttons rather than from `_manager`; IsChecked
            // is a nullable bool, so both HasValue and Value are checked, and if neither button is
            // checked the type stays None.
            DradarelCourseLocationType type = DradarelCourseLocationType.DradarelCourseLocationTypeNone;
            if (CloudCourseButton.IsChecked.HasValue && CloudCourseButton.IsChecked.Value)
            {
                type = DradarelCourseLocationType.DradarelCourseLocationTypeCloud;
            }
            else if (ResourceCourseButton.IsChecked.HasValue && ResourceCourseButton.IsChecked.Value)
            {
                type = DradarelCourseLocationType.DradarelCourseLocationTypeSchoolLibrary;
            }

            OnRelateCourse(true, info, type);
        }

        public event RelatedCourseEventHandle RelateCourse;

        /// <summary>
        /// Copying the delegate to a local first means a handler removed on another thread between
        /// the null check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnRelateCourse(bool cancel, CourseInfosViewModel courseInfo, DradarelCourseLocationType type)
        {
            RelatedCourseEventHandle handle = RelateCourse;
            if (handle != null) handle(cancel, courseInfo, type);
        }

        #region 加载动作处理

        /// <summary>
        /// The viewer's pull-to-refresh and scroll-to-end requests arrive here; any LoadAction
        /// other than Refresh or Increase is ignored.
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
            if (_manager.Type == RelateCourseType.Cloud)
            {
                RefreshLoadCloudCourseList();
            }
            else
            {
                RefreshLoadResourceCourseList();
            }
        }

        private void CourseIncrement_OnIncrease()
        {
            if (_manager.Type == RelateCourseType.Cloud)
            {
                IncreaseLoadCloudCourseList();
            }
            else
            {
                IncreaseLoadResourceCourseList();
            }
        }

        /// <summary>
        /// Used after a filter change: shows the waiting layout and restarts from page 1 of the
        /// active source.
        /// </summary>
        private void OnTryLoadCourseList()
        {
            ShowLoadStateLayout(LoadState.Loading);
            if (_manager.Type == RelateCourseType.Cloud)
            {
                FirstLoadCloudCourseList();
            }
            else
            {
                FirstLoadResourceCourseList();
            }
        }

        /// <summary>
        /// A first load resets the viewer's own paging state before asking for page 1.
        /// </summary>
        private void FirstLoadCloudCourseList()
        {
            CourseIncrementalViewer.Reset();
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            PostNewGetCloudCourseListCommand(HandleType.FirstLoad, 1, model.OnePageSize);
        }

        private void RefreshLoadCloudCourseList()
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            PostNewGetCloudCourseListCommand(HandleType.Refresh, 1, model.OnePageSize);
        }

        /// <summary>
        /// Asks for the page after model.PageIndex with the same page size; for example, PageIndex
        /// 2 and OnePageSize 20 request page 3 of 20 items.
        /// </summary>
        private void IncreaseLoadCloudCourseList()
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            PostNewGetCloudCourseListCommand(HandleType.IncreaseLoad, model.PageIndex + 1, model.OnePageSize);
        }

        /// <summary>
        /// The filters (stage, grade, subject, course types) come from the model's Query read as a
        /// CloudCourseQuery; the teacher id comes from the logged-in user's config. Each call
        /// creates a new command and subscribes the handler to that command only.
        /// </summary>
        private void PostNewGetCloudCourseListCommand(HandleType type, int pageIndex, int pageSize)
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            CloudCourseQuery query = model.Query as CloudCourseQuery;
            CommandOfGetRelevantCloudCourseList cmd = new CommandOfGetRelevantCloudCourseList()
            {
                HandleType = type,
                DeliveryParam = new CloudCourseParams()
                              {
                                  PageIndex = pageIndex,
                                  PageSize = pageSize,
                                  TeacherId = UserConfigInfos.Instance().Id,
                                  KeyWord = model.Keyword,
                                  SchoolStageId = query.StageId,
                                  GradeId = query.GradeId,
                                  SubjectId = query.SubjectId,
                                  CourseTypes = query.DradarelType
                              }
            };
            cmd.NotifyResult += CloudCourseList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A result that arrives after the user switched to the resource list is dropped here, so
        /// stale cloud pages never enter the resource model. The viewer is notified before anything
        /// else so its pending refresh or increase finishes even on failure.
        /// </summary>
        private void CloudCourseList_NotifyResult(Command cmd)
        {
            if (_manager.Type != RelateCourseType.Cloud) return;
            CourseIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load swaps to the retry layout; a failed refresh or increase
                // keeps the items already shown and only shows the error toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // The cast runs only after the failure check, so a failed command's Model is never
            // read.
            var list = ((PagedList<CloudCourseListItemModel>) cmd.Model).Items;

            RelatedCourseListViewModel model = _manager.GetCurrentModel();

            switch (cmd.HandleType)
            {
                // A first load shows the list and clears old items; an empty or null page shows a
                // toast ("no courseware yet") and leaves the list empty.
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    model.Reset();
                    if (list == null || list.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        break;
                    }

                    model.AddCourseList(list, CourseTemplateType.Cloud);
                    break;
                case HandleType.Refresh:
                    // Refresh replaces the items with page 1, while IncreaseLoad below appends the
                    // next page to what is already there.
                    model.Reset();
                    model.AddCourseList(list, CourseTemplateType.Cloud);
                    break;
                case HandleType.IncreaseLoad:
                    model.AddCourseList(list, CourseTemplateType.Cloud);
                    break;
            }
        }

        private void FirstLoadResourceCourseList()
        {
            CourseIncrementalViewer.Reset();
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            PostNewGetResourceCourseListCommand(HandleType.FirstLoad, 1, model.OnePageSize);
        }

        private void RefreshLoadResourceCourseList()
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            PostNewGetResourceCourseListCommand(HandleType.Refresh, 1, model.OnePageSize);
        }

        private void IncreaseLoadResourceCourseList()
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            PostNewGetResourceCourseListCommand(HandleType.IncreaseLoad, model.PageIndex + 1, model.OnePageSize);
        }

        /// <summary>
        /// Same as the cloud request, but the query is read as a SchoolCourseQuery and also
        /// supplies SchoolId.
        /// </summary>
        private void PostNewGetResourceCourseListCommand(HandleType type, int pageIndex, int pageSize)
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            SchoolCourseQuery query = model.Query as SchoolCourseQuery;
            CommandOfGetRelevantResourceCourseList cmd = new CommandOfGetRelevantResourceCourseList()
            {
                HandleType = type,
                DeliveryParam = new ResourcePoolCourseParams()
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = UserConfigInfos.Instance().Id,
                    KeyWord = model.Keyword,
                    SchoolStageId = query.StageId,
                    GradeId = query.GradeId,
                    SubjectId = query.SubjectId,
                    CourseTypes = query.DradarelType,
                    SchoolId = query.SchoolId
                }
            };
            cmd.NotifyResult += ResourceCourseList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Mirrors the cloud handler, but drops results unless the resource list is still active
        /// and adds items through AddSchoolCourseList.
        /// </summary>
        private void ResourceCourseList_NotifyResult(Command cmd)
        {
            if (_manager.Type != RelateCourseType.Resource) return;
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

            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    // Each case casts the Model itself; a failed result returned above, so it
                    // never reaches these casts.
                    var flist = ((PagedList<SchoolCourseListItemModel>) cmd.Model).Items;
                    model.Reset();
                    if (flist == null || flist.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        break;
                    }
                    model.AddSchoolCourseList(flist);
                    break;
                case HandleType.Refresh:
                    var rlist = ((PagedList<SchoolCourseListItemModel>) cmd.Model).Items;
                    model.Reset();
                    model.AddSchoolCourseList(rlist);
                    break;
                case HandleType.IncreaseLoad:
                    var ilist = ((PagedList<SchoolCourseListItemModel>) cmd.Model).Items;
                    model.AddSchoolCourseList(ilist);
                    break;
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false);
        }

        private void ShowCourseListLayout(bool visible)
        {
            CourseIncrementalViewer.Visibility = (visible ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// The course list is visible only in the Complete state; Loading and Repeat hide it and
        /// leave the waiting control showing that state.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            ShowCourseListLayout((state == LoadState.Complete));
            CourseListWaiting.State = state;
        }

        #endregion

        private void OnSelectCloudCourse(object sender, RoutedEventArgs e)
        {
            // The type is switched before anything else, so any result still pending for the cloud
            // list is dropped by its handler's type check. The model is reset and rebound, and the
            // box shows the model's stored keyword.
            _manager.SetType(RelateCourseType.Cloud);
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            model.Reset();
            CourseIncrementalViewer.DataContext = model;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, model.Query.IsSameWithDefault());
            KeywordTextBox.Text = model.Keyword;

            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadCloudCourseList();
        }

        private void OnSelectSchoolCourse(object sender, RoutedEventArgs e)
        {
            _manager.SetType(RelateCourseType.Resource);
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            model.Reset();
            CourseIncrementalViewer.DataContext = model;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, model.Query.IsSameWithDefault());
            KeywordTextBox.Text = model.Keyword;

            ShowLoadStateLayout(LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row's item; a button without one is ignored.
            CourseInfosViewModel item = ((Button) sender).Tag as CourseInfosViewModel;
            if (item == null) return;
            CoursePlayInfo info = new CoursePlayInfo
                                      {
                                          ContentType = item.CourseContentType,
                                          Name = item.Name,
                                          Course = null,
                                          ClassId = 0,
                                          CourseId = item.Id,
                                          IsNewCourse = false,
                                          IsRelatedCourse = true,
                                          NeedWatchLog = false
                                      };

            // Cloud items play by their Guid; resource items get an empty Guid and the Resource
            // play type. Both are marked as related courses with no class and no watch log.
            if (item.TemplateType == CourseTemplateType.Cloud)
            {
                info.PlayType = PlayType.Cloud;
                info.Guid = item.Guid;
            }
            else
            {
                info.PlayType = PlayType.Resource;
                info.Guid = string.Empty;
            }

            OnPlayCourse(info);
        }

        public event PlayCourseEventHandle PlayCourse;

        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            PlayCourseEventHandle handle = PlayCourse;
            if (handle != null) handle(info);
        }

        /// <summary>
        /// Marking the stylus press as handled stops it from routing on to the button's parent
        /// elements.
        /// </summary>
        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        private void OnQuery(object sender, RoutedEventArgs e)
        {
            RelatedCourseListViewModel model = _manager.GetCurrentModel();
            // SelectQuery reports whether the filter changed enough to need a reload; if not,
            // nothing else happens. When it does, the keyword is taken from the box untrimmed
            // (unlike ToSearch), the button style is updated, and page 1 is reloaded.
            bool need = model.SelectQuery();
            if (need)
            {
                model.Keyword = KeywordTextBox.Text;
                SwitchQueryButtonStyle.SwitchStyle(QueryButton, model.Query.IsSameWithDefault());
                OnTryLoadCourseList();
            }
        }
    }
}
