/*
 * A WPF control lets a student either answer a class test or review answers already handed in,
 * showing each question inside an embedded Chromium page. Config builds one AnswerItemViewModel
 * per TestAnswerInfos row. In review mode it first fetches the teacher's notation data;
 * LoadAnswerItem then starts a delay timer whose tick asks the server for question info, which
 * queues a question download that returns to DownloadCompleted and from there reaches the page.
 * SaveAnswer reads answers back out of the page before every navigation and on submit. Submit
 * uploads answer packages one at a time through chained command callbacks, then posts the full
 * answer list, with _index, _loadedBrowser and _putIndex carrying state between the asynchronous
 * steps.
 */
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.QuestionHtml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using VeldaRel.Business.Model;

namespace VeldaRel.Pages.Student.MyClass
{
    public partial class AnswerOrWatchQuestionControl : UserControl, IDownloadTaskSponsor, IInClassStudentSponsor
    {
        /// <summary>
        /// Holds Items, one per TestAnswerInfos row, and CurrentAnswerViewModel, the item being
        /// loaded or shown. Config and DoGoBack both reset it, and Config refills Items.
        /// </summary>
        private readonly AnswerQuestionsViewModel _answerQuestionsViewModel = new AnswerQuestionsViewModel();
        /// <summary>
        /// Started by LoadAnswerItem. Its tick loads whatever CurrentAnswerViewModel is at tick
        /// time, not the item that was current when the timer started.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Ticks once a second to count answering time into _duration. LoadQuestionByBrowser starts
        /// it only once per Config because of _timerStart, and submit and DoGoBack stop it.
        /// </summary>
        private readonly DelayTimer _durationTimer = new DelayTimer(1000);
        /// <summary>
        /// Obj_InsertFile starts this for non-photo inserts, so the picture dialog opens from a
        /// timer tick instead of inside the JavaScript callback.
        /// </summary>
        private readonly DelayTimer _insertImageFileTimer = new DelayTimer(100);
        /// <summary>
        /// Maps an answer package Guid to the SourceFileUrl returned by its upload. Rows of one big
        /// question share a package, so after the first upload the later rows find the URL here and
        /// are not uploaded again. Cleared at the start of every submit.
        /// </summary>
        private readonly Dictionary<string, string> _answerPackageUploadRecordInfos = new Dictionary<string, string>();

        private bool _loaded;
        /// <summary>
        /// Set while the picture dialog is open, so a second tick during that time does nothing.
        /// </summary>
        private bool _fileInserting;
        /// <summary>
        /// Seconds spent answering, shown in DurationTextBlock and sent as Duration with the
        /// submitted answers.
        /// </summary>
        private int _duration;
        private bool _timerStart;
        private int _questionId;
        /// <summary>
        /// Kept so that OnTryLoadQuestionInfo can post the same notation request again.
        /// </summary>
        private IList<int> _questionIdList;
        /// <summary>
        /// True in answer mode and false in review mode. It decides the page mode, the visible
        /// buttons, whether SaveAnswer runs, and whether answer packages are downloaded.
        /// </summary>
        private bool _canAnswer;
        /// <summary>
        /// Position in _answerQuestionsViewModel.Items of the item on screen. Config, the turn
        /// handlers and SelectQuestion change it, and SaveAnswer and inserted files use it.
        /// </summary>
        private int _index;
        private bool _isTurnLeft;
        private QuestionHtmlCallbackObjectForJs.InsertFileType _insertFileType;
        /// <summary>
        /// Layer name passed in by the page on an insert request and handed back to InsertFile, so
        /// the file lands in that layer.
        /// </summary>
        private string _layername;
        /// <summary>
        /// True while the photo viewer is in the view container, so PhotoFinish is subscribed and
        /// the viewer added only once.
        /// </summary>
        private bool _showPhoto;

        private int _classId;
        private int _courseId;
        /// <summary>
        /// Snapshot of all items taken on submit; the upload callbacks fill in AnswerPic and later
        /// package versions on it.
        /// </summary>
        private List<StudentQuestionModel> _questionList;
        /// <summary>
        /// Cursor into _questionList that survives across the asynchronous upload callbacks.
        /// </summary>
        private int _putIndex;
        /// <summary>
        /// True while a submit is in progress, so that OnSubmit refuses to start a second one.
        /// </summary>
        private bool _putAnswering;
        private bool _userSetAnswer;

        /// <summary>
        /// Config sets this back to false whenever it skips the notation step;
        /// OnTryLoadQuestionInfo reads it to choose which request to retry.
        /// </summary>
        private bool _loadNotationStep = true; // true 先加载下试题答题情况之后，再去加载试题信息

        #region Constructor

        public AnswerOrWatchQuestionControl()
        {
            InitializeComponent();
        }

        #endregion

        #region IInClassStudentSponsor
        /// <summary>
        /// The new state is ignored: any in-class state change closes the control, and the method
        /// always returns 0.
        /// </summary>
        public int InClassStateChanged(DradarelInClassState state)
        {
            DoGoBack();
            return 0;
        }
        #endregion

