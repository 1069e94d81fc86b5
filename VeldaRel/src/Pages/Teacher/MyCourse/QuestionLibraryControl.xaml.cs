/*
 * Shows a question library that switches between local questions and cloud questions, with a
 * detail pane rendered in an embedded Chromium browser. Choosing a source rebinds the edit bar and
 * the incremental list viewer to that source's view model and loads its first page. Local
 * questions are paged and looked up synchronously by Guid. Cloud lists, details and deletes run as
 * asynchronous commands whose NotifyResult handlers update the UI. A cloud detail goes from an
 * info request to a download task, and this control is that task's sponsor, so DownloadCompleted
 * renders it. Config must run first: it creates the local view model and the query that the load
 * methods read.
 */
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Async;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Query;
using VeldaRel.Pages.Teacher.MyCourse.Common;
using VeldaRel.QuestionHtml;
using VeldaRel.Util.Paged;
using VeldaRel.Waiting;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace VeldaRel.Pages.Teacher.MyCourse
{
    /// <summary>
    /// 试题库界面
    /// </summary>
    public partial class QuestionLibraryControl : IDownloadTaskSponsor
    {
        #region 变量 

        /// <summary>
        /// Created on the first Config call and set back to null by Dispose. The local load, delete
        /// and edit paths use it without a null check, so they need Config to have run.
        /// </summary>
        private LocalQuestionListViewModel _localQuestionListViewModel;
        /// <summary>
        /// Filled only by LoadCloudQuestionList_NotifyResult: reset on a first load or refresh,
        /// appended to on an incremental load.
        /// </summary>
        private readonly CloudQuestionListViewModel _cloudQuestionListViewModel = new CloudQuestionListViewModel();
        /// <summary>
        /// Holds the Id and Guid of the item selected most recently. Later asynchronous callbacks
        /// (DownloadCompleted, the retry handler, the timer tick) read these fields, so they always
        /// act on whatever is selected at the time they run.
        /// </summary>
        private readonly QuestionDetailViewModel _detailsViewModel = new QuestionDetailViewModel();
        private DradarelClientType _userType = DradarelClientType.Guest;
        /// <summary>
        /// Holds the enum's default until Config sets Local. The source-select handlers compare
        /// against it to skip a reload when the same source is chosen again.
        /// </summary>
        private QuestionSourceType _sourceType;
        /// <summary>
        /// Guards the one-time setup in Config, so later Config calls reuse the same view models
        /// and bindings.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Not null only while the add-question view is in the view container.
        /// </summary>
        private AddQuestionControl _addQuestionControl;
        /// <summary>
        /// The tick handler re-posts the cloud detail request for the Id currently held by the
        /// detail view model.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// The last question passed to LoadQuestionByBrowser, even when it could not be rendered
        /// yet. FrameLoadEnd and metadata edits render it again from here.
        /// </summary>
        private DradarelQuestion _dradarelQuestion = null;
        /// <summary>
        /// Null until ResetQuery runs. The cloud load methods read its filter fields, so every
        /// cloud load depends on Config or ChangeQuestionList having reset it first.
        /// </summary>
        private QuestionQuery _query = null;
        private string _keyword = null;
        /// <summary>
        /// Stays false until the browser's first FrameLoadEnd. While it is false, rendering and
        /// clearing calls into the browser are skipped.
        /// </summary>
        bool _loadedBrowser = false;

        #endregion

        #region 构造

        public QuestionLibraryControl()
        {
            InitializeComponent();
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            // The detail pane starts hidden because nothing is selected yet.
            ShowDetailLayout(false);
        }

        /// <summary>
        /// Unsubscribes before disposing so the view model can no longer call back into this
        /// control, then disposes the browser. List operations on the local source after this would
        /// meet a null view model.
        /// </summary>
        public void Dispose()
        {
            if (null != _localQuestionListViewModel)
            {
                _localQuestionListViewModel.SequenceChanged -= _localQuestionListViewModel_SequenceChanged;
                _localQuestionListViewModel.Dispose();
                _localQuestionListViewModel = null;
            }
            this.Chromium.Dispose();
        }

        private void _localQuestionListViewModel_SequenceChanged()
        {
            // Any reorder reported by the local view model reloads the first page and hides the
            // detail pane, because the old selection may no longer match.
            FirstLoadQuestionList(true);
        }

        #endregion

        #region 下载试题任务 IDownloadTaskSponsor

        /// <summary>
        /// Overwrite returns 0 and progress is ignored. Only completion drives this control.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task) { return 0; }
        public void DownloadProgress(DradarelDownloadTask task, float progress) { }
        /// <summary>
        /// A failure only shows a toast. On success, and only for question tasks, the question is
        /// looked up by the Guid currently held in the detail view model, not by anything in the
        /// task. If the user has since selected a different question, or it is not in the task's
        /// manager, the method returns without changing the UI.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage("试题下载失败。\r\n" + errorDescription);
                return;
            }
            DradarelDownloadTaskType type = task.TaskType();
            switch (type)
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    {
                        // Wraps the same native task pointer in the question-specific task type to
                        // reach its question manager.
                        DradarelQuestionDownloadTask questionTask = new DradarelQuestionDownloadTask(task.Ptr());
                        DradarelQuestionManager questionManager = questionTask.QuestionManager();
                        // A null manager makes this null, which leads to the silent return below.
                        DradarelQuestion dradarelQuestion = questionManager?.Find(_detailsViewModel.QuestionGuid);
                        if (null == dradarelQuestion)
                            return;
                        _detailsViewModel.SetQuestionInfo(dradarelQuestion);
                        ShowLoadStateLayout(1, LoadState.Success);
                        // If the browser has not finished loading, this only stores the question
                        // so FrameLoadEnd can render it later.
                        LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);
                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Repeats the cloud detail request for the currently held Id.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id);
            return true;
        }

        /// <summary>
        /// 设置课程资源可用性
        /// </summary>
        private void SetCourseSourceType(DradarelClientType userType)
        {
            // Switching user type clears the list and hides details. Guests also lose the panel
            // that switches between sources.
            _userType = userType;
            QuestionIncrementalViewer.Reset();
            ShowDetailLayout(false);

            if (_userType == DradarelClientType.Guest)
            {
                SwitchCourseStackPanel.Visibility = Visibility.Collapsed;
            }

            else
            {
                SwitchCourseStackPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 转到课程
        /// </summary>
        private void OnGotoCourse(object sender, RoutedEventArgs e)
        {
            // Clears the edit bar's state before the course view is requested, so the toolbar does
            // not stay in editing mode.
            QuestionNewEditBar.Reset();
            OnGotoCourseView();
        }

        public event GotoCourseViewEventHandle GotoCourseView;
        protected virtual void OnGotoCourseView()
        {
            GotoCourseView?.Invoke();
        }

        public void ResetQuery()
        {
            // Clears both the field and the text box so the next load and the visible text agree.
            // The new QuestionQuery also brings the cloud filters back to their defaults.
            _keyword = string.Empty;
            KeywordTextBox.Text = string.Empty;
            _query = new QuestionQuery();
        }

        #region 切换来源

        /// <summary>
        /// 选择本地试题
        /// </summary>
        private void OnSelectLocalQuestion(object sender, RoutedEventArgs e)
        {
            // Choosing the source already shown does nothing, which avoids a needless reload.
            if (_sourceType == QuestionSourceType.Local) return;
            _sourceType = QuestionSourceType.Local;
            ChangeQuestionList(false);
        }

        /// <summary>
        /// 选择资源云试题
        /// </summary>
        private void OnSelectCloudQuestion(object sender, RoutedEventArgs e)
        {
            if (_sourceType == QuestionSourceType.Cloud) return;
            _sourceType = QuestionSourceType.Cloud;
            ChangeQuestionList(true);
        }

        /// <summary>
        /// 切换列表
        /// </summary>
        private void ChangeQuestionList(bool isCloud)
        {
            // Query, edit bar, list and detail are reset before rebinding. This keeps the old
            // source's keyword, selection and toolbar state from carrying into the new one.
            ResetQuery();
            QuestionNewEditBar.Reset();
            QuestionIncrementalViewer.Reset();
            ShowDetailLayout(false);
            if (isCloud)
            {
                // Cloud lists have no New button; only the local source can create questions here.
                // The Query filter button is cloud-only.
                QuestionNewEditBar.NewButtonVisibility = Visibility.Collapsed;
                QueryButton.Visibility = Visibility.Visible;
                QuestionNewEditBar.DataContext = _cloudQuestionListViewModel;
                QuestionIncrementalViewer.DataContext = _cloudQuestionListViewModel;
                FirstLoadCloudQuestionList();
            }
            else
            {
                QuestionNewEditBar.NewButtonVisibility = Visibility.Visible;
                QueryButton.Visibility = Visibility.Collapsed;
                QuestionNewEditBar.DataContext = _localQuestionListViewModel;
                QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;
                FirstLoadQuestionList();
            }
        }

        #endregion

        #region 启动

        /// <summary>
        /// 启动界面
        /// </summary>
        public void Config(DradarelClientType userType)
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            LocalQuestionButton.IsChecked = true;
            SetCourseSourceType(userType);
            
            // Must come before ChangeQuestionList below, because a cloud load would read _query,
            // which is null before the first reset.
            ResetQuery();
            // The source is forced to Local so the ChangeQuestionList(false) call below always
            // starts on the local first page, whatever source was shown before.
            _sourceType = QuestionSourceType.Local;
            _dradarelQuestion = null;
            // Everything in the else branch runs once per control instance.
            if (_inited)
            {

            }
            else
            {
                if(!_loadedBrowser)
                {
                    // The page address is set only while the browser has not reported a load, so
                    // later Config calls do not reload the page.
                    Chromium.Address = SiteConst.QuestionHtml;
                }

                // The local view model is built from the given user type and the local course
                // manager's question library.
                _localQuestionListViewModel = new LocalQuestionListViewModel(userType, App.LocalDradarelCourseManager().QuestionLibrary());
                _localQuestionListViewModel.SequenceChanged += _localQuestionListViewModel_SequenceChanged;

                DetailGrid.DataContext = _detailsViewModel;
                QuestionMetadataControl.DataContext = _detailsViewModel;
                // The login flag is read once, at first setup, and not refreshed by later Config
                // calls.
                QuestionMetadataControl.IsLogined = App.UserConfigInfos().Logined;

                _inited = true;
            }
            QuestionNewEditBar.DataContext = _localQuestionListViewModel;
            QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;

            // Shows the list spinner before the synchronous local load that ChangeQuestionList
            // starts.
            ShowLoadStateLayout(0, LoadState.Loading);
            ChangeQuestionList(false);
        }
        #endregion

        #region 与试题添加界面交互

        private void ShowAddQuestionControl()
        {
            // Creates the add view and adds it to the container only once. Repeated calls while it
            // is shown do nothing.
            if (null == _addQuestionControl)
            {
                _addQuestionControl = new AddQuestionControl();
                _addQuestionControl.Complete += _addQuestionControl_Complete;
                App.ViewContainer().Add(_addQuestionControl);
            }
        }

        private void HideAddQuestionControl()
        {
            if (null != _addQuestionControl)
            {
                // Removing and unsubscribing, then clearing the field, means the next Show builds
                // a fresh add view.
                App.ViewContainer().Remove(_addQuestionControl);
                _addQuestionControl.Complete -= _addQuestionControl_Complete;
                _addQuestionControl = null;
            }
        }

        private void _addQuestionControl_Complete()
        {
            HideAddQuestionControl();
        }

        #endregion

        #region 试题编辑操作

        /// <summary>
        /// 试题列表的选择模式
        /// </summary>
        private void ChangeQuestionListBoxSelectionMode(bool multi)
        {
            // Multiple selection is used while editing so several questions can be deleted at
            // once.
            QuestionIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        /// <summary>
        /// 清理试题列表的选中状态
        /// </summary>
        private void ClearQuestionListSelected()
        {
            // SelectedIndex -1 clears the selection. The resulting SelectionChanged finds no
            // selected item and returns, so the detail pane is hidden here instead.
            QuestionIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
            ShowDetailLayout(false);
        }

        /// <summary>
        /// 开始编辑
        /// </summary>
        private void QuestionNewEditBar_OnEdit()
        {
            // Entering edit mode switches to multi-select and drops the current selection, so no
            // stale detail stays visible.
            ChangeQuestionListBoxSelectionMode(true);
            ClearQuestionListSelected();
        }

        /// <summary>
        /// 新建试题
        /// </summary>
        private void QuestionNewEditBar_OnNew()
        {
            // Creating a question needs the local question manager. Without it the user only gets
            // a toast.
            var questionManager = _localQuestionListViewModel.QuestionManager();
            if (questionManager == null)
            {
                ToastMessage("QuestionManager == null");
                return;
            }
            // A non-blank keyword is cleared, along with the query, before the add view opens.
            if (!string.IsNullOrWhiteSpace(_keyword))
            {
                ResetQuery();
            }
            ShowAddQuestionControl();
            // The manager is handed to the add view, which is reused if it is already shown.
            _addQuestionControl.SetQuestionManager(ref questionManager);
        }

        /// <summary>
        /// 编辑结束
        /// </summary>
        private void QuestionNewEditBar_OnFinish()
        {
            ChangeQuestionListBoxSelectionMode(false);
        }

        /// <summary>
        /// 删除试题 
        /// </summary>
        private void QuestionNewEditBar_OnDelete()
        {
            // Nothing is deleted unless the user answers Yes. An empty selection returns without
            // any change.
            if (System.Windows.MessageBox.Show(Application.Current.MainWindow, "所有选中的试题都会被删除，删除后不能恢复。\n确定要删除吗？", "提示", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                var items = QuestionIncrementalViewer.IncreaseListBox.SelectedItems;
                if (null == items || 0 == items.Count)
                    return;
                // Each selected item is cast with as, so an item that is not a QuestionItemInfo
                // becomes null in the list.
                var list = items.Cast<object>().Select(t => t as QuestionItemInfo).ToList();

                if (_sourceType == QuestionSourceType.Local)
                {
                    // Local deletion is synchronous, so the first page is reloaded right away.
                    // Cloud deletion sends the ids, and the list reloads in
                    // DeleteCloudCourse_NotifyResult.
                    _localQuestionListViewModel.Remove(list);
                    ClearQuestionListSelected();
                    ShowDetailLayout(false);
                    FirstLoadQuestionList();
                }
                else if (_sourceType == QuestionSourceType.Cloud)
                {
                    List<int> ids = list.Select(t => t.Id).ToList();
                    PostNewDeleteCloudQuestionCommand(ids);
                }

                ShowDetailLayout(false);
            }
        }

        private void QuestionNewEditBar_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            // While editing, querying, keyword search, refresh and incremental loading are all
            // disabled so the list cannot change under a multi-selection. Leaving editing restores
            // them, but the Query button is shown only for the cloud source.
            if (state == NewEditBar.ToolbarState.Editing)
            {
                QueryButton.Visibility = Visibility.Collapsed;
                QueryButton.IsEnabled = false;
                KeywordTextBox.IsEnabled = false;
                ChangeQuestionListBoxSelectionMode(true);
                QuestionIncrementalViewer.CanRefresh = false;
                QuestionIncrementalViewer.CanIncrease = false;
            }
            else
            {
                if (_sourceType == QuestionSourceType.Cloud)
                {
                    QueryButton.Visibility = Visibility.Visible;
                }
                QueryButton.IsEnabled = true;
                KeywordTextBox.IsEnabled = true;
                ClearQuestionListSelected();
                ChangeQuestionListBoxSelectionMode(false);
                QuestionIncrementalViewer.CanRefresh = true;
                QuestionIncrementalViewer.CanIncrease = true;
            }
        }

        #endregion

        #region 试题列表与详情

        private void QuestionIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Metadata is reset on every selection change, including in edit mode.
            QuestionMetadataControl.Reset();
            if (this.QuestionNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                // In edit mode a selection change only updates the delete count shown on the
                // toolbar; no details are loaded.
                this.QuestionNewEditBar.WillDeleteCount = this.QuestionIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
            else
            {
                var infos = (QuestionItemInfo)((ListBox)sender).SelectedItem;
                // A cleared selection (null item) leaves the current detail state as it is.
                if (null == infos) { return; }
                ShowQuestionInfo(infos);
            }

        }

        /// <summary>
        /// 显示试题详情
        /// </summary>
        private void ShowQuestionInfo(QuestionItemInfo infos)
        {
            // The old browser content and detail state are cleared before the new Id and Guid are
            // stored; later asynchronous callbacks use those stored values.
            try
            {
                if (null == infos)
                    return;
                ClearQuestionContent(_loadedBrowser);
                _detailsViewModel.Reset();
                _detailsViewModel.Id = infos.Id;
                _detailsViewModel.QuestionGuid = infos.Guid;
                ShowDetailLayout(true);

                // Cloud details arrive asynchronously, so only the loading state is shown here.
                // Local details are found and rendered at once.
                if (infos.Type == QuestionSourceType.Cloud)
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Cloud;
                    ShowLoadStateLayout(1, LoadState.Loading);
                    PostNewGetCloudQuestionInfoCommand(infos.Id);
                }
                else
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Local;
                    var db = _localQuestionListViewModel.QuestionManager();
                    if (null != db)
                    {
                        // A null result from Find is stored by LoadQuestionByBrowser, and nothing
                        // is rendered.
                        var question = db.Find(infos.Guid);
                        _detailsViewModel.SetQuestionInfo(question);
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
                // Exceptions are logged and not rethrown, so a failed detail load leaves the pane
                // in whatever state it had reached.
                LogHelper.WriteException(ex);
            }
        }

        #endregion

        #region 试题列表加载 | 刷新 | 增加

        private void QuestionIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // The viewer asks for either a full refresh or the next page; both are routed to the
            // active source.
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
            // A refresh hides details because the list items are rebuilt.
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

        private void ToastMessage(string message)
        {
            // Every message in this control is shown through this single centered toast call with
            // fixed arguments.
            VeldaRel.Common.Toaster.Toast(message, null, false, 0, 0, PlacementMode.Center, 2000);
        }

        /// <summary>
        /// 发送获取云试题详情任务
        /// </summary>
        private void PostNewGetCloudQuestionInfoCommand(int qusetionId)
        {
            // A new command and subscription are made per request. The result arrives in
            // GetCloudQuestionInfo_NotifyResult.
            var cmd = new CommandOfGetCloudQuestionInfo
            {
                UriParam = qusetionId,
            };
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 获取云试题详情
        /// </summary>
        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                // On failure the detail area shows its failed state. Its retry
                // (QuestionInfoLoadingWaiting_OnTryLoad) sends the same request again.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                // The detail area is marked as loaded before the download starts. The question is
                // rendered later, in DownloadCompleted.
                ShowLoadStateLayout(1, LoadState.Success);

                var model = (QuestionDetailModel) cmd.Model;
                // Cloud questions are downloaded into the cache course manager's library, not the
                // local one.
                var questionManager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (null == questionManager)
                {
                    // A missing cache library switches the list area (step 0) to failed, not the
                    // detail area.
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                var createTask = App.DownloadTaskManager().CreateQuestionTask(questionManager);
                // The file URL is the root question-file URL followed by the model's file name.
                // Version and info version are cast to int, and stage, grade and subject names are
                // looked up from their ids.
                createTask.SetInfo(model.Guid, (int) model.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName, model.Name, (int) model.InfoVersion,
                    model.SchoolStageId, model.GradeId, model.SubjectId, PublicBusiness.GetStageName(model.SchoolStageId),
                    PublicBusiness.GetGradeName(model.GradeId), PublicBusiness.GetSubjectName(model.SubjectId));

                DownloadRequest q = new DownloadRequest();
                // Making this control the sponsor routes completion to DownloadCompleted above.
                q.Sponsor = this;
                q.Task = createTask;
                App.DownloadTaskManager().StartTask(q);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #endregion

        #region 加载状态界面形变

        /// <summary>
        /// 显示试题列表界面
        /// </summary>
        private void ShowQuestionListLayout(bool visible)
        {
            QuestionIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 显示加载等待界面
        /// </summary>
        private void ShowQuestionListWaiting(bool visible, bool? loading = null)
        {
            // A null loading flag leaves the waiting control's current mode as it is.
            // ShowLoadStateLayout passes true for loading and false for failure.
            if (loading != null)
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

        /// <summary>
        /// 显示加载等待界面
        /// </summary>
        private void ShowQuestionDetailWaiting(bool visible, bool? loading)
        {
            // Same rule as the list waiting control: true means loading, false means failed, and
            // null keeps the current mode.
            if (loading != null)
            {
                QuestionInfoLoadingWaiting.SetLayoutState(loading.Value);
            }
            QuestionInfoLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 加载状态界面显示形变
        /// </summary>
        /// <param name="step">步骤:0为加载试题列表，1为加载试题详情，2为正在操作</param>
        /// <param name="state">状态</param>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            // Loading only shows the overlay and leaves the content as it is. Failed hides the
            // content and shows the overlay in failed mode. Success shows the content and hides
            // the overlay. Step values other than 0, 1 and 2 do nothing.
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowQuestionListWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowQuestionListLayout(false);
                        ShowQuestionListWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowQuestionListLayout(true);
                        ShowQuestionListWaiting(false);
                        break;
                }
            }
            else if (step == 1)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowQuestionDetailWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowDetailInfoLayout(false);
                        ShowQuestionDetailWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowDetailInfoLayout(true);
                        ShowQuestionDetailWaiting(false);
                        break;
                }
            }
            else if (step == 2)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        // Step 2 disables the whole control while loading and re-enables it for
                        // both failure and success.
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

        #endregion

        #region 试题列表可用性

        private void OnTryLoadQuestionList()
        {
            // Reloads the first page of whichever source is active, with the detail pane hidden.
            ShowDetailLayout(false);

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
        /// 加载第一页的本地试题
        /// </summary>
        private void FirstLoadQuestionList(bool sequenceChanged = false)
        {
            // Only the reorder path hides the detail pane here. Other callers either hide it
            // themselves or keep it.
            if (sequenceChanged)
            {
                ShowDetailLayout(false);
            }

            ShowLoadStateLayout(0, LoadState.Loading);

            // The viewer and view model are reset and the keyword is applied before page 0 is
            // read, so the page reflects the current keyword.
            QuestionIncrementalViewer.Reset();
            _localQuestionListViewModel.Reset();
            _localQuestionListViewModel.Search(_keyword);
            var questions = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);

            if (null == questions)
            {
                ShowLoadStateLayout(0, LoadState.Failed);
                ToastMessage("本地试题加载失败,参数错误。");
            }
            else
            {
                ShowLoadStateLayout(0, LoadState.Success);
                // Fewer items than a page means the end is reached. For example, with a page size
                // of 20, 7 items give AllLoaded. Exactly 20 give Successed, and if nothing
                // follows, the next Increase returns 0 items and reports AllLoaded.
                if (0 == questions.Count)
                {
                    ToastMessage("暂无本地试题。");
					QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else if (questions.Count < _localQuestionListViewModel.OnePageSize)
                {
					QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else
					QuestionIncrementalViewer.Notify(LoadResult.Successed);
            }
        }

        /// <summary>
        /// 刷新加载本地试题列表
        /// </summary>
        private void RefreshLoadQuestionList()
        {
            // Unlike the first load, this neither calls Search nor resets the viewer; it only
            // resets the view model and rereads page 0.
            _localQuestionListViewModel.Reset();
            var questions = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);
            if (null == questions)
            {
                QuestionIncrementalViewer.Notify(LoadResult.Failed);
            }
            else if (0 == questions.Count || questions.Count < _localQuestionListViewModel.OnePageSize)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
				QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }

        /// <summary>
        /// 增量加载本地列表
        /// </summary>
        private void IncreaseLoadQuestionList()
        {
            // Reads the next page starting at the view model's Index. The rules for an empty or
            // short page are the same as for the first load.
            var questions = _localQuestionListViewModel.Get(_localQuestionListViewModel.Index, _localQuestionListViewModel.OnePageSize);
            if (null == questions)
            {
				QuestionIncrementalViewer.Notify(LoadResult.Failed);
            }
            else if (0 == questions.Count || questions.Count < _localQuestionListViewModel.OnePageSize)
            {
				QuestionIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
				QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }

        #endregion

        #region 云试题列表可用性

        /// <summary>
        /// 加载第一页的云试题
        /// </summary>
        private void FirstLoadCloudQuestionList()
        {
            // Cloud pages are numbered from 1, while local reads start at offset 0. The result
            // arrives asynchronously in LoadCloudQuestionList_NotifyResult.
            QuestionIncrementalViewer.Reset();
            ShowLoadStateLayout(0, LoadState.Loading);
            PostNewLoadCloudQuestionListCommand(HandleType.FirstLoad, 1, _cloudQuestionListViewModel.OnePageSize, _keyword,
                _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        private void RefreshLoadCloudQuestionList()
        {
            PostNewLoadCloudQuestionListCommand(HandleType.Refresh, 1, _cloudQuestionListViewModel.OnePageSize, _keyword,
                _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        private void IncreaseLoadCloudQuestionList()
        {
            // Asks for the page after the last one loaded; with PageIndex 3 it requests page 4.
            PostNewLoadCloudQuestionListCommand(HandleType.IncreaseLoad, _cloudQuestionListViewModel.PageIndex + 1, _cloudQuestionListViewModel.OnePageSize, _keyword,
                _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }



        private void PostNewLoadCloudQuestionListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int stageId, int gradeId, int subjectId, QuestionType questionType)
        {
            // The keyword and all query filters go with every cloud list request, together with
            // the logged-in teacher's Id.
            var cmd = new CommandOfLoadCloudQuestionList
            {
                HandleType = type,
                DeliveryParam = new Business.Params.CloudQuestionListParams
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

        /// <summary>
        /// 执行云试题列表任务
        /// </summary>
        private void LoadCloudQuestionList_NotifyResult(Command cmd)
        {
            // The viewer gets the raw command result first, for every handle type, which ends its
            // refresh or incremental-load state.
            QuestionIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches the list area to its failed layout. A failed
                // refresh or incremental load only shows a toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // On any result other than Failed, Model is cast to a paged list without a check.
                var pagedList = (PagedList<CloudQuestionListItemModel>) cmd.Model;
                IList<CloudQuestionListItemModel> questions = pagedList.Items;

                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0, LoadState.Success);
                        // A first load clears old items before the empty check, so an empty result
                        // leaves an empty list and a toast.
                        _cloudQuestionListViewModel.Reset();
                        if (null == questions || 0 == questions.Count)
                        {
                            ToastMessage("暂无试题列表.");
                            return;
                        }
                        _cloudQuestionListViewModel.Add(questions);
                        break;
                    case HandleType.Refresh:
                        _cloudQuestionListViewModel.Reset();
                        _cloudQuestionListViewModel.Add(questions);
                        break;
                    case HandleType.IncreaseLoad:
                        _cloudQuestionListViewModel.Add(questions);
                        break;
                }
            }
        }

        #endregion

        #region 删除云试题

        private void PostNewDeleteCloudQuestionCommand(IList<int> list)
        {
            // The delete request carries the selected ids and the logged-in teacher's Id.
            var cmd = new CommandOfDeleteCloudQuestionList
            {
                DeliveryParam = new Business.Params.DeleteCloudQuestionParams
                {
                    QuestionIdList = list,
                    TeacherId = App.UserConfigInfos().Id
                }
            };
            cmd.NotifyResult += DeleteCloudCourse_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void DeleteCloudCourse_NotifyResult(Command cmd)
        {
            // Selection and single-select mode are reset whether the delete succeeds or fails.
            ClearQuestionListSelected();
            ChangeQuestionListBoxSelectionMode(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(2, LoadState.Failed);
            }
            else
            {
                // On success the control is enabled again, details are hidden and the first cloud
                // page is reloaded to reflect the deletion.
                ShowLoadStateLayout(2, LoadState.Success);
                ShowDetailLayout(false);
                ShowLoadStateLayout(0, LoadState.Loading);
                FirstLoadCloudQuestionList();
            }

        }


        #endregion

        #region 查询
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // The filter window opens with the current filters. Only a successful result replaces
            // the whole query and reloads; the keyword is kept.
            var query = QuestionQueryWindow.Show(Application.Current.MainWindow, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
            if (query.Suc)
            {
                _query = query;
                ShowLoadStateLayout(0, LoadState.Loading);
                FirstLoadCloudQuestionList();
            }
        }
        #endregion

        #region 下载试题

        private void OnDownloadQuestion(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while editing. Otherwise the row's item comes from the button's
            // Tag.
            if (this.QuestionNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
               
            }
            else
            {
                var infos = ((Button)sender).Tag as QuestionItemInfo;
                if (null == infos)
                    return;

                DownloadQuestionWindow.Show(infos.Id);
            }
        }

        private void OnUploadQuestion(object sender, RoutedEventArgs e)
        {
            // Uploads the local question matching the row's Guid. A missing item, manager or
            // question returns silently.
            var infos = ((Button)sender).Tag as QuestionItemInfo;
            if (null == infos) return;

            var db = _localQuestionListViewModel.QuestionManager();
            if (null == db) return;

            var question = db.Find(infos.Guid);
            if (null == question) return;

            UploadQuestionWindow.Upload(question);
        }

        #endregion

        #region 加载错误界面

        private void QuestionInfoLoadingWaiting_OnTryLoad()
        {
            // Retries the cloud detail request for the Id stored when the item was selected.
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id);
        }

        #endregion

        #region 试题搜索

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search.
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            // The trimmed text becomes the keyword for the active source. Cloud filters in _query
            // stay as they were.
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
        #endregion

        #region 试题修改信息
        private void QuestionMetadataControl_OnChanged(QuestionDetailViewModel model)
        {
            // Copies the edited name to every local list item with the same Guid, then renders the
            // stored question again so the browser matches.
            if (null != model && null != _localQuestionListViewModel && null != _localQuestionListViewModel.Items)
            {
                foreach (var q in _localQuestionListViewModel.Items)
                {
                    if (q.Guid == model.QuestionGuid)
                    {
                        q.Name = model.Name;
                    }
                }
            }
            LoadQuestionByBrowser(_dradarelQuestion, _loadedBrowser);
        }
        #endregion

        #region 内嵌试题列表

        #region 浏览器加载试卷

        void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // The question is stored before the checks, so a question given before the browser is
            // ready, or a null one, is still what FrameLoadEnd renders later.
            _dradarelQuestion = dradarelQuestion;
            if(!loadedBrowser)
            {
                return;
            }
            if (dradarelQuestion == null)
            {
                return;
            }
            // Answer visibility is sent to the page before the question JSON, so the JSON is
            // rendered with it already set.
            bool showAnswer = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            var json = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
        }

        void ClearQuestionContent(bool loadedBrowser)
        {
            // Before the browser has loaded there is no content to clear.
            if (!loadedBrowser)
            {
                return;
            }
            ChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }

        #endregion
        #endregion

        #region 浏览器加载完成

        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            // CefSharp raises FrameLoadEnd off the UI thread, so the browser calls are marshalled
            // to the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);
                // Passes true directly because the flag is set only after this render; this draws
                // any question stored before the page was ready.
                LoadQuestionByBrowser(_dradarelQuestion, true);

                _loadedBrowser = true;
            }));
        }

        #endregion
    }
}
