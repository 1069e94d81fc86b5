/*
 * Shows one subject's courses for a student's class: a paged, filterable course list on one side
 * and a detail pane with rating info and questions on the other. Config stores the class, subject
 * and class type and posts the first list request. Each server call is a command started through
 * BusinessCommandManager, and its NotifyResult handler fills a view model and switches the
 * load-state layouts. Picking a course starts a delay timer whose tick posts a watch log; that
 * reply loads the details, the details reply loads comment info, and that reply may load the
 * question list, so the detail pane fills in this order. Players, the question control and the
 * rating viewer are built on demand, added to App.ViewContainer, and unhooked and dropped when
 * they report going back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.ImageLoad;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Query;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.PictureLooker;
using VeldaRel.Util.Paged;
using VeldaRel.VideoImport;

namespace VeldaRel.Pages.Student.MyClass
{
    public partial class SubjectDetailControl : UserControl
    {
        private int _classId;
        private int _subjectId;
        /// <summary>
        /// The picked course's IsNewCourse flag as it was before the click cleared it on the list
        /// item; Detail_OnPlayCourse passes this saved value to the player.
        /// </summary>
        private bool _isNewCourse;
        private bool _loadedNotice;
        private ClassTypeCode _classType;
        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        private AnswerOrWatchQuestionControl _answerQuestionControl;
        private PictureWatcher _pictureWatcher;
        /// <summary>
        /// Trimmed search text taken by ToSearch. It stays null until the first search and is sent
        /// with every later list request, including refresh and page loads.
        /// </summary>
        private string _keyword;
        /// <summary>
        /// Grade and course-type filter chosen in the query window. Config replaces it with a fresh
        /// query, and ShowQueryWindow replaces it only when the window reports success.
        /// </summary>
        private SubjectCourseQuery _query;
        private MakeRatingAndCommentViewer _markRatingViewer;

        /// <summary>
        /// Bound to IncrementalViewer in the constructor; holds the loaded list pages and the page
        /// index used for the next page load.
        /// </summary>
        private readonly SubjectCourseListViewModel _courseListViewModel = new SubjectCourseListViewModel();
        /// <summary>
        /// Bound to DetailGrid; holds the selected course's ids, details, ratings and question
        /// items, and is read by the play, rating, question and related-content actions.
        /// </summary>
        private readonly SubjectCourseDetailViewModel _detailsViewModel = new SubjectCourseDetailViewModel();
        /// <summary>
        /// Started on each course pick. Its tick posts the watch log, and the course details load
        /// only after that reply arrives.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        /// <summary>
        /// The most recent list request. Replies to any other request are ignored.
        /// </summary>
        private CommandOfCourseListOfMyClassInStudent _latestCourseListCmd;

        public event GoBackEventHandle GoBack;
        public event WatchNoticeEventHandle WatchNotice;

        /// <summary>
        /// InitializeComponent must run first, because it assigns the named elements that the next
        /// lines set DataContext on.
        /// </summary>
        public SubjectDetailControl()
        {
            InitializeComponent();
            IncrementalViewer.DataContext = _courseListViewModel;
            DetailGrid.DataContext = _detailsViewModel;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// Posts a watch log for whichever course the detail view model holds at the moment of the
        /// tick, so a later pick before the tick logs the later course.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            PostAddStudentWatchLogCommand(_classId, _detailsViewModel.CourseId, _detailsViewModel.Guid, _detailsViewModel.CourseContentType);
            return true;
        }

        /// <summary>
        /// Resets the control for a new class and subject and requests page 1 of its course list.
        /// The class type set here is passed to AddCourseList for every page loaded afterwards.
        /// </summary>
        public void Config(int classId, int subjectId, ClassTypeCode classType)
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            _loadedNotice = false;
            _classId = classId;
            _subjectId = subjectId;
            _classType = classType;
            SetTitle(PublicBusiness.GetSubjectName(subjectId));
            DateFilter.Reset();
            // A fresh query drops any grade or type filter chosen for the previous subject.
            _query = new SubjectCourseQuery();
            ShowDetailGrid(false);
            // Step 0 Success shows the left grid and, like step 1 Loading, hides the course list
            // behind its loading waiter; the list stays hidden until the page 1 reply arrives.
            ShowLoadStateLayout(0, LoadState.Loading);
            ShowLoadStateLayout(0, LoadState.Success);
            ShowLoadStateLayout(1, LoadState.Loading);
            // The viewer is reset before the first request so that its reply is reported to an
            // empty viewer.
            IncrementalViewer.Reset();
            PostCourseListCommand(HandleType.FirstLoad, 1);
        }

        private void SetTitle(string title)
        {
            TitleTextBlock.Text = title;
        }

        /// <summary>
        /// Raises GoBack. Copying the delegate to a local first keeps a handler removed on another
        /// thread from making the call hit null.
        /// </summary>
        protected virtual void OnGoBack()
        {
            var handler = GoBack;
            if (handler != null)
            {
                handler();
            }
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            DoGoBack();
        }

        /// <summary>
        /// Collapses this control before raising GoBack, so listeners see it already hidden.
        /// </summary>
        private void DoGoBack()
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Collapsed;
            OnGoBack();
        }

        /// <summary>
        /// A new date range hides the detail pane, because the selected course may not be in the
        /// new list, and reloads from page 1.
        /// </summary>
        private void DateFilter_OnDateSelectionChanged()
        {
            ShowDetailGrid(false);
            ShowLoadStateLayout(1, LoadState.Loading);
            TryLoadCourseListData();
        }

        private void TryLoadCourseListData()
        {
            FirstLoadCourseList();
        }

        private void FirstLoadCourseList()
        {
            PostCourseListCommand(HandleType.FirstLoad, 1);
        }

        /// <summary>
        /// Builds the date range from the filter: when all dates are selected, both bounds are sent
        /// as null. The query's DradarelType is cast to DradarelCourseContentType and converted to
        /// the int that the request carries as CourseTypes.
        /// </summary>
        private void PostCourseListCommand(HandleType type, int pageIndex)
        {
            DateTime? startTime = null;
            DateTime? endTime = null;
            if (!DateFilter.IsAllDate)
            {
                startTime = DateFilter.StartDateTime;
                endTime = DateFilter.EndDateTime;
            }
            PostNewCourseListCommand(type, _classId, _subjectId, startTime, endTime, pageIndex, _courseListViewModel.OnePageSize, _keyword, _query.GradeId,
                FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType));
        }

        /// <summary>
        /// Fills the detail pane for the clicked course. The detail request is not sent here; it
        /// follows the delay timer's watch-log reply.
        /// </summary>
        private void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            var course = (SubjectCoursesInfos)sender.Content;
            if (course == null)
            {
                return;
            }
            ShowDetailGrid(true);
            ShowLoadStateLayout(2, LoadState.Loading);
            // Saves the flag before clearing it, so the list item stops showing as new while the
            // detail play still gets the original value.
            _isNewCourse = course.IsNewCourse;
            course.IsNewCourse = false;
            // Reset clears the previous course before the ids are copied in;
            // CourseDetails_NotifyResult compares reply ids against this CourseId.
            _detailsViewModel.Reset();
            _detailsViewModel.CourseId = course.Id;
            _detailsViewModel.ClassType = course.ClassType;
            _detailsViewModel.Guid = course.Guid;
            _detailsViewModel.CourseContentType = course.CourseContentType;
            _detailsViewModel.QuestionCount = course.QuestionCount;
            // The course's details load after this timer ticks and its watch-log reply arrives.
            _delayTimer.Start();
        }

        /// <summary>
        /// The viewer asks either for a refresh (page 1, replacing the list) or for the next page;
        /// any other action is ignored.
        /// </summary>
        private void IncrementalViewer_OnLoadActionHandle(VeldaRel.IncrementalViewer.LoadAction loadaction)
        {
            switch (loadaction)
            {
                case VeldaRel.IncrementalViewer.LoadAction.Refresh:
                    IncrementalViewer_OnRefresh();
                    break;
                case VeldaRel.IncrementalViewer.LoadAction.Increase:
                    IncreaseCourseListData();
                    break;
            }
        }

        private void IncrementalViewer_OnRefresh()
        {
            RefreshCourseListData();
        }

        /// <summary>
        /// Sends one list request with the signed-in student's id, newest-modified first. The
        /// command is stored as the latest before it starts, so a reply that arrives for any
        /// earlier request fails the reference check in CourseList_NotifyResult.
        /// </summary>
        private void PostNewCourseListCommand(HandleType type, int classId, int subjectId, DateTime? startTime, DateTime? endTime, int pageIndex, int pageSize, string keyword, int gradeId, int courseTypese)
        {
            var command = new CommandOfCourseListOfMyClassInStudent
            {
                HandleType = type,
                DeliveryParam = new ClassCourseParams
                {
                    ClassId = classId,
                    SubjectId = subjectId,
                    StudentId = App.UserConfigInfos().Id,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    StartTime = startTime,
                    EndTime = endTime,
                    OrderBy = SiteConst.ModifyTimeOrderBy,
                    OrderAsc = false,
                    KeyWord = keyword,
                    GradeId = gradeId,
                    CourseTypes = courseTypese
                }
            };
            _latestCourseListCmd = command;
            command.NotifyResult += CourseList_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// Only the reply to the latest request is handled. The viewer is told of it, including
        /// failures, before anything else. On failure only FirstLoad switches the list to its
        /// failed layout. Refresh and IncreaseLoad failures just toast.
        /// </summary>
        private void CourseList_NotifyResult(Command cmd)
        {
            // Reference equality means that even an identical earlier request is dropped once a
            // newer one has been posted.
            if (!ReferenceEquals(cmd, _latestCourseListCmd))
            {
                return;
            }
            // The viewer is notified before the result is checked, so it learns of failed loads as
            // well as successful ones.
            IncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // On success Model is a paged list. A null or empty Items counts as empty; for
            // example, a page 4 reply with no items leaves the pages already shown unchanged.
            var items = ((PagedList<ClassCourseListOfStudentModel>)cmd.Model).Items;
            bool isEmpty = items == null || items.Count == 0;
            switch (cmd.HandleType)
            {
                // First load replaces the list and tells the user when there are no courses.
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(1, LoadState.Success);
                    _courseListViewModel.Reset();
                    if (isEmpty)
                    {
                        ToastMessage("暂无课件列表.");
                        return;
                    }
                    _courseListViewModel.AddCourseList(items, _classType);
                    break;
                // Refresh also replaces the list, but an empty result just leaves it cleared with
                // no toast.
                case HandleType.Refresh:
                    _courseListViewModel.Reset();
                    if (isEmpty)
                    {
                        return;
                    }
                    _courseListViewModel.AddCourseList(items, _classType);
                    break;
                // Page loads append without a reset, so earlier pages stay in the list.
                case HandleType.IncreaseLoad:
                    if (isEmpty)
                    {
                        return;
                    }
                    _courseListViewModel.AddCourseList(items, _classType);
                    break;
            }
        }

        /// <summary>
        /// Requests one course's details for the signed-in student; CourseDetails_NotifyResult
        /// fills the detail view model from the reply.
        /// </summary>
        private void PostNewCourseDetailsCommand(int courseId)
        {
            var command = new CommandOfCourseDetailsOfMyClassInStudent
            {
                UriParam = new CourseDetailsOfStudentParam
                {
                    StudentId = App.UserConfigInfos().Id,
                    CourseId = courseId
                }
            };
            command.NotifyResult += CourseDetails_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void CourseDetails_NotifyResult(Command cmd)
        {
            // A reply is applied only if its requested course is still the one selected; replies
            // for courses clicked earlier are dropped.
            var requested = (CourseDetailsOfStudentParam)cmd.UriParam;
            if (requested == null || requested.CourseId != _detailsViewModel.CourseId)
            {
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(2, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var detail = (ClassCourseDetailOfStudentModel)cmd.Model;
            _detailsViewModel.Name = detail.Name;
            _detailsViewModel.TeacherName = detail.TeacherName;
            // CreateTime is shown as text, for example 2021-03-05 14:07:09 in yyyy-MM-dd HH:mm:ss
            // form.
            _detailsViewModel.CreateTime = detail.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            _detailsViewModel.Duration = detail.Duration;
            _detailsViewModel.CourseContentType = detail.Type;
            _detailsViewModel.SubjectId = detail.SubjectId;
            // The category line joins stage, grade and subject names with no separator.
            _detailsViewModel.CategoryName = PublicBusiness.GetStageName(detail.SchoolStageId)
                                             + PublicBusiness.GetGradeName(detail.GradeId)
                                             + PublicBusiness.GetSubjectName(detail.SubjectId);
            _detailsViewModel.Guid = detail.Guid;
            _detailsViewModel.ExtGuid = detail.ExtendGuid;
            _detailsViewModel.ExtVersion = detail.ExtendVersion;
            _detailsViewModel.ExtFile = detail.FileName;
            _detailsViewModel.RelatedInfoCount = detail.ExtendNum;
            _detailsViewModel.Tag = detail.Tag;
            // The cover image task is stored on the view model and loading is started on it here.
            _detailsViewModel.ImageTask = ImageTask.CreateImageTask(detail.Type, detail.PicUrl, false);
            ImageLoader.LoadImage(_detailsViewModel.ImageTask);
            var param = (CourseDetailsOfStudentParam)cmd.UriParam;
            _detailsViewModel.CourseId = param.CourseId;
            // Comment info is requested only after the details have been applied, so its reply
            // finds the course fields filled in.
            PostNewGetCourseCommentInfoCommand(_detailsViewModel.CourseId, _classId);
        }

        /// <summary>
        /// Requests rating and comment settings for this course in this class for the signed-in
        /// account, with a fixed type code.
        /// </summary>
        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            var command = new CommandOfGetCourseCommentInfo
            {
                DeliveryParam = new CourseCommentInfoParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    CourseId = courseId,
                    ClassId = classId,
                    TypeCode = 2
                }
            };
            command.NotifyResult += GetCourseCommentInfo_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// On success the detail grid is shown as loaded and the rating fields are set; then,
        /// depending on the class type, the question list step starts.
        /// </summary>
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(2, LoadState.Failed);
                return;
            }

            ShowLoadStateLayout(2, LoadState.Success);
            var info = (CourseCommentInfoModel)cmd.Model;
            // IsOpen is read twice: any nonzero value turns comments on, and the same int is cast
            // to CommentMode.
            _detailsViewModel.IsOpenComment = info.IsOpen != 0;
            _detailsViewModel.Mode = (CommentMode)info.IsOpen;
            _detailsViewModel.IsComment = info.IsComment;
            _detailsViewModel.RatingScore = Convert.ToDouble(info.Average);
            _detailsViewModel.RatingScoreOfStudent = Convert.ToDouble(info.AverageOfStudent);
            _detailsViewModel.RatingScoreOfTeacher = Convert.ToDouble(info.AverageOfTeacher);
            ShowLoadStateLayout(3, LoadState.Loading);
            var classType = _detailsViewModel.ClassType;
            // Only these three class types load a question list; any other type marks step 3 as
            // done without sending a request.
            if (classType == ClassTypeCode.Normal || classType == ClassTypeCode.Trial || classType == ClassTypeCode.Shiyong)
            {
                PostNewAnswerListCommand(_classId, _detailsViewModel.CourseId);
            }
            else
            {
                ShowLoadStateLayout(3, LoadState.Success);
            }
        }

        /// <summary>
        /// Requests every answer record for the course in one page: page 1 with int.MaxValue as
        /// page size.
        /// </summary>
        private void PostNewAnswerListCommand(int classId, int courseId)
        {
            var command = new CommandOfCourseDetailsIsListInfoOfMyClassInStudent
            {
                DeliveryParam = new AnswerParams
                {
                    StudentId = App.UserConfigInfos().Id,
                    ClassId = classId,
                    CousreId = courseId,
                    PageIndex = 1,
                    PageSize = int.MaxValue
                }
            };
            command.NotifyResult += ListInfo_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// On success the question items are replaced with the reply's items, and the list box
        /// scrolls back to its first item.
        /// </summary>
        private void ListInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(3, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            ShowLoadStateLayout(3, LoadState.Success);
            var answers = ((PagedList<AnswerListModel>)cmd.Model).Items;
            _detailsViewModel.ResetQuestions();
            _detailsViewModel.Add(answers);
            if (QuestionListBox.Items.Count > 0)
            {
                QuestionListBox.ScrollIntoView(QuestionListBox.Items[0]);
            }
        }

        /// <summary>
        /// Asks for the page after the last one loaded; for example, with PageIndex 2 it requests
        /// page 3 as an IncreaseLoad.
        /// </summary>
        private void IncreaseCourseListData()
        {
            PostCourseListCommand(HandleType.IncreaseLoad, _courseListViewModel.PageIndex + 1);
        }

        /// <summary>
        /// Refresh hides the detail pane and reloads page 1, which replaces the current list when
        /// it succeeds.
        /// </summary>
        private void RefreshCourseListData()
        {
            ShowDetailGrid(false);
            PostCourseListCommand(HandleType.Refresh, 1);
        }

        /// <summary>
        /// Play button inside a list item: the button's Tag holds the course, and a Tag that is not
        /// a SubjectCoursesInfos is ignored.
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var course = ((Button)sender).Tag as SubjectCoursesInfos;
            if (course == null)
            {
                return;
            }
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = course.CourseContentType,
                Name = course.Name,
                Course = null,
                ClassId = _classId,
                CourseId = course.Id,
                Guid = course.Guid,
                IsNewCourse = course.IsNewCourse,
                IsRelatedCourse = false,
                NeedWatchLog = true,
                NeedComment = true
            };
            OnPlayCourse(info);
        }

        /// <summary>
        /// Play button in the detail pane; it reads the course from the detail view model and uses
        /// the new-course flag saved at selection time.
        /// </summary>
        private void Detail_OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = _detailsViewModel.CourseContentType,
                Name = _detailsViewModel.Name,
                Course = null,
                ClassId = _classId,
                CourseId = _detailsViewModel.CourseId,
                Guid = _detailsViewModel.Guid,
                IsNewCourse = _isNewCourse,
                IsRelatedCourse = false,
                NeedWatchLog = true,
                NeedComment = true
            };
            OnPlayCourse(info);
        }

        /// <summary>
        /// Video courses go to the video player; every other type opens in PlayerViewer, not in
        /// preview mode, with questions allowed, and with the related-course setting taken from the
        /// info.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                PlayVideoCourse(DradarelClientType.Student, info);
            }
            else
            {
                ShowPlayerViewer(false, true, info.IsRelatedCourse);
                _playerViewer.OpenCourse(DradarelClientType.Student, info);
            }
        }

        /// <summary>
        /// Creates the player once and reuses it while it exists. It is hooked, registered as a
        /// sponsor and added to the view container, and these are undone on go back.
        /// </summary>
        private void ShowPlayerViewer()
        {
            if (_playerViewer != null)
            {
                return;
            }
            _playerViewer = new PlayerViewer();
            _playerViewer.UpdateQuestion += _playerViewer_UpdateQuestion;
            _playerViewer.Goback += PlayerViewer_OnGoback;
            App.InClassStudent().AddSponsor(_playerViewer);
            App.ViewContainer().Add(_playerViewer);
        }

        private void ShowPlayerViewer(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            ShowPlayerViewer();
            _playerViewer.SetPlayerMode(isPreview, canHasQuestion, isRelevantCourse);
        }

        /// <summary>
        /// Clears the new flag on the list when the player says the watch was logged. It then
        /// removes the sponsor and hides the player; HidePlayerViewer does not remove the sponsor
        /// itself.
        /// </summary>
        private void PlayerViewer_OnGoback(int courseId, bool isWacthLog)
        {
            if (isWacthLog)
            {
                UpdateWatchLog(courseId);
            }
            App.InClassStudent().RemoveSponsor(_playerViewer);
            HidePlayerViewer();
        }

        /// <summary>
        /// Removes and unhooks the player and drops it, so the next play builds a new one.
        /// </summary>
        private void HidePlayerViewer()
        {
            if (_playerViewer == null)
            {
                return;
            }
            App.ViewContainer().Remove(_playerViewer);
            _playerViewer.UpdateQuestion -= _playerViewer_UpdateQuestion;
            _playerViewer.Goback -= PlayerViewer_OnGoback;
            _playerViewer = null;
        }

        /// <summary>
        /// Forwards an answered-question count from the player to UpdateQuestion.
        /// </summary>
        private void _playerViewer_UpdateQuestion(int courseId, int answerCount)
        {
            UpdateQuestion(courseId, answerCount);
        }

        /// <summary>
        /// Opens the video in the video player viewer, creating it first if needed.
        /// </summary>
        private void PlayVideoCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            ShowBaiduVideoPlayer();
            _baiduVideoPlayerViewer.OpenVideoCourse(userType, info);
        }

        /// <summary>
        /// Created at most once while open, then registered as a sponsor and added to the view
        /// container; HideBaiduVideoPlayer undoes all three.
        /// </summary>
        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer != null)
            {
                return;
            }
            _baiduVideoPlayerViewer = new BaiduVideoPlayerViewer();
            _baiduVideoPlayerViewer.Goback += BaiduVideoPlayer_OnGoback;
            App.InClassStudent().AddSponsor(_baiduVideoPlayerViewer);
            App.ViewContainer().Add(_baiduVideoPlayerViewer);
        }

        private void HideBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                return;
            }
            App.InClassStudent().RemoveSponsor(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer.Goback -= BaiduVideoPlayer_OnGoback;
            App.ViewContainer().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        /// <summary>
        /// Clears the list item's new flag when a watch log is reported, then closes and drops the
        /// video player.
        /// </summary>
        private void BaiduVideoPlayer_OnGoback(int courseId, bool isWacthLog)
        {
            if (isWacthLog)
            {
                UpdateWatchLog(courseId);
            }
            HideBaiduVideoPlayer();
        }

        /// <summary>
        /// Queues a non-video course for caching. The download URL joins the stream media root with
        /// the course's source path, and the cache info is passed by ref before the downloader
        /// starts.
        /// </summary>
        private void OnDownloadCourse(object sender, RoutedEventArgs e)
        {
            var course = ((Button)sender).Tag as SubjectCoursesInfos;
            if (course == null)
            {
                return;
            }
            if (course.CourseContentType == DradarelCourseContentType.Video)
            {
                ToastMessage("视频课件不能下载。");
                return;
            }
            var cacheInfo = new DradarelCacheCourseInfo
            {
                content_version = course.CourseFileVersion,
                name = course.Name,
                guid = course.Guid,
                course_id = course.Id,
                class_id = _classId
            };
            ToastMessage(cacheInfo.name + "开始下载");
            App.DradarelCourseDownloader().Append(PublicBusiness.RootUrlListModel.StreamMediaSrcUrl + course.SourceFileUrl, ref cacheInfo);
            App.DradarelCourseDownloader().StartDownload();
        }

        /// <summary>
        /// Marking the stylus-down event handled stops it routing further up the tree, so ancestors
        /// of the play and download buttons only see it if they listen for handled events.
        /// </summary>
        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Opens the question control at the tapped answer's Index within the detail view model's
        /// items.
        /// </summary>
        private void PullListBox_OnClickItem(ListBoxItem sender)
        {
            var answer = (TestAnswerInfos)sender.Content;
            if (answer == null)
            {
                return;
            }
            OnAnswerQuestion(_classId, _detailsViewModel.CourseId, _detailsViewModel.Items, answer.Index, _detailsViewModel.CanAnswer);
        }

        /// <summary>
        /// Opens the question control at the first question, unless the selected course has no
        /// questions.
        /// </summary>
        private void OnAnswerQuestion(object sender, RoutedEventArgs e)
        {
            if (_detailsViewModel.QuestionCount == 0)
            {
                ToastMessage("当前没有测验题");
                return;
            }
            OnAnswerQuestion(_classId, _detailsViewModel.CourseId, _detailsViewModel.Items, 0, _detailsViewModel.CanAnswer);
        }

        /// <summary>
        /// Creates the question control if needed and then configures it; Config needs the instance
        /// that ShowAnswerQuestionControl creates.
        /// </summary>
        protected virtual void OnAnswerQuestion(int classId, int courseId, IList<TestAnswerInfos> list, int index, bool canAnswer)
        {
            IntoAnswerQuestionControl();
            _answerQuestionControl.Config(classId, courseId, list, index, canAnswer);
        }

        private void IntoAnswerQuestionControl()
        {
            ShowAnswerQuestionControl();
        }

        /// <summary>
        /// Built once, hooked for completion and submission, added to the view container and
        /// registered as a sponsor; HideAnswerQuestionControl reverses each of these.
        /// </summary>
        private void ShowAnswerQuestionControl()
        {
            if (_answerQuestionControl != null)
            {
                return;
            }
            _answerQuestionControl = new AnswerOrWatchQuestionControl();
            _answerQuestionControl.Complete += AnswerQuestionControl_OnGoBack;
            _answerQuestionControl.SubmitQuestionEnd += AnswerQuestionControl_OnSubmitQuestionEnd;
            App.ViewContainer().Add(_answerQuestionControl);
            App.InClassStudent().AddSponsor(_answerQuestionControl);
        }

        private void HideAnswerQuestionControl()
        {
            if (_answerQuestionControl == null)
            {
                return;
            }
            App.InClassStudent().RemoveSponsor(_answerQuestionControl);
            App.ViewContainer().Remove(_answerQuestionControl);
            _answerQuestionControl.Complete -= AnswerQuestionControl_OnGoBack;
            _answerQuestionControl.SubmitQuestionEnd -= AnswerQuestionControl_OnSubmitQuestionEnd;
            _answerQuestionControl = null;
        }

        private void AnswerQuestionControl_OnGoBack()
        {
            HideAnswerQuestionControl();
        }

        /// <summary>
        /// After answers are submitted, the list's answer counts are updated and the question list
        /// is reloaded.
        /// </summary>
        private void AnswerQuestionControl_OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            UpdateQuestion(courseId, answerCount);
        }

        /// <summary>
        /// Built once and added to the view container; its GoBack event removes and drops it.
        /// </summary>
        private void ShowPictureWatcher()
        {
            if (_pictureWatcher != null)
            {
                return;
            }
            _pictureWatcher = new PictureWatcher();
            _pictureWatcher.GoBack += PictureWatcher_OnGoBack;
            App.ViewContainer().Add(_pictureWatcher);
        }

        private void HidePictureWatcher()
        {
            if (_pictureWatcher == null)
            {
                return;
            }
            App.ViewContainer().Remove(_pictureWatcher);
            _pictureWatcher.GoBack -= PictureWatcher_OnGoBack;
            _pictureWatcher = null;
        }

        private void PictureWatcher_OnGoBack()
        {
            HidePictureWatcher();
        }

        /// <summary>
        /// Sets the answer count on every list item whose id matches, then reloads questions for
        /// the course in the detail pane. That course is the currently selected one, not
        /// necessarily the courseId passed in.
        /// </summary>
        public void UpdateQuestion(int courseId, int answerCount)
        {
            foreach (SubjectCoursesInfos course in _courseListViewModel.Items)
            {
                if (course.Id == courseId)
                {
                    course.AnswerCount = answerCount;
                }
            }
            PostNewAnswerListCommand(_classId, _detailsViewModel.CourseId);
        }

        /// <summary>
        /// Clears the new flag on every list item with the given id; an empty or null list is
        /// skipped.
        /// </summary>
        public void UpdateWatchLog(int courseId)
        {
            if (_courseListViewModel.Items == null || _courseListViewModel.Items.Count == 0)
            {
                return;
            }
            foreach (SubjectCoursesInfos course in _courseListViewModel.Items)
            {
                if (course.Id == courseId)
                {
                    course.IsNewCourse = false;
                }
            }
        }

        /// <summary>
        /// Shows a message as a toast centered on the screen.
        /// </summary>
        private void ToastMessage(string message)
        {
            Toaster.Toast(message, null, false, 0d, 0d, PlacementMode.Center, 2000);
        }

        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLeftDataGrid(bool visible)
        {
            LeftDataGrid.Visibility = ToVisibility(visible);
        }

        /// <summary>
        /// When loading is null, the waiter's layout state is left as it is and only its visibility
        /// changes; otherwise the state is set to loading (true) or failed (false) first.
        /// </summary>
        private void ShowLeftDataLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                LeftDataLoadWaiting.SetLayoutState(loading.Value);
            }
            LeftDataLoadWaiting.Visibility = ToVisibility(visible);
        }

        private void ShowDetailGrid(bool visible)
        {
            DetailGrid.Visibility = ToVisibility(visible);
        }

        private void ShowCourseListGrid(bool visible)
        {
            IncrementalViewer.Visibility = ToVisibility(visible);
        }

        private void ShowCourseListWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                CourseListLoadWaiting.SetLayoutState(loading.Value);
            }
            CourseListLoadWaiting.Visibility = ToVisibility(visible);
        }

        private void ShowCourseDetailGrid(bool visible)
        {
            CourseDetailGrid.Visibility = ToVisibility(visible);
        }

        private void ShowCourseDetailWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                CourseDetailLoadWaiting.SetLayoutState(loading.Value);
            }
            CourseDetailLoadWaiting.Visibility = ToVisibility(visible);
        }

        private void ShowQuestionListGrid(bool visible)
        {
            QuestionListBox.Visibility = ToVisibility(visible);
        }

        private void ShowQuestionListWaiting(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                QuestionListLoadWaiting.SetLayoutState(loading.Value);
            }
            QuestionListLoadWaiting.Visibility = ToVisibility(visible);
        }

        /// <summary>
        /// Steps are 0 left data, 1 course list, 2 course detail, and any other value the question
        /// list. Loading and Failed hide the step's content and show its waiter in that state;
        /// Success shows the content and hides the waiter.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowLeftDataGrid(false);
                        ShowLeftDataLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowLeftDataGrid(false);
                        ShowLeftDataLoadWaiting(true, false);
                        break;
                    // Step 0 success also puts the course list into its loading state, since the
                    // list request follows.
                    case LoadState.Success:
                        ShowLeftDataGrid(true);
                        ShowLeftDataLoadWaiting(false);
                        ShowCourseListGrid(false);
                        ShowCourseListWaiting(true, true);
                        break;
                }
            }
            else if (step == 1)
            {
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
            else if (step == 2)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowCourseDetailGrid(false);
                        ShowCourseDetailWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowCourseDetailGrid(false);
                        ShowCourseDetailWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowCourseDetailGrid(true);
                        ShowCourseDetailWaiting(false);
                        break;
                }
            }
            else
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowQuestionListGrid(false);
                        ShowQuestionListWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowQuestionListGrid(false);
                        ShowQuestionListWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowQuestionListGrid(true);
                        ShowQuestionListWaiting(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Puts step 0 into loading and reloads page 1 of the course list; the list reply only
        /// changes step 1.
        /// </summary>
        private void OnTryLoadNotice()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            TryLoadCourseListData();
        }

        /// <summary>
        /// Puts the list into loading again and requests page 1 once more.
        /// </summary>
        private void OnTryLoadCourseList()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            TryLoadCourseListData();
        }

        /// <summary>
        /// Requests the details of the selected course again. The details reply then chains comment
        /// info and questions as before.
        /// </summary>
        private void OnTryLoadCourseDetail()
        {
            ShowLoadStateLayout(2, LoadState.Loading);
            PostNewCourseDetailsCommand(_detailsViewModel.CourseId);
        }

        /// <summary>
        /// Requests the selected course's question list again.
        /// </summary>
        private void OnTryLoadQuestionList()
        {
            ShowLoadStateLayout(3, LoadState.Loading);
            PostNewAnswerListCommand(_classId, _detailsViewModel.CourseId);
        }

        /// <summary>
        /// Raises WatchNotice with the given class and subject; the local copy keeps a handler
        /// removed meanwhile from making the call hit null.
        /// </summary>
        protected virtual void OnWatchNotice(int classId, int subjectId)
        {
            var handler = WatchNotice;
            if (handler != null)
            {
                handler(classId, subjectId);
            }
        }

        private void WatchNoticeControl_OnWatchMoreNotice()
        {
            OnWatchNotice(_classId, _subjectId);
        }

        /// <summary>
        /// Opens related content only when the course has a nonblank extension file and a nonzero
        /// related count; otherwise the user gets a toast instead.
        /// </summary>
        private void OnRelevantInfo(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_detailsViewModel.ExtFile) || _detailsViewModel.RelatedInfoCount == 0)
            {
                ToastMessage("当前没有关联内容");
                return;
            }
            relevantInfoControl.Config(_detailsViewModel.ExtGuid, _detailsViewModel.ExtVersion, _detailsViewModel.ExtFile);
            relevantInfoControl.Visibility = Visibility.Visible;
        }

        private void RelevantInfoControl_OnPlayCourse(CoursePlayInfo info)
        {
            OnPlayCourse(info);
        }

        /// <summary>
        /// Return starts a search; other keys pass through unchanged.
        /// </summary>
        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        /// <summary>
        /// The trimmed text is kept in _keyword, so it applies to later refresh and page requests
        /// too.
        /// </summary>
        private void ToSearch()
        {
            _keyword = KeywordTextBox.Text.Trim();
            ShowLoadStateLayout(1, LoadState.Loading);
            FirstLoadCourseList();
        }

        private void OnQuery(object sender, RoutedEventArgs e)
        {
            ShowQueryWindow();
        }

        /// <summary>
        /// The window opens with the current grade and type already chosen. Only a result reporting
        /// success replaces the query and reloads page 1; a cancel keeps the old filter and list.
        /// </summary>
        private void ShowQueryWindow()
        {
            var query = SubjectCourseQueryWindow.Show(Application.Current.MainWindow, _query.GradeId, (DradarelCourseContentType)_query.DradarelType, _classId, _subjectId);
            if (query.Suc)
            {
                _query = query;
                ShowLoadStateLayout(1, LoadState.Loading);
                FirstLoadCourseList();
            }
        }

        /// <summary>
        /// Builds the viewer once, hooks its rating and completion events, and adds it to the view
        /// container.
        /// </summary>
        private void ShowMarkRatingViewer()
        {
            if (_markRatingViewer != null)
            {
                return;
            }
            _markRatingViewer = new MakeRatingAndCommentViewer();
            _markRatingViewer.RatingChanged += MarkRatingViewer_OnRatingChanged;
            _markRatingViewer.Complete += _markRatingViewer_Complete;
            App.ViewContainer().Add(_markRatingViewer);
        }

        private void HideMarkRatingViewer()
        {
            if (_markRatingViewer == null)
            {
                return;
            }
            App.ViewContainer().Remove(_markRatingViewer);
            _markRatingViewer.RatingChanged -= MarkRatingViewer_OnRatingChanged;
            _markRatingViewer.Complete -= _markRatingViewer_Complete;
            _markRatingViewer = null;
        }

        /// <summary>
        /// Mirrors a new rating into the detail view model right away and marks the course as
        /// commented, without reloading comment info.
        /// </summary>
        private void MarkRatingViewer_OnRatingChanged(double rating)
        {
            _detailsViewModel.RatingScoreOfStudent = rating;
            _detailsViewModel.IsComment = true;
        }

        private void _markRatingViewer_Complete()
        {
            HideMarkRatingViewer();
        }

        /// <summary>
        /// ShowMarkRatingViewer has to run first, because Config below needs the instance it
        /// creates. The config is filled from the ratings last loaded or last set.
        /// </summary>
        private void OnMarkRating(object sender, RoutedEventArgs e)
        {
            ShowMarkRatingViewer();
            var config = new CommentConfigInfo
            {
                IsStudent = true,
                IsGetInfo = true,
                Mode = _detailsViewModel.Mode,
                Rating = _detailsViewModel.RatingScore,
                RatingOfTeacher = _detailsViewModel.RatingScoreOfTeacher,
                RatingOfStudent = _detailsViewModel.RatingScoreOfStudent,
                IsComment = _detailsViewModel.IsComment
            };
            _markRatingViewer.Config(config, _detailsViewModel.CourseId, _classId);
        }

        /// <summary>
        /// Video courses are logged by guid and other types by course id. Both replies go to the
        /// same handler.
        /// </summary>
        private void PostAddStudentWatchLogCommand(int classId, int courseId, string guid, DradarelCourseContentType type)
        {
            if (type == DradarelCourseContentType.Video)
            {
                var command = new CommandOfAddWatchLogByGuid
                {
                    UriParam = new StudentVedioCourseWatchLogParam
                    {
                        ClassId = classId,
                        Guid = guid,
                        StudentId = App.UserConfigInfos().Id
                    }
                };
                command.NotifyResult += AddWatchLog_NotifyResult;
                BusinessCommandManager.Start(command);
            }
            else
            {
                var command = new CommandOfAddWatchLog
                {
                    UriParam = new StudentCourseWatchLogParam
                    {
                        ClassId = classId,
                        CourseId = courseId,
                        StudentId = App.UserConfigInfos().Id
                    }
                };
                command.NotifyResult += AddWatchLog_NotifyResult;
                BusinessCommandManager.Start(command);
            }
        }

        /// <summary>
        /// Any reply, success or failure, loads the selected course's details; this is how the
        /// detail pane gets filled after a course is picked.
        /// </summary>
        private void AddWatchLog_NotifyResult(Command cmd)
        {
            PostNewCourseDetailsCommand(_detailsViewModel.CourseId);
        }

        /// <summary>
        /// Disables the whole control and shows the list waiter without changing its state while
        /// the class's grades are fetched.
        /// </summary>
        private void PostNewGetGradeByClassIdInStudentCommand(int classId)
        {
            IsEnabled = false;
            ShowCourseListWaiting(true);
            var command = new CommandOfGetGradeByClassIdInStudent { UriParam = classId };
            command.NotifyResult += GetGradeByClassIdInStudent_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// The control is re-enabled before the result is checked, so a failure still unlocks it.
        /// On success the grade list and class id are stored in shared settings, and then the query
        /// window opens.
        /// </summary>
        private void GetGradeByClassIdInStudent_NotifyResult(Command cmd)
        {
            IsEnabled = true;
            ShowCourseListWaiting(false);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            PublicBusiness.GradeListInSubject = (List<GradeModel>)cmd.Model;
            App.UserConfigInfos().ClassIdInStuSubject = (int)cmd.UriParam;
            ShowQueryWindow();
        }
    }
}