        /// <summary>
        /// Loaded can fire more than once for a WPF control. Without _loaded, each later Loaded
        /// would attach the timer handlers again and every tick would run them repeatedly.
        /// </summary>
        private void AnswerQuestionControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) return;
            _loaded = true;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            _durationTimer.TimerTick += _durationTimer_TimerTick;
            _insertImageFileTimer.TimerTick += _insertImageFileTimer_TimerTick;
        }

        /// <summary>
        /// The chosen file is added as a resource of Items[_index], and the inner path returned by
        /// AddResource is inserted as an Image into the page layer the script asked for. A
        /// cancelled or blank selection clears _fileInserting and inserts nothing.
        /// </summary>
        private bool _insertImageFileTimer_TimerTick()
        {
            if (_fileInserting)
                return true;
            _fileInserting = true;

            var fileName =
                FileFilterDialog.OpenPicture("选择图片", "图片文件|*.jpg;*.bmp;*.png|jpg文件|*.jpg|bmp文件|*.bmp|png文件|*.png");
            if (string.IsNullOrWhiteSpace(fileName))
            {
                _fileInserting = false;
                return true;
            }

            _fileInserting = false;
            var innerPath = _answerQuestionsViewModel.Items[_index].AddResource(fileName, null);
            HtmlChromiumBrowserFunc.InsertFile(Chromium, innerPath, "Image", _layername);

            return true;
        }

        /// <summary>
        /// Adds one second and refreshes the label; this is the only tick handler here that returns
        /// false.
        /// </summary>
        private bool _durationTimer_TimerTick()
        {
            _duration++;
            SetDurationText(_duration);
            return false;
        }

        private void SetDurationText(int duration)
        {
            string durationText = TimeConverter.SecondToMinuteString(duration);
            DurationTextBlock.Text = durationText;
        }

        #region IDownloadTaskSponsor

        /// <summary>
        /// Always returns 0, whatever the task.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Handles both question and answer-package downloads that this control starts as Sponsor.
        /// Results are applied to CurrentAnswerViewModel as it stands when the download finishes.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            switch (task.TaskType())
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage://答题包
                    {
                        // On failure the loading popup is closed through the Success state and the
                        // error is toasted, so the user is not left behind the overlay.
                        if (!suc)
                        {
                            ShowLoadStateLayout(LoadState.Success);
                            ToastMessage("答题包下载失败。\r\n" + errorDescription);
                            return;
                        }
                        // AnswerFileGuid was copied onto the item from the notation results in
                        // GetNotationScoreInTeacher_NotifyResult.
                        var answerPackage = App.AnswerPackageManager().Find(_answerQuestionsViewModel.CurrentAnswerViewModel.AnswerFileGuid);
                        if (answerPackage == null)
                            return;

                        //更新当前节点的答题包
                        _answerQuestionsViewModel.CurrentAnswerViewModel.SetAnswerPackage(answerPackage);
                        // When no question is attached yet, the package stays on the view model;
                        // Chromium_FrameLoadEnd pushes CurrentAnswerViewModel.AnswerPackage into
                        // the page later.
                        if (_answerQuestionsViewModel.CurrentAnswerViewModel.DradarelQuestion == null)
                        {
                            return;
                        }

                        // Does nothing while _loadedBrowser is false; the frame-load handler sends
                        // the package once the page is ready.
                        LoadAnswerPackageByBrowser(answerPackage, _loadedBrowser);
                        ShowLoadStateLayout(LoadState.Success);
                        break;
                    }
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion://题目 
                    {
                        if (!suc)
                        {
                            ShowLoadStateLayout(LoadState.Success);
                            Toaster.Toast(this, "测验题下载失败。\r\n" + errorDescription, false);
                            return;
                        }
                        var questionTask = new DradarelQuestionDownloadTask(task.Ptr(), true);
                        var questionLibrary = questionTask.QuestionManager();
                        var question = questionLibrary?.Find(_answerQuestionsViewModel.CurrentAnswerViewModel.QuestionGuid);
                        if (question == null)
                            return;
                        _answerQuestionsViewModel.CurrentAnswerViewModel.SetQuestionInfo(question, false);
                        _answerQuestionsViewModel.CurrentAnswerViewModel = _answerQuestionsViewModel.CurrentAnswerViewModel;
                        _userSetAnswer = false;
                        // The question is rendered before LoadAnswerPackage runs. In review mode
                        // that call starts the package download, whose completion needs
                        // DradarelQuestion to be set already (see the null check above).
                        LoadQuestionByBrowser(question, _loadedBrowser);
                        LoadAnswerPackage();
                        break;
                    }
            }
        }

        #endregion

        #region Delay timer operate

        private bool _delayTimer_TimerTick()
        {
            StartGetQuestionInfo(_answerQuestionsViewModel.CurrentAnswerViewModel);
            return true;
        }

        #endregion

        /// <summary>
        /// The first call points the browser at the question HTML and registers callbackObj, which
        /// the page uses to raise turn and insert events; the question itself is rendered later in
        /// Chromium_FrameLoadEnd. Once the page has loaded, the call only switches the page between
        /// answering and review mode.
        /// </summary>
        private void ConfigChromium()
        {
            if (!_loadedBrowser)
            {
                Chromium.Address = SiteConst.QuestionHtml;
                var obj = new QuestionHtmlCallbackObjectForJs();
                obj.TurnLeft += Obj_TurnLeft;
                obj.TurnRight += Obj_TurnRight;
                obj.InsertFile += Obj_InsertFile;
                Chromium.Chromium.RegisterJsObject("callbackObj", obj, true);
            }
            else
            {
                if (_canAnswer)
                    HtmlChromiumBrowserFunc.ShowQuestionStudentAnswerQuestion(Chromium);
                else
                    HtmlChromiumBrowserFunc.ShowQuestionStudentWatchAnswer(Chromium);
            }
        }

        /// <summary>
        /// 试题列表及操作
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="courseId"></param>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <param name="canAnswer"></param>
        public void Config(int classId, int courseId, IList<TestAnswerInfos> list, int index, bool canAnswer)
        {
            _timerStart = false;
            _duration = 0;
            _canAnswer = canAnswer;
            _index = index;
            _durationTimer.Stop();
            AddQuestionToWrongQuestionButton.Visibility = Visibility.Hidden;
            SubmitButton.Visibility = canAnswer ? Visibility.Visible : Visibility.Collapsed;

            // Without this guard, list[index] would throw on an empty list.
            if (list.Count > 0)
                SetAnswerBigNo(list[index].BigQuestionNo);
            SetBigQuestionCount(list);

            if (canAnswer)//ui 白板设置
            {
                BrowserBarControl.SetStateManaager(AnswerBrowserBarStateManager.Instance(), Chromium);
                SetDurationText(_duration);
                DurationTextBlock.Visibility = Visibility.Visible;
            }
            else
                DurationTextBlock.Visibility = Visibility.Hidden;

            // Items must be cleared before the loop below adds rows, otherwise rows from the
            // previous Config would remain.
            _answerQuestionsViewModel.Reset();
            _answerQuestionsViewModel.CurrentAnswerViewModel.Reset();

            CancelButton.Content = canAnswer ? "取消" : "返回";
            SubmitButton.Visibility = canAnswer ? Visibility.Visible : Visibility.Collapsed;

            ((App)Application.Current).DoResetScrollViewerPos();
            ShowLoadStateLayout(LoadState.Success);

            _classId = classId;
            _courseId = courseId;

            //重新配置
            _answerQuestionsViewModel.CanAnswer = canAnswer;

            // With no rows, the control shows a toast and stops there: the browser is not
            // configured and no item is loaded.
            if (list.Count == 0)
            {
                ToastMessage("暂无测验题.");
                return;
            }

            // Index = i lets SelectQuestion set _index back from the item stored in a button Tag.
            for (int i = 0; i < list.Count; i++)
            {
                TestAnswerInfos info = list[i];
                AnswerItemViewModel model = new AnswerItemViewModel
                {
                    Index = i,
                    Answer = info.Answer,
                    AnswerId = info.AnswerId,
                    QuestionId = info.QuestionId,
                    QuestionType = info.QuestionType,
                    QuestionGuid = info.QuestionGuid,
                    BigQuestionNo = info.BigQuestionNo,
                    SmallQuestionNo = info.SmallQuestionNo,
                    CanAnswer = canAnswer
                };
                _answerQuestionsViewModel.Items.Add(model);
            }

            //获取试题信息
            _answerQuestionsViewModel.CurrentAnswerViewModel = _answerQuestionsViewModel.Items[index];
            var questionId = _answerQuestionsViewModel.Items[index].QuestionId;
            _questionId = questionId;

            ConfigChromium();

            // In review mode the notation data (answer file guid, URL and version) must come
            // first, because the answer-package download needs it. Its callback calls
            // LoadAnswerItem, and _loadNotationStep makes a retry repeat this step.
            if (!canAnswer)
            {
                //获取是否是老师提交了试题
                _questionIdList =
                    _answerQuestionsViewModel.Items.Select(t => t.QuestionId).ToList();
                if (_questionIdList.Count > 0)
                {
                    _loadNotationStep = true;
                    ShowLoadStateLayout(LoadState.Loading);
                    PostNewGetNotationScoreInStudentCommand(_courseId, _classId, App.UserConfigInfos().Id,
                        _questionIdList);
                    return;
                }
            }
            // In answer mode there is no notation step, so the selected item loads straight away.
            _loadNotationStep = false;
            var item = _answerQuestionsViewModel.Items[index];
            //加载题目
            LoadAnswerItem(item);
        }

        /// <summary>
        /// The current answer is saved before moving, because SaveAnswer reads from the page, which
        /// the next load clears. LastBigQuestion returns -1 on the first big question; _index then
        /// stays as it is and the same item reloads.
        /// </summary>
        private void Obj_TurnLeft(string msg)
        {
            _isTurnLeft = true;
            SaveAnswer(_index);
            var index = _isTurnLeft ? LastBigQuestion(_index) : NextBigQuestion(_index);
            _index = index != -1 ? index : _index;
            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            LoadAnswerItem(_answerQuestionsViewModel.Items[_index]);
        }

        /// <summary>
        /// Same order as turning left, but NextBigQuestion gives the first row of the next big
        /// question, or -1 on the last one, which keeps _index.
        /// </summary>
        private void Obj_TurnRight(string msg)
        {
            _isTurnLeft = false;
            SaveAnswer(_index);
            var index = _isTurnLeft ? LastBigQuestion(_index) : NextBigQuestion(_index);
            _index = index != -1 ? index : _index;
            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            LoadAnswerItem(_answerQuestionsViewModel.Items[_index]);
        }

        /// <summary>
        /// A Photo request opens the camera viewer when App.PhotoViewer().Init() succeeds and shows
        /// a message box when it fails. Every other type starts the picture-file timer.
        /// </summary>
        private void Obj_InsertFile(QuestionHtmlCallbackObjectForJs.InsertFileType type, string layername)
        {
            _insertFileType = type;
            _layername = layername;
            if (type == QuestionHtmlCallbackObjectForJs.InsertFileType.Photo)
            {
                if (App.PhotoViewer().Init())
                {
                    ShowPhotoViewer();
                }
                else
                {
                    UserMessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。", "", false, true);
                }
                return;
            }

            _insertImageFileTimer.Start();
        }

        /// <summary>
        /// The Chromium surface is hidden while the photo viewer is shown. The _showPhoto check
        /// makes sure PhotoFinish is subscribed and the viewer added only once.
        /// </summary>
        private void ShowPhotoViewer()
        {
            Chromium.ShowChromium(false);
            if (_showPhoto) return;
            _showPhoto = true;
            App.PhotoViewer().PhotoFinish += PhotoViewer_PhotoFinish;
            App.ViewContainer().Add(App.PhotoViewer());
        }

        /// <summary>
        /// Always shows the browser again, but only unsubscribes and removes the viewer if
        /// ShowPhotoViewer added it.
        /// </summary>
        private void HidePhotoViewer()
        {
            Chromium.ShowChromium(true);
            if (!_showPhoto) return;

            _showPhoto = false;
            App.PhotoViewer().PhotoFinish -= PhotoViewer_PhotoFinish;
            App.ViewContainer().Remove(App.PhotoViewer());
        }

        /// <summary>
        /// A taken photo becomes an image resource of the current item and is inserted into the
        /// requested layer; the viewer is hidden whether or not a photo was taken.
        /// </summary>
        private void PhotoViewer_PhotoFinish(bool ok, System.Windows.Media.Imaging.BitmapImage image)
        {
            if (ok)
            {
                var path = _answerQuestionsViewModel.Items[_index].AddImageResource(image, null);
                HtmlChromiumBrowserFunc.InsertFile(Chromium, path, "Image", _layername);
            }
            HidePhotoViewer();
        }

        /// <summary>
        /// Review mode never writes anything. In answer mode the page's answers are read
        /// synchronously while a popup is shown and input is blocked, then stored on every row of
        /// the current big question.
        /// </summary>
        private void SaveAnswer(int index)
        {
            if (!_canAnswer)
                return;

            try
            {
                ShowQuestionInfoWaiting(true);
                IsHitTestVisible = false;
                var data = HtmlChromiumBrowserFunc.SaveAnswer(Chromium);
                ShowQuestionInfoWaiting(false);
                IsHitTestVisible = true;
                if (string.IsNullOrWhiteSpace(data))
                {
                    return;
                }

                // Data is typed as object, so it is serialized again and parsed as a list of
                // HtmlAnswerData.
                var result = JsonConvert.DeserializeObject<HtmlResult<object>>(data);
                if (!result.Success || result.Data == null)
                {
                    return;
                }

                var json = JsonConvert.SerializeObject(result.Data);
                var htmlAnswers = JsonConvert.DeserializeObject<IList<HtmlAnswerData>>(json);
                // An empty result or an unanswered page leaves the stored answers as they were.
                if (htmlAnswers.Count <= 0 || htmlAnswers[0].Items.Length == 0)
                {
                    return;
                }

                if (!htmlAnswers[0].IsAnswered())
                {
                    return;
                }

                var item = _answerQuestionsViewModel.Items[index];
                var question = item.DradarelQuestion;
                var questionGuid = question?.QuestionGuid();
                // The page tags its answers with the guid it was loaded with (see LoadQuestions).
                // A mismatch means the page is not showing Items[index]'s question, so nothing is
                // stored.
                if (htmlAnswers[0].UserData != questionGuid)
                {
                    return;
                }

                // Every matching row stores the full JSON of all sub-answers, not only its own
                // part.
                var jsonReplace = JsonConvert.SerializeObject(result.Data);
                var htmlAnswerItems = htmlAnswers[0].Items;
                var bigQuestionNo = item.BigQuestionNo;
                // All rows of one big question share a single package, taken from the first row in
                // the group that has one.
                var answerPackage = GetAnswerPackageByBigNo(bigQuestionNo);
                foreach (var htmlAnswerItem in htmlAnswerItems)
                {
                    foreach (var answerItemViewModel in _answerQuestionsViewModel.Items)
                    {
                        // A row matches when it has the same big number and either stands for the
                        // whole question (SmallQuestionNo 0) or has the sub-number of this page
                        // item. Example: rows for big 3 with small 1 and 2, and page items No 1
                        // and 2, match one row each. A small-0 row matches every page item and
                        // ends up with the last Objective.
                        if (answerItemViewModel.BigQuestionNo == bigQuestionNo
                            && (answerItemViewModel.SmallQuestionNo == 0 || answerItemViewModel.SmallQuestionNo == htmlAnswerItem.No))
                        {
                            // If the group has no package yet, the first matching row creates one
                            // through SetJsonAnswer, and later rows reuse it. Otherwise the shared
                            // package gets the JSON and is saved.
                            if (answerPackage == null)
                            {
                                answerItemViewModel.SetJsonAnswer(jsonReplace, null);
                                answerPackage = answerItemViewModel.AnswerPackage;
                            }
                            else
                            {
                                answerItemViewModel.AnswerPackage = answerPackage;
                                answerPackage.SetJson(jsonReplace);
                                answerPackage.Save();
                            }
                            answerItemViewModel.Answer = htmlAnswerItem.Objective;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // The popup and hit testing are restored here because the exception can skip the
                // lines that normally restore them.
                ShowQuestionInfoWaiting(false);
                IsHitTestVisible = true;
                LogHelper.Write(exception);
                ToastMessage("SaveAnswer 异常");
            }
        }

        /// <summary>
        /// 根据AnswerItemViewModel的序列号返回答题包
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private DradarelAnswerPackage GetAnswerPackageByIndex(int index)
        {
            var no = _answerQuestionsViewModel.Items[index].BigQuestionNo;
            var package = GetAnswerPackageByBigNo(no);
            return package;
        }

        /// <summary>
        /// Returns the package of the first item with this big number that has one, or null if none
        /// does.
        /// </summary>
        private DradarelAnswerPackage GetAnswerPackageByBigNo(int no)
        {
            DradarelAnswerPackage package = null;
            foreach (var viewModel in _answerQuestionsViewModel.Items)
            {
                if (viewModel.BigQuestionNo == no)
                {
                    if (viewModel.AnswerPackage != null)
                    {
                        package = viewModel.AnswerPackage;
                        break;
                    }
                }
            }
            return package;
        }

        private void SetAnswerBigNo(int bigNo)
        {
            AnswerIndexTextRun.Text = string.Format("第{0}题", bigNo);
        }

        /// <summary>
        /// The total is the BigQuestionNo of the last row, so the list is expected to be ordered by
        /// big number. Example: 1,1,2,3 gives "共3题"; null or empty gives 0.
        /// </summary>
        private void SetBigQuestionCount(IList<TestAnswerInfos> list)
        {
            var count = 0;
            if (list != null && list.Count > 0)
            {
                count = list.Last().BigQuestionNo;
            }

            AnswerCountTextRun.Text = string.Format("共{0}题", count);
        }

        /// <summary>
        /// Sets the whiteboard bar and clears the page (only if loaded), then posts the info
        /// request. Loading continues in GetQuestionInfo_NotifyResult and then DownloadCompleted.
        /// </summary>
        private void StartGetQuestionInfo(AnswerItemViewModel item)
        {
            ShowBrowserBarControl(item);
            ClearQuestionContent(_loadedBrowser);
            //登入后获取试题信息
            PostNewGetQuestionInfoCommand(item.QuestionId);
        }

        private bool HasWhiteboard(AnswerItemViewModel item)
        {
            //试题集中是否有主观题,只要有主观题或者是听力题就显示白板
            int bigNo = item.BigQuestionNo;
            // The whole big-question group is checked, so a single Subjective, Survey or Listen
            // row makes the bar appear for every row in that group.
            var result = _answerQuestionsViewModel.Items.Any(
                t => t.BigQuestionNo == bigNo
                     && ((t.QuestionType == QuestionType.Subjective || t.QuestionType == QuestionType.Survey) || t.QuestionType == QuestionType.Listen));
            return result;
        }

        private void ShowBrowserBarControl(AnswerItemViewModel item)
        {
            if (_canAnswer && HasWhiteboard(item))
            {
                BrowserBarControl.Visibility = Visibility.Visible;
            }
            else
            {
                BrowserBarControl.Visibility = Visibility.Hidden;
            }
        }

        #region 继续做答加载试题及批改状态

        private void PostNewGetQuestionInfoCommand(int qusetionId)
        {
            var cmd =
                new CommandOfGetQuestionInfo
                {
                    UriParam = qusetionId
                };

            cmd.NotifyResult += GetQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On success, builds a question download in the cached question library from the server
        /// model, with URL = QuestionFileUrl + FileName. Because Sponsor = this, completion arrives
        /// in DownloadCompleted. Exceptions are only logged.
        /// </summary>
        private void GetQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                var model = (QuestionDetailModel)cmd.Model;
                //获取cachetask下的question目录
                var questionLibrary = App.CacheDradarelCourseManager().QuestionLibrary();
                if (questionLibrary == null)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }

                // The download task manager creates the task against this library, so
                // DownloadCompleted can later find the question through the task's
                // QuestionManager.
                var questionTask = App.DownloadTaskManager().CreateQuestionTask(questionLibrary);
                questionTask.SetInfo(
                    model.Guid,
                    (int)model.Version,
                    PublicBusiness.RootUrlListModel.QuestionFileUrl + model.FileName,
                    model.Name,
                    (int)model.InfoVersion,
                    model.SchoolStageId,
                    model.GradeId,
                    model.SubjectId,
                    PublicBusiness.GetStageName(model.SchoolStageId),
                    PublicBusiness.GetGradeName(model.GradeId),
                    PublicBusiness.GetSubjectName(model.SubjectId));
                //下载
                var request = new DownloadRequest
                {
                    Sponsor = this,
                    Task = questionTask
                };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (Exception exc)
            {
                LogHelper.WriteException(exc);
            }
        }

        /// <summary>
        /// 老师是否已经批改完毕
        /// </summary>
        /// <param name="courseId"></param>
        /// <param name="classId"></param>
        /// <param name="studentId"></param>
        /// <param name="questionIdList"></param>
        private void PostNewGetNotationScoreInStudentCommand(int courseId, int classId,
            int studentId, IList<int> questionIdList)
        {
            // Asks for the notation data of this student's questions in the course and class; the
            // result arrives in GetNotationScoreInTeacher_NotifyResult.
            var cmd =
                new CommandOfGetNotationScoreInStudent
                {
                    UriParam = new VeldaRel.Business.Params.GetNotationInStudentParams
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
        /// Copies SubjectiveGuid, AnswerFile and SubjectiveVersion onto every item with the same
        /// QuestionId, so all rows of a question get the same answer file. Then it loads the item
        /// at _index, which continues with the question request.
        /// </summary>
        private void GetNotationScoreInTeacher_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                var list = (IList<NotationModel>)cmd.Model;
                //将老师的批改结果赋值到当前答题列表中
                foreach (var notationModel in list)
                {
                    foreach (var answerItemViewModel in _answerQuestionsViewModel.Items)
                    {
                        if (answerItemViewModel.QuestionId == notationModel.QuestionId)
                        {
                            answerItemViewModel.AnswerFileGuid = notationModel.SubjectiveGuid;
                            answerItemViewModel.AnswerFileUrl = notationModel.AnswerFile;
                            answerItemViewModel.AnswerFileVersion = (int)notationModel.SubjectiveVersion;
                        }
                    }
                }

                LoadAnswerItem(_answerQuestionsViewModel.Items[_index]);
            }
            catch (Exception exc)
            {
                LogHelper.WriteException(exc);
            }
        }

        #endregion

        #region event handle

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DoGoBack();
        }

        /// <summary>
        /// Stops the timer, hides and resets the control, disposes Chromium and raises Complete.
        /// The cancel button, in-class state changes and successful or empty submits all close
        /// through here.
        /// </summary>
        private void DoGoBack()
        {
            _durationTimer.Stop();
            ((App)Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Collapsed;
            _answerQuestionsViewModel.Reset();
            _answerQuestionsViewModel.CurrentAnswerViewModel.Reset();
            Chromium.Dispose();
            OnComplete();
        }

        /// <summary>
        /// The steps run in this order: save the on-screen answer, refuse if a submit is running,
        /// close in review mode or when HasSubmitItems is false, ask for confirmation, then
        /// snapshot the items and start uploading.
        /// </summary>
        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            SaveAnswer(_index);
            //开始上传
            if (_putAnswering)
            {
                ToastMessage("答案已经正在提交中，请等候...");
                return;
            }

            if (!_answerQuestionsViewModel.CanAnswer)//查看答案
            {
                DoGoBack();
                return;
            }

            bool find = _answerQuestionsViewModel.HasSubmitItems();
            if (!find)
            {
                DoGoBack();
                return;
            }

            // Any list of unanswered items comes before the fixed confirmation text, so the user
            // sees them first.
            var hintString = _answerQuestionsViewModel.DonotAnswerCanBeSubmittedItemsString();
            if (string.IsNullOrWhiteSpace(hintString))
            {
                hintString = "提交答题后将无法再次修改。\n确定要提交吗？";
            }
            else
            {
                hintString += "提交答题后将无法再次修改。\n确定要提交吗？";
            }

            if (!UserMessageBox.Show(Application.Current.MainWindow, hintString, "提示", false, true))
            {
                return;
            }

            _durationTimer.Stop();

            try
            {
                var items = _answerQuestionsViewModel.Items;
                // Snapshots each item's answer, package and type; Answer is narrowed to short for
                // the server model.
                _questionList = items.Select(t =>
                    new StudentQuestionModel
                    {
                        QuestionId = t.QuestionId,
                        Answer = (short)t.Answer,
                        AnswerPackage = t.AnswerPackage,
                        QuestionType = t.QuestionType
                    }).ToList();
                _putIndex = 0;
                SubmitStudentAnswer();
            }
            catch (Exception exc)
            {
                var message = ExceptionHandler.GetErrorMessage(exc);
                ToastMessage("提交答题失败。\r\n" + message);
            }
        }

        #endregion

        #region Put in student answer

        /// <summary>
        /// 提交答题
        /// </summary>
        private void SubmitStudentAnswer()
        {
            // Starts each submit with an empty record, so every package is uploaded again from the
            // start.
            _answerPackageUploadRecordInfos.Clear();
            UploadAllAnswerPackage();
        }

        /// <summary>
        /// 依照guid查找生成的答题包地址
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public string GetSourceUrlfileByAnswerpackageGuid(string guid)
        {
            try
            {
                // Returns the uploaded URL for this guid, or an empty string if the package has
                // not been uploaded during this submit.
                if (_answerPackageUploadRecordInfos.ContainsKey(guid))
                {
                    var value = _answerPackageUploadRecordInfos[guid];
                    return value;
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                return string.Empty;
            }
        }

        /// <summary>
        /// 先上传答题包,再提交答题
        /// </summary>
        private void UploadAllAnswerPackage()
        {
            IsEnabled = false;

            if (_questionList == null)
            {
                IsEnabled = true;
                return;
            }

            _putAnswering = true;
            while (_putIndex < _questionList.Count)
            {
                var question = _questionList[_putIndex];

                if (question.AnswerPackage != null)
                {
                    var url = GetSourceUrlfileByAnswerpackageGuid(question.AnswerPackage.Guid());
                    if (string.IsNullOrWhiteSpace(url))
                    {
                        PostUploadAnswerPackageCommand(question.AnswerPackage.ZipFile());
                        return;
                    }

                    question.AnswerPic = url;
                    _putIndex++;
                }
                else
                {
                    _putIndex++;
                }
            }

            // Items with no package send an empty SubjectiveGuid; ListenListStr is only sent for
            // Listen questions.
            var param = _questionList.Select(t => new StudentAnswerModel
            {
                QuestionId = t.QuestionId,
                Answer = t.Answer,
                AnswerPic = t.AnswerPic,
                SubjectiveGuid = t.AnswerPackage != null ? t.AnswerPackage.Guid() : string.Empty,
                ListenListStr = t.QuestionType == QuestionType.Listen? t.ListenListStr : string.Empty
            }).ToList();

            PostPutInSutdentAnswerCommand(_classId, _courseId, _duration, param);
        }
        /// <summary>
        /// 上传答题包
        /// </summary>
        private void PostUploadAnswerPackageCommand(string path)
        {
            var cmd =
                new CommandOfUploadAnswerpackage()
                {
                    DeliveryParam = path
                };

            cmd.NotifyResult += UploadAnswerPackage_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failed upload ends the whole submit and enables the control again. The next OnSubmit
        /// rebuilds _questionList and restarts from index 0.
        /// </summary>
        private void UploadAnswerPackage_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                IsEnabled = true;
                _putAnswering = false;
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var result = (UploadCourseModel)cmd.Model;

            _questionList[_putIndex].AnswerPic = result.SourceFileUrl;
            var key = _questionList[_putIndex].AnswerPackage.Guid();
            // Dictionary.Add throws on a duplicate key, but this guid was not found in the record
            // just before the upload was posted.
            _answerPackageUploadRecordInfos.Add(key, result.SourceFileUrl);
            _putIndex++;

            UploadAllAnswerPackage();
        }

        /// <summary>
        /// 提交答题
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="duration"></param>
        /// <param name="param"></param>
        private void PostPutInSutdentAnswerCommand(int classId, int courseId, int duration, List<StudentAnswerModel> param)
        {
            var cmd =
                new CommandOfPutInSutdentAnswer
                {
                    UriParam = new VeldaRel.Business.Params.PutInSutdentQuestionParam
                    {
                        ClassId = classId,
                        CourseId = courseId,
                        Duration = duration,
                        StudentId = App.UserConfigInfos().Id
                    },
                    DeliveryParam = param
                };

            cmd.NotifyResult += PostPutInSutdentAnswer_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Enables the control again first. On success it copies the returned package versions,
        /// raises SubmitQuestionEnd with the course id and GetAnswerBigNoCount, and then closes.
        /// </summary>
        private void PostPutInSutdentAnswer_NotifyResult(Command cmd)
        {
            IsEnabled = true;
            _putAnswering = false;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var list = cmd.Model as IList<StudentAnswersBackModel>;
            UpdateAnswerPackageVersion(list);

            _putAnswering = false;
            OnSubmitQuestionEnd(_courseId, _answerQuestionsViewModel.GetAnswerBigNoCount());

            DoGoBack();
        }

        /// <summary>
        /// 更新答题包题组版本
        /// </summary>
        /// <param name="list"></param>
        private void UpdateAnswerPackageVersion(IList<StudentAnswersBackModel> list)
        {
            if (list == null)
                return;
            foreach (var backModel in list)
            {
                foreach (var model in _questionList)
                {
                    if (backModel.QuestionId == model.QuestionId)
                    {
                        if (model.AnswerPackage != null)
                        {
                            model.AnswerPackage.SetVersion((int)backModel.SubjectiveVersion);
                        }
                    }
                }
            }
        }
        #endregion

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false);
        }

        /// <summary>
        /// The clicked button's Tag holds the target item. The current answer is saved before
        /// _index changes, because SaveAnswer stores into the item at that index.
        /// </summary>
        private void SelectQuestion(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null)
                return;

            var item = button.Tag as AnswerItemViewModel;
            if (item == null)
                return;
            AddQuestionToWrongQuestionButton.Visibility = Visibility.Hidden;
            SaveAnswer(_index);
            _index = item.Index;
            LoadAnswerItem(item);
        }

        /// <summary>
        /// Updates the header, sets the current item and shows the loading popup. The
        /// add-to-wrong-questions button only appears in review mode for a Subjective row that
        /// stands for a whole question (SmallQuestionNo 0). The real loading starts when
        /// _delayTimer ticks.
        /// </summary>
        private void LoadAnswerItem(AnswerItemViewModel item)
        {
            SetAnswerBigNo(item.BigQuestionNo);
            _userSetAnswer = true;

            AddQuestionToWrongQuestionButton.Visibility = !_canAnswer && item.QuestionType == QuestionType.Subjective && item.SmallQuestionNo == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
            _userSetAnswer = false;
            _answerQuestionsViewModel.CurrentAnswerViewModel = item;
            _questionId = item.QuestionId;
            ShowLoadStateLayout(LoadState.Loading);
            _delayTimer.Start();
        }

        #region Event OnSubmitQuestionEnd

        public event SubmitQuestionEndEventHandle SubmitQuestionEnd;

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null call.
        /// </summary>
        protected virtual void OnSubmitQuestionEnd(int courseId, int answerCount)
        {
            var handler = SubmitQuestionEnd;
            if (handler != null)
                handler(courseId, answerCount);
        }

        #endregion

        #region OnComplete
        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            var handler = Complete;
            if (handler != null)
                handler();
        }
        #endregion

        #region private -> Load  state ui

        private void ShowQuestionInfoWaiting(bool visible, bool? loading = null)
        {
            LoadingPopup.IsOpen = visible;
        }

        /// <summary>
        /// Loading and Failed both open the popup; Success closes it.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowQuestionInfoWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowQuestionInfoWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowQuestionInfoWaiting(false);
                    break;
            }
        }

        /// <summary>
        /// Retries the step that failed: the notation request while _loadNotationStep is true,
        /// otherwise the question info for the current item.
        /// </summary>
        private void OnTryLoadQuestionInfo()
        {
            ShowLoadStateLayout(LoadState.Loading);
            if (_loadNotationStep)
            {
                PostNewGetNotationScoreInStudentCommand(_courseId, _classId, App.UserConfigInfos().Id, _questionIdList);
            }
            else
            {
                StartGetQuestionInfo(_answerQuestionsViewModel.CurrentAnswerViewModel);
            }
        }
        #endregion

        #region Add error title

        private void AddQuestionToWrongQuestionButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Sends the current question to the student's wrong-question set; the button is only
            // visible in review mode.
            PostNewAddWrongTitleCommand(_classId, _courseId, _answerQuestionsViewModel.CurrentAnswerViewModel.QuestionId, App.UserConfigInfos().Id);
        }

        private void PostNewAddWrongTitleCommand(int classId, int courseId, int questionId, int studentId)
        {
            var cmd =
                new CommandOfAddWrongTitle
                {
                    DeliveryParam = new VeldaRel.Business.Params.AddWrongTitleParams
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
            catch (Exception exc)
            {
                LogHelper.WriteException(exc);
            }
        }

        #endregion

        #region Set write layer
        /// <summary>
        /// In answer mode, with the page loaded, every Listen, Subjective or Survey sub-question is
        /// marked as a writable layer, identified by its no. Nothing is sent when none exist.
        /// </summary>
        private void SetWriteLayer(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;

            if (!_canAnswer)
                return;

            if (dradarelQuestion == null)
            {
                return;
            }
            int count = dradarelQuestion.GetSubQuestionCount();

            var list = new List<int>();
            for (int i = 0; i < count; i++)
            {
                DradarelSubQuestionInfo dradarelSubQuestionInfo = dradarelQuestion.GetSubQuestionInfo(i);

                if (dradarelSubQuestionInfo.type == QuestionType.Listen ||
                    dradarelSubQuestionInfo.type == QuestionType.Subjective ||
                    dradarelSubQuestionInfo.type == QuestionType.Survey)
                {
                    list.Add(dradarelSubQuestionInfo.no);
                }
            }

            if (list.Count > 0)
                HtmlChromiumBrowserFunc.SetStudentLayer(Chromium, list);
        }

        #endregion

        #region Load

        /// <summary>
        /// Cached even when the page is not ready, so Chromium_FrameLoadEnd can render a question
        /// that arrived first.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        /// <summary>
        /// Becomes true only at the end of frame load; until then, every call into the page is
        /// skipped.
        /// </summary>
        private bool _loadedBrowser;

        /// <summary>
        /// Always caches the question. Once the page is ready, correct answers are shown only in
        /// review mode and only if the question allows it. The render JSON is loaded with the
        /// question guid, which SaveAnswer later compares with UserData; the arrows and writable
        /// layers are set, the popup is closed, and the duration timer starts once.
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

            bool showAnswer = dradarelQuestion.IsShowCorrectAnswer() && !_canAnswer;
            HtmlChromiumBrowserFunc.ShowQuestionAnswer(Chromium, showAnswer);

            var json = dradarelQuestion.GetRenderJson();

            HtmlChromiumBrowserFunc.LoadQuestions(Chromium, json, dradarelQuestion.QuestionGuid());

            ShowHtmlTurnLeftRightButton(_index, _loadedBrowser);
            SetWriteLayer(dradarelQuestion, true);
            ShowLoadStateLayout(LoadState.Success);

            if (_canAnswer && !_timerStart)
            {
                _timerStart = true;
                _durationTimer.Start();
            }

            BrowserBarControl.Reset();
        }

        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;

            if (answerPackage == null)
            {
                return;
            }

            var json = answerPackage.Json();
            // _canAnswer tells the page whether the loaded answer can be edited.
            HtmlChromiumBrowserFunc.LoadAnswer(Chromium, json, _canAnswer);
        }

        #endregion

        /// <summary>
        /// Runs its work on the UI thread through Dispatcher.BeginInvoke. It sets the page mode,
        /// replays the cached question and the current package with an explicit true, and only then
        /// sets _loadedBrowser.
        /// </summary>
        private void Chromium_FrameLoadEnd()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_canAnswer)
                    HtmlChromiumBrowserFunc.ShowQuestionStudentAnswerQuestion(Chromium);
                else
                    HtmlChromiumBrowserFunc.ShowQuestionStudentWatchAnswer(Chromium);

                ShowHtmlTurnLeftRightButton(_index, true);

                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_answerQuestionsViewModel.CurrentAnswerViewModel?.AnswerPackage, true);
                BrowserBarControl.SetLoadHtmlEnd(true);
                _loadedBrowser = true;
            }));
        }

        #region 切题

        /// <summary>
        /// Returns the first row of the previous big question, or -1 on the first one. Example: big
        /// numbers [1,1,2,2,3], index 3 (big 2): the backward scan stops at row 1 (big 1), and the
        /// forward scan finds row 0 as the first row with big 1.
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
            if (lastIndex != -1)
            {
                for (int i = 0; i <= lastIndex; i++)
                {
                    if (_answerQuestionsViewModel.Items[lastIndex].BigQuestionNo ==
                        _answerQuestionsViewModel.Items[i].BigQuestionNo)
                    {
                        lastIndex = i;
                        break;
                    }
                }
            }
            return lastIndex;
        }

        /// <summary>
        /// Returns the first row after index whose big number differs, or -1 if there is none.
        /// Example: [1,1,2,2,3] with index 1 gives 2. This is the start of the next group only when
        /// each big number's rows are adjacent.
        /// </summary>
        private int NextBigQuestion(int index)
        {
            int nextIndex = -1;
            var current = _answerQuestionsViewModel.Items[index];
            for (int i = index + 1; i < _answerQuestionsViewModel.Items.Count; i++)
            {
                if (current.BigQuestionNo != _answerQuestionsViewModel.Items[i].BigQuestionNo)
                {
                    nextIndex = i;
                    break;
                }
            }
            return nextIndex;
        }

        private void ShowHtmlTurnLeftRightButton(int index, bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;

            if (_answerQuestionsViewModel.Items == null || !(_answerQuestionsViewModel.Items.Count > 0))
            {
                return;
            }
            // The left arrow is hidden on the first big question and the right arrow on the last,
            // so with only one big question both are hidden.
            bool showLeftButton = _answerQuestionsViewModel.Items[index].BigQuestionNo != _answerQuestionsViewModel.Items.First().BigQuestionNo;
            bool showRightButton = _answerQuestionsViewModel.Items[index].BigQuestionNo != _answerQuestionsViewModel.Items.Last().BigQuestionNo;
            HtmlChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium, showLeftButton, showRightButton);
        }

        private void ClearQuestionContent(bool loadedBrowser)
        {
            if (!loadedBrowser)
                return;
            HtmlChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }
        #endregion

        /// <summary>
        /// In answer mode it pushes any local package and closes the popup. In review mode, when
        /// the item has an AnswerFileUrl, it downloads the package from SubjectiveFileUrl plus that
        /// URL using the item's guid and version, and the result arrives in DownloadCompleted.
        /// </summary>
        private void LoadAnswerPackage()
        {
            var viewModel = this._answerQuestionsViewModel.CurrentAnswerViewModel;
            if (viewModel == null)
            {
                return;
            }
            if (this._canAnswer)
            {
                var package = viewModel.AnswerPackage;
                if (package != null)
                {
                    LoadAnswerPackageByBrowser(viewModel.AnswerPackage, _loadedBrowser);
                }
                ShowLoadStateLayout(LoadState.Success);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(viewModel.AnswerFileUrl))
                {
                    var answerPackageTask = App.DownloadTaskManager().CreateAnswerPackageTask(App.AnswerPackageManager());
                    answerPackageTask.SetDownloadFile(viewModel.AnswerFileGuid, viewModel.AnswerFileVersion, PublicBusiness.RootUrlListModel.SubjectiveFileUrl + viewModel.AnswerFileUrl);
                    var request = new DownloadRequest
                    {
                        Sponsor = this,
                        Task = answerPackageTask
                    };
                    App.DownloadTaskManager().StartTask(request);
                }
            }
        }
    }
}
