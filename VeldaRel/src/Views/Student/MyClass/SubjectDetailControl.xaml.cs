/*
 * Shows one class subject's course list for a student in two tabs, "to study" (index 0) and
 * "studied", and opens a detail pane, players, question answering and downloads for the chosen
 * course. Config stores the class, subject, grade and class type, resets both tabs' filters and
 * queries, and starts a first load. Every load goes through PostNewCourseListCommand, which
 * records its command as the latest so CourseList_NotifyResult can drop stale replies and then
 * fill the shared view model according to the HandleType. The selected tab decides which filter,
 * query and study status each request uses. Players and the answer control are created through
 * ViewManager on first use and removed, with handlers detached, when they go back; their callbacks
 * update answer counts and the new-course flag on the shared list items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Component.Waiting;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Download;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.Query;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.MyCourse.ExtInfo;

namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// SubjectDetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class SubjectDetailControl
    {
        #region 列表相关

        /// <summary>
        /// Context set only by Config and reused by every list request and by the play, download
        /// and detail paths; the values stay until Config is called again.
        /// </summary>
        private int _classId;
        private int _subjectId;
        private int _gradeId;
        /// <summary>
        /// Passed to AddCourseList with every page of results that is added.
        /// </summary>
        private ClassTypeCode _classType;

        /// <summary>
        /// Created on first use by the matching Show method and set back to null by the matching
        /// Hide method, so null means the view is not currently added to ViewManager.
        /// </summary>
        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        private AnswerOrWatchQuestionControl _answerQuestionControl;

        /// <summary>
        /// One view model shared by both tabs; each first load or refresh resets it, so switching
        /// tabs replaces the items instead of keeping a list per tab.
        /// </summary>
        private readonly SubjectCourseListViewModel _courseListViewModel = new SubjectCourseListViewModel();

        /// <summary>
        /// The most recent list request. Replies to any other request are ignored.
        /// </summary>
        private CommandOfCourseListOfMyClassInStudent _latestCourseListCmd;

        /// <summary>
        /// Advanced query for the to-study tab; _learnedQuery serves the studied tab. Both are
        /// replaced by defaults in Config and by a successful query dialog.
        /// </summary>
        private SubjectCourseQuery _query = new SubjectCourseQuery();
        private SubjectCourseQuery _learnedQuery = new SubjectCourseQuery();

        public SubjectDetailControl()
        {
            InitializeComponent();

            // Bound in the constructor so the viewer already has its data context when Config
            // starts the first load.
            CourseIncrementalViewer.DataContext = _courseListViewModel;
        }

        public void Config(int classId, int subjectId, ClassTypeCode classType, int gradeId)
        {
            ((App) Application.Current).DoResetScrollViewerPos();

            _classId = classId;
            _subjectId = subjectId;
            _classType = classType;
            _gradeId = gradeId;

            SetTitle(PublicBusiness.GetSubjectName(subjectId));

            // Both tabs' filters and queries are reset, not only the visible tab's, so a new
            // subject starts with default criteria on either tab.
            FilterControl.Reset();
            LearnedFilterControl.Reset();
            _query = new SubjectCourseQuery();
            _learnedQuery = new SubjectCourseQuery();

            // Closes any open detail pane and shows the loading layout before the request goes
            // out.
            ShowDetailGrid(false);
            ShowCourseListLoadStateLayout(LoadState.Loading);
            CourseIncrementalViewer.Reset();
            // If tab 0 is already selected no selection change will fire, so the load is started
            // here. Otherwise setting SelectedIndex raises Selector_OnSelectionChanged, which does
            // the first load itself once the tab control is loaded; loading here as well would
            // send a second request.
            if (LearnTabControl.SelectedIndex == 0)
            {
                FirstLoadCourseList();
            }
            else
            {
                LearnTabControl.SelectedIndex = 0;
            }
        }

        private void SetTitle(string title)
        {
            TitleTextBlock.Text = title;
        }

        public event GoBackEventHandle GoBack;

        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnGoBack()
        {
            var tmp = GoBack;
            if (tmp != null)
                tmp();
        }

        /// <summary>
        /// Back-button handler: resets the shared scroll position, collapses this control first,
        /// then raises GoBack so the host can show the previous view.
        /// </summary>
        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Collapsed;
            OnGoBack();
        }

        /// <summary>
        /// Tab index 0 means to study; any other index is treated as studied. GetCurrentKeyword,
        /// GetCurrentQuery and GetDateFilterInfo use the same mapping to pick the matching filter
        /// control or query.
        /// </summary>
        private StudyStatus GetCurrentStudyStatus()
        {
            if (LearnTabControl.SelectedIndex == 0)
            {
                return StudyStatus.ToStudy;
            }
            return StudyStatus.Studied;
        }

        private string GetCurrentKeyword()
        {
            if (LearnTabControl.SelectedIndex == 0)
            {
                return FilterControl.Keyword;
                
            }
            return LearnedFilterControl.Keyword;
        }

        private SubjectCourseQuery GetCurrentQuery()
        {
            if (LearnTabControl.SelectedIndex == 0)
            {
                return _query;
            }
            return _learnedQuery;
        }

        private DateFilterInfo GetDateFilterInfo()
        {
            if (LearnTabControl.SelectedIndex == 0)
            {
                return FilterControl.Info;
            }
            return LearnedFilterControl.Info;
        }

        /// <summary>
        /// 首次加载
        /// </summary>
        private void FirstLoadCourseList()
        {
            // All criteria come from the active tab. Example: on the studied tab with a _gradeId
            // of 0, the grade sent is _learnedQuery.GradeId; if Config passed a grade of 3, 3 is
            // sent whatever the query holds.
            var keyword = GetCurrentKeyword();
            var info = GetDateFilterInfo();
            var status = GetCurrentStudyStatus();
            var query = GetCurrentQuery();
            // Reset again here because callers other than Config (tab change, search, query
            // dialog, retry) reach this method without resetting the viewer.
            CourseIncrementalViewer.Reset();
            // First loads always ask for page 1 with the view model's page size; the query's
            // DradarelType is cast to DradarelCourseContentType and converted by
            // FunConst.DradarelCourseTypeToEnum.
            PostNewCourseListCommand(HandleType.FirstLoad, _classId, _subjectId, info.StartDate, info.EndDate,
                1, _courseListViewModel.OnePageSize, keyword, (_gradeId > 0 ? _gradeId : query.GradeId),
                FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)query.DradarelType), status);
        }

        /// <summary>
        /// 课程列表点击事件，显示课程详细信息
        /// </summary>
        private void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // The item content is cast directly; a null content returns early without opening the
            // detail pane.
            var info = (SubjectCoursesInfos)sender.Content;
            if (info == null)
                return;
            ShowDetailGrid(true);
            CourseDetailControl.Config(_classId, info);
            // The new-course flag is cleared on the list item only; this method sends no request.
            info.IsNewCourse = false;
        }

        /// <summary>
        /// The viewer asks for Refresh (reload from page 1) or Increase (next page); any other
        /// action is ignored.
        /// </summary>
        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshCourseListData();
                    break;

                case LoadAction.Increase:
                    IncreaseCourseListData();
                    break;
            }
        }

        /// <summary>
        /// 发送列表数据请求
        /// </summary>
        private void PostNewCourseListCommand(HandleType type, int classId, int subjectId, DateTime? startTime, DateTime? endTime,
                                              int pageIndex, int pageSize, string keyword, int gradeId, int courseTypes, StudyStatus status)
        {
            // The student id comes from UserConfigInfos, and results are ordered by modify time,
            // descending.
            var courseListCmd = new CommandOfCourseListOfMyClassInStudent
                                    {
                                        HandleType = type,
                                        DeliveryParam = new ClassCourseParams
                                                            {
                                                                ClassId = classId,
                                                                SubjectId = subjectId,
                                                                StudentId = UserConfigInfos.Instance().Id,
                                                                PageIndex = pageIndex,
                                                                PageSize = pageSize,
                                                                StartTime = startTime,
                                                                EndTime = endTime,
                                                                OrderBy = SiteConst.ModifyTimeOrderBy,
                                                                OrderAsc = false,
                                                                KeyWord = keyword,
                                                                GradeId = gradeId,
                                                                CourseTypes = courseTypes,
                                                                StudyStatus = (int)status
                                                            }
                                    };
            // Each command gets its own subscription. Only the reply to the latest request is
            // handled in CourseList_NotifyResult, by its own HandleType.
            _latestCourseListCmd = courseListCmd;
            courseListCmd.NotifyResult += CourseList_NotifyResult;
            // The command is recorded as latest before Start, so even a reply raised inside Start
            // passes the check in CourseList_NotifyResult.
            BusinessCommandManager.Start(courseListCmd);
        }

        /// <summary>
        /// 课程列表内容处理
        /// </summary>
        private void CourseList_NotifyResult(Command cmd)
        {
            // Drops replies to superseded requests. For example, if the user switches tab while
            // page 1 of the other tab is still loading, that older reply is ignored and cannot
            // overwrite or append to the new list.
            if (!ReferenceEquals(cmd, _latestCourseListCmd))
                return;
            // The viewer is told the result before any branching, so its loading or refreshing
            // indicator ends on failure as well as on success.
            CourseIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load swaps the list for the retry layout; a failed refresh
                // or increase keeps the current items and just shows the error toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowCourseListLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // Items may be null or empty; each branch below checks this before adding.
            var list = ((PagedList<ClassCourseListOfStudentModel>)cmd.Model).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowCourseListLoadStateLayout(LoadState.Complete);
                    // First load and refresh clear the view model before checking the page, so an
                    // empty result leaves an empty list; only a first load also toasts the empty
                    // message. IncreaseLoad appends to the existing items and does nothing on an
                    // empty page.
                    _courseListViewModel.Reset();
                    if (list == null || list.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        return;
                    }
                    _courseListViewModel.AddCourseList(list, _classType);
                    return;

                case HandleType.Refresh:
                    _courseListViewModel.Reset();
                    if (list == null || list.Count == 0)
                        return;
                    _courseListViewModel.AddCourseList(list, _classType);
                    return;

                case HandleType.IncreaseLoad:
                    if (list == null || list.Count == 0)
                        return;
                    _courseListViewModel.AddCourseList(list, _classType);
                    return;
            }
        }

        /// <summary>
        /// 增量加载
        /// </summary>
        private void IncreaseCourseListData()
        {
            var keyword = GetCurrentKeyword();
            var info = GetDateFilterInfo();
            var status = GetCurrentStudyStatus();
            var query = GetCurrentQuery();
            // Asks for the page after the view model's current PageIndex, e.g. PageIndex 2
            // requests page 3; the other criteria are taken from the active tab as in a first
            // load.
            PostNewCourseListCommand(HandleType.IncreaseLoad, _classId, _subjectId, info.StartDate, info.EndDate,
                _courseListViewModel.PageIndex + 1,
                _courseListViewModel.OnePageSize, keyword, (_gradeId > 0 ? _gradeId : query.GradeId),
                FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)query.DradarelType), status);
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        private void RefreshCourseListData()
        {
            // Refresh closes the detail pane but, unlike a first load, neither resets the viewer
            // nor shows the loading layout, so the current list stays visible until the reply
            // replaces it.
            ShowDetailGrid(false);
            var keyword = GetCurrentKeyword();
            var info = GetDateFilterInfo();
            var status = GetCurrentStudyStatus();
            var query = GetCurrentQuery();
            PostNewCourseListCommand(HandleType.Refresh, _classId, _subjectId, info.StartDate, info.EndDate,
                1, _courseListViewModel.OnePageSize, keyword, (_gradeId > 0 ? _gradeId : query.GradeId),
                FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)query.DradarelType), status);
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the course item; any other Tag value returns without
            // playing.
            var info = ((Button) sender).Tag as SubjectCoursesInfos;
            if (info == null)
                return;

            // Plays from the list as a resource with watch log, comments and questions enabled;
            // Answered is true once AnswerCount is above zero.
            var playInfo = new CoursePlayInfo
                               {
                                   PlayType = PlayType.Resource,
                                   ContentType = info.CourseContentType,
                                   Name = info.Name,
                                   Course = null,
                                   ClassId = _classId,
                                   CourseId = info.Id,
                                   Guid = info.Guid,
                                   IsNewCourse = info.IsNewCourse,
                                   IsRelatedCourse = false,
                                   NeedWatchLog = true,
                                   NeedComment = true,
                                   ShowQuestions = true,
                                   QuestionCount = info.QuestionCount,
                                   Answered = info.AnswerCount > 0
                               };
            OnPlayCourse(playInfo);
        }

        /// <summary>
        /// Video content goes to the Baidu video player; every other content type goes to the
        /// general PlayerViewer. Both are created on first use.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                PlayVideoCourse(DradarelClientType.Student, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(DradarelClientType.Student, info);
            }
        }

        /// <summary>
        /// Created once and reused until HidePlayerViewer, so repeated calls neither add a second
        /// viewer nor subscribe the handlers twice.
        /// </summary>
        private void ShowPlayerViewer()
        {
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.UpdateQuestion += _playerViewer_UpdateQuestion;
                _playerViewer.Goback += PlayerViewer_OnGoback;
                _playerViewer.SetInClassBindingEvent();
            }
        }

        /// <summary>
        /// On return, the course is marked as watched only if the player reports a watch log; the
        /// comment flag is passed to the detail pane before the viewer is removed.
        /// </summary>
        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            if (isWatchLog)
            {
                UpdateWatchLog(courseId);
            }
            CourseDetailControl.UpdateComment(courseId, isMarkComment);
            HidePlayerViewer();
        }

        /// <summary>
        /// Removes the viewer and detaches both handlers before clearing the field, so the next
        /// Show creates a new viewer with fresh subscriptions.
        /// </summary>
        private void HidePlayerViewer()
        {
            if (_playerViewer != null)
            {
                ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.UpdateQuestion -= _playerViewer_UpdateQuestion;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        private void _playerViewer_UpdateQuestion(int courseId, int answerCount)
        {
            UpdateQuestion(courseId, answerCount);
        }

        private void PlayVideoCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            ShowBaiduVideoPlayer();
            _baiduVideoPlayerViewer.OpenVideoCourse(userType, info);
        }

        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += BaiduVideoPlayer_OnGoback;
                _baiduVideoPlayerViewer.SetInClassBindingEvent();
            }
        }

        private void HideBaiduVideoPlayer()
        {
            // Only Goback was subscribed for this player, so only that handler is detached.
            if (_baiduVideoPlayerViewer != null)
            {
                _baiduVideoPlayerViewer.Goback -= BaiduVideoPlayer_OnGoback;
                ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
                _baiduVideoPlayerViewer = null;
            }
        }

        private void BaiduVideoPlayer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            if (isWatchLog)
            {
                UpdateWatchLog(courseId);
            }
            CourseDetailControl.UpdateComment(courseId, isMarkComment);
            HideBaiduVideoPlayer();
        }

        /// <summary>
        /// Video courses are refused with a toast; other content is queued with
        /// DradarelCourseDownloader and downloading is started at once.
        /// </summary>
        private void OnDownloadCourse(object sender, RoutedEventArgs e)
        {
            var info = ((Button) sender).Tag as SubjectCoursesInfos;
            if (info == null)
                return;

            if(info.CourseContentType == DradarelCourseContentType.Video)
            {
                ToastMessage("视频课件不能下载。");
                return;
            }

            var courseInfo = new DradarelCacheCourseInfo
                                 {
                                     content_version = info.CourseFileVersion,
                                     name = info.Name,
                                     guid = info.Guid,
                                     course_id = info.Id,
                                     class_id = _classId,
                                 };
            ToastMessage(courseInfo.name + "开始下载");
            var downLoad = DradarelCourseDownloader.Instance();
            // The full URL is the stream-media root from PublicBusiness followed by the course's
            // SourceFileUrl.
            downLoad.Append(PublicBusiness.RootUrlListModel.StreamMediaSrcUrl + info.SourceFileUrl, ref courseInfo);
            downLoad.StartDownload();
        }

        /// <summary>
        /// Marks the stylus press as handled so it does not keep routing to ancestor elements.
        /// </summary>
        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Opens the answer control on first use and configures it with the question list, the
        /// start index and whether answering is allowed.
        /// </summary>
        protected virtual void OnAnswerQuestion(int classId, int courseId,
            IList<TestAnswerInfos> list, int index, bool canAnswer)
        {
            ShowAnswerQuestionControl();
            _answerQuestionControl.Config(
                new AnswerQuestionParam(classId, courseId, list, index, canAnswer));
        }

        private void ShowAnswerQuestionControl()
        {
            if (_answerQuestionControl == null)
            {
                _answerQuestionControl = ViewManager.Instance().Add<AnswerOrWatchQuestionControl>();
                _answerQuestionControl.Complete += AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd += AnswerQuestionControl_OnSubmitQuestionEnd;
                _answerQuestionControl.SetInClassBindingEvent();
            }
        }

        /// <summary>
        /// Reached through the control's Complete event; SubmitQuestionEnd only updates counts and
        /// leaves the control open.
        /// </summary>
        private void HideAnswerQuestionControl()
        {
            if (_answerQuestionControl != null)
            {
                ViewManager.Instance().Remove(_answerQuestionControl);
                _answerQuestionControl.Complete -= AnswerQuestionControl_OnGoBack;
                _answerQuestionControl.SubmitQuestionEnd -= AnswerQuestionControl_OnSubmitQuestionEnd;
                _answerQuestionControl = null;
            }
        }

        private void AnswerQuestionControl_OnGoBack()
        {
            HideAnswerQuestionControl();
        }

        private void AnswerQuestionControl_OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            UpdateQuestion(courseId, answerCount);
        }
        
        /// <summary>
        /// Sets the answer count on every list item whose Id matches; with no match the list is
        /// unchanged. The player, the answer control and the detail pane all report counts through
        /// here.
        /// </summary>
        public void UpdateQuestion(int courseId, int answerCount)
        {
            foreach (SubjectCoursesInfos model in _courseListViewModel.Items)
            {
                if (model.Id == courseId)
                {
                    model.AnswerCount = answerCount;
                }
            }
        }

        /// <summary>
        /// Clears the new-course flag on matching items after a playback that logged a watch;
        /// returns early when the list is null or empty.
        /// </summary>
        public void UpdateWatchLog(int courseId)
        {
            if (_courseListViewModel.Items == null || _courseListViewModel.Items.Count == 0) return;
            foreach (var item in _courseListViewModel.Items)
            {
                if (item.Id == courseId)
                {
                    item.IsNewCourse = false;
                }
            }
        }


        #endregion


        #region 工具方法
        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        private void ShowDetailGrid(bool visible)
        {
            CourseDetailControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCourseListGrid(bool visible)
        {
            CourseIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only Complete shows the list; Loading and Repeat hide it and let the waiting control
        /// show that state.
        /// </summary>
        private void ShowCourseListLoadStateLayout(LoadState state)
        {
            ShowCourseListGrid(state == LoadState.Complete);
            CourseListLoadWaiting.State = state;
        }

        /// <summary>
        /// Retry from the Repeat layout: shows loading again and repeats the first load for the
        /// active tab.
        /// </summary>
        private void OnTryLoadCourseList()
        {
            ShowCourseListLoadStateLayout(LoadState.Loading);
            FirstLoadCourseList();
        }

        public event WatchNoticeEventHandle WatchNotice;

        protected virtual void OnWatchNotice(int classId, int subjectId)
        {
            var tmp = WatchNotice;
            if (tmp != null)
                tmp(classId, subjectId);
        }

        /// <summary>
        /// Ignores selection changes before the tab control is loaded; after that every tab change
        /// closes the detail pane and reloads page 1 for the newly selected tab.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var control = sender as TabControl;
            if (control == null)
                return;
            if (control.IsLoaded == false)
            {
                return;
            }
            ShowDetailGrid(false);
            ShowCourseListLoadStateLayout(LoadState.Loading);
            FirstLoadCourseList();
        }

        private void FilterControl_OnNotifyQuery()
        {
            ShowSubjectCourseQuery();
        }

        private void ShowSubjectCourseQuery()
        {
            // Opens the query dialog for the to-study tab, preset with the Config grade when one
            // was given, else the current query's grade; the last argument tells the dialog
            // whether Config fixed the grade.
            var query = SubjectCourseQueryWindow.Show(Application.Current.MainWindow, _gradeId > 0 ? _gradeId : _query.GradeId, (DradarelCourseContentType)_query.DradarelType, _classId, _subjectId, StudyStatus.ToStudy, (_gradeId > 0));
            // Only a successful dialog replaces _query; the filter's style then shows whether the
            // query still equals the defaults, and the list reloads.
            if (query.Suc)
            {
                _query = query;
                FilterControl.SetQueryStyle(_query.IsSameWithDefault());
                ShowDetailGrid(false);
                ShowCourseListLoadStateLayout(LoadState.Loading);
                FirstLoadCourseList();
            }
        }

        /// <summary>
        /// The keyword and dates are not used here; FirstLoadCourseList reads them again from the
        /// active tab's filter control.
        /// </summary>
        private void FilterControl_OnSearch(string keyword, DateFilterInfo info)
        {
            ShowDetailGrid(false);
            ShowCourseListLoadStateLayout(LoadState.Loading);
            FirstLoadCourseList();
        }

        private void LearnedFilterControl_OnNotifyQuery()
        {
            ShowLearnedSubjectCourseQuery();
        }

        private void ShowLearnedSubjectCourseQuery()
        {
            // Same as ShowSubjectCourseQuery but for the studied tab, with StudyStatus.Studied and
            // _learnedQuery.
            var query = SubjectCourseQueryWindow.Show(Application.Current.MainWindow, _gradeId > 0 ? _gradeId : _learnedQuery.GradeId, (DradarelCourseContentType)_learnedQuery.DradarelType, _classId, _subjectId, StudyStatus.Studied, (_gradeId > 0));
            if (query.Suc)
            {
                _learnedQuery = query;
                LearnedFilterControl.SetQueryStyle(_learnedQuery.IsSameWithDefault());
                ShowDetailGrid(false);
                ShowCourseListLoadStateLayout(LoadState.Loading);
                FirstLoadCourseList();
            }
        }

        /// <summary>
        /// Like FilterControl_OnSearch; the studied tab's values are read again by
        /// FirstLoadCourseList.
        /// </summary>
        private void LearnedFilterControl_OnSearch(string keyword, DateFilterInfo info)
        {
            ShowDetailGrid(false);
            ShowCourseListLoadStateLayout(LoadState.Loading);
            FirstLoadCourseList();
        }

        #endregion

        /// <summary>
        /// Hides the related-info overlay; the list and detail pane are left as they are.
        /// </summary>
        private void RelevantInfoControl_OnGoback()
        {
            RelevantInfoControl.Visibility = Visibility.Collapsed;
        }

        private void CourseDetailControl_OnUpdateQuestionCount(int courseId, int count)
        {
            UpdateQuestion(courseId, count);
        }

        private void CourseDetailControl_OnPlayCourse(CoursePlayInfo info)
        {
            OnPlayCourse(info);
        }

        /// <summary>
        /// The overlay is configured for the student client before it is made visible.
        /// </summary>
        private void CourseDetailControl_OnWatchRelevant(string guid, long version, string file)
        {
            RelevantInfoControl.Config(guid, version, file, DradarelClientType.Student);
            RelevantInfoControl.Visibility = Visibility.Visible;
        }
    }
}
