/*
 * Drives a question library view that switches between a local question list and a cloud question
 * list, both shown in one incremental list with a detail pane and an embedded Chromium browser.
 * Config is expected to run before the local list is used, since its first call creates the local
 * list view model, binds the detail view model and points the browser at the question page, and
 * every call then loads the local list. Local pages are read synchronously from the local view
 * model. Cloud pages, cloud details and cloud deletes are posted as business commands whose
 * NotifyResult handlers update the list, the loading indicators and the detail pane. A cloud
 * question's detail is fetched, downloaded into the cache library and only then rendered, while a
 * local detail renders at once; the question to render is kept so it can be drawn after the
 * browser frame finishes loading.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Download;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.ViewModel.Question;
using MvvmFoundation.Wpf;
using VeldaRel.Views.Common.Query;
using VeldaRel.Views.Common.Upload;

#endregion

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    /// <summary>
    ///     Interaction logic for QuestionLibraryControl.xaml
    /// </summary>
    public partial class QuestionLibraryControl
    {
        /// <summary>
        /// Bound as DataContext of the edit bar and list while the cloud source is active; it lives
        /// for the whole control and keeps the loaded cloud pages between source switches.
        /// </summary>
        private readonly CloudQuestionListViewModel _cloudQuestionListViewModel = new CloudQuestionListViewModel();
        /// <summary>
        /// Holds the Id and Guid of the question currently in the detail pane; the retry, timer and
        /// download completion handlers read them later to know which question to request or
        /// render.
        /// </summary>
        private readonly QuestionDetailViewModel _detailsViewModel = new QuestionDetailViewModel();
        /// <summary>
        /// Stage, grade, subject and type filters sent with every cloud list request; OnQuery
        /// replaces the whole object when the dialog succeeds.
        /// </summary>
        private QuestionQuery _query = new QuestionQuery();
        /// <summary>
        /// Its tick handler re-requests cloud detail for the question currently in the detail pane.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Created on the first Config call and set to null again by Dispose.
        /// </summary>
        private LocalQuestionListViewModel _localQuestionListViewModel;
        /// <summary>
        /// Config sets this to Local; the two select handlers return early when the requested
        /// source is already active, so an active list is not reloaded twice.
        /// </summary>
        private QuestionSourceType _sourceType;
        private DradarelClientType _userType = DradarelClientType.Guest;
        /// <summary>
        /// Guards the one-time setup in Config.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Non-null only while the add-question view is shown; ShowAddQuestionControl creates it
        /// and HideAddQuestionControl clears it.
        /// </summary>
        private AddQuestionControl _addQuestionControl;
        /// <summary>
        /// The question last passed to LoadQuestionByBrowser, stored even before the browser has
        /// loaded so FrameLoadEnd and metadata edits can draw it again.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Local and cloud searches keep separate keywords; switching source copies the matching
        /// one back into the text box.
        /// </summary>
        private string _keyword;
        private string _cloudKeyword;
        /// <summary>
        /// Becomes true only in the FrameLoadEnd handler; until then browser render and clear calls
        /// return without doing anything.
        /// </summary>
        private bool _loadedBrowser;

        /// <summary>
        /// Subscribes the timer tick and starts with the detail pane hidden.
        /// </summary>
        public QuestionLibraryControl()
        {
            InitializeComponent();
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            ShowDetailLayout(false);
        }

        /// <summary>
        /// Runs when a cloud question download finishes. A failure only shows a toast; a task of
        /// any other type is ignored. The question is looked up by the Guid currently in the detail
        /// view model, so a result is rendered only when that Guid is found in the task's question
        /// manager.
        /// </summary>
        void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage($"试题下载失败。\r\n{errorDescription}");
                return;
            }

            var type = task.TaskType();
            if (type != DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion)
                return;

            // Wraps the finished task's pointer as a question download task to reach the question
            // manager it filled.
            var qTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            var qManager = qTask.QuestionManager();
            var model = qManager?.Find(_detailsViewModel.QuestionGuid);
            if (model == null) return;
            _detailsViewModel.SetQuestionInfo(model, true);
            ShowLoadStateLayout(1, LoadState.Complete);
            LoadQuestionByBrowser(model, _loadedBrowser);
        }

        /// <summary>
        /// Unsubscribes SequenceChanged before disposing the local view model so it no longer calls
        /// back into this control; the browser is disposed whether or not Config ever ran.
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
        /// Reloads the first local page with sequenceChanged set, which also hides the detail pane.
        /// </summary>
        void _localQuestionListViewModel_SequenceChanged()
        {
            FirstLoadQuestionList(true);
        }

        private bool _delayTimer_TimerTick()
        {
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id);
            return true;
        }

        /// <summary>
        /// Stores the user type, empties the list and hides details; the switch-course panel is
        /// hidden for guests and shown for every other client type.
        /// </summary>
        private void SetCourseSourceType(DradarelClientType userType)
        {
            _userType = userType;
            QuestionIncrementalViewer.Reset();
            ShowDetailLayout(false);
            SwitchCourseStackPanel.Visibility = _userType == DradarelClientType.Guest ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The edit bar is reset first so the view is out of editing mode before GotoCourseView is
        /// raised.
        /// </summary>
        private void OnGotoCourse(object sender, RoutedEventArgs e)
        {
            QuestionNewEditBar.Reset();
            OnGotoCourseView();
        }

        public event GotoCourseViewEventHandle GotoCourseView;

        protected virtual void OnGotoCourseView()
        {
            GotoCourseView?.Invoke();
        }

        /// <summary>
        /// Clears the local keyword and the filter query but leaves _cloudKeyword as it is; the
        /// query button style reflects whether _query now matches its defaults.
        /// </summary>
        public void ResetQuery()
        {
            _keyword = string.Empty;
            KeywordTextBox.Text = string.Empty;
            _query.Reset();
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());
        }

        private void OnSelectLocalQuestion(object sender, RoutedEventArgs e)
        {
            // Returns early when already local; otherwise swaps the list and restores the local
            // keyword into the text box.
            if (_sourceType == QuestionSourceType.Local) return;
            _sourceType = QuestionSourceType.Local;
            ChangeQuestionList(false);
            KeywordTextBox.Text = _keyword;
        }

        private void OnSelectCloudQuestion(object sender, RoutedEventArgs e)
        {
            // Same early return as the local case; the query button style is refreshed too, since
            // that button is shown only for the cloud source.
            if (_sourceType == QuestionSourceType.Cloud) return;
            _sourceType = QuestionSourceType.Cloud;
            ChangeQuestionList(true);
            KeywordTextBox.Text = _cloudKeyword;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());
        }

        /// <summary>
        /// Resets the edit bar and list, hides details, then rebinds the edit bar and list to the
        /// chosen view model before starting its first load. The cloud list hides the New button
        /// and shows the Query button; the local list does the reverse.
        /// </summary>
        private void ChangeQuestionList(bool isCloud)
        {
            QuestionNewEditBar.Reset();
            QuestionIncrementalViewer.Reset();
            ShowDetailLayout(false);
            if (isCloud)
            {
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

        /// <summary>
        /// Entry point each time the view is shown: resets the application's scroll position,
        /// checks the local button, applies the user type and restores the local keyword.
        /// </summary>
        public void Config(DradarelClientType userType)
        {
            var app = (App)System.Windows.Application.Current;
            app.DoResetScrollViewerPos();

            LocalQuestionButton.IsChecked = true;
            SetCourseSourceType(userType);

            KeywordTextBox.Text = _keyword;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());

            // Set directly so the select handlers treat Local as the current source from now on.
            _sourceType = QuestionSourceType.Local;

            // Drops any question from a previous session so FrameLoadEnd does not draw it again.
            _dradarelQuestion = null;
            if (!_inited)
            {
                if (!_loadedBrowser)
                {
                    // Skipped when the browser has already loaded, which leaves the page already
                    // shown in place.
                    Chromium.Address = SitePathConst.QuestionHtml;
                }

                // Built from the local course manager's question library; SequenceChanged is
                // subscribed right after so reorders reload the first page.
                _localQuestionListViewModel = new LocalQuestionListViewModel(userType, App.LocalDradarelCourseManager().QuestionLibrary());
                _localQuestionListViewModel.SequenceChanged += _localQuestionListViewModel_SequenceChanged;
                DetailGrid.DataContext = _detailsViewModel;
                this.QuestionMetadataControl.DataContext = _detailsViewModel;
                this.QuestionMetadataControl.IsLogined = UserConfigInfos.Instance().Logined;
                _inited = true;
            }

            // Rebound on every call because the previous session may have left the cloud view
            // model bound.
            QuestionNewEditBar.DataContext = _localQuestionListViewModel;
            QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;

            ShowLoadStateLayout(0, LoadState.Loading);
            ChangeQuestionList(false);
        }

        /// <summary>
        /// Creates and adds the add-question view only once; its Complete event removes it again.
        /// </summary>
        private void ShowAddQuestionControl()
        {
            if (_addQuestionControl == null)
            {
                _addQuestionControl = Container.ViewManager.Instance().Add<AddQuestionControl>();
                _addQuestionControl.Complete += _addQuestionControl_Complete;
            }
        }

        /// <summary>
        /// Removes the view from the view manager and unsubscribes; does nothing when no view is
        /// shown.
        /// </summary>
        private void HideAddQuestionControl()
        {
            if (_addQuestionControl != null)
            {
                Container.ViewManager.Instance().Remove(_addQuestionControl);
                _addQuestionControl.Complete -= _addQuestionControl_Complete;
                _addQuestionControl = null;
            }
        }

        void _addQuestionControl_Complete()
        {
            HideAddQuestionControl();
        }

        private void ChangeQuestionListBoxSelectionMode(bool multi)
        {
            // Multiple selection is used while editing so several questions can be chosen for
            // deletion.
            QuestionIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ClearQuestionListSelected()
        {
            // Index -1 clears the selection, which fires SelectionChanged with a null item.
            QuestionIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
            ShowDetailLayout(false);
        }

        private void QuestionNewEditBar_OnEdit()
        {
            ChangeQuestionListBoxSelectionMode(true);
            ClearQuestionListSelected();
        }

        private void QuestionNewEditBar_OnNew()
        {
            // Adding a question needs the local question manager; without one a toast is shown and
            // the add view never opens.
            var manager = _localQuestionListViewModel.QuestionManager();
            if (manager == null)
            {
                ToastMessage("QuestionManager == null");
                return;
            }

            // A non-blank local keyword is cleared, together with the filter query, before the add
            // view opens.
            if (!string.IsNullOrWhiteSpace(_keyword))
            {
                ResetQuery();
            }

            ShowAddQuestionControl();
            _addQuestionControl.SetQuestionManager(ref manager);
        }

        private void QuestionNewEditBar_OnFinish()
        {
            ChangeQuestionListBoxSelectionMode(false);
        }

        private void QuestionNewEditBar_OnDelete()
        {
            // Nothing is deleted unless the user answers Yes.
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的试题都会被删除，删除后不能恢复。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            var items = QuestionIncrementalViewer.IncreaseListBox.SelectedItems;
            // Each selected item is cast with 'as', so an item that is not a QuestionItemInfo
            // becomes a null entry in the list.
            var list = (from object t in items
                        select t as QuestionItemInfo).ToList();

            // Local deletion is synchronous and the first page is reloaded here; cloud deletion
            // only posts ids, and DeleteCloudCourse_NotifyResult reloads the list when the server
            // answers.
            if (_sourceType == QuestionSourceType.Local)
            {
                _localQuestionListViewModel.Remove(list);
                ClearQuestionListSelected();
                ShowDetailLayout(false);
                FirstLoadQuestionList();
            }
            else if (_sourceType == QuestionSourceType.Cloud)
            {
                var idList = list.Select(t => t.Id).ToList();
                PostNewDeleteCloudQuestionCommand(idList);
            }

            ShowDetailLayout(false);
            QuestionNewEditBar.Reset();
        }

        /// <summary>
        /// While editing, the query button and keyword box are disabled and refresh and incremental
        /// loading are switched off so the list does not change under a multi-selection. Leaving
        /// editing restores them, shows the Query button only for the cloud source, clears the
        /// selection and returns to single selection.
        /// </summary>
        private void QuestionNewEditBar_OnEditStateChanged(ToolbarState state)
        {
            if (state == ToolbarState.Editing)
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

        /// <summary>
        /// Resets the metadata control on every change. While editing, only the count of items to
        /// delete is updated; otherwise the selected item is shown, and a null selection, as after
        /// ClearQuestionListSelected, returns without touching the pane.
        /// </summary>
        private void QuestionIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.QuestionMetadataControl.Reset();
            if (QuestionNewEditBar.State == ToolbarState.Editing)
            {
                QuestionNewEditBar.WillDeleteCount = QuestionIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
            else
            {
                var box = sender as ListBox;
                var item = (QuestionItemInfo) box.SelectedItem;
                if (item == null)
                {
                    return;
                }

                ShowQuestionInfo(item);
            }
        }

        /// <summary>
        /// Clears the browser, resets the detail view model and stores the item's Id and Guid,
        /// which the later asynchronous handlers read. Cloud items put the detail area into Loading
        /// and post a detail request; local items are looked up by Guid and rendered at once. Any
        /// exception is logged and the pane is left as it is.
        /// </summary>
        private void ShowQuestionInfo(QuestionItemInfo infos)
        {
            try
            {
                if (infos == null) return;

                ClearQuestionContent(_loadedBrowser);

                _detailsViewModel.Reset();
                _detailsViewModel.Id = infos.Id;
                _detailsViewModel.QuestionGuid = infos.Guid;

                ShowDetailLayout(true);

                if (infos.Type == QuestionSourceType.Cloud)
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Cloud;
                    ShowLoadStateLayout(1, LoadState.Loading);
                    PostNewGetCloudQuestionInfoCommand(infos.Id);
                }
                else
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Local;
                    var manager = _localQuestionListViewModel.QuestionManager();
                    if (manager != null)
                    {
                        // The model may be null when the Guid is not found; LoadQuestionByBrowser
                        // then stores null and returns without rendering.
                        var model = manager.Find(infos.Guid);

                        _detailsViewModel.SetQuestionInfo(model, true);
                        LoadQuestionByBrowser(model, _loadedBrowser);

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

        private void QuestionIncrementalViewer_OnLoadActionHandle(Component.IncrementalViewer.LoadAction loadaction)
        {
            // Only Refresh and Increase are handled; any other load action is ignored.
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

        private void QuestionIncrement_OnRefresh()
        {
            // Refresh hides the detail pane because the list is rebuilt; Increase does not, since
            // the existing items stay.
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
            Toaster.Toast(message, null, false, 0, 0, PlacementMode.Center, 2000);
        }

        /// <summary>
        /// Each call builds a new command with its own NotifyResult subscription; the id is sent as
        /// the URI parameter.
        /// </summary>
        private void PostNewGetCloudQuestionInfoCommand(int qusetionId)
        {
            var q = new CommandOfGetCloudQuestionInfo
            {
                UriParam = qusetionId
            };

            q.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(q);
        }

        /// <summary>
        /// A cloud question's detail is not shown from the response itself. It is downloaded into
        /// the cache question library, and _dradarelDownloader_DownloadCompleted renders it from there.
        /// </summary>
        void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                // A failure puts the detail area into Repeat, whose retry calls
                // QuestionInfoLoadingWaiting_OnTryLoad.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                ShowLoadStateLayout(1, LoadState.Complete);
                var model = (QuestionDetailModel)cmd.Model;

                // The cache course manager's question library is where the downloaded question is
                // stored and where the completion handler later finds it.
                var manager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (manager == null)
                {
                    ShowLoadStateLayout(0, LoadState.Repeat);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                var taskInfo = new QuestionTaskInfo(model);

                // DownloadCompleted is subscribed before Start so the completion is not missed.
                var task = new FcQuestionDownloadTask(taskInfo, manager, DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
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

        private void ShowDetailLayout(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDetailInfoLayout(bool visible)
        {
            DetailInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 drives the list, step 1 the detail info area and step 2 the whole control's
        /// IsEnabled. Content is shown only when the state is Complete; for example,
        /// ShowLoadStateLayout(1, LoadState.Loading) collapses DetailInfoGrid while its waiting
        /// indicator shows Loading. Any other step value does nothing.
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
        /// Retry from the list's waiting indicator: hides details and reloads the first page of the
        /// active source.
        /// </summary>
        private void OnTryLoadQuestionList()
        {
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
        /// Resets both the viewer and the local view model, applies the local keyword and reads the
        /// first page. A null page means a failed read, shown as Repeat with a toast. A page
        /// shorter than OnePageSize ends paging: with a page size of 20, 7 items give AllLoaded and
        /// 20 items give Successed, so more pages may be requested.
        /// </summary>
        private void FirstLoadQuestionList(bool sequenceChanged = false)
        {
            if (sequenceChanged)
            {
                ShowDetailLayout(false);
            }

            ShowLoadStateLayout(0, LoadState.Loading);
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
            }
            else
                QuestionIncrementalViewer.Notify(LoadResult.Successed);
        }

        /// <summary>
        /// Re-reads the first page without calling Search again; an empty or short page reports
        /// AllLoaded, a null page reports Failed.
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

        private void IncreaseLoadQuestionList()
        {
            // Continues from the view model's Index, with the same short-page rule as the first
            // load.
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

        /// <summary>
        /// Cloud pages start at 1 and carry the cloud keyword and the current filter query.
        /// </summary>
        private void FirstLoadCloudQuestionList()
        {
            QuestionIncrementalViewer.Reset();
            ShowLoadStateLayout(0, LoadState.Loading);
            PostNewLoadCloudQuestionListCommand(HandleType.FirstLoad, 1,
                _cloudQuestionListViewModel.OnePageSize, _cloudKeyword,
                _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// Refresh also asks for page 1; the handler replaces the items rather than appending.
        /// </summary>
        private void RefreshLoadCloudQuestionList()
        {
            PostNewLoadCloudQuestionListCommand(HandleType.Refresh, 1,
                _cloudQuestionListViewModel.OnePageSize, _cloudKeyword,
                _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        private void IncreaseLoadCloudQuestionList()
        {
            // Asks for the page after the last one received: with PageIndex 3 the request is for
            // page 4.
            PostNewLoadCloudQuestionListCommand(HandleType.IncreaseLoad, _cloudQuestionListViewModel.PageIndex + 1,
                _cloudQuestionListViewModel.OnePageSize, _cloudKeyword,
                _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }

        /// <summary>
        /// The teacher id is taken from the logged-in user's configuration, and the question type
        /// is sent as its integer value.
        /// </summary>
        private void PostNewLoadCloudQuestionListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int stageId, int gradeId, int subjectId, QuestionType questionType)
        {
            var q = new CommandOfLoadCloudQuestionList
            {
                HandleType = type,
                DeliveryParam = new CloudQuestionListParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId = UserConfigInfos.Instance().Id,
                    KeyWord = keyword,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                    QuestionType = (int)questionType
                }
            };
            q.NotifyResult += LoadCloudQuestionList_NotifyResult;
            BusinessCommandManager.Start(q);
        }

        void LoadCloudQuestionList_NotifyResult(Command cmd)
        {
            // The viewer is told the result first, whether it failed or not.
            QuestionIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a first load switches the list to Repeat on failure; a failed refresh or
                // increase keeps the items already shown.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Repeat);
                }

                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // On success the model is a paged list; only its items are used.
            var list = ((PagedList<CloudQuestionListItemModel>)cmd.Model).Items;
            switch (cmd.HandleType)
            {
                // First load and refresh replace the items, an incremental load appends them; an
                // empty first load shows a toast and leaves the list empty.
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(0, LoadState.Complete);
                    _cloudQuestionListViewModel.Reset();
                    if (list == null || list.Count == 0)
                    {
                        ToastMessage("暂无试题列表.");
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

        private void PostNewDeleteCloudQuestionCommand(IList<int> list)
        {
            var q = new CommandOfDeleteCloudQuestionList
            {
                DeliveryParam = new DeleteCloudQuestionParams
                {
                    QuestionIdList = list,
                    TeacherId = UserConfigInfos.Instance().Id
                }
            };

            q.NotifyResult += DeleteCloudCourse_NotifyResult;
            BusinessCommandManager.Start(q);
        }

        /// <summary>
        /// Selection is cleared and single selection restored whatever the result; on success the
        /// detail pane is hidden and the first cloud page is loaded again.
        /// </summary>
        void DeleteCloudCourse_NotifyResult(Command cmd)
        {
            ClearQuestionListSelected();
            ChangeQuestionListBoxSelectionMode(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(2, LoadState.Repeat);
                return;
            }

            ShowLoadStateLayout(2, LoadState.Complete);

            ShowDetailLayout(false);
            ShowLoadStateLayout(0, LoadState.Loading);
            FirstLoadCloudQuestionList();
        }

        /// <summary>
        /// Opens the filter dialog with the current values; a cancelled dialog changes nothing.
        /// Otherwise the new query replaces _query, the box text becomes the cloud keyword without
        /// trimming, unlike the Enter path, and the first cloud page is reloaded.
        /// </summary>
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            var query = QuestionQueryWindow.Show(Application.Current.MainWindow, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type, true);
            if (!query.Suc) return;
            _query = query;
            ShowLoadStateLayout(0, LoadState.Loading);
            _cloudKeyword = KeywordTextBox.Text;
            SwitchQueryButtonStyle.SwitchStyle(QueryButton, _query.IsSameWithDefault());
            ShowDetailLayout(false);
            FirstLoadCloudQuestionList();
        }

        private void OnUploadQuestion(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the list item; the upload starts only when the item, the
            // local manager and the question found by Guid are all present, and otherwise returns
            // silently.
            var item = (sender as Button).Tag as QuestionItemInfo;
            if (item == null) return;
            var manager = _localQuestionListViewModel.QuestionManager();
            if (manager == null) return;
            var qst = manager.Find(item.Guid);
            if (qst == null) return;
            UploadQuestionWindow.Upload(qst);
        }

        private void OnDownloadQuestion(object sender, RoutedEventArgs e)
        {
            // Downloads are ignored while the edit bar is in editing mode.
            if (QuestionNewEditBar.State == ToolbarState.Editing)
            {
                return;
            }

            var item = (sender as Button).Tag as QuestionItemInfo;
            if (item == null) return;

            var requester = new Business.ResourceDownload.QuestionDownloadRequester(item.Id);
            requester.Start();
        }

        /// <summary>
        /// Retry from the detail area re-requests the question whose Id is stored in the detail
        /// view model.
        /// </summary>
        private void QuestionInfoLoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id);
        }

        /// <summary>
        /// Enter or Return trims the box text, stores it as the keyword of the active source and
        /// reloads that source's first page with details hidden.
        /// </summary>
        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                ShowDetailLayout(false);
                ShowLoadStateLayout(0, LoadState.Loading);
                var keyword = KeywordTextBox.Text.Trim();
                if (_sourceType == QuestionSourceType.Local)
                {
                    _keyword = keyword;
                    FirstLoadQuestionList();
                }
                else
                {
                    _cloudKeyword = keyword;
                    FirstLoadCloudQuestionList();
                }
            }
        }

        /// <summary>
        /// Copies the edited name to every local list item with the same Guid, then redraws the
        /// current question so the browser matches the edit.
        /// </summary>
        private void QuestionMetadataControl_OnChanged(QuestionDetailViewModel model)
        {
            if (model != null && _localQuestionListViewModel != null && _localQuestionListViewModel.Items != null)
            {
                foreach (var item in _localQuestionListViewModel.Items)
                {
                    if (item.Guid == model.QuestionGuid)
                    {
                        item.Name = model.Name;
                    }
                }
            }

            LoadQuestionByBrowser(_dradarelQuestion, _loadedBrowser);
        }

        /// <summary>
        /// The question is stored before the readiness check so FrameLoadEnd can draw it later;
        /// once loaded, answer visibility is applied before the question JSON is loaded.
        /// </summary>
        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser)
            {
                return;
            }

            if (dradarelQuestion == null)
            {
                return;
            }

            var isShowAnswer = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, isShowAnswer);

            var json = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
        }

        /// <summary>
        /// Before the first frame load the browser is not cleared.
        /// </summary>
        private void ClearQuestionContent(bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }
            ChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }

        /// <summary>
        /// CefSharp raises this off the UI thread, so the work is queued on the application
        /// dispatcher. It sets the teacher view, renders the stored question with loadedBrowser
        /// passed as true, and only then marks the browser as loaded for later calls.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);

                LoadQuestionByBrowser(_dradarelQuestion, true);

                _loadedBrowser = true;
            }));
        }
    }
}
