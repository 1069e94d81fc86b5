/*
 * A WPF control that lets a user browse a local or cloud question library, preview a chosen
 * question and pass its guid to the host through the AppendLibraryQuestion event. Config must run
 * before use: its first call builds the local list view model and binds the detail panes, then it
 * loads the local list. Local pages are read directly from the local view model. Cloud pages and
 * cloud question details are fetched by commands queued on the app command manager, and their
 * NotifyResult callbacks fill the list or start a download whose completion comes back through
 * DownloadCompleted. The shared fields _sourceType, _keyword, _query and _detailsViewModel decide
 * what each load uses and carry state between a request and its callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Student.WrongQuestion;
using VeldaRel.Pages.Teacher.MyCourse;
using VeldaRel.Util.Paged;

namespace VeldaRel.Pages.ClassTest
{
    public partial class QuestionLibraryAddQuestionControl : IDownloadTaskSponsor
    {
        /// <summary>
        /// Created only on the first Config call and set to null by Dispose. FirstLoadQuestionList
        /// and the local branch of ShowQuestionInfo dereference it, so they need Config to have run
        /// first.
        /// </summary>
        private LocalQuestionListViewModel _localQuestionListViewModel;
        private readonly CloudQuestionListViewModel _cloudQuestionListViewModel = new CloudQuestionListViewModel();

        /// <summary>
        /// The single detail model shared by list selection, the OK button and the download
        /// callback. Its Id, Guid and IsAdd are read again when a cloud request or download
        /// finishes, so a newer selection replaces the values that a pending request will use.
        /// </summary>
        private readonly QuestionDetailViewModel _detailsViewModel = new QuestionDetailViewModel();
        /// <summary>
        /// Built with SiteConst.SelectInterval. Only OnSelectCloudQuestion(int) starts it, and each
        /// tick posts a detail request for whatever Id the detail model holds at that moment.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        private CourseUserType _userType;
        public QuestionLibraryAddQuestionControl()
        {
            InitializeComponent();
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            // The detail pane stays hidden until a question is selected.
            ShowDetailLayout(false);
        }

        public event GotoCourseViewEventHandle GotoCourseView;
        public void Dispose()
        {
           
            // SequenceChanged is unhooked before the view model is disposed, so it cannot call
            // back into this control. Setting the field to null makes a second Dispose call skip
            // this block.
            if (_localQuestionListViewModel != null)
            {
                _localQuestionListViewModel.SequenceChanged -= _localQuestionListViewModel_SequenceChanged;
                _localQuestionListViewModel.Dispose();
                _localQuestionListViewModel = null;
            }
            
        }

        private void _localQuestionListViewModel_SequenceChanged()
        {
            // A change in the local library's order reloads the local list from the first page
            // with the current keyword.
            FirstLoadQuestionList();
        }


        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            // Every overwrite query from the download manager gets 0, whatever the task.
            return 0;
        }

        /// <summary>
        /// Progress is not shown. The detail pane stays in its loading state until
        /// DownloadCompleted runs.
        /// </summary>
        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
            
        }

        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            // On failure the error description is toasted and the detail pane keeps its current
            // state.
            if (!suc)
            {
                ToastMessage("测验题下载失败。\r\n" + errorDescription);
                return;
            }
            // The task pointer is wrapped as a question download task, so the question can be
            // looked up in the library it was downloaded into.
            DradarelQuestionDownloadTask downTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            var manager = downTask.QuestionManager();
            if (manager == null)
                return;
            // The lookup uses the guid the detail model holds now. If the manager or the question
            // is missing, the method returns without changing the display.
            DradarelQuestion dradarelQuestion = manager.Find(_detailsViewModel.Guid);
            if (null == dradarelQuestion)
                return;
            // Both panes are scrolled to the top before the new content is set, so the new
            // question is not shown from a previous scroll offset.
            QuestionContent.ContentScrollViewer.ScrollToTop();
            QuestionCorrectAnswer.ContentScrollViewer.ScrollToTop();
            _detailsViewModel.SetQuestionInfo(dradarelQuestion);
            ShowLoadStateLayout(1, LoadState.Success);
            // Only requests posted with isAdd true, from the OK button on a cloud item, append the
            // question. Previews only display it. The visibility check stops an append after the
            // control has been hidden.
            if (_detailsViewModel.IsAdd&&this.Visibility==System.Windows.Visibility.Visible)
            {
                AppendQuestion(_detailsViewModel.Guid);
            }
        }

        private void AppendQuestion(string guid)
        {
            // The host handler returns -2 for a duplicate and -1 for a failure. Any other value
            // counts as success and raises Complete, including 0 when no handler is attached.
            int checkResult = OnAppendLibraryQuestion(guid);
            if (-2 == checkResult)
            {
                ToastMessage("不能添加重复的试题。");
                return;
            }
            if (-1 == checkResult)
            {
                ToastMessage("添加试题失败。");
                return;
            }
            OnComplete();
        }

        private bool _delayTimer_TimerTick()
        {
            // Reposts the detail request with the Id and IsAdd stored in the detail model when the
            // timer fires.
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id, _detailsViewModel.IsAdd);
            return true;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            QuestionItemInfo qItem = QuestionIncrementalViewer.IncreaseListBox.SelectedItem as QuestionItemInfo;
            if (null == qItem)
                return;
            // A cloud question must first be downloaded into the local library, so the request is
            // posted with isAdd true and the append happens later in DownloadCompleted. A local
            // question is appended at once.
            if (qItem.Type == QuestionSourceType.Cloud)
            {
                _detailsViewModel.Id = qItem.Id;
                _detailsViewModel.Guid = qItem.Guid;
                ShowLoadStateLayout(1, LoadState.Loading);
                PostNewGetCloudQuestionInfoCommand(qItem.Id, true);
            }
            else
            {
                AppendQuestion(qItem.Guid);
            }
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            // Going back raises Complete without appending anything.
            OnComplete();
        }
        protected virtual void OnGotoCourseView()
        {
            // The handler is copied to a local variable first, so an unsubscribe between the null
            // check and the call cannot cause a null invocation.
            GotoCourseViewEventHandle d = this.GotoCourseView;
            if (d != null)
            {
                d();
            }
        }
        private string _keyword;
        /// <summary>
        /// Both sources use _keyword, but only cloud loads use _query. A fresh query object
        /// replaces any filter chosen in the dialog.
        /// </summary>
        public void ResetQuery()
        {
             _keyword=string.Empty;
            KeywordTextBox.Text = string.Empty;
            _query = new StageGradeSubjectQuestionTypeQuery();
        }
        private QuestionSourceType _sourceType;
        private void OnSelectLocalQuestion(object sender, RoutedEventArgs e)
        {
            // Clicking the button of the source that is already active does not reload the list.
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
        /// Resets the filters and the list, hides the details and swaps the list viewer's
        /// DataContext. The query button is shown only for the cloud source, because only cloud
        /// loads use _query.
        /// </summary>
        private void ChangeQuestionList(bool isCloud)
        {
            ResetQuery();
            QuestionIncrementalViewer.Reset();
            ShowDetailLayout(false);
            if (isCloud)
            {
                QueryButton.Visibility = System.Windows.Visibility.Visible;
                QuestionIncrementalViewer.DataContext = _cloudQuestionListViewModel;
                FirstLoadCloudQuestionList();
            }
            else
            {
                QueryButton.Visibility = System.Windows.Visibility.Collapsed;
                QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;
                FirstLoadQuestionList();
            }
        }
        private bool _inited;
        /// <summary>
        /// Called each time the control is set up. Student mode and activity mode hide the source
        /// switch and the correct-answer pane. isActivity only changes the OK button text and that
        /// visibility.
        /// </summary>
        public void Config(CourseUserType userType,bool isActivity=false)
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            _userType = userType;
            LocalQuestionButton.IsChecked = true;
            QuestionIncrementalViewer.Reset();
            OkButton.Content = isActivity ? "发起测验" : "确定"; 
            ShowDetailLayout(false);
            if (userType == CourseUserType.Student || isActivity)
            {
                SwitchQuestionStackPanel.Visibility = System.Windows.Visibility.Collapsed;
                QuestionCorrectAnswer.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                SwitchQuestionStackPanel.Visibility = System.Windows.Visibility.Visible;
                QuestionCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
            }
            ResetQuery();
            // The source is set to Local directly, so the ChangeQuestionList(false) call below
            // loads the local list whatever source was active before.
            _sourceType = QuestionSourceType.Local;
            // The local view model is built with the userType of the first call only. Later calls
            // reuse it even if they pass a different userType.
            if (!_inited)
            {
                _localQuestionListViewModel = new LocalQuestionListViewModel(userType, App.LocalDradarelCourseManager().QuestionLibrary());
                _localQuestionListViewModel.SequenceChanged += _localQuestionListViewModel_SequenceChanged;
                DetailGrid.DataContext = _detailsViewModel;
                QuestionMetadataControl.DataContext = _detailsViewModel;
                QuestionContent.DataContext = _detailsViewModel;
                QuestionCorrectAnswer.DataContext = _detailsViewModel;
                QuestionIncrementalViewer.DataContext = _localQuestionListViewModel;
                _inited = true;
            }
            // The list area shows its loading state before the first local load replaces it with
            // success or failure.
            ShowLoadStateLayout(0, LoadState.Loading);
            ChangeQuestionList(false);
        }
        private void QuestionIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QuestionItemInfo qInfo = ((ListBox) sender).SelectedItem as QuestionItemInfo;
            if (null == qInfo)
                return;
            ShowQuestionInfo(qInfo);
        }
        /// <summary>
        /// The preview path, which always sets IsAdd to false. A cloud question is requested and
        /// then downloaded into the cache library for display. A local question is found directly
        /// in the local view model's manager. Exceptions are logged instead of thrown.
        /// </summary>
        private void ShowQuestionInfo(QuestionItemInfo infos)
        {
            try
            {
                if (null == infos)
                    return;
                _detailsViewModel.Reset();
                _detailsViewModel.Id = infos.Id;
                _detailsViewModel.IsAdd = false;
                _detailsViewModel.Guid = infos.Guid;
                ShowDetailLayout(true);
                if (infos.Type == QuestionSourceType.Cloud)
                {
                    _detailsViewModel.SourceType=QuestionSourceType.Cloud;
                    ShowLoadStateLayout(1, LoadState.Loading);
                    // IsAdd is false here, so the result handler picks the cache library and
                    // DownloadCompleted only shows the question.
                    PostNewGetCloudQuestionInfoCommand(infos.Id,_detailsViewModel.IsAdd);
                }
                else
                {
                    _detailsViewModel.SourceType = QuestionSourceType.Local;
                    var qManager = _localQuestionListViewModel.QuestionManager();
                    if (qManager != null)
                    {
                        QuestionContent.ContentScrollViewer.ScrollToTop();
                        QuestionCorrectAnswer.ContentScrollViewer.ScrollToTop();
                        var qInfo = qManager.Find(infos.Guid);
                        QuestionContent.ContentScrollViewer.ScrollToTop();
                        QuestionCorrectAnswer.ContentScrollViewer.ScrollToTop();
                        _detailsViewModel.SetQuestionInfo(qInfo);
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
                LogHelper.WriteException(ex);
            }
        }

        private void QuestionIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Routes the list viewer's pull-to-refresh and load-more actions to the loader for the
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
            // The details are hidden on refresh because the selected item may no longer be in the
            // reloaded list.
            ShowDetailLayout(false);
            if (_sourceType == QuestionSourceType.Local)
                RefreshLoadQuestionList();
            else
                RefreshLoadCloudQuestionList();
        }

        private void QuestionIncrement_OnIncrease()
        {
            if (_sourceType == QuestionSourceType.Local)
                IncreaseLoadQuestionList();
            else
                IncreaseLoadCloudQuestionList();
        }

        /// <summary>
        /// Looks up a local question the same way as ShowQuestionInfo but does not call
        /// ShowDetailLayout. It returns without any message when the guid is not found.
        /// </summary>
        private void OnSelectLocalQuestion(string guid)
        {
            try
            {
                _detailsViewModel.Reset();
                _detailsViewModel.SourceType = QuestionSourceType.Local;
               
                _detailsViewModel.Guid = guid;
                DradarelQuestion qInfo = _localQuestionListViewModel.QuestionManager().Find(guid);
                if (null == qInfo)
                    return;
                QuestionContent.ContentScrollViewer.ScrollToTop();
                QuestionCorrectAnswer.ContentScrollViewer.ScrollToTop();
                QuestionContent.ContentScrollViewer.ScrollToTop();
                QuestionCorrectAnswer.ContentScrollViewer.ScrollToTop();
                _detailsViewModel.SetQuestionInfo(qInfo);
                ShowLoadStateLayout(1, LoadState.Success);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        private void OnSelectCloudQuestion(int id)
        {
            _detailsViewModel.Reset();
            _detailsViewModel.Id = id;
            _detailsViewModel.SourceType = QuestionSourceType.Cloud;
            ShowLoadStateLayout(1, LoadState.Loading);
            // The detail request is handed to the delay timer instead of being posted at once.
            _delayTimer.Start();
        }
        private void ToastMessage(string message)
        {
            VeldaRel.Common.Toaster.Toast(message, null, false, 0, 0,
                System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }
        private void PostNewGetCloudQuestionInfoCommand(int qusetionId, bool isAdd)
        {
            // isAdd travels in the command's Tag, so the result handler knows which library to
            // download into. Each call subscribes a handler to a new command object.
            CommandOfGetCloudQuestionInfo deliveryCommand = new CommandOfGetCloudQuestionInfo { UriParam = qusetionId, Tag = isAdd };
            deliveryCommand.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            App.CommandManager().Add(deliveryCommand);
        }
        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                // On failure the detail area shows its failed (retry) state, whose retry runs
                // QuestionInfoLoadingWaiting_OnTryLoad.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1,LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                // Success is shown before the download starts. DownloadCompleted sets it again
                // once the question is loaded.
                ShowLoadStateLayout(1, LoadState.Success);
                QuestionDetailModel model = (QuestionDetailModel)cmd.Model;
                var isAdd = (bool) cmd.Tag;
                // An add request downloads into the local library, so the question can be
                // appended. A preview downloads into the cache library.
                DradarelQuestionManager manager = isAdd
                    ? App.LocalDradarelCourseManager().QuestionLibrary()
                    : App.CacheDradarelCourseManager().QuestionLibrary();
                _detailsViewModel.IsAdd = isAdd;
                if (manager == null)
                {
                    // Marks the list area (step 0) as failed.
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                var task = App.DownloadTaskManager().CreateQuestionTask(manager);
                // The file URL joins the QuestionFileUrl root with the model's FileName. Both
                // version values are cast to int.
                task.SetInfo(model.Guid, (int)model.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName, model.Name, (int)model.InfoVersion, model.SchoolStageId, model.GradeId, model.SubjectId, PublicBusiness.GetStageName(model.SchoolStageId), PublicBusiness.GetGradeName(model.GradeId), PublicBusiness.GetSubjectName(model.SubjectId));  //必须先设置信息，设置涉及的对象的信息
                // The control passes itself as the sponsor, so the download manager calls back
                // DownloadCompleted and the other IDownloadTaskSponsor members.
                DownloadRequest request = new DownloadRequest() { Sponsor = this, Task = task };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        private void ShowCourseListLayout(bool visible)
        {
            QuestionIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// When loading is null, only the visibility of the waiting control changes and its layout
        /// state is left as it was.
        /// </summary>
        private void ShowCourseListWaiting(bool visible, bool? loading = null)
        {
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
        private void ShowQuestionDetailWaiting(bool visible, bool? loading)
        {
            if (loading != null)
            {
                QuestionInfoLoadingWaiting.SetLayoutState(loading.Value);
            }
            QuestionInfoLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Step 0 drives the list area, step 1 the detail area and step 2 enables or disables the
        /// whole control. Any other step does nothing. Loading shows the waiting control in loading
        /// mode, Failed shows it in its non-loading mode, and Success shows the content. For
        /// example, (1, Failed) hides DetailInfoGrid and calls SetLayoutState(false) on
        /// QuestionInfoLoadingWaiting.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (0 == step)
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
            else if (1 == step)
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
            else if (2 == step)
            {
                switch (state)
                {
                    case LoadState.Loading:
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
        }
        /// <summary>
        /// Reloads the first page of the active source after hiding the details and showing the
        /// list loading state.
        /// </summary>
        private void OnTryLoadQuestionList()
        {
            ShowDetailLayout(false);
            ShowLoadStateLayout(0, LoadState.Loading);
            if (_sourceType == QuestionSourceType.Local)
                FirstLoadQuestionList();
            else
                FirstLoadCloudQuestionList();
        }
        /// <summary>
        /// Resets the viewer and the view model, applies the keyword, and reads the first page from
        /// index 0. A null result means failure. An empty page still counts as success but shows a
        /// toast.
        /// </summary>
        private void FirstLoadQuestionList()
        {
            ShowDetailLayout(false);
            QuestionIncrementalViewer.Reset();
            _localQuestionListViewModel.Reset();
            _localQuestionListViewModel.Search(_keyword);
            var qVms = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);
            if (qVms == null)
            {
                ShowLoadStateLayout(0, LoadState.Failed);
                ToastMessage("本地试题加载失败,参数错误。");
                return;
            }
            ShowLoadStateLayout(0, LoadState.Success);
            if (qVms.Count == 0)
            {
                ToastMessage("暂无本地试题。");
            }
        }
        /// <summary>
        /// Maps the reload result to viewer notifications: null gives Failed, an empty page gives
        /// AllLoaded and anything else gives Successed. Unlike FirstLoadQuestionList, this method
        /// does not call Search.
        /// </summary>
        private void RefreshLoadQuestionList()
        {
            _localQuestionListViewModel.Reset();
            var qInfos = _localQuestionListViewModel.Get(0, _localQuestionListViewModel.OnePageSize);
            if (qInfos == null)
            {
                QuestionIncrementalViewer.Notify(LoadResult .Failed, "本地课件加载失败,参数错误。");
                return;
            }
            if (qInfos.Count == 0)
            {
                QuestionIncrementalViewer.Notify(LoadResult .AllLoaded, string.Empty);
                return;
            }
            QuestionIncrementalViewer.Notify(LoadResult.Successed,"");
        }
        private void IncreaseLoadQuestionList()
        {
            // The next page starts at the view model's Index, so the paging position is kept in
            // the view model and not in this control.
            var dradarelQuestions = _localQuestionListViewModel.Get(_localQuestionListViewModel.Index, _localQuestionListViewModel.OnePageSize);
            if (dradarelQuestions == null)
            {
                QuestionIncrementalViewer.Notify(LoadResult.Failed, "本地试题加载失败,参数错误。");
                return;
            }
            if (dradarelQuestions.Count == 0)
            {
                QuestionIncrementalViewer.Notify(LoadResult.AllLoaded, string.Empty);
                return;
            }
            QuestionIncrementalViewer.Notify(LoadResult.Successed, "");
        }
        #region 云端课程相关
        /// <summary>
        /// Holds the cloud stage, grade, subject and type filter. It is replaced by ResetQuery and
        /// by a confirmed filter dialog.
        /// </summary>
        private StageGradeSubjectQuestionTypeQuery _query;
        /// <summary>
        /// Cloud pages are numbered from 1, so the first load and each refresh ask for page 1.
        /// </summary>
        private void FirstLoadCloudQuestionList()
        {
            QuestionIncrementalViewer.Reset();
            PostNewLoadCloudQuestionListCommand(HandleType.FirstLoad, 1, _cloudQuestionListViewModel.OnePageSize, _keyword, _query.StageId, _query.GradeId, _query.SubjectId,_query.Type);
        }
        //不需要修改index
        private void RefreshLoadCloudQuestionList()
        {
            PostNewLoadCloudQuestionListCommand(HandleType.Refresh, 1, _cloudQuestionListViewModel.OnePageSize, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }
        private void IncreaseLoadCloudQuestionList()
        {
            // Asks for the page after the last one loaded. For example, with PageIndex 2 it
            // requests page 3.
            PostNewLoadCloudQuestionListCommand(HandleType.IncreaseLoad, _cloudQuestionListViewModel.PageIndex + 1, _cloudQuestionListViewModel.OnePageSize, _keyword, _query.StageId, _query.GradeId, _query.SubjectId, _query.Type);
        }
        /// <summary>
        /// The current user's Id is sent as TeacherId, together with the keyword and the filter
        /// values passed in.
        /// </summary>
        private void PostNewLoadCloudQuestionListCommand(HandleType type, int pageIndex, int pageSize, string keyword, int stageId, int gradeId, int subjectId,QuestionType questionType)
        {
            CommandOfLoadCloudQuestionList cmd = new CommandOfLoadCloudQuestionList
            {
                HandleType = type,
                DeliveryParam = new VeldaRel.Business.Params.CloudQuestionListParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TeacherId=App.UserConfigInfos().Id,
                    KeyWord = keyword,
                    SchoolStageId = stageId,
                    GradeId = gradeId,
                    SubjectId = subjectId,
                   QuestionType=(int)questionType
                }
            };
            cmd.NotifyResult += LoadCloudQuestionList_NotifyResult;
            App.CommandManager().Add(cmd);
        }
        void LoadCloudQuestionList_NotifyResult(Command cmd)
        {
            // The viewer is notified first, so its own loading indicator ends for every handle
            // type. Only a failed first load switches the list area to its failed state.
            QuestionIncrementalViewer.Notify(cmd.LoadResult, cmd.GetErrorMessage());
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // The model is cast to a PagedList, so a successful result is expected to carry paged
            // items.
            IList<CloudQuestionListItemModel> list = ((PagedList<CloudQuestionListItemModel>)cmd.Model).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(0, LoadState.Success);
                    // A first load resets the list even when the result is empty, so an empty
                    // search clears any earlier items.
                    _cloudQuestionListViewModel.Reset();
                    if (list == null || list.Count == 0)
                    {
                        ToastMessage("暂无课件列表.");
                        return;
                    }
                    _cloudQuestionListViewModel.Add(list);
                    break;
                case HandleType.Refresh:
                    // A refresh replaces the items, and an increase load appends them.
                    _cloudQuestionListViewModel.Reset();
                    _cloudQuestionListViewModel.Add(list);
                    break;
                case HandleType.IncreaseLoad:
                    _cloudQuestionListViewModel.Add(list);
                    break;
            }
        }
        private void OnQuery(object sender, RoutedEventArgs e)
        {
            // The dialog opens with the current filter. If it is cancelled, nothing changes. If it
            // is confirmed, the list reloads with the new filter and the same keyword.
            var query= StageGradeSubjectQuestionTypeQueryWindow.Show(Application.Current.MainWindow,_query.StageId, _query.GradeId, _query.SubjectId,_query.Type,true);
            if (query.Suc)
            {
                _query = query;
                ShowLoadStateLayout(0, LoadState.Loading);
               
                FirstLoadCloudQuestionList();
            }
        }
        private void OnWatchQuestion(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the item, so a question can be previewed without changing the
            // list selection.
            QuestionItemInfo  qInfo = ((Button)sender).Tag as QuestionItemInfo;
            if (null == qInfo)
                return;
            ShowQuestionInfo(qInfo);
        }
        #endregion

        /// <summary>
        /// Returns -1 when the stage, grade or subject of the category is 0. Returns -2 when the
        /// teacher subject list is null or does not contain the subject, and 0 otherwise. For
        /// example, subject 5 with teacher subjects 3 and 7 gives -2.
        /// </summary>
        private int CanUpload(DradarelQuestion dradarelQuestion)
        {
            DradarelCourseCategory dradarelCourseCategory = dradarelQuestion.Category();
            if (dradarelCourseCategory.StudyStage == 0 || dradarelCourseCategory.Grade == 0 || dradarelCourseCategory.Subject == 0)
            {
                return -1;
            }
            if (PublicBusiness.TeacherSubjectList == null)
            {
                return -2;
            }
            int subjectId = dradarelCourseCategory.Subject;
            bool isTeacherSubject = PublicBusiness.TeacherSubjectList.Any(t => subjectId == t.Id);
            if (!isTeacherSubject)
            {
                return -2;
            }
            return 0;
        }
        public event LookPictureEventHandle LookPicture;
        protected virtual void OnLookPicture(BitmapImage image)
        {
            LookPictureEventHandle h = LookPicture;
            if (h != null) h(image);
        }
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            // Only BitmapImage sources are forwarded. Any other image source is ignored.
            var image = ((VeldaRel.PictureLooker.PictureViewer) sender).ImageSource as BitmapImage;
            if (image == null) return;
            OnLookPicture(image);
        }
        private void QuestionInfoLoadingWaiting_OnTryLoad()
        {
            // The detail retry reposts the request with the stored Id and IsAdd, so a failed add
            // is retried as an add.
            ShowLoadStateLayout(1, LoadState.Loading);
            PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id, _detailsViewModel.IsAdd);
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search. Other keys are ignored.
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            // The trimmed text is stored in _keyword, so later cloud refreshes and load-more
            // requests also use it.
            _keyword = KeywordTextBox.Text.Trim();
            ShowLoadStateLayout(0, LoadState.Loading);
            if (_sourceType == QuestionSourceType.Local)
                FirstLoadQuestionList();
            else
                FirstLoadCloudQuestionList();
        }

        private void QuestionCorrentAnswer_OnLookPicture(BitmapImage image)
        {
            if (image == null) return;
            OnLookPicture(image);
        }


        #region 事件定义
        public event AppendLibraryQuestionEventHandle AppendLibraryQuestion;

        /// <summary>
        /// Passes the host's status code back to AppendQuestion. It gives 0 when nothing is
        /// subscribed, which AppendQuestion treats as success.
        /// </summary>
        protected virtual int OnAppendLibraryQuestion(string guid)
        {
            AppendLibraryQuestionEventHandle h = AppendLibraryQuestion;
            return h == null ? 0 : h(guid);
        }
        public event CompleteEventHandle Complete;
        /// <summary>
        /// Raised after a successful append or when the user goes back.
        /// </summary>
        protected virtual void OnComplete()
        {
            CompleteEventHandle h = Complete;
            if (h != null) h();
        }
        #endregion
    }
}
