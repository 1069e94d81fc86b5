/*
 * Runs the teacher's live test screen for one question sub-activity in class. Config resets the
 * screen, marks it as testing, looks the question up in the local library, renders it in the
 * Chromium browser once its first frame has loaded, and starts a one-second timer for the elapsed
 * time. Outside callers push answer updates through UpdateStat(guid), which refresh the submitted
 * count and, while the totals tab is visible, the per-question statistics. Ending the test stops
 * the sub-activity through DradarelInClassTeacher and swaps the End button for Comments. Clicking
 * a student name opens a marking or a watch view hosted in this control's content areas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CefSharp;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Common.Converter;
using VeldaRel.Common.Other;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.ViewModel.Answer;
using VeldaRel.ViewModel.Total;
using VeldaRel.Views.Common.ClassTest.Common;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Business.Enum;
using VeldaRel.Log;
using VeldaRel.Common.Const;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    /// <summary>
    /// TeacherInActivityTestingControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherInActivityTestingControl : UserControl
    {
        /// <summary>
        /// Bound to AnswerTotalGrid; it is filled by SetQuestionInfo in Config and by
        /// SetQuestionSubActivity for the current sub-question index.
        /// </summary>
        private readonly ActivityQuestionTotalDetailViewModel _totalDetailViewModel = new ActivityQuestionTotalDetailViewModel();
        /// <summary>
        /// Each tick calls UpdateDuration; the timer is started in Config and stopped on end test,
        /// on going back while testing, and in EndTest.
        /// </summary>
        private readonly DelayTimer _durationTimer = new DelayTimer(1000);

        private DradarelQuestionSubActivity _subActivity;
        /// <summary>
        /// True from Config until OnEndTest. It decides whether going back asks to end the test,
        /// which browser view is used, and that correct answers stay hidden.
        /// </summary>
        private bool _testing;
        private int _subQuestionCount;
        private DradarelInClassTeacher _inClassTeacher;
        private int _totalCount;
        private TeacherActivityMarkControl _activityMarkControl;
        private TeacherActivityWatchStudentAnswerControl _watchStudentAnswerControl;
        /// <summary>
        /// Current sub-question index for the totals view; Config resets it to 0.
        /// </summary>
        private int _index;
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Set on the first FrameLoadEnd. Before that, LoadQuestionByBrowser only stores the
        /// question, because nothing can be rendered yet.
        /// </summary>
        private bool _loadedBrowser;

        public TeacherInActivityTestingControl()
        {
            InitializeComponent();
            _durationTimer.TimerTick += _durationTimer_TimerTick;
            AnswerTotalGrid.DataContext = _totalDetailViewModel;
        }

        private bool _durationTimer_TimerTick()
        {
            // The time shown is read from the sub-activity on each tick rather than counted by the
            // timer.
            UpdateDuration();
            return false;
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            if (_testing)
            {
                int msgRq =AskActivityMessageBox.Show(Application.Current.MainWindow, "测验进行中，是否结束本次测验？","", true);
                // A dialog result of 0 stops the sub-activity with false, -1 cancels and stays on
                // the screen, and any other value stops it with true.
                if (msgRq == 0)
                {
                    if (_inClassTeacher != null) _inClassTeacher.StopQuestionSubActivity(_subActivity.Guid(),false);
                }
                else
                {
                    if (-1 == msgRq)
                    {
                        return;
                    }
                    else
                    {
                        if (_inClassTeacher != null)
                            _inClassTeacher.StopQuestionSubActivity(_subActivity.Guid(), true);
                    }
                }
                _durationTimer.Stop();
                StateTextBlock.Text = "网络状态：结束";
            }
            StateTextBlock.Text = "网络状态：结束";
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // The browser is disposed before Complete is raised. Copying the handler into temp
            // keeps the null check and the call on the same delegate.
            Chromium.Dispose();
            var temp = Complete;
            if (temp != null) temp();
        }

        private void OnEndTest(object sender, RoutedEventArgs e)
        {
            // The sub-activity and the timer are stopped only while testing, so after the first
            // click the handler only refreshes the buttons.
            if (_testing)
            {
                _durationTimer.Stop();

                if (_inClassTeacher != null)
                {
                    _inClassTeacher.StopQuestionSubActivity(_subActivity.Guid(), false);
                    LogHelper.Write("Teacher StopQuestionSubActivity:"+_subActivity.Guid());
                }
                _testing = false;
                EndTestButton.IsEnabled = false;
                StateTextBlock.Text = "网络状态：结束";
            }
            ShowLayoutByState(false);
        }

        private void OnComments(object sender, RoutedEventArgs e)
        {
            ShowTeacherActivityMarkControl();
            // If Config rejects the sub-activity, a toast is shown and the marking view is closed
            // again.
            if (!_activityMarkControl.Config(_subActivity))
            {
                Toaster.Toast(this, "传入参数错误", false);
                HideTeacherActivityMarkControl();
            }
        }

        private void ShowLayoutByState(bool testing)
        {
            // Exactly one of the End and Comments buttons is visible at a time.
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
        /// Closes the marking view, stops the timer and completes, without calling
        /// StopQuestionSubActivity.
        /// </summary>
        public void EndTest()
        {
            HideTeacherActivityMarkControl();
            _durationTimer.Stop();
            OnComplete();
        }

        public bool Config(DradarelQuestionSubActivity subActivity, DradarelInClassTeacher teacher, DradarelActivity activity)
        {
            // A null sub-activity returns false with nothing changed. A question missing from the
            // library returns false after the screen has already been reset and _testing set, but
            // before the timer starts.
            if (subActivity == null)
            {
                return false;
            }

            if (!_loadedBrowser)
            {
                // The page address is set only until the first frame load; after that the already
                // loaded page is reused.
                Chromium.Address = SitePathConst.QuestionHtml;
            }
            _inClassTeacher = teacher;
            // The class student count fills the total shown next to the submitted count.
            _totalCount = _inClassTeacher.Class().Students().Count();
            AnswerCountTextRun.Text = "0人提交";
            StudentCountTextRun.Text = string.Format("共{0}人", _totalCount);
            QuestionButton.IsChecked = true;
            QuestionGrid.Visibility = Visibility.Visible;
            AnswerTotalGrid.Visibility = Visibility.Collapsed;
            StateTextBlock.Text = String.Empty;
            EndTestButton.IsEnabled = true;
            _testing = true;
            _subActivity = subActivity;
            // Sets the upper bound that SelectTotalByIndex uses to show or hide the Next button.
            _subQuestionCount = _subActivity.SubQuestionCount();

            string guid = subActivity.QuestionGuid();
            DradarelQuestionManager manager = App.LocalDradarelCourseManager().QuestionLibrary();
            // A missing library is treated the same as a missing question.
            DradarelQuestion question = manager == null ? null : manager.Find(guid);
            if (question == null) return false;

            _totalDetailViewModel.Reset();
            _totalDetailViewModel.SetQuestionInfo(question, true);
            // If the browser has not loaded yet, the question is only stored and is rendered later
            // by Chromium_FrameLoadEnd.
            LoadQuestionByBrowser(question, _loadedBrowser);

            _durationTimer.Start();
            // Called right after Start so the elapsed time appears without waiting for the first
            // tick.
            UpdateDuration();

            _index = 0;
            UpdateAnswerCountText(subActivity);

            return true;
        }

        private void UpdateDuration()
        {
            int second = _subActivity.PassedTime();
            string minString = TimeConverter.SecondToMinuteString(second);
            UsedTimeTextBlock.Text = minString;
        }

        private void UpdateStat(DradarelQuestionSubActivity activity, int index)
        {
            LogHelper.Write("Teacher In Test UpdateStat");
            // Statistics are recomputed only while the totals tab is visible; OnSelectTotal
            // refreshes them when that tab is opened.
            if (AnswerTotalGrid.Visibility == Visibility.Visible)
            {
                _totalDetailViewModel.SetQuestionSubActivity(activity, index);
            }
        }

        private void UpdateAnswerCountText(DradarelQuestionSubActivity activity)
        {            
            int count = activity.AnsweredStudentCount();
            AnswerCountTextRun.Text = string.Format("{0}人提交", count);
        }

        public void UpdateStat(string subActivityGuid)
        {
            LogHelper.Write("Teacher In Test UpdateStat");
            // Updates that arrive before Config, or that belong to another sub-activity's Guid,
            // are ignored.
            if (_subActivity == null)
            {
                return;
            }
            if (_subActivity.Guid() != subActivityGuid)
            {
                return;
            }

            UpdateStat(_subActivity, _index);
            UpdateAnswerCountText(_subActivity);
        }

        private void OnClickStudentName(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the AnswerStudent; any other Tag does nothing.
            AnswerStudent answerStudent = ((Button)sender).Tag as AnswerStudent;
            if (answerStudent == null) return;

            QuestionType type = _subActivity.QuestionType();
            List<AnswerStudent> students;
            int index = Find(answerStudent.Id, out students);
            if (index == -1)
            {
                students.Clear();
                return;
            }

            // Subjective, survey and comprehensive questions open the marking view; all other
            // types open the watch view with a false flag.
            if (type == QuestionType.Subjective || type == QuestionType.Survey || type == QuestionType.Comprehensive)
            {
                ShowTeacherActivityMarkControl();
                if (!_activityMarkControl.Config(_subActivity, students, index))
                {
                    Toaster.Toast(this, "传入参数错误", false);
                    HideTeacherActivityMarkControl();
                }
                return;
            }

            ShowTeacherActivityWatchStudentAnswerControl();
            if (!_watchStudentAnswerControl.Config(_subActivity, students, index, false))
            {
                Toaster.Toast(this, "传入参数错误", false);
                HideTeacherActivityWatchStudentAnswerControl();
            }
        }

        /// <summary>
        /// 查找题里面的所有学生和点击的学生
        /// </summary>
        private int Find(int id, out List<AnswerStudent> list)
        {
            // Scans the answer groups in order and stops at the first group whose StudentItems
            // contains the id. It copies every student of that group into a new list and returns
            // the clicked student's position in it. For example, a group [A(3), B(7), C(9)]
            // searched for id 7 gives copies of A, B and C and returns 1. When nothing matches,
            // the list is empty and -1 is returned.
            list = new List<AnswerStudent>();
            int index = -1;
            foreach (ActiviyAnswerDetailsViewModel model in _totalDetailViewModel.Items)
            {
                for (int i = 0; i < model.StudentItems.Count; i++)
                {
                    if (id == model.StudentItems[i].Id)
                    {
                        foreach (AnswerStudent parent in model.StudentItems)
                        {
                            AnswerStudent student = new AnswerStudent
                            {
                                AnswerPic = parent.AnswerPic,
                                Id = parent.Id,
                                IsAnswer = parent.IsAnswer,
                                Name = parent.Name
                            };
                            //  每道题中所有学生均添加到集合中
                            
                            list.Add(student);
                        }
                        index = i;
                        break;
                    }
                }
                // Stopping the outer loop here means the same id in a later group is never used.
                if (index != -1)
                {
                    break;
                }
            }
            return index;
        }

        public void SetStateText(string msg)
        {
            StateTextBlock.Text = msg;
        }

        private void ShowTeacherActivityMarkControl()
        {
            // The marking control is created once, placed in ActivityMarkContentControl and
            // reused; only its host's visibility changes on later calls.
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
            // Clearing both the content and the field makes the next Show call create a new
            // control.
            if (_activityMarkControl != null)
            {
                _activityMarkControl.Complete += _activityMarkControl_Complete;
                ActivityMarkContentControl.Content = null;
                _activityMarkControl = null;
            }
            ActivityMarkContentControl.Visibility = Visibility.Collapsed;
        }

        private void ShowTeacherActivityWatchStudentAnswerControl()
        {
            // Created once and reused like the marking control, but hosted in
            // WatchStudentAnswerContentControl.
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

        private void SelectTotalByIndex(int index)
        {
            // Nothing clamps the index; the buttons are hidden at the ends instead. With
            // _subQuestionCount 3, index 0 shows only Next and index 2 shows only Previous. For
            // comprehensive questions the label uses index + 1, so index 1 gives "第1-2题".
            _index = index;
            PreviousButton.Visibility = index == 0 ? Visibility.Collapsed : Visibility.Visible;
            NextButton.Visibility = index < (_subQuestionCount - 1) ? Visibility.Visible : Visibility.Collapsed;
            UpdateStat(_subActivity, index);
            if (_subActivity.QuestionType() == QuestionType.Comprehensive)
            {
                QuestionNoTextBlock.Text = string.Format("第1-{0}题", index + 1);
            }
            else
            {
                QuestionNoTextBlock.Text = string.Empty;
            }
        }

        private void OnSelectTotal(object sender, RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = Visibility.Visible;
            QuestionGrid.Visibility = Visibility.Collapsed;
            // Refreshing on switch is needed because UpdateStat skips the statistics while this
            // grid is hidden.
            SelectTotalByIndex(_index);
        }

        private void OnSelectQuestion(object sender, RoutedEventArgs e)
        {
            AnswerTotalGrid.Visibility = Visibility.Collapsed;
            QuestionGrid.Visibility = Visibility.Visible;
        }

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // The question is stored even when the browser is not ready. Correct answers are shown
            // only when not testing and the question allows it.
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser)
                return;
            if (dradarelQuestion == null)
            {
                return;
            }

            bool isShowCorrectAnswer = dradarelQuestion.IsShowCorrectAnswer();
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, !_testing && isShowCorrectAnswer);
            string json = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
        }

        private void Chromium_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // CefSharp raises FrameLoadEnd off the UI thread, so the browser calls run through the
            // dispatcher. It sets teacher mode and the testing or watch view, renders the stored
            // question, and only then marks the browser as loaded.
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

        private void PanelScrollViewer_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double offset = PanelScrollViewer.VerticalOffset;
            // Scrolls by the raw wheel delta, so a Delta of 120 moves the view 120 units toward
            // the top.
            PanelScrollViewer.ScrollToVerticalOffset(offset - e.Delta);
        }
    }
}
