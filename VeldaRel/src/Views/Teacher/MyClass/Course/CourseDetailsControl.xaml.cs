/*
 * Shows a teacher's view of one course in a class: a header panel bound to a details view model,
 * plus a set of statistics tabs. Config resets the view and starts a chain of three asynchronous
 * commands: record the teacher's watch, fetch course details, then fetch comment status. Each
 * command is started from the previous one's result handler, so the info panel only appears after
 * the last one succeeds. Which tab opens first depends on the content type and class type.
 * Overlays for rating and per-question statistics are created on demand and dropped when they
 * raise Complete.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;
using VeldaRel.ViewModel.Total;
using VeldaRel.Views.Common.Evaluation;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Bridger.Course;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.MyClass.Total;

namespace VeldaRel.Views.Teacher.MyClass.Course
{
    public partial class CourseDetailsControl : UserControl
    {
        #region Data

        /// <summary>
        /// Bound once in the constructor and only ever reset, never replaced, so the DetailGrid
        /// binding stays valid across Config calls.
        /// </summary>
        private readonly CourseDetailInTeacherViewModel _detailsViewModel = new CourseDetailInTeacherViewModel();

        /// <summary>
        /// Stored by Config; every tab selection, retry and overlay reuses these ids, so Config
        /// must run before any of them.
        /// </summary>
        private int _classId;

        private int _courseId;

        private ClassTypeCode _classType;

        /// <summary>
        /// Read after the comment status loads to choose between the answer tab and the test tab.
        /// </summary>
        private DradarelCourseContentType _courseContentType;

        /// <summary>
        /// Null while no rating view is open; created through ViewManager on demand.
        /// </summary>
        private WatchEvaluationControl _evaluationControl;

        /// <summary>
        /// Null while no per-question view is open; hosted inside QuestionTestTotalContentControl.
        /// </summary>
        private QuestionTestTotalControl _questionTestTotalControl;

        #endregion

        public CourseDetailsControl()
        {
            InitializeComponent();

            DetailGrid.DataContext = _detailsViewModel;
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private void GoBack()
        {
            // Clears the shown course data before handing control back, so it does not linger
            // until the next Config.
            _detailsViewModel.Reset();

            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // With no subscriber nothing is raised, so going back does nothing visible outside
            // this control.
            if (Complete != null)
            {
                Complete();
            }
        }

        public event PlayCourseEventHandle PlayCourse;

        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            if (PlayCourse != null)
            {
                PlayCourse(info);
            }
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // Resource playback that asks for a watch log and shows no questions; the course
            // object is left null and only ids, name and content type are passed.
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = _detailsViewModel.CourseContentType,
                Name = _detailsViewModel.Name,
                Course = null,
                ClassId = _classId,
                CourseId = _courseId,
                Guid = string.Empty,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = true,
                ShowQuestions = false,
                Answered = false
            };

            OnPlayCourse(info);
        }

        public void Config(int classId, int courseId, ClassTypeCode classType, DradarelCourseContentType type)
        {
            App app = (App)Application.Current;
            app.DoResetScrollViewerPos();
            _courseContentType = type;

            // Content types other than Homework, Dradarel and Video leave the tab buttons as the
            // previous Config left them.
            if (type == DradarelCourseContentType.Homework)
            {
                WatchTotalRadioButton.Visibility = Visibility.Collapsed;
                WatchCountRadioButton.Visibility = Visibility.Collapsed;
                // With both watch tabs hidden, the test button takes the middle style and the
                // answer tab starts checked. FindResource throws if the key is missing, and the
                // cast yields null if the resource is not a Style.
                TestRadioButton.Style = Application.Current.MainWindow.FindResource("MidRadionButtonStyle") as Style;
                AnswerTotalRadioButton.Visibility = Visibility.Visible;
                AnswerTotalRadioButton.IsChecked = true;
                AnswerTimeRadioButton.Content = "提交时间";
            }
            else if (type == DradarelCourseContentType.Dradarel || type == DradarelCourseContentType.Video)
            {
                WatchTotalRadioButton.Visibility = Visibility.Visible;
                WatchCountRadioButton.Visibility = Visibility.Visible;
                // For Dradarel or Video the watch tabs come back, the answer tab is hidden and the
                // test tab starts checked.
                TestRadioButton.Style = Application.Current.MainWindow.FindResource("LeftRadionButtonStyle") as Style;
                AnswerTotalRadioButton.Visibility = Visibility.Collapsed;
                TestRadioButton.IsChecked = true;
                AnswerTimeRadioButton.Content = "答题时间";
            }

            _classId = classId;

            _courseId = courseId;

            _classType = classType;

            // Shows the waiting indicator and hides the course info panel; the total grid stays
            // hidden until the comment status arrives.
            ShowLoadStateLayout(LoadState.Loading);

            ShowTotalGrid(false);

            _detailsViewModel.Reset();

            _detailsViewModel.ClassType = this._classType;

            // First link of the load chain; course details are requested only from this command's
            // result handler.
            PostAddTeacherWatchLogCommand(_courseId);
        }

        private void PostAddTeacherWatchLogCommand(int courseId)
        {
            // Records a watch of this course by the currently logged-in account.
            CommandOfAddCourseAccountWatch cmd = new CommandOfAddCourseAccountWatch();
            cmd.UriParam = new CourseWatchLogParam()
            {
                CourseId = courseId,
                AccountId = UserConfigInfos.Instance().Id
            };
            cmd.NotifyResult += new Command.NotifyEventHandle(AddWatchLog_NotifyResult);
            BusinessCommandManager.Start(cmd);
        }

        void AddWatchLog_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // 记录一次播放就行了，找不到记录忽略不了影响后续下载；
            }

            // Runs whether the watch log succeeded or failed, so a failed log never blocks the
            // page.
            PostNewCourseDetailsCommand(_classId, _courseId);
        }

        private void PostNewCourseDetailsCommand(int classId, int courseId)
        {
            // Also the entry point for a retry, which skips the watch log.
            CommandOfCourseDetailsOfMyClassInTeacher cmd = new CommandOfCourseDetailsOfMyClassInTeacher();
            cmd.UriParam = new ClassCourseDetailsParams()
            {
                ClassId = classId,
                CourseId = courseId
            };
            cmd.NotifyResult += new Command.NotifyEventHandle(CourseDetails_NotifyResult);
            BusinessCommandManager.Start(cmd);
        }

        private void CourseDetails_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // A failed load leaves the page in the Repeat state with a toast, and the
                    // chain stops here.
                    ShowLoadStateLayout(LoadState.Repeat);

                    ToastMessage(cmd.GetErrorMessage());

                    return;
                }

                // If the model is not of this type, the cast throws, the exception is logged
                // below, and the page stays in the Loading state.
                var detailInfo = (ClassCourseDetailOfTeacherModel)cmd.Model;

                _detailsViewModel.SetClassCourseDetailOfTeacherModel(detailInfo);

                // Third link; the comment status is requested only after the details are stored in
                // the view model.
                PostNewGetCourseCommentInfoCommand(_courseId, _classId);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            CommandOfGetCourseCommented cmd = new CommandOfGetCourseCommented();
            // Argument order here is course then class, the reverse of the details command.
            cmd.DeliveryParam = new CourseCommentInfoParams()
            {
                AccountId = UserConfigInfos.Instance().Id,
                CourseId = courseId,
                TypeCode = 1,
                ClassId = classId
            };
            cmd.NotifyResult += new Command.NotifyEventHandle(GetCourseCommentInfo_NotifyResult);
            BusinessCommandManager.Start(cmd);
        }

        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());

                ShowLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                // Reveals the course info panel before the statistics tabs are configured.
                ShowLoadStateLayout(LoadState.Complete);

                var courseComment = (CourseCommentStatusModel)cmd.Model;

                // Any nonzero IsOpen counts as comments being open.
                _detailsViewModel.IsOpenComment = courseComment.IsOpen != 0;

                _detailsViewModel.AvgScore = Convert.ToDouble(courseComment.Average);

                ShowTotalGrid(true);
                
                // Statistics are shown only for Normal, Trial and Shiyong classes; for any other
                // class type the total grid is hidden again.
                if (_detailsViewModel.ClassType == ClassTypeCode.Normal ||
                    _detailsViewModel.ClassType == ClassTypeCode.Trial || _detailsViewModel.ClassType == ClassTypeCode.Shiyong)
                {
                    if (_courseContentType == DradarelCourseContentType.Homework)
                    {
                        ShowTotalPart(TotalType.Answer);
                        // Each statistics control loads its own data from the ids passed to
                        // Config.
                        AnswerTotalControl.Config(_classId, _courseId);
                    }
                    else
                    {
                        ShowTotalPart(TotalType.Test);
                        TestTotalControl.Config(_classId, _courseId);
                    }
                }
                else
                {
                    ShowLoadStateLayout(LoadState.Complete);

                    ShowTotalGrid(false);
                }
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(message);
        }

        /// <summary>
        /// Raised by the test statistics tab; the list and index are passed through unchanged to
        /// the per-question overlay.
        /// </summary>
        private void TestTotalControl_OnWatchQuestionTotal(int classId, int courseId, IList<QuestionTestTotalItemInfo> totalInfos, int index)
        {
            ShowQuestionTestTotalControl();
            _questionTestTotalControl.Config(classId, courseId, totalInfos, index);
        }

        /// <summary>
        /// Restarts at the course details step, so a retry does not record another watch.
        /// </summary>
        private void OnTryLoadCourseInfo()
        {
            ShowLoadStateLayout(LoadState.Loading);

            PostNewCourseDetailsCommand(_classId, _courseId);
        }

        private void ShowCourseInfoPanel(bool visible)
        {
            // Collapsed rather than Hidden, so the panel takes no layout space while loading.
            CourseInfoPanel.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTotalGrid(bool visible)
        {
            TotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Values start at 1; ShowTotalPart matches each member to exactly one grid.
        /// </summary>
        public enum TotalType
        {
            Test = 1,
            Watch,
            WatchCount,
            AnswerTime,
            AnswerDuration,
            Answer
        }

        /// <summary>
        /// Every tab handler shows its grid and then calls Config again, so a tab reloads its data
        /// each time it is selected.
        /// </summary>
        private void OnSelectTestTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(TotalType.Test);
            TestTotalControl.Config(_classId, _courseId);
        }

        private void OnSelectAnswerTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(TotalType.Answer);
            AnswerTotalControl.Config(_classId, _courseId);
        }

        private void OnSelectWatchTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(TotalType.Watch);
            WatchTotalControl.Config(_classId, _courseId);
        }

        private void OnSelectWatchCountTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(TotalType.WatchCount);
            WatchCountTotalControl.Config(_classId, _courseId);
        }

        private void OnSelectAnswerTimeTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(TotalType.AnswerTime);
            AnswerTimeTotalControl.Config(_classId, _courseId);
        }

        private void OnSelectAnswerDurationTotal(object sender, RoutedEventArgs e)
        {
            ShowTotalPart(TotalType.AnswerDuration);
            AnswerDurationTotalControl.Config(_classId, _courseId);
        }

        private void ShowTotalPart(TotalType type)
        {
            // Exactly one of the six grids is visible afterwards; the others are collapsed.
            TestTotalGrid.Visibility = type == TotalType.Test ? Visibility.Visible : Visibility.Collapsed;

            WatchTotalGrid.Visibility = type == TotalType.Watch ? Visibility.Visible : Visibility.Collapsed;

            AnswerTimeTotalGrid.Visibility = type == TotalType.AnswerTime ? Visibility.Visible : Visibility.Collapsed;

            AnswerDurationTotalGrid.Visibility = type == TotalType.AnswerDuration ? Visibility.Visible : Visibility.Collapsed;

            WatchCountTotalGrid.Visibility = type == TotalType.WatchCount ? Visibility.Visible : Visibility.Collapsed;

            AnswerTotalGrid.Visibility = type == TotalType.Answer ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The course info panel is visible only in the Complete state, while the waiting control
        /// receives every state.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            ShowCourseInfoPanel(state == LoadState.Complete);

            CourseInfoLoadWaiting.State = state;
        }

        private void OnWatchRating(object sender, RoutedEventArgs e)
        {
            // Course id comes before class id here, matching the comment status command.
            ShowWatchEvaluationControl();
            _evaluationControl.Config(_courseId, _classId);
        }

        private void ShowWatchEvaluationControl()
        {
            // Reuses an open rating view, so repeated clicks neither add a second view nor
            // subscribe twice.
            if (_evaluationControl == null)
            {
                _evaluationControl = ViewManager.Instance().Add<WatchEvaluationControl>();

                _evaluationControl.Complete += new CompleteEventHandle(WatchEvaluationControl_Complete);
            }
        }

        private void HideWatchEvaluationControl()
        {
            if (_evaluationControl != null)
            {
                // Removed from ViewManager and unsubscribed before the field is cleared, so the
                // next rating request builds a fresh view.
                ViewManager.Instance().Remove(_evaluationControl);

                _evaluationControl.Complete -= WatchEvaluationControl_Complete;

                _evaluationControl = null;
            }
        }

        private void WatchEvaluationControl_Complete()
        {
            HideWatchEvaluationControl();
        }

        private void ShowQuestionTestTotalControl()
        {
            // Built once and kept while open; only the visibility is set on later calls, and
            // Config reloads its content.
            if (_questionTestTotalControl == null)
            {
                _questionTestTotalControl = new QuestionTestTotalControl();
                _questionTestTotalControl.Complete += new CompleteEventHandle(_questionTestTotalControl_Complete);
                QuestionTestTotalContentControl.Content = _questionTestTotalControl;
            }
            QuestionTestTotalContentControl.Visibility = Visibility.Visible;
        }

        private void _questionTestTotalControl_Complete()
        {
            HideQuestionTestTotalControl();
        }

        private void HideQuestionTestTotalControl()
        {
            if (_questionTestTotalControl != null)
            {
                _questionTestTotalControl.Complete -= _questionTestTotalControl_Complete;
                // Detaching the content and clearing the field means the next request creates a
                // new control instead of reusing this one.
                QuestionTestTotalContentControl.Content = null;
                _questionTestTotalControl = null;
            }
            // Collapsed even when no control exists, so hiding is always safe to call.
            QuestionTestTotalContentControl.Visibility = Visibility.Collapsed;
        }
    }
}
