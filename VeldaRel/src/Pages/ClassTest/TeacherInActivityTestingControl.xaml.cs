/*
 * Runs the teacher's side of one live question sub-activity. Config binds the sub-activity, the
 * teacher session and the question, renders the question in the embedded Chromium browser and
 * starts a timer that refreshes the elapsed time. While the test runs, the end button shows; once
 * it ends, the comments button replaces it. Callers outside the control push refreshes through
 * UpdateStat(guid) and SetStateText. Clicking a student name opens either a marking overlay or a
 * read-only answer overlay. Going back or calling EndTest disposes the browser and raises
 * Complete.
 */
using CefSharp.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Controls.CommonQuestionChart;
using VeldaRel.CustomDialog;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.QuestionHtml;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// TeacherInActivityTestingControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherInActivityTestingControl : UserControl
    {
        /// <summary>
        /// Assigned in Config and dereferenced without null checks by most handlers, so Config must
        /// have run before any button or timer event fires.
        /// </summary>
        private Bridger.DradarelQuestionSubActivity _subActivity;
        /// <summary>
        /// True from Config until OnEndTest clears it; decides whether going back asks for
        /// confirmation and whether the browser hides correct answers.
        /// </summary>
        private bool _testing;
        /// <summary>
        /// Upper bound for paging in the statistics view; the Next button hides at
        /// _subQuestionCount - 1.
        /// </summary>
        private int _subQuestionCount;

        private Bridger.DradarelInClassTeacher _inClassTeacher;
        /// <summary>
        /// Number of students in the teacher's class, shown as the total next to the submitted
        /// count.
        /// </summary>
        private int _totalCount;

        /// <summary>
        /// Bound to AnswerTotalGrid; reset and given the new question on every Config.
        /// </summary>
        private readonly ActivityQuestionTotalDetailViewModel _totalDetailViewModel = new ActivityQuestionTotalDetailViewModel();
        private readonly DelayTimer _durationTimer = new DelayTimer(1000);

        private Bridger.DradarelActivity _activity;
        private TeacherActivityMarkControl _activityMarkControl;
        private TeacherActivityWatchStudentAnswerControl _watchStudentAnswerControl;

        private int _index;
        public TeacherInActivityTestingControl()
        {
            InitializeComponent();
            // Each tick only refreshes the elapsed-time text from the sub-activity.
            _durationTimer.TimerTick += _durationTimer_TimerTick;
            AnswerTotalGrid.DataContext = _totalDetailViewModel;
        }

        private bool _durationTimer_TimerTick()
        {
            UpdateDuration();
            return false;
        }

        /// <summary>
        /// The dialog result decides the outcome: 0 stops the sub-activity with false, -1 cancels
        /// and keeps the page open, and any other value stops it with true.
        /// </summary>
        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            if (_testing)
            {
                int chooseIndex = AskActivityMessageBox.Show(Application.Current.MainWindow, "测验进行中，是否结束本次测验？", "", true);
                if (0 == chooseIndex)
                {
                    _inClassTeacher?.StopQuestionSubActivity(_subActivity.Guid(), false);
                }
                else
                {
                    if (-1 == chooseIndex)
                    {
                        return;
                    }
                    _inClassTeacher?.StopQuestionSubActivity(_subActivity.Guid(), true);
                }

                // Whichever way the test is stopped, the timer stops before the page completes.
                _durationTimer.Stop();
                StateTextBlock.Text = "网络状态：结束";
            }
            StateTextBlock.Text = "网络状态：结束";
            OnComplete();
        }

        public event CompleteEventHandle Complete;
        /// <summary>
        /// Disposes the browser before notifying listeners, so the control cannot render questions
        /// after completing.
        /// </summary>
        protected virtual void OnComplete()
        {
            Chromium.Dispose();
            // The handler is copied to a local first so an unsubscribe between the check and the
            // call cannot cause a null invocation.
            CompleteEventHandle handle = Complete;
            handle?.Invoke();
        }
        /// <summary>
        /// Unlike going back, this keeps the page open and only swaps the end button for the
        /// comments button.
        /// </summary>
        private void OnEndTest(object sender, RoutedEventArgs e)
        {

            // Only the first click while testing notifies the teacher session; the button is also
            // disabled to block repeats.
            if (_testing)
            {
                _durationTimer.Stop();
                if (_inClassTeacher != null)
                {
                    _inClassTeacher.StopQuestionSubActivity(_subActivity.Guid(), false);
                    LogHelper.Write("Teacher StopQuestionSubActivity:" + _subActivity.Guid());
                }

                _testing = false;
                EndTestButton.IsEnabled = false;
                StateTextBlock.Text = "网络状态：结束";
            }
            ShowLayoutByState(false);
        }

        /// <summary>
        /// Opens the marking overlay for the whole sub-activity; if it rejects the sub-activity, a
        /// toast shows and the overlay closes again.
        /// </summary>
        private void OnComments(object sender, RoutedEventArgs e)
        {
            ShowTeacherActivityMarkControl();
            if (!_activityMarkControl.Config(_subActivity))
            {
                Toaster.Toast(this, "传入参数错误", false);
                HideTeacherActivityMarkControl();
            }
        }

        private void ShowLayoutByState(bool testing)
        {
            if (testing)
            {
                EndTestButton.Visibility = Visibility.Visible;
                CommentsButton.Visibility = Visibility.Collapsed;

            }
            else
            {
                EndTestButton.Visibility = Visibility.Collapsed;
                CommentsButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Closes any marking overlay and completes without telling the teacher session to stop the
        /// sub-activity.
        /// </summary>
        public void EndTest()
        {
            HideTeacherActivityMarkControl();
            _durationTimer.Stop();
            OnComplete();
        }
        /// <summary>
        /// Returns false for a null sub-activity or when the question is missing from the local
        /// library; in the second case the fields and UI set before the lookup stay as set.
        /// </summary>
        public bool Config(Bridger.DradarelQuestionSubActivity subActivity, Bridger.DradarelInClassTeacher teacher, Bridger.DradarelActivity activity)
        {
            if (subActivity == null)
            {
                return false;
            }
            _activity = activity;
            // The address is set only until the first frame load; after that the page is reused
            // and the question is pushed into it directly.
            if (!_loadedBrowser)
            {
                Chromium.Address = SiteConst.QuestionHtml;
            }

            _inClassTeacher = teacher;
            // The teacher is dereferenced here without a check, so a null teacher throws.
            _totalCount = _inClassTeacher.Class().Students().Count();
            AnswerCountTextRun.Text = "0人提交";

            StudentCountTextRun.Text = $"共{_totalCount}人";
            QuestionButton.IsChecked = true;
            QuestionGrid.Visibility = Visibility.Visible;
            AnswerTotalGrid.Visibility = Visibility.Collapsed;

            StateTextBlock.Text = string.Empty;
            EndTestButton.IsEnabled = true;
            _testing = true;
            _subActivity = subActivity;
            _subQuestionCount = _subActivity.SubQuestionCount();
            string questionGuid = subActivity.QuestionGuid();
            var manager = App.LocalDradarelCourseManager().QuestionLibrary();
            var question = manager?.Find(questionGuid);
            if (question == null) return false;

            _totalDetailViewModel.Reset();
            _totalDetailViewModel.SetQuestionInfo(question, true);
            // Before the first frame load this only stores the question; Chromium_FrameLoadEnd
            // renders it later.
            LoadQuestionByBrowser(question, _loadedBrowser);

            _durationTimer.Start();
            // Called once directly so the elapsed time shows before the first tick.
            UpdateDuration();

            // Paging restarts at the first sub-question for each new sub-activity.
            _index = 0;
            UpdateAnswerCountText(subActivity);
            return true;
        }

        /// <summary>
        /// The passed time is read from the sub-activity in seconds, not counted locally, so it
        /// stays correct after the control is reconfigured.
        /// </summary>
        private void UpdateDuration()
        {
            int passedTime = _subActivity.PassedTime();
            string content = TimeConverter.SecondToMinuteString(passedTime);
            UsedTimeTextBlock.Text = content;
        }
        /// <summary>
        /// Pushes data only while the statistics grid is visible; OnSelectTotal catches up through
        /// SelectTotalByIndex when the grid is shown.
        /// </summary>
        private void UpdateStat(Bridger.DradarelQuestionSubActivity activity, int index)
        {
            LogHelper.Write("Teacher In Test UpdateStat");
            if (AnswerTotalGrid.Visibility == Visibility.Visible)
            {
                _totalDetailViewModel.SetQuestionSubActivity(activity, index);
            }
        }
        private void UpdateAnswerCountText(Bridger.DradarelQuestionSubActivity activity)
        {
            int answeredCount = activity.AnsweredStudentCount();
            AnswerCountTextRun.Text = $"{answeredCount}人提交";
        }
        /// <summary>
        /// Notifications for other sub-activities are ignored. The submitted count refreshes even
        /// when the statistics grid is hidden.
        /// </summary>
        public void UpdateStat(string subActivityGuid)
        {
            LogHelper.Write("Teacher In Test UpdateStat");
            if (_subActivity == null) return;
            if (_subActivity.Guid() != subActivityGuid)
            {
                return;
            }
            UpdateStat(_subActivity, _index);
            UpdateAnswerCountText(_subActivity);
        }

        /// <summary>
        /// The clicked button's Tag carries the student. The first detail whose StudentItems
        /// contains that Id supplies the whole student list, copied into new objects, and
        /// selectIndex is the student's position in that list. For example, a match at position 2
        /// in the second detail yields all of that detail's students and selectIndex 2.
        /// </summary>
        private void OnClickStudentName(object sender, RoutedEventArgs e)
        {
            var webStudent = ((Button)sender).Tag as AnswerStudent;
            if (webStudent == null) return;

            QuestionType type = _subActivity.QuestionType();
            List<AnswerStudent> students = new List<AnswerStudent>();

            int selectIndex = -1;
            foreach (ActiviyAnswerDetailsViewModel detail in _totalDetailViewModel.Items)
            {
                for (int index = 0; index < detail.StudentItems.Count; ++index)
                {
                    if (webStudent.Id == detail.StudentItems[index].Id)
                    {
                        foreach (var studentItem in detail.StudentItems)
                        {
                            students.Add(new AnswerStudent()
                            {
                                AnswerPic = studentItem.AnswerPic,
                                Id = studentItem.Id,
                                IsAnswer = studentItem.IsAnswer,
                                Name = studentItem.Name,
                            });
                        }
                        selectIndex = index;
                        break;
                    }
                }
                if (selectIndex != -1) break;
            }

            // A student found in no detail opens nothing.
            if (selectIndex == -1) return;

            // Subjective, survey and comprehensive questions open the marking overlay; every other
            // type opens the read-only answer viewer.
            switch (type)
            {
                case QuestionType.Subjective:
                case QuestionType.Survey:
                case QuestionType.Comprehensive:
                    ShowTeacherActivityMarkControl();
                    if (!_activityMarkControl.Config(_subActivity, students, selectIndex))
                    {
                        Toaster.Toast(this, "传入参数错误", false);
                        HideTeacherActivityMarkControl();
                    }
                    break;
                default:
                    ShowTeacherActivityWatchStudentAnswerControl();
                    if (!_watchStudentAnswerControl.Config(_subActivity, students, selectIndex,false))
                    {
                        Toaster.Toast(this, "传入参数错误", false);
                        HideTeacherActivityWatchStudentAnswerControl();
                    }

                    break;
            }


        }

        /// <summary>
        /// Lets callers outside the control show the current network state.
        /// </summary>
        public void SetStateText(string msg)
        {
            StateTextBlock.Text = msg;
        }

        /// <summary>
        /// Creates the overlay lazily and reuses it until it is hidden; hiding discards the
        /// instance, so the next show builds a new one.
        /// </summary>
        private void ShowTeacherActivityMarkControl()
        {
            if (_activityMarkControl == null)
            {
                _activityMarkControl = new TeacherActivityMarkControl();
                _activityMarkControl.Complete += _activityMarkControl_Complete;
                ActivityMarkContentControl.Content = _activityMarkControl;
            }
            ActivityMarkContentControl.Visibility = Visibility.Visible;
        }

        private void _activityMarkControl_Complete()
        {
            HideTeacherActivityMarkControl();
        }

        private void HideTeacherActivityMarkControl()
        {
            if (_activityMarkControl != null)
            {
                _activityMarkControl.Complete += _activityMarkControl_Complete;
                // Clearing Content removes the overlay from the visual tree before the reference
                // is dropped.
                ActivityMarkContentControl.Content = null;
                _activityMarkControl = null;
            }
            ActivityMarkContentControl.Visibility = Visibility.Collapsed;
        }

        private void ShowTeacherActivityWatchStudentAnswerControl()
        {
            if (_watchStudentAnswerControl == null)
            {
                _watchStudentAnswerControl = new TeacherActivityWatchStudentAnswerControl();
                _watchStudentAnswerControl.Complete += _watchStudentAnswerControl_Complete;
                WatchStudentAnswerContentControl.Content = _watchStudentAnswerControl;
            }
            WatchStudentAnswerContentControl.Visibility = Visibility.Visible;
        }

        private void _watchStudentAnswerControl_Complete()
        {
            HideTeacherActivityWatchStudentAnswerControl();
        }

        private void HideTeacherActivityWatchStudentAnswerControl()
        {
            if (_watchStudentAnswerControl != null)
            {
                _watchStudentAnswerControl.Complete += _watchStudentAnswerControl_Complete;
                // Clearing Content removes the viewer from the visual tree; the next show creates
                // a new instance.
                WatchStudentAnswerContentControl.Content = null;
                _watchStudentAnswerControl = null;
            }
            WatchStudentAnswerContentControl.Visibility = Visibility.Collapsed;
        }


        private void OnPrevious(object sender, RoutedEventArgs e)
        {
            int index = _index - 1;
            SelectTotalByIndex(index);
        }

        private void OnNext(object sender, RoutedEventArgs e)
        {
            int index = _index + 1;
            SelectTotalByIndex(index);
        }

        /// <summary>
        /// The index is not clamped; only the button visibility keeps it within range. With
        /// _subQuestionCount 3, index 0 hides Previous and index 2 hides Next.
        /// </summary>
        private void SelectTotalByIndex(int index)
        {
            _index = index;

            PreviousButton.Visibility = index == 0 ? Visibility.Collapsed : Visibility.Visible;
            NextButton.Visibility = index < (_subQuestionCount - 1) ? Visibility.Visible : Visibility.Collapsed;

            UpdateStat(_subActivity, index);

            // For comprehensive questions the label is built from index + 1, so index 1 gives 2 as
            // the upper number.
            if (_subActivity.QuestionType() == QuestionType.Comprehensive)
            {
                QuestionNoTextBlock.Text = string.Format($"第1-{index+1}题");
            }
            else
            {
                QuestionNoTextBlock.Text = string.Empty;
            }
        }

        /// <summary>
        /// The grid is made visible first so UpdateStat's visibility check lets the refresh
        /// through.
        /// </summary>
        private void OnSelectTotal(object sender, RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = Visibility.Visible;
            QuestionGrid.Visibility = Visibility.Collapsed;

            SelectTotalByIndex(_index);
        }

        private void OnSelectQuestion(object sender, RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = Visibility.Collapsed;
            QuestionGrid.Visibility = Visibility.Visible;

        }



        /// <summary>
        /// The question from the last Config, kept so the frame-load handler can render it once the
        /// page is ready.
        /// </summary>
        private Bridger.DradarelQuestion _dradarelQuestion;
        private bool _loadedBrowser;
        private void LoadQuestionByBrowser(Bridger.DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser) return;
            if (dradarelQuestion == null)
            {
                return;
            }

            bool isShowAnswer = dradarelQuestion.IsShowCorrectAnswer();
            // During a test the correct answer stays hidden whatever the question's own setting;
            // after the test, that setting decides.
            if (_testing)
            {
                ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
            }
            else
            {
                ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, isShowAnswer);
            }

            string questionJs = dradarelQuestion.GetRenderJson();
            // No audio is passed; only the question's render JSON is sent.
            string questionMp3 = string.Empty;
            ChromiumBrowserFunc.LoadQuestions(Chromium, questionJs, questionMp3);
        }
        /// <summary>
        /// The handler is posted to the application dispatcher because the browser controls are
        /// touched here. It sets teacher mode, picks the testing or watching view by _testing,
        /// renders the stored question, and only then marks the browser loaded.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ChromiumBrowserFunc.SetModeTeacher(Chromium);
                if (_testing)
                {
                    ChromiumBrowserFunc.ShowQuestionTeacherActivityAddQuestion(Chromium);
                }
                else
                {
                    ChromiumBrowserFunc.ShowQuestionTeacherWatch(Chromium);
                }
                LoadQuestionByBrowser(_dradarelQuestion, true);

                _loadedBrowser = true;
            }));
        }

        /// <summary>
        /// Delta is positive when the wheel turns away from the user, so subtracting it scrolls
        /// toward the top. Each unit moves one offset unit, so a 120 notch moves 120.
        /// </summary>
        private void PanelScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double orgValue = this.PanelScrollViewer.VerticalOffset;
            PanelScrollViewer.ScrollToVerticalOffset(orgValue - e.Delta);
        }
    }
}
