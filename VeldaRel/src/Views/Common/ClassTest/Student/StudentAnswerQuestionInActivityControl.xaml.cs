/*
 * Lets a student answer one question of an in-class activity inside an embedded Chromium page,
 * showing elapsed time and submitting the answer package. SetInClassStudent must run before
 * SetQuestion, which uses the student to compute the answer package guid and look up any saved
 * package. Browser calls are skipped until Chromium_FrameLoadEnd marks the page loaded; that
 * handler then replays the current question, answer package and edit state. Saving reads answer
 * JSON from the page into the answer view model. OnSubmit sends that package through the student
 * object, and StopAnswer or a successful submit locks editing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using VeldaRel.Business.Enum;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Converter;
using VeldaRel.Common.Other;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.ViewModel.Answer;
using VeldaRel.Views.Student.MyClass;

namespace VeldaRel.Views.Common.ClassTest.Student
{
    /// <summary>
    /// 答题
    /// </summary>
    public partial class StudentAnswerQuestionInActivityControl : UserControl
    {
        /// <summary>
        /// Holds the answer package for the current question; it is kept across SetQuestion calls
        /// with the same subactivity guid and cleared when the guid changes or the view closes.
        /// </summary>
        private readonly AnswerItemViewModel _answerItemViewModel = new AnswerItemViewModel();

        private DradarelInClassStudent _inClassStudent;
        private string _activityGuid;
        private DradarelQuestion _dradarelQuestion;
        private string _questionSubactivityGuid;
        /// <summary>
        /// Key of the saved package for the current question, also passed when answer JSON and
        /// image resources are stored.
        /// </summary>
        private string _answerPackageGuid;
        /// <summary>
        /// True from SetQuestion until StopAnswer or a successful submit; it gates saving, the
        /// write layer, the edit state and the browser bar.
        /// </summary>
        private bool _canAnswer;

        private readonly DelayTimer _durationTimer = new DelayTimer(1000);
        /// <summary>
        /// False until the page's first frame has loaded; until then question, answer and edit
        /// calls only store state for Chromium_FrameLoadEnd to apply.
        /// </summary>
        private bool _loadedBrowser;

        public StudentAnswerQuestionInActivityControl()
        {
            InitializeComponent();
            _durationTimer.TimerTick += _durationTimer_TimerTick;
        }

        public void Dispose()
        {
            Chromium.Dispose();
            Reset();
        }

        private bool _durationTimer_TimerTick()
        {
            // Reads the passed time from the student instead of counting ticks; after Reset clears
            // the student, ticks change nothing.
            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }
            return false;
        }

        private void SetDurationText(int duration)
        {
            string s = TimeConverter.SecondToMinuteString(duration);
            DurationTextBlock.Text = s;
        }

        public void Reset()
        {
            _durationTimer.Stop();
            _inClassStudent = null;
        }

        public void SetInClassStudent(DradarelInClassStudent student, string activityGuid)
        {
            _inClassStudent = student;
            _activityGuid = activityGuid;
            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }
        }

        private void ConfigChromium()
        {
            // The address is set only while the page has not loaded, so later calls do not
            // navigate again.
            if (!_loadedBrowser)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
            }
        }

        public void SetQuestion(DradarelQuestion question, string questionSubactivityGuid, int answer)
        {
            // Enabled first so that LoadQuestionByBrowser can set the write layer for this
            // question.
            _canAnswer = true;
            _answerItemViewModel.AnswerPackage = null;
            _dradarelQuestion = question;
            BrowserBarControl.SetStateManaager(AnswerBrowserBarStateManager.Instance(), Chromium);
            SetStateText("网络状态：运行中");
            // Starts at zero and is replaced below by the student's passed time when a student is
            // set.
            SetDurationText(0);
            if (string.IsNullOrWhiteSpace(_questionSubactivityGuid)
                || _questionSubactivityGuid != questionSubactivityGuid)
            {
                // 切换到下一个习题，将原来的习题答案清空
                // 同一个习题连续提交答案时，需要保持原来的答案
                _answerItemViewModel.Reset();
                _answerItemViewModel.SetQuestionInfo(question, true);
            }
            ShowBrowserBarControl();
            LoadQuestionByBrowser(question, _loadedBrowser);

            // Updated only after the comparison above, which needs the previous question's
            // subactivity guid.
            _questionSubactivityGuid = questionSubactivityGuid;
            // Needs a student from SetInClassStudent; the key combines activity, subactivity,
            // question and user id, so the same inputs give the same key, and Find may return null
            // when nothing is saved.
            _answerPackageGuid = _inClassStudent.CalcMd5(_activityGuid, questionSubactivityGuid, question.QuestionGuid(), UserConfigInfos.Instance().Id);
            _answerItemViewModel.AnswerPackage = App.AnswerPackageManager().Find(_answerPackageGuid);
            LoadAnswerPackageByBrowser(_answerItemViewModel.AnswerPackage, _loadedBrowser);
            SubmitButton.Visibility = Visibility.Visible;
            CloseButton.Visibility = Visibility.Collapsed;
            _durationTimer.Start();
            _answerItemViewModel.CanAnswer = true;
            EnableEdit(true, _loadedBrowser);
            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }
            // On the first question this sets the page address, and loading then finishes in
            // Chromium_FrameLoadEnd.
            ConfigChromium();
        }

        public void StopAnswer(string questionGuid)
        {
            string dradarelQuestionGuid = _dradarelQuestion.QuestionGuid();
            // A stop for another question is ignored, so only the question on screen is locked.
            if (dradarelQuestionGuid != questionGuid) return;
            SubmitButton.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Visible;
            _durationTimer.Stop();
            _canAnswer = false;
            // Called after _canAnswer is cleared, so the bar hides.
            ShowBrowserBarControl();
            ConfigChromium();
            EnableEdit(false, _loadedBrowser);
        }

        public void ShowBrowserBarControl()
        {
            // Needs a question to be set, since it asks whether the question has a whiteboard; the
            // bar shows only while answering such a question.
            BrowserBarControl.Visibility = _canAnswer && _dradarelQuestion.HasWhiteboard() ? Visibility.Visible : Visibility.Collapsed;
        }

        public void SetStateText(string msg)
        {
            StateTextBlock.Text = msg;
        }

        #region 返回等

        public event SubmitQuestionEndEventHandle SubmitQuestionEnd;

        protected virtual void OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            SubmitQuestionEndEventHandle handle = SubmitQuestionEnd;
            if (handle != null) handle(courseId, answerCount);
        }

        public event Notice.CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            Notice.CompleteEventHandle handle = Complete;
            if (handle != null) handle();
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            DoGoBack();
        }

        private void DoGoBack()
        {
            Visibility = Visibility.Collapsed;

            _durationTimer.Stop();
            ((App)Application.Current).DoResetScrollViewerPos();
            _answerItemViewModel.Reset();
            // Clearing the subactivity guid makes the next SetQuestion reset the answers, even for
            // the same subactivity.
            _questionSubactivityGuid = string.Empty;
            _answerPackageGuid = string.Empty;
            OnComplete();
        }

        #endregion

        private void SaveAnswer()
        {
            if (!_canAnswer)
            {
                return;
            }
            ShowLoadingWaiting(true);
            // Input is blocked while the answer JSON is read from the page, then restored before
            // the result is parsed.
            IsHitTestVisible = false;
            string json = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);
            ShowLoadingWaiting(false);
            IsHitTestVisible = true;
            SetAnswerPackagerJson(json);
        }

        private void SetAnswerPackagerJson(string json)
        {
            try
            {
                var result = new HtmlAnswerResult(json);

                // A failed read or an unanswered page leaves the current answer package unchanged,
                // with no message.
                if (!result.Suc)
                {
                    return;
                }

                if (!result.AnswerData.IsAnswered())
                {
                    return;
                }

                string data = result.Data;

                _answerItemViewModel.SetJsonAnswer(data, _answerPackageGuid);
            }
            catch (Exception e)
            {
                // A parse or store failure is logged and shown as a toast instead of reaching the
                // click handler.
                LogHelper.WriteException(e);
                ToastMessage("SaveAnswer 异常");
            }
        }

        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            // Saved before the confirmation so CanSubmit checks the latest page content; declining
            // keeps the saved answer but submits nothing.
            SaveAnswer();
            if (MessageBox.Show(Application.Current.MainWindow, "提交答题后将无法再次修改。\n确定要提交吗？", @"提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            if (!_answerItemViewModel.CanSubmit())
            {
                Toaster.Toast(this, "请先作答后再提交");
                return;
            }

            _durationTimer.Stop();
            ShowLoadingWaiting(true);
            int ret = _inClassStudent.SubmitAnswer(_dradarelQuestion, _answerItemViewModel.AnswerPackage);
            // A return of 0 is treated as success; any other value shows an error and leaves
            // editing enabled.
            if (ret == 0)
            {
                _canAnswer = false;
                EnableEdit(false, _loadedBrowser);
                ShowBrowserBarControl();
                SubmitButton.Visibility = Visibility.Collapsed;
                CloseButton.Visibility = Visibility.Visible;
                SetStateText("网络状态：结束");
            }
            else
            {
                ToastMessage("提交答案失败");
            }

            ShowLoadingWaiting(false);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }

        #region 浏览器相关

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // The question is stored even before the page loads, so Chromium_FrameLoadEnd can
            // render it later.
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser) return;
            if (dradarelQuestion == null)
            {
                return;
            }
            string json = dradarelQuestion.GetRenderJson();
            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
            // True is passed because loadedBrowser was already checked above.
            SetWriteLayer(dradarelQuestion, true);
            BrowserBarControl.Reset();
        }

        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            if (!loadedBrowser || !_canAnswer) return;
            if (dradarelQuestion == null)
            {
                return;
            }
            // Collects the numbers of Listen, Subjective and Survey sub-questions and gives them a
            // student writing layer; for example, sub-questions 1, 2 and 3 of another type,
            // Subjective and Survey yield [2, 3], and an empty list sends nothing.
            int qc = dradarelQuestion.GetSubQuestionCount();
            var noList = new List<int>();
            for (int i = 0; i < qc; ++i)
            {
                DradarelSubQuestionInfo info = dradarelQuestion.GetSubQuestionInfo(i);
                if (info.type == QuestionType.Listen || info.type == QuestionType.Subjective || info.type == QuestionType.Survey)
                {
                    noList.Add(info.no);
                }
            }
            if (noList.Count > 0)
            {
                HtmlChromiumBrowserFunc.SetStudentLayer(Chromium, noList);
            }
        }

        private void EnableEdit(bool enable, bool loadedBrowser)
        {
            if (!loadedBrowser) return;
            HtmlChromiumBrowserFunc.EnableEdit(Chromium, enable);
        }

        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            if (!loadedBrowser) return;
            // A null package, as when no saved answer exists, leaves the page's answer area as it
            // was loaded.
            if (answerPackage == null)
            {
                return;
            }
            string json = answerPackage.Json();
            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, true);
        }

        private void Chromium_FrameLoadEnd()
        {
            // The work is posted to the application dispatcher, so the WPF controls and view model
            // are touched on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // 禁止转页面
                HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, false, false);
                HtmlChromiumBrowserFunc.ShowQuestionStudentAnswerQuestion(Chromium);
                // True is passed explicitly because _loadedBrowser is set only at the end of this
                // block.
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerItemViewModel.AnswerPackage, true);
                EnableEdit(_canAnswer, true);
                BrowserBarControl.SetLoadHtmlEnd(true);
                _loadedBrowser = true;
            }));
        }

        private void ShowLoadingWaiting(bool visible)
        {
            LoadingPopup.IsOpen = visible;
        }

        private void Chromium_OnPhotoFinish(bool ok, BitmapImage image, string layername)
        {
            // A failed capture inserts nothing; a good one is stored as a resource under the
            // current package guid, and the returned path goes into the given layer.
            if (ok)
            {
                string path = _answerItemViewModel.AddImageResource(image, _answerPackageGuid);
                HtmlChromiumBrowserFunc.InsertFile(Chromium, path, "Image", layername);
            }
        }

        private void Chromium_OnSelectPicture(string filename, string layername)
        {
            // The chosen file is added as a resource of the current package, and its returned
            // path, not the original filename, is inserted.
            string path = _answerItemViewModel.AddResource(filename, _answerPackageGuid);
            HtmlChromiumBrowserFunc.InsertFile(Chromium, path, "Image", layername);
        }

        #endregion
    }
}
