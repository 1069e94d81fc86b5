/*
 * Shows a student's paged list of wrong or unanswered questions and, for the selected item, its
 * question, course details and answer package in an embedded Chromium browser. Config posts the
 * first list request, and cmd_NotifyResult fills the list view model from the reply to the latest
 * request only. Selecting an item starts a chain of steps. A delay timer tick calls
 * LoadDetailInfos, and the question-info reply starts a question download. DownloadCompleted then
 * renders the question and requests answer details. For wrong questions that reply starts an
 * answer package download, which DownloadCompleted hands to the browser. Browser rendering waits
 * for _loadedBrowser, which Chromium_FrameLoadEnd sets after replaying anything that arrived
 * before the page loaded.
 */
namespace VeldaRel.Pages.Student.WrongQuestion
{
    using VeldaRel.QuestionHtml;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using VeldaRel.Common;
    using VeldaRel.Business;
    using VeldaRel.Pages.Common;
    using VeldaRel.Pages.Query;
    using VeldaRel.Pages.RecordPlay;
    using VeldaRel.Log;
    using VeldaRel.Control;
    using VeldaRel.Bridger;
    using VeldaRel.Business.Model;
    using VeldaRel.Business.Params;
    using static VeldaRel.Business.PublicBusiness;
    using VeldaRel.ImageLoad;
    using VeldaRel.VideoImport;
    using VeldaRel.Business.ViewModel;
    using VeldaRel.IncrementalViewer;
    using VeldaRel.Util.Paged;

    /// <summary>
    /// WrongQuestionCollectionControl.xaml の相互作用ロジック
    /// </summary>
    public partial class WrongQuestionCollectionControl : UserControl, IDownloadTaskSponsor
    {
        /// <summary>
        /// Set at the end of Config, so a second Config call does nothing.
        /// </summary>
        private bool _inited;

        /// <summary>
        /// Bound to ListGrid. Its PageIndex, OnePageSize and TotalCount drive the paging requests
        /// and are updated by cmd_NotifyResult.
        /// </summary>
        private readonly WrongQuestionListViewModel _questioneListViewModel = new WrongQuestionListViewModel();
        /// <summary>
        /// Bound to DetailGrid and shared by the whole detail chain. Ids written by LoadDetailInfos
        /// are read back by DownloadCompleted and AnswerInfos_NotifyResult, and the question and
        /// package stored here are replayed by Chromium_FrameLoadEnd.
        /// </summary>
        private readonly WrongQuestionDetailInfosViewModel _detailsViewModel = new WrongQuestionDetailInfosViewModel();
        /// <summary>
        /// Created on first use by ShowPlayerViewer and set back to null by HidePlayerViewer, so
        /// there is at most one course player at a time.
        /// </summary>
        private PlayerViewer _playerViewer = null;
        /// <summary>
        /// Video player with the same lifecycle as _playerViewer, managed by ShowBaiduVideoPlayer
        /// and HideBaiduVideoPlayer.
        /// </summary>
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;

        /// <summary>
        /// Started by a list click instead of loading directly. Its tick loads the detail of
        /// whatever _currentQuestion is at that moment.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Stage, grade, subject and type filter sent with every list request. OnQuery replaces it
        /// and ResetQuery clears it.
        /// </summary>
        private QuestionQuery _query;
        /// <summary>
        /// Trimmed text from KeywordTextBox. It stays null until ToSearch or ResetQuery sets it, so
        /// the first list request sends a null keyword.
        /// </summary>
        private string _keyword;
        /// <summary>
        /// Chooses between the Wrong and NoAnswer lists. It is sent as the list and delete request
        /// type, and it makes the matching switch handler a no-op.
        /// </summary>
        private WrongQuestionType _sortType;
        /// <summary>
        /// Item whose detail is shown. The click handler compares it by reference to skip reloading
        /// the same item, and it is null after switching lists.
        /// </summary>
        private WrongQuestionItem _currentQuestion = null;

        /// <summary>
        /// Last question passed to LoadQuestionByBrowser. It is kept even while the browser is not
        /// ready, so Chromium_FrameLoadEnd can render it later, and the correct-answer checkbox
        /// reads it.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;

