/*
 * A teacher-side control that lists a course's test questions and previews the selected one in an
 * embedded Chromium page. The ref overload of SetQuestions fills the list from a local course's
 * question set and turns on editing: new, library add, multi-select delete and drag reorder. The
 * courseId overload posts a cloud or resource list command and shows the result with the editing
 * toolbars hidden. Selecting a row starts a delay timer whose tick shows details, either straight
 * from the local set or through an info command followed by a download that reports back to
 * DownloadCompleted. Each row's Index must equal its position in _dradarelQuestions, and
 * ResetListIndex restores that after moves and deletes.
 */
namespace VeldaRel.Pages.Teacher.MyCourse
{
    using System.Collections;
    using System.Windows;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    using Bridger;
    using Business;
    using Business.Model;
    using Business.ViewModel;
    using VeldaRel.Common;
    using Control;
    using Log;
    using Pages.Common;
    using QuestionHtml;
    using Telerik.Windows.DragDrop.Behaviors;
    using Waiting;

    /// <summary>
    /// TestQuestionsControl.xaml 的交互逻辑
    /// </summary>
    public partial class TestQuestionsControl : UserControl, IDownloadTaskSponsor
    {
        /// <summary>
        /// Question set of the local course. Only the ref overload of SetQuestions assigns it,
        /// which is why the drag and library-append handlers check it for null.
        /// </summary>
        private DradarelQuestions _dradarelQuestions;
        private DradarelCourse _dradarelCourse;
        private DradarelCourseContentType _contentType;
        /// <summary>
        /// Set only by the local overload; the courseId overload clears it. It is passed unchanged
        /// to the Complete event.
        /// </summary>
        private bool _isNewHomework;

        /// <summary>
        /// Kept so that the list retry button can post the same request again.
        /// </summary>
        private int _courseId;
        private CourseSourceType _sourceType;
        private readonly TestQuestionListViewModel _questionListViewModel = new TestQuestionListViewModel();
        private readonly QuestionDetailViewModel _detailsViewModel = new QuestionDetailViewModel();
        /// <summary>
        /// Row stored at selection time; the delay timer tick reads it, so the row selected when
        /// the timer fires is the one shown.
        /// </summary>
        private QuestionInfosViewModel _infosViewModel;
        /// <summary>
        /// Delays showing details after a selection by SiteConst.SelectInterval.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        private AddQuestionControl _addQuestionControl;
        private QuestionLibraryAddQuestionControl _libraryAddQuestionControl;
        /// <summary>
        /// Stays Guest until the local overload of SetQuestions sets it.
        /// </summary>
        private DradarelClientType _userType = DradarelClientType.Guest;

        /// <summary>
        /// Last question passed to LoadQuestionByBrowser, kept even when the page has not loaded
        /// yet so that Chromium_FrameLoadEnd can render it later.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Becomes true only in Chromium_FrameLoadEnd; until then, browser calls are skipped and
        /// SetQuestions keeps setting the page address.
        /// </summary>
        private bool _loadedBrowser;

        /// <summary>
        /// The list and edit bar bind to the list view model, and the metadata and detail grid bind
        /// to the detail view model. The timer tick is subscribed once, here.
        /// </summary>
        public TestQuestionsControl()
        {
            InitializeComponent();
            NewEditBar.DataContext = _questionListViewModel;
            QuestionMetadataControl.DataContext = _detailsViewModel;
            QuestionListBox.DataContext = _questionListViewModel;
            DetailGrid.DataContext = _detailsViewModel;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        #region Timer

        private bool _delayTimer_TimerTick()
        {
            ShowQuestionInfo(_infosViewModel);
            return true;
        }

        #endregion

        #region Question download

        /// <summary>
        /// Returns 0 for every task.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Sponsor callback for downloads started in GetCloudQuestionInfo_NotifyResult. On success
        /// it wraps the task as a question task, looks up the GUID now held in _detailsViewModel,
        /// and renders that question. It returns without change if the manager or the question is
        /// missing, for example when that GUID was not part of this download.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage("测验题下载失败。\r\n" + errorDescription);
                return;
            }
            var questionTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            var manager = questionTask.QuestionManager();
            if (manager == null) return;
            var question = manager.Find(_detailsViewModel.QuestionGuid);
            if (question == null) return;
            _detailsViewModel.SetQuestionInfo(question, true);
            ShowLoadStateLayout(1, LoadState.Success);
            LoadQuestionByBrowser(question, _loadedBrowser);
        }

