/*
 * Runs a teacher's marking session for one question across a list of student answers, shown in an
 * embedded browser page. Config stores the ids, fills the student list, creates an uploader and
 * requests the question info. That reply starts a question download, whose completion requests the
 * notation scores for the listed students, which in turn selects the starting student and
 * downloads that student's answer package. Switching students first reads the marking out of the
 * browser into the answer package, then uploads score and annotation; the upload result either
 * moves to _nextIndex or leaves through Goback, which raises CompleteAnnotation. Browser calls are
 * skipped until Chromium_FrameLoadEnd sets _loadedBrowser, and that handler replays the pending
 * question, answer package and write layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.Upload;
using VeldaRel.Common.Const;
using VeldaRel.Common.BitmapConvert;
using VeldaRel.Common.Other;
using VeldaRel.Common.Win32;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.ViewModel.Other;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Answer;
using VeldaRel.Views.Common.Messge;
using Newtonsoft.Json;

namespace VeldaRel.Views.Teacher.MyClass.Course
{
    /// <summary>
    /// QuestionMarkingControl.xaml 的交互逻辑
    /// </summary>
    public partial class QuestionMarkingControl
    {
        #region 私有变量

        /// <summary>
        /// 是否点击按钮退出批改
        /// </summary>
        private bool _isGoback = false;

        /// <summary>
        /// While false, StudentListBox_OnSelectionChanged returns at once, so a selection set from
        /// code does not trigger a save and upload; SetStudentListBoxIndex clears it around its own
        /// assignment.
        /// </summary>
        private bool _userSet = true;
        /// <summary>
        /// Set by LoadQuestionByBrowser even before the browser has loaded, and cleared in Config;
        /// Chromium_FrameLoadEnd and AnswerPackgeDownloadCompleted read it to render the question
        /// and the teacher write layer.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;

        /// <summary>
        /// 班级编号
        /// </summary>
        private int _classId;

        /// <summary>
        /// 课程编号
        /// </summary>
        private int _courseId;

        /// <summary>
        /// 测验题编号
        /// </summary>
        private int _questionId;

        /// <summary>
        /// 上一个学生在列表中的位置
        /// </summary>
        private int _index;

        /// <summary>
        /// 下一个学生在列表中的位置
        /// </summary>
        private int _nextIndex;

        /// <summary>
        /// 批注是否已提交到服务器
        /// </summary>
        private bool _changed;

        /// <summary>
        /// 是否能批改
        /// </summary>
        private bool _canMark;

        /// <summary>
        /// 上一个学生ID
        /// </summary>
        private int _studentId;

        /// <summary>
        /// Bound to ScoreListBox; the list's SelectedIndex is used directly as the score, both when
        /// uploading and when comparing with TeacherAnnotation.Score, so -1 means no score
        /// selected.
        /// </summary>
        private readonly ScoreListViewModel _scoreListViewModel = new ScoreListViewModel();

        /// <summary>
        /// Backs StudentListBox; its Annotation property is the current student entry, the one that
        /// SaveMarking writes into and the uploader sends.
        /// </summary>
        private readonly TeacherAnnotaionListViewModel _annotaionListViewModel = new TeacherAnnotaionListViewModel();
        /// <summary>
        /// Recreated with the current ids on every Config, and set to null by Goback.
        /// </summary>
        private AnnotateUploader _uploader;

        /// <summary>
        /// 测验题GUID
        /// </summary>
        private string _questionGuid;

        /// <summary>
        /// Becomes true only in Chromium_FrameLoadEnd; while it is false the browser-facing methods
        /// return early, and that handler later renders whatever question and answer package are
        /// already stored.
        /// </summary>
        private bool _loadedBrowser;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public QuestionMarkingControl()
        {
            //加载xaml
            InitializeComponent();
            //得分列表
            ScoreListBox.DataContext = _scoreListViewModel;
        }



        /// <summary>
        /// download Event
        /// </summary>
        /// <param name="task"></param>
        /// <param name="suc"></param>
        /// <param name="errorDescription"></param>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            //task type
            switch (task.TaskType())
            {
                // Question downloads and answer-package downloads both register this same handler,
                // so the task type picks the follow-up; any other task type is ignored.
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    QuestionDownloadCompleted(task, suc, errorDescription);
                    break;
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    AnswerPackgeDownloadCompleted(suc, errorDescription);
                    break;
            }
        }

        /// <summary>
        /// 测验题下载完成
        /// </summary>
        /// <param name="task"></param>
        /// <param name="suc"></param>
        /// <param name="errorDescription"></param>
        private void QuestionDownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            //失败
            if (!suc)
            {
                // A failed question download ends the session: the toast shows the error, the
                // state layout switches to Repeat, and Goback notifies the parent window.
                ToastMessage("测验题下载失败。\r\n" + errorDescription);

                ShowUploadMarkStateLayout(LoadState.Repeat);

                Goback();

                return;
            }

            // Wraps the finished task's pointer to reach its question manager, then looks up the
            // question by the guid saved in QuestionInfos_NotifyResult; when it is not found, no
            // score request is sent.
            DradarelQuestionDownloadTask task1 = new DradarelQuestionDownloadTask(task.Ptr(), true);
            var questionManager = task1.QuestionManager();
            var question = questionManager?.Find(_questionGuid);

            if (question == null)
            {
                return;
            }

            // The Id of every annotation in the list, which SelectStudent also treats as the
            // student id; these go out as the DeliveryParam of the score request.
            var list = _annotaionListViewModel.Annotations.Select(t => t.Id).ToList();
            //POST
            PostNewGetNotationScoreInTeacherCommand(_courseId, _classId, _questionId, list);
        }

        /// <summary>
        /// 答题包下载完成
        /// </summary>
        private void AnswerPackgeDownloadCompleted(bool suc, string errorDescription)
        {
            //失败
            if (!suc)
            {
                // A failed answer-package download also ends the session through Goback, after
                // showing Repeat and the error.
                ShowLoadQuestionStateLayout(LoadState.Repeat);

                ToastMessage("答题包下载失败。\r\n" + errorDescription);

                Goback();
                return;
            }


            // The download task stored the package in App.AnswerPackageManager; it is fetched by
            // the current annotation's AnswerFileGuid and attached to that annotation, where
            // SaveMarking, the image inserts and Chromium_FrameLoadEnd look for it.
            var answerPackage = App.AnswerPackageManager().Find(_annotaionListViewModel.Annotation.AnswerFileGuid);

            //答题包
            _annotaionListViewModel.Annotation.AnswerPackage = answerPackage;

            //显示答题包
            if (answerPackage != null)
            {
                // Both calls do nothing until the browser has loaded; the write layer for teacher
                // marking is only set up when marking is allowed.
                LoadAnswerPackageByBrowser(answerPackage, _loadedBrowser);

                if (_canMark)
                {
                    SetWriteLayer(_dradarelQuestion, _loadedBrowser);
                }
            }
        }

        /// <summary>
        /// 配置消息
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <param name="classId"></param>
        /// <param name="courseId"></param>
        /// <param name="questionId"></param>
        /// <param name="canMark"></param>
        public void Config(List<AnswerStudent> list, int index, int classId, int courseId, int questionId, bool canMark)
        {
            //学生ID
            _studentId = list[index].Id;

            // Reset per session so that CompleteAnnotation reports whether at least one upload in
            // this session returned Suc.
            _changed = false;

            _isGoback = false;

            _canMark = canMark;

            _classId = classId;

            _courseId = courseId;

            _questionId = questionId;

            // The list is replaced before _index is set; the starting student is only selected
            // later, once the score request in GetNotationScoreInTeacher_NotifyResult has filled
            // the answer list.
            SetStudentList(list);

            _index = index;

            // Clears any score left over from the previous session; SelectStudent later sets it
            // from the student's stored Score.
            ScoreListBox.SelectedIndex = -1;

            InitAnnotateUploader();

            // The page address is assigned only on the first load; ResetUI then shows the loading
            // overlay, which blocks student switching until loading finishes.
            ConfigChrome();
            ResetUI();

            // Cleared so that a page load completing before the new question download cannot
            // render the previous session's question.
            _dradarelQuestion = null;

            // Starts the chain: question info, then question download, then score request, then
            // student selection and answer package download.
            PostNewQuestionInfosCommand(_questionId);
        }

        private void InitAnnotateUploader()
        {
            //批注器
            _uploader = new AnnotateUploader(_classId, _courseId, _questionId);
            // Each Config creates and subscribes a fresh uploader; Uploader_UploadResult is the
            // only continuation after a save when switching students or going back.
            _uploader.UploadResult += Uploader_UploadResult;
        }

        private void SetStudentList(List<AnswerStudent> list)
        {
            // The selection is reset to -1 before ItemsSource is swapped; the selection handler
            // ignores -1, so this does not start an upload.
            _annotaionListViewModel.SetStudentList(list);
            StudentListBox.SelectedIndex = -1;
            StudentListBox.ItemsSource = _annotaionListViewModel.Annotations;
        }

        private void ResetUI()
        {
            // The state manager instance holds the title and answer checkbox settings across
            // sessions; setting IsChecked here can raise the Checked/Unchecked handlers, which
            // write the same values back and update the browser if it has loaded.
            var markingStateManager = MarkingBrowserBarStateManager.Instance();

            ShowTitleCheckBox.IsChecked = markingStateManager.ShowTitle;
            ShowAnswerCheckBox.IsChecked = markingStateManager.ShowAnswer;

            // Without marking rights the browser toolbar and the score grid are hidden, so no
            // score can be chosen and uploaded.
            if (_canMark)
            {
                BrowserBarControl.SetStateManaager(markingStateManager, Chromium);
                ScoreGrid.Visibility = Visibility.Visible;
            }
            else
            {
                BrowserBarControl.Visibility = Visibility.Collapsed;
                ScoreGrid.Visibility = Visibility.Collapsed;
            }


            // Auto-flip starts off in every session, so score clicks do not advance to the next
            // student until the teacher turns it on again.
            AutoFlipCheckBox.IsChecked = false;

            ShowLoadQuestionStateLayout(LoadState.Loading);
        }

        /// <summary>
        /// 加载题目页面
        /// </summary>
        private void ConfigChrome()
        {
            // Once the page has loaded, _loadedBrowser stays true and later sessions reuse the
            // loaded page instead of navigating again.
            if (!_loadedBrowser)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
            }
        }


        #region 事件
        /// <summary>
        /// 切换学生
        /// </summary>
        /// <param name="index"></param>
        private void GoToStudent(int index)
        {
            // The list index is set with the selection handler suppressed, so moving to the next
            // student here does not start another save and upload.
            SetStudentListBoxIndex(index);

            SelectStudent(index);
        }

        private void StudentListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection made in code through SetStudentListBoxIndex lands here with _userSet
            // false and is ignored.
            if (!_userSet)
            {
                return;
            }

            // -1 occurs when the list is cleared or the ItemsSource is reset; no upload is started
            // for it.
            int selectedIndex = ((ListBox)sender).SelectedIndex;
            if (selectedIndex == -1)
            {
                return;
            }

            ShowLoadQuestionStateLayout(LoadState.Loading);

            // Saves the browser marking into the student still at _index; Annotation has not
            // changed yet, so the upload below sends that same student's score and marking.
            SaveMarking(_index);

            _isGoback = false;

            // The switch itself happens later: Uploader_UploadResult calls DoNextAction, which
            // calls GoToStudent with this index.
            _nextIndex = selectedIndex;
            //得分
            int score = ScoreListBox.SelectedIndex;

            // Shows loading and disables the list and bottom bar until the uploader reports back.
            ShowUploadMarkStateLayout(LoadState.Loading);
            //上传
            _uploader.Upload(score, _annotaionListViewModel.Annotation);
        }

        /// <summary>
        /// 选择学生
        /// </summary>
        private void SelectStudent(int index)
        {
            // Negative indexes are ignored; GoToStudent passes _nextIndex, which OnGoBack sets to
            // -1.
            if (index <= -1) return;
            _index = index;
            // Reads the item that GoToStudent or GetNotationScoreInTeacher_NotifyResult has just
            // selected in code.
            var item = (TeacherAnnotation)StudentListBox.SelectedItem;
            if (item == null) return;
            _studentId = item.Id;

            //显示测验题
            var dradarelQuestionManager = App.CacheDradarelCourseManager().QuestionLibrary();
            // Renders the cached question again for the new student, so the browser gets the new
            // student id as user data; GetAnswerJson later checks that id.
            LoadQuestionByBrowser(dradarelQuestionManager?.Find(_questionGuid), _loadedBrowser);

            // Updates the page-turn arrows for the new position; this does nothing until the
            // browser has loaded.
            ShowTurnLeftRightButton(_index, _loadedBrowser);

            //批注
            _annotaionListViewModel.Annotation = item;

            //分数
            ScoreListBox.SelectedIndex = item.Score;

            // The overlay stays up until the answer package is rendered or its download fails.
            ShowLoadQuestionStateLayout(LoadState.Loading);
            LoadAnswerPackage(item);
        }

        private void LoadAnswerPackage(TeacherAnnotation item)
        {
            // A student with no answer file gets no download; the overlay is cleared and a toast
            // says there is no answer package.
            if (!string.IsNullOrWhiteSpace(item.AnswerFileUrl))
            {
                ShowLoadQuestionStateLayout(LoadState.Loading);

                // The full URL is the subjective-file root followed by the item's relative
                // AnswerFileUrl; the package is stored in App.AnswerPackageManager under
                // AnswerFileGuid and version.
                var task = new FcAnswerPackageDownloadTask(item.AnswerFileGuid, (int)item.AnswerFileVersion, PublicBusiness.RootUrlListModel.SubjectiveFileUrl + item.AnswerFileUrl, App.AnswerPackageManager(), DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            else
            {
                ShowLoadQuestionStateLayout(LoadState.Complete);

                ToastMessage("没有答题包。");
            }
        }

        /// <summary>
        /// Marks the upload as a leave request: with _isGoback set, DoNextAction calls Goback
        /// instead of switching, and _nextIndex is -1.
        /// </summary>
        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            _isGoback = true;

            _nextIndex = -1;

            // The current student's marking is saved and uploaded before leaving, the same way as
            // on a student switch.
            SaveMarking(_index);

            //得分
            int score = ScoreListBox.SelectedIndex;

            ShowUploadMarkStateLayout(LoadState.Loading);
            //上传
            _uploader.Upload(score, _annotaionListViewModel.Annotation);
        }

        /// <summary>
        /// Clears the overlay first, which re-enables switching, then picks the next step.
        /// </summary>
        private void Uploader_UploadResult(AnnotateUploader.UploadResultType type, string error)
        {
            ShowUploadMarkStateLayout(LoadState.Complete);

            switch (type)
            {
                //未执行任何操作
                case AnnotateUploader.UploadResultType.NoDone:
                    // NoDone means the uploader sent nothing; the pending switch or leave goes
                    // ahead.
                    DoNextAction();
                    break;
                //失败
                case AnnotateUploader.UploadResultType.Failed:
                    if (_isGoback)
                    {
                        // Going back after a failed upload needs confirmation; if the teacher
                        // declines, the control stays on the current student.
                        if (UserMessageBox.Show(Application.Current.MainWindow, string.Format("{0},仍然返回？", error), "提示", false, true))
                        {
                            Goback();
                        }
                    }
                    else
                    {
                        // When switching after a failure, declining puts the list selection back
                        // on _index without raising the handler, so the current student stays
                        // selected and shown.
                        if (UserMessageBox.Show(Application.Current.MainWindow, string.Format("{0},仍然继续？", error), "提示", false, true))
                        {
                            DoNextAction();
                        }
                        else
                        {
                            //选回列表
                            SetStudentListBoxIndex(_index);
                        }
                    }

                    break;
                //成功
                case AnnotateUploader.UploadResultType.Suc:
                    // Recorded so that CompleteAnnotation tells the parent that at least one
                    // annotation was stored.
                    _changed = true;
                    DoNextAction();
                    break;
            }
        }
        #endregion

        #region 公开事件
        /// <summary>
        /// 完成事件，通知上级窗口
        /// </summary>
        public event CompleteAnnotationEventHandle CompleteAnnotation;

        /// <summary>
        /// 触发事件
        /// </summary>
        /// <param name="changed"></param>
        protected virtual void OnCompleteAnnotation(bool changed)
        {
            // The browser control is disposed before the parent is notified, so the control cannot
            // render again after this.
            Chromium.Dispose();
            CompleteAnnotationEventHandle handle = CompleteAnnotation;
            if (handle != null) handle(changed);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 返回
        /// </summary>
        private void Goback()
        {
            // The parent is notified first, then the list is cleared with _userSet true; the
            // selection change that the clear can cause reaches the handler as -1 and is ignored.
            OnCompleteAnnotation(_changed);

            _userSet = true;

            _annotaionListViewModel?.Clear();

            // _userSet then stays false, so user selections are ignored until the next
            // SetStudentListBoxIndex call in a new session sets it back to true.
            _userSet = false;

            _uploader = null;
        }

        /// <summary>
        /// 切换到下一个条目
        /// </summary>
        private void DoNextAction()
        {
            // Called only after an upload result; _isGoback picks between leaving and moving to
            // _nextIndex.
            if (_isGoback)
            {
                Goback();
            }
            else
            {
                GoToStudent(_nextIndex);
            }
        }

        /// <summary>
        /// 显示通知对话框
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool ShowNotify(string msg)
        {
            // True only when the teacher answers Yes.
            if (MessageBox.Show(Application.Current.MainWindow, msg, "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A score button click toggles that score; with auto-flip on and the score changed from
        /// the stored one, the next student is selected.
        /// </summary>
        private void OnScoreItemClick(object sender, RoutedEventArgs e)
        {
            var studentItem = (TeacherAnnotation)StudentListBox.SelectedItem;
            if (studentItem == null) return;
            var scoreItem = (ScoreInfo)((Button)sender).Tag;
            if (scoreItem == null) return;

            //上传
            if (!NeedScoreUpload(scoreItem, studentItem))
            {
                return;
            }

            int cur = StudentListBox.SelectedIndex;
            // On the last item the list is not advanced; for example with 5 students and cur 4
            // only the toast is shown.
            if (cur == StudentListBox.Items.Count - 1)
            {
                ToastMessage("当前已是最后一个学生");
                return;
            }

            //自动换下一个
            StudentListBox.SelectedIndex = cur + 1;
        }

        /// <summary>
        /// 分数项选择
        /// </summary>
        /// <param name="scoreItem"></param>
        /// <param name="annotationItem"></param>
        private bool NeedScoreUpload(ScoreInfo scoreItem, TeacherAnnotation annotationItem)
        {
            //此次选择分数与上次不同则选中，相同则取消
            if (ScoreListBox.SelectedItem == null || scoreItem != ScoreListBox.SelectedItem)
            {
                // Clicking the score that is already selected clears it, so SelectedIndex becomes
                // -1 and no score is selected.
                ScoreListBox.SelectedItem = scoreItem;
            }
            else
            {
                ScoreListBox.SelectedItem = null;
            }

            // Without auto-flip nothing advances. Otherwise it advances only on a real change:
            // with a stored Score of 2, SelectStudent has already selected index 2, so clicking
            // that button clears it to -1, and -1 ≠ 2 returns true.
            if (AutoFlipCheckBox.IsChecked != true) return false;
            return ScoreListBox.SelectedIndex != annotationItem.Score;
        }

        #region Post
        /// <summary>
        /// 请求新的测验题信息
        /// </summary>
        /// <param name="questionId">测验题Id</param>
        private void PostNewQuestionInfosCommand(int questionId)
        {
            // The question info request is keyed by the question id; its reply supplies the guid
            // and the download details.
            var command = new CommandOfTestDetailsQuestionInfosOfMyClassInTeacher { UriParam = questionId };

            command.NotifyResult += QuestionInfos_NotifyResult;

            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// 测验题信息请求完成
        /// </summary>
        /// <param name="cmd"></param>
        private void QuestionInfos_NotifyResult(Command cmd)
        {
            // Exceptions in this callback are only logged, and the loading state is left as it
            // was.
            try
            {
                //failed
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadQuestionStateLayout(LoadState.Repeat);

                    ToastMessage(cmd.GetErrorMessage());

                    return;
                }

                var model = (QuestionDetailModel)cmd.Model;

                // Kept for the lookups in QuestionDownloadCompleted and SelectStudent.
                _questionGuid = model.Guid;

                var questionManager = App.CacheDradarelCourseManager().QuestionLibrary();
                // Without the course question library there is nowhere to download into, so the
                // layout offers Repeat.
                if (questionManager == null)
                {
                    ShowLoadQuestionStateLayout(LoadState.Repeat);

                    ToastMessage("QuestionManager不能为空。");
                    return;
                }

                //task info
                var taskInfo = new QuestionTaskInfo(model);
                //task
                var task = new FcQuestionDownloadTask(taskInfo, questionManager, DradarelDownloader.Instance());

                //download completed
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;

                //start
                task.Start();

                //Loading,需要下载测验题
                ShowLoadQuestionStateLayout(LoadState.Loading);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// 请求新的批注打分信息
        /// </summary>
        /// <param name="courseId">课程Id</param>
        /// <param name="classId">班级id</param>
        /// <param name="questionId">题目Id</param>
        /// <param name="studentIdList">学生id</param>
        private void PostNewGetNotationScoreInTeacherCommand(int courseId, int classId, int questionId, IList<int> studentIdList)
        {
            // Course, class and question go in the URI parameters; the student id list is the
            // request body.
            var command = new CommandOfGetNotationScoreInTeacher
            {
                UriParam = new GetTeacherNotationParams
                {
                    CourseId = courseId,
                    ClassId = classId,
                    QuestionId = questionId
                },
                DeliveryParam = studentIdList
            };

            PostNewGetNotationScoreInTeacherCommand(command);
        }

        private void PostNewGetNotationScoreInTeacherCommand(Command command)
        {
            // Each send, retries included, uses a new command with the same parameters, and
            // subscribes the result handler on that command only.
            var newCommand = new CommandOfGetNotationScoreInTeacher
            {
                UriParam = command.UriParam,
                DeliveryParam = command.DeliveryParam
            };

            newCommand.NotifyResult += GetNotationScoreInTeacher_NotifyResult;

            BusinessCommandManager.Start(newCommand);
        }

        private void GetNotationScoreInTeacher_NotifyResult(Command cmd)
        {
            try
            {
                //failed
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // On failure the teacher can retry with the failed command's parameters, or
                    // leave the session.
                    ShowLoadQuestionStateLayout(LoadState.Repeat);

                    //通知
                    if (ShowNotify("获取批注打分信息失败.\r\n是否重新获取"))
                    {
                        PostNewGetNotationScoreInTeacherCommand(cmd);
                    }
                    else
                    {
                        Goback();
                    }

                    return;
                }

                // The reply's scores and answer files are merged into the annotation list; the
                // student at _index is then selected in code and loaded.
                var list = (IList<NotationModel>)cmd.Model;

                //批注打分
                _annotaionListViewModel.SetAnswerList(list);

                SetStudentListBoxIndex(_index);

                //选择学生
                SelectStudent(_index);

            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        #endregion

        /// <summary>
        /// Assigns the index with the selection handler suppressed; after the call _userSet is true
        /// whatever it was before.
        /// </summary>
        private void SetStudentListBoxIndex(int index)
        {
            //还原位置
            _userSet = false;
            StudentListBox.SelectedIndex = index;
            _userSet = true;
        }


        /// <summary>
        /// For example, with 5 students index 0 shows only the right arrow, index 4 shows only the
        /// left one, and with an empty list neither arrow is shown.
        /// </summary>
        private void ShowTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser) return;

            var count = StudentListBox.Items.Count;

            var isShowLeftSmallPage = index > 0;

            var isShowRightSmallPage = index < count - 1 && count > 0 && index >= 0;

            HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, isShowLeftSmallPage, isShowRightSmallPage);

        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg, null, false, 0d, 0d, PlacementMode.Center, 2000);
        }

        /// <summary>
        /// 启用或禁用左右切换
        /// </summary>
        /// <param name="enbale"></param>
        private void EnableSwitchStudent(Boolean enbale)
        {
            // The student list and the bottom bar are both disabled while anything is loading, so
            // no second switch can start mid-load.
            StudentListBox.IsEnabled = enbale;
            BottonBarGrid.IsEnabled = enbale;
        }

        /// <summary>
        /// 显示加载测题页
        /// </summary>
        /// <param name="state"></param>
        private void ShowLoadQuestionStateLayout(LoadState state)
        {
            // This and ShowUploadMarkStateLayout drive the same popup and waiting control, so the
            // last call decides what is shown; Loading disables switching, while Complete and
            // Repeat enable it again.
            EnableSwitchStudent(state != LoadState.Loading);

            LoadingPopup.IsOpen = state == LoadState.Loading;

            ContentLoadingWaiting.State = state;
        }

        /// <summary>
        /// 显示批注状态页
        /// </summary>
        /// <param name="state"></param>
        private void ShowUploadMarkStateLayout(LoadState state)
        {
            EnableSwitchStudent(state != LoadState.Loading);
            LoadingPopup.IsOpen = state == LoadState.Loading;
            ContentLoadingWaiting.State = state;
        }

        #region 浏览器
        /// <summary>
        /// 加载测验题
        /// </summary>
        /// <param name="dradarelQuestion"></param>
        /// <param name="loadedBrowser"></param>
        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // Stored before the checks so that Chromium_FrameLoadEnd can render it once the page
            // is ready.
            _dradarelQuestion = dradarelQuestion;

            if (!loadedBrowser)
            {
                return;
            }

            if (dradarelQuestion == null)
            {
                return;
            }

            // The correct answer is shown only when the question allows it and the teacher has the
            // answer checkbox ticked.
            var showAnswer = dradarelQuestion.IsShowCorrectAnswer() && ShowAnswerCheckBox.IsChecked == true;

            HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);

            var json = dradarelQuestion.GetRenderJson();

            // The student id goes in as user data; GetAnswerJson compares it with the UserData
            // that comes back when saving.
            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, json, _studentId + "");

            BrowserBarControl.Reset();

            ShowLoadQuestionStateLayout(LoadState.Complete);
        }

        /// <summary>
        /// 显示作答包
        /// </summary>
        /// <param name="answerPackage"></param>
        /// <param name="loadedBrowser"></param>
        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            // A null package happens before the download finishes or when the student has none;
            // Chromium_FrameLoadEnd calls this again with whatever package is attached.
            if (!loadedBrowser || answerPackage == null)
            {
                return;
            }

            var json = answerPackage.Json();

            // _canMark tells the page whether the answer is shown for marking or as read-only.
            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, _canMark);

            ShowLoadQuestionStateLayout(LoadState.Complete);
        }

        /// <summary>
        /// 设置手写层
        /// </summary>
        /// <param name="dradarelQuestion"></param>
        /// <param name="loadedBrowser"></param>
        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            if (!loadedBrowser || dradarelQuestion == null)
            {
                return;
            }

            // Collects the `no` of each sub-question, for example three entries for a question
            // with three sub-questions; a question without sub-questions gets no teacher layer.
            var count = dradarelQuestion.GetSubQuestionCount();
            var noList = new List<int>();

            for (int i = 0; i < count; i++)
            {
                DradarelSubQuestionInfo subQuestionInfo = dradarelQuestion.GetSubQuestionInfo(i);

                noList.Add(subQuestionInfo.no);
            }

            if (noList.Count > 0)
            {
                HtmlChromiumBrowserFunc.SetTeacherLayer(Chromium, noList);
            }
        }

        #endregion

        #region 浏览器事件
        private void Chromium_FrameLoadEnd()
        {
            // The setup runs on the application dispatcher. It sets teacher mode and the title
            // first, then renders the stored question, answer package and write layer, and sets
            // _loadedBrowser last.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowTurnLeftRightButton(_index, true);

                //设置为教师模式
                HtmlChromiumBrowserFunc.SetModeTeacher(Chromium);

                //显示作答
                HtmlChromiumBrowserFunc.ShowQuestionTeacherMark(Chromium);

                var markingStateManager = MarkingBrowserBarStateManager.Instance();

                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, markingStateManager.ShowTitle);

                //显示题目
                LoadQuestionByBrowser(_dradarelQuestion, true);

                //答题包
                LoadAnswerPackageByBrowser(_annotaionListViewModel.Annotation?.AnswerPackage, true);

                //批注
                if (_canMark)
                {
                    SetWriteLayer(_dradarelQuestion, true);
                }

                // Tells the toolbar the page has finished loading.
                BrowserBarControl.SetLoadHtmlEnd(true);

                _loadedBrowser = true;
            }));
        }

        private void ShowTitleCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // The choice is saved in the shared state manager so it carries over to later
            // sessions, and is sent to the page only after it has loaded.
            MarkingBrowserBarStateManager.Instance().SaveShowTitle(true);

            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, true);
            }

            SetChromiumFocus();
        }

        private void ShowTitleCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            MarkingBrowserBarStateManager.Instance().SaveShowTitle(false);

            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionTitle(Chromium, false);
            }

            SetChromiumFocus();
        }

        private void ShowAnswerCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            MarkingBrowserBarStateManager.Instance().SaveShowAnswer(true);

            if (_loadedBrowser)
            {
                // Ticking the box still shows the correct answer only when the current question
                // allows it.
                var showAnswer = _dradarelQuestion != null && _dradarelQuestion.IsShowCorrectAnswer();

                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);
            }

            SetChromiumFocus();
        }

        private void ShowAnswerCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            MarkingBrowserBarStateManager.Instance().SaveShowAnswer(false);

            if (_loadedBrowser)
            {
                HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
            }

            SetChromiumFocus();
        }

        /// <summary>
        /// 设置焦点
        /// </summary>
        private void SetChromiumFocus()
        {
            // Background priority runs the focus change after pending UI work, giving keyboard
            // focus to the browser's native window after a checkbox click.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                SystemNativeMethods.SetFocus(Chromium.Chromium.Handle);
            }));
        }

        #endregion

        #region 具体操作

        /// <summary>
        /// 保存到批注中
        /// </summary>
        private void SaveMarking(int index)
        {
            // Nothing is saved without a current annotation, a loaded page and marking rights, or
            // without an attached answer package.
            if (index == -1 || _annotaionListViewModel.Annotation == null || !_loadedBrowser || !_canMark)
            {
                return;
            }

            var answerPackage = _annotaionListViewModel.Annotation.AnswerPackage;

            if (answerPackage == null)
            {
                return;
            }

            try
            {
                // SaveAnswer is read synchronously from the page; hit testing is off meanwhile so
                // clicks cannot change the selection before the JSON comes back.
                ShowLoadQuestionStateLayout(LoadState.Loading);
                IsHitTestVisible = false;
                string json = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);
                ShowLoadQuestionStateLayout(LoadState.Complete);
                IsHitTestVisible = true;

                //json
                var json2 = GetAnswerJson(json, _annotaionListViewModel.Annotation.Id);

                // An empty result means the page data was unusable, belonged to another student or
                // carried no marking, so the annotation is flagged as unchanged.
                if (string.IsNullOrWhiteSpace(json2))
                {
                    _annotaionListViewModel.Annotation.MarkingPackageChanged = false;

                    return;
                }

                //save
                _annotaionListViewModel.Annotation.MarkingPackageChanged = answerPackage.SetJson(json2);
                // MarkingPackageChanged takes the value returned by SetJson; the package is saved
                // to storage either way.
                answerPackage.Save();

            }
            catch (Exception e)
            {
                // A failure here only sets the overlay to Repeat and restores hit testing; the
                // caller still goes on to the upload.
                ShowLoadQuestionStateLayout(LoadState.Repeat);
                IsHitTestVisible = true;
                LogHelper.Write(e);
                ToastMessage("SaveMarking 异常");

            }
        }

        /// <summary>
        /// 获取批注json
        /// </summary>
        /// <param name="json"></param>
        /// <param name="stuId"></param>
        /// <returns></returns>
        private string GetAnswerJson(string json, int stuId)
        {
            // An empty string is returned whenever any check fails; SaveMarking treats that as no
            // marking change.
            string newJson = string.Empty;
            if (string.IsNullOrWhiteSpace(json))
            {
                return newJson;
            }

            // The page result is checked for Success and Data; Data is then serialized again and
            // parsed as a list of answers.
            var result = JsonConvert.DeserializeObject<HtmlResult<object>>(json);
            if (!result.Success || result.Data == null)
            {
                return newJson;
            }

            var resultJson = JsonConvert.SerializeObject(result.Data);
            var answers = JsonConvert.DeserializeObject<IList<HtmlAnswerData>>(resultJson);
            // The first answer must exist and have items.
            if (answers.Count <= 0 || answers[0].Items.Length == 0)
            {
                return newJson;
            }

            //id
            if (Convert.ToInt32(answers[0].UserData) != stuId)
            {
                return newJson;
            }

            // Only answers the page reports as marked are kept.
            if (!answers[0].IsMark())
            {
                return newJson;
            }

            // The whole page JSON must also parse as a successful HtmlAnswerResult before the
            // serialized Data is returned.
            var answer = new HtmlAnswerResult(json);

            if (!answer.Suc)
            {
                return newJson;
            }

            newJson = resultJson;

            return newJson;
        }
        #endregion


        #endregion

        #region Browser Event

        private void Chromium_OnTurnLeft()
        {
            // The page shows the left arrow only when _index > 0, per ShowTurnLeftRightButton;
            // changing SelectedIndex goes through the selection handler's save and upload.
            int index = _index - 1;
            StudentListBox.SelectedIndex = index;
        }

        private void Chromium_OnTurnRight()
        {
            int index = _index + 1;
            // Past the last student nothing happens; otherwise the move goes through the selection
            // handler like a list click.
            if (index > StudentListBox.Items.Count - 1)
            {
                return;
            }

            StudentListBox.SelectedIndex = index;
        }

        /// <summary>
        /// 截取图片
        /// </summary>
        /// <param name="ok"></param>
        /// <param name="image"></param>
        /// <param name="name"></param>
        private void Chromium_OnPhotoFinish(bool ok, System.Windows.Media.Imaging.BitmapImage image, string name)
        {
            // The captured image is scaled down to SiteConst.MaxImageSize and stored in the
            // current student's answer package; without a package it is dropped.
            if (!ok)
            {
                return;
            }
            var answerPackage = _annotaionListViewModel.Annotation?.AnswerPackage;
            if (answerPackage == null)
            {
                return;
            }
            var bitmapImage = BitmapImageConvertFunc.LimitTo(image, SiteConst.MaxImageSize);

            InsertImage(bitmapImage, name, answerPackage);
        }

        /// <summary>
        /// 选择图片
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="name"></param>
        private void Chromium_OnSelectPicture(string fileName, string name)
        {
            var answerPackage = _annotaionListViewModel.Annotation?.AnswerPackage;
            if (answerPackage == null)
            {
                return;
            }

            // The picked file is loaded with the same size limit as captured images, then stored
            // like them.
            var image = BitmapImageLoader.Create(fileName, SiteConst.MaxImageSize);

            InsertImage(image, name, answerPackage);
        }

        /// <summary>
        /// 插入文件图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="name"></param>
        /// <param name="answerPackage"></param>
        private void InsertImage(System.Windows.Media.Imaging.BitmapImage image, string name, DradarelAnswerPackage answerPackage)
        {
            using (var transfer = new DradarelImageConverter(image))
            {
                // The image is added to the answer package as a resource; the returned guid is
                // what the page uses to show the new "Image" file under the given name, and the
                // converter is disposed afterwards.
                string guid = answerPackage.AddImageResource(transfer.Image);
                HtmlChromiumBrowserFunc.InsertFile(Chromium, guid, "Image", name);
            }
        }

        #endregion
    }
}
