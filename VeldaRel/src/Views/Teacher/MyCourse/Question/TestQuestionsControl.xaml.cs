/*
 * Lists a course's test questions, shows the selected question's metadata, and renders the
 * question in an embedded CefSharp browser. The two SetQuestions overloads set the mode. A local
 * course gets an editable list backed by its DradarelQuestions, with drag reordering, multi-select
 * deletion, and adding new or library questions. Cloud and resource courses get a read-only list
 * loaded through asynchronous business commands. Selecting an item starts a delay timer whose tick
 * loads the detail, either from the local questions or by fetching it and running a download task.
 * The question to render is kept in a field so the browser can show it once its frame finishes
 * loading, and OnOk disposes the browser and raises Complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CefSharp.Wpf;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Download;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.NewEdit;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;
using VeldaRel.ViewModel.Question;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;
using Telerik.Windows.DragDrop;

namespace VeldaRel.Views.Teacher.MyCourse.Question
{
    public partial class TestQuestionsControl
    {
        /// <summary>
        /// Course question list, set only by the local overload; move, delete, new-question and
        /// library-append paths all change it and persist it with SaveQuestions.
        /// </summary>
        private DradarelQuestions _dradarelQuestions;
        private DradarelCourse _dradarelCourse;
        /// <summary>
        /// These two are only stored and handed back unchanged through Complete when OnOk runs.
        /// </summary>
        private DradarelCourseContentType _contentType;
        private bool _isNewHomework;

        /// <summary>
        /// Its items carry an Index that ResetListIndex renumbers against _dradarelQuestions; moves
        /// and deletes look questions up by that Index.
        /// </summary>
        private readonly TestQuestionListViewModel _questionListViewModel = new TestQuestionListViewModel();
        private readonly QuestionDetailViewModel _detailsViewModel = new QuestionDetailViewModel();
        /// <summary>
        /// Delays the detail load after a selection; the tick reads _infosViewModel when it fires,
        /// so it shows the item selected most recently by then.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Passed to the library add control's Config; it starts as Guest and only the local
        /// overload changes it.
        /// </summary>
        private DradarelClientType _userType = DradarelClientType.Guest;
        /// <summary>
        /// Kept so the list retry can repost the list command for the same course.
        /// </summary>
        private int _courseId;
        /// <summary>
        /// Chooses cloud or resource commands for list and detail loads, and gates drag-drop and
        /// the question-count notice in OnOk.
        /// </summary>
        private CourseSourceType _sourceType;

        public TestQuestionsControl()
        {
            InitializeComponent();

            // The edit bar and the list share the list view model, while metadata and detail share
            // the detail view model.
            NewEditBar.DataContext = _questionListViewModel;

            QuestionMetadataControl.DataContext = _detailsViewModel;
            QuestionListBox.DataContext = _questionListViewModel;
            DetailGrid.DataContext = _detailsViewModel;

            // Subscribed once here, so every later Start of the timer ends in
            // _delayTimer_TimerTick.
            _delayTimer.TimerTick += _delayTimer_TimerTick;

        }

        /// <summary>
        /// Runs when the task started in GetCloudQuestionInfo_NotifyResult ends; on success it
        /// rewraps the finished task to reach the manager that holds the downloaded question.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage("测验题下载失败。\r\n" + errorDescription);
                return;
            }

            var questionTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            DradarelQuestionManager mgr = questionTask.QuestionManager();
            if (null == mgr)
                return;
            // The lookup uses the GUID the detail model holds when the download ends, not one
            // carried by the task.
            DradarelQuestion question = mgr.Find(_detailsViewModel.QuestionGuid);
            if (null == question)
                return;
            _detailsViewModel.SetQuestionInfo(question, true);
            ShowDetailLoadStateLayout(LoadState.Complete);

            // Rendering waits for the page if Chromium_FrameLoadEnd has not run yet, because the
            // question is stored first.
            LoadQuestionByBrowser(question, _loadedBrowser);
        }

        private bool _delayTimer_TimerTick()
        {
            ShowQuestionInfo(_infosViewModel);

            return true;
        }

        /// <summary>
        /// Local-course entry point: the list is filled synchronously from the course's questions
        /// and the editing tools are shown.
        /// </summary>
        public void SetQuestions(DradarelCourse dradarelCourse, DradarelClientType type, DradarelCourseContentType contentType, bool isNewHomework)
        {
            try
            {
                // The page address is set only until Chromium_FrameLoadEnd has run and set
                // _loadedBrowser.
                if (!_loadedBrowser)
                {
                    Chromium.Address = SitePathConst.QuestionHtml;
                }

                MsgToastControl.Visibility = Visibility.Collapsed;
                _isNewHomework = isNewHomework;
                _contentType = contentType;
                _sourceType = CourseSourceType.Local;
                ChangeQuestionListMultiSelectMode(false);
                EnableDragDrop(true);
                _userType = type;
                ShowLoadStateLayout(LoadState.Complete);

                QuestionMetadataControl.CanEdit = true;
                QuestionMetadataControl.IsLogined = UserConfigInfos.Instance().Logined;

                ToolbarGrid.Visibility = Visibility.Visible;
                NewEditBar.Visibility = Visibility.Visible;
                ShowRightAreaGrid(false);

                _dradarelCourse = dradarelCourse;
                // The list view model is rebuilt from this collection after Reset clears items
                // from an earlier course.
                _dradarelQuestions = dradarelCourse.GetCourseQuestions();

                _questionListViewModel.Reset();
                bool hasLoss = _questionListViewModel.SetDradarelQuestions(_dradarelQuestions);

                // The toast appears only when SetDradarelQuestions returns false.
                if (!hasLoss)
                {
                    ToastMessage("包含的本地试题已经被删除。");
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; state set before the exception stays as it is.
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Cloud and resource entry point: editing tools are hidden, metadata is read-only, and the
        /// list arrives later through a command result.
        /// </summary>
        public void SetQuestions(int courseId, CourseSourceType type, DradarelCourseContentType contentType)
        {
            if (!_loadedBrowser)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
            }

            MsgToastControl.Visibility = Visibility.Collapsed;
            _isNewHomework = false;
            _contentType = contentType;
            _courseId = courseId;
            _sourceType = type;
            // Drag-drop is enabled only for a Local source, and behavior_DragDropMoved still
            // returns early while _dradarelQuestions is null.
            EnableDragDrop(type == CourseSourceType.Local);
            ChangeQuestionListMultiSelectMode(false);

            QuestionMetadataControl.CanEdit = false;
           QuestionMetadataControl.IsLogined = UserConfigInfos.Instance().Logined;

            ToolbarGrid.Visibility = Visibility.Collapsed;
            NewEditBar.Visibility = Visibility.Collapsed;
            LibraryAddQuestionButton.Visibility = Visibility.Collapsed;
            _questionListViewModel.Reset();
            ShowRightAreaGrid(false);

            // The list stays hidden behind the waiting control until
            // GetCloudQuestionList_NotifyResult sets Complete or Repeat.
            ShowLoadStateLayout(LoadState.Loading);

            if (_sourceType == CourseSourceType.Cloud)
            {
                PostNewGetCloudQuestionListCommand(courseId);
            }
            else // 资源包试题资源
            {
                PostNewGetResourceQuestionListCommand(courseId);
            }
        }

        /// <summary>
        /// Enabling builds a new reorder behavior with a tap-and-move touch trigger each time;
        /// disabling clears the behavior, which turns reordering off.
        /// </summary>
        private void EnableDragDrop(bool enable)
        {
            if (enable)
            {
                var behavior = new CustomListBoxDragDropBehavior { AllowReorder = true };
                behavior.DragDropMoved += behavior_DragDropMoved;
                DragDropManager.SetTouchDragTrigger(behavior, TouchDragTrigger.TapAndMove);
                QuestionListBox.DragDropBehavior = behavior;
            }
            else
            {
                QuestionListBox.DragDropBehavior = null;
            }
        }

        private void behavior_DragDropMoved(int from, int to)
        {
            // Only the local overload sets _dradarelQuestions. Until then a drop changes nothing in the
            // model.
            if (_dradarelQuestions == null)
            {
                return;
            }

            ShowRightAreaGrid(false);
            // from and to are list positions. Numbering the moved list against the not yet moved
            // course questions gives the course index of each position, skipped questions counted.
            ResetListIndex();
            // Both positions are turned into course indexes through the freshly numbered items
            // before the course list is moved.
            _dradarelQuestions.MoveByIndex(_questionListViewModel.Items[from].Index, _questionListViewModel.Items[to].Index);

            // Numbering again after the move makes each Index match the new course order, which
            // later moves and deletes depend on.
            ResetListIndex();
        }

        private void PostNewGetCloudQuestionListCommand(int courseId)
        {
            // Both list commands take the course id as UriParam and report to the same handler.
            var cmd = new CommandOfGetCloudQuestionList { UriParam = courseId, };
            cmd.NotifyResult += GetCloudQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostNewGetResourceQuestionListCommand(int courseId)
        {
            var cmd = new CommandOfGetResourceQuestionList { UriParam = courseId, };
            cmd.NotifyResult += GetCloudQuestionList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCloudQuestionList_NotifyResult(Command cmd)
        {
            try
            {
                // A failure leaves the Repeat layout, from which
                // QuestionListLoadingWaiting_OnTryLoad reposts the same command.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                ShowLoadStateLayout(LoadState.Complete);

                // Results of both the cloud and the resource command are cast to this type.
                var models = (IList<CloudQuestionModel>)cmd.Model;
                // An empty or null result still leaves the layout Complete, so an empty list shows
                // alongside the toast.
                if (null == models || models.Count == 0)
                {
                    ToastMessage("暂无测验题.");
                    return;
                }

                for (var i = 0; i < models.Count; i++)
                {
                    var model = models[i];
                    // Each item is marked online and unloaded, and its Index is its position in
                    // the result; the third model gets Index 2. ShowQuestionInfo then takes the
                    // online path for it.
                    _questionListViewModel.Items.Add(new QuestionInfosViewModel
                    {
                        CreateDate = model.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        Guid = model.Guid,
                        Id = model.Id,
                        Index = i,
                        Loaded = false,
                        IsOnline = true
                    });
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        public void Show()
        {
            Visibility = Visibility.Visible;
            ((App)Application.Current).DoResetScrollViewerPos();
        }

        #region 左侧

        /// <summary>
        /// Metadata is reset on every selection change. In PreEdit the single selected item is
        /// queued for a detail load; in other states the handler only updates the delete count from
        /// the multi-selection.
        /// </summary>
        private void QuestionListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.QuestionMetadataControl.Reset();

            if (NewEditBar.State == ToolbarState.PreEdit)
            {
                var box = (Telerik.Windows.Controls.RadListBox)sender;
                var infos = (QuestionInfosViewModel)box.SelectedItem;
                if (null == infos)
                {
                    return;
                }

                _infosViewModel = infos;

                // The old question is cleared from the browser at once, while the new one loads on
                // the timer tick.
                ClearQuestionContent(_loadedBrowser);

                _delayTimer.Start();
            }
            else
            {
                NewEditBar.WillDeleteCount = QuestionListBox.SelectedItems.Count;
            }
        }

		private QuestionInfosViewModel _infosViewModel;
        private void ShowQuestionInfo(QuestionInfosViewModel infos)
        {
            try
            {
                if (infos == null)
                    return;

                // Reset comes before filling so fields of the previous question do not carry over.
                _detailsViewModel.Reset();
                _detailsViewModel.Id = infos.Id;
                _detailsViewModel.QuestionGuid = infos.Guid;
                // IsLocalQuestion is the opposite of IsOnline, which also picks the load path
                // below.
                _detailsViewModel.IsLocalQuestion = !infos.IsOnline;

                ShowRightAreaGrid(true);

                if (infos.IsOnline)
                {
                    LoadOnlineQuestionInfo(infos.Id);
                }
                else
                {
                    LoadLocalQuestionInfo(infos.Guid, infos.Id);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Online questions are fetched by Id from the cloud or resource source, as _sourceType
        /// selects.
        /// </summary>
        private void LoadOnlineQuestionInfo(int id)
        {
            if (_sourceType == CourseSourceType.Cloud)
            {
                PostNewGetCloudQuestionInfoCommand(id);
            }
            else // 资源包试题资源
            {
                PostNewGetResourceQuestionInfoCommand(id);
            }
        }

        /// <summary>
        /// A question found in the course list renders at once without any command.
        /// </summary>
        private void LoadLocalQuestionInfo(string guid, int id)
        {
            DradarelQuestion question = _dradarelQuestions.Find(guid);
            if (null != question)
            {
                _detailsViewModel.SetQuestionInfo(question, true);
                ShowDetailLoadStateLayout(LoadState.Complete);
                LoadQuestionByBrowser(question, _loadedBrowser);
            }
            else
            {
                // A positive Id means a cloud copy exists, so a missing local question is fetched
                // from the cloud. Id 0 leaves nothing to fetch, and the detail is hidden.
                if (id > 0)
                {
                    PostNewGetCloudQuestionInfoCommand(id);
                }
                else
                {
                    ShowQuestionDetail(false);
                    ToastMessage("本地试题已经被删除。");
                }
            }
        }

        /// <summary>
        /// Both detail commands show the loading state first and report to
        /// GetCloudQuestionInfo_NotifyResult.
        /// </summary>
        private void PostNewGetCloudQuestionInfoCommand(int qusetionId)
        {
            ShowDetailLoadStateLayout(LoadState.Loading);
            var cmd = new CommandOfGetCloudQuestionInfo { UriParam = qusetionId, };
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostNewGetResourceQuestionInfoCommand(int qusetionId)
        {
            ShowDetailLoadStateLayout(LoadState.Loading);
            var cmd = new CommandOfGetQuestionInfo { UriParam = qusetionId, };
            cmd.NotifyResult += GetCloudQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCloudQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowDetailLoadStateLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                // The detail becomes Complete here, before the download task has finished filling
                // and rendering it.
                ShowDetailLoadStateLayout(LoadState.Complete);

                var model = (QuestionDetailModel)cmd.Model;

                // Downloaded questions go into the cached course manager's question library.
                // Rendering happens in _dradarelDownloader_DownloadCompleted.
                DradarelQuestionManager mgr = App.CacheDradarelCourseManager().QuestionLibrary();
                if (null == mgr)
                {
                    ShowDetailLoadStateLayout(LoadState.Repeat);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }

                // The fetched model becomes a download task that stores the question in the
                // library manager.
                var taskInfo = new QuestionTaskInfo(model);
                var task = new FcQuestionDownloadTask(taskInfo, mgr, DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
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

        private void ShowQuestionListBox(bool visible)
        {
            QuestionListBox.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The list is visible only in Complete; otherwise the waiting control shows the state,
        /// Loading while a command runs and Repeat after a failure.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            ShowQuestionListBox(state == LoadState.Complete);
            QuestionListLoadingWaiting.State = state;
        }

        private void ShowDetailLoadStateLayout(LoadState state)
        {
            // Same rule as ShowLoadStateLayout, applied to the detail grid and its waiting
            // control.
            ShowQuestionDetail(state == LoadState.Complete);
            QuestionInfoLoadingWaiting.State = state;
        }

        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            
        }

        #endregion

        #region 左侧工具栏

        private void ChangeQuestionListMultiSelectMode(bool multi)
        {
            QuestionListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void NewEditBar_OnEdit()
        {
            // For a local course, Index is renumbered before deleting, and reordering is switched
            // off while editing.
            if (_sourceType == CourseSourceType.Local)
            {
                ResetListIndex();
                EnableDragDrop(false);
            }

            ChangeQuestionListMultiSelectMode(true);
            // Clearing the selection starts multi-select with nothing marked.
            QuestionListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Uses _dradarelCourse, which only the local overload sets; the edit bar is collapsed in
        /// the other overload.
        /// </summary>
        private void NewEditBar_OnNew()
        {
            ShowAddQuestionControl();
            // Passed by ref, so the add control works on this control's own field.
            _addQuestionControl.SetQuestions(ref _dradarelQuestions);
            DradarelCourseInfo courseInfo = _dradarelCourse.CourseInfo();
            _addQuestionControl.SetCategory(courseInfo.study_stage, courseInfo.grade,
              courseInfo.subject_type, courseInfo.study_stage_name, courseInfo.grade_name, courseInfo.subject_name);
        }

        private void NewEditBar_OnFinish()
        {
            ChangeQuestionListMultiSelectMode(false);
        }

        private void NewEditBar_OnDelete()
        {
            // Nothing is deleted unless the user confirms with Yes.
            var ret = MessageBox.Show(Application.Current.MainWindow, "所有选中的测试题都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo);
            if (ret != MessageBoxResult.Yes)
            {
                return;
            }

            DeleteQuestions();

            // The detail is hidden because the shown question may have been removed, and the bar
            // returns to its start state.
            ShowQuestionDetail(false);
            NewEditBar.Reset();
        }

        private void NewEditBar_OnEditStateChanged(ToolbarState state)
        {
            // While editing, library adds and reordering are off and several items can be marked;
            // leaving editing restores single selection.
            if (state == ToolbarState.Editing)
            {
                LibraryAddQuestionButton.Visibility = Visibility.Collapsed;
                EnableDragDrop(false);
                ChangeQuestionListMultiSelectMode(true);
            }
            else
            {
                EnableDragDrop(true);
                LibraryAddQuestionButton.Visibility = Visibility.Visible;
                ChangeQuestionListMultiSelectMode(false);
            }
        }

        private void DeleteQuestions()
        {
            try
            {
                // In multi-select this holds every marked item.
                IList list = QuestionListBox.SelectedItems;
                if (list == null || list.Count == 0)
                    return;

                // Removes in descending Index order so each RemoveAt leaves the lower indexes
                // still to be removed unchanged. With indexes 1 and 3 selected, removing 3 first
                // keeps 1 valid. Removing 1 first would shift the old 3 to 2. This relies on each
                // Index matching its position in _dradarelQuestions.
                var infos = System.Linq.Enumerable.ToList(list.Cast<QuestionInfosViewModel>().OrderByDescending(x => x.Index));
                foreach (QuestionInfosViewModel i in infos)
                {
                    _dradarelQuestions.RemoveAt(i.Index);
                    _questionListViewModel.Items.Remove(i);
                }

                // One save persists all removals made in the loop.
                _dradarelQuestions.SaveQuestions();
                // Renumbers Index to the course index after the removals. Five items with 1 and 3
                // deleted leave the old 0, 2 and 4, which become 0, 1 and 2.
                ResetListIndex();
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        private void ResetListIndex()
        {
            _questionListViewModel.ResetIndex(_dradarelQuestions);
        }
        #endregion

        #region 新建或者编辑后退出

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Only a local course reports its new question count, taken from the list item count.
            if (_sourceType == CourseSourceType.Local)
            {
                int count = _questionListViewModel.Items.Count;
                OnNotifyQuestionCountChanged(_dradarelCourse, count);
            }

            _questionListViewModel.Reset();
            _detailsViewModel.Reset();

            // The browser is disposed before Complete is raised with the stored course context.
            Chromium.Dispose();
            OnComplete(_dradarelCourse, _sourceType, _contentType, _isNewHomework);
        }

        #endregion

        #region 新建试题

        private AddQuestionControl _addQuestionControl;

        /// <summary>
        /// The add control is created lazily through ViewManager and subscribed once per instance.
        /// </summary>
        private void ShowAddQuestionControl()
        {
            if (_addQuestionControl == null)
            {
                _addQuestionControl = ViewManager.Instance().Add<AddQuestionControl>();
                _addQuestionControl.AppendQuestion += AddQuestionControl_OnAppendQuestion;
                _addQuestionControl.Complete += _addQuestionControl_Complete;
            }
        }

        private void HideAddQuestionControl()
        {
            if (_addQuestionControl != null)
            {
                // Removing, unsubscribing and clearing the field let the next show create a fresh
                // control.
                ViewManager.Instance().Remove(_addQuestionControl);
                _addQuestionControl.AppendQuestion -= AddQuestionControl_OnAppendQuestion;
                _addQuestionControl.Complete -= _addQuestionControl_Complete;
                _addQuestionControl = null;
            }
        }

        private void AddQuestionControl_OnAppendQuestion(DradarelQuestion dradarelQuestion)
        {
            // Only the list view model changes here; the add control received the course questions
            // by ref in NewEditBar_OnNew.
            _questionListViewModel.Add(dradarelQuestion);
        }

        private void _addQuestionControl_Complete()
        {
            HideAddQuestionControl();
        }
        #endregion

        #region 事件

        public event CompleteQuestionEventHandle Complete;

        protected virtual void OnComplete(DradarelCourse course, CourseSourceType sourceType, DradarelCourseContentType contentType, bool isNewHomework)
        {
            var handler = Complete;
            if (handler != null) handler(course, sourceType, contentType, isNewHomework);
        }

        public event NotifyQuestionCountChangedEventHandle NotifyQuestionCountChanged;

        protected virtual void OnNotifyQuestionCountChanged(DradarelCourse course, int count)
        {
            var handler = NotifyQuestionCountChanged;
            if (handler != null) handler(course, count);
        }
        #endregion

        private void ToastMessage(string message)
        {
            MsgToastControl.Toast(message);
        }

        private void QuestionListLoadingWaiting_OnTryLoad()
        {
            // Reposts the list command using the stored course id and source type.
            ShowLoadStateLayout(LoadState.Loading);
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
        /// A detail retry fetches by the Id kept in the detail model, from the cloud for a local
        /// course and through the online path otherwise.
        /// </summary>
        private void QuestionInfoLoadingWaiting_OnTryLoad()
        {
            ShowDetailLoadStateLayout(LoadState.Loading);
            if (_sourceType == CourseSourceType.Local)
                PostNewGetCloudQuestionInfoCommand(_detailsViewModel.Id);
            else
                LoadOnlineQuestionInfo(_detailsViewModel.Id);
        }

        private void OnLibraryAddQuestion(object sender, RoutedEventArgs e)
        {
            ShowQuestionLibraryAddQuestionControl();
            // The stored user type configures the library control.
            _libraryAddQuestionControl.Config(_userType, false);
        }

        #region 题库试题

        private QuestionLibraryAddQuestionControl _libraryAddQuestionControl;

        private void ShowQuestionLibraryAddQuestionControl()
        {
            // Created lazily through ViewManager, with each instance subscribed once.
            if (_libraryAddQuestionControl == null)
            {
                _libraryAddQuestionControl = ViewManager.Instance().Add<QuestionLibraryAddQuestionControl>();
                _libraryAddQuestionControl.AppendLibraryQuestion += LibraryAddQuestionControl_OnAppendLibraryQuestion;
                _libraryAddQuestionControl.Complete += _libraryAddQuestionControl_Complete;
            }
        }

        private void HideQuestionLibraryAddQuestionControl()
        {
            if (_libraryAddQuestionControl != null)
            {
                ViewManager.Instance().Remove(_libraryAddQuestionControl);
                _libraryAddQuestionControl.AppendLibraryQuestion -= LibraryAddQuestionControl_OnAppendLibraryQuestion;
                // Also disposed, so each later show builds a new instance.
                _libraryAddQuestionControl.Dispose();
                _libraryAddQuestionControl = null;
            }
        }

        /// <summary>
        /// Returns -1 when there is no local course list, 0 when every entry is already present or
        /// appended, and 1 when any append fails. An empty input returns 0 and saves nothing.
        /// </summary>
        private int LibraryAddQuestionControl_OnAppendLibraryQuestion(IList<QuestionAppendInfo> list)
        {
            if (_dradarelQuestions == null)
                return -1;
            var c = list.Count;
            if (c <= 0)
            {
                return 0;
            }

            int i = 0;
            foreach (var info in list)
            {
                // A question already in the course counts as handled and is not added twice.
                if (null != _dradarelQuestions.Find(info.Guid))
                {
                    i++;
                    continue;
                }

                // Id 0 means a local-library question, which is copied from the local library; a
                // nonzero Append result skips the entry without counting it.
                if (info.Id == 0)
                {
                    DradarelQuestion dradarel = App.LocalDradarelCourseManager().QuestionLibrary().Find(info.Guid);
                    if (_dradarelQuestions.Append(dradarel) != 0)
                    {
                        continue;
                    }
                }
                else
                {
                    // Questions with a cloud Id are appended from base info, and a nonzero result
                    // also skips the entry.
                    var baseInfo = new DradarelQuestionBaseInfo
                    {
                        Guid = info.Guid,
                        Id = info.Id,
                        Version = 1,
                        CreateTime = info.CreateDate,
                    };

                    if (_dradarelQuestions.AppendFromCloud(baseInfo) != 0)
                    {
                        continue;
                    }
                }

                _questionListViewModel.Add(info);
                i++;
            }

            _dradarelQuestions.SaveQuestions();
            // With three entries where one is present, one is appended and one fails, i is 2 and c
            // is 3, so 1 is returned.
            int ret = i == c ? 0 : 1;

            return ret;
        }

        private void _libraryAddQuestionControl_Complete()
        {
            HideQuestionLibraryAddQuestionControl();
        }
        #endregion

        /// <summary>
        /// Renames every list item whose GUID matches the edited question, then renders the stored
        /// question again.
        /// </summary>
        private void QuestionMetadataControl_OnChanged(QuestionDetailViewModel model)
        {
            if (model != null && _questionListViewModel != null && _questionListViewModel.Items != null)
            {
                foreach (QuestionInfosViewModel item in _questionListViewModel.Items)
                {
                    if (item.Guid == model.QuestionGuid)
                    {
                        item.Name = model.Name;
                    }
                }
            }

            LoadQuestionByBrowser(_dradarelQuestion, _loadedBrowser);
        }

        private DradarelQuestion _dradarelQuestion;
        private bool _loadedBrowser;

        /// <summary>
        /// The question is stored before the checks, so Chromium_FrameLoadEnd can render it once
        /// the page is ready.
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

            // Answer visibility is set before the render JSON loads.
            bool showAnswer = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);

            string json = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
        }

        /// <summary>
        /// Does nothing until the page has loaded.
        /// </summary>
        private void ClearQuestionContent(bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            ChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }

        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
			// The browser raises FrameLoadEnd off the UI thread, so the work is marshalled to the
			// WPF dispatcher.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);

                // Passes true directly because _loadedBrowser is only set afterwards; any question
                // stored before the load renders now.
                LoadQuestionByBrowser(_dradarelQuestion, true);
                _loadedBrowser = true;
            }));
        }
    }
}
