/*
 * Lets a teacher browse a local or cloud question library, page through it, preview one question
 * in an embedded Chromium page, and pass the chosen questions to a host. Config must run first:
 * the first call creates the local list view model and points the browser at the question page,
 * and each call then loads the local list. Local pages are read synchronously from
 * LocalQuestionListViewModel. Cloud pages and question details come back asynchronously through
 * business commands whose handlers update the list viewer and layout. A clicked cloud question has
 * its info fetched, is then downloaded with this control as sponsor, and is rendered in
 * DownloadCompleted. Rendering waits until the browser page has loaded, and the OK button raises
 * AppendLibraryQuestion, whose result decides the toast and whether Complete fires.
 */
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Query;
using VeldaRel.QuestionHtml;
using VeldaRel.Util.Paged;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CefSharp;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 选取试题
    /// </summary>
    public partial class QuestionLibraryAddQuestionControl : UserControl, IDownloadTaskSponsor
    {
        /// <summary>
        /// Becomes the list's DataContext when the cloud source is chosen, and is filled only by
        /// LoadCloudQuestionList_NotifyResult.
        /// </summary>
        private readonly CloudQuestionListViewModel _cloudQuestionListViewModel = new CloudQuestionListViewModel();
        /// <summary>
        /// Bound to DetailGrid in Config. Its Id, IsLocalQuestion and QuestionGuid are what the
        /// retry handler, the timer tick and DownloadCompleted read back.
        /// </summary>
        private readonly QuestionDetailViewModel _detailsViewModel = new QuestionDetailViewModel();
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Stays null until the first Config call, so every local load path requires Config to have
        /// run; Dispose nulls it again.
        /// </summary>
        private LocalQuestionListViewModel _localQuestionListViewModel;
        /// <summary>
        /// Guest until Config supplies the real user type.
        /// </summary>
        private DradarelClientType _userType = DradarelClientType.Guest;
        /// <summary>
        /// The active library. Both source switches compare against it so that re-clicking the
        /// current source does not reset the list.
        /// </summary>
        private QuestionSourceType _sourceType;

        public QuestionLibraryAddQuestionControl()
        {
            InitializeComponent();

            _delayTimer.TimerTick += _delayTimer_TimerTick;

            // The detail pane stays hidden until an item is clicked.
            ShowDetailLayout(false);
        }

        public void Dispose()
        {
            // The SequenceChanged handler is detached before the view model is disposed so it can
            // no longer call back into this control, and the field is nulled so a second Dispose
            // skips this block.
            if (_localQuestionListViewModel != null)
            {
                _localQuestionListViewModel.SequenceChanged -= _localQuestionListViewModel_SequenceChanged;
                _localQuestionListViewModel.Dispose();
                _localQuestionListViewModel = null;
            }

            // The browser is disposed whether or not Config ever ran.
            Chromium.Dispose();
        }

        private void _localQuestionListViewModel_SequenceChanged()
        {
            // A reorder of the local library reloads the first page using the current keyword.
            FirstLoadQuestionList();
        }

        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        //cp下载结果
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            // Input is re-enabled on both success and failure, before the result is checked.
            IsHitTestVisible = true;

            if (!suc)
            {
                ToastMessage("测验题下载失败。" + "\r\n" + errorDescription);
                return;
            }

            // The finished task's pointer is wrapped as a question task, and the question is
            // looked up by the guid the detail model holds now. If that guid is not found, nothing
            // is rendered.
            var questionTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            var manager = questionTask.QuestionManager();
            var question = manager?.Find(_detailsViewModel.QuestionGuid);
            if (question == null) return;

            _detailsViewModel.SetQuestionInfo(question, true);
            // Passing _loadedBrowser means a question that arrives before the page finishes
            // loading is only stored, and Start renders it later.
            LoadQuestionByBrowser(question, _loadedBrowser);
        }

        /// <summary>
        /// Maps the handler's result code to a toast: -1 means everything failed, 1 means some
        /// failed, and 2 means duplicates. Complete fires only for 0 or 1. For example, a result of
        /// 2 shows the duplicate message and keeps the user on this screen.
        /// </summary>
        private void AppendQuestion(IList<QuestionAppendInfo> list)
        {
            var result = OnAppendLibraryQuestion(list);
            var error = "";
            switch (result)
            {
                case -1:
                    error = "添加试题失败。";
                    break;
                case 0:
                    break;
                case 1:
                    error = "部分试题添加失败，请检查。";
                    break;
                case 2:
                    error = "不能添加重复的试题。";
                    break;
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                ToastMessage(error);
            }

            if (result == 0 || result == 1)
            {
                OnComplete();
            }
        }

        //延迟获取试题资料信息。
        private bool _delayTimer_TimerTick()
        {
            // Re-requests details for whatever question the detail model currently holds, local or
            // cloud.
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id, _detailsViewModel.IsLocalQuestion);
            return true;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // In activity mode Config sets the list to single selection, so SelectedItem is the
            // only chosen question.
            if (_isActivity)
            {
                //活动
                var item = QuestionIncrementalViewer.IncreaseListBox.SelectedItem as QuestionItemInfo;
                if (item == null) return;

                // Every appended entry uses Version 1 and takes CreateDate from the item's
                // PublishTime.
                var list =
                    new List<QuestionAppendInfo>() { new QuestionAppendInfo() { Guid = item.Guid, Id = item.Id, Version = 1, CreateDate = item.PublishTime } };
                AppendQuestion(list);
            }
            else
            {
                var items = QuestionIncrementalViewer.IncreaseListBox.SelectedItems;
                if (items == null || items.Count == 0) return;

                // Each selected item is mapped in the order the list box reports its selection.
                var list =
                    items.Cast<object>().Select(item => item as QuestionItemInfo)
                        .Select(info => new QuestionAppendInfo()
                        {
                            Guid = info.Guid,
                            Id = info.Id,
                            Version = 1,
                            CreateDate = info.PublishTime
                        }).ToList();

                AppendQuestion(list);
            }
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }

        public void ResetQuery()
        {
            // Clears both the stored keyword and the text box, and replaces the filter with a
            // fresh QuestionQuery so the next load is unfiltered.
            _keyword = string.Empty;
            KeywordTextBox.Text = string.Empty;
            _query = new QuestionQuery();
        }

        private void OnSelectLocalQuestion(object sender, RoutedEventArgs e)
        {
            // Re-clicking the source that is already active is ignored, so the current list is not
            // reset.
            if (_sourceType == QuestionSourceType.Local)
                return;

            _sourceType = QuestionSourceType.Local;
            ChangeQuestionList(false);
        }

        private void OnSelectCloudQuestion(object sender, RoutedEventArgs e)
        {
            if (_sourceType == QuestionSourceType.Cloud)
                return;

            _sourceType = QuestionSourceType.Cloud;
            ChangeQuestionList(true);
        }

        private void ChangeQuestionList(bool isCloud)
        {
            // The keyword and filter are cleared on every switch, so search text never carries
            // over between sources.
            ResetQuery();

            QuestionIncrementalViewer.Reset();
            ShowDetailLayout(false);

            if (isCloud)
            {
                // The filter button appears only for the cloud source, because only the cloud
                // command sends stage, grade, subject and type.
                QueryButton.Visibility = Visibility.Visible;
                QuestionIncrementalViewer.DataContext = _cloudQuestionListViewModel;
                FirstLoadCloudQuestionList();
            }
            else
            {
                QueryButton.Visibility = Visibility.Collapsed;
                QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;
                FirstLoadQuestionList();
            }
        }

        /// <summary>
        /// Entry point for each use of the control. It sets mode and user type, performs one-time
        /// setup, and then loads the local list.
        /// </summary>
        public void Config(DradarelClientType userType, bool isActivity = false)
        {
            (Application.Current as App).DoResetScrollViewerPos();
            _userType = userType;
            _isActivity = isActivity;

            LocalQuestionButton.IsChecked = true;
            QuestionIncrementalViewer.Reset();
            // Activity mode launches a quiz from a single question, while normal mode confirms a
            // multi-selection.
            OkButton.Content = isActivity ? "发起测验" : "确定";
            ShowDetailLayout(false);

            // Guests and activity mode cannot switch to the cloud library, so they stay on the
            // local source.
            if (userType == DradarelClientType.Guest || isActivity)
            {
                SwitchQuestionStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SwitchQuestionStackPanel.Visibility = System.Windows.Visibility.Visible;
            }

            ResetQuery();
            QuestionIncrementalViewer.IncreaseListBox.SelectionMode = isActivity
                ? SelectionMode.Single
                : SelectionMode.Extended;

            _sourceType = QuestionSourceType.Local;

            // _inited guards the one-time setup: the browser address, the local view model with
            // its SequenceChanged handler, and the DataContext bindings. Later calls reuse them.
            if (_inited)
            {
                //从OnSelectLocalQuestion()方法进入，所以无需调用FirstLoadQuestionList()方法。
            }
            else
            {
                // The address is set only while the page has not finished loading, so a loaded
                // page is kept across Config calls.
                if (!_loadedBrowser)
                {
                    Chromium.Address = SiteConst.QuestionHtml;
                }

                // The local view model is built with the user type from the first Config call
                // only; later calls do not rebuild it.
                _localQuestionListViewModel = new LocalQuestionListViewModel(userType, App.LocalDradarelCourseManager().QuestionLibrary());
                _localQuestionListViewModel.SequenceChanged += _localQuestionListViewModel_SequenceChanged;
                DetailGrid.DataContext = _detailsViewModel;
                QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;
                _inited = true;
            }

            // The list's waiting state is shown first, and FirstLoadQuestionList then replaces it
            // with Success or Failed.
            ShowLoadStateLayout(0, LoadState.Loading);
            // The local list is loaded explicitly here because _sourceType is already Local, which
            // would make OnSelectLocalQuestion return early.
            ChangeQuestionList(false);
        }

        /// <summary>
        /// Shows the preview for a clicked item. Cloud items go through the info command and a
        /// download, while local items are read synchronously from the question manager and marked
        /// Success at once.
        /// </summary>
        private void ShowQuestionInfo(QuestionItemInfo infos)
        {
            try
            {
                if (infos == null) return;

                // Reset clears the previous item's details before the new item's identifiers are
                // written.
                _detailsViewModel.Reset();
                _detailsViewModel.Id = infos.Id;
                _detailsViewModel.IsLocalQuestion = false;
                _detailsViewModel.QuestionGuid = infos.Guid;

                ShowDetailLayout(true);
                if (infos.Type == QuestionSourceType.Cloud)
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Cloud;
                    ShowLoadStateLayout(1, LoadState.Loading);
                    // The result arrives in GetCloudQuestionInfo_NotifyResult, and until then the
                    // detail pane shows its loading state.
                    PostNewGetCloudQuestionInfoCommand(infos.Id, false);
                }
                else
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Local;

                    var manager = _localQuestionListViewModel.QuestionManager();
                    if (manager != null)
                    {
                        var question = manager.Find(infos.Guid);
                        _detailsViewModel.SetQuestionInfo(question, true);
                        // A null result from Find is passed on: SetQuestionInfo receives it and
                        // LoadQuestionByBrowser returns without rendering.
                        LoadQuestionByBrowser(question, _loadedBrowser);

                        ShowLoadStateLayout(1, LoadState.Success);
                    }
                    else
                    {
                        ToastMessage("QuestionManager == null.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the detail pane can be left in whatever layout
                // state it had reached.
                LogHelper.WriteException(ex);
            }
        }

        private void QuestionIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Load actions other than Refresh and Increase are ignored.
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    QuestionIncrement_OnRefresh();
                    break;
                case LoadAction.Increase:
                    QuestionIncrement_OnIncrease();
                    break;
            }
        }

        private void QuestionIncrement_OnRefresh()
        {
            // Refresh hides the preview because the list is rebuilt, while Increase leaves it
            // open.
            ShowDetailLayout(false);
            if (_sourceType == QuestionSourceType.Local)
            {
                RefreshLoadQuestionList();
            }
            else
            {
                RefreshLoadCloudQuestionList();
            }
        }

        private void QuestionIncrement_OnIncrease()
        {
            if (_sourceType == QuestionSourceType.Local)
            {
                IncreaseLoadQuestionList();
            }
            else
            {
                IncreaseLoadCloudQuestionList();
            }
        }

        private void ToastMessage(String message)
        {
            // Every message in this control is shown with the same fixed duration of 2000.
            Toaster.Toast(message, null, duration: 2000);
        }

        /// <param name="isLocal">为TRUE, 获取本地试题资料. 为FALSE, 获取云端试题资料。</param>
        private void PostNewGetCloudQuestionInfoCommand(int questionId, bool isLocal)
        {
            // The isLocal flag travels in Tag to the result handler, which uses it to pick the
            // course manager whose question library receives the download.
            var cmd = new CommandOfGetCloudQuestionInfo
            {
                UriParam = questionId,
                Tag = isLocal
            };

            // A new command and a new handler subscription are created on each call.
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                // Tag is always a bool here, set by PostNewGetCloudQuestionInfoCommand.
                var isLocal = (bool)cmd.Tag;
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // The detail pane shows its failed layout, whose retry leads to
                    // QuestionInfoLoadingWaiting_OnTryLoad.
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                // Success is shown before the download starts, and the question content is
                // rendered later in DownloadCompleted.
                ShowLoadStateLayout(1, LoadState.Success);

                var questionDetailModel = (QuestionDetailModel)cmd.Model;
                var pv = isLocal
                    ? App.LocalDradarelCourseManager().QuestionLibrary()
                    : App.CacheDradarelCourseManager().QuestionLibrary();
                // These fields are overwritten from the command and its model, so
                // DownloadCompleted searches by the guid the server returned.
                _detailsViewModel.Id = (int)cmd.UriParam;
                _detailsViewModel.IsLocalQuestion = isLocal;
                _detailsViewModel.QuestionGuid = questionDetailModel.Guid;
                // A missing library hides the list with its failed state and stops before any
                // download task is created.
                if (pv == null)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }

                // The download URL joins the root question file URL with the model's FileName. The
                // stage, grade and subject ids are passed together with their display names.
                var task = App.DownloadTaskManager().CreateQuestionTask(pv);
                task.SetInfo(questionDetailModel.Guid, (int)questionDetailModel.Version,
                    PublicBusiness.RootUrlListModel.QuestionFileUrl + questionDetailModel.FileName,
                    questionDetailModel.Name,
                    ((int)questionDetailModel.InfoVersion),
                    questionDetailModel.SchoolStageId,
                    questionDetailModel.GradeId,
                    questionDetailModel.SubjectId,
                    PublicBusiness.GetStageName(questionDetailModel.SchoolStageId),
                    PublicBusiness.GetGradeName(questionDetailModel.GradeId),
                    PublicBusiness.GetSubjectName(questionDetailModel.SubjectId)
                    );

                // Sponsor = this routes DownloadCompleted back to this control.
                var request = new DownloadRequest() { Sponsor = this, Task = task };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void ShowQuestionListLayout(bool visible)
        {
            QuestionIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionistWaiting(bool visible, bool? loading = null)
        {
            // A null loading value changes only visibility and keeps the waiting control's current
            // state.
            if (loading.HasValue)
            {
                QuestionListWaiting.SetLayoutState(loading.Value);
            }
            QuestionListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetailLayout(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetailInfoLayout(bool visible)
        {
            DetailInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionDetailWaiting(bool visible, bool? loading)
        {
            if (loading.HasValue)
            {
                QuestionInfoLoadingWaiting.SetLayoutState(loading.Value);
            }
            QuestionInfoLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 根据加载状态更改界面。
        /// </summary>
        /// <param name="step">0: 试题列表。1: 试题资料。</param>
        /// <param name="state">加载状态</param>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            // Step 0 drives the list area, step 1 the detail area, and step 2 the whole control's
            // IsEnabled; any other step does nothing. For example, (1, Failed) hides
            // DetailInfoGrid and shows its waiting control with loading false.
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowQuestionListLayout(false);
                        ShowQuestionistWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowQuestionListLayout(false);
                        ShowQuestionistWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowQuestionListLayout(true);
                        ShowQuestionistWaiting(false);
                        break;
                }
            }
            else if (step == 1)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowDetailInfoLayout(false);
                        ShowQuestionDetailWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowDetailInfoLayout(false);
                        ShowQuestionDetailWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowDetailInfoLayout(true);
                        ShowQuestionDetailWaiting(false, null);
                        break;
                }
            }
            else if (step == 2)
            {
                // Only the Loading state disables the control; both Failed and Success enable it
                // again.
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
        /// Retry for the list waiting control, which repeats a first load for the active source.
        /// </summary>
        private void OnTryLoadQuestionList()
        {
            ShowDetailLayout(false);
            ShowLoadStateLayout(0, LoadState.Loading);
            if (_sourceType == QuestionSourceType.Local)
            {
                FirstLoadQuestionList();
            }
            else
            {
                FirstLoadCloudQuestionList();
            }
        }

        /// <summary>
        /// Rebuilds the local list from the start: it resets the viewer and view model, applies the
        /// keyword, and reads from index 0. A null page means failure, and a short page ends
        /// paging.
        /// </summary>
        private void FirstLoadQuestionList()
        {
            ShowDetailLayout(false);

            QuestionIncrementalViewer.Reset();
            _localQuestionListViewModel.Reset();
            _localQuestionListViewModel.Search(_keyword);
            var questions = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);
            if (questions == null)
            {
                ShowLoadStateLayout(0, LoadState.Failed);
                ToastMessage("本地试题加载失败,参数错误。");
                return;
            }

            ShowLoadStateLayout(0, LoadState.Success);
            // With a page size of 20, a result of 7 gives AllLoaded, while 20 gives Successed so
            // the viewer may ask to Increase.
            if (questions.Count == 0)
            {
                ToastMessage("暂无本地试题。");
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else if (questions.Count < _localQuestionListViewModel.OnePageSize)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }

        /// <summary>
        /// Unlike a first load, this does not call Search or Reset on the viewer and leaves the
        /// layout state alone.
        /// </summary>
        private void RefreshLoadQuestionList()
        {
            _localQuestionListViewModel.Reset();
            var questions = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);
            if (questions == null)
            {
                QuestionIncrementalViewer.Notify(LoadResult.Failed);
            }
            else if (questions.Count == 0 || questions.Count < _localQuestionListViewModel.OnePageSize)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }

        private void IncreaseLoadQuestionList()
        {
            // Continues from the view model's Index and uses the same rule as a first load: a
            // short or empty page means AllLoaded.
            var questions = _localQuestionListViewModel.Get(_localQuestionListViewModel.Index, _localQuestionListViewModel.OnePageSize);
            if (questions == null)
            {
                QuestionIncrementalViewer.Notify(LoadResult.Failed);
            }
            else if (questions.Count == 0 || questions.Count < _localQuestionListViewModel.OnePageSize)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }

        /// <summary>
        /// Cloud pages are 1-based. First load and refresh both request page 1, and the results
        /// arrive asynchronously in LoadCloudQuestionList_NotifyResult.
        /// </summary>
        private void FirstLoadCloudQuestionList()
        {
            QuestionIncrementalViewer.Reset();
            PostNewLoadCloudQuestionListCommand(HandleType.FirstLoad, 1, _cloudQuestionListViewModel.OnePageSize,
                _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        private void RefreshLoadCloudQuestionList()
        {
            PostNewLoadCloudQuestionListCommand(HandleType.Refresh, 1, _cloudQuestionListViewModel.OnePageSize,
                _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        private void IncreaseLoadCloudQuestionList()
        {
            // Asks for the page after the view model's PageIndex; for example, a PageIndex of 3
            // requests page 4.
            PostNewLoadCloudQuestionListCommand(HandleType.IncreaseLoad,
                _cloudQuestionListViewModel.PageIndex + 1, _cloudQuestionListViewModel.OnePageSize,
                _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// Every request includes the signed-in teacher's Id from user config, and the QuestionType
        /// enum is sent as its int value.
        /// </summary>
        private void PostNewLoadCloudQuestionListCommand(HandleType type, int pageIndex, int pageSize,
            string keyword, int stageId, int gradeId, int subjectId, QuestionType questionType)
        {
            var cmd = new CommandOfLoadCloudQuestionList
            {
                HandleType = type,
                DeliveryParam = new CloudQuestionListParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = App.UserConfigInfos().Id,
                    KeyWord = keyword,

                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    QuestionType = (int)questionType
                }
            };

            cmd.NotifyResult += LoadCloudQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void LoadCloudQuestionList_NotifyResult(Command cmd)
        {
            // The viewer is notified first with the raw result. The view model is then updated
            // according to the HandleType stored on the command.
            QuestionIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the failed list layout with retry; a failed
                // refresh or increase only shows a toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Model is a PagedList, and only its Items are used.
                var modelList = ((PagedList<CloudQuestionListItemModel>)cmd.Model).Items;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0, LoadState.Success);
                        _cloudQuestionListViewModel.Reset();
                        // An empty first page leaves the view model reset and returns without
                        // calling Add.
                        if (modelList == null || modelList.Count == 0)
                        {
                            ToastMessage("暂无课件列表.");
                            return;
                        }

                        _cloudQuestionListViewModel.Add(modelList);
                        break;
                    case HandleType.Refresh:
                        _cloudQuestionListViewModel.Reset();
                        _cloudQuestionListViewModel.Add(modelList);
                        break;
                    case HandleType.IncreaseLoad:
                        _cloudQuestionListViewModel.Add(modelList);
                        break;
                }
            }
        }

        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // The filter dialog opens with the current filter. The keyword is kept, and the list
            // reloads only when the dialog reports Suc.
            var query = QuestionQueryWindow.Show(Application.Current.MainWindow, _query.StageId, _query.GradeId,
                _query.SubjectId, _query.Type, true);

            if (query.Suc)
            {
                _query = query;
                ShowLoadStateLayout(0, LoadState.Loading);
                FirstLoadCloudQuestionList();
            }
        }

        private void QuestionInfoLoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            // Reuses the Id and IsLocalQuestion stored in the detail model by the last request.
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id, _detailsViewModel.IsLocalQuestion);
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            // Only Enter triggers a search. The trimmed text becomes the keyword for whichever
            // source is active.
            _keyword = KeywordTextBox.Text.Trim();
            
            ShowLoadStateLayout(0, LoadState.Loading);

            if (_sourceType == QuestionSourceType.Local)
            {
                FirstLoadQuestionList();
            }
            else
            {
                FirstLoadCloudQuestionList();
            }
        }

        #region event

        public event AppendLibraryQuestionEventHandle AppendLibraryQuestion;

        protected virtual int OnAppendLibraryQuestion(IList<QuestionAppendInfo> list)
        {
            var handler = AppendLibraryQuestion;
            // With no subscriber the result is 0, which AppendQuestion treats as full success and
            // so raises Complete.
            if (handler != null) return handler(list);
            return 0;
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // The delegate is copied to a local before the null check so that the check and the
            // call use the same handler.
            var handle = Complete;
            if (handle != null) handle();
        }

        #endregion

        private void QuestionIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // Previewing follows clicks, not selection, so in multi-select mode the pane shows the
            // last clicked item.
            var info = sender.Content as QuestionItemInfo;
            if (info == null) return;

            ShowQuestionInfo(info);
        }

        private void QuestionIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // OK is enabled only while at least one item is selected.
            OkButton.IsEnabled = QuestionIncrementalViewer.IncreaseListBox.SelectedItems.Count > 0;
        }

        #region 浏览器加载

        /// <summary>
        /// Set once the first Config call has finished setup.
        /// </summary>
        private bool _inited;
        private bool _isActivity;
        private QuestionQuery _query;
        private string _keyword;
        /// <summary>
        /// The last question asked to render. It is kept so Start can show it once the page has
        /// loaded.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // The question is stored before the readiness check, so a request made too early is
            // rendered later by Start.
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser)
            {
                return;
            }

            if (dradarelQuestion == null)
            {
                return;
            }

            var isShow = dradarelQuestion.IsShowCorrectAnswer();
            // Answers are shown only when the question allows it and the control is not in
            // activity mode.
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, isShow && (!_isActivity));
            var question = dradarelQuestion.GetRenderJson();

            ChromiumBrowserFunc.LoadQuestions(Chromium, question, "");
        }

        private void Chromium_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            //教师切换班级的时候优先操作的是QuestionListControl.xaml.cs
            //上一次加载未完成的问题因为这里调用了LoadQuestionByBrowser()导致不能显示。
            //改用Dispatcher.BeginInvoke()方法可以解决。
            Application.Current.Dispatcher.BeginInvoke(new Action(Start), new object[0]);
        }

        /// <summary>
        /// Stays false until Start has run, and gates rendering and the browser address setup.
        /// </summary>
        private bool _loadedBrowser;
        void Start()
        {
            // Puts the page into activity or watch mode before rendering, then replays the pending
            // question with an explicit true because the flag is set only afterwards.
            if (_isActivity)
            {
                ChromiumBrowserFunc.ShowQuestionTeacherActivityAddQuestion(Chromium);
            }
            else
            {
                ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);
            }
            LoadQuestionByBrowser(_dradarelQuestion, true);
            _loadedBrowser = true;
        }

        #endregion 浏览器加载
    }
}
