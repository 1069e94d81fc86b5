/*
 * Shows one quiz question and a selected student's answer inside an embedded Chromium page, and
 * lets the teacher step through a list of students. Config binds the student list and selects an
 * index, which loads that student through the list's selection handler; the page's left/right
 * buttons move the shared _index in the same way. The question comes from the cloud cache or the
 * local course library, depending on the cloud flag. In cloud mode, missing questions and all
 * answer packages are fetched by a business command and then a download task, whose completion
 * handler renders them. Content that arrives before the page has loaded is kept in fields and
 * rendered by the frame-load handler, which then marks the browser as ready.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CefSharp;
using CefSharp.Wpf;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.Views.Common.Notice;
using VeldaRel.ViewModel.Answer;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    public partial class TeacherActivityWatchStudentAnswerControl : UserControl
    {
        /// <summary>
        /// Supplies the question guid, the per-student answer guids and, in local mode, the answer
        /// packages; it is set by Config.
        /// </summary>
        private DradarelQuestionSubActivity _questionSubActivity;
        private readonly DelayTimer _fanyeTimer = new DelayTimer(1000);
        private IList<AnswerStudent> _studentList;
        /// <summary>
        /// Picks the cache library and online answer download when true, and the local library and
        /// the sub-activity's own answer packages when false.
        /// </summary>
        private bool _isCloud;
        /// <summary>
        /// Direction of the next page turn: true moves _index down by one, false moves it up by
        /// one.
        /// </summary>
        private bool _isTurnLeft;
        /// <summary>
        /// Position in _studentList of the student being shown; list selection and page turns both
        /// update it, and it drives the arrow button state.
        /// </summary>
        private int _index;
        private AnswerStudent _student;
        /// <summary>
        /// Guid of the answer package last requested online; the download completion handler looks
        /// the package up by this value, so a newer request replaces it.
        /// </summary>
        private string _guid;
        /// <summary>
        /// The last question and answer package handed to the browser loaders, kept even while the
        /// page is not ready so Chromium_FrameLoadEnd can render them.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        private DradarelAnswerPackage _answerPackage;
        /// <summary>
        /// Becomes true only after the first frame load finishes; until then browser calls are
        /// skipped, and ConfigChromium sets the page address instead of updating visibility.
        /// </summary>
        private bool _loadedBrowser;

        public TeacherActivityWatchStudentAnswerControl()
        {
            InitializeComponent();
            _fanyeTimer.TimerTick += _fanyeTimer_TimerTick;
        }

        /// <summary>
        /// Shared by question and answer-package download tasks. A finished question is looked up
        /// in the task's own manager and rendered, and only then is the current student's answer
        /// download started, so the answer always follows the question. A finished answer package
        /// is found in the app-wide manager by _guid.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            switch (task.TaskType())
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    if (!suc)
                    {
                        Toaster.Toast(this, "测验题下载失败。" + "\r\n" + errorDescription);
                        return;
                    }

                    DradarelQuestionDownloadTask questionTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
                    DradarelQuestionManager dradarelQuestionManager = questionTask.QuestionManager();
                    if (dradarelQuestionManager == null)
                        return;

                    string questionGuid = _questionSubActivity.QuestionGuid();
                    DradarelQuestion dradarelQuestion = dradarelQuestionManager.Find(questionGuid);
                    if (dradarelQuestion == null)
                        return;

                    LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);
                    LoadAnswerPackageOnline(_student);
                    break;
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    // Hidden before the result is checked, so the spinner does not stay up after a
                    // failure or a missing package.
                    LoadingWaiting.Visibility = Visibility.Collapsed;
                    if (!suc)
                    {
                        Toaster.Toast("答题包下载失败。" + "\r\n" + errorDescription);
                        return;
                    }

                    var dradarelAnswerPackage = App.AnswerPackageManager().Find(_guid);
                    if (dradarelAnswerPackage == null)
                        return;

                    LoadAnswerPackageByBrowser(dradarelAnswerPackage, _loadedBrowser);
                    LoadingWaiting.Visibility = Visibility.Collapsed;

                    break;
            }
        }

        /// <summary>
        /// Steps _index one place in the _isTurnLeft direction, just as TurnPage does, then
        /// refreshes the arrows and loads that student.
        /// </summary>
        private bool _fanyeTimer_TimerTick()
        {
            _index = _isTurnLeft ? _index - 1 : _index + 1;

            ShowTurnLeftRightButton(_index, _loadedBrowser);

            LoadAnswerStudent(_studentList[_index]);

            return true;
        }

        /// <summary>
        /// Returns false and changes nothing when the sub-activity or list is missing, the list is
        /// empty, or the index is negative.
        /// </summary>
        public bool Config(DradarelQuestionSubActivity questionSubActivity, IList<AnswerStudent> list, int index, bool isCloud = false)
        {
            if (questionSubActivity == null || list == null || list.Count == 0 || index < 0)
            {
                return false;
            }
            StudentListBorder.Visibility = Visibility.Visible;
            _isCloud = isCloud;
            // Must run before _questionSubActivity and the list are assigned; on the first call it
            // only points the browser at the page.
            ConfigChromium();

            _questionSubActivity = questionSubActivity;
            _studentList = list;
            // Clearing ItemsSource first resets the selection to -1, so assigning the index always
            // raises SelectionChanged. That loads the student even when the same list and index
            // are configured again.
            StudentListBox.ItemsSource = null;
            StudentListBox.ItemsSource = _studentList;
            StudentListBox.SelectedIndex = index;

            // The checkboxes are restored from the shared state singleton; changing IsChecked
            // raises their handlers, which save the same value back.
            var manager = TeacherWatchStudentAnswerBrowserBarStateManager.Instance();
            ShowQuestionCheckBox.IsChecked = manager.ShowTitle;
            ShowAnswerCheckBox.IsChecked = manager.ShowAnswer;

            return true;
        }

        /// <summary>
        /// Before the first load, this sets the page address and registers the callback object for
        /// the page's left/right buttons. Once the page is loaded, it only reapplies the saved
        /// title and answer visibility.
        /// </summary>
        private void ConfigChromium()
        {
            if (!_loadedBrowser)
            {
                Chromium.Address = VeldaRel.Common.Const.SitePathConst.QuestionHtml;
                var obj = new QuestionHtmlCallbackObjectForJs();
                obj.TurnLeft += Obj_TurnLeft;
                obj.TurnRight += Obj_TurnRight;
                // The page script reaches these TurnLeft/TurnRight handlers through the name
                // callbackObj.
                Chromium.RegisterJsObject("callbackObj", obj, true);
            }
            else
            {
                var manager = TeacherWatchStudentAnswerBrowserBarStateManager.Instance();
                ChromiumBrowserFunc.ShowQuestionTeacherWatchStudentAnswer(Chromium, manager.ShowTitle, manager.ShowAnswer);
            }
        }

        private void Obj_TurnLeft(string msg)
        {
            _isTurnLeft = true;
            TurnPage();
        }

        private void Obj_TurnRight(string msg)
        {
            _isTurnLeft = false;
            TurnPage();
        }

        /// <summary>
        /// Moves one student in the chosen direction and loads them; StudentListBox's selection is
        /// not changed by this.
        /// </summary>
        private void TurnPage()
        {
            _index = _isTurnLeft ? _index - 1 : _index + 1;

            ShowTurnLeftRightButton(_index, _loadedBrowser);

            LoadAnswerStudent(_studentList[_index]);
        }

        /// <summary>
        /// Called from the list selection; storing the index lets later page turns continue from
        /// this student.
        /// </summary>
        private void LoadAnswerStudentByIndex(int index)
        {
            _index = index;

            ShowTurnLeftRightButton(index, _loadedBrowser);
            var student = _studentList[index];
            LoadAnswerStudent(student);
        }

        /// <summary>
        /// Shows the name, then looks up the question in the cache or local library. If it is
        /// missing, cloud mode requests the question, and the answer is loaded later by the
        /// download completion; local mode shows a toast and stops. If it is found, the answer is
        /// loaded online or from the sub-activity.
        /// </summary>
        private void LoadAnswerStudent(AnswerStudent student)
        {
            NameTextBlock.Text = student.Name;
            _student = student;

            string questionGuid = _questionSubActivity.QuestionGuid();
            DradarelQuestionManager dradarelQuestionManager;
            if (_isCloud)
                dradarelQuestionManager = App.CacheDradarelCourseManager().QuestionLibrary();
            else
                dradarelQuestionManager = App.LocalDradarelCourseManager().QuestionLibrary();

            DradarelQuestion dradarelQuestion = dradarelQuestionManager.Find(questionGuid);
            if (dradarelQuestion != null)
            {
                LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);
            }
            else
            {
                if (_isCloud)
                {
                    PostNewGetActivityQuestionInfoCommand(questionGuid);
                }
                else
                {
                    Toaster.Toast("该测验题已被删除，无法查看！");
                }

                return;
            }

            if (_isCloud)
            {
                LoadAnswerPackageOnline(student);
            }
            else
            {
                LoadAnswerPackage(student);
            }
        }

        /// <summary>
        /// The spinner stays visible until the answer download completes or fails.
        /// </summary>
        private void LoadAnswerPackageOnline(AnswerStudent student)
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            _guid = _questionSubActivity.QuestionAnswerGuid(student.Id);

            PostNewGetAnswerPackageInfoCommand(_guid);
        }

        private void LoadAnswerPackage(AnswerStudent student)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            // Local mode reads the package straight from the sub-activity, so no download or
            // spinner is needed.
            DradarelAnswerPackage dradarelAnswerPackage = _questionSubActivity.QuestionAnswer(student.Id);
            LoadAnswerPackageByBrowser(dradarelAnswerPackage, _loadedBrowser);
        }

        /// <summary>
        /// 获取测验题下载信息
        /// </summary>
        private void PostNewGetActivityQuestionInfoCommand(string guid)
        {
            LoadingWaiting.Visibility = Visibility.Visible;

            var cmd = new CommandOfGetActivityQuestionDownloadByGuid { UriParam = guid };
            cmd.NotifyResult += GetActivityQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On success, this downloads the question into the cache library and routes completion to
        /// _dradarelDownloader_DownloadCompleted. Any exception, such as a model of an unexpected
        /// type, is logged and not rethrown.
        /// </summary>
        private void GetActivityQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                LoadingWaiting.Visibility = Visibility.Collapsed;

                if (cmd.LoadResult == Business.Enum.LoadResult.Failed)
                {
                    Toaster.Toast(this, cmd.GetErrorMessage());
                    return;
                }

                var model = (QuestionDetailModel) cmd.Model;
                DradarelQuestionManager manager = App.CacheDradarelCourseManager().QuestionLibrary();
                if (manager == null)
                {
                    Toaster.Toast(this, "QuestionManager不能为空。");
                    return;
                }

                FcQuestionDownloadTask task = new FcQuestionDownloadTask(new QuestionTaskInfo(model), manager, DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 获取学生主观题作答信息
        /// </summary>
        private void PostNewGetAnswerPackageInfoCommand(string guid)
        {
            var cmd = new CommandOfGetActivitySubjectiveAnswerDownload { UriParam = guid };
            cmd.NotifyResult += GetAnswerPackageInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetAnswerPackageInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == Business.Enum.LoadResult.Failed)
                {
                    LoadingWaiting.Visibility = Visibility.Collapsed;
                    Toaster.Toast(cmd.GetErrorMessage());
                    return;
                }

                var model = (ActivityAnswerDownInfoModel)cmd.Model;
                // The file URL is the subjective-file root followed by the answer file name. The
                // package is stored in the app answer manager, where the completion handler looks
                // it up by _guid.
                FcAnswerPackageDownloadTask task = new FcAnswerPackageDownloadTask(model.SubjectiveGuid, (int)model.SubjectiveVersion, PublicBusiness.RootUrlListModel.SubjectiveFileUrl + model.AnswerFileName, App.AnswerPackageManager(), DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        private void StudentListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when the selection is cleared, for example while Config resets
            // ItemsSource; that case is ignored.
            int index = ((ListBox)sender).SelectedIndex;
            if (index == -1)
                return;

            LoadAnswerStudentByIndex(index);
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            Goback();
        }

        /// <summary>
        /// _studentList is the same list object passed to Config, so clearing it also empties the
        /// caller's list.
        /// </summary>
        private void Goback()
        {
            _studentList?.Clear();
            OnComplete();
        }

        public event CompleteEventHandle Complete;
        protected virtual void OnComplete()
        {
            // The browser is disposed before Complete listeners run, so the control's page cannot
            // be used after going back.
            Chromium.Dispose();
            CompleteEventHandle handle = Complete;
            if (handle != null)
                handle();
        }

        /// <summary>
        /// The question is stored first, so a call made before the page loads is replayed later.
        /// The correct answer is shown only when the question allows it and the answer checkbox is
        /// checked.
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

            LoadingWaiting.Visibility = Visibility.Collapsed;
            bool showAnswer;
            if (_dradarelQuestion.IsShowCorrectAnswer() && ShowAnswerCheckBox.IsChecked == true)
                showAnswer = true;
            else
                showAnswer = false;
            ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            var json = dradarelQuestion.GetRenderJson();
            ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");
        }

        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            // Stored before the ready check for the same replay by Chromium_FrameLoadEnd.
            _answerPackage = answerPackage;

            if (!loadedBrowser)
                return;

            if (answerPackage == null)
            {
                return;
            }

            LoadingWaiting.Visibility = Visibility.Collapsed;
            var json = answerPackage.Json();
            ChromiumBrowserFunc.LoadAnswer(Chromium, json, false);
        }

        /// <summary>
        /// CefSharp raises this off the WPF thread, so the work is dispatched to the UI thread. It
        /// sets teacher mode, applies visibility, renders any stored question and answer, and only
        /// then sets _loadedBrowser.
        /// </summary>
        private void Chromium_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowTurnLeftRightButton(_index, true);
                ChromiumBrowserFunc.SetModeTeacher(Chromium);
                var manager = TeacherWatchStudentAnswerBrowserBarStateManager.Instance();
                ChromiumBrowserFunc.ShowQuestionTeacherWatchStudentAnswer(Chromium, manager.ShowTitle, manager.ShowAnswer);
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerPackage, true);
                _loadedBrowser = true;
            }));
        }

        /// <summary>
        /// The left arrow shows when index &gt; 0, and the right arrow when index is below the last
        /// item. With 3 students: index 0 shows right only, index 1 shows both, and index 2 shows
        /// left only.
        /// </summary>
        private void ShowTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;

            int count = StudentListBox.Items.Count;
            ChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, index > 0, index < count - 1 && count > 0 && index >= 0);
        }

        private void OnCheckedShowQuestion(object sender, RoutedEventArgs e)
        {
            var manager = TeacherWatchStudentAnswerBrowserBarStateManager.Instance();
            // The choice is saved even before the page loads, so the next Config and frame load
            // apply it.
            manager.SaveShowTitle(true);
            if (_loadedBrowser)
            {
                ChromiumBrowserFunc.ShowQuestionTitle(Chromium, true);
            }
        }

        private void OnUncheckedShowQuestion(object sender, RoutedEventArgs e)
        {
            var manager = TeacherWatchStudentAnswerBrowserBarStateManager.Instance();
            manager.SaveShowTitle(false);
            if (_loadedBrowser)
            {
                ChromiumBrowserFunc.ShowQuestionTitle(Chromium, false);
            }
        }

        /// <summary>
        /// Checking the box still keeps answers hidden for a question that does not allow showing
        /// its correct answer, or when no question is loaded.
        /// </summary>
        private void OnCheckedShowAnswer(object sender, RoutedEventArgs e)
        {
            var manager = TeacherWatchStudentAnswerBrowserBarStateManager.Instance();
            manager.SaveShowAnswer(true);
            if (_loadedBrowser)
            {
                bool showAnswer = _dradarelQuestion != null && _dradarelQuestion.IsShowCorrectAnswer();
                ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            }
        }

        private void OnUncheckedShowAnswer(object sender, RoutedEventArgs e)
        {
            var manager = TeacherWatchStudentAnswerBrowserBarStateManager.Instance();
            manager.SaveShowAnswer(false);
            if (_loadedBrowser)
            {
                ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
            }
        }
    }
}
