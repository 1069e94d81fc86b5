/*
 * Read-only viewer for a student's test questions rendered in an embedded Chromium page, with a
 * popup list for switching between the review entry, the user's own answer and classmates'
 * commented answers. Config builds one ActivityQuestionTotalItem per question subactivity.
 * Selecting a question starts a delay timer whose tick requests the question's download info, and
 * that result starts a question download. When the download completes, the question is rendered
 * and the comment list is filled. Choosing a list entry requests that student's answer package,
 * which is then rendered over the question. Content arriving before the page has loaded is only
 * stored, and the frame-load handler replays it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CefSharp.Wpf;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Activity;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;

namespace VeldaRel.Views.Common.ClassTest.Student
{
    /// <summary>
    /// StudentWatchActivityQuestionMarkControl.xaml 的交互逻辑
    /// </summary>
    public partial class StudentWatchActivityQuestionMarkControl
    {
        public StudentWatchActivityQuestionMarkControl()
        {
            InitializeComponent();
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// One completion handler serves both download kinds, told apart by task type, and a
        /// failure shows a toast and stops. The question is looked up by the current item's guid at
        /// completion time, not at request time. Filling the comment list sets SelectedIndex, which
        /// raises InfoSelector_OnSelectionChanged and so requests the answer package.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(Bridger.Download.DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (task.TaskType() == DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion)
            {
                if (!suc)
                {
                    Toaster.Toast(this, "测验题下载失败。\r\n" + errorDescription);
                    return;
                }
                // The generic task is rewrapped from its native pointer to reach the
                // question-specific QuestionManager.
                var questionTask = new DradarelQuestionDownloadTask(task.Ptr());
                var manager = questionTask.QuestionManager();
                if (manager == null)
                    return;
                var question = manager.Find(_currentItem.QuestionGuid);
                if (question == null)
                    return;
                LoadQuestionByBrowser(question, _loadedBrowser);
                ShowLayout(LoadState.Complete);
                ConfigCommentStudentList(_currentItem.CommentStudentList, _currentItem.CurrentStudentId);
            }
            else
            {
                if (!suc)
                {
                    Toaster.Toast(this, "答题包下载失败。\r\n" + errorDescription);
                    return;
                }
                var package = App.AnswerPackageManager().Find(_currentItem.AnswerPackageGuid);
                if (package == null)
                    return;
                LoadAnswerPackageByBrowser(package, _loadedBrowser);
            }
        }

        private readonly ObservableCollection<ActivityQuestionTotalItem> _activityQuestionTotalItems =
            new ObservableCollection<ActivityQuestionTotalItem>();

        /// <summary>
        /// SelectedQuestion starts this timer instead of loading at once. The tick reads
        /// _currentItem when it fires, not when Start was called.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        private bool _delayTimer_TimerTick()
        {
            LoadQuestionInfo();
            return true;
        }

        /// <summary>
        /// Position of the current question in _activityQuestionTotalItems. TurnPage only moves it
        /// within the collection's bounds.
        /// </summary>
        private int _index;

        private ActivityQuestionTotalItem _currentItem;

        private DradarelQuestion _dradarelQuestion;
        private DradarelAnswerPackage _answerPackage;

        /// <summary>
        /// False until the Chromium frame first finishes loading. While false, the render methods
        /// only store their argument in a field.
        /// </summary>
        private bool _loadedBrowser;

        /// <summary>
        /// bigNo is 1-based because SetActivity sets BigQuestionNo to i + 1, so bigNo 3 selects
        /// index 2. If no item matches, _index keeps its previous value. An activity that is null,
        /// or a bigNo of 0, leaves the control unchanged.
        /// </summary>
        public void Config(DradarelActivity activity, int bigNo)
        {
            if (activity == null || bigNo == 0)
                return;

            ConfigChromium();

            _activityQuestionTotalItems.Clear();

            SetActivity(activity);
            for (int i = 0; i < _activityQuestionTotalItems.Count; i++)
            {
                if (_activityQuestionTotalItems[i].BigQuestionNo == bigNo)
                {
                    _index = i;
                    break;
                }
            }

            SelectQuestionByIndex(_index);
        }

        /// <summary>
        /// Id 0 stands for the review entry, and the logged-in user's own id labels their own
        /// answer. Any other id is resolved to a name through the class.
        /// </summary>
        private string GetStudentName(DradarelClass inClass, int id)
        {
            string name;
            if (id == 0)
                name = "讲评";
            else if (id == UserConfigInfos.Instance().Id)
                name = "我的作答";
            else
                name = inClass.GetStudentName(id);

            return name;
        }

        /// <summary>
        /// Appends to the item collection without clearing it, so callers clear it first, as Config
        /// does. Each item's comment list comes from the subactivity's commented-student list for
        /// the logged-in user, and each entry carries that student's answer package guid.
        /// </summary>
        public void SetActivity(DradarelActivity activity)
        {
            var count = activity.SubactivityCount();

            var inClass = activity.Class();
            for (int i = 0; i < count; i++)
            {
                var subActivity = activity.QuestionSubActivity(i);

                var dradarelList = subActivity.CommentedStudentList(UserConfigInfos.Instance().Id);
                var list = dradarelList.Select(t => new StudentAnswerCommentInfoItem()
                {
                    Id = t,
                    Name = GetStudentName(inClass, t),
                    AnswerPackageGuid = subActivity.QuestionAnswerGuid(t)
                }).ToList();

                var item = new ActivityQuestionTotalItem()
                {
                    Index = i,
                    QuestionGuid = subActivity.QuestionGuid(),
                    SubActivityGuid = subActivity.Guid(),
                    BigQuestionNo = i + 1,
                    CommentStudentList = list,
                    QuestionSubActivity = subActivity,
                };
                _activityQuestionTotalItems.Add(item);
            }
        }

        /// <summary>
        /// In this overload the items carry only an index and a question guid, with no comment list
        /// or subactivity. The Chromium page is not configured here, and index must lie within
        /// items.
        /// </summary>
        public void Config(IList<ActivityTestAnswerInfos> items, int index)
        {
            if (items == null || items.Count == 0)
                return;

            Visibility = Visibility.Visible;

            _activityQuestionTotalItems.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                var item = new ActivityQuestionTotalItem()
                {
                    Index = i,
                    QuestionGuid = items[i].QuestionGuid,
                };

                _activityQuestionTotalItems.Add(item);
            }
            SelectedQuestion(_activityQuestionTotalItems[index]);
        }

        /// <summary>
        /// An empty list shows "未作答" and clears the selection. Otherwise the entry whose Id equals
        /// curStudentId is selected, falling back to the first. For example, with ids [0, 12, 37],
        /// curStudentId 37 selects index 2, while 5 selects index 0.
        /// </summary>
        private void ConfigCommentStudentList(IList<StudentAnswerCommentInfoItem> list, int curStudentId)
        {
            if (list.Count <= 0)
            {
                NameTextBlock.Text = "未作答";
                CommentInfoListBox.ItemsSource = null;
                CommentInfoListBox.SelectedIndex = -1;
            }
            else
            {
                CommentInfoListBox.ItemsSource = list;

                int index = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].Id == curStudentId)
                    {
                        index = i;
                        break;
                    }
                }
                CommentInfoListBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// The popup closes on any selection. The question is re-rendered from the cached course
        /// question library, then the chosen student is recorded and the answer package info for
        /// their id is requested.
        /// </summary>
        private void InfoSelector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InfoPopup.IsOpen = false;

            var lb = (ListBox) sender;

            var item = lb.SelectedItem as StudentAnswerCommentInfoItem;
            if (item == null)
                return;

            NameTextBlock.Text = item.Name;

            var manager = App.CacheDradarelCourseManager().QuestionLibrary();

            LoadQuestionByBrowser(manager.Find(_currentItem.QuestionGuid), _loadedBrowser);

            _currentItem.CurrentStudentId = item.Id;
            _currentItem.AnswerPackageGuid = _currentItem.QuestionSubActivity.QuestionAnswerGuid(item.Id);
            PostNewGetAnswerPackageInfoCommand(_currentItem.AnswerPackageGuid);
        }

        /// <summary>
        /// Unlike SelectedQuestion alone, which the list overload of Config uses, this also clears
        /// the page content before the new question loads.
        /// </summary>
        private void SelectQuestionByIndex(int index)
        {
            _index = index;

            ShowLayout(LoadState.Loading);
            ClearQuestionContent(_loadedBrowser);

            SelectedQuestion(_activityQuestionTotalItems[index]);
        }

        private void SelectedQuestion(ActivityQuestionTotalItem item)
        {
            if(item == null)
                return;

            _currentItem = item;

            _delayTimer.Start();
            ShowLayout(LoadState.Loading);
        }

        /// <summary>
        /// 显示布局
        /// </summary>
        /// <param name="state"></param>
        public void ShowLayout(LoadState state)
        {
            QuestionLoadingWaiting.State = state;
        }

        private void LoadQuestionInfo()
        {
            ShowLayout(LoadState.Loading);

            PostNewGetActivityQuestionInfoCommand(_currentItem.QuestionGuid);
        }

        private void PostNewGetActivityQuestionInfoCommand(string guid)
        {
            // A new command is created and subscribed on every call, and its result arrives in
            // GetActivityQuestionInfo_NotifyResult.
            var cmd = new CommandOfGetActivityQuestionDownloadByGuid { UriParam = guid };

            cmd.NotifyResult += GetActivityQuestionInfo_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failure shows the Repeat state for retry. The layout is set to Complete before the
        /// question library check, which can revert it to Repeat. Exceptions are logged and
        /// swallowed, leaving the layout as last set.
        /// </summary>
        private void GetActivityQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLayout(LoadState.Repeat);
                    Toaster.Toast(this, cmd.GetErrorMessage());
                    return;
                }
                ShowLayout(LoadState.Complete);
                var result = (Business.Model.QuestionDetailModel)cmd.Model;
                var manager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (manager == null)
                {
                    ShowLayout(LoadState.Repeat);
                    Toaster.Toast(this, "QuestionManager不能为空。");
                    return;
                }
                var info = new QuestionTaskInfo(result);

                var task = new FcQuestionDownloadTask(info, manager, DradarelDownloader.Instance());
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
            var cmd = new CommandOfGetActivitySubjectiveAnswerDownload {UriParam = answerPackageGuid};

            cmd.NotifyResult += GetAnswerPackageInfo_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void GetAnswerPackageInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    Toaster.Toast(this, cmd.GetErrorMessage());
                    return;
                }
                var result = (Business.Model.ActivityAnswerDownInfoModel)cmd.Model;

                // The server's SubjectiveGuid replaces the item's guid so the completion handler
                // finds the package under it. The download URL is SubjectiveFileUrl followed by
                // AnswerFileName.
                _currentItem.AnswerPackageGuid = result.SubjectiveGuid;

                var task = new FcAnswerPackageDownloadTask(result.SubjectiveGuid, (int)result.SubjectiveVersion,
                    ViewModel.Account.PublicBusiness.RootUrlListModel.SubjectiveFileUrl + result.AnswerFileName, App.AnswerPackageManager(),
                    DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        #region Chromium

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // The items are cleared before OnComplete disposes the browser.
            _activityQuestionTotalItems.Clear();
            OnComplete();
        }

        /// <summary>
        /// Skipped once the page has loaded. Otherwise it points the browser at the question page
        /// and exposes callbackObj to page script, whose TurnLeft and TurnRight events call
        /// TurnPage.
        /// </summary>
        private void ConfigChromium()
        {
            if(_loadedBrowser)
                return;

            Chromium.Address = SitePathConst.QuestionHtml;

            var questionHtmlCallbackObjectForJs = new QuestionHtmlCallbackObjectForJs();
            questionHtmlCallbackObjectForJs.TurnLeft += Obj_TurnLeft;
            questionHtmlCallbackObjectForJs.TurnRight += Obj_TurnRight;
            Chromium.RegisterJsObject("callbackObj", questionHtmlCallbackObjectForJs);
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
        /// Out-of-range moves keep the index but still reselect and reload the same question. For
        /// example, with 3 items at index 2, turning right gives 3, which is out of range, so the
        /// index stays 2.
        /// </summary>
        private void TurnPage(bool isLeft)
        {
            var newIndex = isLeft ? _index - 1 : _index + 1;
            _index = newIndex >= 0 && newIndex < _activityQuestionTotalItems.Count ? newIndex : _index;
            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            SelectQuestionByIndex(_index);
        }

        /// <summary>
        /// The left button is hidden on the first question and the right button on the last,
        /// compared by BigQuestionNo.
        /// </summary>
        private void ShowHtmlTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;

            var showLeft = _activityQuestionTotalItems[index].BigQuestionNo !=
                           _activityQuestionTotalItems.First().BigQuestionNo;

            var showRight = _activityQuestionTotalItems[index].BigQuestionNo !=
                            _activityQuestionTotalItems.Last().BigQuestionNo;

            ChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, showLeft, showRight);
        }

        /// <summary>
        /// The question is stored even before the page loads, so Chromium_FrameLoadEnd can replay
        /// it. A null question is stored but not rendered.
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

            bool answerEnable = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, answerEnable);

            var json = dradarelQuestion.GetRenderJson();

            ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
        }

        /// <summary>
        /// Student-answer display is enabled only for a non-zero student id, meaning it is off for
        /// the review entry.
        /// </summary>
        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            _answerPackage = answerPackage;

            if (!loadedBrowser)
                return;

            if (answerPackage == null)
            {
                return;
            }

            string json = answerPackage.Json();
            ChromiumBrowserFunc.LoadAnswer(Chromium, json, false);

            ChromiumBrowserFunc.ShowQuestionStudentAnswer(Chromium, _currentItem.CurrentStudentId != 0);
        }

        private void ClearQuestionContent(bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;

            ChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }

        /// <summary>
        /// CefSharp raises FrameLoadEnd off the UI thread, so the work is posted to the dispatcher.
        /// The stored question and answer are replayed before _loadedBrowser is set.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowHtmlTurnLeftRightButton(_index, true);
                ChromiumBrowserFunc.ShowQuestionStudentWatchMark(Chromium);
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerPackage, true);
                _loadedBrowser = true;
            }));
        }

        #endregion

        private void SelectCommentListButton_OnClick(object sender, RoutedEventArgs e)
        {
            InfoPopup.IsOpen = true;
        }

        public event CompleteEventHandle Complete;

        /// <summary>
        /// The browser is disposed before listeners run, so this control cannot render after
        /// Complete.
        /// </summary>
        protected virtual void OnComplete()
        {
            Chromium.Dispose();

            if (Complete != null)
                Complete();
        }
    }
}
