/*
 * Hosts an embedded Chromium page that shows one in-class practice question and lets a student
 * answer it, insert pictures from a file or camera, and submit. SetInClassStudent must run before
 * SetQuestion, which keeps or resets the answer state, finds the stored answer package and, on
 * first use, points the browser at the question page. Until that page reports load end, browser
 * calls are skipped, and Chromium_FrameLoadEnd then replays the question, answer and edit state.
 * StopAnswer or a successful submit locks editing, and closing clears the answer state and raises
 * Complete.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger;
using Newtonsoft.Json;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Business.ViewModel;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.Student;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Photo;
using VeldaRel.QuestionHtml;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// 随堂练习 学生作答 试题列表/试题作答 页面
    /// </summary>
    public partial class StudentAnswerQuestionInActivityControl : UserControl
    {
        public event SubmitQuestionEndEventHandle SubmitQuestionEnd;

        private readonly AnswerItemViewModel _answerItemViewModel = new AnswerItemViewModel();
        private readonly DelayTimer _durationTimer = new DelayTimer(1000);

        /// <summary>
        /// Starting this timer from a page callback makes the file dialog open in its tick instead
        /// of inside the callback itself.
        /// </summary>
        private readonly DelayTimer _insertImageFileTimer = new DelayTimer(100);

        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Holds the subactivity guid from the previous SetQuestion call, so a repeated call for
        /// the same subactivity can keep the answers already in the view model.
        /// </summary>
        private string _questionSubactivityGuid;
        /// <summary>
        /// Key for the stored answer package and for resources added to it; set in SetQuestion and
        /// cleared in DoGoBack.
        /// </summary>
        private string _answerPackageGuid;
        private bool _canAnswer;
        private bool _showPhoto;
        /// <summary>
        /// Layer name passed in by the page when it asks for a file, kept until the picture is
        /// ready to insert.
        /// </summary>
        private string _layername;
        private DradarelInClassStudent _inClassStudent;
        private string _activityGuid;
        /// <summary>
        /// Set while the file dialog is open, so a tick that arrives before the dialog closes does
        /// not open a second one.
        /// </summary>
        private bool _fileInserting;
        /// <summary>
        /// Ensures the browser address and the callbackObj JS object are set up only once for this
        /// control.
        /// </summary>
        private bool _chromiumConfigured;

        public StudentAnswerQuestionInActivityControl()
        {
            this.InitializeComponent();

            _durationTimer.TimerTick += _durationTimer_TimerTick;
            _insertImageFileTimer.TimerTick += _insertImageFileTimer_TimerTick;
        }

        bool _insertImageFileTimer_TimerTick()
        {
            // A tick that arrives while a dialog is already open does nothing.
            if (_fileInserting)
            {
                return true;
            }
            //选择文件
            _fileInserting = true;
            string filePath = FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            // A cancelled dialog or empty path clears the flag and inserts nothing.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                _fileInserting = false;
                return true;
            }
            _fileInserting = false;

            // The file is first added as a resource of the current answer package, and the path
            // that comes back is what gets inserted into the page layer.
            string resPath = _answerItemViewModel.AddResource(filePath, _answerPackageGuid);
            HtmlChromiumBrowserFunc.InsertFile(Chromium, resPath, "Image", _layername);
            return true;
        }

        public void Dispose()
        {
            // The browser is disposed before Reset stops the duration timer and drops the student.
            Chromium.Dispose();

            Reset();
        }

        /// <summary>
        /// 更新做题耗时
        /// </summary>
        /// <returns></returns>
        bool _durationTimer_TimerTick()
        {
            // With no student set, the tick leaves the text unchanged.
            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }
            return false;
        }

        private void SetDurationText(int duration)
        {
            string durationString = TimeConverter.SecondToMinuteString(duration);
            DurationTextBlock.Text = durationString;
        }

        /// <summary>
        /// 重设
        /// </summary>
        public void Reset()
        {
            // Stopping the timer before clearing the student keeps a later tick from reading a
            // student that is no longer current.
            _durationTimer.Stop();

            _inClassStudent = null;
        }

        /// <summary>
        /// 设置学生
        /// </summary>
        /// <param name="student"></param>
        /// <param name="activityGuid"></param>
        public void SetInClassStudent(DradarelInClassStudent student, string activityGuid)
        {
            _inClassStudent = student;
            _activityGuid = activityGuid;

            // The elapsed time is shown right away instead of waiting for the first timer tick.
            if (_inClassStudent != null)
            {
                SetDurationText(_inClassStudent.QuestionPassedTime());
            }
        }

        private void ConfigChromium()
        {
            // Once the browser has been configured, the address is not assigned again and
            // callbackObj is not registered again.
            if (_loadedBrowser || _chromiumConfigured)
            {
                return;
            }
            // The flag is set before the address is assigned, so a call that comes back in while
            // loading cannot register callbackObj a second time.
            _chromiumConfigured = true;

            Chromium.Address = SiteConst.QuestionHtml;
            QuestionHtmlCallbackObjectForJs obj = new QuestionHtmlCallbackObjectForJs();
            obj.InsertFile += Obj_InsertFile;
            // The page calls back into this object, and its InsertFile event leads to
            // Obj_InsertFile.
            Chromium.Chromium.RegisterJsObject("callbackObj", obj, true);
        }

        private void Obj_InsertFile(QuestionHtmlCallbackObjectForJs.InsertFileType type, string layername)
        {
            _layername = layername;
            // Photo requests use the shared camera viewer, and every other type opens the picture
            // file dialog through the timer.
            if (type == QuestionHtmlCallbackObjectForJs.InsertFileType.Photo)
            {
                // If the camera cannot be initialised, a message box is shown and the viewer is
                // not opened.
                if (App.PhotoViewer().Init())
                {
                    ShowPhotoViewer();
                }
                else
                {
                    UserMessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。", "", false, true);
                }
            }
            else
            {
                _insertImageFileTimer.Start();
            }
        }

        /// <summary>
        /// 显示Photo
        /// </summary>
        private void ShowPhotoViewer()
        {
            // The browser is hidden on every call, while the _showPhoto guard keeps the
            // PhotoFinish handler from being attached twice and the viewer from being added to the
            // container twice.
            Chromium.ShowChromium(false);

            if (_showPhoto)
            {
                return;
            }
            _showPhoto = true;

            App.PhotoViewer().PhotoFinish += PhotoViewer_PhotoFinish;
            App.ViewContainer().Add(App.PhotoViewer());
        }

        /// <summary>
        /// 隐藏Photo
        /// </summary>
        private void HidePhotoViewer()
        {
            // Mirrors ShowPhotoViewer: the browser is always shown again, but the handler is
            // detached and the viewer removed only if they were added.
            Chromium.ShowChromium(true);

            if (!_showPhoto)
            {
                return;
            }
            _showPhoto = false;

            App.PhotoViewer().PhotoFinish -= PhotoViewer_PhotoFinish;
            App.ViewContainer().Remove(App.PhotoViewer());
        }

        void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            if (ok)
            {
                // The captured image is stored in the answer package, and the returned path is
                // inserted into the layer the page asked for.
                string resPath = _answerItemViewModel.AddImageResource(image, _answerPackageGuid);
                HtmlChromiumBrowserFunc.InsertFile(Chromium, resPath, "Image", _layername);
            }

            // The viewer is closed whether or not a photo was taken.
            HidePhotoViewer();
        }

        /// <summary>
        /// 设置试题
        /// </summary>
        /// <param name="question"></param>
        /// <param name="questionSubactivityGuid"></param>
        /// <param name="answer"></param>
        public void SetQuestion(DradarelQuestion question, string questionSubactivityGuid, int answer)
        {
            _canAnswer = true;

            // The package is cleared before any browser call, so a page load during this method
            // cannot replay the previous question's answers.
            _answerItemViewModel.AnswerPackage = null;
            _dradarelQuestion = question;
            BrowserBarControl.SetStateManaager(AnswerBrowserBarStateManager.Instance(), Chromium);

            SetStateText("网络状态：运行中");
            SetDurationText(0);

            // The answer view model is reset only for a new subactivity: when this call has the
            // same guid as the last one, the answers in progress are kept. After DoGoBack the
            // stored guid is empty, so the next call always starts fresh.
            if (String.IsNullOrWhiteSpace(_questionSubactivityGuid) || _questionSubactivityGuid != questionSubactivityGuid)
            {
                _answerItemViewModel.Reset();
                _answerItemViewModel.SetQuestionInfo(question, true);
            }

            ShowBrowserBarControl();
            // On the first call _loadedBrowser is false, so this and the other browser steps below
            // only store state, which Chromium_FrameLoadEnd applies once the page exits.
            LoadQuestionByBrowser(question, _loadedBrowser);

            _questionSubactivityGuid = questionSubactivityGuid;
            // Needs SetInClassStudent to have set a student first, because _inClassStudent is used
            // here without a null check. The key combines activity, subactivity, question and
            // current user id.
            _answerPackageGuid = _inClassStudent.CalcMD5(_activityGuid, questionSubactivityGuid, question.QuestionGuid(), App.UserConfigInfos().Id);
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

            // Runs last so that the page, once it loads, finds the question and the answer package
            // already set.
            ConfigChromium();
        }

        /// <summary>
        /// 试题结束
        /// </summary>
        /// <param name="questionGuid"></param>
        public void StopAnswer(string questionGuid)
        {
            // End notices for any other question are ignored. This needs SetQuestion to have run
            // so that _dradarelQuestion is set.
            string currentQuestionGuid = _dradarelQuestion.QuestionGuid();
            if (currentQuestionGuid != questionGuid)
            {
                return;
            }

            // Swaps Submit for Close and stops the clock, so the student can only view and leave.
            SubmitButton.Visibility = Visibility.Collapsed;
            CloseButton.Visibility = Visibility.Visible;

            _durationTimer.Stop();
            _canAnswer = false;

            ShowBrowserBarControl();
            ConfigChromium();
            // Editing is locked only if the page has loaded; otherwise Chromium_FrameLoadEnd
            // applies the locked state, because _canAnswer is now false.
            EnableEdit(false, _loadedBrowser);
        }

        public void ShowBrowserBarControl()
        {
            // The whiteboard bar is visible only while answering is allowed and the question has a
            // whiteboard, so it is re-evaluated after every change to _canAnswer.
            if (_canAnswer && _dradarelQuestion.HasWhiteboard())
            {
                BrowserBarControl.Visibility = Visibility.Visible;
            }
            else
            {
                BrowserBarControl.Visibility = Visibility.Collapsed;
            }
        }

        public void SetStateText(string msg)
        {
            StateTextBlock.Text = msg;
        }

        /// <summary>
        /// 设置边栏标题
        /// </summary>
        public void SetSidebarTitle(string title)
        {
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            DoGoBack();
        }

        private void DoGoBack()
        {
            // Hides the control, stops timing and clears the answer state and both guids, so the
            // next SetQuestion resets the view model, then raises Complete.
            this.Visibility = Visibility.Collapsed;

            _durationTimer.Stop();

            ((App)(Application.Current)).DoResetScrollViewerPos();

            _answerItemViewModel.Reset();
            _questionSubactivityGuid = string.Empty;
            _answerPackageGuid = string.Empty;

            this.OnComplete();
        }

        private void SaveAnswer()
        {
            // After the question has ended or been submitted, nothing more is saved.
            if (!_canAnswer)
            {
                return;
            }

            ShowLoadingWaiting(true);
            // Input is blocked while the answer JSON is read from the page.
            this.IsHitTestVisible = false;

            string answerJson = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);

            ShowLoadingWaiting(false);
            this.IsHitTestVisible = true;
            if (string.IsNullOrWhiteSpace(answerJson))
            {
                return;
            }

            try
            {
                // The page reply is an envelope: a failed result or one with no data stores
                // nothing.
                HtmlResult<object> htmlResult = JsonConvert.DeserializeObject<HtmlResult<object>>(answerJson);
                if (!htmlResult.Success || htmlResult.Data == null)
                {
                    return;
                }
                string resultString = JsonConvert.SerializeObject(htmlResult.Data);

                // Data is serialized again and read as a list, and only the first entry is
                // checked. If it has no items or is not answered, the stored answer is left
                // unchanged. For example, a reply whose first entry has an empty Items array
                // returns here.
                IList<HtmlAnswerData> htmlDatas = JsonConvert.DeserializeObject<IList<HtmlAnswerData>>(resultString);
                if (htmlDatas.Count <= 0 || htmlDatas[0].Items.Length == 0)
                {
                    return;
                }

                if (!htmlDatas[0].IsAnswered())
                {
                    return;
                }

                string dataJson = JsonConvert.SerializeObject(htmlResult.Data);
                // The whole Data JSON is stored under the current answer package key.
                _answerItemViewModel.SetJsonAnswer(dataJson, _answerPackageGuid);
            }
            catch (Exception ex)
            {
                // Parse errors are logged and shown as a toast instead of being thrown to the
                // caller.
                LogHelper.WriteException(ex);
                ToastMessage("SaveAnswer 异常");
            }
        }

        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            // The answer is saved before the confirmation box, so CanSubmit below checks the
            // latest answer from the page.
            SaveAnswer();

            MessageBoxResult choose = MessageBox.Show(Application.Current.MainWindow, "提交答题后将无法再次修改。\n确定要提交吗？", "提示", MessageBoxButton.YesNo);
            if (choose != MessageBoxResult.Yes)
            {
                return;
            }

            if (!_answerItemViewModel.CanSubmit())
            {
                Toaster.Toast(this, "请先作答后再提交");
                return;
            }

            // The clock stops before the submit call and is not restarted afterwards.
            _durationTimer.Stop();

            ShowLoadingWaiting(true);

            int result = _inClassStudent.SubmitAnswer(_dradarelQuestion, _answerItemViewModel.AnswerPackage);
            // Only S_OK locks the question. Any other result just shows a toast, and the Submit
            // button stays visible.
            if (result == HResult.S_OK)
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

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // The question is stored even when the page is not loaded yet, so
            // Chromium_FrameLoadEnd can render it later.
            _dradarelQuestion = dradarelQuestion;
            if (!loadedBrowser)
            {
                return;
            }

            if (dradarelQuestion == null)
            {
                return;
            }

            string question = dradarelQuestion.GetRenderJson();
            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, question, "");

            // A freshly rendered question gets its student write layers and a reset browser bar.
            SetWriteLayer(dradarelQuestion, true);
            BrowserBarControl.Reset();
        }

        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            // Write layers are set up only while answering is allowed.
            if (!_canAnswer) return;

            if (dradarelQuestion == null)
            {
                return;
            }

            int subQuestionCount = dradarelQuestion.GetSubQuestionCount();
            List<int> noList = new List<int>();
            for (int i = 0; i < subQuestionCount; i++)
            {
                DradarelSubQuestionInfo subQuestionInfo = dradarelQuestion.GetSubQuestionInfo(i);
                // Only listening, subjective and survey sub-questions get a student layer. For
                // example, sub-questions numbered 1, 2 and 3 with types of some other type,
                // Subjective and Survey produce [2, 3].
                if (subQuestionInfo.type == QuestionType.Listen || subQuestionInfo.type == QuestionType.Subjective || subQuestionInfo.type == QuestionType.Survey)
                {
                    noList.Add(subQuestionInfo.no);
                }
            }

            // When no sub-question matches, the page is not called at all.
            if (noList.Count > 0)
            {
                HtmlChromiumBrowserFunc.SetStudentLayer(Chromium, noList);
            }
        }

        private void EnableEdit(bool enable, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            HtmlChromiumBrowserFunc.EnableEdit(Chromium, enable);
        }

        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            // With no stored package (a question not yet answered), the page keeps its empty
            // answer.
            if (answerPackage == null)
            {
                return;
            }

            string json = answerPackage.Json();
            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, true);
        }

        /// <summary>
        /// Becomes true only at the end of the load-end handler. Methods that take a loadedBrowser
        /// flag skip browser calls until then.
        /// </summary>
        private bool _loadedBrowser;

        private void Chromium_FrameLoadEnd()
        {
            // The work is queued on the application dispatcher because it touches the browser
            // control and other WPF elements.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, false, false);
                HtmlChromiumBrowserFunc.ShowQuestionStudentAnswerQuestion(Chromium);
                // Replays the stored question, answer package and edit state, which the earlier
                // calls skipped because the page was not loaded yet.
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerItemViewModel.AnswerPackage, true);
                EnableEdit(_canAnswer, true);
                BrowserBarControl.SetLoadHtmlEnd(true);
                // Set last, so the replay above runs through its own explicit true arguments
                // instead of this field.
                _loadedBrowser = true;
            }));
        }

        /// <summary>
        /// 提交完答案回调
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="answerCount">已提交题数</param>
        protected virtual void OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            // The handler is copied into a local before the null check, so a handler removed in
            // between does not cause a null call.
            SubmitQuestionEndEventHandle handle = this.SubmitQuestionEnd;
            if (handle != null) handle(courseId, answerCount);
        }

        /// <summary>
        /// Complete
        /// </summary>
        public event CompleteEventHandle Complete;

        /// <summary>
        /// 触发Complete事件
        /// </summary>
        protected virtual void OnComplete()
        {
            CompleteEventHandle handle = this.Complete;
            if (handle != null) handle();
        }

        private void ShowLoadingWaiting(bool visible)
        {
            // Opening and closing the loading popup is the whole busy indicator used around saving
            // and submitting.
            LoadingPopup.IsOpen = visible;
        }
    }

    /// <summary>
    /// A plain data holder with an id, a name and an answer package guid; the guid is a public
    /// field, not a property.
    /// </summary>
    public class StudentAnswerCommentInfoItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string AnswerPackageGuid;
    }
}