        #endregion

        #region Public Method

        /// <summary>
        /// 设置本地课程试题
        /// </summary>
        /// <param name="dradarelCourse">课程对象</param>
        /// <param name="type">课程所有者类型</param>
        /// <param name="isNewHomework">是否为新建的作业</param>
        public void SetQuestions(ref DradarelCourse dradarelCourse, DradarelClientType type, DradarelCourseContentType contentType, bool isNewHomework)
        {
            // Any exception is logged and the list keeps whatever rows were added before it.
            try
            {
                // The page address is set only until the page reports loaded, so a loaded page is
                // not reloaded on each call.
                if (!_loadedBrowser)
                {
                    Chromium.Address = SiteConst.QuestionHtml;
                }
                MsgToastControl.Visibility = Visibility.Collapsed;
                _isNewHomework = isNewHomework;
                _contentType = contentType;
                _contentType = contentType;
                _sourceType = CourseSourceType.Local;
                // Local lists start in single-select preview mode with drag reordering on.
                ChangeQuestionListMultiSelectMode(false);
                EnableDragDrop(true);
                _userType = type;
                ShowLoadStateLayout(0, LoadState.Success);
                QuestionMetadataControl.CanEdit = true;
                QuestionMetadataControl.IsLogined = App.UserConfigInfos().Logined;
                ToolbarGrid.Visibility = Visibility.Visible;
                NewEditBar.Visibility = Visibility.Visible;
                if (_userType == DradarelClientType.Guest)
                {
                    LibraryAddQuestionButton.Visibility = Visibility.Visible;
                }
                else
                {
                    LibraryAddQuestionButton.Visibility = Visibility.Visible;
                }
                // The preview area stays hidden until a row is selected.
                ShowRightAreaGrid(false);
                _dradarelCourse = dradarelCourse;
                _dradarelQuestions = dradarelCourse.GetCourseQuestions();
                // Clears rows left from an earlier course before the loop adds new ones.
                _questionListViewModel.Reset();
                var count = _dradarelQuestions.Count();
                bool notFind = false;
                for (var i = 0; i < count; i++)
                {
                    var item = _dradarelQuestions.QuestionBaseInfo(i);
                    var createDateString = item.create_time;
                    // A question with no positive id exists only locally, so its GUID must resolve
                    // in the set. For example, with three questions where the second has id 0 and
                    // is not found, all three rows are still added and one toast is shown after
                    // the loop.
                    if (!(item.id > 0))
                    {
                        var find = _dradarelQuestions.Find(item.guid);
                        if (find == null)
                        {
                            notFind = true;
                        }
                    }
                    // Rows are added in the order of _dradarelQuestions, so Index equals the position
                    // in that list.
                    AddQuestion(i, item.id, item.guid, createDateString);
                }
                if (notFind)
                {
                    ToastMessage("包含的本地试题已经被删除。");
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 设置课程试题
        /// </summary>
        /// <param name="courseId">课程id</param>
        /// <param name="type">课程来源：本地、云端</param>
        public void SetQuestions(int courseId, CourseSourceType type, DradarelCourseContentType contentType)
        {
            // Unlike the local overload, this one leaves _dradarelQuestions and _dradarelCourse as
            // they were. The list shows its waiting layout until GetCloudQuestionList_NotifyResult
            // runs.
            if (!_loadedBrowser)
            {
                Chromium.Address = SiteConst.QuestionHtml;
            }
            MsgToastControl.Visibility = Visibility.Collapsed;
            _isNewHomework = false;
            _contentType = contentType;
            _courseId = courseId;
            _sourceType = type;
            // Drag reordering is enabled only for the Local source type.
            EnableDragDrop(type == CourseSourceType.Local);
            ChangeQuestionListMultiSelectMode(false);
            QuestionMetadataControl.CanEdit = false;
            QuestionMetadataControl.IsLogined = App.UserConfigInfos().Logined;
            ToolbarGrid.Visibility = Visibility.Collapsed;
            NewEditBar.Visibility = Visibility.Collapsed;
            LibraryAddQuestionButton.Visibility = Visibility.Collapsed;
            _questionListViewModel.Reset();
            ShowRightAreaGrid(false);
            ShowLoadStateLayout(0, LoadState.Loading);
            // Cloud uses the cloud list command; Local and Resource both use the resource list
            // command.
            if (_sourceType == CourseSourceType.Cloud)
            {
                PostNewGetCloudQuestionListCommand(courseId);
            }
            else
            {
                PostNewGetResourceQuestionListCommand(courseId);
            }
        }

        /// <summary>
        /// Each enable builds a new reorder behavior that starts dragging on touch tap-down and
        /// replaces the previous one. Disabling sets the behavior to null, so the list cannot be
        /// reordered.
        /// </summary>
        private void EnableDragDrop(bool enable)
        {
            if (enable)
            {
                var behavior = new CustomListBoxDragDropBehavior { AllowReorder = true };
                behavior.DragDropMoved += behavior_DragDropMoved;
                Telerik.Windows.DragDrop.DragDropManager.SetTouchDragTrigger(behavior, Telerik.Windows.DragDrop.TouchDragTrigger.TapDown);
                QuestionListBox.DragDropBehavior = behavior;
            }
            else
            {
                QuestionListBox.DragDropBehavior = null;
            }
        }

        /// <summary>
        /// from and to are list positions. The same entry is moved in the question set and the rows
        /// are renumbered, which keeps Index equal to position. The preview is hidden because the
        /// row it showed may have moved.
        /// </summary>
        void behavior_DragDropMoved(int from, int to)
        {
            if (_dradarelQuestions == null)
            {
                return;
            }
            ShowRightAreaGrid(false);
            _dradarelQuestions.MoveByIndex(from, to);
            ResetListIndex();
        }

        /// <summary>
        /// Both list commands report to the same handler.
        /// </summary>
        private void PostNewGetCloudQuestionListCommand(int courseId)
        {
            var cmd = new CommandOfGetCloudQuestionList
            {
                UriParam = courseId
            };
            cmd.NotifyResult += GetCloudQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostNewGetResourceQuestionListCommand(int courseId)
        {
            var cmd = new CommandOfGetResourceQuestionList
            {
                UriParam = courseId
            };
            cmd.NotifyResult += GetCloudQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On failure, the list area shows the failed waiting layout with a retry and a toast. On
        /// success, the model is cast to a list of CloudQuestionModel. Each row is appended with
        /// Index equal to its position and IsOnline true, so selecting it fetches details remotely.
        /// Rows are not cleared here; the callers reset the list view model before posting.
        /// </summary>
        private void GetCloudQuestionList_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                ShowLoadStateLayout(0, LoadState.Success);
                IList<CloudQuestionModel> list = (IList<CloudQuestionModel>)cmd.Model;
                // An empty result leaves the list visible but empty and only shows a toast.
                if (list == null || list.Count == 0)
                {
                    ToastMessage("暂无测验题.");
                    return;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    _questionListViewModel.Items.Add(new QuestionInfosViewModel
                    {
                        CreateDate = item.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        Guid = item.Guid,
                        Id = item.Id,
                        Index = i,
                        Loaded = false,
                        IsOnline = true
                    });
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// show this
        /// </summary>
        public void Show()
        {
            // Also asks the application to reset its scroll viewer position.
            Visibility = Visibility.Visible;
            ((App)System.Windows.Application.Current).DoResetScrollViewerPos();
        }

        #endregion

        #region Operation

        /// <summary>
        /// Rows built here are local rows: IsOnline is false even when id is positive, so
        /// ShowQuestionInfo first looks them up in the question set.
        /// </summary>
        private void AddQuestion(int index, int id, string guid, string createTime)
        {
            var info = new QuestionInfosViewModel
            {
                Index = index,
                Loaded = true,
                IsOnline = false,
                Id = id,
                Guid = guid,
                CreateDate = createTime
            };
            _questionListViewModel.Items.Add(info);
        }

        #endregion
        #region Event

        /// <summary>
        /// The metadata control is reset on every change. In PreEdit state, selection is single and
        /// the details load after the delay. In any other state, the list is in multi-select mode
        /// and only the delete count is updated.
        /// </summary>
        private void QuestionListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            QuestionMetadataControl.Reset();
            if (NewEditBar.State == NewEditBar.ToolbarState.PreEdit)
            {
                _infosViewModel = (QuestionInfosViewModel)((Telerik.Windows.Controls.RadListBox)sender).SelectedItem;
                // The old question is cleared from the page at once so that it does not stay
                // visible during the delay.
                ClearQuestionContent(_loadedBrowser);
                _delayTimer.Start();
            }
            else
            {
                NewEditBar.WillDeleteCount = QuestionListBox.SelectedItems.Count;
            }
        }

        /// <summary>
        /// Online rows fetch info by id, using the cloud command when the source is Cloud and the
        /// resource command otherwise. Local rows found in the set are rendered directly. A local
        /// row missing from the set but with a positive id, for example 57, falls back to the cloud
        /// info command for 57. Without an id, the details are hidden and a toast is shown.
        /// </summary>
        private void ShowQuestionInfo(QuestionInfosViewModel infos)
        {
            try
            {
                if (infos == null) return;
                _detailsViewModel.Reset();
                _detailsViewModel.Id = infos.Id;
                _detailsViewModel.QuestionGuid = infos.Guid;
                _detailsViewModel.IsLocalQuestion = !infos.IsOnline;
                ShowRightAreaGrid(true);
                if (infos.IsOnline)
                {
                    if (_sourceType == CourseSourceType.Cloud)
                    {
                        PostNewGetCloudQuestionInfoCommand(infos.Id);
                    }
                    else
                    {
                        PostNewGetResourceQuestionInfoCommand(infos.Id);
                    }
                }
                else
                {
                    var dradarelQuestion = _dradarelQuestions.Find(infos.Guid);
                    if (dradarelQuestion != null)
                    {
                        _detailsViewModel.SetQuestionInfo(dradarelQuestion, true);
                        ShowLoadStateLayout(1, LoadState.Success);
                        LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);
                    }
                    else
                    {
                        if (infos.Id > 0)
                        {
                            PostNewGetCloudQuestionInfoCommand(infos.Id);
                        }
                        else
                        {
                            ShowQuestionDetail(false);
                            ToastMessage("本地试题已经被删除。");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Both info commands switch the detail area to loading and report to the same handler.
        /// </summary>
        private void PostNewGetCloudQuestionInfoCommand(int qusetionId)
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            var cmd = new CommandOfGetCloudQuestionInfo
            {
                UriParam = qusetionId
            };
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostNewGetResourceQuestionInfoCommand(int qusetionId)
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            var cmd = new CommandOfGetQuestionInfo
            {
                UriParam = qusetionId
            };
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On success, it creates a download task in the cache course manager's question library.
        /// The file URL is the root question file URL joined with the model's file name, along with
        /// stage, grade and subject ids and names. This control is the sponsor, so
        /// DownloadCompleted renders the question when the download ends.
        /// </summary>
        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                ShowLoadStateLayout(1, LoadState.Success);
                QuestionDetailModel model = (QuestionDetailModel)cmd.Model;
                var manager = App.CacheDradarelCourseManager().QuestionLibrary();
                // A missing library manager stops the flow here with a toast, and no download
                // starts.
                if (manager == null)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                var task = App.DownloadTaskManager().CreateQuestionTask(manager);
                task.SetInfo(model.Guid, (int)model.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName, model.Name, (int)model.InfoVersion, model.SchoolStageId, model.GradeId,model.SubjectId, PublicBusiness.GetStageName(model.SchoolStageId), PublicBusiness.GetGradeName(model.GradeId), PublicBusiness.GetSubjectName(model.SubjectId));
                var request = new DownloadRequest { Sponsor = this, Task = task };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        private void ShowRightAreaGrid(bool visible)
        {
            RightAreaGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionDetail(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// loading is true for the Loading state and false for Failed, as ShowLoadStateLayout
        /// passes it; null leaves the waiting layout state unchanged and is used when hiding.
        /// </summary>
        private void ShowQuestionInfoLoadingWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                QuestionInfoLoadingWaiting.SetLayoutState(loading.Value);
            }
            QuestionInfoLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionListBox(bool visible)
        {
            QuestionListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowQuestionListLoadingWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                QuestionListLoadingWaiting.SetLayoutState(loading.Value);
            }
            QuestionListLoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 is the question list panel and step 1 is the detail panel. Each state shows
        /// either the content or the waiting control. Other step values do nothing.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            switch (step)
            {
                case 0: // show list layout
                    switch (state)
                    {
                        case LoadState.Loading:
                            ShowQuestionListBox(false);
                            ShowQuestionListLoadingWaiting(true, true);
                            break;
                        case LoadState.Failed:
                            ShowQuestionListBox(false);
                            ShowQuestionListLoadingWaiting(true, false);
                            break;
                        case LoadState.Success:
                            ShowQuestionListBox(true);
                            ShowQuestionListLoadingWaiting(false);
                            break;
                    }
                    break;
                case 1: // ShowQuestionInfo
                    switch (state)
                    {
                        case LoadState.Loading:
                            ShowQuestionDetail(false);
                            ShowQuestionInfoLoadingWaiting(true, true);
                            break;
                        case LoadState.Failed:
                            ShowQuestionDetail(false);
                            ShowQuestionInfoLoadingWaiting(true, false);
                            break;
                        case LoadState.Success:
                            ShowQuestionDetail(true);
                            ShowQuestionInfoLoadingWaiting(false);
                            break;
                    }
                    break;
            }
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Button Event

        #region New Button Event
        /// <summary>
        /// Multiple selection is used while editing so that several rows can be deleted; single
        /// selection is used for preview.
        /// </summary>
        void ChangeQuestionListMultiSelectMode(bool multi)
        {
            QuestionListBox.SelectionMode = multi ? System.Windows.Controls.SelectionMode.Multiple : System.Windows.Controls.SelectionMode.Single;
        }
        /// <summary>
        /// For local courses, the rows are renumbered and dragging is turned off so that Index
        /// values stay fixed while rows are selected for deletion. SelectedIndex -1 clears the
        /// preview selection.
        /// </summary>
        private void NewEditBar_OnEdit()
        {
            // 进入编辑状态
            if (_sourceType == CourseSourceType.Local)
            {
                ResetListIndex();
                EnableDragDrop(false);
            }
            ChangeQuestionListMultiSelectMode(true);
            QuestionListBox.SelectedIndex = -1;
        }
        /// <summary>
        /// The question set is passed by ref so that the add control writes new questions into the
        /// same set. The category comes from _dradarelCourse, which only the local overload of
        /// SetQuestions assigns.
        /// </summary>
        private void NewEditBar_OnNew()
        {
            ShowAddQuestionControl();
            _addQuestionControl.SetQuestions(ref _dradarelQuestions);
            var info = _dradarelCourse.CourseInfo();
            _addQuestionControl.SetCategory(info.study_stage, info.grade, info.subject_type, info.study_stage_name,
                info.grade_name, info.subject_name);
        }
        #endregion
        #region Edit
        private void NewEditBar_OnFinish()
        {
            ChangeQuestionListMultiSelectMode(false);
        }
        #endregion
        #region Delete
        /// <summary>
        /// Questions are deleted only after the user confirms. The list returns to single selection
        /// whether or not they confirm.
        /// </summary>
        private void NewEditBar_OnDelete()
        {
            var deleteResult = System.Windows.MessageBox.Show(App.Current.MainWindow, "所有选中的测试题都会被删除。\n确定要删除吗？", "提示",
                MessageBoxButton.YesNo);
            if (deleteResult == MessageBoxResult.Yes)
            {
                DeleteQuestions();
                // 关闭详情预览
                ShowQuestionDetail(false);
            }
            ChangeQuestionListMultiSelectMode(false);
        }

        #endregion
        #region EditStateChanged
        /// <summary>
        /// While editing, the library button is hidden and dragging is off; leaving the editing
        /// state turns both back on.
        /// </summary>
        void NewEditBar_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            if (state == NewEditBar.ToolbarState.Editing)
            {
                LibraryAddQuestionButton.Visibility = Visibility.Collapsed;
                EnableDragDrop(false);
            }
            else
            {
                EnableDragDrop(true);
                if (_userType == DradarelClientType.Guest)
                {
                    LibraryAddQuestionButton.Visibility = Visibility.Visible;
                }
                else
                {
                    LibraryAddQuestionButton.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion
        #region Others

        /// <summary>
        /// Selected rows are removed from the highest Index down so that earlier positions do not
        /// shift. For example, if rows 1 and 3 of 5 are selected, 3 is removed first and then 1;
        /// removing 1 first would move the old 3 to position 2. The set is saved and the rows are
        /// renumbered afterward.
        /// </summary>
        private void DeleteQuestions()
        {
            try
            {
                var dradarelQuestions = QuestionListBox.SelectedItems;
                if (dradarelQuestions == null || dradarelQuestions.Count == 0) return;
                var deleteList = dradarelQuestions.Cast<QuestionInfosViewModel>().OrderByDescending(x => x.Index).ToList();
                foreach (var question in deleteList)
                {
                    // Index must equal the row's position in _dradarelQuestions. ResetListIndex keeps
                    // this true after every move and delete.
                    _dradarelQuestions.RemoveAt(question.Index);
                    _questionListViewModel.Items.Remove(question);
                }
                _dradarelQuestions.SaveQuestions();
                ResetListIndex();
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Renumbers rows 0..n-1 in display order, which must match the order of
        /// _dradarelQuestions.
        /// </summary>
        private void ResetListIndex()
        {
            for (var i = 0; i < _questionListViewModel.Items.Count; i++)
            {
                _questionListViewModel.Items[i].Index = i;
            }
        }

        #endregion

        #endregion

        #region Result

        /// <summary>
        /// Local courses report the final row count first. Both view models are reset and the
        /// browser is disposed before Complete is raised with the stored course, source, content
        /// type and new-homework flag.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (_sourceType == CourseSourceType.Local)
            {
                // reset question count
                var questionCount = _questionListViewModel.Items.Count;
                OnNotifyQuestionCountChanged(_dradarelCourse, questionCount);
            }
            _questionListViewModel.Reset();
            _detailsViewModel.Reset();
            Chromium.Dispose();
            OnComplete(_dradarelCourse, _sourceType, _contentType, _isNewHomework);
        }

        #endregion

        #region New Question

        /// <summary>
        /// Created once, added to the app's view container, and reused until Complete hides it.
        /// </summary>
        private void ShowAddQuestionControl()
        {
            if (_addQuestionControl == null)
            {
                _addQuestionControl = new AddQuestionControl();
                _addQuestionControl.AppendQuestion += AddQuestionControl_OnAppendQuestion;
                _addQuestionControl.Complete += _addQuestionControl_Complete;
                App.ViewContainer().Add(_addQuestionControl);
            }
        }

        /// <summary>
        /// Removes the control and unsubscribes it; the next ShowAddQuestionControl creates a fresh
        /// one.
        /// </summary>
        private void HideAddQuestionControl()
        {
            if (_addQuestionControl != null)
            {
                App.ViewContainer().Remove(_addQuestionControl);
                _addQuestionControl.AppendQuestion -= AddQuestionControl_OnAppendQuestion;
                _addQuestionControl.Complete -= _addQuestionControl_Complete;
                _addQuestionControl = null;
            }
        }

        /// <summary>
        /// The new question is added as a local row with id 0, at the end, with Index equal to the
        /// current row count.
        /// </summary>
        void AddQuestionControl_OnAppendQuestion(ref DradarelQuestion dradarelQuestion)
        {
            AddQuestion(_questionListViewModel.Items.Count, 0, dradarelQuestion.QuestionGuid(), dradarelQuestion.CreateTime());
        }

        void _addQuestionControl_Complete()
        {
            HideAddQuestionControl();
        }

        #endregion

        public event CompleteQuestionEventHandle Complete;

        /// <summary>
        ///<para> 触发通知完成事件。</para>
        /// </summary>
        protected virtual void OnComplete(DradarelCourse course, CourseSourceType sourceType,DradarelCourseContentType contentType, bool isNewHomework)
        {
            // Copies the delegate to a local variable before invoking it, so that unsubscribing
            // between the null check and the call cannot cause a null call.
            CompleteQuestionEventHandle handle = Complete;
            if (handle != null) handle(course, sourceType, contentType, isNewHomework);
        }

        public event NotifyQuestionCountChangedEventHandle NotifyQuestionCountChanged;

        /// <summary>
        ///<para> 触发试题数量更改通知。</para>
        /// </summary>
        protected virtual void OnNotifyQuestionCountChanged(DradarelCourse course, int count)
        {
            NotifyQuestionCountChangedEventHandle handle = NotifyQuestionCountChanged;
            if (handle != null) handle(course, count);
        }

        private void ToastMessage(string message)
        {
            ToastMsg(message);
        }

        void ToastMsg(string msg)
        {
            MsgToastControl.Toast(msg);
        }

        /// <summary>
        /// Retries the list with the remembered course id; Cloud uses the cloud command and every
        /// other source uses the resource command.
        /// </summary>
        private void QuestionListLoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            if (_sourceType == CourseSourceType.Cloud)
            {
                PostNewGetCloudQuestionListCommand(_courseId);
            }
            else
            {
                PostNewGetResourceQuestionListCommand(_courseId);
            }
        }

        /// <summary>
        /// Retries with the id held in _detailsViewModel. Here only Resource uses the resource
        /// command; Cloud and Local both use the cloud command.
        /// </summary>
        private void QuestionInfoLoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            if (_sourceType != CourseSourceType.Resource)
            {
                PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id);
            }
            else
            {
                PostNewGetResourceQuestionInfoCommand(_detailsViewModel.Id);
            }
        }

        #region QuestionLibraryAddQuestion

        /// <summary>
        /// Configured with the current user type on each open.
        /// </summary>
        private void OnLibraryAddQuestion(object sender, RoutedEventArgs e)
        {
            ShowQuestionLibraryAddQuestionControl();
            _libraryAddQuestionControl.Config(_userType, false);
        }

        private void ShowQuestionLibraryAddQuestionControl()
        {
            if (_libraryAddQuestionControl == null)
            {
                _libraryAddQuestionControl = new QuestionLibraryAddQuestionControl();
                _libraryAddQuestionControl.AppendLibraryQuestion += LibraryAddQuestionControl_OnAppendLibraryQuestion;
                _libraryAddQuestionControl.Complete += _libraryAddQuestionControl_Complete;
                App.ViewContainer().Add(_libraryAddQuestionControl);
            }
        }

        /// <summary>
        /// Besides removing and unsubscribing, it disposes the control; the next open creates a new
        /// one.
        /// </summary>
        private void HideQuestionLibraryAddQuestionControl()
        {
            if (_libraryAddQuestionControl != null)
            {
                App.ViewContainer().Remove(_libraryAddQuestionControl);
                _libraryAddQuestionControl.AppendLibraryQuestion -= LibraryAddQuestionControl_OnAppendLibraryQuestion;
                _libraryAddQuestionControl.Dispose();
                _libraryAddQuestionControl = null;
            }
        }

        /// <summary>
        /// Returns -1 when there is no question set and 0 for an empty list. The counter notSuccess
        /// grows for both duplicates and successful appends, so the method returns 0 when every
        /// entry was either present already or appended, and 1 when any Append or AppendFromCloud
        /// returned non-zero. For example, with 3 entries where 1 is a duplicate, 1 is appended and
        /// 1 fails, the count is 2, not 3, so the result is 1.
        /// </summary>
        private int LibraryAddQuestionControl_OnAppendLibraryQuestion(IList<QuestionAppendInfo> list)
        {
            if (_dradarelQuestions == null) return -1;
            var count = list.Count;
            if (count == 0) return 0;
            var notSuccess = 0;
            var ret = 0;
            foreach (var info in list)
            {
                if (_dradarelQuestions.Find(info.Guid) != null)
                {
                    notSuccess++;
                    continue;
                }
                // Id 0 means the question is taken from the local question library; other ids are
                // added from the cloud with version 1.
                if (info.Id == 0)
                {
                    // local course append local question
                    var dradarelQuestion = App.LocalDradarelCourseManager().QuestionLibrary().Find(info.Guid);
                    if (_dradarelQuestions.Append(dradarelQuestion) != 0)
                    {
                        continue;
                    }
                }
                else
                {
                    var baseInfo = new DradarelQuestionBaseInfo
                    {
                        guid = info.Guid,
                        id = info.Id,
                        version = 1,
                        create_time = info.CreateDate
                    };
                    if (_dradarelQuestions.AppendFromCloud(baseInfo) != 0)
                    {
                        continue;
                    }
                }
                AddQuestion(_questionListViewModel.Items.Count, info.Id, info.Guid, info.CreateDate);
                notSuccess++;
            }
            // Saves once after the loop, even when nothing was appended.
            _dradarelQuestions.SaveQuestions();
            ret = notSuccess == count ? 0 : 1;
            return ret;
        }

        void _libraryAddQuestionControl_Complete()
        {
            HideQuestionLibraryAddQuestionControl();
        }

        /// <summary>
        /// Stores the question before the readiness checks so that a question selected before the
        /// page loaded can still be rendered later. The answer display flag is set before the
        /// render JSON is loaded.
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
            var correctAnswer = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, correctAnswer);
            var json = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
        }

        private void ClearQuestionContent(bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }
            ChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }

        /// <summary>
        /// Runs the page setup on the WPF dispatcher because Chromium page events do not arrive on
        /// the UI thread. _loadedBrowser is set only after the pending question is rendered, which
        /// is why true is passed to LoadQuestionByBrowser here.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            // 加载页面改为异步执行
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);
                // Renders the question that was selected before the page finished loading.
                // LoadQuestionByBrowser stored it in _dradarelQuestion even though the page was not
                // ready.
                LoadQuestionByBrowser(_dradarelQuestion, true);
                _loadedBrowser = true;
            }));
        }
        #endregion
    }
}
