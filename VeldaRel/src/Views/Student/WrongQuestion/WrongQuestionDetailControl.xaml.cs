/*
 * Shows one wrong or unanswered question in an embedded Chromium page, together with details of
 * the course it came from. LoadQuestionDetail resets the view model and requests the question
 * info. That reply starts a question download, and when the download finishes the question is
 * rendered and the answer details are requested. Those details may in turn start an answer package
 * download, which is also rendered into the page. Results that arrive before the page has loaded
 * are kept in _dradarelQuestion and the view model, and Chromium_FrameLoadEnd replays them before
 * it sets _loadedBrowser.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CefSharp;
using VeldaRel.Bridger;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using static VeldaRel.ViewModel.Account.PublicBusiness;
using VeldaRel.ViewModel.Question;
using VeldaRel.Log;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.Views.Common.Play;
using VeldaRel.Views.Common.VideoImport;
using VeldaRel.Views.Container;

namespace VeldaRel.Views.Student.WrongQuestion
{
    public partial class WrongQuestionDetailControl
    {
        public WrongQuestionDetailControl()
        {
            InitializeComponent();
            // Binds only the question info grid to the view model. The field initializer has
            // already created the view model before this constructor body runs, so it is never
            // null here.
            QuestionInfoGrid.DataContext = _detailsViewModel;
        }

        public void Dispose()
        {
            // Releases only the embedded browser. The player viewers held in fields are not
            // removed here.
            Chromium.Dispose();
        }

        /// <summary>
        /// Set once the question page has finished loading. Until then the page-script calls are
        /// skipped, and results are only kept for Chromium_FrameLoadEnd to replay.
        /// </summary>
        private bool _loadedBrowser;
        /// <summary>
        /// The last question passed to LoadQuestionByBrowser. It is kept even while the page is not
        /// ready, so it can be drawn later and so the correct-answer checkbox can ask whether
        /// answers may be shown.
        /// </summary>
        private DradarelQuestion _dradarelQuestion;
        private readonly WrongQuestionDetailViewModel _detailsViewModel = new WrongQuestionDetailViewModel();
        /// <summary>
        /// The type of the item being shown. It is read when the page loads to decide whether the
        /// student's answer area is shown.
        /// </summary>
        private WrongQuestionType _questionType;

        /// <summary>
        /// The item currently displayed. LoadQuestionDetail ignores a repeated request for it, and
        /// the retry path reloads it.
        /// </summary>
        private WrongQuestionItem _currentQuestion;

        /// <summary>
        /// One completion handler serves both download tasks this control starts. It routes by task
        /// type and ignores any other type.
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            switch (task.TaskType())
            {
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeAnswerPackage:
                    HandleAnswerPackageTask(task, suc, errorDescription);

                    return;
                case DradarelDownloadTaskType.DradarelDownloadTaskTypeQuestion:
                    HandleQuestionTask(task, suc, errorDescription);
                    return;
            }
        }

        /// <summary>
        /// Runs when the question download ends. A missing manager stops the chain here, before the
        /// answer details are requested.
        /// </summary>
        private void HandleQuestionTask(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (suc == false)
            {
                ToastMessage("测验题下载失败。\r\n" + errorDescription);
                return;
            }

            // Wraps the native task pointer again as a question download task, to reach the
            // manager that the download filled.
            var qt = new DradarelQuestionDownloadTask(task.Ptr());
            var questionManager = qt.QuestionManager();
            if (questionManager == null)
            {
                return;
            }
            // Looks up the question by the guid saved in LoadDetailInfos. A null result is still
            // stored, which later blocks the answer package download.
            var dradarelQuestion = questionManager.Find(_detailsViewModel.QuestionGuid);
            _detailsViewModel.DradarelQuestion = dradarelQuestion;
            if (dradarelQuestion != null)
            {
                LoadQuestionByBrowser(_detailsViewModel.DradarelQuestion, _loadedBrowser);
            }

            // The answer details request waits for the question download because
            // AnswerInfos_NotifyResult downloads the answer package only when DradarelQuestion is set.
            // It is still sent if the question is not found, but then no package is fetched.
            PostNewAnswerDetailsCommand(
                _detailsViewModel.CourseId,
                _detailsViewModel.QuestionId,
                _detailsViewModel.ActivityId,
                (int) _detailsViewModel.WrongTitleSourceType,
                (int) _detailsViewModel.SortType);
        }


        /// <summary>
        /// Runs when the answer package download ends. The package is found by the guid stored from
        /// the answer details, and it is drawn only when a question is also present. A failed
        /// download switches the layout to the retry state.
        /// </summary>
        private void HandleAnswerPackageTask(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (suc == false)
            {
                ToastMessage("批注包下载失败。\r\n" + errorDescription);
                ShowQuestionDetailStateLayout(LoadState.Repeat);
                return;
            }

            var answerPackage = App.AnswerPackageManager().Find(_detailsViewModel.AnswerFileGuid);
            _detailsViewModel.AnswerPackage = answerPackage;
            if (_detailsViewModel.DradarelQuestion == null)
            {
                return;
            }
            LoadAnswerPackageByBrowser(_detailsViewModel.AnswerPackage, _loadedBrowser);
        }

        /// <summary>
        /// The page address is set on every call until the page reports loaded, so loading starts
        /// even when the item is unchanged. A new item clears the old content and shows the loading
        /// layout. It also resets the view model before its data is requested.
        /// </summary>
        public void LoadQuestionDetail(WrongQuestionItem item,WrongQuestionType type)
        {
            if (_loadedBrowser == false)
            {
                Chromium.Address = SitePathConst.QuestionHtml;
            }
            if (_currentQuestion == item)
            {
                return;
            }
            ClearQuestionContent();
            ShowQuestionDetailStateLayout(LoadState.Loading);

            _currentQuestion = item;
            _questionType = type;
            _detailsViewModel.Reset();

            // Unanswered items hide the student's answer area. The change only reaches the page
            // once it is loaded; before that, Chromium_FrameLoadEnd applies the type instead.
            ShowChromiumStudentAnswer(type != WrongQuestionType.NoAnswer);
            LoadDetailInfos(_currentQuestion);
        }

        private void ShowCorrectAnswerCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            if (_loadedBrowser == false)
            {
                return;
            }
            // Checking the box shows the correct answer only if the current question allows it.
            // With no question yet, the answer stays hidden.
            var isShowCorrectAnswer = _dradarelQuestion != null && _dradarelQuestion.IsShowCorrectAnswer();
            Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, isShowCorrectAnswer);
        }

        private void ShowCorrectAnswerCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            if (_loadedBrowser == false)
            {
                return;
            }
            // Unchecking hides the answer whatever the question allows.
            Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, false);
        }

        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // Builds play info for the question's source course from the fields the answer details
            // filled. It is marked as already answered, with no watch log and no in-course
            // questions.
            var playInfo = new CoursePlayInfo
            {
                PlayType = PlayType.Resource,
                ContentType = _detailsViewModel.CourseContentType,
                Name = _detailsViewModel.CourseName,
                Course = null,
                ClassId = 0,
                CourseId = _currentQuestion.CourseId,
                Guid = _detailsViewModel.CourseGuid,
                IsNewCourse = false,
                IsRelatedCourse = false,
                NeedWatchLog = false,
                Answered = true,
                ShowQuestions = false
            };

            // The virtual call lets a subclass replace how the course is played.
            PlayCourse(playInfo);
        }

        protected virtual void PlayCourse(CoursePlayInfo info)
        {
            //根据课程类型 播放
            if (info.ContentType == DradarelCourseContentType.Video)
            {
                // Video content goes to the video player viewer. Every other content type goes to
                // the general player viewer.
                PlayVideoCourse(DradarelClientType.Student, info);
            }
            else
            {
                ShowPlayerViewer();
                _playerViewer.OpenCourse(DradarelClientType.Student, info);
            }
        }

        private PlayerViewer _playerViewer;
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;


        private void ShowPlayerViewer()
        {
            // Creates the viewer on first use, registers it with ViewManager and hooks its back
            // event. While it exists, later plays reuse it.
            if (_playerViewer == null)
            {
                _playerViewer = ViewManager.Instance().Add<PlayerViewer>();
                _playerViewer.Goback += PlayerViewer_OnGoback;
                _playerViewer.SetInClassBindingEvent();
            }
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            HidePlayerViewer();
        }

        private void HidePlayerViewer()
        {
            if (_playerViewer != null)
            {
                // Removes the viewer, unhooks the handler and clears the field, so the next play
                // builds a fresh viewer.
                ViewManager.Instance().Remove(_playerViewer);
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }

        //课程视频资源播放
        private void PlayVideoCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            ShowBaiduVideoPlayer();
            _baiduVideoPlayerViewer.OpenVideoCourse(userType, info);
        }

        private void ShowBaiduVideoPlayer()
        {
            // Uses the same create-once-and-reuse pattern as ShowPlayerViewer, here for the video
            // viewer.
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = ViewManager.Instance().Add<BaiduVideoPlayerViewer>();
                _baiduVideoPlayerViewer.Goback += BaiduVideoPlayer_OnGoback;
                _baiduVideoPlayerViewer.SetInClassBindingEvent();
            }
        }

        private void HideBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer != null)
            {
                _baiduVideoPlayerViewer.Goback -= BaiduVideoPlayer_OnGoback;
                ViewManager.Instance().Remove(_baiduVideoPlayerViewer);
                _baiduVideoPlayerViewer = null;
            }
        }

        private void BaiduVideoPlayer_OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            HideBaiduVideoPlayer();
        }

        private void Chromium_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // CefSharp raises this event off the WPF thread, so the work is posted to the
            // dispatcher because it touches controls and fields shared with UI handlers. Cached
            // content is replayed with the loaded flag forced to true, and only afterwards is
            // _loadedBrowser set.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Hides the page's left and right paging buttons, since only one question is
                // shown.
                Component.QuestionHtml.ChromiumBrowserFunc.ShowHtmlTurnLeftRightButton(Chromium,false,false);
                Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionStudentWatchQuestionCollection(
                    Chromium, _questionType != WrongQuestionType.NoAnswer);
                LoadQuestionByBrowser(_dradarelQuestion, true);
                LoadAnswerPackageByBrowser(_detailsViewModel?.AnswerPackage, true);
                _loadedBrowser = true;
            }));
        }

        private void LoadQuestionByBrowser(DradarelQuestion dradarelQuestion, bool loadedBrowser)
        {
            // Always keeps the question first, then draws it only when the page is ready.
            _dradarelQuestion = dradarelQuestion;
            if (loadedBrowser == false)
            {
                return;
            }

            if (dradarelQuestion == null)
            {
                return;
            }

            // The answer is shown only when the question allows it and the box is checked. For
            // example, a question that allows it with the box unchecked is drawn with the answer
            // hidden.
            var isShowCorrectAnswer = _dradarelQuestion.IsShowCorrectAnswer() && ShowCorrectAnswerCheckBox.IsChecked == true;

            Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionAnswer(Chromium, isShowCorrectAnswer);

            var json = dradarelQuestion.GetRenderJson();
            Component.QuestionHtml.ChromiumBrowserFunc.LoadQuestions(Chromium, json, "");

            // Drawing the question is what switches the layout to complete.
            ShowQuestionDetailStateLayout(LoadState.Complete);
        }

        private void LoadAnswerPackageByBrowser(DradarelAnswerPackage answerPackage, bool loadedBrowser)
        {
            // Nothing is kept here, so the replay in Chromium_FrameLoadEnd reads the package from
            // the view model.
            if (loadedBrowser == false)
            {
                return;
            }
            if (answerPackage == null)
            {
                return;
            }
            var answerPackageJson = answerPackage.Json();
            Component.QuestionHtml.ChromiumBrowserFunc.LoadAnswer(Chromium, answerPackageJson, false);
        }

        private void OnTryLoadQuestionInfo()
        {
            // This is the retry path. It reloads the current item's data without resetting the
            // view model.
            ShowQuestionDetailStateLayout(LoadState.Loading);
            LoadDetailInfos(_currentQuestion);
        }

        private void LoadDetailInfos(WrongQuestionItem item)
        {
            // Copies the item's identifiers into the view model, where the later callbacks read
            // them. It then clears the page and requests the question info by id.
            ShowQuestionDetailStateLayout(LoadState.Loading);
            _detailsViewModel.QuestionGuid = item.Guid;
            _detailsViewModel.SortType = item.SortType;
            _detailsViewModel.QuestionId = item.QuestionId;
            _detailsViewModel.CourseId = item.CourseId;
            _detailsViewModel.ActivityId = item.ActivityId;
            _detailsViewModel.CourseName = item.CourseName;
            // A positive course id marks the question as coming from a course, a positive activity
            // id as coming from an activity. Only a course source loads the course image.
            _detailsViewModel.WrongTitleSourceType = item.CourseId > 0 ? WrongTitleSourceType.Course : item.ActivityId > 0 ? WrongTitleSourceType.Activity : WrongTitleSourceType.No;
            ClearQuestionContent();

            PostNewGetQuestionInfoCommand(_detailsViewModel.QuestionId);
        }

        private void PostNewGetQuestionInfoCommand(int qusetionId)
        {
            var cmd = new CommandOfWrongAnswerDetailsIsQuestionInfosInStudent
            {
                UriParam = qusetionId,
            };
            cmd.NotifyResult += GetQuestionInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetQuestionInfo_NotifyResult(Command cmd)
        {
            try
            {
                // A failed request shows the retry layout and the server's error message.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    ShowQuestionDetailStateLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    return;
                }
                // The layout is switched to complete before the download starts, so the info grid
                // is visible while the question is still downloading.
                ShowQuestionDetailStateLayout(LoadState.Complete);
                var infos = (QuestionDetailModel) cmd.Model;
                var dradarelQuestionManager =
                    VeldaRel.App.CacheDradarelCourseManager().QuestionLibrary();
                if (dradarelQuestionManager == null)
                {
                    ShowQuestionDetailStateLayout(LoadState.Repeat);
                    ToastMessage("QuestionManager不能为空。");
                    return;
                }
                // Turns the reply into a download task against the cached course question library.
                // Its completion returns through _dradarelDownloader_DownloadCompleted.
                QuestionTaskInfo questionTaskInfo = new QuestionTaskInfo(infos);
                var task = new FcQuestionDownloadTask(questionTaskInfo, dradarelQuestionManager, DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                task.Start();
            }
            catch (Exception e)
            {
                // Exceptions are written to the log only; no message is shown to the user.
                LogHelper.WriteException(e);
            }
            
        }

        private void PostNewAnswerDetailsCommand(int courseId, int questionId, int activityId, int type, int searchType)
        {
            // Requests the signed-in student's details for the question. The source type and sort
            // type are sent as plain integers.
            var cmd = new CommandOfGetNoAnswerOrWrongDetail
            {
                DeliveryParam = new WrongTitleDetailParam
                {
                    StudentId = UserConfigInfos.Instance().Id,
                    CourseId = courseId,
                    QuestionId = questionId,
                    ActivityId = activityId,
                    Type = type,
                    SearchType = searchType
                }
            };
            cmd.NotifyResult += AnswerInfos_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AnswerInfos_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowQuestionDetailStateLayout(LoadState.Repeat);
                return;
            }
            // Fills the course and score fields that the info grid and OnPlayCourse read.
            var infos = (WrongQuestionDetailsModel) cmd.Model;
            _detailsViewModel.CourseGuid = infos.Guid;
            _detailsViewModel.QuestionType = infos.QuestionType;
            _detailsViewModel.Score = infos.Score;
            _detailsViewModel.CourseName = infos.CourseName;
            _detailsViewModel.CourseContentType = infos.Type;

            //创建课程图片任务
            if (_detailsViewModel.WrongTitleSourceType == WrongTitleSourceType.Course)
            {
                // The course image is created and loaded only for questions that come from a
                // course.
                _detailsViewModel.CourseImage = ImageTask.CreateImageTask(infos.Type, infos.PicUrl, false);

                ImageLoader.LoadImage(_detailsViewModel.CourseImage);
            }

            //错题类型，如果有批注文件那么下载
            if (_detailsViewModel.SortType == WrongQuestionType.Wrong && _detailsViewModel.DradarelQuestion != null)
            {
                _detailsViewModel.AskAnswer = infos.Answer;
                _detailsViewModel.AnswerFile = infos.AnswerFile;
                _detailsViewModel.AnswerFileGuid = infos.SubjectiveGuid;
                _detailsViewModel.AnswerFileVersion = infos.SubjectiveVersion;
                // The download URL is the configured subjective file root followed by the returned
                // file name.
                if (string.IsNullOrWhiteSpace(infos.AnswerFile) == false)
                {
                    var task = new FcAnswerPackageDownloadTask(infos.SubjectiveGuid, (int) infos.SubjectiveVersion,
                        VeldaRel.ViewModel.Account.PublicBusiness.RootUrlListModel.SubjectiveFileUrl + infos.AnswerFile,
                        App.AnswerPackageManager(),
                        DradarelDownloader.Instance());
                    task.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                    task.Start();
                }
                else
                {
                    // A wrong item without an answer file only gets a toast. The layout state is
                    // left as it is.
                    ToastMessage("没有找到批阅或答题包");
                }
            }
        }

        private void ToastMessage(string message)
        {
            // Every message from this control goes through this single centered toast.
            Toaster.Toast(message, null, false, 0d, 0d, PlacementMode.Center, 2000);
        }

        private void ClearQuestionContent()
        {
            // Clears the page only once it is loaded; before that, nothing has been drawn.
            if (_loadedBrowser == false)
            {
                return;
            }
            Component.QuestionHtml.ChromiumBrowserFunc.ClearQuestionContent(Chromium);
        }

        private void ShowQuestionDetailStateLayout(LoadState state)
        {
            // The info grid is visible only in the complete state. Loading and retry collapse it
            // while the waiting control shows the state.
            ShowQuestionInfoGrid(state == LoadState.Complete);
            QuestionInfoLoadWaiting.State = state;
        }

        private void ShowQuestionInfoGrid(bool visible)
        {
            QuestionInfoGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowChromiumStudentAnswer(bool show)
        {
            // The page script can only be called after the page has loaded.
            if (_loadedBrowser == false)
            {
                return;
            }
            Component.QuestionHtml.ChromiumBrowserFunc.ShowQuestionStudentAnswer(Chromium, show);
        }
    }
}
