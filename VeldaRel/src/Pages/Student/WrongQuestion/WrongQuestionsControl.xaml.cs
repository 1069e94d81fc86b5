/*
 * Drives a student's screen of wrongly answered and unanswered questions: a paged list, plus a
 * detail pane for the clicked item showing the student's answer, any teacher notation, the linked
 * course and the question body. List loads, detail loads and deletions are posted as commands to
 * App.CommandManager and handled in their NotifyResult callbacks. Files (question packages, answer
 * images, notation images) are fetched through App.DownloadTaskManager with this control as
 * sponsor, so their completion returns through DownloadCompleted. A detail load is a chain: item
 * click, delay-timer tick, detail command, question-info command, question download, with each
 * stage setting the content area's state through ShowLoadStateLayout. Overlay viewers for course
 * playback, pictures and reference-answer text are created on first use and dropped when the user
 * goes back.
 */
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Bridger;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.ImageLoad;
using VeldaRel.IncrementalViewer;
using VeldaRel.PictureLooker;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Common.MathEditor;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Log;
using VeldaRel.Pages.Student.Discuss.QuestionFileDownload;
using VeldaRel.Business.ViewModel;
using VeldaRel.Pages.Student.Examination;
using VeldaRel.VideoImport;
using VeldaRel.Waiting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CorrentAnswerTextWatchControl = VeldaRel.Pages.Common.CorrentAnswerTextWatchControl;

namespace VeldaRel.Pages.Student.WrongQuestion
{
    public partial class WrongQuestionsControl : UserControl, IDownloadTaskSponsor
    {
        /// <summary>
        /// Backs the list pane; its PageIndex and OnePageSize drive page requests, and its Reset
        /// empties the list before a first load or a refresh.
        /// </summary>
        private readonly WrongQuestionListViewModel _questioneListViewModel = new WrongQuestionListViewModel();
        /// <summary>
        /// One detail view model shared by DetailGrid and QuestionContent, so every step of the
        /// detail chain writes into the same object; its Guid, NotationGuid and AnswerFileGuid are
        /// also read by DownloadCompleted to find the downloaded package.
        /// </summary>
        private readonly WrongQuestionDetailInfosViewModel _detailsViewModel = new WrongQuestionDetailInfosViewModel();
        /// <summary>
        /// Debounces item clicks: a click only records the item and starts this timer, and the
        /// detail request is sent on its tick.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        /// <summary>
        /// Set at the end of Config so later calls return at once and the first list is requested
        /// only once.
        /// </summary>
        private bool _inited;
        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        private PictureWatcher _pictureWatcher;
        private CorrentAnswerTextWatchControl _correntAnswerTextWatchControl;
        /// <summary>
        /// Item last clicked in the list; read on the timer tick, by the detail retry handler and
        /// when playing its course.
        /// </summary>
        private WrongQuestionItem _currentQuestion;
        /// <summary>
        /// Stage, grade, subject and question-type filter sent with every list request; replaced
        /// only by a confirmed query dialog or by ResetQuery.
        /// </summary>
        private StageGradeSubjectQuestionTypeQuery _query;
        /// <summary>
        /// Trimmed search text; null until the first search or reset, and passed unchanged to the
        /// list request.
        /// </summary>
        private string _keyword;
        /// <summary>
        /// Chooses between the wrong-answer list and the unanswered list; sent as the type of list
        /// and delete requests.
        /// </summary>
        private QuestionSortType _sortType;

