/*
 * Shows a teacher the per-question results of a class test, one item of a flattened list of big
 * and small questions at a time, with a statistics view and a rendered-question view. Config
 * stores the list and selects an item. Selecting, paging or switching views sets _questionId and
 * starts the delay timer. Its tick reads TotalButton: when checked it requests the answer
 * statistics, otherwise it requests the question details. Those details drive a question download
 * whose result is rendered in the embedded Chromium page, and clicking a student opens a marking
 * control whose changes trigger a statistics reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.ViewModel.Answer;
using VeldaRel.ViewModel.Total;
using VeldaRel.Bridger;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;

namespace VeldaRel.Views.Teacher.MyClass.Course
{
    /// <summary>
    /// Interaction logic for QuestionTestTotalControl.xaml
    /// </summary>
    public partial class QuestionTestTotalControl
    {
        /// <summary>
        /// Bound to AnswerTotalGrid in the constructor; it is reset and refilled for each selected
        /// item.
        /// </summary>
        private readonly QuestionTotalDetailViewModel _questionTotalDetailViewModel = new QuestionTotalDetailViewModel();
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Guards the Loaded handler so the timer tick is subscribed once even if Loaded fires
        /// again.
        /// </summary>
        private bool _loaded;
        private int _courseId;
        private int _classId;
        private IList<QuestionTestTotalItemInfo> _totalInfosList;
        private int _questionId;
        private QuestionMarkingControl _markingControl;
        /// <summary>
        /// Last downloaded question, kept so it can be rendered once the browser page has finished
        /// loading.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Set only after the first FrameLoadEnd; until then rendering and the page's turn buttons
        /// are skipped.
        /// </summary>
        private bool _loadedBrowser;
        /// <summary>
        /// Position of the current item in _totalInfosList; -1 only briefly inside Config before an
        /// item is selected.
        /// </summary>
        private int _index;
        public QuestionTestTotalControl()
        {
            InitializeComponent();
            AnswerTotalGrid.DataContext = _questionTotalDetailViewModel;
        }

        /// <summary>
        /// Resolves the downloaded question by the Guid that QuestionInfos_NotifyResult stored on
        /// the view model. It then fills the view model and renders it, returning silently if the
        /// manager or question is missing.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ToastMessage("测验题下载失败。\r\n" + errorDescription);
                return;
            }
            var qTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            var dradarelQuestionManager = qTask.QuestionManager();
            if (dradarelQuestionManager == null) return;
            var dradarelQuestion = dradarelQuestionManager.Find(_questionTotalDetailViewModel.QuestionGuid);
            if (dradarelQuestion == null) return;
            _questionTotalDetailViewModel.SetQuestionInfo(dradarelQuestion, false);
            LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);
        }

        private void QuestionTotalControl_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // WPF raises Loaded each time the control re-enters the visual tree, so without this
            // guard the tick handler would be attached more than once.
            if (_loaded) return;
            _loaded = true;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        public void LoadTestDetailsAnswerTotal()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewTestDetailsAnswerTotalCommand(_classId, _courseId, _questionId);
        }

        /// <summary>
        /// Both views share this deferred load. The checked state of TotalButton at tick time
        /// decides whether statistics or the question body are fetched.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            if (TotalButton.IsChecked.HasValue && TotalButton.IsChecked.Value)
                LoadTestDetailsAnswerTotal();
            else
                PostNewQuestionInfosCommand(_questionId);
            return true;
        }

        private void OnGoBack(object sender, System.Windows.RoutedEventArgs e)
        {
            ((App)App.Current).DoResetScrollViewerPos();
            // Clears the same list object that the caller passed to Config.
            _totalInfosList?.Clear();
            Chromium.Dispose();
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }

        /// <summary>
        /// Returns without changes when the list is empty or index is not below Count. The JS
        /// callback object is registered only while the browser has not loaded yet.
        /// </summary>
        public void Config(int classId, int courseId, IList<QuestionTestTotalItemInfo> totalInfosList, int index)
        {
            if ((totalInfosList.Count == 0) || (!(totalInfosList.Count > index)))return;
            if (!_loadedBrowser)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
                var obj = new QuestionHtmlCallbackObjectForJs();
                obj.TurnLeft += Obj_TurnLeft;
                obj.TurnRight += Obj_TurnRight;
                Chromium.RegisterJsObject("callbackObj", obj, true);
            }
            ((App)App.Current).DoResetScrollViewerPos();
            _index = -1;
            _courseId = courseId;
            _classId = classId;
            _totalInfosList = totalInfosList;
            // Checking TotalButton makes the timer tick started by SelectTotalByIndex fetch
            // statistics rather than the question body.
            TotalButton.IsChecked = true;
            AnswerTotalGrid.Visibility = System.Windows.Visibility.Visible;
            QuestionGrid.Visibility = System.Windows.Visibility.Collapsed;
            SelectTotalByIndex(index);
            SetBigQuestionCount(_totalInfosList);
        }

        private void SetQuestionNo(QuestionTestTotalItemInfo infos)
        {
            IndexTextRun.Text = $@"第{infos.BigQuestionNo}题";
            // Example: BigQuestionNo 3 and SmallQuestionNo 2 give "第3-2题"; a SmallQuestionNo of 0
            // clears this text.
            QuestionNoTextBlock.Text = infos.SmallQuestionNo == 0 ? string.Empty : $@"第{infos.BigQuestionNo}-{infos.SmallQuestionNo}题";
        }

        private void SetBigQuestionCount(IList<QuestionTestTotalItemInfo> list)
        {
            var total = 0;
            if (list != null && list.Count > 0)
            {
                // Takes the last item's big number as the count, so the list is expected in
                // ascending big-question order. For example, numbers 1,1,2,3 give "共3题".
                total = list.Last().BigQuestionNo;
            }
            CountTextRun.Text = $@"共{total}题";
        }

        void Obj_TurnLeft(string msg)
        {
            TurnPage(true);
        }

        void Obj_TurnRight(string msg)
        {
            TurnPage(false);
        }

        /// <summary>
        /// Moves by whole big questions from the browser's turn buttons. When no neighbour exists,
        /// the helper returns -1 and _index stays where it was.
        /// </summary>
        private void TurnPage(bool isLeft)
        {
            var index = isLeft ? LastBigQuestion(_index) : NextBigQuestion(_index);
            _index = index != -1 ? index : _index;
            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            _questionId = _totalInfosList[_index].Id;
            SetQuestionNo(_totalInfosList[_index]);
            // TotalButton is normally unchecked in the question view, so this tick reloads the
            // question body for the new id.
            _delayTimer.Start();
        }

        #region 测验结题题目信息

        private void PostNewQuestionInfosCommand(int questionId)
        {
            var testQuestionsCmd = new CommandOfTestDetailsQuestionInfosOfMyClassInTeacher()
            {
                UriParam = questionId
            };
            testQuestionsCmd.NotifyResult += QuestionInfos_NotifyResult;
            BusinessCommandManager.Start(testQuestionsCmd);
        }

        private void QuestionInfos_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                // The model's Guid is saved first because the download callback looks the question
                // up by it.
                var list = (QuestionDetailModel)cmd.Model;
                _questionTotalDetailViewModel.QuestionGuid = list.Guid;
                var dradarelQuestionManager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (dradarelQuestionManager == null)
                {
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                var qTask = new QuestionTaskInfo(list);
                // Completion is reported through _dradarelDownloader_DownloadCompleted, which
                // renders the result.
                var task = new FcQuestionDownloadTask(qTask, dradarelQuestionManager, DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception e)
            {
                // Failures inside the handler are only logged, so the view keeps its previous
                // content.
                LogHelper.WriteException(e);
            }
        }
        #endregion

        #region 测验结题题目统计信息加载
        private void PostNewTestDetailsAnswerTotalCommand(int classId,int courseId,int questionId)
        {
            var testQuestionsCmd = new CommandOfTestDetailsAnswerTotalOfMyClassInTeacher
            {
                UriParam = new ClassCourseQuestionStatDetailParam()
                {
                    ClassId = classId,
                    CourseId = courseId,
                    QuestionId = questionId
                }
            };
            testQuestionsCmd.NotifyResult += AnswerTotal_NotifyResult;
            BusinessCommandManager.Start(testQuestionsCmd);
        }

        private void AnswerTotal_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // Repeat switches the waiting layout to its retry state, whose action is
                    // OnTryLoadTestTotal.
                    ShowLoadStateLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                ShowLoadStateLayout(LoadState.Complete);
                var list = (IList<ClassCourseQuestionStatDetailModel>)cmd.Model;
                if (list == null || list.Count == 0)
                {
                    ToastMessage("暂无答题统计信息.");
                    return;
                }
                // Replaces rather than appends, so the rows from a previous item do not remain.
                _questionTotalDetailViewModel.Items.Clear();
                _questionTotalDetailViewModel.Add(list);
                if (AnswerListBox.Items.Count > 0)
                {
                    AnswerListBox.ScrollIntoView(AnswerListBox.Items[0]);
                }
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Caller must pass a valid index. Previous is hidden on the first item and Next on the
        /// last, so those handlers stay in range.
        /// </summary>
        private void SelectTotalByIndex(int index)
        {
            _index = index;
            PreviousButton.Visibility = index <= 0 ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            NextButton.Visibility = index < _totalInfosList.Count - 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            OnSelectItemChanged(_totalInfosList[index]);
        }

        private void OnSelectItemChanged(QuestionTestTotalItemInfo info)
        {
            SetQuestionNo(info);
            // Reset runs before the new item's type and ratios are copied in, so no values from
            // the previous item survive.
            _questionTotalDetailViewModel.Reset();
            _questionTotalDetailViewModel.QuestionType = info.QuestionType;
            _questionTotalDetailViewModel.Id = info.Id;
            _questionTotalDetailViewModel.CorrentRatio = info.CorrentRatio;
            _questionTotalDetailViewModel.AnswerRatio = info.AnswerRatio;
            _questionId = info.Id;
            _delayTimer.Start();
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            TestTotalLoadWaiting.State = state;
        }

        private void OnTryLoadTestTotal()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewTestDetailsAnswerTotalCommand(_classId, _courseId, _questionId);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message, null, false, placement: System.Windows.Controls.Primitives.PlacementMode.Center, interval: 2000);
        }
        #endregion

        private void OnClickStudentName(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only survey and subjective questions have student answers to open. Other types, and
            // students without an answer picture, are ignored.
            if (_questionTotalDetailViewModel.QuestionType != QuestionType.Survey && _questionTotalDetailViewModel.QuestionType != QuestionType.Subjective)
                return;
            var studentItem = ((System.Windows.Controls.Button)sender).Tag as AnswerStudent;
            if (studentItem == null)return;
            var studentAnswerPic = studentItem.AnswerPic;
            if (string.IsNullOrWhiteSpace(studentAnswerPic))return;
            var list = new List<AnswerStudent>();
            var setIndex = -1;
            var answerType = -1;
            // Finds the answer group containing the clicked student and copies that group's
            // students. Its position becomes the start index for the marking control. If the id
            // appears in several groups, the last group wins because only the inner loop breaks.
            foreach (var answerItem in _questionTotalDetailViewModel.Items)
            {
                for (var i = 0; i < answerItem.StudentItems.Count; i++)
                {
                    if (studentItem.Id != answerItem.StudentItems[i].Id) continue;
                    list = answerItem.StudentItems.Select(t2 => new AnswerStudent
                    {
                        AnswerPic = t2.AnswerPic,
                        Id = t2.Id,
                        IsAnswer = t2.IsAnswer,
                        Name = t2.Name
                    }).ToList();
                    setIndex = i;
                    answerType = answerItem.Answer;
                    break;
                }
            }
            // Leaves when the student was not found or the group's Answer value is -2 or lower.
            if (answerType <= -2 || setIndex == -1) return;
            // Marking is allowed only for subjective questions on a big question itself, meaning
            // SmallQuestionNo is 0.
            OnWatchStudentAnswer(list, setIndex, _classId, _courseId, _questionId, _questionTotalDetailViewModel.QuestionType, _questionTotalDetailViewModel.QuestionType == QuestionType.Subjective && _totalInfosList[_index].SmallQuestionNo == 0);
        }

        protected virtual void OnWatchStudentAnswer(List<AnswerStudent> list, int index, int classId, int courseId, int questionId, QuestionType type, bool canMark)
        {
            ShowQuestionMarkingControl();
            _markingControl.Config(list, index, classId, courseId, questionId, canMark);
        }

        /// <summary>
        /// Creates the marking view once and reuses it until HideWhiteboardQuestionMarkingControl
        /// removes it and clears the field.
        /// </summary>
        private void ShowQuestionMarkingControl()
        {
            if (_markingControl != null) return;
            _markingControl = ViewManager.Instance().Add<QuestionMarkingControl>();
            _markingControl.CompleteAnnotation += QuestionMarkingControl_OnCompleteAnnotation;
        }

        private void HideWhiteboardQuestionMarkingControl()
        {
            if (_markingControl == null) return;
            ViewManager.Instance().Remove(_markingControl);
            _markingControl.CompleteAnnotation -= QuestionMarkingControl_OnCompleteAnnotation;
            _markingControl = null;
        }

        private void QuestionMarkingControl_OnCompleteAnnotation(bool changed)
        {
            if (changed)
            {
                // A changed annotation can alter the statistics, so they are reloaded before the
                // marking view is closed.
                LoadTestDetailsAnswerTotal();
            }
            HideWhiteboardQuestionMarkingControl();
        }

        private void OnSelectTotal(object sender, System.Windows.RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = System.Windows.Visibility.Visible;
            QuestionGrid.Visibility = System.Windows.Visibility.Collapsed;
            // Moves _index back to the first entry with the same big number. For example, with big
            // numbers 1,2,2,2 and _index 3, the loop stops at i=1, so statistics show the big
            // question.
            var info = _totalInfosList[_index];
            for (var i = 0; i < _index; i++)
            {
                if (info.BigQuestionNo != _totalInfosList[i].BigQuestionNo)continue;
                _index = i;
                break;
            }
            SelectTotalByIndex(_index);
        }

        private void OnSelectQuestion(object sender, System.Windows.RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = System.Windows.Visibility.Collapsed;
            QuestionGrid.Visibility = System.Windows.Visibility.Visible;
            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            var info = _totalInfosList[_index];
            LoadQuestionById(info.Id);
        }

        /// <summary>
        /// Returns the first index of the previous big question, or -1 if none. For example, with
        /// big numbers 1,1,2,2,3 and index 4, the backward scan stops at 3 (big 2). The forward
        /// scan then finds 2, the first entry numbered 2.
        /// </summary>
        private int LastBigQuestion(int index)
        {
            var lastIndex = -1;
            var curInfo = _totalInfosList[index];
            for (var j = index - 1; j >= 0; j--)
            {
                if (curInfo.BigQuestionNo == _totalInfosList[j].BigQuestionNo) continue;
                lastIndex = j;
                break;
            }
            if (lastIndex != -1)
            {
                for (var j = 0; j <= lastIndex; j++)
                {
                    if (_totalInfosList[lastIndex].BigQuestionNo != _totalInfosList[j].BigQuestionNo) continue;
                    lastIndex = j;
                    break;
                }
            }
            return lastIndex;
        }

        /// <summary>
        /// Returns the first index after index whose big number differs, or -1 if none. For
        /// example, with 1,1,2,2,3 and index 0 it returns 2.
        /// </summary>
        private int NextBigQuestion(int index)
        {
            var nextIndex = -1;
            var curInfo = _totalInfosList[index];
            for (var j = index + 1; j < _totalInfosList.Count; j++)
            {
                if (curInfo.BigQuestionNo == _totalInfosList[j].BigQuestionNo) continue;
                nextIndex = j;
                break;
            }
            return nextIndex;
        }

        /// <summary>
        /// Only records the id and defers the load to the timer tick.
        /// </summary>
        private void LoadQuestionById(int id)
        {
            _questionId = id;
            _delayTimer.Start();
        }

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion,bool loadedBrowser)
        {
            // Stored before the loaded check so Chromium_FrameLoadEnd can render it later if the
            // page is not ready yet.
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser) return;
            if (dradarelQuestion == null)
            {
                return;
            }
            var showAnswer = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            var rJson = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, rJson, "");
        }

        /// <summary>
        /// CefSharp raises FrameLoadEnd off the WPF UI thread, so the work is marshalled to the
        /// dispatcher before touching the control. Passing true explicitly lets the pending
        /// question render before _loadedBrowser is set.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            App.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowHtmlTurnLeftRightButton(_index, true);
                ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);
                LoadQuestionByBrowser(_dradarelQuestion, true);
                _loadedBrowser = true;
            }));
        }

        private void ShowHtmlTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser) return;
            // For example, with big numbers 1,2,3, index 0 hides left and shows right, and index 2
            // shows left and hides right.
            var showLeft = index > 0 && _totalInfosList[index].BigQuestionNo != _totalInfosList.First().BigQuestionNo;
            var showRight = index != -1 && _totalInfosList[index].BigQuestionNo != _totalInfosList.Last().BigQuestionNo;
            ChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, showLeft, showRight);
        }

        /// <summary>
        /// Steps one item, including small questions, unlike TurnPage, which skips whole big
        /// questions.
        /// </summary>
        private void OnPrevious(object sender, System.Windows.RoutedEventArgs e)
        {
            var index = _index - 1;
            SelectTotalByIndex(index);
        }

        private void OnNext(object sender, System.Windows.RoutedEventArgs e)
        {
            var index = _index + 1;
            SelectTotalByIndex(index);
        }

        private void PanelScrollViewer_OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var preOffset = PanelScrollViewer.VerticalOffset;
            // Applies the wheel delta directly to the offset, so a Delta of 120 scrolls up by 120
            // units.
            PanelScrollViewer.ScrollToVerticalOffset(preOffset - e.Delta);
        }
    }
}