        /// <summary>
        /// False until the browser's frame has loaded. While false, every browser call returns
        /// early and Config may still set the page address.
        /// </summary>
        private bool _loadedBrowser;

        /// <summary>
        /// The most recent list request. Replies to any other request are ignored.
        /// </summary>
        private CommandOfLoadWrongAnswerListInStudent _latestListCmd;

        #region Init

        /// <summary>
        /// Binds the two grids to their view models and wires the delay timer. Config must still be
        /// called to load any data.
        /// </summary>
        public WrongQuestionCollectionControl()
        {
            InitializeComponent();

            this.ListGrid.DataContext = this._questioneListViewModel;
            this.DetailGrid.DataContext = this._detailsViewModel;

            // The timer is only started by IncrementalViewer_OnClickItemChanged.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// 释放资源。
        /// </summary>
        public void Dispose()
        {
            // Only the embedded browser is disposed here. The player viewers are removed through
            // their Goback handlers.
            Chromium.Dispose();
        }

        /// <summary>
        /// 下载覆盖
        /// </summary>
        /// <param name="task">下载任务</param>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            // Returns 0 for every task without inspecting it.
            return 0;
        }

        /// <summary>
        /// 下载进度
        /// </summary>
        /// <param name="task">下载任务</param>
        /// <param name="progress">下载进度</param>
        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// 下载完成
        /// </summary>
        /// <param name="task">下载任务</param>     
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            // Only answer package and question downloads are handled. Other task types fall
            // through with no effect.
            switch (task.TaskType())
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    // A failed package download turns the detail pane into its retry layout. The
                    // question already rendered stays loaded in the browser.
                    if (!suc)
                    {
                        ToastMessage("批注包下载失败。\r\n" + errorDescription);
                        ShowLoadStateLayout(1, LoadState.Failed);
                        return;
                    }
                    // Looked up by the guid that AnswerInfos_NotifyResult stored before starting
                    // this download.
                    var answerPackage = App.AnswerPackageManager().Find(_detailsViewModel.AnswerFileGuid);
                    // Stored before the null check so that Chromium_FrameLoadEnd can still load it
                    // once the browser is ready.
                    _detailsViewModel.AnswerPackage = answerPackage;
                    if(_detailsViewModel.DradarelQuestion == null)
                    {
                        return;
                    }
                    // Passing _loadedBrowser makes the call only store nothing and return while
                    // the page is still loading. FrameLoadEnd loads the package later.
                    LoadAnswerPackageByBrowser(_detailsViewModel.AnswerPackage, _loadedBrowser);
                    break;

                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    if (!suc)
                    {
                        ToastMessage("测验题下载失败。\r\n" + errorDescription);
                        return;
                    }
                    // Wraps the finished task's native pointer so its question manager can be
                    // reached.
                    var taskQuestion = new DradarelQuestionDownloadTask(task.Ptr(), true);
                    var questionManager = taskQuestion.QuestionManager();
                    if (questionManager == null) return;
                    // Found by the guid copied from the clicked item in LoadDetailInfos. A missing
                    // question leaves DradarelQuestion null.
                    var question = questionManager.Find(_detailsViewModel.QuestionGuid);
                    _detailsViewModel.DradarelQuestion = question;
                    if (question != null)
                    {
                        LoadQuestionByBrowser(_detailsViewModel.DradarelQuestion, _loadedBrowser);
                    }
                    // Posted even when the question was not found; AnswerInfos_NotifyResult then
                    // skips the answer package because DradarelQuestion is null.
                    PostNewAnswerDetailsCommand(_detailsViewModel.CourseId, _detailsViewModel.QuestionId, _detailsViewModel.ActivityId, (int) _detailsViewModel.WrongTitleSourceType, (int) _detailsViewModel.SortType);
                    break;
            }
        }

        /// <summary>
        /// Runs once the delay timer fires. If no item is current, nothing loads, but the handler
        /// still returns true.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (this._currentQuestion != null)
            {
                LoadDetailInfos(this._currentQuestion);
            }
            return true;
        }

        #endregion

        #region Common

        /// <summary>
        /// Entry point for the host. The first call points the browser at the question page, hides
        /// the detail pane, selects the Wrong list and requests page 1.
        /// </summary>
        public void Config()
        {
            if (_inited) return;

            if (!_loadedBrowser)
            {
                // The address is set only while the page has not loaded, so a reloaded browser is
                // not navigated again.
                Chromium.Address = SiteConst.QuestionHtml;
            }
            ShowDetailGridVisible(false);

            _query = new QuestionQuery();

            // The Wrong list is the default each time Config runs its setup.
            _sortType = WrongQuestionType.Wrong;

            _query = new QuestionQuery();

            // Shows the list's loading layout and requests page 1 with the current keyword and
            // filter.
            LoadFirstWrongAnswerList();

            _inited = true;
        }

        /// <summary>
        /// Builds the list request for the logged-in student from paging, keyword and filter
        /// values. Every list load, refresh and page-append goes through here.
        /// </summary>
        private void PostNewWrongAnswerListCommand(HandleType type, int pageIndex, int pageSize, WrongQuestionType sortType, string keyword, int stageId, int gradeId, int subjectId, QuestionType questionType)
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
                    QuestionType = (int) questionType
                }
            };
            cmd.NotifyResult += cmd_NotifyResult;
            // Recorded before Start, so cmd_NotifyResult treats this command's reply as current
            // and ignores replies to every earlier list command.
            _latestListCmd = cmd;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Only the reply to the latest request is handled. The incremental viewer is notified of
        /// it first, including failures, so it leaves its refresh or load-more state. Only a
        /// failed first load switches to the retry layout; failed refreshes and page loads only
        /// toast.
        /// </summary>
        private void cmd_NotifyResult(Business.Command cmd)
        {
            if (!ReferenceEquals(cmd, _latestListCmd))
            {
                return;
            }
            this.IncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // The type is read from the command's own parameters rather than from _sortType, so
            // items are tagged with the list they were requested for.
            var param = (WrongTitleParams) cmd.DeliveryParam;
            var sortType = (WrongQuestionType) param.Type;
            var model = (PagedList<WrongQuestionListModel>) cmd.Model;
            IList<WrongQuestionListModel> items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(0, LoadState.Success);
                    // The list is cleared before the empty check, so an empty first page leaves no
                    // stale items, only a toast.
                    this._questioneListViewModel.Reset();

                    items = model.Items;
                    if (items == null || items.Count == 0)
                    {
                        ToastMessage("暂无试题列表.");
                        return;
                    }

                    // The total is narrowed from the model's count to int.
                    this._questioneListViewModel.TotalCount = (int)model.TotalCount;
                    this._questioneListViewModel.Add(items, sortType);
                    break;

                // Refresh replaces the list with page 1. Unlike FirstLoad, it does not check for
                // an empty page and shows no toast.
                case HandleType.Refresh:
                    var values = model.Items;
                    this._questioneListViewModel.Reset();
                    this._questioneListViewModel.TotalCount = (int)model.TotalCount;
                    this._questioneListViewModel.Add(values, sortType);
                    break;

                // Load-more appends a page and updates the total. For example, with PageIndex 2
                // the request asked for page 3.
                case HandleType.IncreaseLoad:
                    var newValues = model.Items;
                    this._questioneListViewModel.TotalCount = (int)model.TotalCount;
                    this._questioneListViewModel.Add(newValues, sortType);
                    break;
            }
        }

        /// <summary>
        /// Translates the incremental viewer's pull actions into list requests. Other actions are
        /// ignored.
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
        /// Copies the item's ids into the detail view model, then requests the question info. Its
        /// reply starts the download chain.
        /// </summary>
        private void LoadDetailInfos(WrongQuestionItem item)
        {
            ShowLoadStateLayout(1, LoadState.Loading);

            _detailsViewModel.QuestionGuid = item.Guid;
            _detailsViewModel.SortType = item.SortType;
            _detailsViewModel.QuestionId = item.QuestionId;
            _detailsViewModel.CourseId = item.CourseId;
            _detailsViewModel.ActivityId = item.ActivityId;
            _detailsViewModel.CourseName = item.CourseName;
            // The source is chosen from the course id. For example, CourseId 12 gives Course and
            // CourseId 0 gives Homework.
            _detailsViewModel.WrongTitleSourceType = item.CourseId > 0 ? WrongTitleSourceType.Course : WrongTitleSourceType.Homework;
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewGetQuestionInfoCommand(_detailsViewModel.QuestionId);
        }

        /// <summary>
        /// Requests course and answer details for the current item. The type argument carries the
        /// source type and searchType carries the list type, both as ints.
        /// </summary>
        private void PostNewAnswerDetailsCommand(int courseId, int questionId, int activityId, int type, int searchType)
        {
            var cmd = new CommandOfGetNoAnswerOrWrongDetail()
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
            // The reply goes to AnswerInfos_NotifyResult. This command is not tracked like list
            // requests, so every reply is handled.
            cmd.NotifyResult += AnswerInfos_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Fills course fields from the answer details. It loads the course image only for
        /// course-sourced items, and starts the answer package download only for the Wrong list
        /// when the question was found.
        /// </summary>
        private void AnswerInfos_NotifyResult(Business.Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(1, LoadState.Failed);
                return;
            }
            var model = (WrongQuestionDetailsModel)cmd.Model;
            _detailsViewModel.CourseGuid = model.Guid;
            _detailsViewModel.QuestionType = model.QuestionType;
            _detailsViewModel.Score = model.Score;
            _detailsViewModel.CourseName = model.CourseName;
            _detailsViewModel.CourseContentType = model.Type;

            if (_detailsViewModel.WrongTitleSourceType == WrongTitleSourceType.Course)
            {
                // Builds an image task from the content type and picture URL and hands it to
                // ImageLoader.
                _detailsViewModel.CourseImage = ImageTask.CreateImageTask(model.Type, model.PicUrl, false);
                ImageLoader.LoadImage(_detailsViewModel.CourseImage);
            }
            // The NoAnswer list never downloads an answer package.
            if (_detailsViewModel.SortType == WrongQuestionType.Wrong)
            {
                if (_detailsViewModel.DradarelQuestion != null)
                {
                    _detailsViewModel.AskAnswer = model.Answer;

                    _detailsViewModel.AnswerFile = model.AnswerFile;
                    _detailsViewModel.AnswerFileGuid = model.SubjectiveGuid;
                    _detailsViewModel.AnswerFileVersion = model.SubjectiveVersion;
                    // A blank AnswerFile means there is nothing to download, so the user only gets
                    // a toast.
                    if (!string.IsNullOrWhiteSpace(model.AnswerFile))
                    {
                        var downloadTask = App.DownloadTaskManager().CreateAnswerPackageTask(App.AnswerPackageManager());
                        // The download URL is SubjectiveFileUrl followed by AnswerFile, and the
                        // version is narrowed to int.
                        downloadTask.SetDownloadFile(model.SubjectiveGuid, (int)model.SubjectiveVersion, RootUrlListModel.SubjectiveFileUrl + model.AnswerFile);
                        var request = new DownloadRequest()
                        {
                            Sponsor = this,
                            Task = downloadTask
                        };
                        App.DownloadTaskManager().StartTask(request);
                    }
                    else
                    {
                        ToastMessage("没有找到批阅或答题包");
                    }
                }
            }
        }

        /// <summary>
        /// Requests the question metadata by id. Its reply starts the question file download.
        /// </summary>
        private void PostNewGetQuestionInfoCommand(int qusetionId)
        {
            var cmd = new CommandOfWrongAnswerDetailsIsQuestionInfosInStudent
            {
                UriParam = qusetionId
            };
            cmd.NotifyResult += GetQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Turns the question metadata into a question download whose completion arrives in
        /// DownloadCompleted. Any exception is only logged, with no layout change after it.
        /// </summary>
        private void GetQuestionInfo_NotifyResult(Business.Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                // The pane leaves its loading layout here, before the question file download has
                // started.
                ShowLoadStateLayout(1, LoadState.Success);
                var model = (QuestionDetailModel)cmd.Model;

                // Without a cached question library, no download task can be created, so the pane
                // shows its failed layout.
                var questionLibrary = App.CacheDradarelCourseManager().QuestionLibrary();
                if (questionLibrary == null)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                var taskQuestion = App.DownloadTaskManager().CreateQuestionTask(questionLibrary);
                // The file URL is QuestionFileUrl followed by FileName. Stage, grade and subject
                // names are resolved from their ids.
                taskQuestion.SetInfo(model.Guid,
                    (int) model.Version,
                    RootUrlListModel.QuestionFileUrl + model.FileName, model.Name,
                    (int)model.InfoVersion,
                    model.SchoolStageId,
                    model.GradeId,
                    model.SubjectId,
                    PublicBusiness.GetStageName(model.SchoolStageId),
                    PublicBusiness.GetGradeName(model.GradeId),
                    PublicBusiness.GetSubjectName(model.SubjectId));
                var request = new DownloadRequest()
                {
                    Sponsor = this,
                    Task = taskQuestion
                };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Shared by Config, search, filter changes, list switches, delete and retry. It hides the
        /// list behind its loading layout and restarts paging at page 1.
        /// </summary>
        private void LoadFirstWrongAnswerList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            IncrementalViewer.Reset();
            PostNewWrongAnswerListCommand(HandleType.FirstLoad, 1, _questioneListViewModel.OnePageSize,
                _sortType, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// Requests the page after the list view model's current PageIndex.
        /// </summary>
        private void IncreaseLoadWrongAnswerList()
        {
            PostNewWrongAnswerListCommand(HandleType.IncreaseLoad, this._questioneListViewModel.PageIndex + 1,
                this._questioneListViewModel.OnePageSize,
                _sortType, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// Reloads page 1 without hiding the list behind the loading layout.
        /// </summary>
        private void RefreshWrongAnswerList()
        {
            PostNewWrongAnswerListCommand(HandleType.Refresh, 1, this._questioneListViewModel.OnePageSize,
                _sortType, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// 播放课堂。
        /// </summary>
        /// <param name="sender">事件发送者。</param>
        /// <param name="e">事件参数。</param>
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // Builds the play info from the detail view model. CourseId is taken from
            // _currentQuestion, so a current item is required.
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = this._detailsViewModel.CourseContentType,
                Name = this._detailsViewModel.CourseName,
                Course = null,
                ClassId = 0,
                CourseId = this._currentQuestion.CourseId,
                Guid = this._detailsViewModel.CourseGuid,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = false
            };
            this.OnPlayCourse(info);
        }

        /// <summary>
        /// 播放课堂。
        /// </summary>
        /// <param name="info">课堂播放信息。</param>
        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            // Video content opens in the video player. Every other content type opens in
            // PlayerViewer in non-preview mode without questions.
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                this.PlayVideoCourse(DradarelClientType.Student, info);
                return;
            }

            this.ShowPlayerViewer(false, false, info.IsRelatedCourse);
            this._playerViewer.OpenCourse(DradarelClientType.Student, info);
        }

        /// <summary>
        /// Creates the player once, hooks its Goback, and registers it with the in-class student
        /// and the view container. Later plays reuse it.
        /// </summary>
        private void ShowPlayerViewer()
        {
            if (this._playerViewer == null)
            {
                this._playerViewer = new PlayerViewer();
                this._playerViewer.Goback += this.PlayerViewer_OnGoback;
                App.InClassStudent().AddSponsor(this._playerViewer);
                App.ViewContainer().Add(this._playerViewer);
            }
        }

        private void ShowPlayerViewer(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            this.ShowPlayerViewer();
            this._playerViewer.SetPlayerMode(isPreview, canHasQuestion, isRelevantCourse);
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWacthLog)
        {
            this.HidePlayerViewer();
        }

        /// <summary>
        /// Undoes ShowPlayerViewer, so the next play creates a fresh viewer.
        /// </summary>
        private void HidePlayerViewer()
        {
            if (this._playerViewer != null)
            {
                App.InClassStudent().RemoveSponsor(this._playerViewer);
                App.ViewContainer().Remove(this._playerViewer);
                this._playerViewer.Goback -= this.PlayerViewer_OnGoback;
                this._playerViewer = null;
            }
        }

        /// <summary>
        /// Ensures the video player exists before opening the course in it.
        /// </summary>
        private void PlayVideoCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            ShowBaiduVideoPlayer();

            _baiduVideoPlayerViewer.OpenVideoCourse(userType, info);
        }

        /// <summary>
        /// Same lazy creation and registration as ShowPlayerViewer, for the video player.
        /// </summary>
        private void ShowBaiduVideoPlayer()
        {
            if (this._baiduVideoPlayerViewer == null)
            {
                this._baiduVideoPlayerViewer = new BaiduVideoPlayerViewer();
                this._baiduVideoPlayerViewer.Goback += this.BaiduVideoPlayer_OnGoback;
                App.InClassStudent().AddSponsor(this._baiduVideoPlayerViewer);
                App.ViewContainer().Add(this._baiduVideoPlayerViewer);
            }
        }

        /// <summary>
        /// Undoes ShowBaiduVideoPlayer. Clearing the field makes the next video play create a new
        /// player.
        /// </summary>
        private void HideBaiduVideoPlayer()
        {
            if (this._baiduVideoPlayerViewer != null)
            {
                App.InClassStudent().RemoveSponsor(this._baiduVideoPlayerViewer);
                this._baiduVideoPlayerViewer.Goback -= this.BaiduVideoPlayer_OnGoback;
                App.ViewContainer().Remove(this._baiduVideoPlayerViewer);
                this._baiduVideoPlayerViewer = null;
            }
        }

        private void BaiduVideoPlayer_OnGoback(int courseId, bool isWacthLog)
        {
            this.HideBaiduVideoPlayer();
        }

        #endregion

        #region ListItem Changed

        /// <summary>
        /// In editing mode clicks only select items for deletion. Otherwise a new item opens the
        /// detail pane in its loading layout, and the delay timer performs the load.
        /// </summary>
        private void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            if (QuestionNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
            }
            else
            {
                var item = (WrongQuestionItem)sender.Content;
                if (item == null) return;
                // Re-clicking the shown item keeps its loaded detail.
                if (_currentQuestion == item)
                {
                    return;
                }
                ShowDetailGridVisible(true);
                ShowLoadStateLayout(1, LoadState.Loading);
                _currentQuestion = item;
                // The previous item's detail data is cleared before the new load starts.
                _detailsViewModel.Reset();
                _delayTimer.Start();
            }
        }
        /// <summary>
        /// While editing, the edit bar's pending-delete count follows the number of selected items.
        /// </summary>
        private void IncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (QuestionNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                QuestionNewEditBar.WillDeleteCount = this.IncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }

        #endregion

        #region UI

        private void ShowDetailGridVisible(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Every message in this control goes through Toaster with centre placement.
        /// </summary>
        private void ToastMessage(string message)
        {
            VeldaRel.Common.Toaster.Toast(message, null, false, 0d, 0d, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        private void ShowQuestionList(bool visible)
        {
            this.IncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null loading flag leaves the waiting layout's state unchanged. True shows it as
        /// loading and false shows it as failed.
        /// </summary>
        private void ShowQuestionListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                this.QuestionListLoadWaiting.SetLayoutState(loading.Value);
            }
            this.QuestionListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionInfoGrid(bool visible)
        {
            this.QuestionInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Same contract as ShowQuestionListWaiting, for the detail pane's waiting layout.
        /// </summary>
        private void ShowQuestionInfoWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                this.QuestionInfoLoadWaiting.SetLayoutState(loading.Value);
            }
            this.QuestionInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 is the list area and step 1 the detail pane. Any other step, 2 in this control,
        /// enables or disables the whole control around a delete.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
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
            }
            else if (step == 1)
            {
                switch (state)
                {
                    // Loading does not hide QuestionInfoGrid, so earlier content stays under the
                    // waiting layout.
                    case LoadState.Loading:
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
            }
            else
            {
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
            }
        }

        /// <summary>
        /// Retry for the list's failed layout. LoadFirstWrongAnswerList resets the viewer again
        /// itself.
        /// </summary>
        private void OnTryLoadQuestionList()
        {
            this.IncrementalViewer.Reset();
            LoadFirstWrongAnswerList();
        }

        /// <summary>
        /// Retry for the detail pane. LoadDetailInfos reads the item's fields, so _currentQuestion
        /// must be set.
        /// </summary>
        private void OnTryLoadQuestionInfo()
        {
            this.ShowLoadStateLayout(1, LoadState.Loading);
            LoadDetailInfos(_currentQuestion);
        }

        #endregion

        #region Edit Bar

        private void ChangeQuestionListBoxSelectionMode(bool multi)
        {
            // Multiple selection is used only while the edit bar is editing.
            IncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ClearQuestionListSelected()
        {
            // An index of -1 clears any selection left over from single-selection mode.
            IncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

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
        /// After confirmation, the selected item ids are sent for deletion and the control stays
        /// disabled until the reply. With nothing selected, nothing is sent. Declining returns the
        /// list to single selection.
        /// </summary>
        private void QuestionNewEditBar_OnDelete()
        {
            var result = UserMessageBox.Show(Application.Current.MainWindow, "所有选中的试题都会被删除。\n确定要删除吗？", "提示", false, true);
            if (result)
            {
                var selectedCount = IncrementalViewer.IncreaseListBox.SelectedItems.Count;
                if (selectedCount == 0) return;
                var selectedTitles = IncrementalViewer.IncreaseListBox.SelectedItems.Cast<WrongQuestionItem>().ToList();
                var idList = selectedTitles.Select(t => t.Id).ToList();
                ShowLoadStateLayout(2, LoadState.Loading);
                // The current list type is sent with the ids.
                PostNewDeleteWrongTitleCommand((int)_sortType, idList);
            }
            else
                ChangeQuestionListBoxSelectionMode(false);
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
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Every reply returns the list to single selection. Success hides the detail content and
        /// reloads page 1, and failure only re-enables the control.
        /// </summary>
        private void DeleteWrongTitle_NotifyResult(Business.Command cmd)
        {
            ChangeQuestionListBoxSelectionMode(false);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(2, LoadState.Failed);
            }
            else
            {
                ShowQuestionInfoGrid(false);
                ShowQuestionInfoWaiting(false);
                ShowLoadStateLayout(2, LoadState.Success);
                LoadFirstWrongAnswerList();
            }
        }

        /// <summary>
        /// Editing blocks refresh, load-more, keyword search and the query button, so the list is
        /// not replaced while items are being selected.
        /// </summary>
        private void QuestionNewEditBar_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            if (state == NewEditBar.ToolbarState.Editing)
            {
                this.IncrementalViewer.CanRefresh = false;
                this.IncrementalViewer.CanIncrease = false;
                this.KeywordTextBox.IsEnabled = false;
                this.QueryButton.Visibility = Visibility.Collapsed;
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

        #region Search

        /// <summary>
        /// Pressing Enter in the keyword box searches.
        /// </summary>
        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.ToSearch();
            }
        }

        private void ToSearch()
        {
            // Only the keyword changes here. The filter in _query is kept.
            this._keyword = this.KeywordTextBox.Text.Trim();
            this.LoadFirstWrongAnswerList();
        }


        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // The query window opens with the current filter. Only a successful result replaces
            // _query and reloads page 1.
            var query = QuestionQueryWindow.Show(Application.Current.MainWindow, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type, false);
            if (query.Suc)
            {
                _query = query;
                this.LoadFirstWrongAnswerList();
            }
        }

        #endregion

        #region SwitchQuestion

        /// <summary>
        /// Switches to the Wrong list. It clears the detail, list, keyword, filter and edit state,
        /// then reloads page 1.
        /// </summary>
        private void OnSelectWrongQuestion(object sender, RoutedEventArgs e)
        {
            if (_sortType == WrongQuestionType.Wrong)
                return;
            ShowDetailGridVisible(false);
            _currentQuestion = null;
            _questioneListViewModel.Reset();
            ResetQuery();
            QuestionNewEditBar.Reset();
            ChangeQuestionListBoxSelectionMode(false);
            _sortType = WrongQuestionType.Wrong;
            // The condition is true here, so student answers are shown for wrong questions.
            ShowChromiumStudentAnswer(_sortType != WrongQuestionType.NoAnswer);
            LoadFirstWrongAnswerList();
        }

        /// <summary>
        /// Switches to the NoAnswer list with the same resets as OnSelectWrongQuestion.
        /// </summary>
        private void OnSelectNoAnswerQuestion(object sender, RoutedEventArgs e)
        {
            if (_sortType == WrongQuestionType.NoAnswer)
                return;
            ShowDetailGridVisible(false);
            _currentQuestion = null;
            _questioneListViewModel.Reset();
            ResetQuery();
            QuestionNewEditBar.Reset();
            ChangeQuestionListBoxSelectionMode(false);
            _sortType = WrongQuestionType.NoAnswer;
            // The condition is false here, so student answers are hidden for unanswered questions.
            ShowChromiumStudentAnswer(_sortType != WrongQuestionType.NoAnswer);
            LoadFirstWrongAnswerList();
        }

        private void ResetQuery()
        {
            this.KeywordTextBox.Text = string.Empty;
            this._keyword = string.Empty;
            // Keyword becomes an empty string, not null, and the filter returns to a new default
            // query.
            this._query = new QuestionQuery();
        }

        #endregion

        #region  Chromium


        /// <summary>
        /// Stores the question first, so Chromium_FrameLoadEnd can render it later. It then renders
        /// only when the browser is loaded and the question exists.
        /// </summary>
        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            _dradarelQuestion = dradarelQuestion;

            if (!loadedBrowser)
                return;
            if (dradarelQuestion == null)
            {
                return;
            }
            // The correct answer is shown only when the question allows it and the checkbox is
            // checked. An indeterminate checkbox counts as unchecked.
            var showCorrectAnswer = _dradarelQuestion.IsShowCorrectAnswer() && ShowCorrectAnswerCheckBox.IsChecked == true;
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showCorrectAnswer);

            var model = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, model, "");
            // Rendering the question marks the detail pane as loaded.
            ShowLoadStateLayout(1, LoadState.Success);
            
        }

        /// <summary>
        /// Loads the answer package JSON into the page, but only once the browser is loaded and a
        /// package exists.
        /// </summary>
        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;
            if (answerPackage == null)
            {
                return;
            }

            var model = answerPackage.Json();
            ChromiumBrowserFunc.LoadAnswer(Chromium, model, false);
        }

        /// <summary>
        /// Work is queued on the application dispatcher because it touches WPF controls and shared
        /// view-model state.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, false, false);
                // Turns off the page's left and right buttons and tells the page whether the
                // NoAnswer list is shown.
                ChromiumBrowserFunc.ShowQuestionStudentWatchQuestionCollection(Chromium, _sortType == WrongQuestionType.NoAnswer);

                // Replays a question and package that arrived before the page loaded. True is
                // passed because _loadedBrowser is set only afterwards.
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_detailsViewModel?.AnswerPackage, true);
                // From here on, downloads render directly instead of waiting.
                _loadedBrowser = true;
            }));
        }

        /// <summary>
        /// Does nothing before the page loads.
        /// </summary>
        private void ShowChromiumStudentAnswer(bool show)
        {
            if (!_loadedBrowser)
                return;
            ChromiumBrowserFunc.ShowQuestionStudentAnswer(Chromium, show);
        }

        /// <summary>
        /// Checking shows the correct answer only if a question is loaded and allows it.
        /// </summary>
        private void ShowCorrectAnswerCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_loadedBrowser)
            {
                var showCorrectAnswer = _dradarelQuestion != null && _dradarelQuestion.IsShowCorrectAnswer();
                ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showCorrectAnswer);
            }
        }

        /// <summary>
        /// Unchecking hides the correct answer unconditionally once the page is loaded.
        /// </summary>
        private void ShowCorrectAnswerCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_loadedBrowser)
            {
                ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
            }
        }

        #endregion
    }
}