        public WrongQuestionsControl()
        {
            InitializeComponent();

            // Both detail elements bind to the same view model, so filling it once updates the
            // header and the question body together.
            ListGrid.DataContext = _questioneListViewModel;
            DetailGrid.DataContext = _detailsViewModel;
            QuestionContent.DataContext = _detailsViewModel;

            // Each tick loads details for whatever item _currentQuestion holds at that moment, so
            // a quick run of clicks ends in a request for the last one.
            _delayTimer.TimerTick +=_delayTimer_TimerTick;
        }
        /// <summary>
        /// Returns 0 for every task; the download manager decides what that value means.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Receives completions for every download this control sponsors: notation images, answer
        /// images and question packages. Each case looks the result up by a guid held in
        /// _detailsViewModel, so it finds the package for the question shown now; a null lookup
        /// drops the result without a message.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            DradarelDownloadTaskType type = task.TaskType();
            switch (type)
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeMarkingPackage:
                    if (!suc)
                    {
                        ToastMessage("批注包下载失败。\r\n" + errorDescription);
                        return;
                    }
                    // NotationGuid was stored in AnswerInfos_NotifyResult before this download was
                    // started.
                    DradarelMarkingPackage markingPackage = App.MarkingPackageManager().Find(_detailsViewModel.NotationGuid);
                    if (markingPackage == null) return;
                    string img = markingPackage.MarkingImageFilename();
                    // The notation image is loaded from the local file and replaces any earlier
                    // AskAnswerImage.
                    _detailsViewModel.AskAnswerImage = new ImageTask() { ImgUrl = img, IsLocalPicture = true };
                    ImageLoader.LoadImage(_detailsViewModel.AskAnswerImage);
                    break;
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    if (!suc)
                    {
                        ToastMessage("批注包下载失败。\r\n" + errorDescription);
                        return;
                    }
                    // Same flow as the notation case, but for the student's own answer file,
                    // looked up by AnswerFileGuid and written into the same AskAnswerImage slot.
                    DradarelAnswerPackage answerPackage = App.AnswerPackageManager().Find(_detailsViewModel.AnswerFileGuid);
                    if (answerPackage == null) return;
                    string answer = answerPackage.AnswerImageFilename();
                    _detailsViewModel.AskAnswerImage = new ImageTask() { ImgUrl = answer, IsLocalPicture = true };
                    ImageLoader.LoadImage(_detailsViewModel.AskAnswerImage);
                    break;
                // Course downloads need no handling in this control.
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeCourse:
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeCourseExtInfo:
                    break;
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    if (!suc)
                    {
                        ToastMessage("测验题下载失败。\r\n" + errorDescription);
                        // Step 1 is the question content area; Failed shows its waiting layout in
                        // its retry state.
                        ShowLoadStateLayout(1, LoadState.Failed);
                        return;
                    }
                    // Wraps the generic task's native pointer as a question task to reach the
                    // question manager the package was stored in.
                    DradarelQuestionDownloadTask thisTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
                    DradarelQuestionManager questionManager = thisTask.QuestionManager();
                    if (questionManager == null) return;
                    DradarelQuestion question = questionManager.Find(_detailsViewModel.Guid);
                    if (question == null) return;
                    // Scrolls to the top before filling, so a new question does not open at the
                    // previous question's scroll offset.
                    QuestionContent.ContentScrollViewer.ScrollToTop();
                    _detailsViewModel.SetQuestionInfo(question);
                    // Second Success for the content area: GetQuestionInfo_NotifyResult already
                    // showed it when the metadata arrived, and this is where the body is filled
                    // in.
                    ShowLoadStateLayout(1, LoadState.Success);
                    break;
            }
        }

        /// <summary>
        /// Acts only when an item has been clicked; returns true in every case.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (_currentQuestion != null)
            {
                LoadDetailInfos(_currentQuestion);
            }
            return true;
        }

        /// <summary>
        /// Entry point when the screen is shown: builds the default filter, selects the
        /// wrong-answer list and requests page 1. Calls after the first do nothing once _inited is
        /// set.
        /// </summary>
        public void Config()
        {
            if (_inited) return;

            _query = new StageGradeSubjectQuestionTypeQuery();
            _sortType = QuestionSortType.Wrong;
            _query = new StageGradeSubjectQuestionTypeQuery();

            LoadFirstWrongAnswerList();

            _inited = true;
        }
        #region 新
        /// <summary>
        /// Builds one list request from its arguments rather than the fields, so the caller picks
        /// the page; the HandleType travels with the command and tells cmd_NotifyResult whether to
        /// replace or append the results.
        /// </summary>
        private void PostNewWrongAnswerListCommand(HandleType type, int pageIndex, int pageSize, QuestionSortType sortType, string keyword, int stageId, int gradeId, int subjectId, QuestionType questionType)
        {
            var cmd = new CommandOfLoadWrongAnswerListInStudent
            {
                HandleType = type,
                DeliveryParam = new WrongTitleParams
                {
                    StudentId = App.UserConfigInfos().Id,
                    SubjectId = subjectId,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    KeyWord = keyword,
                    Type = (int)sortType,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    QuestionType = (int)questionType
                }
            };
            // Subscribed on each new command, so every response is handled once by
            // cmd_NotifyResult.
            cmd.NotifyResult += cmd_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// Handles every list response. The viewer is notified first on every outcome, so its
        /// refresh or load-more indicator ends even on failure. On failure only a first load
        /// switches the list area to its failed layout; refresh and load-more just toast and keep
        /// the current items.
        /// </summary>
        private void cmd_NotifyResult(Command cmd)
        {
            IncrementalViewer.Notify(cmd.LoadResult, cmd.GetErrorMessage());
            if (cmd.LoadResult == LoadResult.Fail)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            WrongTitleParams param = (WrongTitleParams)cmd.DeliveryParam;
            // The sort type is read back from the request that produced this response, not from
            // _sortType, so items are tagged with the list they were fetched for.
            QuestionSortType sortType = (QuestionSortType)param.Type;
            var pagedData = (Util.Paged.PagedList<WrongQuestionListModel>)cmd.Model;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(0, LoadState.Success);
                    // A first load clears old items before the empty check, so an empty result
                    // leaves an empty list without updating TotalCount.
                    _questioneListViewModel.Reset();
                    IList<WrongQuestionListModel> list = pagedData.Items;
                    if (list == null || list.Count == 0)
                    {
                        ToastMessage("暂无试题列表.");
                        return;
                    }
                    _questioneListViewModel.TotalCount = (int)pagedData.TotalCount;
                    _questioneListViewModel.Add(list, sortType);
                    break;
                case HandleType.Refresh:
                    IList<WrongQuestionListModel> refreshList = pagedData.Items;
                    // Refresh replaces the whole list with the page 1 results.
                    _questioneListViewModel.Reset();
                    _questioneListViewModel.TotalCount = (int)pagedData.TotalCount;
                    _questioneListViewModel.Add(refreshList, sortType);
                    break;
                // Load-more appends the new page to the existing items; TotalCount is taken from
                // each page's response.
                case HandleType.IncreaseLoad:
                    IList<WrongQuestionListModel> increaseList = pagedData.Items;
                    _questioneListViewModel.TotalCount = (int)pagedData.TotalCount;
                    _questioneListViewModel.Add(increaseList, sortType);
                    break;
            }
        }

        /// <summary>
        /// Pull-to-refresh reloads page 1; scrolling for more requests the page after PageIndex.
        /// </summary>
        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshWrongAnswerList();
                    break;
                case LoadAction.Increase:
                    IncreaseLoadWrongAnswerList();
                    break;
            }
        }

        /// <summary>
        /// Starts the detail chain for one item. An item with CourseId greater than 0 counts as
        /// coming from a course, any other as coming from an exercise: CourseId 12 gives Course,
        /// CourseId 0 gives Exercise. The source and sort type are stored first because
        /// AnswerInfos_NotifyResult branches on them.
        /// </summary>
        private void LoadDetailInfos(WrongQuestionItem mistake)
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            _detailsViewModel.Guid = mistake.Guid;
            _detailsViewModel.SortType = mistake.SortType;
            _detailsViewModel.WrongTitleSourceType = mistake.CourseId > 0 ? WrongTitleSourceType.Course : WrongTitleSourceType.Exercise;
            // Enums are sent as ints: Type carries the source type and SearchType the sort type.
            PostNewAnswerDetailsCommand(mistake.CourseId, mistake.QuestionId, mistake.ActivityId, (int)_detailsViewModel.WrongTitleSourceType, (int)mistake.SortType);
        }

        private void PostNewAnswerDetailsCommand(int courseId, int questionId, int activityId, int type, int searchType)
        {
            var cmd = new CommandOfGetNoAnswerOrWrongDetail
            {
                DeliveryParam = new WrongTitleDetailParam
                {
                    StudentId = App.UserConfigInfos().Id,
                    CourseId = courseId,
                    QuestionId = questionId,
                    ActivityId = activityId,
                    Type = type,
                    SearchType = searchType
                }
            };
            cmd.NotifyResult += AnswerInfos_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// On success, fills the detail view model from the answer details, starts any answer-image
        /// download, then continues to the question body, which a separate command fetches.
        /// </summary>
        private void AnswerInfos_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Fail)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(1, LoadState.Failed);
                return;
            }
            WrongTitleDetailParam param = (WrongTitleDetailParam)cmd.DeliveryParam;
            var answerInfosModel = (WrongQuestionDetailsModel)cmd.Model;
            _detailsViewModel.CourseGuid = answerInfosModel.Guid;
            _detailsViewModel.QuestionType = answerInfosModel.QuestionType;
            _detailsViewModel.Score = answerInfosModel.Score;
            // Course name, content type and cover image are filled only for course-sourced items;
            // OnPlayCourse later reads them.
            if (_detailsViewModel.WrongTitleSourceType == WrongTitleSourceType.Course)
            {
                _detailsViewModel.CourseId = param.CourseId;
                _detailsViewModel.CourseName = answerInfosModel.CourseName;
                _detailsViewModel.CourseContentType = answerInfosModel.Type;
                _detailsViewModel.CourseImage = new ImageTask { ImgUrl = answerInfosModel.PicUrl };
                ImageLoader.LoadImage(_detailsViewModel.CourseImage);
            }
            // Student answer data is read only for the wrong-answer list; unanswered questions go
            // straight to the question body.
            if (_detailsViewModel.SortType == QuestionSortType.Wrong)
            {
                _detailsViewModel.AskAnswer = answerInfosModel.Answer;
                // Only subjective and investigation questions get an answer file; other types keep
                // just AskAnswer.
                if (_detailsViewModel.QuestionType == QuestionType.Subjective ||
                    _detailsViewModel.QuestionType == QuestionType.Investigation)
                {
                    _detailsViewModel.AnswerFile = answerInfosModel.AnswerFile;
                    _detailsViewModel.AnswerFileGuid = answerInfosModel.SubjectiveGuid;
                    _detailsViewModel.AnswerFileVersion = answerInfosModel.SubjectiveVersion;
                    IList<NotationFileInfoModel> list = answerInfosModel.NotationUrlList;
                    // A teacher notation takes precedence over the raw answer file, but only for
                    // subjective questions and only when the first notation entry has a non-empty
                    // guid; later entries are not read.
                    if (_detailsViewModel.QuestionType == QuestionType.Subjective && list != null && list.Count > 0 && !string.IsNullOrEmpty(list[0].NotationGuid))
                    {
                        //主观题批注状态
                        var notation = list[0];
                        _detailsViewModel.NotationGuid = notation.NotationGuid;
                        _detailsViewModel.NotationVersion = notation.NotationVersion;
                        _detailsViewModel.NotationUrl = notation.NotationUrl;
                        //批注文件下载
                        var task = App.DownloadTaskManager().CreateMarkingPackageTask();
                        // The URL is the configured notation root plus the relative path from the
                        // response; the version is cast to int.
                        task.SetDownloadFile(notation.NotationGuid, (int)notation.NotationVersion, PublicBusiness.RootUrlListModel.NotationFileUrl + notation.NotationUrl);
                        var request = new DownloadRequest() //添加下载请求
                        {
                            Sponsor = this,
                            Task = task
                        };
                        // Runs alongside the question-body load started below; its result arrives
                        // in DownloadCompleted as a marking package.
                        App.DownloadTaskManager().StartTask(request);
                    }
                    else if (!string.IsNullOrEmpty(answerInfosModel.AnswerFile))
                    {
                        // With no usable notation, the student's own answer file is downloaded
                        // instead, from the subjective-file root.
                        var task = App.DownloadTaskManager().CreateAnswerPackageTask(App.AnswerPackageManager());
                        task.SetDownloadFile(answerInfosModel.SubjectiveGuid, (int)answerInfosModel.SubjectiveVersion, PublicBusiness.RootUrlListModel.SubjectiveFileUrl + answerInfosModel.AnswerFile);
                        var request = new DownloadRequest() //添加下载请求
                        {
                            Sponsor = this,
                            Task = task,
                        };
                        App.DownloadTaskManager().StartTask(request);
                    }
                    else
                    {
                        ToastMessage("批注答题信息失败");
                    }
                }
            }
            // Reached after any download has been started, so the question body and the answer
            // image load side by side.
            ShowQuestionInfo(param.QuestionId, _detailsViewModel.Guid);
        }
        #endregion
        #region 题文件
        /// <summary>
        /// Shows the detail grid in loading state and requests the question's metadata; any
        /// exception while doing so is only logged.
        /// </summary>
        private void ShowQuestionInfo(int questionId, string questionGuid)
        {
            try
            {
                _detailsViewModel.Guid = questionGuid;
                SetDetailGridVisible(true);
                ShowLoadStateLayout(1, LoadState.Loading);
                PostNewGetQuestionInfoCommand(questionId);
            }
            catch (Exception exception)
            {
                LogHelper.WriteException(exception);
            }
        }

        private void PostNewGetQuestionInfoCommand(int qusetionId)
        {
            var cmd = new CommandOfWrongAnswerDetailsIsQuestionInfosInStudent { UriParam = qusetionId };
            cmd.NotifyResult += GetQuestionInfo_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// Turns question metadata into a question-package download. The content area is marked
        /// Success as soon as the metadata arrives and goes back to Failed if no question library
        /// is cached; the body itself is filled by DownloadCompleted once the package file is on
        /// disk.
        /// </summary>
        private void GetQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Fail)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                ShowLoadStateLayout(1, LoadState.Success);
                var question = (QuestionDetailModel)cmd.Model;
                // The package is stored in the cached course manager's question library, which
                // DownloadCompleted reaches again through the task's QuestionManager.
                DradarelQuestionManager questionManager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (questionManager == null)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                DradarelQuestionDownloadTask task = App.DownloadTaskManager().CreateQuestionTask(questionManager);
                // Passes the file URL built from the question-file root, the question's versions
                // cast to int, and its stage, grade and subject ids with their display names.
                task.SetInfo(question.Guid, (int)question.Version,
                    PublicBusiness.RootUrlListModel.QuestionFileUrl + question.FileName, question.Name, (int)question.InfoVersion,
                    question.SchoolStageId, question.GradeId, question.SubjectId,
                    PublicBusiness.GetStageName(question.SchoolStageId), PublicBusiness.GetGradeName(question.GradeId), PublicBusiness.GetSubjectName(question.SubjectId));
                var req = new DownloadRequest
                {
                    Sponsor = this,
                    Task = task
                };
                App.DownloadTaskManager().StartTask(req);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }
        #endregion
        #region
        /// <summary>
        /// Resets the viewer and hides the detail pane, then requests page 1 with the current sort,
        /// keyword and filter; the list area stays in loading state until cmd_NotifyResult handles
        /// the response.
        /// </summary>
        private void LoadFirstWrongAnswerList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            IncrementalViewer.Reset();
            SetDetailGridVisible(false);
            PostNewWrongAnswerListCommand(HandleType.FirstLoad, 1, _questioneListViewModel.OnePageSize,
                _sortType, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// Pages start at 1: with PageIndex 2 and OnePageSize 20 this asks for page 3 of 20 items.
        /// </summary>
        private void IncreaseLoadWrongAnswerList()
        {
            PostNewWrongAnswerListCommand(HandleType.IncreaseLoad, _questioneListViewModel.PageIndex + 1,
                _questioneListViewModel.OnePageSize, _sortType, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// Unlike the first load, the list stays visible; only the detail pane is hidden while page
        /// 1 is fetched again.
        /// </summary>
        private void RefreshWrongAnswerList()
        {
            SetDetailGridVisible(false);
            PostNewWrongAnswerListCommand(HandleType.Refresh, 1, _questioneListViewModel.OnePageSize, _sortType, _keyword,
                _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }
        #endregion

        #region 播放课程

        /// <summary>
        /// Builds play info from the course fields stored by AnswerInfos_NotifyResult and the
        /// current item's CourseId, so it relies on a course-sourced item having been loaded.
        /// </summary>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = _detailsViewModel.CourseContentType,
                Name = _detailsViewModel.CourseName,
                Course = null,
                ClassId = 0,
                CourseId = _currentQuestion.CourseId,
                Guid = _detailsViewModel.CourseGuid,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = false
            };
            OnPlayCourse(info);
        }

        /// <summary>
        /// Video content goes to the dedicated video viewer; every other content type opens in
        /// PlayerViewer in non-preview mode with questions turned off.
        /// </summary>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (info.ContentType == CourseContentType.Video)
            {
                PlayVideoCourse(LoginUserType.Student, info);
            }
            else
            {
                ShowPlayerViewer(false, false, info.IsRelatedCourse);
                _playerViewer.OpenCourse(LoginUserType.Student, info);
            }
        }
        #endregion
        #region 视频
        /// <summary>
        /// Creates the player once and keeps it until HidePlayerViewer; the sponsor registration
        /// with InClassStudent and the add to the view container happen only when it is created.
        /// </summary>
        private void ShowPlayerViewer()
        {
            if (_playerViewer == null)
            {
                _playerViewer = new PlayerViewer();
                _playerViewer.Goback += PlayerViewer_OnGoback;
                App.InClassStudent().AddSponsor(_playerViewer);
                App.ViewContainer().Add(_playerViewer);
            }
        }

        private void ShowPlayerViewer(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            ShowPlayerViewer();

            _playerViewer.SetPlayerMode(isPreview, canHasQuestion, isRelevantCourse);
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWacthLog)
        {
            HidePlayerViewer();
        }

        /// <summary>
        /// Removes the viewer, detaches Goback and drops the reference, so the next course opens in
        /// a new PlayerViewer.
        /// </summary>
        private void HidePlayerViewer()
        {
            if (_playerViewer != null)
            {
                App.ViewContainer().Remove(_playerViewer);
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        /// <summary>
        /// 播放视频课程
        /// </summary>
        /// <param name="userType"></param>
        /// <param name="info"></param>
        private void PlayVideoCourse(LoginUserType userType, CoursePlayInfo info)
        {
            ShowBaiduVideoPlayer();

            App.InClassStudent().AddSponsor(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer.OpenVideoCourse(userType, info);
        }
        #endregion
        #region VideoViewer

        /// <summary>
        /// Creates the video viewer on first use, wiring Goback, registering it as a sponsor and
        /// adding it to the view container; it is reused until the matching hide method clears the
        /// field.
        /// </summary>
        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = new BaiduVideoPlayerViewer();
                _baiduVideoPlayerViewer.Goback += BaiduVideoPlayer_OnGoback;
                App.InClassStudent().AddSponsor(_baiduVideoPlayerViewer);
                App.ViewContainer().Add(_baiduVideoPlayerViewer);
            }
        }

        /// <summary>
        /// Unsubscribes, removes the viewer and clears the field, so a later video opens in a new
        /// viewer.
        /// </summary>
        private void HideBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer != null)
            {
                _baiduVideoPlayerViewer.Goback -= BaiduVideoPlayer_OnGoback;
                App.ViewContainer().Remove(_baiduVideoPlayerViewer);
                _baiduVideoPlayerViewer = null;
            }
        }

        private void BaiduVideoPlayer_OnGoback(int courseId, bool isWacthLog)
        {
            HideBaiduVideoPlayer();
        }
        #endregion
        #region PictureViewer

        /// <summary>
        /// Opens the full-size watcher for a PictureViewer's image; a sender of another type, or an
        /// image that is not a BitmapImage, is ignored.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            var pictureViewer = sender as PictureViewer;
            if (pictureViewer == null) return;
            var image = pictureViewer.ImageSource as System.Windows.Media.Imaging.BitmapImage;
            if (image == null) return;
            OnLookPicture(image);
        }

        protected virtual void OnLookPicture(System.Windows.Media.Imaging.BitmapImage image)
        {
            LookPicture(image);
        }

        /// <summary>
        /// Reuses an open watcher and only swaps its picture; the watcher is registered as a
        /// sponsor on each call with a non-null image.
        /// </summary>
        private void LookPicture(System.Windows.Media.Imaging.BitmapImage image)
        {
            if (image != null)
            {
                ShowPictureWatcher();
                _pictureWatcher.SetPicture(image);
                App.InClassStudent().AddSponsor(_pictureWatcher);
            }
        }

        private void ShowPictureWatcher()
        {
            if (_pictureWatcher == null)
            {
                _pictureWatcher = new PictureWatcher();
                _pictureWatcher.GoBack += PictureWatcher_OnGoBack;
                App.ViewContainer().Add(_pictureWatcher);
            }
        }

        private void HidePictureWatcher()
        {
            if (_pictureWatcher != null)
            {
                App.ViewContainer().Remove(_pictureWatcher);
                _pictureWatcher.GoBack -= PictureWatcher_OnGoBack;
                _pictureWatcher = null;
            }
        }

        /// <summary>
        /// RemoveSponsor must run before HidePictureWatcher clears _pictureWatcher; in the other
        /// order it would receive null instead of the watcher.
        /// </summary>
        private void PictureWatcher_OnGoBack()
        {
            App.InClassStudent().RemoveSponsor(_pictureWatcher);
            HidePictureWatcher();
        }
        #endregion
        #region CorrectAnswerTextWatch

        /// <summary>
        /// Shows reference answer text in an overlay created on first use.
        /// </summary>
        protected virtual void OnWatchCorrentAnswerText(string text)
        {
            ShowCorrentAnswerTextWatchControl();
            _correntAnswerTextWatchControl.Show(text);
        }

        /// <summary>
        /// Shows the teacher's reference answer. Subjective questions answered on a whiteboard or
        /// as an image show the reference image in the picture watcher, other subjective answers
        /// show text, and a missing image URL or text gives a toast instead. Choice questions only
        /// set Watched on the view model. Any other type, investigation included, gets an error
        /// toast.
        /// </summary>
        private void OnWatchCorrentAnswer(object sender, RoutedEventArgs e)// 查看原题
        {
            if (_detailsViewModel.QuestionType == QuestionType.Subjective)
            {
                if (_detailsViewModel.AnswerType == AnswerType.Whiteboard
                    || _detailsViewModel.AnswerType == AnswerType.Image)
                {
                    string url = _detailsViewModel.QuestionAnswerImage.ImgUrl;
                    if (string.IsNullOrEmpty(url))
                    {
                        ToastMessage("该主观题教师未设置参考答案.");
                        return;
                    }
                    OnLookPicture(_detailsViewModel.QuestionAnswerImage.Image);
                }
                else
                {
                    if (string.IsNullOrEmpty(_detailsViewModel.QuestionAnswerText))
                    {
                        ToastMessage("该主观题教师未设置参考答案.");
                        return;
                    }
                    OnWatchCorrentAnswerText(_detailsViewModel.QuestionAnswerText);
                }
            }
            else if (_detailsViewModel.QuestionType == QuestionType.SingleChoice
                    || _detailsViewModel.QuestionType == QuestionType.MultipleChoice)
            {
                _detailsViewModel.Watched = true;
            }
            else
            {
                ToastMessage("错误的题型");
            }
        }

        /// <summary>
        /// Created once and kept until its Complete event fires.
        /// </summary>
        private void ShowCorrentAnswerTextWatchControl()
        {
            if (_correntAnswerTextWatchControl == null)
            {
                _correntAnswerTextWatchControl = new CorrentAnswerTextWatchControl();
                _correntAnswerTextWatchControl.Complete += CorrentAnswerTextWatchControl_OnComplete;
                App.ViewContainer().Add(_correntAnswerTextWatchControl);
            }
        }

        private void HideCorrentAnswerTextWatchControl()
        {
            if (_correntAnswerTextWatchControl != null)
            {
                App.ViewContainer().Remove(_correntAnswerTextWatchControl);
                _correntAnswerTextWatchControl.Complete -= CorrentAnswerTextWatchControl_OnComplete;
                _correntAnswerTextWatchControl = null;
            }
        }

        private void CorrentAnswerTextWatchControl_OnComplete()
        {
            HideCorrentAnswerTextWatchControl();
        }
        #endregion

        /// <summary>
        /// Ignored in editing mode, where clicks select items for deletion. Otherwise the pane
        /// switches to loading at once, but the request waits for the delay timer.
        /// </summary>
        private void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            if (QuestionNewEditBar.State == NewEditBar.ToolbarState.Editing) return;
            var mistake = (WrongQuestionItem)sender.Content;
            if (mistake == null) return;
            SetDetailGridVisible(true);
            ShowLoadStateLayout(1, LoadState.Loading);
            _currentQuestion = mistake;
            // Clearing the shared view model here keeps the previous item's data from showing
            // while the new one loads.
            _detailsViewModel.Reset();
            _delayTimer.Start();
        }

        /// <summary>
        /// In editing mode the delete bar's count tracks the number of selected items.
        /// </summary>
        private void IncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (QuestionNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                QuestionNewEditBar.WillDeleteCount = IncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }

        private void SetDetailGridVisible(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }
        #region 加载状态
        /// <summary>
        /// 显示错题列表
        /// </summary>
        /// <param name="visible"></param>
        private void ShowQuestionList(bool visible)
        {
            IncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// 显示错题列表的加载状态
        /// </summary>
        /// <param name="loading"></param>
        private void ShowQuestionListWaiting(bool visible, bool? loading = null)
        {
            // A null loading argument changes only visibility and leaves the layout state as it
            // was; ShowLoadStateLayout passes true for loading and false for the failed state.
            if (loading != null)
            {
                QuestionListLoadWaiting.SetLayoutState((bool)loading);
            }
            QuestionListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// 显示题内容
        /// </summary>
        /// <param name="visible"></param>
        private void ShowQuestionInfoGrid(bool visible)
        {
            QuestionInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// 显示题内容的加载状态
        /// </summary>
        /// <param name="loading"></param>
        private void ShowQuestionInfoWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                QuestionInfoLoadWaiting.SetLayoutState((bool)loading);
            }
            QuestionInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// 显示加载状态
        /// </summary>
        /// <param name="step">0 错题列表；1 题内容</param>
        /// <param name="state"></param>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            // For both areas, Loading and Failed hide the content and show its waiting layout, in
            // loading or retry state; Success shows the content and hides the waiting layout.
            switch (step)
            {
                case 0://试题列表
                    switch (state)
                    {
                        case LoadState.Loading:
                            ShowQuestionList(false);
                            ShowQuestionListWaiting(true, true);
                            break;
                        case LoadState.Failed:
                            ShowQuestionList(false);
                            ShowQuestionListWaiting(true, false);
                            break;
                        case LoadState.Success:
                            ShowQuestionList(true);
                            ShowQuestionListWaiting(false);
                            break;
                    }
                    break;
                case 1://试题内容
                    switch (state)
                    {
                        case LoadState.Loading:
                            ShowQuestionInfoGrid(false);
                            ShowQuestionInfoWaiting(true, true);
                            break;
                        case LoadState.Failed:
                            ShowQuestionInfoGrid(false);
                            ShowQuestionInfoWaiting(true, false);
                            break;
                        case LoadState.Success:
                            ShowQuestionInfoGrid(true);
                            ShowQuestionInfoWaiting(false);
                            break;
                    }
                    break;
                // Any other step, such as 2 used by deletion, disables the whole control while
                // loading and enables it again on success or failure.
                default:
                    switch (state)
                    {
                        case LoadState.Loading:
                            this.IsEnabled = false;
                            break;
                        case LoadState.Failed:
                            this.IsEnabled = true;
                            break;
                        case LoadState.Success:
                            this.IsEnabled = true;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Retry for a failed list load; reloads page 1 with the current sort, keyword and filter.
        /// </summary>
        private void OnTryLoadQuestionList()
        {
            this.IncrementalViewer.Reset();
            LoadFirstWrongAnswerList();
        }

        /// <summary>
        /// Retry for a failed detail load; it needs _currentQuestion, which the click handler sets
        /// before any detail load starts.
        /// </summary>
        private void OnTryLoadQuestionInfo()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            LoadDetailInfos(_currentQuestion);
        }

        private void ChangeQuestionListBoxSelectionMode(bool multi)
        {
            this.IncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        /// <summary>
        /// Index -1 clears the selection in both single and multiple selection modes.
        /// </summary>
        private void ClearQuestionListSelected()
        {
            this.IncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        #endregion
        #region 编辑功能

        /// <summary>
        /// Entering edit mode switches to multi-select and clears the selection, so no item starts
        /// out chosen for deletion.
        /// </summary>
        private void QuestionNewEditBar_OnEdit()
        {
            ChangeQuestionListBoxSelectionMode(true);
            ClearQuestionListSelected();
        }

        private void QuestionNewEditBar_OnFinish()
        {
            ChangeQuestionListBoxSelectionMode(false);
        }

        /// <summary>
        /// Deletes the selected items after confirmation, sending each item's Id with the current
        /// sort type; cancelling returns the list to single selection.
        /// </summary>
        private void QuestionNewEditBar_OnDelete()
        {
            if (UserMessageBox.Show(Application.Current.MainWindow, "所有选中的试题都会被删除。\n确定要删除吗？"))
            {
                IList items = this.IncrementalViewer.IncreaseListBox.SelectedItems;
                if (items == null || items.Count == 0)
                {
                    return;
                }
                List<WrongQuestionItem> list = items.Cast<WrongQuestionItem>().ToList();
                List<int> ids = list.Select(t => t.Id).ToList();
                // Disables the whole control until DeleteWrongTitle_NotifyResult enables it again.
                ShowLoadStateLayout(2, LoadState.Loading);
                PostNewDeleteWrongTitleCommand((int)_sortType, ids);
            }
            else
            {
                ChangeQuestionListBoxSelectionMode(false);
            }
        }

        private void PostNewDeleteWrongTitleCommand(int sortType, IList<int> idList)
        {
            var cmd = new CommandOfDeleteWrongAnswerListInStudent
            {
                DeliveryParam = new DeleteWrongTitleListParams
                {
                    StudentId = App.UserConfigInfos().Id,
                    Type = sortType,
                    IdList = idList
                }
            };
            cmd.NotifyResult += DeleteWrongTitle_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// Returns the list to single selection on either outcome. On success the content pane and
        /// its waiting layout are both hidden, since the shown question may have been deleted, and
        /// the list reloads from page 1.
        /// </summary>
        private void DeleteWrongTitle_NotifyResult(Command cmd)
        {
            ChangeQuestionListBoxSelectionMode(false);
            if (cmd.LoadResult == LoadResult.Fail)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(2, LoadState.Failed);
                return;
            }
            ShowQuestionInfoGrid(false);
            ShowQuestionInfoWaiting(false);
            ShowLoadStateLayout(2, LoadState.Success);
            LoadFirstWrongAnswerList();
        }
        /// <summary>
        /// While editing, refresh, load-more, keyword search and the filter button are turned off
        /// so the list cannot change under the selection; Hidden keeps the button's layout space.
        /// </summary>
        private void QuestionNewEditBar_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            if (state == NewEditBar.ToolbarState.Editing)
            {
                this.IncrementalViewer.CanRefresh = false;
                this.IncrementalViewer.CanIncrease = false;
                this.KeywordTextBox.IsEnabled = false;
                this.QueryButton.Visibility = Visibility.Hidden;
            }
            else
            {
                this.IncrementalViewer.CanRefresh = true;
                this.IncrementalViewer.CanIncrease = true;
                this.KeywordTextBox.IsEnabled = true;
                this.QueryButton.Visibility = Visibility.Visible;
            }
        }
        #endregion
        #region 搜索
        /// <summary>
        /// Only the Return key starts a search.
        /// </summary>
        private void KeyBox_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                ToSearch();
            }
        }

        /// <summary>
        /// Searches with the trimmed text plus the current filter and sort, starting from page 1.
        /// </summary>
        private void ToSearch()
        {
            _keyword = KeywordTextBox.Text.Trim();
            LoadFirstWrongAnswerList();
        }

        /// <summary>
        /// Opens the filter dialog with the current values; the filter is replaced and the list
        /// reloaded only when the dialog reports Suc.
        /// </summary>
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            StageGradeSubjectQuestionTypeQuery newQuery = StageGradeSubjectQuestionTypeQueryWindow.Show(Application.Current.MainWindow, _query.StageId, _query.GradeId,
                    _query.SubjectId, _query.Type, false);
            if (newQuery.Suc)
            {
                _query = newQuery;
                LoadFirstWrongAnswerList();
            }
        }
        #endregion
        #region 错题／未解答
        /// <summary>
        /// Switching to the wrong-answer list clears keyword, filter, edit bar and selection mode
        /// before loading page 1; picking the list already shown does nothing.
        /// </summary>
        private void OnSelectWrongQuestion(object sender, RoutedEventArgs e)
        {
            if (_sortType == QuestionSortType.Wrong) return;
            _questioneListViewModel.Reset();
            ResetQuery();
            QuestionNewEditBar.Reset();
            ChangeQuestionListBoxSelectionMode(false);
            _sortType = QuestionSortType.Wrong;
            LoadFirstWrongAnswerList();
        }

        /// <summary>
        /// Mirror of OnSelectWrongQuestion for the unanswered list.
        /// </summary>
        private void OnSelectNoAnswerQuestion(object sender, RoutedEventArgs e)
        {
            if (_sortType == QuestionSortType.NoAnswer) return;
            _questioneListViewModel.Reset();
            ResetQuery();
            QuestionNewEditBar.Reset();
            ChangeQuestionListBoxSelectionMode(false);
            _sortType = QuestionSortType.NoAnswer;
            LoadFirstWrongAnswerList();
        }

        /// <summary>
        /// Clears the text box and the keyword field together, so the next request sends no old
        /// search text.
        /// </summary>
        private void ResetQuery()
        {
            KeywordTextBox.Text = string.Empty;
            _keyword = string.Empty;
            _query = new StageGradeSubjectQuestionTypeQuery();
        }
        #endregion
    }
}
