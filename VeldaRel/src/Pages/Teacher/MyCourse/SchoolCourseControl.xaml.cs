/*
 * Runs a browser over a resource pool with three switchable lists (courses, learn plans and
 * teaching designs), a detail pane, and overlay viewers for playing, publishing, quiz questions
 * and rating. Each list load builds a command from the shared filter state (_query, _keyword,
 * _sortType and the DateFilter control) and starts it through BusinessCommandManager. A
 * NotifyResult callback then fills the list view model for the active _resourceType. Selecting an
 * item resets _detailsViewModel and starts _delayTimer, and the tick starts a chain of requests,
 * each fired from the previous reply: watch log, detail, comment info, then the published class
 * list. ShowLoadStateLayout turns a step number and a LoadState into which waiting and content
 * panels are visible. Config must run before any filter or load handler, because it is what
 * creates _query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
using VeldaRel.IncrementalViewer;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Query;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Util.Paged;
using VeldaRel.VideoImport;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 课程库控件
    /// </summary>
    public partial class SchoolCourseControl
    {
        private const CourseSourceType SourceType = CourseSourceType.Resource;
        /// <summary>
        /// Set by the first Config call, so later calls return at once and do not reset filters or
        /// reload the list.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Holds the school, stage, grade, subject and content-type filter sent with every list
        /// request. It is null until ResetResourceListAndQuery runs, so list loads and OnQuery need
        /// Config or a list switch to have run first.
        /// </summary>
        private SchoolCourseQuery _query;
        /// <summary>
        /// Sort code sent as SortType: 1 for the first sort entry (also the reset value), 2 for the
        /// second.
        /// </summary>
        private int _sortType;
        /// <summary>
        /// Trimmed search text, captured only when a search or sort change happens, so text typed
        /// into KeywordTextBox without pressing Return is not sent by refresh or paging loads.
        /// </summary>
        private string _keyword;
        private readonly SchoolCourseListViewModel _schoolCourseListViewModel = new SchoolCourseListViewModel();
        private readonly LearnPlanListViewModel _planListViewModel = new LearnPlanListViewModel();
        private readonly TeachDesignListViewModel _designListViewModel = new TeachDesignListViewModel();
        /// <summary>
        /// Shared by every detail load whatever the resource type. It is bound once to
        /// CourseDetailGrid and overwritten field by field by the detail, comment and class-list
        /// replies.
        /// </summary>
        private readonly ResourceDetailViewModel _detailsViewModel = new ResourceDetailViewModel();
        /// <summary>
        /// The detail request chain starts from this timer's tick, not directly from the item
        /// click.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        private TestQuestionsControl _testQuestionsControl;
        private PublishCourseControl _publishCourseControl;
        private MakeRatingAndCommentViewer _markRatingViewer;
        /// <summary>
        /// Chooses which list view model, list command and detail command are used. It starts as
        /// Course, which matches the list view model that Config binds.
        /// </summary>
        private ResourceType _resourceType = ResourceType.Course;

        public SchoolCourseControl()
        {
            InitializeComponent();

            // Hooked once here. Every later _delayTimer.Start from an item click ends up in this
            // handler.
            _delayTimer.TimerTick += _delayTimer_TimerTick;

            // The detail grid keeps this one view model for the control's whole life. Only the
            // list viewer's DataContext is swapped when the resource type changes.
            CourseDetailGrid.DataContext = _detailsViewModel;
            ShowCourseDetailLayout(false);
        }

        /// <summary>
        /// Reads Id and ResourceType from _detailsViewModel when the tick fires, so it always acts
        /// on the item most recently stored by the click handler. Courses and homework first log a
        /// watch, and that reply then requests the detail. Plans and designs request the detail
        /// directly.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (_detailsViewModel.ResourceType == ResourceType.Course ||
                _detailsViewModel.ResourceType == ResourceType.Homework)
            {
                PostAddTeacherWatchLogCommand(_detailsViewModel.Id);
            }
            else
            {
                PostNewGetResourceCourseDetailCommand(_detailsViewModel.Id, _detailsViewModel.ResourceType);
            }
            return true;
        }


        public void Config()
        {
            // Guard so that a second Config call keeps the current filters, list and selection.
            if (_inited) return;

            SetCourseSourceType();

            // Set before the reset and first load, so a reentrant call during loading cannot
            // repeat them.
            _inited = true;
            // Must come before FirstLoadResourceCourseList: it creates _query and sets _sortType
            // to 1 and _keyword to empty, which the list command reads.
            ResetResourceListAndQuery();

            // Config always binds the course list because _resourceType starts as Course. Later
            // list switches rebind the viewer in the OnSelect handlers.
            CourseIncrementalViewer.DataContext = _schoolCourseListViewModel;
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        public void SetCourseSourceType()
        {
            // Clears the incremental viewer and hides the detail pane, so no stale selection or
            // detail stays visible.
            CourseIncrementalViewer.Reset();
            ShowCourseDetailLayout(false);
            PublishClassListGrid.Visibility = Visibility.Visible;
        }

        //排序
        private void OnSort(object sender, RoutedEventArgs e)
        {
            SortTypePopup.IsOpen = true;
        }

        /// <summary>
        /// Used by the sort popup. It also picks up the current search box text, so changing the
        /// sort searches with whatever keyword is typed.
        /// </summary>
        private void SelectSortType(int sortType, string sortName)
        {
            _sortType = sortType;
            _keyword = KeywordTextBox.Text.Trim();
            SortButton.Content = sortName;
            // Step 0 is the list area: Loading hides the list and shows its waiting panel until
            // the reply arrives.
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        //排序选择
        private void SortTypeSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The popup closes on any selection change, including the one caused by resetting
            // SelectedIndex below.
            SortTypePopup.IsOpen = false;
            var listbox = sender as ListBox;
            if (listbox == null) return;
            // Skips the second event raised when SelectedIndex is set back to -1 at the end of
            // this handler.
            if (listbox.SelectedIndex < 0) return;

            // Maps list position to sort code: position 0 gives code 1 and position 1 gives code
            // 2. Any other position is ignored.
            switch (listbox.SelectedIndex)
            {
                case 0: SelectSortType(1, "最新"); break;
                case 1: SelectSortType(2, "最热"); break;
            }
            // Clearing the selection lets the user pick the same entry again and still get a
            // SelectionChanged event.
            listbox.SelectedIndex = -1;
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return starts a search; other keys are left to the text box.
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        /// <summary>
        /// Takes the trimmed box text (for example "  algebra " becomes "algebra") and reloads from
        /// page 1 with the current sort, query and date filter.
        /// </summary>
        private void ToSearch()
        {
            _keyword = KeywordTextBox.Text.Trim();
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadResourceCourseList();

        }

        //查询
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // Each dialog is preloaded with the current school, stage, grade and subject so the
            // user edits the active filter rather than starting blank. A cancelled dialog leaves
            // _query and the list as they were.
            if (_resourceType == ResourceType.Course)
            {
                // The course dialog takes DradarelType cast to DradarelCourseContentType. A confirmed result
                // replaces _query entirely, DradarelType included.
                var result = SchoolCourseQueryWindow.Show(App.Current.MainWindow, _query.SchoolId, _query.StageId,
                    _query.GradeId, _query.SubjectId, (DradarelCourseContentType)_query.DradarelType);

                // Only a confirmed dialog swaps the filter and reloads; the list is reloaded from
                // page 1, not appended.
                if (result.Suc)
                {
                    _query = result;

                    ShowLoadStateLayout(0, LoadState.Loading);
                    FirstLoadResourceCourseList();
                }
            }
            else
            {
                // The plan/design dialog has no content type. Its fields are copied onto the
                // existing _query, so DradarelType keeps its value.
                var result = PlanDesignQueryWindow.Show(App.Current.MainWindow, _query.SchoolId, _query.StageId,
                    _query.GradeId, _query.SubjectId);

                if (result.Suc)
                {
                    _query.SchoolId = result.SchoolId;
                    _query.SchoolName = result.SchoolName;
                    _query.GradeId = result.GradeId;
                    _query.GradeName = result.GradeName;
                    _query.SubjectId = result.SubjectId;
                    _query.SchoolName = result.SubjectName;
                    _query.StageId = result.StageId;
                    _query.StageName = result.StageName;
                    // Marks the kept query object as coming from a confirmed dialog, like the
                    // object the course dialog returns.
                    _query.Suc = true;
                    ShowLoadStateLayout(0, LoadState.Loading);
                    FirstLoadResourceCourseList();
                }
            }
        }

        /// <summary>
        /// Any date change reloads the first page. The list commands read DateFilter directly when
        /// they are built, so no date state is kept in this control.
        /// </summary>
        private void DateFilter_OnDateSelectionChanged()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        private void OnUpload(object sender, RoutedEventArgs e)
        {
            // The upload dialog gets true for the plan list and false otherwise, so from the
            // design list it uploads a design.
            var isPlan = _resourceType == ResourceType.Plan;
            var result = UploadPlanDesignWindow.Show(isPlan);
            if (result)
            {
                // A successful upload hides any open detail and refreshes page 1 of the current
                // list in place, keeping the filters.
                ShowCourseDetailLayout(false);
                RefreshLoadResourceCourseList();
            }
        }

        /// <summary>
        /// Asks for every class the resource identified by guid is published to. It uses one page
        /// sized int.MaxValue, sorted by creation time newest first (OrderAsc false).
        /// </summary>
        private void PostNewGetPublishClassListCommand(string guid)
        {
            var cmd = new CommandOfGetCloudCoursePublishClassList
            {
                DeliveryParam = new CloudCoursePublishClassListParam
                {
                    Guid = guid,
                    OrderAsc = false,
                    OrderBy = SiteConst.CreateTimeOrderBy,
                    PageIndex = 1,
                    PageSize = int.MaxValue,
                }
            };
            cmd.NotifyResult += ClassList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void ClassList_NotifyResult(Command cmd)
        {
            // Step 2 is the published-class panel. A failure shows its failed state and a toast,
            // and leaves any rows already shown.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(2, LoadState.Failed);
            }
            else
            {
                // Success first switches the panel to content. An empty or null list then returns
                // early, so Items and PublishCount are not touched by this handler.
                ShowLoadStateLayout(2, LoadState.Success);
                var classlist = (IList<ClassListModel>)cmd.Model;
                if (classlist == null || classlist.Count == 0)
                {
                    return;
                }
                // Items is cleared and refilled in the reply order. PublishCount equals the number
                // of rows returned: for example 3 classes give PublishCount 3 and three rows.
                _detailsViewModel.Items.Clear();
                _detailsViewModel.PublishCount = classlist.Count;
                foreach (var x in classlist)
                {
                    _detailsViewModel.Items.Add(new PublishClassInfos
                    {
                        Name = x.Name,
                        GradeName = x.GradeName,
                        SchoolStageName = x.SchoolStageName,
                        SchoolName = x.SchoolName,
                        Id = x.Id,
                        CreateTime = x.CreateTime,
                        Date = x.CreateTime.ToString("yyyy-MM-dd"),
                    });
                }
            }
        }

        /// <summary>
        /// Routes by resource type: courses and homework use the course detail command, plans and
        /// designs use the plan/design detail command. Any other type starts no request.
        /// </summary>
        private void PostNewGetResourceCourseDetailCommand(int id, ResourceType type)
        {
            switch (type)
            {
                case ResourceType.Course:
                case ResourceType.Homework:
                    {
                        var cmd = new CommandOfGetResourceCourseDetail
                        {
                            UriParam = new CourseDetailParams { CourseId = id, TeacherId = App.UserConfigInfos().Id }
                        };
                        cmd.NotifyResult += GetResourceCourseDetail_NotifyResult;
                        BusinessCommandManager.Start(cmd);
                    }
                    break;
                case ResourceType.Plan:
                case ResourceType.Design:
                    {
                        var cmd = new CommandOfGetPlanDesignDetail
                        {
                            UriParam =
                                new PlanDesignDetailParams
                                {
                                    LearnPlanId = id,
                                    TeacherId = App.UserConfigInfos().Id,
                                    Type = (int)type
                                }
                        };
                        cmd.NotifyResult += GetPlanDesignDetail_NotifyResult;
                        BusinessCommandManager.Start(cmd);
                    }
                    break;
            }

        }

        /// <summary>
        /// Course and homework detail reply. On failure the step-1 detail area shows its failed
        /// state and the chain stops. On success the fields are copied into the shared view model
        /// and the comment-info request is started.
        /// </summary>
        private void GetResourceCourseDetail_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(1, LoadState.Failed);
            }
            else
            {
                // Model is cast without a null check, so a successful reply is expected to carry a
                // SchoolCourseDetailModel.
                var model = (SchoolCourseDetailModel)cmd.Model;
                _detailsViewModel.Name = model.Name;
                // Id is taken from the reply, so the Id used by later requests in the chain is the
                // one the server returned.
                _detailsViewModel.Id = model.Id;
                _detailsViewModel.TeacherName = model.AccountName;
                _detailsViewModel.WatchCount = model.WatchCount;
                _detailsViewModel.SubjectId = model.SubjectId;
                _detailsViewModel.SubjectName = PublicBusiness.GetSubjectName(model.SubjectId);
                _detailsViewModel.QuestionCount = model.QuestionCount;
                // Full date and time is kept here, unlike the day-only Date used for class rows.
                _detailsViewModel.CreateTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                _detailsViewModel.Duration = model.Duration;
                _detailsViewModel.Guid = model.Guid;
                _detailsViewModel.CourseContentType = model.Type;
                _detailsViewModel.ExtGuid = model.ExtendGuid;
                _detailsViewModel.ExtVersion = model.ExtendVersion;
                _detailsViewModel.ExtFile = model.FileName;
                _detailsViewModel.RelatedInfoCount = model.ExtendNum;
                _detailsViewModel.StageId = model.SchoolStageId;
                _detailsViewModel.StageName = model.SchoolStageName;
                _detailsViewModel.GradeId = model.GradeId;
                _detailsViewModel.GradeName = model.GradeName;
                // Built by plain concatenation without separators: a stage "Senior", grade "One"
                // and subject "Math" give "SeniorOneMath". The subject name comes from
                // PublicBusiness for courses, but from the reply for plans and designs.
                _detailsViewModel.CategoryName = model.SchoolStageName + model.GradeName + PublicBusiness.GetSubjectName(model.SubjectId);
                _detailsViewModel.IsOwn = model.IsOwn;
                _detailsViewModel.Tag = model.Tag;
                // The image task is made from the content type and picture URL and loading starts
                // at once, so the thumbnail can arrive after the text fields.
                _detailsViewModel.ImageTask = ImageTask.CreateImageTask(model.Type, model.PicUrl, false);
                ImageLoader.LoadImage(_detailsViewModel.ImageTask);
                // Class id 0 asks for course-level comment info and is not tied to one class; the
                // step-1 success state is only shown once that reply arrives.
                PostNewGetCourseCommentInfoCommand(_detailsViewModel.Id, 0);
            }
        }

        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            var cmd = new CommandOfGetCourseCommentInfo
            {
                DeliveryParam = new CourseCommentInfoParams { AccountId = App.UserConfigInfos().Id, CourseId = courseId, ClassId = classId, TypeCode = 1 }
            };
            cmd.NotifyResult += GetCourseCommentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Final step of the course detail load. Only after the comment info arrives does the
        /// detail area switch to content, and the published-class load is then started with the
        /// Guid stored from the detail reply.
        /// </summary>
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(1, LoadState.Failed);
            }
            else
            {
                var model = (CourseCommentInfoModel)cmd.Model;
                _detailsViewModel.IsComment = model.IsComment;
                // The same IsOpen int drives two fields: any nonzero value turns IsOpenComment on,
                // and the raw value is cast to CommentMode. For example 0 gives false and mode 0.
                _detailsViewModel.IsOpenComment = model.IsOpen != 0;
                _detailsViewModel.Mode = (CommentMode)model.IsOpen;
                // Average rating from the server; the rating viewer may overwrite it later without
                // a reload.
                _detailsViewModel.RatingScore = model.Average;

                ShowLoadStateLayout(1, LoadState.Success);
                // Step 2 also forces the course info panel visible and hides the detail waiting
                // panel before showing the class-list waiting state.
                ShowLoadStateLayout(2, LoadState.Loading);
                PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
            }
        }

        /// <summary>
        /// Plan and design detail reply, shown through step 4. That step hides the course info
        /// panel and toggles the separate resource info panel, so course-only fields such as
        /// duration or class list are not shown for plans and designs.
        /// </summary>
        private void GetPlanDesignDetail_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(4, LoadState.Failed);
            }
            else
            {
                // The layout switches to success before the fields are filled. Both happen in the
                // same call, so the panel is shown with the new values.
                ShowLoadStateLayout(4, LoadState.Success);
                var model = (PlanDesignDetailModel)cmd.Model;
                _detailsViewModel.Name = model.Name;
                _detailsViewModel.Id = model.Id;
                _detailsViewModel.TeacherName = model.AccountName;
                _detailsViewModel.IsOwn = model.IsOwn;
                _detailsViewModel.SubjectId = model.SubjectId;
                _detailsViewModel.SubjectName = PublicBusiness.GetSubjectName(model.SubjectId);
                _detailsViewModel.CreateTime = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
                _detailsViewModel.StageId = model.SchoolStageId;
                _detailsViewModel.StageName = model.SchoolStageName;
                _detailsViewModel.GradeId = model.GradeId;
                _detailsViewModel.GradeName = model.GradeName;
                _detailsViewModel.CategoryName = model.SchoolStageName + model.GradeName + model.SubjectName;
                _detailsViewModel.FileSize = model.FileSize;
            }

        }

        /// <summary>
        /// Builds the play request shared by the list's play button and the detail pane's play
        /// button. Every request made here is marked as not a related course and as needing a watch
        /// log and comments.
        /// </summary>
        private void DoPlayCourse(PlayType type, DradarelCourseContentType contentType, string name, DradarelCourse course, int classId,
            int courseId, string guid, bool isNewCourse)
        {
            var courseInfo = new CoursePlayInfo
            {
                PlayType = type,
                ContentType = contentType,
                Name = name,
                Course = course,
                ClassId = classId,
                CourseId = courseId,
                Guid = guid,
                IsNewCourse = isNewCourse,
                IsRelatedCourse = false,
                NeedWatchLog = true,
                NeedComment = true,
            };

            OnPlayCourse(courseInfo);
        }

        /// <summary>
        /// Virtual so a derived control can route playback elsewhere. Video content goes to the
        /// separate video viewer; every other content type goes to PlayerViewer.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                ShowBaiduVideoPlayer();
                // The video viewer is given no player mode, unlike PlayerViewer below.
                _baiduVideoPlayerViewer.OpenVideoCourse(DradarelClientType.Teacher, info);
            }
            else
            {
                // Opened outside preview and without question support. Only the related-course
                // flag comes from the request.
                ShowPlayerViewer(false, false, info.IsRelatedCourse);
                _playerViewer.OpenCourse(DradarelClientType.Teacher, info);
            }

        }

        /// <summary>
        /// Creates the player on first use and adds it to the app's view container. A player that
        /// is already shown is reused and only gets its mode reset.
        /// </summary>
        private void ShowPlayerViewer(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            if (_playerViewer == null)
            {
                _playerViewer = new PlayerViewer();
                _playerViewer.FinishRecord += PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord += PlayerViewer_OnContinueRecord;
                _playerViewer.Goback += PlayerViewer_OnGoback;
                // Adding to App.ViewContainer is what makes the player visible; RemovePlayer takes
                // it out of the same container.
                App.ViewContainer().Add(_playerViewer);
            }
            _playerViewer.SetPlayerMode(isPreview, canHasQuestion, isRelevantCourse);
        }

        private void PlayerViewer_OnFinishRecord()
        {
            RemovePlayer();
        }

        private void PlayerViewer_OnContinueRecord(int time)
        {
            RemovePlayer();
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWacthLog)
        {
            RemovePlayer();
        }

        /// <summary>
        /// Shared by all three player exits. It removes the view, unhooks the three handlers and
        /// drops the reference, so the next play builds a fresh player.
        /// </summary>
        private void RemovePlayer()
        {
            if (_playerViewer != null)
            {
                App.ViewContainer().Remove(_playerViewer);
                _playerViewer.FinishRecord -= PlayerViewer_OnFinishRecord;
                _playerViewer.ContinueRecord -= PlayerViewer_OnContinueRecord;
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        /// <summary>
        /// Lazily creates the video viewer and adds it to the view container, reusing it while it
        /// stays open.
        /// </summary>
        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = new BaiduVideoPlayerViewer();
                _baiduVideoPlayerViewer.Goback += _baiduVideoPlayerViewer_Goback;
                App.ViewContainer().Add(_baiduVideoPlayerViewer);
            }
        }

        /// <summary>
        /// Unhooks, removes and drops the video viewer on go-back, so the next video play creates a
        /// new one.
        /// </summary>
        private void _baiduVideoPlayerViewer_Goback(int courseId, bool isWacthLog)
        {
            _baiduVideoPlayerViewer.Goback -= _baiduVideoPlayerViewer_Goback;
            App.ViewContainer().Remove(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer = null;
        }

        /// <summary>
        /// The list item is carried in the button's Tag. A Tag that is not a SchoolCourseInfo is
        /// ignored.
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.Tag as SchoolCourseInfo;
            if (item == null) return;
            // List plays pass no course object, class id 0, an empty guid and isNewCourse false,
            // so the player is driven by the resource id and content type.
            DoPlayCourse(PlayType.Resource, item.CourseContentType, item.Name, null, 0, item.Id, string.Empty, false);
        }

        private void OnDownloadCourse(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.Tag as SchoolCourseInfo;
            if (item == null) return;
            // The true argument and the current user's id go to the download dialog together with
            // the course id.
            DownloadCourseWindow.Show(item.Id, true, App.UserConfigInfos().Id);
        }

        private void OnDownloadPlan(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.Tag as LearnPlanInfo;
            if (item == null) return;
            // Code 1 selects plans, matching the code used when deleting plans.
            var count = DownloadPlanDesignWindow.Show(item.Id, 1);
            // Any result above -1 is stored as the item's new download count, for example 0 or 5.
            // A result of -1 leaves the shown count unchanged.
            if (count > -1)
            {
                item.DownloadCount = count;
            }
        }

        private void OnDownloadDesign(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var item = button.Tag as TeachDesignInfo;
            if (item == null) return;
            // Code 2 selects designs, the same code used for design deletion.
            var count = DownloadPlanDesignWindow.Show(item.Id, 2);
            if (count > -1)
            {
                item.DownloadCount = count;
            }
        }

        //播放详情页面的课程
        private void Detail_OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // Plays whatever the detail view model last loaded, using its content type to pick the
            // video or general player.
            DoPlayCourse(PlayType.Resource, _detailsViewModel.CourseContentType, _detailsViewModel.Name,null, 0, _detailsViewModel.Id, string.Empty, false);
        }


        //相关资源
        private void OnRelevantInfo(object sender, RoutedEventArgs e)
        {
            // Needs both a non-blank file name and a nonzero related count, so a course with a
            // file but a count of 0 still shows the empty toast.
            if (string.IsNullOrWhiteSpace(_detailsViewModel.ExtFile) || _detailsViewModel.RelatedInfoCount == 0)
            {
                ToastMessage("当前没有关联内容");
                return;
            }
            // The related-content control is fed the extension guid, version and file name copied
            // from the detail reply.
            relevantInfoControl.Config(_detailsViewModel.ExtGuid, _detailsViewModel.ExtVersion, _detailsViewModel.ExtFile);
            relevantInfoControl.Visibility = Visibility.Visible;
        }

        private void OnLookQuestions(object sender, RoutedEventArgs e)
        {
            // Questions open only when the stored count is above 0. UpdateQuestionCount can raise
            // it without reloading the detail.
            if (_detailsViewModel.QuestionCount > 0)
            {
                ShowTestQuestionsControl();
                // The questions control gets the Resource source type and the course's content
                // type along with its id.
                _testQuestionsControl.SetQuestions(_detailsViewModel.Id, CourseSourceType.Resource, _detailsViewModel.CourseContentType);
            }
            else
            {
                ToastMessage("当前没有测验题");
            }
        }

        /// <summary>
        /// Logs that the current user viewed the course. Its reply is what starts the detail
        /// request for courses and homework.
        /// </summary>
        private void PostAddTeacherWatchLogCommand(int courseId)
        {
            var cmd = new CommandOfAddCourseAccountWatch
            {
                UriParam = new CourseWatchLogParam { CourseId = courseId, AccountId = App.UserConfigInfos().Id }
            };
            cmd.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// The detail is requested whatever the log result, so a failed watch log does not block
        /// the detail pane.
        /// </summary>
        private void AddWatchLog_NotifyResult(Command cmd)
        {
            PostNewGetResourceCourseDetailCommand(_detailsViewModel.Id, _detailsViewModel.ResourceType);
        }

        /// <summary>
        /// Lazily creates the questions overlay and adds it to the view container; Complete removes
        /// it through HideTestQuestionsControl.
        /// </summary>
        private void ShowTestQuestionsControl()
        {
            if (_testQuestionsControl == null)
            {
                _testQuestionsControl = new TestQuestionsControl();
                _testQuestionsControl.Complete += TestQuestionsControl_Complete;
                App.ViewContainer().Add(_testQuestionsControl);
            }
        }

        private void HideTestQuestionsControl()
        {
            if (_testQuestionsControl != null)
            {
                App.ViewContainer().Remove(_testQuestionsControl);
                _testQuestionsControl = null;
            }
        }

        private void TestQuestionsControl_Complete(DradarelCourse course, CourseSourceType sourceType, DradarelCourseContentType contentType, bool isNewHomework)
        {
            HideTestQuestionsControl();
        }

        /// <summary>
        /// Builds the publish info from the loaded detail. Tag comes from the view model's GetTag
        /// method, not the raw Tag field.
        /// </summary>
        private void OnPublishCourse(object sender, RoutedEventArgs e)
        {
            var info = new CourseAboutPublishInfo
            {
                CourseId = _detailsViewModel.Id,
                CourseName = _detailsViewModel.Name,
                Duration = _detailsViewModel.Duration,
                SubjectId = _detailsViewModel.SubjectId,
                SubjectName = _detailsViewModel.SubjectName,
                Guid = _detailsViewModel.Guid,
                StageId = _detailsViewModel.StageId,
                StageName = _detailsViewModel.StageName,
                GradeId = _detailsViewModel.GradeId,
                GradeName = _detailsViewModel.GradeName,
                Tag = _detailsViewModel.GetTag()
            };

            // The current published-class rows are handed over, so the publish overlay can show
            // which classes already have this course.
            OnPublishCourse(CourseSourceType.Resource, IntoPublishType.Publish, info, _detailsViewModel.Items);
        }


        /// <summary>
        /// Virtual so derived controls can change how publishing starts. No course object is
        /// passed; the overlay works from the info and class list.
        /// </summary>
        protected virtual void OnPublishCourse(CourseSourceType sourceType, IntoPublishType intoType, CourseAboutPublishInfo info, ObservableCollection<PublishClassInfos> classlist)
        {
            ShowPublishCourseControl();
            _publishCourseControl.SetTeacherPublish(true, false);
            _publishCourseControl.Config(sourceType, null, intoType, info, classlist);
        }

        /// <summary>
        /// Creates the publish overlay once and hooks its completion and class-list update events
        /// before adding it to the view container.
        /// </summary>
        private void ShowPublishCourseControl()
        {
            if (_publishCourseControl == null)
            {
                _publishCourseControl = new PublishCourseControl();
                _publishCourseControl.Complete += PublishCourseControl_OnComplete;
                _publishCourseControl.UpdateClassList += PublishCourseControl_OnUpdateClassList;
                App.ViewContainer().Add(_publishCourseControl);
            }
        }

        private void HidePublishCourseControl()
        {
            if (_publishCourseControl != null)
            {
                App.ViewContainer().Remove(_publishCourseControl);
                _publishCourseControl.Complete -= PublishCourseControl_OnComplete;
                _publishCourseControl.UpdateClassList -= PublishCourseControl_OnUpdateClassList;
                _publishCourseControl = null;
            }
        }

        /// <summary>
        /// The publish overlay reports a change through this event, and the handler forwards it to
        /// UpdateClassList, which reloads the class list.
        /// </summary>
        private void PublishCourseControl_OnUpdateClassList(CourseSourceType sourceType, ref DradarelCourse dradarelCourse, int courseId,
            IntoPublishType type, int count)
        {
            UpdateClassList(sourceType, ref dradarelCourse, courseId, type, count);
        }

        private void PublishCourseControl_OnComplete(IntoPublishType type, bool resumeRecord, DradarelCourse course)
        {
            HidePublishCourseControl();
        }


        /// <summary>
        /// The selected row index is used against whichever list view model matches _resourceType,
        /// so it relies on the viewer being bound to that same view model. An index of -1 means
        /// nothing is selected and is ignored.
        /// </summary>
        private void CourseIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            var index = CourseIncrementalViewer.IncreaseListBox.SelectedIndex;
            if (index < 0) return;

            // Resets the detail first and shows the step-1 waiting state, so the previous item's
            // fields are not shown while the new one loads.
            _detailsViewModel.Reset();
            ShowLoadStateLayout(1, LoadState.Loading);
            ShowCourseDetailLayout(true);

            switch (_resourceType)
            {
                case ResourceType.Course:
                    var course = _schoolCourseListViewModel.Items[index];
                    // Picks the detail title by course content type. Other content types keep
                    // whatever title was there before.
                    switch (course.CourseContentType)
                    {
                        case DradarelCourseContentType.Dradarel:
                            DetailTitleTextBlock.Text = "微课详情";
                            break;
                        case DradarelCourseContentType.Video:
                            DetailTitleTextBlock.Text = "视频详情";
                            break;
                        case DradarelCourseContentType.Homework:
                            DetailTitleTextBlock.Text = "作业单详情";
                            break;
                    }

                    _detailsViewModel.Id = course.Id;

                    _detailsViewModel.ResourceType = ResourceType.Course;
                    // Only courses choose between the course and worksheet info layouts; plans and
                    // designs use the step-4 resource panel instead.
                    ShowInfoLayout(course.CourseContentType);
                    break;
                case ResourceType.Plan:
                    DetailTitleTextBlock.Text = "资源详情";
                    var plan = _planListViewModel.Items[index];
                    _detailsViewModel.Id = plan.Id;
                    _detailsViewModel.ResourceType = ResourceType.Plan;
                    break;
                case ResourceType.Design:
                    DetailTitleTextBlock.Text = "资源详情";
                    var design = _designListViewModel.Items[index];
                    _detailsViewModel.Id = design.Id;
                    _detailsViewModel.ResourceType = ResourceType.Design;
                    break;
            }

            // No request is sent here. The tick handler reads the Id and ResourceType stored above
            // and starts the chain.
            _delayTimer.Start();
        }

        private void ShowInfoLayout(DradarelCourseContentType type)
        {
            // Homework shows the worksheet info border; every other content type shows the course
            // info border. Exactly one of the two is visible.
            if(type == DradarelCourseContentType.Homework)
            {
                DradarelCourseInfoBorder.Visibility = Visibility.Collapsed;
                WorksheetCourseInfoBorder.Visibility = Visibility.Visible;
            }
            else
            {
                DradarelCourseInfoBorder.Visibility = Visibility.Visible;
                WorksheetCourseInfoBorder.Visibility = Visibility.Collapsed;
            }
        }

        private void CourseIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// The incremental viewer reports pull-to-refresh or scroll-to-end. Refresh reloads page 1
        /// and Increase requests the next page.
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
            // Hides the detail before refreshing, because rows and their indexes can change.
            ShowCourseDetailLayout(false);
            RefreshLoadResourceCourseList();
        }

        private void CourseIncrement_OnIncrease()
        {
            IncreaseLoadResourceCourseList();
        }

        /// <summary>
        /// 更新试题信息
        /// </summary>
        public void UpdateQuestionCount(int count)
        {
            _detailsViewModel.QuestionCount = count;
        }

        public void UpdateRelatedInfoCount(int count)
        {
            _detailsViewModel.RelatedInfoCount = count;
        }

        /// <summary>
        /// Reloads the published classes for the Guid of the current detail, with the panel in its
        /// loading state until the reply arrives.
        /// </summary>
        public void UpdateClassList(CourseSourceType sourceType, ref DradarelCourse dradarelCourse, int courseId, IntoPublishType type, int count)
        {
            _detailsViewModel.ResetPublishClassList();
            ShowLoadStateLayout(2, LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }

        //消息
        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        //课程列表 布局
        private void ShowCourseListLayout(bool visible)
        {
            CourseIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null loading leaves the waiting panel's state as it is. ShowLoadStateLayout passes
        /// true for Loading and false for Failed, so the flag picks between the loading and failed
        /// looks.
        /// </summary>
        private void ShowCourseListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                CourseListWaiting.SetLayoutState(loading.Value);
            }
            CourseListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        //课程详情layout
        private void ShowCourseDetailLayout(bool visible)
        {
            CourseDetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCourseDetailInfoLayout(bool visible)
        {
            CourseDetailInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowCourseDetailWaiting(bool visible, bool? loading)
        {
            if (loading != null)
            {
                CourseDetailWaiting.SetLayoutState(loading.Value);
            }
            CourseDetailWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowResourceDetailInfoLayout(bool visible)
        {
            ResourceDetailInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        }

        //已发布的班级列表
        private void ShowPublishClassListLayout(bool visible)
        {
            PublishClassListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowPublishClassListWaiting(bool visible, bool? loading)
        {
            if (loading != null)
            {
                PublishClassListWaiting.SetLayoutState(loading.Value);
            }
            PublishClassListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }


        //State
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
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
            else if (step == 1)
            {
                // Every step-1 state hides the plan/design panel first, so a course detail never
                // shows next to a leftover plan view.
                ShowResourceDetailInfoLayout(false);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowCourseDetailInfoLayout(false);
                        ShowCourseDetailWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowCourseDetailInfoLayout(false);
                        ShowCourseDetailWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowCourseDetailInfoLayout(true);
                        ShowCourseDetailWaiting(false);
                        break;
                }
            }
            else if (step == 2)
            {
                // Reaching step 2 means the course detail has loaded, so the course info is forced
                // visible whatever the class-list state.
                ShowCourseDetailInfoLayout(true);
                ShowCourseDetailWaiting(false);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowPublishClassListLayout(false);
                        ShowPublishClassListWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowPublishClassListLayout(false);
                        ShowPublishClassListWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowPublishClassListLayout(true);
                        ShowPublishClassListWaiting(false);
                        break;
                }
            }
            else if (step == 3)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        // Loading disables the whole control and both Failed and Success enable it
                        // again, so input stays blocked until a result arrives.
                        IsEnabled = false;
                        break;
                    case LoadState.Failed:
                        IsEnabled = true;
                        break;
                    case LoadState.Success:
                        IsEnabled = true;
                        break;
                }
            }
            else if (step == 4)
            {
                ShowCourseDetailInfoLayout(false);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowResourceDetailInfoLayout(false);
                        ShowCourseDetailWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowResourceDetailInfoLayout(false);
                        ShowCourseDetailWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowResourceDetailInfoLayout(true);
                        ShowCourseDetailWaiting(false);
                        break;
                }
            }
        }

        //请求课程列表
        private void OnTryLoadCourseList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        //请求课程详情
        private void OnTryLoadCourseDetail()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewGetResourceCourseDetailCommand(_detailsViewModel.Id, _detailsViewModel.ResourceType);
        }

        //请求发布班级
        private void OnTryLoadPublishClassList()
        {
            ShowLoadStateLayout(2, LoadState.Loading);
            PostNewGetPublishClassListCommand(_detailsViewModel.Guid);
        }



        //接口加载列表数据
        private void FirstLoadResourceCourseList()
        {
            // First loads hide the detail and clear the viewer before requesting page 1, unlike
            // Refresh, which keeps the current rows until the reply replaces them.
            ShowCourseDetailLayout(false);
            CourseIncrementalViewer.Reset();

            switch (_resourceType)
            {
                case ResourceType.Course:
                case ResourceType.Homework:
                    PostNewGetResourceCourseListCommand(HandleType.FirstLoad, 1, _schoolCourseListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
                case ResourceType.Plan:
                    PostNewGetPlanListCommand(HandleType.FirstLoad, 1, _planListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
                case ResourceType.Design:
                    PostNewGetDesignListCommand(HandleType.FirstLoad, 1, _designListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
            }
        }

        private void RefreshLoadResourceCourseList()
        {
            // Refreshes always request page 1 with the current keyword, sort, query and dates.
            switch (_resourceType)
            {
                case ResourceType.Course:
                    PostNewGetResourceCourseListCommand(HandleType.Refresh, 1, _schoolCourseListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
                case ResourceType.Plan:
                    PostNewGetPlanListCommand(HandleType.Refresh, 1, _planListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
                case ResourceType.Design:
                    PostNewGetDesignListCommand(HandleType.Refresh, 1, _designListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
            }
        }

        private void IncreaseLoadResourceCourseList()
        {
            switch (_resourceType)
            {
                case ResourceType.Course:
                case ResourceType.Homework:
                    // The next page is the list's current PageIndex plus one: a list at page 3
                    // requests page 4 with the same page size.
                    PostNewGetResourceCourseListCommand(HandleType.IncreaseLoad, _schoolCourseListViewModel.PageIndex + 1, _schoolCourseListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
                case ResourceType.Plan:
                    PostNewGetPlanListCommand(HandleType.IncreaseLoad, _planListViewModel.PageIndex + 1, _planListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
                case ResourceType.Design:
                    PostNewGetDesignListCommand(HandleType.IncreaseLoad, _designListViewModel.PageIndex + 1, _designListViewModel.OnePageSize,
                        _keyword, _sortType, _query);
                    break;
            }

        }
        //课件列表
        private void PostNewGetResourceCourseListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int sortType, SchoolCourseQuery query)
        {
            var cmd = new CommandOfGetResourceCourseList
            {
                HandleType = type,
                DeliveryParam = new ResourcePoolCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = App.UserConfigInfos().Id,
                    SchoolId = query.SchoolId,
                    SchoolStageId = query.StageId,
                    GradeId = query.GradeId,
                    SubjectId = query.SubjectId,
                    SortType = sortType,
                    KeyWord = keyword,
                    SearchType = 3,
                    CourseTypes = FunConst.DradarelCourseTypeToEnum((DradarelCourseContentType)_query.DradarelType)
                }
            };

            // All dates sends null start and end. Otherwise the filter's current range is copied
            // into the request.
            if (DateFilter.IsAllDate)
            {
                ((ResourcePoolCourseParams)cmd.DeliveryParam).StartTime = null;
                ((ResourcePoolCourseParams)cmd.DeliveryParam).EndTime = null;
            }
            else
            {
                ((ResourcePoolCourseParams)cmd.DeliveryParam).StartTime = DateFilter.StartDateTime;
                ((ResourcePoolCourseParams)cmd.DeliveryParam).EndTime = DateFilter.EndDateTime;
            }
            cmd.NotifyResult += ResourceCourseList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Handles all three load kinds for the course list. The viewer is notified first for every
        /// result, failed or not.
        /// </summary>
        private void ResourceCourseList_NotifyResult(Command cmd)
        {
            CourseIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches the list area to its failed state. Failed
                // refresh or paging loads just toast and keep the rows already shown.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Items is taken from the paged model. An empty first page only gets a toast,
                // after the list has been reset.
                var items = ((PagedList<SchoolCourseListItemModel>)cmd.Model).Items;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0, LoadState.Success);
                        _schoolCourseListViewModel.Reset();
                        if (items == null || items.Count == 0)
                        {
                            ToastMessage("暂无课件列表.");
                            return;
                        }
                        _schoolCourseListViewModel.Add(items);
                        break;
                    case HandleType.Refresh:
                        // Refresh replaces the rows, while IncreaseLoad below appends them to the
                        // existing rows.
                        _schoolCourseListViewModel.Reset();
                        _schoolCourseListViewModel.Add(items);
                        break;
                    case HandleType.IncreaseLoad:
                        _schoolCourseListViewModel.Add(items);
                        break;
                }
            }
        }


        //学案列表
        private void PostNewGetPlanListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int sortType, SchoolCourseQuery query)
        {
            var cmd = new CommandOfGetPlanDesignList
            {
                HandleType = type,
                DeliveryParam = new ResourcePoolCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = App.UserConfigInfos().Id,
                    SchoolId = query.SchoolId,
                    SchoolStageId = query.StageId,
                    GradeId = query.GradeId,
                    SubjectId = query.SubjectId,
                    SortType = sortType,
                    KeyWord = keyword,
                    SearchType = 1
                }
            };

            if (DateFilter.IsAllDate)
            {
                ((ResourcePoolCourseParams)cmd.DeliveryParam).StartTime = null;
                ((ResourcePoolCourseParams)cmd.DeliveryParam).EndTime = null;
            }
            else
            {
                ((ResourcePoolCourseParams)cmd.DeliveryParam).StartTime = DateFilter.StartDateTime;
                ((ResourcePoolCourseParams)cmd.DeliveryParam).EndTime = DateFilter.EndDateTime;
            }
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
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Plan replies are read as paged SchoolLearnPlanInfoModel items, the same model
                // type the design list uses.
                var items = ((PagedList<SchoolLearnPlanInfoModel>)cmd.Model).Items;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0, LoadState.Success);
                        _planListViewModel.Reset();
                        if (items == null || items.Count == 0)
                        {
                            ToastMessage("暂无学案列表.");
                            return;
                        }
                        _planListViewModel.AddPlanList(items);
                        break;
                    case HandleType.Refresh:
                        _planListViewModel.Reset();
                        _planListViewModel.AddPlanList(items);
                        break;
                    case HandleType.IncreaseLoad:
                        _planListViewModel.AddPlanList(items);
                        break;
                }
            }
        }


        //教学设计列表
        private void PostNewGetDesignListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int sortType, SchoolCourseQuery query)
        {
            var cmd = new CommandOfGetPlanDesignList
            {
                HandleType = type,
                DeliveryParam = new ResourcePoolCourseParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = App.UserConfigInfos().Id,
                    SchoolId = query.SchoolId,
                    SchoolStageId = query.StageId,
                    GradeId = query.GradeId,
                    SubjectId = query.SubjectId,
                    SortType = sortType,
                    KeyWord = keyword,
                    SearchType = 2
                }
            };

            if (DateFilter.IsAllDate)
            {
                ((ResourcePoolCourseParams)cmd.DeliveryParam).StartTime = null;
                ((ResourcePoolCourseParams)cmd.DeliveryParam).EndTime = null;
            }
            else
            {
                ((ResourcePoolCourseParams)cmd.DeliveryParam).StartTime = DateFilter.StartDateTime;
                ((ResourcePoolCourseParams)cmd.DeliveryParam).EndTime = DateFilter.EndDateTime;
            }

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
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Design replies use the same item model as plans but are added through
                // AddDesignList into the design view model.
                var items = ((PagedList<SchoolLearnPlanInfoModel>)cmd.Model).Items;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0, LoadState.Success);
                        _designListViewModel.Reset();
                        if (items == null || items.Count == 0)
                        {
                            ToastMessage("暂无教学设计列表.");
                            return;
                        }
                        _designListViewModel.AddDesignList(items);
                        break;
                    case HandleType.Refresh:
                        _designListViewModel.Reset();
                        _designListViewModel.AddDesignList(items);
                        break;
                    case HandleType.IncreaseLoad:
                        _designListViewModel.AddDesignList(items);
                        break;
                }
            }
        }

        //相关资源播放
        private void RelevantInfoControl_OnPlayCourse(CoursePlayInfo info)
        {
            // Related-content plays go through the same virtual entry as list plays, keeping the
            // request's own related-course flag.
            OnPlayCourse(info);
        }

        private void RelevantInfoControl_OnRelatedInfoCountChanged(int count)
        {
            UpdateRelatedInfoCount(count);
        }

        //评分
        private void OnMarkRating(object sender, RoutedEventArgs e)
        {
            // The rating overlay is created on first use; the current comment state and mode are
            // then passed in with class id 0.
            ShowMarkRatingViewer();

            var config = new CommentConfigInfo
            {
                IsComment = _detailsViewModel.IsComment,
                Mode = _detailsViewModel.Mode
            };
            _markRatingViewer.Config(config, _detailsViewModel.Id, 0);
        }

        private void ShowMarkRatingViewer()
        {
            if (_markRatingViewer == null)
            {
                _markRatingViewer = new MakeRatingAndCommentViewer();
                _markRatingViewer.RatingChanged += MarkRatingViewer_OnRatingChanged;
                _markRatingViewer.Complete += _markRatingViewer_Complete;
                App.ViewContainer().Add(_markRatingViewer);
            }
        }

        private void HideMarkRatingViewer()
        {
            if (_markRatingViewer != null)
            {
                App.ViewContainer().Remove(_markRatingViewer);
                _markRatingViewer.RatingChanged -= MarkRatingViewer_OnRatingChanged;
                _markRatingViewer.Complete -= _markRatingViewer_Complete;
                _markRatingViewer = null;
            }
        }

        private void MarkRatingViewer_OnRatingChanged(double rating)
        {
            // The new rating is shown at once as a decimal, and IsComment becomes true, so the
            // next opening of the overlay starts from a commented state.
            _detailsViewModel.RatingScore = (decimal)rating;
            _detailsViewModel.IsComment = true;
        }

        private void _markRatingViewer_Complete()
        {
            HideMarkRatingViewer();
        }


        //选择课件/学案/教学设计
        private void OnSelectCourse(object sender, RoutedEventArgs e)
        {
            // Choosing the list already shown does nothing, so filters and the loaded list are
            // kept.
            if (_resourceType == ResourceType.Course)
            {
                return;
            }
            // Filters are reset before the type switch, so the new list starts with no keyword,
            // sort code 1, all dates and an empty query.
            ResetResourceListAndQuery();

            _resourceType = ResourceType.Course;
            // Upload is hidden for courses and shown for plans and designs, matching OnUpload,
            // which only tells plans from other lists.
            UploadPlanButton.Visibility = Visibility.Collapsed;
            _schoolCourseListViewModel.Reset();
            CourseIncrementalViewer.DataContext = _schoolCourseListViewModel;
            CourseDetailGrid.Visibility = Visibility.Collapsed;
            ShowLoadStateLayout(0, LoadState.Loading);
            // Called after _resourceType is set, because the loader picks its command from that
            // field.
            FirstLoadResourceCourseList();
        }

        private void OnSelectLearnPlan(object sender, RoutedEventArgs e)
        {
            if (_resourceType == ResourceType.Plan)
            {
                return;
            }
            ResetResourceListAndQuery();

            _resourceType = ResourceType.Plan;
            UploadPlanButton.Visibility = Visibility.Visible;
            _planListViewModel.Reset();
            CourseIncrementalViewer.DataContext = _planListViewModel;
            CourseDetailGrid.Visibility = Visibility.Collapsed;
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        private void OnSelectTeachDesign(object sender, RoutedEventArgs e)
        {
            if (_resourceType == ResourceType.Design)
            {
                return;
            }
            ResetResourceListAndQuery();

            _resourceType = ResourceType.Design;
            UploadPlanButton.Visibility = Visibility.Visible;
            _designListViewModel.Reset();
            CourseIncrementalViewer.DataContext = _designListViewModel;
            CourseDetailGrid.Visibility = Visibility.Collapsed;
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadResourceCourseList();
        }

        private void ResetResourceListAndQuery()
        {
            // Clears every filter input. Sort code 1 and the button label are set to the same
            // first entry the sort popup offers.
            DateFilter.Reset();
            KeywordTextBox.Text = string.Empty;
            SortButton.Content = "最新";
            _keyword = string.Empty;
            _sortType = 1;
            _designListViewModel.Reset();
            // A new SchoolCourseQuery drops any school, stage, grade, subject and content-type
            // choices made through OnQuery.
            _query = new SchoolCourseQuery();
            CourseDetailGrid.Visibility = Visibility.Collapsed;
        }

        //删除资源
        private void OnDeleteResource(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show(App.Current.MainWindow, "确定要删除吗？", "提示", MessageBoxButton.YesNo);
            // Only an explicit No cancels; a Yes answer goes on to the delete.
            if (result == MessageBoxResult.No)
            {
                return;
            }

            // Deletes the resource shown in the detail pane. Codes 1 and 2 for plans and designs
            // match the download codes, and other list types send no request.
            var idlist = new List<int> { _detailsViewModel.Id };
            switch (_resourceType)
            {
                case ResourceType.Plan:
                    PostDeletePlanDesignCommand(1, idlist);
                    break;
                case ResourceType.Design:
                    PostDeletePlanDesignCommand(2, idlist);
                    break;
            }
        }

        private void PostDeletePlanDesignCommand(int type, IList<int> idList)
        {
            var cmd = new CommandOfDeletePlanDesign
            {
                DeliveryParam = new DeletePlanDesignParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    IdList = idList,
                    LearnOrTeachType = type
                }
            };
            cmd.NotifyResult += DeletePlanDesign_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void DeletePlanDesign_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // A successful delete reloads the first page, which also hides the detail pane and
            // clears the viewer.
            FirstLoadResourceCourseList();
        }

        private void PlayButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            // Marking the stylus press handled stops it from travelling further up the element
            // tree as a routed event.
            e.Handled = true;
        }
    }
}
