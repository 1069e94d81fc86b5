/*
 * Student-side panel for an in-class test. The host forwards classroom state changes and question
 * begin and end notifications into the public methods here; each returns 0 and drives the embedded
 * answer control and the status texts. The first state change records the class session guid, and
 * a later change with a different guid resets the answer control and hides it until a question
 * arrives. Question begins count only for the recorded session, and question ends only for the
 * subactivity last begun. Logging out or closing disposes the answer control before Complete is
 * raised.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Common.Messge;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;
using VeldaRel.Views.Login;

namespace VeldaRel.Views.Common.ClassTest.Student
{
    /// <summary>
    /// StudentTestActivityControl.xaml 的交互逻辑
    /// </summary>
    public partial class StudentTestActivityControl
    {
        public StudentTestActivityControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the bring-into-view request handled stops it from bubbling to an enclosing
        /// ScrollViewer, so that container does not scroll to elements inside the grid.
        /// </summary>
        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Guid of the class session this control is bound to. It is null or empty before the first
        /// state change and after a Stopped state, and question begins are filtered against it.
        /// </summary>
        private string _inclassGuid;

        #region 事件

        /// <summary>
        /// The answer control is rebound only when the incoming guid differs from the stored one.
        /// For example, stored "A" with incoming "B" resets, rebinds and hides it, while incoming
        /// "A" leaves it untouched. The waiting message is written on every call, and a Stopped
        /// state then overwrites it with the leave message.
        /// </summary>
        public int StudentTestActivityControl_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code,
            string errorDescription)
        {
            if (string.IsNullOrWhiteSpace(_inclassGuid))
            {
                InTestAnswerControl.SetInClassStudent(inclassStudent, inclassGuid);
            }
            else
            {
                if (_inclassGuid != inclassGuid)
                {
                    InTestAnswerControl.Reset();
                    InTestAnswerControl.SetInClassStudent(inclassStudent, inclassGuid);
                    InTestAnswerControl.Visibility = Visibility.Hidden;
                }
            }
            _inclassGuid = inclassGuid;

            MsgTextBlock.Text = "教师即将发起测验，请耐心等待......";
            HandleInClassStateChanged(state, code, errorDescription);
            return 0;
        }
        
        /// <summary>
        /// Opening and Running hide the close button while the session is active. Stopped clears
        /// the stored guid, so the next state change of any guid takes the first-bind path in
        /// StudentTestActivityControl_InClassStateChanged without a reset.
        /// </summary>
        private void HandleInClassStateChanged(DradarelInClassState state, int code, string errorDescription)
        {
            switch (state)
            {
                case DradarelInClassState.DradarelInClassStateNone:
                    break;
                case DradarelInClassState.DradarelInClassStateOpening:
                    CloseButton.Visibility = Visibility.Hidden;
                    StateTextBlock.Text = "网络状态：启动中";
                    break;
                case DradarelInClassState.DradarelInClassStateRunning:
                    CloseButton.Visibility = Visibility.Hidden;
                    StateTextBlock.Text = "网络状态：运行中";
                    break;
                case DradarelInClassState.DradarelInClassStateStopped:
                    _inclassGuid = string.Empty;
                    CloseButton.Visibility = Visibility.Visible;
                    MsgTextBlock.Text = "教师端已离开，您可以自由关闭该界面。";
                    HandleDradarelInClassStateStopped(code, errorDescription);
                    break;
            }
        }

        private void HandleDradarelInClassStateStopped(int code, string errorDescription)
        {
            // The stop code is cast to InClassCode. TeacherGiveup and any value not listed leave
            // the state text as it was.
            switch ((InClassCode) code)
            {
                case InClassCode.Ok:
                    StateTextBlock.Text = "网络状态：结束";
                    break;
                case InClassCode.TeacherGiveup:
                    break;
                case InClassCode.NetworkException:
                    StateTextBlock.Text = "网络状态：异常," + errorDescription;
                    break;
                case InClassCode.SequeezeOut:
                    // The message box is shown first. The native student object is then released
                    // and the view returns to the login page.
                    SingleButtonMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示", "我知道了");
                    DradarelInClassStudent.FinalRelease();
                    Logout();
                    break;
            }
        }

        /// <summary>
        /// Subactivity guid of the last question begun in the bound session. InClassQuestionEnd
        /// ignores ends for any other subactivity.
        /// </summary>
        private string _questionSubactivityGuid;

        public int InClassQuestionBegin(DradarelInClassStudent student, string questionSubactivityGuid, DradarelQuestion question, int answer)
        {
            var info =
                string.Format(
                    "InClassQuestionBegin:student:{0},questionSubactivityGuid:{1},question:{2}",
                    student.InclassGuid(), questionSubactivityGuid,
                        question.QuestionGuid());
            LogHelper.Write(info);
            // Questions for another session are logged but not shown.
            if (_inclassGuid == student.InclassGuid())
            {
                _questionSubactivityGuid = questionSubactivityGuid;
                InTestAnswerControl.SetQuestion(question, questionSubactivityGuid, answer);
                InTestAnswerControl.Visibility = Visibility.Visible;
            }
            return 0;
        }

        public int InClassQuestionEnd(DradarelInClassStudent student, string questionSubactivityGuid, string questionGuid, int code, string errorDescription)
        {
            var info =
                string.Format(
                    "InClassQuestionEnd:student:{0},questionSubactivityGuid:{1},questionGuid:{2},code:{3},errorDescription:{4}",
                    student.InclassGuid(), questionSubactivityGuid, questionGuid,code,errorDescription);
            LogHelper.Write(info);
            // Every handled code except SequeezeOut stops answering for the given question guid
            // after updating the state text. SequeezeOut follows the same release-and-logout path
            // as the stopped-session handler.
            if (questionSubactivityGuid == _questionSubactivityGuid)
            {
                switch ((InClassCode)code)
                {
                    case InClassCode.Ok:
                        InTestAnswerControl.SetStateText("网络状态：结束");
                        InTestAnswerControl.StopAnswer(questionGuid);
                        break;
                    case InClassCode.TeacherGiveup:
                        InTestAnswerControl.SetStateText("网络状态：教师放弃");
                        InTestAnswerControl.StopAnswer(questionGuid);
                        break;
                    case InClassCode.NetworkException:
                        Toaster.Toast(this, errorDescription);
                        InTestAnswerControl.SetStateText("网络状态：异常");
                        InTestAnswerControl.StopAnswer(questionGuid);
                        break;
                    case InClassCode.SequeezeOut:
                        SingleButtonMessageBox.Show(Application.Current.MainWindow, errorDescription, "提示", "我知道了");
                        DradarelInClassStudent.FinalRelease();
                        Logout();
                        break;
                }
            }
            return 0;
        }

        #endregion

        private void Logout()
        {
            // OnComplete runs first, so the answer control is disposed and Complete listeners are
            // notified before the login page replaces the current view.
            OnComplete();

            ViewManager.Instance().Replace(new LoginPage());
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // The answer control is disposed before listeners run, so it must not be used after
            // Complete.
            InTestAnswerControl.Dispose();

            if (Complete != null)
                Complete();
        }
    }
}
