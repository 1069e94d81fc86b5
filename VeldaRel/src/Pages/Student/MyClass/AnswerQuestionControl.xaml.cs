/*
 * Runs one test for a student, either to answer it or to review it after it was submitted. Config
 * builds one item view model per question. In review mode it first fetches notation and score data
 * for subjective and investigation questions, then loads the chosen question. Choosing a question
 * starts a delay timer; its tick requests the question info, which starts a question download, and
 * in review mode also downloads the notation or answer package. DownloadCompleted binds the result
 * to the current item. Submitting uploads each answer package in turn, then posts every answer
 * together, while whiteboard, photo, crop, text and shape tools open as overlays in the app's view
 * container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.Pages.Tool;
using VeldaRel.Pages.Whiteboard;
using VeldaRel.Photo;
using VeldaRel.Pages.Student.WrongQuestion;

namespace VeldaRel.Pages.Student.MyClass
{
    /// <summary>
    ///     测验回答
    /// </summary>
    public partial class AnswerQuestionControl : IDownloadTaskSponsor, IInClassStudentSponsor
    {
        /// <summary>
        /// Holds the item list, the current item and the CanAnswer flag. The Loaded handler binds
        /// it as DataContext; Config and DoGoBack reset it.
        /// </summary>
        private readonly AnswerQuestionsViewModel _answerQuestionsViewModel = new AnswerQuestionsViewModel();
        /// <summary>
        /// Holds back loading of a chosen question. The tick reads CurrentAnswerViewModel when it
        /// fires, so it loads whichever item is current at that moment, not the one current when
        /// the timer started.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// Answering clock with a 1000 ms interval. Each tick adds one to _duration, which is then
        /// shown through SecondToMinuteString.
        /// </summary>
        private readonly DelayTimer _durationTimer = new DelayTimer(1000);
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree; this flag keeps
        /// the bindings and timer subscriptions from being attached twice.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Seconds counted while answering. Sent as Duration with the final submission.
        /// </summary>
        private int _duration;
        /// <summary>
        /// Question to load once the notation step finishes. Every selection also updates it.
        /// </summary>
        private int _questionId;
        /// <summary>
        /// True while the review-mode notation request is the step to retry. OnTryLoadQuestionInfo
        /// uses it to choose which request to send again.
        /// </summary>
        private bool _loadNotaionStep = true;
        /// <summary>
        /// Question ids of the Investigation and Subjective items, collected only in review mode.
        /// </summary>
        private IList<int> _questionIdList;
        private int _classId;
        private int _courseId;
        /// <summary>
        /// Snapshot of all answers being submitted. UploadAnswerPackage walks it with _index, one
        /// package upload at a time.
        /// </summary>
        private List<StudentQuestionModel> _questionList;
        private int _index;
        /// <summary>
        /// Set while the upload and submit chain runs, so a second press of Submit is refused with
        /// a toast.
        /// </summary>
        private bool _putAnswering;
        /// <summary>
        /// While true, AnswerListBox_OnSelectionChanged ignores events. This stops saved answers
        /// restored by code, or selection mode changes, from being written back as new user
        /// answers.
        /// </summary>
        private bool _userSetAnswer;
        /// <summary>
        /// Makes ShowPhotoViewer and HidePhotoViewer idempotent, so PhotoFinish is subscribed at
        /// most once.
        /// </summary>
        private bool _showPhoto;
        /// <summary>
        /// Chooses where a finished photo goes: true sends it to the whiteboard, false makes it the
        /// current item's image answer.
        /// </summary>
        private bool _isWhiteboardPhoto;
        /// <summary>
        /// The overlay fields are created on demand by their Show methods and set back to null by
        /// their Hide methods.
        /// </summary>
        private PictureCutter _pictureCutter;
        private TextInserterControl _textInserterControl;
        private ShapeSelectControl _shapeSelectControl;

        public AnswerQuestionControl()
        {
            InitializeComponent();
        }

        #region Implement IInClassStudentSponsor

        /// <summary>
        /// A change in class state closes every overlay, discards any open whiteboard answer
        /// through Complete(false), and leaves the page without submitting.
        /// </summary>
        public int InClassStateChanged(DradarelInClassState state)
        {
            AnswerMaker.Visibility = Visibility.Collapsed;
            HideTextInserterControl();
            HideShapeSelectControl();
            HidePictureCutter();
            HidePhotoViewer();
            AnswerMaker.Complete(false);

            DoGoBack();
            return 0;
        }

        #endregion

        private void AnswerQuestionControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            if(_loaded)
            {
                return;
            }

            _loaded = true;

            // The question list shows five entries per page.
            QuestionListBox.SetPageSize(5);
            QuestionListBox.DataContext = _answerQuestionsViewModel;
            MenuGrid.DataContext = _answerQuestionsViewModel;
            // These grids bind to the current item object as it is right now; when
            // CurrentAnswerViewModel is later replaced, DownloadCompleted sets these DataContexts
            // again.
            QuestionContent.DataContext = _answerQuestionsViewModel.CurrentAnswerViewModel;
            TestDetailGrid.DataContext = _answerQuestionsViewModel.CurrentAnswerViewModel;
            _delayTimer.TimerTick += _delayTimer_TimerTick;
            _durationTimer.TimerTick += _durationTimer_TimerTick;

            // The whiteboard answer maker is registered as an in-class sponsor as well, so it also
            // receives class state changes.
            App.InClassStudent().AddSponsor(AnswerMaker);
        }

        /// <summary>
        /// Hiding on unload removes the photo viewer from the view container and drops its
        /// PhotoFinish subscription to this control.
        /// </summary>
        private void AnswerQuestionControl_OnUnloaded(object sender, RoutedEventArgs e)
        {
            HidePhotoViewer();
        }

        #region Duration

        bool _durationTimer_TimerTick()
        {
            // Example: after 75 ticks _duration is 75, and SecondToMinuteString(75) sets the
            // label.
            _duration++;
            SetDurationText(_duration);
            return false;
        }

        private void SetDurationText(int duration)
        {
            var dur = TimeConverter.SecondToMinuteString(duration);
            DurationTextBlock.Text = dur;
        }

        #endregion

        #region HandleDownloadResult

        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// Handles downloads started by StartGetQuestionNotationScoreInfo and
        /// GetQuestionInfo_NotifyResult. Each branch looks up its result by a guid of the current
        /// item, so a result is applied to whichever item is current when the download finishes.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            var type = task.TaskType();
            switch(type)
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeMarkingPackage:
                {
                    if(!suc)
                    {
                        // A failed notation download only shows a toast; the layout state is not
                        // changed here.
                        ToastMessage("批注包下载失败。\r\n" + errorDescription);
                        return;
                    }

                    // The package is read back from the shared marking package manager by guid,
                    // not from the task. If the lookup finds nothing, the branch quietly does
                    // nothing.
                    var markingPackage = App.MarkingPackageManager().Find(_answerQuestionsViewModel.CurrentAnswerViewModel.NotationFileGuid);
                    if(markingPackage == null)
                    {
                        return;
                    }

                    _answerQuestionsViewModel.CurrentAnswerViewModel.SetNotationPackage(markingPackage);
                }
                    break;

                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                {
                    if(!suc)
                    {
                        ToastMessage("答题包下载失败。\r\n" + errorDescription);
                        return;
                    }

                    var answer = App.AnswerPackageManager().Find(_answerQuestionsViewModel.CurrentAnswerViewModel.AnswerFileGuid);
                    if(answer == null)
                    {
                        return;
                    }

                    _answerQuestionsViewModel.CurrentAnswerViewModel.SetAnswerPackage(answer);
                }
                    break;

                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                {
                    if(!suc)
                    {
                        Toaster.Toast(this, "测验题下载失败。\r\n" + errorDescription);
                        return;
                    }

                    // Wraps the task's native pointer as a question download task to reach the
                    // question manager it filled.
                    var d = new DradarelQuestionDownloadTask(task.Ptr());

                    var qm = d.QuestionManager();
                    if(qm == null)
                        return;
                    var question = qm.Find(_answerQuestionsViewModel.CurrentAnswerViewModel.Guid);
                    if(question == null)
                        return;

                    // Scroll to the top so the newly loaded question is shown from its start.
                    QuestionContent.ContentScrollViewer.ScrollToTop();
                    _answerQuestionsViewModel.CurrentAnswerViewModel.SetQuestionInfo(question);
                    _answerQuestionsViewModel.CurrentAnswerViewModel = _answerQuestionsViewModel.CurrentAnswerViewModel;
                    // Restoring saved options below changes AnswerListBox selection; the flag
                    // keeps those changes from counting as new answers.
                    _userSetAnswer = true;
                    TestDetailGrid.DataContext = _answerQuestionsViewModel.CurrentAnswerViewModel;
                    QuestionContent.DataContext = _answerQuestionsViewModel.CurrentAnswerViewModel;
                    QuestionAnswerGrid.DataContext = _answerQuestionsViewModel.CurrentAnswerViewModel;
                    var options = _answerQuestionsViewModel.CurrentAnswerViewModel.GetAnsweredOptions();
                    // Single mode restores only the first saved option. Multiple mode adds every
                    // saved option to the selection.
                    if(AnswerListBox.SelectionMode == SelectionMode.Single)
                    {
                        foreach(var option in options)
                        {
                            AnswerListBox.SelectedItem = option;
                            break;
                        }
                    }
                    else
                    {
                        foreach(var option in options)
                        {
                            AnswerListBox.SelectedItems.Add(option);
                        }
                    }
                    _userSetAnswer = false;

                    // Only a successful question download switches the layout from the waiting
                    // view to the question details.
                    ShowLoadStateLayout(LoadState.Success);
                }
                    break;
            }
        }

        #endregion

        #region DelayGetQuestionInfoCommandTimer

        bool _delayTimer_TimerTick()
        {
            StartGetQuestionNotationScoreInfo(_answerQuestionsViewModel.CurrentAnswerViewModel);
            return true;
        }

        #endregion

        /// <summary>
        /// Resets the page and builds one item per entry in list. index must be a valid position in
        /// list, because Items[index] is read directly. canAnswer false puts the page in review
        /// mode: no timer, no Submit button, the correct answer grid shown and the option list
        /// disabled.
        /// </summary>
        public void Config(int classId, int courseId, IList<TestAnswerInfos> list, int index, bool canAnswer)
        {
            _duration = 0;
            if(canAnswer)
            {
                SetDurationText(_duration);
                DurationTextBlock.Visibility = Visibility.Visible;
                // The clock runs only in answer mode; DoGoBack and OnSubmit stop it.
                _durationTimer.Start();
            }
            else
            {
                DurationTextBlock.Visibility = Visibility.Collapsed;
            }

            AnswerMaker.Visibility = Visibility.Collapsed;
            _answerQuestionsViewModel.Reset();
            _answerQuestionsViewModel.CurrentAnswerViewModel.Reset();
            CancelButton.Content = canAnswer ? "取消" : "返回";
            SubmitButton.Visibility = canAnswer ? Visibility.Visible : Visibility.Collapsed;
            QuestionCorrectAnswerGrid.Visibility = canAnswer ? Visibility.Collapsed : Visibility.Visible;
            ((App) Application.Current).DoResetScrollViewerPos();
            ShowLoadStateLayout(LoadState.Success);

            _classId = classId;
            _courseId = courseId;
            _answerQuestionsViewModel.CanAnswer = canAnswer;
            AnswerListBox.IsEnabled = canAnswer;
            // With no questions the page stays open with an empty item list and only shows a
            // toast.
            if(list == null || list.Count == 0)
            {
                ToastMessage("暂无测验题.");
                return;
            }

            for(int i = 0; i < list.Count; i++)
            {
                var answer = list[i];
                var item = new AnswerItemViewModel
                           {
                               Index = i,
                               Answer = answer.Answer,
                               AnswerId = answer.AnswerId,
                               QuestionId = answer.QuestionId,
                               QuestionType = answer.QuestionType,
                               Guid = answer.Guid
                           };
                // An item counts as submitted if it has a nonzero answer or an answer picture, or
                // if the page is in review mode. Example: Answer 0 with an empty AnswerPic in
                // answer mode leaves NotSubmitted as the item sets it.
                if(answer.Answer != 0 || !string.IsNullOrWhiteSpace(answer.AnswerPic) || !canAnswer)
                {
                    item.NotSubmitted = false;
                }

                _answerQuestionsViewModel.Items.Add(item);
            }

            _answerQuestionsViewModel.CurrentAnswerViewModel = _answerQuestionsViewModel.Items[index];
            {
                var questionId = _answerQuestionsViewModel.Items[index].QuestionId;
                _questionId = questionId;
                if (!canAnswer)
                {
                    // In review mode, subjective and investigation items need notation and answer
                    // file details first. If any exist, loading the question waits for
                    // GetNotationScoreInTeacher_NotifyResult, which loads _questionId.
                    _questionIdList = _answerQuestionsViewModel.Items.Where(t => t.QuestionType == QuestionType.Investigation || t.QuestionType == QuestionType.Subjective).Select(
                        t => t.QuestionId).ToList();
                    if(_questionIdList.Count > 0)
                    {
                        _loadNotaionStep = true;
                        ShowLoadStateLayout(LoadState.Loading);
                        PostNewGetNotationScoreInStudentCommand(_courseId, _classId, App.UserConfigInfos().Id, _questionIdList);
                        return;
                    }
                }

                // With no notation step needed, the question loads at once and retries go straight
                // to question loading.
                _loadNotaionStep = false;
                LoadQuestion(questionId);
            }
        }

        /// <summary>
        /// Finds the first item with the given question id, scrolls the list to it and selects it.
        /// An unknown id does nothing; any exception is logged and not rethrown.
        /// </summary>
        private void LoadQuestion(int questionId)
        {
            try
            {
                int index = -1;
                for(int i = 0; i < _answerQuestionsViewModel.Items.Count; i++)
                {
                    if(_answerQuestionsViewModel.Items[i].QuestionId == questionId)
                    {
                        index = i;
                        break;
                    }
                }

                if(index < 0)
                {
                    return;
                }

                QuestionListBox.ScrollToView(index);
                SelectedQuestionItem(_answerQuestionsViewModel.Items[index]);
            }
            catch(Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Answer mode only needs the question itself. Review mode also downloads the teacher's
        /// notation package if there is one, otherwise the student's answer package, and in both
        /// modes then asks for the question info. Both downloads report back to DownloadCompleted.
        /// </summary>
        private void StartGetQuestionNotationScoreInfo(AnswerItemViewModel item)
        {
            if(_answerQuestionsViewModel.CanAnswer)
            {
                PostNewGetQuestionInfoCommand(item.QuestionId);
                return;
            }

            if(!string.IsNullOrEmpty(item.NotationFileUrl))
            {
                var task = App.DownloadTaskManager().CreateMarkingPackageTask();
                // The download URL is the configured notation root joined directly to the item's
                // relative URL, with no separator added.
                task.SetDownloadFile(item.NotationFileGuid, item.NotationFileVersion, PublicBusiness.RootUrlListModel.NotationFileUrl + item.NotationFileUrl);
                var req = new DownloadRequest
                          {
                              Sponsor = this,
                              Task = task
                          };
                App.DownloadTaskManager().StartTask(req);
            }
            else if(!string.IsNullOrEmpty(item.AnswerFileUrl))
            {
                var task = App.DownloadTaskManager().CreateAnswerPackageTask(App.AnswerPackageManager());
                // Answer packages use the subjective file root, so the item's AnswerFileUrl must
                // be relative to that root.
                task.SetDownloadFile(item.AnswerFileGuid, item.AnswerFileVersion, PublicBusiness.RootUrlListModel.SubjectiveFileUrl + item.AnswerFileUrl);
                var req = new DownloadRequest
                          {
                              Sponsor = this,
                              Task = task
                          };
                App.DownloadTaskManager().StartTask(req);
            }

            // load question info
            PostNewGetQuestionInfoCommand(item.QuestionId);
        }

        /// <summary>
        /// Posts an asynchronous request; GetQuestionInfo_NotifyResult receives the details and
        /// starts the question file download.
        /// </summary>
        private void PostNewGetQuestionInfoCommand(int qusetionId)
        {
            var cmd = new CommandOfGetQuestionInfo();
            cmd.UriParam = qusetionId;
            cmd.NotifyResult += GetQuestionInfo_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// On failure the page shows the failed layout and the error message. On success it queues
        /// a download of the question file into the cached course's question library, with stage,
        /// grade and subject names resolved from their ids.
        /// </summary>
        private void GetQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                if(cmd.LoadResult == CommandLoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }

                var question = (QuestionDetailModel) cmd.Model;
                var qm = App.CacheDradarelCourseManager().QuestionLibrary();
                if(qm == null)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }

                var task = App.DownloadTaskManager().CreateQuestionTask(qm);
                // Version and InfoVersion are cast to int for the download task; the URL is the
                // question file root plus the file name.
                task.SetInfo(question.Guid, (int) question.Version, PublicBusiness.RootUrlListModel.QuestionFileUrl + question.FileName, question.Name, (int) question.InfoVersion, question.SchoolStageId, question.GradeId,
                             question.SubjectId, PublicBusiness.GetStageName(question.SchoolStageId), PublicBusiness.GetGradeName(question.GradeId), PublicBusiness.GetSubjectName(question.SubjectId));
                var req = new DownloadRequest
                          {
                              Sponsor = this,
                              Task = task
                          };
                App.DownloadTaskManager().StartTask(req);
            }
            catch(Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Course, class and student ids go in the URI parameters; the list of question ids travels
        /// as the delivery parameter.
        /// </summary>
        private void PostNewGetNotationScoreInStudentCommand(int courseId, int classId, int studentId, IList<int> questionIdList)
        {
            var cmd = new CommandOfGetNotationScoreInStudent();
            cmd.UriParam = new GetNotationInStudentParams
                           {
                               CourseId = courseId,
                               ClassId = classId,
                               StudentId = studentId
                           };
            cmd.DeliveryParam = questionIdList;
            cmd.NotifyResult += GetNotationScoreInTeacher_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// Copies the returned file details onto every item with a matching QuestionId. Notation
        /// fields come only from the first score entry, and only when at least one score exists,
        /// while answer file fields are always copied. The pending question is then loaded.
        /// </summary>
        private void GetNotationScoreInTeacher_NotifyResult(Command cmd)
        {
            try
            {
                if(cmd.LoadResult == CommandLoadResult.Failed)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                    ToastMessage("获取批注打分信息失败.");
                    return;
                }

                var list = (IList<NotationModel>) cmd.Model;
                foreach(var notation in list)
                {
                    foreach(var answerItemViewModel in _answerQuestionsViewModel.Items)
                    {
                        if(answerItemViewModel.QuestionId == notation.QuestionId)
                        {
                            var scores = notation.NotationScoreList;
                            if(scores != null && scores.Count > 0)
                            {
                                var score = scores[0];
                                answerItemViewModel.NotationFileGuid = score.NotationGuid;
                                answerItemViewModel.NotationFileUrl = score.NotationUrl;
                                answerItemViewModel.NotationFileVersion = (int) score.NotationVersion;
                            }

                            answerItemViewModel.AnswerFileGuid = notation.SubjectiveGuid;
                            answerItemViewModel.AnswerFileUrl = notation.AnswerFile;
                            answerItemViewModel.AnswerFileVersion = (int) notation.SubjectiveVersion;
                        }
                    }
                }

                // Loads the question chosen in Config, now that the items carry their notation and
                // answer file details.
                LoadQuestion(_questionId);
            }
            catch(Exception e)
            {
                LogHelper.WriteException(e);
            }
        }

        /// <summary>
        /// Cancel discards any open whiteboard answer before leaving.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            AnswerMaker.Complete(false);
            DoGoBack();
        }

        /// <summary>
        /// Shared exit path for cancel, review-mode submit, successful submission and class state
        /// changes. It stops the clock, hides the control, clears both view models and then raises
        /// GoBack.
        /// </summary>
        private void DoGoBack()
        {
            _durationTimer.Stop();
            ((App) Application.Current).DoResetScrollViewerPos();
            Visibility = Visibility.Collapsed;
            _answerQuestionsViewModel.Reset();
            _answerQuestionsViewModel.CurrentAnswerViewModel.Reset();
            OnGoBack();
        }

        /// <summary>
        /// Submit flow: refuse while an upload is in progress, leave at once in review mode, save
        /// an open whiteboard answer after the user confirms, ask for final confirmation, then
        /// start the upload chain.
        /// </summary>
        private void OnSubmit(object sender, RoutedEventArgs e)
        {
            if(_putAnswering)
            {
                ToastMessage("答案已经正在提交中，请等候...");
                return;
            }

            if(!_answerQuestionsViewModel.CanAnswer)
            {
                DoGoBack();
                return;
            }

            if(AnswerMaker.Visibility == Visibility.Visible)
            {
                string warningText = "您正在使用白板答题，是否保存并提交？";
                var suc = UserMessageBox.Show(Application.Current.MainWindow, warningText, "提示");
                if(!suc)
                {
                    return;
                }

                // Complete(true) is called here before the answers are collected; the cancel paths
                // call it with false.
                AnswerMaker.Complete(true);
            }

            // Any text about unanswered items is placed in front of the standard confirmation
            // prompt.
            var canNotSubmittedText = _answerQuestionsViewModel.DonotAnswerCanBeSubmittedItemsString();
            if(string.IsNullOrWhiteSpace(canNotSubmittedText))
            {
                canNotSubmittedText = "提交答题后将无法再次修改。\n确定要提交吗？";
            }
            else
            {
                canNotSubmittedText += "提交答题后将无法再次修改。\n确定要提交吗？";
            }

            bool yes = UserMessageBox.Show(Application.Current.MainWindow, canNotSubmittedText, "提示");
            if(!yes)
            {
                return;
            }

            // The clock stops once the user confirms, so Duration does not include the time spent
            // uploading.
            _durationTimer.Stop();

            try
            {
                // If there is nothing to submit, the page just closes without posting anything.
                var submitItems = _answerQuestionsViewModel.GetSubmitItems();
                if(submitItems == null || submitItems.Count == 0)
                {
                    DoGoBack();
                    return;
                }

                var items = _answerQuestionsViewModel.Items;

                // The upload list is built from all items, not only from submitItems, and each
                // Answer is narrowed to short.
                var questionList = items.Select(t => new StudentQuestionModel
                                                     {
                                                         QuestionId = t.QuestionId,
                                                         Answer = (short) t.Answer,
                                                         AnswerPackage = t.AnswerPackage
                                                     }).ToList();
                _questionList = questionList;
                _index = 0;
                UploadAnswerPackage();
            }
            catch(Exception error)
            {
                string msg = ExceptionHandler.GetErrorMessage(error);
                ToastMessage("提交答题失败。\r\n" + msg);
            }
        }

        /// <summary>
        /// One step of the upload chain. Starting at _index, it skips items with no answer package
        /// and uploads the first package it finds, then returns. UploadAnswerPackage_NotifyResult
        /// advances _index and calls this again. Once past the end, all answers are posted
        /// together. Example with three items and packages on 0 and 2: upload 0, then upload 2,
        /// then post all three.
        /// </summary>
        private void UploadAnswerPackage()
        {
            // The whole control is disabled and a waiting overlay shown for as long as the chain
            // runs.
            IsEnabled = false;
            PutAnswerLoadingWaiting.Visibility = Visibility.Visible;
            if(_questionList == null)
            {
                PutAnswerLoadingWaiting.Visibility = Visibility.Collapsed;
                IsEnabled = true;
                return;
            }

            _putAnswering = true;
            StudentQuestionModel item;
            while(_index < _questionList.Count)
            {
                item = _questionList[_index];
                if(item.AnswerPackage != null)
                {
                    // The package is zipped, and the resulting file path is what the upload
                    // command sends.
                    PostUploadAnswerPackageCommand(item.AnswerPackage.ZipFile());
                    return;
                }

                _index++;
            }

            var list = _questionList.Select(t => new StudentAnswerModel
                                                 {
                                                     QuestionId = t.QuestionId,
                                                     Answer = t.Answer,
                                                     AnswerPic = t.AnswerPic,
                                                     SubjectiveGuid = t.AnswerPackage == null ? string.Empty : t.AnswerPackage.Guid()
                                                 }).ToList();
            PostPutInSutdentAnswerCommand(_classId, _courseId, _duration, list);
        }

        private void PostUploadAnswerPackageCommand(string path)
        {
            var cmd = new CommandOfUploadAnswerpackage();
            cmd.DeliveryParam = path;
            cmd.NotifyResult += UploadAnswerPackage_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// On failure the control is enabled again and the flag cleared. A new Submit rebuilds the
        /// list and restarts at index 0.
        /// </summary>
        private void UploadAnswerPackage_NotifyResult(Command cmd)
        {
            if(cmd.LoadResult == CommandLoadResult.Failed)
            {
                IsEnabled = true;
                _putAnswering = false;
                PutAnswerLoadingWaiting.Visibility = Visibility.Collapsed;
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var model = (UploadCourseModel) cmd.Model;
            // The uploaded file's URL becomes the AnswerPic of the item just uploaded, and is
            // later sent with the answers.
            _questionList[_index].AnswerPic = model.SourceFileUrl;
            _index++;
            UploadAnswerPackage();
        }

        private void PostPutInSutdentAnswerCommand(int classId, int courseId, int duration, List<StudentAnswerModel> param)
        {
            var cmd = new CommandOfPutInSutdentAnswer();
            cmd.UriParam = new PutInSutdentQuestionParam
                                  {
                                      ClassId = classId,
                                      CourseId = courseId,
                                      Duration = duration,
                                      StudentId = App.UserConfigInfos().Id
                                  };
            cmd.DeliveryParam = param;
            cmd.NotifyResult += PostPutInSutdentAnswer_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        /// <summary>
        /// Ends the chain either way. On success each returned SubjectiveVersion is written to the
        /// local package of the matching question, SubmitQuestion is raised with the number of
        /// answers returned, and the page closes.
        /// </summary>
        private void PostPutInSutdentAnswer_NotifyResult(Command cmd)
        {
            IsEnabled = true;
            _putAnswering = false;
            PutAnswerLoadingWaiting.Visibility = Visibility.Collapsed;
            if(cmd.LoadResult == CommandLoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var answers = cmd.Model as IList<StudentAnswersBackModel>;
            foreach(var answerid in answers)
            {
                foreach(var question in _questionList)
                {
                    if (answerid.QuestionId == question.QuestionId)
                    {
                        if (question.AnswerPackage != null)
                        {
                            question.AnswerPackage.SetVersion((int)answerid.SubjectiveVersion);
                        }
                    }

                }
            }
            _putAnswering = false;
            OnSubmitQuestion(_courseId,answers.Count);
            DoGoBack();
        }

        /// <summary>
        /// Posts the question list itself as the submission; its handler reports the number of
        /// questions it sent.
        /// </summary>
        private void PostPutInSutdentQuestionCommand(int classId, int courseId, IList<StudentQuestionModel> questionlist, int duration)
        {
            var cmd = new CommandOfPutInSutdentQuestion();
            cmd.UriParam = new PutInSutdentQuestionParam
                           {
                               ClassId = classId,
                               CourseId = courseId,
                               Duration = duration,
                               StudentId = App.UserConfigInfos().Id
                           };
            cmd.DeliveryParam = questionlist;
            cmd.NotifyResult += PutInSutdentQuestion_NotifyResult;
            App.CommandManager().Add(cmd);
        }

        private void PutInSutdentQuestion_NotifyResult(Command cmd)
        {
            if(cmd.LoadResult == CommandLoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // The count comes from the list this page sent, read back from DeliveryParam, not from
            // the server's reply.
            var list = (IList<StudentQuestionModel>) cmd.DeliveryParam;
            OnSubmitQuestion(_courseId, list.Count);
            DoGoBack();
        }

        void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }

        /// <summary>
        /// Forwards a picture for full-screen viewing only when the viewer's source is a
        /// BitmapImage; other sources are ignored.
        /// </summary>
        private void PictureViewer_OnPreview(object sender, RoutedEventArgs e)
        {
            var vi = sender as PictureLooker.PictureViewer;
            if(vi == null)
            {
                return;
            }

            var bitmap = vi.ImageSource as BitmapImage;
            if(bitmap == null)
            {
                return;
            }

            OnLookPicture(bitmap);
        }

        /// <summary>
        ///     查看图片时，图片将全屏显示
        /// </summary>
        public event LookPictureEventHandle LookPicture;

        protected virtual void OnLookPicture(BitmapImage image)
        {
            // Copying the event to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handle = LookPicture;
            if(handle != null)
            {
                handle(image);
            }
        }

        /// <summary>
        /// Each question button carries its item in Tag; a click on anything else is ignored.
        /// </summary>
        private void SelectQuestion(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if(btn == null)
            {
                return;
            }

            var item = btn.Tag as AnswerItemViewModel;
            if(item == null)
            {
                return;
            }

            SelectedQuestionItem(item);
        }

        public void SelectedQuestionItem(AnswerItemViewModel item)
        {
            LoadAnswerItem(item);
        }

        /// <summary>
        /// Switches the page to another question. It hides an open whiteboard without completing
        /// it, sets single or multiple selection for choice and vote types, marks the new item as
        /// current and shows the waiting layout. The actual fetch happens later on the delay
        /// timer's tick.
        /// </summary>
        private void LoadAnswerItem(AnswerItemViewModel item)
        {
            if(AnswerMaker.Visibility == Visibility.Visible)
            {
                AnswerMaker.Visibility = Visibility.Collapsed;
            }

            _userSetAnswer = true;
            // Types other than these four keep whatever selection mode the previous question left.
            if(item.QuestionType == QuestionType.MultipleChoice || item.QuestionType == QuestionType.MultipleVote)
            {
                AnswerListBox.SelectionMode = SelectionMode.Multiple;
            }
            else if(item.QuestionType == QuestionType.SingleChoice || item.QuestionType == QuestionType.SingleVote)
            {
                AnswerListBox.SelectionMode = SelectionMode.Single;
            }

            _userSetAnswer = false;

            if(_answerQuestionsViewModel.CurrentAnswerViewModel != null)
            {
                // Only one item is marked Selected at a time; the previous one is cleared first.
                _answerQuestionsViewModel.CurrentAnswerViewModel.Selected = false;
            }

            _answerQuestionsViewModel.CurrentAnswerViewModel = item;
            _answerQuestionsViewModel.CurrentAnswerViewModel.Selected = true;
            _questionId = item.QuestionId;
            ShowLoadStateLayout(LoadState.Loading);

            _delayTimer.Start();
        }

        /// <summary>
        ///     回答题目时
        /// </summary>
        public event SubmitQuestionEventHandle SubmitQuestion;

        protected virtual void OnSubmitQuestion(int courseId, int answerCount)
        {
            var handle = SubmitQuestion;
            if(handle != null)
            {
                handle(courseId,answerCount);
            }
        }

        /// <summary>
        ///     点击取消回手或者回答提交后
        /// </summary>
        public event GoBackEventHandle GoBack;

        protected virtual void OnGoBack()
        {
            var handle = GoBack;
            if(handle != null)
            {
                handle();
            }
        }

        private void ShowQuestionDetailGrid(bool visible)
        {
            QuestionInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// loading sets the waiting control's state: true for loading, false for failed. Leaving it
        /// null keeps the current state, as the Success case does.
        /// </summary>
        private void ShowQuestionInfoWaiting(bool visible, bool? loading = null)
        {
            if(loading.HasValue)
            {
                QuestionInfoLoadWaiting.SetLayoutState(loading.Value);
            }

            QuestionInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            switch(state)
            {
                case LoadState.Loading:
                {
                    ShowQuestionDetailGrid(false);
                    ShowQuestionInfoWaiting(true, true);
                }
                    break;

                case LoadState.Failed:
                {
                    ShowQuestionDetailGrid(false);
                    ShowQuestionInfoWaiting(true, false);
                }
                    break;

                case LoadState.Success:
                {
                    ShowQuestionDetailGrid(true);
                    ShowQuestionInfoWaiting(false);
                }
                    break;
            }
        }

        /// <summary>
        /// Repeats the step that failed: the notation request while that step is pending, otherwise
        /// the question load for the current item.
        /// </summary>
        private void OnTryLoadQuestionInfo()
        {
            ShowLoadStateLayout(LoadState.Loading);
            if(_loadNotaionStep)
            {
                PostNewGetNotationScoreInStudentCommand(_courseId, _classId, App.UserConfigInfos().Id, _questionIdList);
            }
            else
            {
                StartGetQuestionNotationScoreInfo(_answerQuestionsViewModel.CurrentAnswerViewModel);
            }
        }

        #region PhotoAnswer

        /// <summary>
        /// Taking a photo answer discards any open whiteboard answer, and the photo becomes the
        /// item's image answer.
        /// </summary>
        private void OnPhotoAnswer(object sender, RoutedEventArgs e)
        {
            _isWhiteboardPhoto = false;
            AnswerMaker.Complete(false);
            StartPhoto();
        }

        void StartPhoto()
        {
            // If the camera cannot be initialised, a message box is shown and no viewer opens.
            if(App.PhotoViewer().Init())
            {
                ShowPhotoViewer();
            }
            else
            {
                UserMessageBox.Show(Application.Current.MainWindow, "未找到拍照设备！请确保您的设备能够正常工作。", "");
            }
        }

        void ShowPhotoViewer()
        {
            if(_showPhoto)
            {
                return;
            }

            _showPhoto = true;
            // The viewer joins the in-class sponsors and the view container. _showPhoto keeps
            // repeated calls from subscribing PhotoFinish again.
            App.InClassStudent().AddSponsor(App.PhotoViewer());
            App.PhotoViewer().PhotoFinish += PhotoViewer_PhotoFinish;
            App.ViewContainer().Add(App.PhotoViewer());
        }

        void HidePhotoViewer()
        {
            if(!_showPhoto)
            {
                return;
            }

            _showPhoto = false;
            App.PhotoViewer().PhotoFinish -= PhotoViewer_PhotoFinish;
            App.ViewContainer().Remove(App.PhotoViewer());
        }

        /// <summary>
        /// A whiteboard photo is passed back whatever its outcome, so the whiteboard can handle a
        /// cancel. Otherwise only a successful, non-null image is stored on the current item. In
        /// both cases the viewer is closed.
        /// </summary>
        void PhotoViewer_PhotoFinish(bool ok, BitmapImage image)
        {
            if(_isWhiteboardPhoto)
            {
                AnswerMaker.whiteboardControl.HandlePhotoResult(ok, image);
            }
            else if(ok && image != null)
            {
                _answerQuestionsViewModel.CurrentAnswerViewModel.SetImageAnswer(image, null);
            }

            HidePhotoViewer();
        }

        #endregion

        #region WhiteboardAnswer

        /// <summary>
        /// Opens the whiteboard on the current item's answer directory. If Config fails, a toast is
        /// shown and the whiteboard stays hidden; a second click while it is open does nothing.
        /// </summary>
        private void OnWhiteboardAnswer(object sender, RoutedEventArgs e)
        {
            if(AnswerMaker.Visibility == Visibility.Visible)
            {
                return;
            }

            var configSuc = AnswerMaker.Config(_answerQuestionsViewModel.CurrentAnswerViewModel.AnswerDirectory, null);
            if(!configSuc)
            {
                ToastMessage("答题包为null");
                return;
            }

            AnswerMaker.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// A whiteboard result is stored on the current item only when the whiteboard reports
        /// success.
        /// </summary>
        private void AnswerMaker_OnWhiteboardAnswer(bool suc, DradarelWhiteboardDirectory dir)
        {
            if(!suc)
            {
                return;
            }

            _answerQuestionsViewModel.CurrentAnswerViewModel.SetWhiteboardAnswer(dir, null);
        }

        /// <summary>
        /// The cutter is created if needed and given the picture; its result goes back to the
        /// whiteboard in PictureCutter_OnCropResult.
        /// </summary>
        private void AnswerMaker_OnCropRequest(BitmapImage bitmap)
        {
            ShowPictureCutter();
            _pictureCutter.SetPicture(bitmap);
        }

        private void AnswerMaker_OnPhotoRequest()
        {
            _isWhiteboardPhoto = true;
            StartPhoto();
        }

        private void AnswerMaker_OnTextInsertRequest(DradarelTextShape shape, bool first)
        {
            ShowTextInserterControl();
            _textInserterControl.Config(shape, first, WhiteboardMode.Answer);
        }

        private void AnswerMaker_OnNotifyShapeSelectVisible(WhiteboardInfo info)
        {
            ShowShapeSelectControl();
            _shapeSelectControl.Show(info, WhiteboardMode.Answer);
        }

        #endregion

        #region PictureCutter

        /// <summary>
        /// Created only when absent, so a second request reuses the cutter already shown instead of
        /// adding another one.
        /// </summary>
        void ShowPictureCutter()
        {
            if(_pictureCutter == null)
            {
                _pictureCutter = new PictureCutter();
                _pictureCutter.CropResult += PictureCutter_OnCropResult;
                App.ViewContainer().Add(_pictureCutter);
            }
        }

        void PictureCutter_OnCropResult(bool success, BitmapImage image)
        {
            AnswerMaker.whiteboardControl.HandleCropResult(success, image);
            HidePictureCutter();
        }

        /// <summary>
        /// Removes the overlay, unsubscribes and nulls the field, so the next request builds a
        /// fresh instance.
        /// </summary>
        void HidePictureCutter()
        {
            if(_pictureCutter != null)
            {
                App.ViewContainer().Remove(_pictureCutter);
                _pictureCutter.CropResult -= PictureCutter_OnCropResult;
                _pictureCutter = null;
            }
        }

        #endregion

        #region TextInsert

        void ShowTextInserterControl()
        {
            if(_textInserterControl == null)
            {
                _textInserterControl = new TextInserterControl();
                _textInserterControl.TextInsert += TextInserterControl_OnTextInsert;
                App.ViewContainer().Add(_textInserterControl);
            }
        }

        /// <summary>
        /// Whatever the outcome, including cancel, the result goes back to the whiteboard and the
        /// inserter closes.
        /// </summary>
        void TextInserterControl_OnTextInsert(DradarelTextShape shape, BitmapImage image, bool first, bool cancel)
        {
            AnswerMaker.whiteboardControl.HandleInsertText(shape, image, first, cancel);
            HideTextInserterControl();
        }

        void HideTextInserterControl()
        {
            if(_textInserterControl != null)
            {
                App.ViewContainer().Remove(_textInserterControl);
                _textInserterControl.TextInsert -= TextInserterControl_OnTextInsert;
                _textInserterControl = null;
            }
        }

        #endregion

        #region ShapeSelect

        void ShowShapeSelectControl()
        {
            if(_shapeSelectControl == null)
            {
                _shapeSelectControl = new ShapeSelectControl();
                _shapeSelectControl.InsertShape += ShapeSelectControl_OnInsertShape;
                App.ViewContainer().Add(_shapeSelectControl);
            }
        }

        void HideShapeSelectControl()
        {
            if(_shapeSelectControl != null)
            {
                App.ViewContainer().Remove(_shapeSelectControl);
                _shapeSelectControl.InsertShape -= ShapeSelectControl_OnInsertShape;
                _shapeSelectControl = null;
            }
        }

        /// <summary>
        /// A null shape means nothing was chosen; the selector closes either way.
        /// </summary>
        private void ShapeSelectControl_OnInsertShape(WhiteboardShape shape)
        {
            if(shape != null)
            {
                AnswerMaker.whiteboardControl.InsertShape(shape);
            }

            HideShapeSelectControl();
        }

        #endregion

        #region Events

        /// <summary>
        /// Records the user's choice on the current item. Changes made by code are ignored, and in
        /// review mode a toast is shown instead. The item is found through its Index, which Config
        /// set to its position in Items.
        /// </summary>
        private void AnswerListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(_userSetAnswer)
            {
                return;
            }

            var index = _answerQuestionsViewModel.CurrentAnswerViewModel.Index;

            if(!_answerQuestionsViewModel.CanAnswer)
            {
                ToastMessage("该题目已经提交，不能再作答.");
                return;
            }

            var item = _answerQuestionsViewModel.Items[index];
            if(AnswerListBox.SelectionMode == SelectionMode.Single)
            {
                // In single mode SelectedItem may be null, for example when the selection is
                // cleared, and that null is passed on unchanged.
                var selected = AnswerListBox.SelectedItem as SubmitOption;
                item.SetAnswerBySelectionMode(selected);
            }
            else
            {
                var selectedItems = AnswerListBox.SelectedItems;
                var list = new List<SubmitOption>();
                if(selectedItems != null)
                {
                    // OfType keeps only SubmitOption entries from the selection; an empty
                    // selection gives an empty list.
                    list.AddRange(selectedItems.OfType<SubmitOption>());
                }

                item.SetAnswerBySelectionMode(list);
            }
        }

        #endregion
    }
}
