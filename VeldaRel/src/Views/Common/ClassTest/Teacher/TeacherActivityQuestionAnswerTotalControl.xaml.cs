/*
 * Shows a teacher the per-question answer summary of a class activity, one item at a time, and
 * renders the question and its answer package in an embedded Chromium page. Config takes the list
 * of answer-total items and a start index, selects an item, and starts a delay timer whose tick
 * loads that item. Local activities read the question and answer package straight from the local
 * library. Cloud activities post a command, download the question, then chain a second command and
 * download for the answer package, all ending in one shared download handler. Page turns from the
 * page jump between big-question groups, while the Previous/Next buttons of the total view step
 * one item at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CefSharp;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Const;
using VeldaRel.Common.Converter;
using VeldaRel.Common.Other;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;
using static VeldaRel.ViewModel.Account.PublicBusiness;
using VeldaRel.ViewModel.Activity;
using VeldaRel.ViewModel.Answer;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    public partial class TeacherActivityQuestionAnswerTotalControl
    {
        /// <summary>
        /// Raised by OnComplete when the user goes back, so the host can close or hide this
        /// control.
        /// </summary>
        public event Notice.CompleteEventHandle Complete;
        /// <summary>
        /// Bound as the DataContext of the whole grid; it carries the current sub-activity,
        /// question guid and answer package guid between the asynchronous loading steps.
        /// </summary>
        private readonly ActivityQuestionListTotalDetailViewModel _questionDetailViewModel = new ActivityQuestionListTotalDetailViewModel();
        private readonly ObservableCollection<ActivityQuestionTotalItem> _activityQuestionTotalItems = new ObservableCollection<ActivityQuestionTotalItem>();
        /// <summary>
        /// SelectedQuestionByIndex starts this timer and its tick loads _currentItem, so loading
        /// happens after SiteConst.SelectInterval rather than on the selection itself.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Position in _activityAnswerTotalInfosItems of the item on screen, shared by page
        /// turning, the Previous/Next buttons and the switch between question and total views.
        /// </summary>
        private int _index;
        /// <summary>
        /// Chooses the loading path in LoadQuestionInfo: false reads the local library, true
        /// downloads through business commands. It is also passed on to the student-answer control.
        /// </summary>
        private bool _isCloud;
        /// <summary>
        /// Navigation treats items sharing a BigQuestionNo as one contiguous run, and the last
        /// item's BigQuestionNo is shown as the total count.
        /// </summary>
        private IList<ActivityAnswerTotalInfos> _activityAnswerTotalInfosItems;
        private TeacherActivityWatchStudentAnswerControl _watchStudentAnswerControlControl;
        /// <summary>
        /// Item picked by SelectedQuestionByIndex, loaded later by the timer tick or by
        /// OnTryLoadTestTotal.
        /// </summary>
        private ActivityAnswerTotalInfos _currentItem;
        /// <summary>
        /// Last question handed to LoadQuestionByBrowser, kept so Chromium_FrameLoadEnd can render
        /// it once the page is ready.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Last answer package handed to LoadAnswerPackageByBrowser, replayed on frame load like
        /// _dradarelQuestion.
        /// </summary>
        private DradarelAnswerPackage _answerPackage;

        /// <summary>
        /// Set only after a frame load has finished; until then browser calls are skipped and only
        /// the data fields are stored.
        /// </summary>
        private bool _loadedBrowser;

        public TeacherActivityQuestionAnswerTotalControl()
        {
            InitializeComponent();
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            WholeGrid.DataContext = _questionDetailViewModel;
        }

        /// <summary>
        /// Shared handler for both cloud downloads. A question task looks up the question by the
        /// guid stored in the view model, renders it, and then starts the answer-package command if
        /// the sub-activity has one. An answer-package task finds the package by its stored guid
        /// and renders it. On failure a toast is shown and the layout state is left as it was.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            switch (task.TaskType())
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    if (!suc)
                    {
                        Toaster.Toast(this, "测验题下载失败。\r\n" + errorDescription, false);
                        return;
                    }
                    // Wraps the raw task pointer as a question task to reach the manager the
                    // question was downloaded into.
                    var questionTask = new DradarelQuestionDownloadTask(task.Ptr());
                    var questionManager = questionTask.QuestionManager();
                    var question = questionManager?.Find(_questionDetailViewModel.Guid);
                    if (question == null) return;
                    _questionDetailViewModel.SetQuestionInfo(question);
                    LoadQuestionByBrowser(question, _loadedBrowser);
                    ShowLayout(LoadState.Complete);

                    // Guid of the first answer package of the sub-activity; if it is blank,
                    // loading ends here at Complete with no answer package.
                    var answerPackageGuid = _questionDetailViewModel.QuestionSubActivity.QuestionAnswerGuid(0);
                    if (string.IsNullOrWhiteSpace(answerPackageGuid))
                    {
                        break;
                    }
                    // Stored so the AnswerPackage branch can find the downloaded package by guid
                    // in the app-wide manager.
                    _questionDetailViewModel.AnswerPackageGuid = answerPackageGuid;
                    ShowLayout(LoadState.Loading);
                    PostNewGetAnswerPackageInfoCommand(answerPackageGuid);

                    break;
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    if (!suc)
                    {
                        Toaster.Toast(this, "讲评包下载失败。\r\n" + errorDescription, false);
                        return;
                    }
                    var answerPackage = App.AnswerPackageManager().Find(_questionDetailViewModel.AnswerPackageGuid);
                    if (answerPackage == null) return;
                    _questionDetailViewModel.AnswerPackage = answerPackage;
                    LoadAnswerPackageByBrowser(answerPackage, _loadedBrowser);
                    ShowLayout(LoadState.Complete);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads whichever item is current when the timer fires, so only the latest selection is
        /// loaded.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            LoadQuestionInfo(_currentItem);
            return true;
        }

        /// <summary>
        /// Clears state and disposes the browser before raising Complete for the host.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _questionDetailViewModel.Reset();
            _activityQuestionTotalItems.Clear();

            Chromium.Dispose();
            OnComplete();
        }

        /// <summary>
        /// Entry point used by the host. A null or empty list returns without showing anything. The
        /// index is used to index the list directly, so it must be in range.
        /// </summary>
        public void Config(IList<ActivityAnswerTotalInfos> items, int index, string activityGuid = null, bool isCloud = false)
        {
            if (items == null || items.Count == 0)
            {
                return;
            }
            // Points the browser at the question page and registers "callbackObj", whose TurnLeft
            // and TurnRight events page through big questions.
            if (!_loadedBrowser)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
                var obj = new QuestionHtmlCallbackObjectForJs();
                obj.TurnLeft += Obj_TurnLeft;
                obj.TurnRight += Obj_TurnRight;
                Chromium.RegisterJsObject("callbackObj", obj);
            }
            _index = index;

            _questionDetailViewModel.Reset();
            _activityQuestionTotalItems.Clear();

            _isCloud = isCloud;

            Visibility = Visibility.Visible;

            _activityAnswerTotalInfosItems = items;

            ShowLayout(LoadState.Loading);

            // Shows the total big-question count before any item is loaded.
            SetBigQuestionCount(_activityAnswerTotalInfosItems);

            // Only selects and starts the timer; the actual load happens on the tick.
            SelectedQuestionByIndex(_index);
        }

        /// <summary>
        /// Formats the seconds through TimeConverter into the used-time text.
        /// </summary>
        private void SetPassedTime(int time)
        {
            var str = TimeConverter.SecondToMinuteString(time);
            UsedTimeTextBlock.Text = str;
        }

        private void SetQuestionNo(ActivityAnswerTotalInfos infos)
        {
            IndexTextRun.Text = $"第{infos.BigQuestionNo}题";
            // The small-question label appears only for a nonzero SmallQuestionNo, e.g. big 3,
            // small 2 gives "第3-2题", while small 0 leaves it empty.
            QuestionNoTextBlock.Text = infos.SmallQuestionNo == 0 ? string.Empty : $"第{infos.BigQuestionNo}-{infos.SmallQuestionNo}题";
        }
        /// <summary>
        /// Uses the last item's big number as the count, e.g. BigQuestionNo values 1,1,2,3 show
        /// "共3题", and an empty list shows 0.
        /// </summary>
        private void SetBigQuestionCount(IList<ActivityAnswerTotalInfos> list)
        {
            var count = 0;
            if (list != null && list.Count > 0)
            {
                count = list.Last().BigQuestionNo;
            }
            CountTextRun.Text = $"共{count}题";
        }

        private void Obj_TurnLeft(string msg)
        {
            TurnPage(true);
        }

        private void Obj_TurnRight(string msg)
        {
            TurnPage(false);
        }

        /// <summary>
        /// Moves to the first item of the previous or next big question. A result of -1, meaning no
        /// such group, keeps the current index before the arrows are refreshed and the item is
        /// reselected.
        /// </summary>
        private void TurnPage(bool isLeft)
        {
            var index = isLeft ? LastBigQuestion(_index) : NextBigQuestion(_index);
            _index = index != -1 ? index : _index;

            ShowTurnLeftRightButton(_index, _loadedBrowser);
            SelectedQuestionByIndex(_index);
        }

        /// <summary>
        /// Skipped until the page has loaded. Example: BigQuestionNo 1,1,2 at index 2 gives
        /// showLeft true, because 2 differs from the first group's 1, and showRight false, because
        /// it equals the last group's 2.
        /// </summary>
        private void ShowTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }
            var showLeft = index > 0 && _activityAnswerTotalInfosItems[index].BigQuestionNo != _activityAnswerTotalInfosItems.First().BigQuestionNo;
            var showRight = index != -1 && _activityAnswerTotalInfosItems[index].BigQuestionNo != _activityAnswerTotalInfosItems.Last().BigQuestionNo;
            ChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, showLeft, showRight);
        }

        /// <summary>
        /// Returns the first index of the previous big question, or -1 when the current item is in
        /// the first group. Example: BigQuestionNo [1,1,2,2,3] with _index 4: the backward scan
        /// stops at 3 (2 ≠ 3), then the forward scan finds the first 2 at index 2, which is
        /// returned.
        /// </summary>
        private int LastBigQuestion(int index)
        {
            var returnIndex = -1;
            var item = _activityAnswerTotalInfosItems[_index];
            for (var i = index - 1; i >= 0; i--)
            {
                if (item.BigQuestionNo == _activityAnswerTotalInfosItems[i].BigQuestionNo)
                {
                    continue;
                }
                returnIndex = i;
                break;
            }
            if (returnIndex != -1)
            {
                // Moves from the found item back to the start of its group so the previous
                // question opens at its first part.
                for (var i = 0; i <= returnIndex; i++)
                {
                    if (_activityAnswerTotalInfosItems[returnIndex].BigQuestionNo == _activityAnswerTotalInfosItems[i].BigQuestionNo)
                    {
                        returnIndex = i;
                        break;
                    }
                }
            }
            return returnIndex;
        }

        /// <summary>
        /// Returns the index just after the current group, e.g. [1,1,2] from index 0 gives 2, while
        /// any index in the last group gives -1.
        /// </summary>
        private int NextBigQuestion(int index)
        {
            var returnIndex = -1;
            var item = _activityAnswerTotalInfosItems[_index];
            for (var i = index + 1; i < _activityAnswerTotalInfosItems.Count; i++)
            {
                if (item.BigQuestionNo == _activityAnswerTotalInfosItems[i].BigQuestionNo)
                {
                    continue;
                }
                returnIndex = i;
                break;
            }
            return returnIndex;
        }

        /// <summary>
        /// Handles subjective and survey questions only; other types do nothing. It finds the first
        /// view-model group whose StudentItems contain the clicked student's Id and passes a copy
        /// of that group's students, plus the student's position in it, to the watch control.
        /// </summary>
        private void OnClickStudentName(object sender, RoutedEventArgs e)
        {
            var item = ((Button)sender).Tag as AnswerStudent;
            if (item == null) return;
            switch (_questionDetailViewModel.QuestionType)
            {
                case QuestionType.Subjective:
                case QuestionType.Survey:
                    var studentDatas = new List<AnswerStudent>();
                    var studentGuid = -1;
                    foreach (var item2 in _questionDetailViewModel.Items)
                    {
                        for (var i = 0; i < item2.StudentItems.Count; i++)
                        {
                            if (item.Id != item2.StudentItems[i].Id)
                            {
                                continue;
                            }
                            // Builds new AnswerStudent objects holding four fields, so the watch
                            // control gets its own list rather than the view model's items.
                            studentDatas.AddRange(item2.StudentItems.Select(t2 => new AnswerStudent { AnswerPic = t2.AnswerPic, Id = t2.Id, IsAnswer = t2.IsAnswer, Name = t2.Name }));
                            studentGuid = i;
                            break;
                        }
                        // Stops at the first group that contains the student.
                        if (studentGuid != -1)
                        {
                            break;
                        }
                    }

                    if (studentGuid == -1)
                    {
                        return;
                    }

                    var subQuestion = _questionDetailViewModel.QuestionSubActivity;
                    ShowWatchStudentAnswerControlControl();
                    // When the watch control rejects the arguments, a toast is shown and the
                    // control is taken down again.
                    if (!_watchStudentAnswerControlControl.Config(subQuestion, studentDatas, studentGuid, _isCloud))
                    {
                        Toaster.Toast(this, "传入参数错误", false);
                        HideWatchStudentAnswerControlControl();
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates the child control on first use and hosts it in the content control; while it
        /// stays open, later clicks reuse it.
        /// </summary>
        private void ShowWatchStudentAnswerControlControl()
        {
            if (_watchStudentAnswerControlControl == null)
            {
                _watchStudentAnswerControlControl = new TeacherActivityWatchStudentAnswerControl();
                _watchStudentAnswerControlControl.Complete += _watchStudentAnswerControlControl_Complete;
                WatchStudentAnswerControlControl.Content = _watchStudentAnswerControlControl;
            }
            WatchStudentAnswerControlControl.Visibility = Visibility.Visible;
        }

        private void _watchStudentAnswerControlControl_Complete()
        {
            HideWatchStudentAnswerControlControl();
        }

        /// <summary>
        /// Unsubscribes and drops the child control, so the next open builds a fresh one.
        /// </summary>
        private void HideWatchStudentAnswerControlControl()
        {
            if (_watchStudentAnswerControlControl != null)
            {
                _watchStudentAnswerControlControl.Complete -= _watchStudentAnswerControlControl_Complete;

                WatchStudentAnswerControlControl.Content = null;

                _watchStudentAnswerControlControl = null;
            }
            WatchStudentAnswerControlControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reloads the current item at once instead of waiting for the timer.
        /// </summary>
        private void OnTryLoadTestTotal()
        {
            ShowLayout(LoadState.Loading);

            LoadQuestionInfo(_currentItem);
        }

        /// <summary>
        /// Switches to the question view and reloads the current item through the timer.
        /// </summary>
        private void OnSelectQuestionGrid(object sender, RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = Visibility.Collapsed;
            QuestionGrid.Visibility = Visibility.Visible;

            ShowTurnLeftRightButton(_index, _loadedBrowser);
            SelectedQuestionByIndex(_index);
        }

        /// <summary>
        /// Switches to the total view, which is filled through the view model without the browser
        /// or any download.
        /// </summary>
        private void OnSelectTotalGrid(object sender, RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = Visibility.Visible;
            QuestionGrid.Visibility = Visibility.Collapsed;

            SelectTotalByIndex(_index);
        }

        private void SelectedQuestionByIndex(int index)
        {
            _currentItem = _activityAnswerTotalInfosItems[index];

            SetPassedTime(_currentItem.PassedTime);

            _delayTimer.Start();
        }

        private void ShowTestTotalLoadWaiting(bool visible, bool? loading = null)
        {

        }

        /// <summary>
        /// Besides calling the waiting helper, it sets the state on the waiting control; Repeat is
        /// the state set when a command fails.
        /// </summary>
        public void ShowLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowTestTotalLoadWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    ShowTestTotalLoadWaiting(true, false);
                    break;
                case LoadState.Complete:
                    ShowTestTotalLoadWaiting(false);
                    break;
            }
            TestTotalLoadWaiting.State = state;
        }

        /// <summary>
        /// Resets the view model and fills it for the given item. The local path is synchronous: it
        /// renders the question and answer package 0 and ends at Complete even when the question is
        /// missing. The cloud path leaves the layout for the command and download callbacks to
        /// finish.
        /// </summary>
        private void LoadQuestionInfo(ActivityAnswerTotalInfos item)
        {
            SetQuestionNo(item);
            _questionDetailViewModel.Reset();
            _questionDetailViewModel.Index = item.Index;

            var subActivity = item.QuestionSubActivity;
            _questionDetailViewModel.QuestionSubActivity = subActivity;

            if (!_isCloud)
            {
                var questionGuid = subActivity.QuestionGuid();
                var questionLibrary = App.LocalDradarelCourseManager().QuestionLibrary();
                var question = questionLibrary.Find(questionGuid);

                if (question != null)
                {
                    _questionDetailViewModel.SetQuestionInfo(question);
                    LoadQuestionByBrowser(question, _loadedBrowser);

                    var answerPackage = subActivity.QuestionAnswer(0);
                    _questionDetailViewModel.AnswerPackage = answerPackage;
                    LoadAnswerPackageByBrowser(answerPackage, _loadedBrowser);
                }
                else
                {
                    Toaster.Toast(this, "包含的本地试题已经被删除！", false);
                }

                ShowLayout(LoadState.Complete);
            }
            else
            {
                // The guid of sub-question 0 is stored so the download handler can find the
                // question after the download finishes.
                var guid = item.QuestionSubActivity.GetSubQuestionByIndex(0).QuestionGuid();
                _questionDetailViewModel.Guid = guid;
                PostNewGetActivityQuestionInfoCommand(guid);
            }
        }

        private void PostNewGetActivityQuestionInfoCommand(string guid)
        {
            var cmd = new CommandOfGetActivityQuestionDownloadByGuid { UriParam = guid };
            cmd.NotifyResult += GetActivityQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failed command sets Repeat and shows the error. On success, the question is downloaded
        /// into the cache course library, with the shared handler attached. Exceptions are only
        /// logged, so the layout keeps its last state.
        /// </summary>
        private void GetActivityQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLayout(LoadState.Repeat);
                    Toaster.Toast(this, cmd.GetErrorMessage(), false);
                    return;
                }
                // Complete is set before the download starts; the download handler sets the layout
                // again when it finishes.
                ShowLayout(LoadState.Complete);
                var questionDetailModel = (QuestionDetailModel)cmd.Model;
                var courseMgr = App.CacheDradarelCourseManager();
                var questionLibrary = courseMgr.QuestionLibrary();
                if (questionLibrary == null)
                {
                    ShowLayout(LoadState.Repeat);
                    Toaster.Toast(this, "QuestionManager不能为空。", false);
                    return;
                }

                var questionInfo = new QuestionTaskInfo(questionDetailModel);
                var task = new FcQuestionDownloadTask(questionInfo, questionLibrary, DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        private void PostNewGetAnswerPackageInfoCommand(string answerPackageGuid)
        {
            var cmd = new CommandOfGetActivitySubjectiveAnswerDownload { UriParam = answerPackageGuid };
            cmd.NotifyResult += GetAnswerPackageInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Builds the answer-package download from the returned guid and version. Its URL is the
        /// subjective file root URL with the answer file name appended. The package lands in the
        /// app-wide answer package manager, where the download handler looks it up by the guid
        /// stored earlier.
        /// </summary>
        private void GetAnswerPackageInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLayout(LoadState.Repeat);
                    Toaster.Toast(this, cmd.GetErrorMessage(), false);
                    return;
                }

                var tmpModel = (ActivityAnswerDownInfoModel)cmd.Model;

                var downloadInfo = new FcAnswerPackageDownloadTask(tmpModel.SubjectiveGuid, (int)tmpModel.SubjectiveVersion, VeldaRel.ViewModel.Account.PublicBusiness.RootUrlListModel.SubjectiveFileUrl + tmpModel.AnswerFileName, App.AnswerPackageManager(), DradarelDownloader.Instance());
                downloadInfo.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                downloadInfo.Start();

            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// SelectTotalByIndex hides Previous at index 0, so this button only shows where a lower
        /// item exists.
        /// </summary>
        private void OnPrevious(object sender, RoutedEventArgs e)
        {
            var index = _index - 1;
            SelectTotalByIndex(index);
        }

        /// <summary>
        /// SelectTotalByIndex hides Next at the last index, so this button only shows where a
        /// higher item exists.
        /// </summary>
        private void OnNext(object sender, RoutedEventArgs e)
        {
            var index = _index + 1;
            SelectTotalByIndex(index);
        }

        /// <summary>
        /// With 5 items, index 0 hides Previous and index 4 hides Next. It updates the header and
        /// used time and hands the sub-activity and small number to the view model. Exceptions are
        /// logged.
        /// </summary>
        private void SelectTotalByIndex(int index)
        {
            try
            {
                _index = index;
                PreviousButton.Visibility = index == 0 ? Visibility.Collapsed : Visibility.Visible;
                NextButton.Visibility = index < _activityAnswerTotalInfosItems.Count - 1 ? Visibility.Visible : Visibility.Collapsed;

                ShowLayout(LoadState.Complete);
                var info = _activityAnswerTotalInfosItems[index];

                var str = TimeConverter.SecondToMinuteString(info.PassedTime);
                UsedTimeTextBlock.Text = str;
                SetQuestionNo(info);

                _questionDetailViewModel.SetQuestionActivity(info.QuestionSubActivity, info.SmallQuestionNo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Stores the question before the loaded check, so a later frame load can render it. Once
        /// the page is ready, it first sets whether the correct answer is shown, then loads the
        /// render JSON.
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
            var showCorrectAnswer = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showCorrectAnswer);

            var json = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, json);
        }

        /// <summary>
        /// Same pattern as LoadQuestionByBrowser: the package is stored first and only sent to the
        /// page once it has loaded.
        /// </summary>
        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            _answerPackage = answerPackage;
            if (!loadedBrowser)
            {
                return;
            }
            if (answerPackage == null)
            {
                return;
            }

            var json = answerPackage.Json();
            ChromiumBrowserFunc.LoadAnswer(Chromium, json, false);
        }

        /// <summary>
        /// CefSharp raises this off the WPF UI thread, so the work is posted to the dispatcher. The
        /// loaded flag is passed as true explicitly because _loadedBrowser is set only at the end,
        /// after the stored question and package are replayed.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowTurnLeftRightButton(_index, true);
                ChromiumBrowserFunc.SetModeTeacher(Chromium);
                ChromiumBrowserFunc.ShowQuestionTeacherWatchComment(Chromium);
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerPackage, true);
                _loadedBrowser = true;
            }));
        }

        /// <summary>
        /// Host listeners are notified only if any are attached.
        /// </summary>
        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }

        /// <summary>
        /// Scrolls by the raw wheel delta; e.g. a positive delta of 120 moves the offset back 120,
        /// scrolling up.
        /// </summary>
        private void PanelScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var verticalOffset = PanelScrollViewer.VerticalOffset;
            PanelScrollViewer.ScrollToVerticalOffset(verticalOffset - e.Delta);
        }
    }
}
