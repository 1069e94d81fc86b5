/*
 * A WPF user control that lets a teacher pick questions from a local library or a cloud library,
 * preview one in an embedded Chromium browser, and pass the chosen ones to whoever handles
 * AppendLibraryQuestion. Config builds the local list view model on its first call, so it has to
 * run before anything reads that model. ChangeQuestionList swaps the list's DataContext between
 * the local and cloud view models and loads the first page again. Local pages are read
 * synchronously from the view model, while cloud pages and question details come from business
 * commands whose NotifyResult callbacks update the list and the load-state indicators. A cloud
 * question preview runs as a chain: detail command, then download task, then rendering in the
 * browser, and the question is held until the browser page has finished loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Log;
using VeldaRel.ViewModel.Question;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    /// <summary>
    ///     QuestionLibraryAddQuestionControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionLibraryAddQuestionControl
    {
        #region Fields

        private readonly CloudQuestionListViewModel _cloudQuestionListViewModel = new CloudQuestionListViewModel();
        private readonly QuestionDetailViewModel _detailsViewModel = new QuestionDetailViewModel();
        /// <summary>
        /// Each tick posts the detail request again for the question currently held by
        /// _detailsViewModel, using its Id and IsLocalQuestion.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        /// <summary>
        /// Null until Config runs for the first time; Dispose sets it back to null.
        /// </summary>
        private LocalQuestionListViewModel _localQuestionListViewModel;

        /// <summary>
        /// The stage, grade, subject and type filters here are only sent with cloud list requests;
        /// a local search uses only _keyword.
        /// </summary>
        private QuestionQuery _query = new QuestionQuery();

        /// <summary>
        /// Decides whether refresh, incremental load, retry and search go to the local loaders or
        /// the cloud loaders.
        /// </summary>
        private QuestionSourceType _sourceType;
        /// <summary>
        /// Guards the one-time setup in Config (browser address, local view model, DataContexts).
        /// </summary>
        private bool _inited;
        /// <summary>
        /// In activity mode the list allows only a single selection, the source switcher is hidden
        /// and answers are never shown in the preview.
        /// </summary>
        private bool _isActivity;
        private string _keyword;
        /// <summary>
        /// The last question passed to LoadQuestionByBrowser, kept so Chromium_FrameLoadEnd can
        /// render it once the page is ready.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Set to true only in Chromium_FrameLoadEnd; until then LoadQuestionByBrowser only stores
        /// the question and does not render it.
        /// </summary>
        private bool _loadedBrowser;
        #endregion

        public QuestionLibraryAddQuestionControl()
        {
            InitializeComponent();

            _delayTimer.TimerTick += _delayTimer_TimerTick;
            ShowDetailLayout(false);
        }


        /// <summary>
        /// Runs when a detail download finishes. The lookup uses _detailsViewModel.QuestionGuid,
        /// which GetCloudQuestionInfo_NotifyResult set before starting the download. If the
        /// question is not found, the method returns with no message and leaves the detail pane as
        /// it was.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(Bridger.Download.DradarelDownloadTask task, bool suc, string errorDescription)
        {
            IsHitTestVisible = true;

            if (!suc)
            {
                ToastMessage("测验题下载失败。\r\n" + errorDescription);
                return;
            }

            var questionTask = new Bridger.Download.DradarelQuestionDownloadTask(task.Ptr(), true);
            var qsMgr = questionTask.QuestionManager();
            var dradarelQuestion = qsMgr?.Find(_detailsViewModel.QuestionGuid);
            if (dradarelQuestion == null) return;

            _detailsViewModel.SetQuestionInfo(dradarelQuestion, true);   //设置UI呈现的数据实体
            LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);
        }


        /// <summary>
        /// Unhooks SequenceChanged before disposing the view model so it cannot call back into this
        /// control. The null check lets Dispose run even if Config never ran.
        /// </summary>
        public void Dispose()
        {
            if (_localQuestionListViewModel != null)
            {
                _localQuestionListViewModel.SequenceChanged -= _localQuestionListViewModel_SequenceChanged;
                _localQuestionListViewModel.Dispose();
                _localQuestionListViewModel = null;
            }

            Chromium.Dispose();
        }


        /// <summary>
        /// When the order of the local library changes, the first page is reloaded with the current
        /// keyword. This drops any extra pages that were loaded and closes the detail pane.
        /// </summary>
        private void _localQuestionListViewModel_SequenceChanged()
        {
            FirstLoadQuestionList();
        }


        #region AppendQuestion

        /// <summary>
        /// Maps the subscriber's result code to a message: -1 means nothing was added, 1 means some
        /// failed, 2 means duplicates. 0 means success, and it is also what comes back when there
        /// is no subscriber. Complete is raised only for 0 or 1, so on total failure or duplicates
        /// the control stays open and the selection can be changed. Any other code gives no message
        /// and no completion.
        /// </summary>
        private void AppendQuestion(IList<QuestionAppendInfo> list)
        {
            var suc = OnAppendLibraryQuestion(list);
            string message = "";
            switch (suc)
            {
                case -1:
                    message = "添加试题失败。";
                    break;
                case 1:
                    message = "部分试题添加失败，请检查。";
                    break;
                case 2:
                    message = "不能添加重复的试题。";
                    break;
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                ToastMessage(message);
            }

            if (suc == 0 || suc == 1)
            {
                OnComplete();
            }
        }

        #endregion


        #region 文件下载

        /// <summary>
        /// Returns true after every post.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id, _detailsViewModel.IsLocalQuestion);
            return true;
        }

        #endregion


        #region UI Action

        /// <summary>
        /// In activity mode the list is in single-selection mode, so only SelectedItem is read.
        /// Otherwise every selected item is appended. Both branches fix Version at 1 and take
        /// CreateDate from PublishTime.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (_isActivity)
            {
                //发起测验是添加单题
                var vm = QuestionIncrementalViewer.IncreaseListBox.SelectedItem as QuestionItemInfo;
                if (vm == null) return;

                var lst = new List<QuestionAppendInfo>
                {
                    new QuestionAppendInfo
                    {
                        Guid = vm.Guid,
                        Id = vm.Id,
                        Version = 1,
                        CreateDate = vm.PublishTime,
                        Name = vm.Name
                    }
                };
                AppendQuestion(lst);
            }
            else
            {
                //从题库添加题目是添加多题
                var lst = QuestionIncrementalViewer.IncreaseListBox.SelectedItems;
                if (lst == null || lst.Count == 0) return;

                // Each selected object is mapped, in SelectedItems order, to an append record with
                // the same fields as the single-question branch.
                var appendList = lst.Cast<object>().Select(item => item as QuestionItemInfo).Select(info => new QuestionAppendInfo
                {
                    Guid = info.Guid,
                    Id = info.Id,
                    Version = 1,
                    CreateDate = info.PublishTime,
                    Name = info.Name
                }).ToList();

                AppendQuestion(appendList);
            }
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }

        /// <summary>
        /// Clears the keyword in both the field and the text box, resets the filters, and styles
        /// the query button by whether the filters now equal their defaults.
        /// </summary>
        public void ResetQuery()
        {
            _keyword = string.Empty;
            KeywordTextBox.Text = string.Empty;

            _query.Reset();
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());
        }

        #endregion


        /// <summary>
        /// Clicking the tab that is already active does nothing, so the list is not reloaded.
        /// </summary>
        private void OnSelectLocalQuestion(object sender, RoutedEventArgs e)
        {
            if (_sourceType == QuestionSourceType.Local) return;

            _sourceType = QuestionSourceType.Local;
            ChangeQuestionList(false);
        }


        private void OnSelectCloudQuestion(object sender, RoutedEventArgs e)
        {
            if (_sourceType == QuestionSourceType.Cloud) return;

            _sourceType = QuestionSourceType.Cloud;
            ChangeQuestionList(true);
        }


        /// <summary>
        /// The query is reset first so a keyword or filter from the other source does not carry
        /// over. The query button is shown only for the cloud list because the filters only affect
        /// cloud requests; Hidden, unlike Collapsed, keeps its layout space for the local list.
        /// </summary>
        private void ChangeQuestionList(bool isCloud)
        {
            ResetQuery();

            QuestionIncrementalViewer.Reset();
            ShowDetailLayout(false);

            if (isCloud)
            {
                QueryButton.Visibility = Visibility.Visible;
                QuestionIncrementalViewer.DataContext = _cloudQuestionListViewModel;
                FirstLoadCloudQuestionList();
            }
            else
            {
                QueryButton.Visibility = Visibility.Hidden;
                QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;
                FirstLoadQuestionList();
            }
        }


        /// <summary>
        /// Called each time the control is opened, and it always starts on the local source. The
        /// switcher is hidden for guests and in activity mode. The _inited block must come before
        /// ChangeQuestionList(false), because that call reads _localQuestionListViewModel. The
        /// browser address is set only if no frame has finished loading yet.
        /// </summary>
        public void Config(DradarelClientType userType, bool isActivity = false)
        {
            ((App)Application.Current).DoResetScrollViewerPos();///滚动条置顶

            _isActivity = isActivity;

            LocalQuestionButton.IsChecked = true;

            QuestionIncrementalViewer.Reset();

            OkButton.Content = isActivity ? "发起测验" : "确定";
            ShowDetailLayout(false);
            SwitchQuestionStackPanel.Visibility = userType == DradarelClientType.Guest | isActivity ? Visibility.Collapsed : Visibility.Visible;
            ResetQuery();

            QuestionIncrementalViewer.IncreaseListBox.SelectionMode = isActivity ? SelectionMode.Single : SelectionMode.Extended;

            _sourceType = QuestionSourceType.Local;

            if (!_inited)
            {
                if (!_loadedBrowser)
                {
                    Chromium.Address = SitePathConst.QuestionHtml;
                }
                
                _localQuestionListViewModel = new LocalQuestionListViewModel(userType, App.LocalDradarelCourseManager().QuestionLibrary());
                _localQuestionListViewModel.SequenceChanged += _localQuestionListViewModel_SequenceChanged;

                DetailGrid.DataContext = _detailsViewModel;
                QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;

                _inited = true;
            }

            // Hides the list and shows the waiting indicator in its loading state until the first
            // local page reports back.
            ShowLoadStateLayout(0, LoadState.Loading);
            ChangeQuestionList(false);
        }


        /// <summary>
        /// Opens the detail pane for a clicked item. A cloud item goes through the detail command
        /// with isLocal false, so its download lands in the cache library. A local item is looked
        /// up by Guid in the local view model's manager and rendered at once. Exceptions are logged
        /// and not rethrown.
        /// </summary>
        private void ShowQuestionInfo(QuestionItemInfo infos)
        {
            try
            {
                if (infos == null) return;

                _detailsViewModel.Reset();
                _detailsViewModel.Id = infos.Id;
                _detailsViewModel.IsLocalQuestion = false;
                _detailsViewModel.QuestionGuid = infos.Guid;
                

                ShowDetailLayout(true);

                if (infos.Type == QuestionSourceType.Cloud)
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Cloud;
                    ShowLoadStateLayout(1, LoadState.Loading);
                    PostNewGetCloudQuestionInfoCommand(infos.Id, false);
                }
                else
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Local;
                    
                    var qsManager = _localQuestionListViewModel.QuestionManager();
                    if (qsManager != null)
                    {
                        var question = qsManager.Find(infos.Guid);
                        _detailsViewModel.SetQuestionInfo(question, true);   //设置UI呈现的数据实体
                        LoadQuestionByBrowser(question, _loadedBrowser);
                        ShowLoadStateLayout(1, LoadState.Complete);
                    }
                    else
                    {
                        ToastMessage("QuestionManager == null.");
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }


        /// <summary>
        /// Load actions other than Refresh and Increase are ignored.
        /// </summary>
        private void QuestionIncrementalViewer_OnLoadActionHandle(Component.IncrementalViewer.LoadAction loadaction)
        {
            switch (loadaction)
            {
                case Component.IncrementalViewer.LoadAction.Refresh:
                    QuestionIncrement_OnRefresh();
                    break;
                case Component.IncrementalViewer.LoadAction.Increase:
                    QuestionIncrement_OnIncrease();
                    break;
            }
        }


        /// <summary>
        /// The detail pane is closed on refresh because the selected item may no longer be in the
        /// reloaded list.
        /// </summary>
        private void QuestionIncrement_OnRefresh()
        {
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


        /// <summary>
        /// All messages appear centred on the screen with a display time of 2000.
        /// </summary>
        private void ToastMessage(string message)
        {
            Toaster.Toast(message, null, false, 0d, 0d, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        #region GetCloudQuestionInfoCommand

        /// <summary>
        /// A new command is created each time. Tag carries the isLocal flag through to the
        /// callback, which decides the target library from it.
        /// </summary>
        private void PostNewGetCloudQuestionInfoCommand(int questionId, bool isLocal)
        {
            var cmd = new CommandOfGetCloudQuestionInfo { UriParam = questionId, Tag = isLocal };
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }


        /// <summary>
        /// On failure the detail indicator switches to Repeat, and
        /// QuestionInfoLoadingWaiting_OnTryLoad re-posts with the stored Id and flag. Id, flag and
        /// Guid are written to the detail view model before the download starts, because the
        /// download completion looks the question up by that Guid. The target library is the local
        /// library when isLocal is true and the cache library otherwise.
        /// </summary>
        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                bool isLocal = (bool)cmd.Tag;
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                ShowLoadStateLayout(1, LoadState.Complete);

                var info = (QuestionDetailModel)cmd.Model;
                var qsManager = isLocal ? App.LocalDradarelCourseManager().QuestionLibrary() : App.CacheDradarelCourseManager().QuestionLibrary();

                _detailsViewModel.Id = (int)cmd.UriParam;
                _detailsViewModel.IsLocalQuestion = isLocal;
                _detailsViewModel.QuestionGuid = info.Guid;

                if (qsManager == null)
                {
                    // This failure is shown on the list indicator (step 0), not on the detail
                    // indicator.
                    ShowLoadStateLayout(0, LoadState.Repeat);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }

                var qsTaskInfo = new Bridger.Download.QuestionTaskInfo(info);
                var downloadTask = new Bridger.Download.FcQuestionDownloadTask(qsTaskInfo, qsManager, Bridger.Download.DradarelDownloader.Instance());
                downloadTask.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                downloadTask.Start();
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        #endregion

        private void ShowQuestionListLayout(bool visible)
        {
            QuestionIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetailLayout(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetailInfoLayout(bool visible)
        {
            DetailInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// Step 0 controls the list, step 1 the detail info, and step 2 enables or disables the
        /// whole control. For steps 0 and 1 the content is visible only when the state is Complete.
        /// For example, step 1 with Loading hides DetailInfoGrid and sets its waiting indicator to
        /// Loading. Any other step value does nothing.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
                ShowQuestionListLayout(state == LoadState.Complete);
                QuestionListWaiting.State = state;
            }
            else if (step == 1)
            {
                ShowDetailInfoLayout(state == LoadState.Complete);
                QuestionInfoLoadingWaiting.State = state;
            }
            else if (step == 2)
            {
                IsEnabled = state != LoadState.Loading;
            }
        }


        /// <summary>
        /// Retry for the list: it shows the loading state again, then repeats the first load for
        /// the active source.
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
        /// Reads the first page from index 0 after applying the keyword. A null result means the
        /// read failed, and the list shows Repeat. An empty page reports AllLoaded with a message.
        /// A short page also reports AllLoaded. Only a full page reports Successed, which lets the
        /// viewer ask for more. For example, with a page size of 20, a page of 20 gives Successed
        /// and a page of 7 gives AllLoaded.
        /// </summary>
        private void FirstLoadQuestionList()
        {
            ShowDetailLayout(false);
            QuestionIncrementalViewer.Reset();

            _localQuestionListViewModel.Reset();
            _localQuestionListViewModel.Search(_keyword);
            var list = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);
            if (list == null)
            {
                ShowLoadStateLayout(0, LoadState.Repeat);
                ToastMessage("本地试题加载失败,参数错误。");
                return;
            }

            ShowLoadStateLayout(0, LoadState.Complete);

            if (list.Count == 0)
            {
                ToastMessage("暂无本地试题。");
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
                return;
            }

            if (list.Count < _localQuestionListViewModel.OnePageSize)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
                return;
            }

            QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }


        /// <summary>
        /// Unlike the first load, this does not call Search or reset the viewer, and a failure goes
        /// to the viewer as Failed instead of changing the list's load state. The same page-size
        /// rule decides between AllLoaded and Successed.
        /// </summary>
        private void RefreshLoadQuestionList()
        {
            _localQuestionListViewModel.Reset();
            var list = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);
            if (list == null)
            {
                QuestionIncrementalViewer.Notify(LoadResult.Failed);
                return;
            }

            if (list.Count == 0 || list.Count < _localQuestionListViewModel.OnePageSize)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
                return;
            }

            QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }


        /// <summary>
        /// Starts reading at the view model's own Index, so the view model tracks how far it has
        /// read. It uses the same result rule as a refresh.
        /// </summary>
        private void IncreaseLoadQuestionList()
        {
            var list = _localQuestionListViewModel.Get(_localQuestionListViewModel.Index, _localQuestionListViewModel.OnePageSize);
            if (list == null)
            {
                QuestionIncrementalViewer.Notify(LoadResult.Failed);
                return;
            }

            if (list.Count == 0 || list.Count < _localQuestionListViewModel.OnePageSize)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
                return;
            }

            QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }

        #region FirstLoadCloudQuestionList

        /// <summary>
        /// Cloud pages start at 1. The reply is handled as a first load, which resets the cloud
        /// view model.
        /// </summary>
        private void FirstLoadCloudQuestionList()
        {
            QuestionIncrementalViewer.Reset();

            PostNewLoadCloudQuestionListCommand(HandleType.FirstLoad, 1, _cloudQuestionListViewModel.OnePageSize, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        #endregion


        #region RefreshLoadCloudQuestionList

        private void RefreshLoadCloudQuestionList()
        {
            PostNewLoadCloudQuestionListCommand(HandleType.Refresh, 1, _cloudQuestionListViewModel.OnePageSize, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        #endregion


        #region IncreaseLoadCloudQuestionList

        /// <summary>
        /// Requests the page after the one last loaded; for example, a PageIndex of 3 requests page
        /// 4.
        /// </summary>
        private void IncreaseLoadCloudQuestionList()
        {
            PostNewLoadCloudQuestionListCommand(HandleType.IncreaseLoad, _cloudQuestionListViewModel.PageIndex + 1, _cloudQuestionListViewModel.OnePageSize, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        #endregion

        /// <summary>
        /// Sends the current user's Id from the user config as TeacherId, and sends the question
        /// type enum as its integer value.
        /// </summary>
        private void PostNewLoadCloudQuestionListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int stageId, int gradeId, int subjectId, QuestionType questionType)
        {
            var cmd = new CommandOfLoadCloudQuestionList
            {
                HandleType = type,
                DeliveryParam = new CloudQuestionListParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = VeldaRel.Common.Config.UserConfigInfos.Instance().Id,
                    KeyWord = keyword,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    QuestionType = (int) questionType
                }
            };
            cmd.NotifyResult += LoadCloudQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }


        /// <summary>
        /// The viewer is told the raw result first so its own paging state stays in step. Only a
        /// failed first load turns the list indicator to Repeat; a failed refresh or incremental
        /// load is reported only through the viewer and a message. A first load clears the old
        /// items even when the reply is empty. A refresh replaces the items, and an incremental
        /// load appends them.
        /// </summary>
        private void LoadCloudQuestionList_NotifyResult(Command cmd)
        {
            QuestionIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var list = ((PagedList<CloudQuestionListItemModel>)cmd.Model).Items;

            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(0, LoadState.Complete);
                    _cloudQuestionListViewModel.Reset();
                    if (list == null || list.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        return;
                    }
                    _cloudQuestionListViewModel.Add(list);
                    break;
                case HandleType.Refresh:
                    _cloudQuestionListViewModel.Reset();
                    _cloudQuestionListViewModel.Add(list);
                    break;
                case HandleType.IncreaseLoad:
                    _cloudQuestionListViewModel.Add(list);
                    break;
            }
        }


        /// <summary>
        /// Opens the filter window pre-filled with the current filters. If it succeeds, the filters
        /// are replaced and the text box is reset to the last submitted keyword, which drops any
        /// text typed but not searched. The first cloud page is then reloaded.
        /// </summary>
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            var query = Views.Common.Query.QuestionQueryWindow.Show(
                Application.Current.MainWindow,
                _query.StageId,
                _query.GradeId,
                _query.SubjectId,
                _query.Type,
                true);
            if (query.Suc)
            {
                _query = query;
                KeywordTextBox.Text = _keyword;
                ShowLoadStateLayout(0, LoadState.Loading);
                SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());
                FirstLoadCloudQuestionList();
            }
        }


        /// <summary>
        /// Retries the detail request with the Id and flag kept from the last attempt.
        /// </summary>
        private void QuestionInfoLoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id, _detailsViewModel.IsLocalQuestion);
        }


        private void KeyBox_OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                ToSearch();
            }
        }

        /// <summary>
        /// The keyword is trimmed and stored, then the first page of the active source is reloaded
        /// with it.
        /// </summary>
        private void ToSearch()
        {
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

        #region Events

        public event AppendLibraryQuestionEventHandle AppendLibraryQuestion;

        /// <summary>
        /// Returns 0 when no handler is attached, which AppendQuestion treats as success.
        /// </summary>
        protected virtual int OnAppendLibraryQuestion(IList<QuestionAppendInfo> list)
        {
            return AppendLibraryQuestion?.Invoke(list) ?? 0;
        }


        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }


        /// <summary>
        /// Clicks on items whose content is not a QuestionItemInfo are ignored.
        /// </summary>
        private void QuestionIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            var item = sender.Content as QuestionItemInfo;
            if (item == null) return;

            ShowQuestionInfo(item);
        }


        /// <summary>
        /// OK stays disabled until at least one item is selected.
        /// </summary>
        private void QuestionIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OkButton.IsEnabled = QuestionIncrementalViewer.IncreaseListBox.SelectedItems.Count > 0;
        }


        /// <summary>
        /// The question is stored before the readiness check so that the latest one is what gets
        /// rendered once the page loads. Answers are shown only when the question allows it and the
        /// control is not in activity mode. The render JSON is then loaded with an empty second
        /// argument.
        /// </summary>
        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            _dradarelQuestion = dradarelQuestion;

            if (!loadedBrowser) return;
            if (dradarelQuestion == null)
            {
                return;
            }
            
            var isShowAnswer = dradarelQuestion.IsShowCorrectAnswer();

            Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, isShowAnswer && !_isActivity);
            var questionsJson = dradarelQuestion.GetRenderJson();
            Component.QuestionHtml.ChromiumBrowserFunc.LoadQuestions(Chromium, questionsJson, "");
        }
        #endregion

        /// <summary>
        /// CefSharp raises this event outside the WPF thread, so the work is moved onto the
        /// dispatcher. The display mode matching activity or watch is applied, then any stored
        /// question is rendered. Only after that is _loadedBrowser set, so later calls render at
        /// once. This runs again on every frame load.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_isActivity)
                {
                    Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionTeacherActivityAddQuestion(Chromium);
                }
                else
                {
                    Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);
                }

                LoadQuestionByBrowser(_dradarelQuestion, true);
                _loadedBrowser = true;
            }));
        }
    }
}
