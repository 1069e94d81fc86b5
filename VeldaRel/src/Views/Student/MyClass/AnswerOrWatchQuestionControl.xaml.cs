/*
 * Shows a student's quiz in an embedded Chromium page, either for answering or for viewing marked
 * results, and moves through it one big question at a time. Either Config overload resets the
 * state and fills the answer view model; the short overload first fetches the student's answer
 * list from the server. LoadAnswerItem then starts the delay timer, and its tick fetches the
 * question details, downloads the question, renders it, and loads the answer package. That package
 * is the student's saved one when answering, or a downloaded marked file when viewing. Every
 * browser call is gated on _loadedBrowser, and Chromium_FrameLoadEnd replays the stored question
 * and package once the page is ready. Turning and submitting read the page's answer back through
 * SaveAnswer, and submit uploads the answers with the elapsed seconds; leaving by any path
 * disposes the browser and raises Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.Upload;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Download;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Converter;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Component.QuestionHtml;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Answer;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Common.Messge;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;

namespace VeldaRel.Views.Student.MyClass
{
    /// <summary>
    /// 学生答题控件。
    /// </summary>
    public partial class AnswerOrWatchQuestionControl
    {
        #region Members

        /// <summary>
        /// 答题列表模型
        /// </summary>
        private readonly AnswerQuestionsViewModel _answerQuestionsViewModel = new AnswerQuestionsViewModel();

        /// <summary>
        /// Question ids of every loaded item, gathered only in watch mode and sent in one request
        /// to fetch each question's marked answer file details.
        /// </summary>
        private IList<int> _questionIdList;

        /// <summary>
        /// 是否可以回答问题。
        /// </summary>
        private bool _canAnswer;

        /// <summary>
        /// 当前答案题目序号。
        /// </summary>
        private int _index;

        /// <summary>
        /// 当前上传数据。
        /// </summary>
        private StudentAnswerUploader _uploader;

        /// <summary>
        /// Set on the first Loaded event, so the two timer handlers are subscribed only once; WPF
        /// raises Loaded again each time the control re-enters the visual tree.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// 延迟加载问题的计时器。
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        /// <summary>
        /// 测验题持续时间计时器。
        /// </summary>
        private readonly DelayTimer _durationTimer = new DelayTimer(1000);

        /// <summary>
        /// 测验题持续时间。
        /// </summary>
        private int _duration;

        /// <summary>
        /// 计时器是否已经启动。
        /// </summary>
        private bool _timerStart;

        /// <summary>
        /// 班级Id
        /// </summary>
        private int _classId;

        /// <summary>
        /// 课程Id
        /// </summary>
        private int _courseId;

        /// <summary>
        /// Most recently downloaded question, kept so that Chromium_FrameLoadEnd can render it if
        /// the download finished before the page did.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;

        /// <summary>
        /// Becomes true only in Chromium_FrameLoadEnd. Until then, every method that drives the
        /// page returns early and relies on that handler to replay the current question and answer
        /// package.
        /// </summary>
        private bool _loadedBrowser = false;

        #endregion

        /// <summary>
        /// Starts navigating the embedded browser as soon as the control is built, so the page can
        /// load while the question list is still being fetched.
        /// </summary>
        public AnswerOrWatchQuestionControl()
        {
            InitializeComponent();

            ConfigChromium();
        }

        /// <summary>
        /// 设置课堂状态改变事件。
        /// </summary>
        public void SetInClassBindingEvent()
        {
            // Needs calling again for each session that should be watched, because the handler
            // detaches itself on its first call.
            DradarelInClassStudent.Instance().InClassStateChanged += BaiduVideoPlayerViewer_InClassStateChanged;
        }

        /// <summary>
        /// 课堂状态改变事件处理。
        /// </summary>
        /// <param name="inclassStudent">当前课堂学生。</param>
        /// <param name="inclassGuid">课堂guid。</param>
        /// <param name="state">课堂类型。</param>
        /// <param name="code">状态码。</param>
        /// <param name="errorDescription">状态说明。</param>
        /// <returns></returns>
        private int BaiduVideoPlayerViewer_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription)
        {
            // Any reported change closes the control through DoGoBack, whatever its state or code,
            // and the handler unsubscribes first so it runs once; 0 is returned to the event
            // source.
            DradarelInClassStudent.Instance().InClassStateChanged -= BaiduVideoPlayerViewer_InClassStateChanged;

            DoGoBack();

            return 0;
        }


        #region DownloadCompleted

        /// <summary>
        /// Shared completion handler for both download kinds started by this control; it routes by
        /// task type and ignores any other type.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            switch (task.TaskType())
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    HandleAnswerPackageTask(task, suc, errorDescription);
                    break;
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    HandleQuestionTask(task, suc, errorDescription);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Completion of a watch-mode answer package download. On failure it closes the loading
        /// popup and toasts the error. On success it looks the package up by the current item's
        /// AnswerFileGuid in the application's package manager and attaches it to the item.
        /// </summary>
        private void HandleAnswerPackageTask(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ShowLoadStateLayout(LoadState.Complete);
                ToastMessage("答题包下载失败。\r\n" + errorDescription);
                return;
            }

            DradarelAnswerPackage dradarelAnswerPackage = App.AnswerPackageManager().Find(_answerQuestionsViewModel.CurrentAnswerViewModel.AnswerFileGuid);
            if (dradarelAnswerPackage == null) return;

            _answerQuestionsViewModel.CurrentAnswerViewModel.SetAnswerPackage(dradarelAnswerPackage);

            // If the current item has no question yet, the package stays attached to the view
            // model and nothing is sent to the page here.
            if (_answerQuestionsViewModel.CurrentAnswerViewModel.DradarelQuestion == null) //题目没加载出来
            {
                return;
            }

            // Passing _loadedBrowser makes this a no-op until the page exists;
            // Chromium_FrameLoadEnd then loads the current item's package itself.
            LoadAnswerPackageByBrowser(dradarelAnswerPackage, _loadedBrowser);
            ShowLoadStateLayout(LoadState.Complete);
        }

        /// <summary>
        /// Completion of a question download. It wraps the task pointer as a question task and
        /// finds the question by the current item's QuestionGuid in that task's question manager.
        /// It then renders the question and moves on to the answer package.
        /// </summary>
        private void HandleQuestionTask(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                ShowLoadStateLayout(LoadState.Complete);
                Toaster.Toast(this, "测验题下载失败。\r\n" + errorDescription, false);
                return;
            }

            DradarelQuestionDownloadTask downloadTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
            DradarelQuestionManager questionManager = downloadTask.QuestionManager();
            DradarelQuestion dradarelQuestion = questionManager?.Find(_answerQuestionsViewModel.CurrentAnswerViewModel.QuestionGuid);

            // A missing manager or an unknown guid ends processing here and leaves the loading
            // popup as it was.
            if (dradarelQuestion == null) return;

            _answerQuestionsViewModel.CurrentAnswerViewModel.SetQuestionInfo(dradarelQuestion);

            LoadQuestionByBrowser(dradarelQuestion, _loadedBrowser);

            // The answer package is handled only after the question is set, so
            // HandleAnswerPackageTask normally finds DradarelQuestion present.
            LoadAnswerPackage();
        }

        #endregion

        #region Load events

        /// <summary>
        /// Loaded handler; wires the delay and duration timer ticks exactly once per control
        /// instance.
        /// </summary>
        private void AnswerQuestionControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_loaded)
            {
                return;
            }

            _loaded = true;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            _durationTimer.TimerTick += _durationTimer_TimerTick;
        }

        /// <summary>
        /// Runs on each tick of the one-second timer while answering. It adds a second to
        /// _duration, which OnSubmit later uploads with the answers, and refreshes the label. It
        /// returns false where the delay tick returns true; DelayTimer gives that value its
        /// meaning.
        /// </summary>
        private bool _durationTimer_TimerTick()
        {
            _duration++;

            SetDurationText(_duration);
            return false;
        }

        /// <summary>
        /// Formats a second count through SecondToMinuteString for the duration label; Config
        /// resets the count to 0.
        /// </summary>
        private void SetDurationText(int duration)
        {
            string secondText = VeldaRel.Common.Converter.TimeConverter.SecondToMinuteString(duration);
            DurationTextBlock.Text = secondText;
        }

        /// <summary>
        /// 延迟加载测验题数据计时器事件处理。
        /// </summary>
        /// <returns></returns>
        private bool _delayTimer_TimerTick()
        {
            // Fires after SiteConst.SelectInterval from LoadAnswerItem and fetches whatever item
            // is current at that moment, not necessarily the one that started the timer.
            StartGetQuestionInfo(_answerQuestionsViewModel.CurrentAnswerViewModel);
            return true;
        }

        #endregion

        /// <summary>
        /// 配置Chromium。
        /// </summary>
        private void ConfigChromium()
        {
            // Only the constructor calls this, before any page load, so the first branch navigates
            // to the question page. The other branch would switch an already loaded page between
            // answer and watch mode.
            if (!_loadedBrowser)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
            }
            else
            {
                if (_canAnswer)
                {
                    HtmlChromiumBrowserFunc.ShowQuestionStudentAnswerQuestion(Chromium);
                }
                else
                {
                    HtmlChromiumBrowserFunc.ShowQuestionStudentWatchAnswer(Chromium);
                }
            }
        }

        #region ConfigLayout

        /// <summary>
        /// 设置界面状态。
        /// </summary>
        /// <param name="param">答题参数。</param>
        public void Config(AnswerQuestionParam param)
        {
            ((App)Application.Current).DoResetScrollViewerPos();
            // Closes any loading popup left from an earlier session before the new state is set
            // up.
            ShowLoadStateLayout(LoadState.Complete);

            _classId = param.ClassId;
            _courseId = param.CourseId;
            // A new uploader is created on every Config call, bound to this class and course.
            CreateUploader(param.ClassId, param.CourseId);
            _answerQuestionsViewModel.Reset();
            _answerQuestionsViewModel.CanAnswer = param.CanAnswer;
            _timerStart = false;
            _duration = 0;
            _canAnswer = param.CanAnswer;
            // param.Index picks the starting entry in param.List; the same value indexes the view
            // model's Items.
            _index = param.Index;

            _durationTimer.Stop();

            //default传过来的值，此刻Visiablity是false的。不能窜界面。
            AddQuestionToWrongQuestionButton.Visibility = Visibility.Collapsed;
            SubmitButton.Visibility = param.CanAnswer ? Visibility.Visible : Visibility.Collapsed;

            // Shows big number 0 when _index is past the end of the list.
            InitLayout(param.List.Count > _index ? param.List[_index].BigQuestionNo : 0);
            InitQuestionList(param.List);
        }

        /// <summary>
        /// Sets the header and the mode-specific controls. Answering binds the browser bar to the
        /// answer state manager and shows the timer label, the submit button and a 取消 cancel
        /// button. Watching hides the timer and submit and labels the button 返回.
        /// </summary>
        private void InitLayout(int bigNo)
        {
            SetAnswerBigNo(bigNo);
            if (_canAnswer)
            {
                BrowserBarControl.SetStateManaager(AnswerBrowserBarStateManager.Instance(), Chromium);
                SetDurationText(_duration);
                DurationTextBlock.Visibility = Visibility.Visible;
                CancelButton.Content = "取消";
                SubmitButton.Visibility = Visibility.Visible;
            }
            else
            {
                DurationTextBlock.Visibility = Visibility.Collapsed;
                CancelButton.Content = "返回";
                SubmitButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the view model from the list and starts loading the item at _index. In answer mode
        /// it loads straight away. In watch mode it first asks the server for each question's
        /// marked answer file, and GetNotationScoreInTeacher_NotifyResult loads the item once those
        /// are filled in.
        /// </summary>
        private void InitQuestionList(IList<TestAnswerInfos> list)
        {
            // The total is set before the empty check, so an empty or null list shows 共0题.
            SetBigQuestionCount(list);

            _answerQuestionsViewModel.CurrentAnswerViewModel.Reset();

            if (list == null || list.Count == 0)
            {
                ToastMessage("暂无测验题.");
                return;
            }

            _answerQuestionsViewModel.Add(list);

            // Items is indexed directly with _index, so the starting index has to fall inside the
            // list.
            _answerQuestionsViewModel.CurrentAnswerViewModel = _answerQuestionsViewModel.Items[_index];

            if (!_canAnswer)
            {
                _questionIdList = _answerQuestionsViewModel.Items.Select(t => t.QuestionId).ToList();

                if (_questionIdList.Count > 0)
                {
                    ShowLoadStateLayout(LoadState.Loading);
                    // The loading popup stays open until the notation reply loads the item or
                    // reports failure.
                    PostNewGetNotationScoreInStudentCommand(_courseId, _classId, UserConfigInfos.Instance().Id, _questionIdList);
                }
                else
                {
                    AnswerItemViewModel item = _answerQuestionsViewModel.Items[_index];
                    LoadAnswerItem(item);
                }
            }
            else
            {
                AnswerItemViewModel item = _answerQuestionsViewModel.Items[_index];
                LoadAnswerItem(item);
            }
        }

        #endregion

        #region default Config

        /// <summary>
        /// 设置界面状态。
        /// </summary>
        /// <param name="classId">班级Id。</param>
        /// <param name="courseId">课程Id。</param>
        /// <param name="canAnswer">可以回答问题。</param>
        public void Config(int classId, int courseId, bool canAnswer)
        {
            // Short overload used when no list is passed in. It resets the same state as the other
            // overload, with _index 0, then builds the list from the server.
            CreateUploader(classId, courseId);

            _classId = classId;
            _courseId = courseId;
            _canAnswer = canAnswer;

            _answerQuestionsViewModel.Reset();
            _answerQuestionsViewModel.CanAnswer = canAnswer;
            _timerStart = false;
            _duration = 0;
            _index = 0;

            _durationTimer.Stop();

            //default传过来的值，此刻Visiablity是false的。不能窜界面。
            AddQuestionToWrongQuestionButton.Visibility = Visibility.Collapsed;
            SubmitButton.Visibility = canAnswer ? Visibility.Visible : Visibility.Collapsed;

            PostNewGetAnswerListCommand(classId, courseId);
        }

        /// <summary>
        /// Requests the whole answer list for this student, class and course; PageIndex 1 with a
        /// PageSize of Int32.MaxValue asks for everything in a single page.
        /// </summary>
        private void PostNewGetAnswerListCommand(int classId, int courseId)
        {
            ShowLoadStateLayout(LoadState.Loading);

            CommandOfGetAnswerListCountInStudent cmd = new CommandOfGetAnswerListCountInStudent
            {
                DeliveryParam = new AnswerParams
                {
                    StudentId = UserConfigInfos.Instance().Id,
                    ClassId = classId,
                    CousreId = courseId,
                    PageIndex = 1,
                    PageSize = Int32.MaxValue
                }
            };
            cmd.NotifyResult += Command_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Converts the fetched answer list into TestAnswerInfos and hands it to the same
        /// InitLayout and InitQuestionList path the parameter overload uses. A failed request puts
        /// the popup in the Repeat state and shows the error.
        /// </summary>
        private void Command_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(LoadState.Repeat);
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            ShowLoadStateLayout(LoadState.Complete);

            // The command's model is cast to a PagedList of AnswerListModel; a null Items list
            // ends processing after the popup has been closed.
            IList<AnswerListModel> source = ((PagedList<AnswerListModel>)cmd.Model).Items;

            if (source == null) return;

            List<TestAnswerInfos> list = new List<TestAnswerInfos>();

            for (int i = 0; i < source.Count; i++)
            {
                AnswerListModel model = source[i];
                // Index records the position in the fetched list; a null AnswerPic becomes an
                // empty string.
                var item = new TestAnswerInfos
                {
                    Index = i,
                    RightAnswer = model.RightAnswer,
                    Answer = model.Answer,
                    AnswerId = model.AnswerId,
                    QuestionId = model.Id,
                    AnswerPic = model.AnswerPic ?? string.Empty,
                    QuestionType = (QuestionType)model.QuestionType,
                    QuestionGuid = model.Guid,
                    BigQuestionNo = model.BigQuestionNo,
                    SmallQuestionNo = model.SmallQuestionNo
                };

                // An Answer of 0 marks an unanswered question. Otherwise the result is cast from 1
                // when Answer equals RightAnswer and from -1 when it does not; for example, Answer
                // 2 with RightAnswer 2 gives 1, and Answer 3 gives -1.
                if (model.Answer == 0)
                {
                    item.AnswerResult = AnswerResult.NotAnswered;
                }
                else
                {
                    item.AnswerResult = (AnswerResult)(model.Answer == model.RightAnswer ? 1 : -1);
                }

                list.Add(item);
            }

            // _index was set to 0 by the Config overload that started this request, so this shows
            // the first entry's big number.
            InitLayout(list.Count > _index ? list[_index].BigQuestionNo : 0);
            InitQuestionList(list);
        }
        #endregion

        /// <summary>
        /// 采用班级Id、课程Id来初始化上传模块。
        /// </summary>
        /// <param name="classId">班级Id。</param>
        /// <param name="courseId">课程Id。</param>
        private void CreateUploader(int classId, int courseId)
        {
            // Subscribes the upload result handler on the new instance.
            _uploader = new StudentAnswerUploader(classId, courseId);
            _uploader.UploadResult += _uploader_UploadResult;
        }

        /// <summary>
        /// Outcome of the upload started in OnSubmit. It closes the waiting popup and re-enables
        /// the control, then either toasts the error or closes the control. On success it first
        /// raises SubmitQuestionEnd with the course id and the view model's answered big-question
        /// count.
        /// </summary>
        private void _uploader_UploadResult(UploadAnswerResultType suc, string error)
        {
            ShowQuestionInfoWaiting(false);
            IsEnabled = true;

            if (suc == UploadAnswerResultType.Failed)
            {
                ToastMessage(error);
            }
            else
            {
                OnSubmitQuestionEnd(_courseId, _answerQuestionsViewModel.GetAnswerBigNoCount());
                DoGoBack();
            }
        }

        /// <summary>
        /// 保存当前答案。
        /// </summary>
        /// <param name="index">当前题目序号。</param>
        private void SaveAnswer(int index)
        {
            // In watch mode there is nothing to read back from the page.
            if (!_canAnswer)
            {
                return;
            }

            try
            {
                // Input is blocked and the popup shown while the page is queried; both are
                // restored before any result check and again in the catch block.
                ShowQuestionInfoWaiting(true);
                IsHitTestVisible = false;
                // Reads the page's answer state back from the browser; HtmlAnswerResult parses it
                // below.
                var result = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);
                ShowQuestionInfoWaiting(false);
                IsHitTestVisible = true;

                HtmlAnswerResult data = new HtmlAnswerResult(result);
                // A failed read, or a page reporting nothing answered, leaves the stored answers
                // untouched.
                if (!data.Suc || !data.AnswerData.IsAnswered())
                {
                    return;
                }

                AnswerItemViewModel item = _answerQuestionsViewModel.Items[index];
                var question = item.DradarelQuestion;

                var guid = question?.QuestionGuid();

                // Only an answer whose UserData equals the guid of the question stored at index is
                // kept; an item with no question yields a null guid here.
                if (data.AnswerData.UserData != guid)
                {
                    return;
                }

                SetSmallQuestionAnswer(data.AnswerData.Items, item.BigQuestionNo, data.Data);
            }
            catch (System.Exception ex)
            {
                ShowQuestionInfoWaiting(false);
                IsHitTestVisible = true;
                LogHelper.Write(ex);
                ToastMessage("SaveAnswer 异常");
            }
        }

        /// <summary>
        /// Stores the page's answer JSON on every item of big question bigNo that matches an
        /// answered small question, so they all share one answer package. An item with
        /// SmallQuestionNo 0 matches every page item. For big question 3 with small items 1 and 2
        /// and no package yet, item 1 creates the package through SetJsonAnswer. Item 2 then gets
        /// that same package, which is refilled with the JSON and saved.
        /// </summary>
        private void SetSmallQuestionAnswer(HtmlAnswerItem[] items, int bigNo, string answerJson)
        {
            // An existing package for this big question is reused, so turning back and forth
            // updates it rather than creating another.
            DradarelAnswerPackage package = GetAnswerPackageByBigNo(bigNo);

            foreach (var itemTemp in items)
            {
                foreach (AnswerItemViewModel item in _answerQuestionsViewModel.Items)
                {
                    if (item.BigQuestionNo != bigNo || !(item.SmallQuestionNo == 0 || item.SmallQuestionNo == itemTemp.No))
                        continue;
                    //大题（默认，答案包保存在大题下）
                    if (package == null)
                    {
                        item.SetJsonAnswer(answerJson);
                        package = item.AnswerPackage;
                    }
                    //小题
                    else
                    {
                        item.AnswerPackage = package;
                        package.SetJson(answerJson);
                        package.Save();
                    }

                    // The objective answer for that small question is stored per item, apart from
                    // the shared JSON.
                    item.Answer = itemTemp.Objective;
                }
            }
        }

        /// <summary>
        /// 通过题目序号获取答案包。
        /// </summary>
        /// <param name="no">题目序号</param>
        /// <returns>答案包</returns>
        private DradarelAnswerPackage GetAnswerPackageByBigNo(int no)
        {
            // Returns the first package found among the items of big question no, or null when
            // none of them has one yet.
            DradarelAnswerPackage package = null;
            foreach (var item in _answerQuestionsViewModel.Items)
            {
                if (item.BigQuestionNo == no && item.AnswerPackage != null)
                {
                    package = item.AnswerPackage;
                    break;
                }
            }

            return package;
        }

        /// <summary>
        /// 设置题目编号。
        /// </summary>
        /// <param name="bigNo">大题序号。</param>
        private void SetAnswerBigNo(int bigNo)
        {
            // For example, bigNo 4 shows 第4题.
            AnswerIndexTextRun.Text = $"第{bigNo}题";
        }

        /// <summary>
        /// 设置题目总数。
        /// </summary>
        /// <param name="list">题目列表</param>
        private void SetBigQuestionCount(IList<TestAnswerInfos> list)
        {
            int count = 0;
            if (list != null && list.Count > 0)
            {
                // The total is the last entry's BigQuestionNo, not the entry count; big numbers 1,
                // 2, 2, 3 show 共3题.
                count = list.Last().BigQuestionNo;
            }
            AnswerCountTextRun.Text = $"共{count}题";
        }

        #region QuestionInfo

        /// <summary>
        /// 开始获取题目信息。
        /// </summary>
        /// <param name="item">题目Item。</param>
        private void StartGetQuestionInfo(AnswerItemViewModel item)
        {
            // Shows the drawing bar when answering a big question with a writable part, clears the
            // page once it is loaded, then requests the question details.
            ShowBrowserBarControl(item);
            ClearQuestionContent(_loadedBrowser);
            PostNewGetQuestionInfoCommand(item.QuestionId);
        }

        /// <summary>
        /// 得到是否有白板。
        /// </summary>
        /// <param name="item">当前Item。</param>
        /// <returns></returns>
        private bool HasWhiteboard(AnswerItemViewModel item)
        {
            // True when any item of the same big question is Subjective, Survey or Listen, the
            // same types that SetWriteLayer gives a writing layer.
            int bigNo = item.BigQuestionNo;

            return _answerQuestionsViewModel.Items.Any(t => t.BigQuestionNo == bigNo && (
        t.QuestionType == QuestionType.Subjective || t.QuestionType == QuestionType.Survey || t.QuestionType == QuestionType.Listen));
        }

        private void ShowBrowserBarControl(AnswerItemViewModel item)
        {
            if (_canAnswer && HasWhiteboard(item))
            {
                BrowserBarControl.Visibility = Visibility.Visible;
            }
            else
            {
                BrowserBarControl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Requests question details by id; the reply goes to GetQuestionInfo_NotifyResult, which
        /// starts the download.
        /// </summary>
        private void PostNewGetQuestionInfoCommand(int qusetionId)
        {
            var cmd = new CommandOfGetQuestionInfo
            {
                UriParam = qusetionId
            };
            cmd.NotifyResult += GetQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Builds a question download task from the reply against the cached course question
        /// library and starts it; completion returns through _dradarelDownloader_DownloadCompleted.
        /// Exceptions are only logged, so the popup is not changed on that path.
        /// </summary>
        private void GetQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                var qinfo = (QuestionDetailModel)cmd.Model;
                DradarelQuestionManager manager = App.CacheDradarelCourseManager().QuestionLibrary();
                // Without a question library the download has no manager to use, so the popup goes
                // to Repeat and an error is shown.
                if (manager == null)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                var info = new QuestionTaskInfo(qinfo);
                FcQuestionDownloadTask task = new FcQuestionDownloadTask(info, manager, DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Watch mode: asks in one call for the student's marked results for all listed question
        /// ids, with course, class and student in the URI parameters.
        /// </summary>
        private void PostNewGetNotationScoreInStudentCommand(int courseId, int classId, int studentId, IList<int> questionIdList)
        {
            CommandOfGetNotationScoreInStudent cmd = new CommandOfGetNotationScoreInStudent
            {
                UriParam =
                    new GetNotationInStudentParams
                    {
                        CourseId = courseId,
                        ClassId = classId,
                        StudentId = studentId
                    },
                DeliveryParam = questionIdList
            };
            cmd.NotifyResult += GetNotationScoreInTeacher_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Copies each result's answer file guid, URL and version onto every item with the same
        /// QuestionId. It then loads the current item, whose package download in LoadAnswerPackage
        /// depends on that URL.
        /// </summary>
        private void GetNotationScoreInTeacher_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                IList<NotationModel> list = (IList<NotationModel>)cmd.Model;
                foreach (var item in list)
                {
                    foreach (var tempItem in _answerQuestionsViewModel.Items)
                    {
                        if (tempItem.QuestionId == item.QuestionId)
                        {
                            tempItem.AnswerFileGuid = item.SubjectiveGuid;
                            tempItem.AnswerFileUrl = item.AnswerFile;
                            tempItem.AnswerFileVersion = (int)item.SubjectiveVersion;
                        }
                    }
                }

                //设置答题包信息之后 再去加载
                LoadAnswerItem(_answerQuestionsViewModel.Items[_index]);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        #endregion QuestionInfo

        #region Events

        /// <summary>
        /// 取消按钮触发事件处理。
        /// </summary>
        /// <param name="sender">触发者。</param>
        /// <param name="e">参数。</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DoGoBack();
        }

        /// <summary>
        /// Common exit for cancel, successful submit and class state change. It stops the timer,
        /// hides the control, resets both view models, disposes the browser and finally raises
        /// Complete for the host.
        /// </summary>
        private void DoGoBack()
        {
            //停止计时
            _durationTimer.Stop();

            ((App)Application.Current).DoResetScrollViewerPos();

            Visibility = Visibility.Collapsed;
            _answerQuestionsViewModel.Reset();
            _answerQuestionsViewModel.CurrentAnswerViewModel.Reset();

            Chromium.Dispose();

            OnComplete();
        }

        /// <summary>
        /// 提交按钮触发事件处理。
        /// </summary>
        /// <param name="sender">触发者。</param>
        /// <param name="e">参数。</param>
        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            // The visible big question is saved first, so its answer is in the view model before
            // the submit checks run.
            try
            {
                SaveAnswer(_index);

                var hasItem = _answerQuestionsViewModel.HasSubmitItems();
                if (!hasItem)
                {
                    // With nothing to submit, the control just closes without a prompt or upload.
                    DoGoBack();
                    return;
                }

                // 如果没有回答某个简答题，其他答题结果：正确 错误 未答，组合为一个字符串输出。
                string msg = _answerQuestionsViewModel.DonotAnswerCanBeSubmittedItemsString();
                // The view model's summary of unanswered items, if any, is placed before the fixed
                // confirmation text.
                msg = string.IsNullOrWhiteSpace(msg) ? "提交答题后将无法再次修改。\n确定要提交吗？" : msg + "提交答题后将无法再次修改。\n确定要提交吗？";
                if (!UserMessageBox.Show(Application.Current.MainWindow, msg, "提示", false, true))
                {
                    // Declining leaves everything as it was, with the duration timer still
                    // running.
                    return;
                }

                // The timer stops before answers are collected, so the uploaded _duration matches
                // the moment of confirmation.
                _durationTimer.Stop();
                IList<StudentQuestionModel> list = _answerQuestionsViewModel.GetSubmitAnswerItems();

                if (list == null)
                {
                    return;
                }

                // The control stays disabled with the popup open until _uploader_UploadResult
                // restores it.
                ShowQuestionInfoWaiting(true);
                IsEnabled = false;

                _uploader.SubmitStudentAnswer(list, _duration);
            }
            catch (System.Exception ex)
            {
                string msg = ExceptionHelper.GetErrorMessage(ex);
                ToastMessage("提交答题失败。\r\n" + msg);
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false);
        }

        /// <summary>
        /// 装载答题控件。
        /// </summary>
        /// <param name="item">答题列表模型中的一个Item。</param>
        private void LoadAnswerItem(AnswerItemViewModel item)
        {
            // Shows a question: it updates the header and makes the item current. The
            // add-to-wrong-set button shows only in watch mode for a subjective big question
            // (SmallQuestionNo 0). The fetch is left to the delay timer started below.
            SetAnswerBigNo(item.BigQuestionNo);
            AddQuestionToWrongQuestionButton.Visibility = !_canAnswer && item.QuestionType == QuestionType.Subjective && item.SmallQuestionNo == 0 ? Visibility.Visible : Visibility.Collapsed;
            _answerQuestionsViewModel.CurrentAnswerViewModel = item;

            ShowLoadStateLayout(LoadState.Loading);
            _delayTimer.Start();
        }

        /// <summary>
        /// 提交收起事件。
        /// </summary>
        public event SubmitQuestionEndEventHandle SubmitQuestionEnd;

        /// <summary>
        /// 触发<c>SubmitQuestionEnd</c>事件。
        /// </summary>
        protected virtual void OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            // Copying the delegate first means the null check and the call see the same subscriber
            // list.
            SubmitQuestionEndEventHandle handle = SubmitQuestionEnd;
            handle?.Invoke(courseId, answerCount);
        }

        /// <summary>
        /// 答题完成事件。
        /// </summary>
        public event Common.Notice.CompleteEventHandle Complete;

        /// <summary>
        /// 触发<c>Complete</c>事件。
        /// </summary>
        protected virtual void OnComplete()
        {
            Common.Notice.CompleteEventHandle handle = Complete;
            handle?.Invoke();
        }

        #endregion Event Invoke

        /// <summary>
        /// 显示题目信息正在获取图片。
        /// </summary>
        /// <param name="visible">是否可见。</param>
        private void ShowQuestionInfoWaiting(bool visible)
        {
            LoadingPopup.IsOpen = visible;
        }

        /// <summary>
        /// 加载状态。
        /// 根据是在<c>Loading</c>，还是已经<c>Completed</c>等状态来改变状态条，显示动画或显示图标。
        /// </summary>
        /// <param name="state">加载状态。</param>
        private void ShowLoadStateLayout(LoadState state)
        {
            // Only Loading opens the popup; Complete and Repeat both close it.
            ShowQuestionInfoWaiting(state == LoadState.Loading);
        }

        /// <summary>
        /// Adds the current item's question to this student's wrong-question set for the class and
        /// course.
        /// </summary>
        private void AddQuestionToWrongQuestionButton_OnClick(object sender, RoutedEventArgs e)
        {
            PostNewAddWrongTitleCommand(_classId, _courseId, _answerQuestionsViewModel.CurrentAnswerViewModel.QuestionId, UserConfigInfos.Instance().Id);
        }

        private void PostNewAddWrongTitleCommand(int classId, int courseId, int questionId, int studentId)
        {
            CommandOfAddWrongTitle cmd = new CommandOfAddWrongTitle
            {
                DeliveryParam = new AddWrongTitleParams
                {
                    CourseId = courseId,
                    QuestionId = questionId,
                    StudentId = studentId,
                    ClassId = classId
                }
            };
            cmd.NotifyResult += AddWrongTitle_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Success and failure both end in a toast; exceptions are only logged.
        /// </summary>
        private void AddWrongTitle_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                ToastMessage("添加主观题到学生错题集成功。");
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }
        #region 答案包

        /// <summary>
        /// 设置主观题图层显示。
        /// </summary>
        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // Gives the page a writing layer for each sub-question of type Listen, Subjective or
            // Survey; sub-questions 1 (objective) and 2 (subjective) produce the list [2]. It acts
            // only once the page is loaded, the student can answer, and the question exists.
            if (!loadedBrowser)
            {
                return;
            }


            if (!_canAnswer)
                return;
            //↓题目没有加载出来，还不能够执行

            if (dradarelQuestion == null)
            {
                return;
            }

            var subCount = dradarelQuestion.GetSubQuestionCount();
            var writeLayerNo = new List<int>();
            for (int i = 0; i < subCount; i++)
            {
                var sub = dradarelQuestion.GetSubQuestionInfo(i);
                if (sub.type == QuestionType.Listen || sub.type == QuestionType.Subjective || sub.type == QuestionType.Survey)
                {
                    writeLayerNo.Add(sub.no);
                }
            }

            // Nothing is sent when no sub-question needs a writing layer.
            if (writeLayerNo.Count > 0)
            {
                HtmlChromiumBrowserFunc.SetStudentLayer(Chromium, writeLayerNo);
            }
        }

        /// <summary>
        /// 加载题目。
        /// </summary>
        /// <param name="dradarelQuestion">题目。</param>
        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // Stored before the loaded check, so Chromium_FrameLoadEnd can render the question
            // once the page is ready.
            _dradarelQuestion = dradarelQuestion;

            if (!loadedBrowser)
            {
                return;
            }

            if (dradarelQuestion == null)
            {
                return;
            }

            //显示正确答案
            var showRight = dradarelQuestion.IsShowCorrectAnswer() && !_canAnswer;
            // Correct answers show only in watch mode, and only when the question allows it.
            HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showRight);

            //设置当前页面
            string json = dradarelQuestion.GetRenderJson();

            // The question's guid is passed with the render JSON; SaveAnswer later compares the
            // page's UserData against this same QuestionGuid().
            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, json, dradarelQuestion.QuestionGuid());
            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);

            //设置主观题这些题目的笔迹层
            SetWriteLayer(dradarelQuestion, true);

            ShowLoadStateLayout(LoadState.Complete);

            // Starts the duration timer on the first question rendered in answer mode; _timerStart
            // is reset only by Config, so later renders do not restart it.
            if (_canAnswer && !_timerStart)
            {
                _timerStart = true;
                _durationTimer.Start();
            }

            BrowserBarControl.Reset();
        }

        /// <summary>
        /// Sends a package's JSON to the page together with the answer-mode flag; it does nothing
        /// before the page loads or without a package.
        /// </summary>
        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            if (answerPackage == null)
            {
                return;
            }

            string json = answerPackage.Json();

            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, _canAnswer);
        }

        #endregion 

        #region Browser

        /// <summary>
        /// Called when the question page finishes loading. It moves the work onto the application
        /// dispatcher, since it touches WPF controls and view-model state. It then replays what was
        /// skipped while _loadedBrowser was false: the page mode, turn buttons, stored question and
        /// current answer package.
        /// </summary>
        private void Chromium_FrameLoadEnd()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_canAnswer)
                {
                    HtmlChromiumBrowserFunc.ShowQuestionStudentAnswerQuestion(Chromium);
                }
                else
                {
                    HtmlChromiumBrowserFunc.ShowQuestionStudentWatchAnswer(Chromium);
                }
                ShowHtmlTurnLeftRightButton(_index, true);
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerQuestionsViewModel.CurrentAnswerViewModel?.AnswerPackage, true);

                BrowserBarControl.SetLoadHtmlEnd(true);

                // Set last; the replay calls above pass true explicitly instead of reading this
                // flag.
                _loadedBrowser = true;
            }));
        }

        /// <summary>
        /// Returns the index of the first item of the previous big question, or -1 when the current
        /// item is already in the first one. With big numbers [1, 1, 2, 2, 3] and index 4, the
        /// backward scan stops at 3 (big 2) and the forward scan moves it to 2; index 1 returns -1.
        /// </summary>
        private int LastBigQuestion(int index)
        {
            int lastIndex = -1;
            var current = _answerQuestionsViewModel.Items[index];
            for (int i = index - 1; i >= 0; i--)
            {
                if (current.BigQuestionNo != _answerQuestionsViewModel.Items[i].BigQuestionNo)
                {
                    lastIndex = i;
                    break;
                }
            }

            // The second scan runs from index 0 and moves the result to the first item carrying
            // that big number.
            if (lastIndex != -1)
            {
                //当前题目下第一个小题的index
                for (int i = 0; i <= lastIndex; i++)
                {
                    if (_answerQuestionsViewModel.Items[lastIndex].BigQuestionNo == _answerQuestionsViewModel.Items[i].BigQuestionNo)
                    {
                        lastIndex = i;
                        break;
                    }
                }
            }
            return lastIndex;
        }

        /// <summary>
        /// Returns the index of the first following item whose big number differs from the current
        /// one, or -1 if there is none; with [1, 1, 2, 2, 3] and index 0 it returns 2.
        /// </summary>
        private int NextBigQuestion(int index)
        {
            int lastIndex = -1;
            var current = _answerQuestionsViewModel.Items[index];
            for (int i = index + 1; i < _answerQuestionsViewModel.Items.Count; i++)
            {
                if (current.BigQuestionNo != _answerQuestionsViewModel.Items[i].BigQuestionNo)
                {
                    lastIndex = i;
                    break;
                }
            }

            return lastIndex;
        }

        /// <summary>
        /// Enables the page's left button unless the current big number equals the first item's,
        /// and the right button unless it equals the last item's; for [1, 2, 3] at index 1 both are
        /// shown.
        /// </summary>
        private void ShowHtmlTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            if (_answerQuestionsViewModel.Items == null ||
                             _answerQuestionsViewModel.Items.Count <= 0)
            {
                return;
            }

            bool turnLeft = _answerQuestionsViewModel.Items[index].BigQuestionNo != _answerQuestionsViewModel.Items.First().BigQuestionNo;

            bool turnRight = _answerQuestionsViewModel.Items[index].BigQuestionNo !=
                             _answerQuestionsViewModel.Items.Last().BigQuestionNo;

            HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, turnLeft, turnRight);
        }

        /// <summary>
        /// Empties the page before the next question is fetched; skipped until the page has loaded.
        /// </summary>
        private void ClearQuestionContent(bool loadedBrowser)
        {
            if (!loadedBrowser)
            {
                return;
            }

            HtmlChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }

        /// <summary>
        /// Loads the current item's answer package after its question arrives. Answering uses the
        /// package the item already holds from earlier SaveAnswer calls. Watching downloads the
        /// marked file from SubjectiveFileUrl plus the item's AnswerFileUrl and finishes in
        /// HandleAnswerPackageTask.
        /// </summary>
        private void LoadAnswerPackage()
        {
            AnswerItemViewModel viewModel = _answerQuestionsViewModel.CurrentAnswerViewModel;
            if (viewModel == null)
            {
                return;
            }

            //学生答题，使用已经存在的答题包。
            if (_canAnswer)
            {
                if (viewModel.AnswerPackage != null)
                {
                    LoadAnswerPackageByBrowser(viewModel.AnswerPackage, _loadedBrowser);
                }

                ShowLoadStateLayout(LoadState.Complete);
            }
            else
            {
                // With no answer file URL, nothing is downloaded and no package is shown.
                if (!string.IsNullOrWhiteSpace(viewModel.AnswerFileUrl))
                {
                    var answerPackageDownloadTask = new FcAnswerPackageDownloadTask(viewModel.AnswerFileGuid,
                        viewModel.AnswerFileVersion,
                        PublicBusiness.RootUrlListModel.SubjectiveFileUrl + viewModel.AnswerFileUrl,
                        App.AnswerPackageManager(), DradarelDownloader.Instance());
                    answerPackageDownloadTask.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                    answerPackageDownloadTask.Start();
                }
            }
        }
        #endregion

        /// <summary>
        /// Page's previous button. It saves the current answer before moving, then jumps to the
        /// first item of the previous big question and reloads; with no previous one it stays put
        /// and reloads the current item.
        /// </summary>
        private void Chromium_OnTurnLeft()
        {
            SaveAnswer(_index);

            int lastIndex = LastBigQuestion(_index);
            _index = lastIndex != -1 ? lastIndex : _index;

            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            LoadAnswerItem(_answerQuestionsViewModel.Items[_index]);
        }

        /// <summary>
        /// Page's next button: the same steps as turning left, but toward the next big question.
        /// </summary>
        private void Chromium_OnTurnRight()
        {
            SaveAnswer(_index);

            int lastIndex = NextBigQuestion(_index);
            _index = lastIndex != -1 ? lastIndex : _index;

            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            LoadAnswerItem(_answerQuestionsViewModel.Items[_index]);
        }

        /// <summary>
        /// When the page's photo capture succeeds, the image is added as a resource of the current
        /// item, and the returned file name is inserted into the named layer as an image.
        /// </summary>
        private void Chromium_OnPhotoFinish(bool ok, BitmapImage image, string layername)
        {
            if (ok)
            {
                string fileName = _answerQuestionsViewModel.Items[_index].AddImageResource(image, null);
                HtmlChromiumBrowserFunc.InsertFile(Chromium, fileName, "Image", layername);
            }
        }

        /// <summary>
        /// A picked picture file is added as a resource of the current item, and the returned name
        /// is inserted into the named layer as an image.
        /// </summary>
        private void Chromium_OnSelectPicture(string fileName, string layername)
        {
            string strTemp = _answerQuestionsViewModel.Items[_index].AddResource(fileName, null);
            HtmlChromiumBrowserFunc.InsertFile(Chromium, strTemp, "Image", layername);
        }
    }
}
