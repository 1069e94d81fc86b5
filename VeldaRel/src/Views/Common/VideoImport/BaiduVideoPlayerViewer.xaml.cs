/*
 * Plays a course video either inside an embedded WebBrowser that hosts a local player page or,
 * when the embedded browser is not used, by opening a built link in an external browser. Play
 * picks a path by PlayType: Local goes to PlayOfflineVideo, while Resource and Cloud first fetch
 * play info by course id or guid. Each step posts an asynchronous command through
 * BusinessCommandManager, and its NotifyResult handler checks the globally cached root URL list
 * and play settings, fetches whichever is missing, then resumes. On the online path the handlers
 * may also add a watch log and load the comment status before the video opens. Failures show the
 * retry layout, and Dispose releases the browser and raises Goback with the course id and the
 * watch and comment flags.
 */
using VeldaRel.Bridger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Common;
using VeldaRel.Bridger.Course;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using VeldaRel.Views.Common.Evaluation;
using VeldaRel.Views.Common.Play;

namespace VeldaRel.Views.Common.VideoImport
{
    public partial class BaiduVideoPlayerViewer : UserControl, IComponentConnector
    {
        /// <summary>
        /// MakeCommentButton shows CanCommentStr while an evaluation can still be submitted and
        /// CommentedStr once one exists; ShowComment and OnGoback branch on this exact text.
        /// </summary>
        private const string CanCommentStr = "观看完成";
        private const string CommentedStr = "查看评价";

        /// <summary>
        /// True while PlayerViewer_Closed is attached to MainWindow.Closed, so the unload handler
        /// detaches it only once.
        /// </summary>
        private bool _addClosedWin;
        /// <summary>
        /// Set once the watch-log request returns, even if it failed, and passed to Goback.
        /// </summary>
        private bool _isWatchLog;
        private bool _isMarkComment;
        /// <summary>
        /// Tells the root-URL and play-set handlers whether to resume with OpenOfflineVideo or with
        /// PreparePlay.
        /// </summary>
        private bool _playOffline;

        /// <summary>
        /// Stays Guest unless OpenVideoCourse is given another type; PreparePlay adds a watch log
        /// only for Student or Teacher.
        /// </summary>
        private DradarelClientType _userType = DradarelClientType.Guest;
        /// <summary>
        /// Starts as an empty object so Dispose and OnGoback can read CourseId before any course
        /// has been opened.
        /// </summary>
        private CoursePlayInfo _playInfo = new CoursePlayInfo();
        /// <summary>
        /// Filled by GetCoursePlayInfo_NotifyResult; OpenOnlineVideo reads its VideoUrl and PicUrl.
        /// </summary>
        private CoursePlayInfoModel _coursePlayInfo;

        /// <summary>
        /// Holds the deferred Init script call, because the player page's script can only run after
        /// navigation completes.
        /// </summary>
        private Action _webHandler;
        private WebBrowser _webBrowser;
        /// <summary>
        /// Comment status from the server; IsOpen both controls the button's visibility and is cast
        /// to CommentMode for the evaluation window.
        /// </summary>
        private CourseCommentStatusModel _infoModel;

        /// <summary>
        /// Subscribing to the main window's Closed event makes the viewer dispose itself when the
        /// application window closes.
        /// </summary>
        public BaiduVideoPlayerViewer()
        {
            InitializeComponent();
            _addClosedWin = true;
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.Closed += PlayerViewer_Closed;
        }

        #region InClass事件
        /// <summary>
        /// The handler removes itself on the first state change, so only one notification is ever
        /// handled per call of this method.
        /// </summary>
        public void SetInClassBindingEvent()
        {
            DradarelInClassStudent.Instance().InClassStateChanged += BaiduVideoPlayerViewer_InClassStateChanged;
        }

        /// <summary>
        /// Any in-class state change disposes the viewer, whatever the state, code or error text.
        /// </summary>
        private int BaiduVideoPlayerViewer_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid, DradarelInClassState state, int code, string errorDescription)
        {
            DradarelInClassStudent.Instance().InClassStateChanged -= BaiduVideoPlayerViewer_InClassStateChanged;
            Dispose();
            return 0;
        }
        #endregion

        #region Init

        private void PlayerViewer_Closed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Detaches the main-window handler, guarded by _addClosedWin, and then disposes.
        /// </summary>
        private void BaiduVideoPlayerViewer_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_addClosedWin)
            {
                _addClosedWin = false;
                if (Application.Current.MainWindow != null)
                    Application.Current.MainWindow.Closed -= PlayerViewer_Closed;
            }
            Dispose();
        }

        #endregion

        #region 返回

        /// <summary>
        /// A student leaving while NeedComment is set and the button still shows CanCommentStr is
        /// prompted to evaluate. A score above 0 records the comment and disposes, and a score of
        /// -1, compared within SiteConst.Tolerance, also disposes. Any other value, such as 0,
        /// keeps the viewer open.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            if (_playInfo.NeedComment && (string)MakeCommentButton.Content == CanCommentStr &&
                UserConfigInfos.Instance().UserType == UserType.Student)
            {
                //评价
                PausePlay();
                double score = SubmitEvaluationWindow.Show(Application.Current.MainWindow,
                    (CommentMode)_infoModel.IsOpen, _playInfo.CourseId, _playInfo.ClassId, true);
                if (score > 0)//评价成功
                {
                    _isMarkComment = true;
                    ChangedCommentButtonContent(true);
                    Dispose();
                }
                else if (Math.Abs(score - (-1)) < SiteConst.Tolerance)
                {
                    Dispose();
                }
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>
        /// Re-allows system sleep, removes and disposes the browser and nulls it so PausePlay skips
        /// it and a later OpenVideoCourse creates a fresh one, then raises Goback.
        /// </summary>
        public void Dispose()
        {
            SystemSleepManagement.PreventSleep(false);

            if (_webBrowser != null)
            {
                WebBrowserGrid.Children.Remove(_webBrowser);
                _webBrowser.Dispose();
                _webBrowser = null;
            }

            OnGoback(_playInfo.CourseId, _isWatchLog, _isMarkComment);
        }
        #endregion

        #region 播放器
        /// <summary>
        /// 在线打开视频课程
        /// </summary>
        public void OpenVideoCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            // Resets the per-course flags so a reused viewer does not report the previous course's
            // watch or comment state.
            _playInfo = info;
            _isWatchLog = false;
            _isMarkComment = false;
            _userType = userType;

            CourseNameTextBlock.Text = info.Name;

            // The loading layout collapses the browser grid until LoadCompleted switches it to
            // Complete.
            ShowLoadStateLayout(LoadState.Loading);

            _playOffline = false;
            Play();
        }

        /// <summary>
        /// Opens a cloud video by guid alone as a Guest, so PreparePlay never adds a watch log for
        /// it.
        /// </summary>
        public void OpenVideoCourse(string guid)
        {
            var info = new CoursePlayInfo
            {
                PlayType = PlayType.Cloud,
                Guid = guid,
                ContentType = DradarelCourseContentType.Video
            };
            OpenVideoCourse(DradarelClientType.Guest, info);
        }

        
        private void PostNewGetRootUrlListCommand()
        {
            var cmd = new CommandOfGetRootUrlList();
            cmd.NotifyResult += GetRootUrlList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On success the root URL list is cached globally. The flow then fetches the play settings
        /// if they are missing, or else resumes the offline or online path according to
        /// _playOffline.
        /// </summary>
        private void GetRootUrlList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                MessageBox.Show(Application.Current.MainWindow, "获取根路径列表失败.");
                ShowLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                PublicBusiness.RootUrlListModel = (RootUrlListModel)cmd.Model;

                if (BaiduVideoPlayConfig.PlaySet == null)
                {
                    //获取播放配置
                    PostNewGetPlaySetListCommand();
                }
                else if (_playOffline)
                {
                    OpenOfflineVideo();
                }
                else
                {
                    PreparePlay();
                }
            }
        }

        /// <summary>
        /// The retry callback restarts the whole Play chain; cached root URLs and play settings let
        /// it skip those requests.
        /// </summary>
        private void LoadingWaiting_OnTryLoad()
        {
            ShowLoadStateLayout(LoadState.Loading);
            Play();
        }
        #endregion


        #region Method

        /// <summary>
        /// Keeps the system awake during playback until Dispose turns this off; a PlayType outside
        /// the three cases starts no request and leaves the loading layout showing.
        /// </summary>
        private void Play()
        {
            SystemSleepManagement.PreventSleep(true);
            switch (_playInfo.PlayType)
            {
                case PlayType.Local:
                    PlayOfflineVideo();
                    break;
                case PlayType.Resource:
                    PostGetCoursePlayInfoCommand(_playInfo.CourseId);
                    break;
                case PlayType.Cloud:
                    PostGetCoursePlayInfoByGuidCommand(_playInfo.Guid);
                    break;
            }
        }

        private void ShowWebBrowser(bool visible)
        {
            WebBrowserGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            // The browser grid is visible only in the Complete state, so Loading and Repeat both
            // hide it.
            ShowWebBrowser(state == LoadState.Complete);
            LoadingWaiting.State = state;
        }

        /// <summary>
        /// 播放本地课程
        /// </summary>
        private void PlayOfflineVideo()
        {
            // Set first so the root-URL and play-set handlers route back into OpenOfflineVideo.
            _playOffline = true;
            // The external browser's link is built from the root URL list.
            if (PublicBusiness.RootUrlListModel == null && !Browser.UseWebBrowser())
            {
                PostNewGetRootUrlListCommand();
            }
            else if (BaiduVideoPlayConfig.PlaySet == null)
            {
                PostNewGetPlaySetListCommand();
            }
            else
            {
                OpenOfflineVideo();
            }
        }

        private void OpenOfflineVideo()
        {
            // Offline playback takes its URL, thumbnail and dimensions from the local course data
            // rather than from server play info.
            var courseInfo = _playInfo.Course.CourseInfo();
            var videoInfo = _playInfo.Course.CourseBaiduVideo();
            PlaySetModel playSetModel = BaiduVideoPlayConfig.PlaySet;
            string ak = playSetModel.AK.Trim();
            string sk = playSetModel.SK.Trim();
            // Only the first 16 characters of SK are passed to the player; an SK shorter than 16
            // characters makes Substring throw ArgumentOutOfRangeException, which this method does
            // not catch.
            sk = sk.Substring(0, 16);

            OpenVideoCourse(videoInfo.PlayUrl(), courseInfo.thumbnail_file_name, videoInfo.VideoWidth(),
                videoInfo.VideoHeight(), ak, sk);
        }

        private void OpenOnlineVideo()
        {
            PlaySetModel playSetModel = BaiduVideoPlayConfig.PlaySet;
            string ak = playSetModel.AK.Trim();
            string sk = playSetModel.SK.Trim();
            sk = sk.Substring(0, 16);

            // The thumbnail URL is the thumbnail root, then the small size segment, then the
            // relative PicUrl; the online flow loads RootUrlListModel before reaching here.
            string picUrl = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl +
                                      PicSize.GetSizeString(PicSize.SizeType.Small) + _coursePlayInfo.PicUrl;
            // Online videos use SiteConst.DefaultVideoSize instead of per-video dimensions.
            OpenVideoCourse(_coursePlayInfo.VideoUrl, picUrl, SiteConst.DefaultVideoSize.Width, SiteConst.DefaultVideoSize.Height, ak, sk);
        }

        private void PrepareOpenOnlineVideo()
        {
            // When comments are needed, the comment status is loaded first and its handler opens
            // the video, so the button is set before playback starts.
            if (_playInfo.NeedComment)
            {
                PostNewGetCourseCommentInfoCommand(_playInfo.CourseId, _playInfo.ClassId);
            }
            else
                OpenOnlineVideo();
        }



        private void PostGetCoursePlayInfoCommand(int courseId)
        {
            var cmd = new CommandOfGetCoursePlayInfo { UriParam = courseId };
            cmd.NotifyResult += GetCoursePlayInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void PostGetCoursePlayInfoByGuidCommand(string guid)
        {
            var cmd = new CommandOfGetCoursePlayInfoByGuid { UriParam = guid };
            cmd.NotifyResult += GetCoursePlayInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Shared by the id-based and guid-based requests. It fetches the root URL list first and
        /// then the play settings, each handler checking again, before PreparePlay runs.
        /// </summary>
        private void GetCoursePlayInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                MessageBox.Show(Application.Current.MainWindow, cmd.GetErrorMessage());
                ShowLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                _coursePlayInfo = (CoursePlayInfoModel)cmd.Model;
                CourseNameTextBlock.Text = _coursePlayInfo.Name;
                if (PublicBusiness.RootUrlListModel == null)
                {
                    //获取根路径
                    PostNewGetRootUrlListCommand();
                }
                else if (BaiduVideoPlayConfig.PlaySet == null)
                {
                    //获取播放配置
                    PostNewGetPlaySetListCommand();
                }
                else
                {
                    PreparePlay();
                }
            }
        }


        private void PostNewGetPlaySetListCommand()
        {
            var cmd = new CommandOfGetPlaySetList();
            cmd.NotifyResult += GetPlaySetList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetPlaySetList_NotifyResult(Command cmd)
        {
            // An empty settings list counts as failure; otherwise only the first entry is used and
            // cached globally for later viewers.
            if (cmd.LoadResult == LoadResult.Failed || ((IList<PlaySetModel>)cmd.Model).Count <= 0)
            {
                MessageBox.Show(Application.Current.MainWindow, cmd.GetErrorMessage());
                ShowLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                BaiduVideoPlayConfig.PlaySet = ((IList<PlaySetModel>)cmd.Model)[0];

                if (_playOffline)
                {
                    OpenOfflineVideo();
                }
                else
                {
                    PreparePlay();
                }
            }
        }


        private void PreparePlay()
        {
            // Students log by class and guid, teachers by course id, and any other user, or a
            // course that needs no log, goes straight on.
            if (_userType == DradarelClientType.Student && _playInfo.NeedWatchLog)
            {
                PostAddStudentWatchLogCommand(_playInfo.ClassId, _playInfo.Guid);
            }
            else if (_userType == DradarelClientType.Teacher && _playInfo.NeedWatchLog)
            {
                PostAddTeacherWatchLogCommand(_playInfo.CourseId);
            }
            else
            {
                PrepareOpenOnlineVideo();
            }
        }

        private void PostAddStudentWatchLogCommand(int classId, string guid)
        {
            var param = new StudentVedioCourseWatchLogParam
            {
                ClassId = classId,
                Guid = guid,
                StudentId = UserConfigInfos.Instance().Id
            };
            var cmd = new CommandOfAddWatchLogByGuid { UriParam = param };
            cmd.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void PostAddTeacherWatchLogCommand(int courseId)
        {
            var param = new CourseWatchLogParam
            {
                CourseId = courseId,
                AccountId = UserConfigInfos.Instance().Id
            };
            var cmd = new CommandOfAddCourseAccountWatch { UriParam = param };
            cmd.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        /// <summary>
        /// A failed log is only written to the log file; the flag is still set and playback
        /// continues, so logging never blocks the video.
        /// </summary>
        private void AddWatchLog_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("添加播放记录失败.");
            }

            _isWatchLog = true;
            PrepareOpenOnlineVideo();//继续处理
        }



        /// <summary>
        /// In embedded mode the browser is created once and reused, and the Init call waits for
        /// LoadCompleted. In external mode the link is opened in the system browser, Goback is
        /// raised at once and the control hides itself. Any exception is logged and the retry
        /// layout shown.
        /// </summary>
        private void OpenVideoCourse(string fileUrl, string picUrl, int width, int height,
            string accessKey, string secretKey)
        {
            // Failures are logged and the retry state is shown.
            try
            {
                if (Browser.UseWebBrowser())
                {
                    if (_webBrowser == null)
                    {
                        _webBrowser = new WebBrowser();
                        _webBrowser.LoadCompleted += _webBrowser_LoadCompleted;
                        WebBrowserGrid.Children.Add(_webBrowser);
                    }

                    // The lambda captures the arguments so they can be passed to the page's Init
                    // function once navigation has finished.
                    _webHandler = () => _webBrowser.InvokeScript("Init", fileUrl, picUrl,
                        width, height, accessKey, secretKey);
                    var path = Path.Combine("file:///", AppDomain.CurrentDomain.BaseDirectory,
                                          "baiduvideoplugin/player.html");
                    _webBrowser.Navigate(new Uri(path, UriKind.RelativeOrAbsolute));
                }
                else
                {
                    // The external link is built from the cached root list's play URL, so
                    // RootUrlListModel must be loaded; PlayOfflineVideo fetches it for this case.
                    string link = BaiduVideoLink.GetVideoLink(
                        PublicBusiness.RootUrlListModel.BaiduPlayUrl, fileUrl,
                        picUrl, width, height, accessKey, secretKey);

                    Browser.OpenLink(link);
                    OnGoback(_playInfo.CourseId, _isWatchLog, _isMarkComment);
                    this.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
                ShowLoadStateLayout(LoadState.Repeat);
            }
        }

        /// <summary>
        /// Runs the pending Init call once and clears it, so later load events do not initialise
        /// the player again.
        /// </summary>
        private void _webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (_webHandler != null)
            {
                _webHandler();
                _webHandler = null;
            }
            ShowLoadStateLayout(LoadState.Complete);
        }
        #endregion

        #region 评价
        public event GobackEventHandle Goback;
        /// <summary>
        /// Hands the course id and whether a watch log was added and a comment made to the Goback
        /// subscriber.
        /// </summary>
        protected virtual void OnGoback(int courseId, bool isWatchLog, bool isMarkComment)
        {
            if (Goback != null)
                Goback(courseId, isWatchLog, isMarkComment);
        }

        private void OnMakeComment(object sender, RoutedEventArgs e)
        {
            PausePlay();
            ShowComment();
        }

        /// <summary>
        /// Asks the page to pause; script errors are logged rather than thrown, and nothing happens
        /// when no browser exists.
        /// </summary>
        private void PausePlay()
        {
            try
            {
                _webBrowser?.InvokeScript("Pause");
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
        }

        private void ShowComment()
        {
            if ((string)MakeCommentButton.Content == CanCommentStr)
            {
                // Passes false as the last argument, whereas the back-button prompt in OnGoback
                // passes true, and does not dispose afterwards.
                double score = SubmitEvaluationWindow.Show(Application.Current.MainWindow,
                    (CommentMode)_infoModel.IsOpen, _playInfo.CourseId, _playInfo.ClassId, false);
                if (score > 0)//评价成功
                {
                    _isMarkComment = true;
                    ChangedCommentButtonContent(true);
                }
            }
            else
            {
                // Once commented, the button opens the read-only evaluation view instead.
                WatchEvaluationWindow.Show(Application.Current.MainWindow, _playInfo.CourseId);
            }
        }

        private void ChangedCommentButtonContent(bool isComment)
        {
            MakeCommentButton.Content = isComment ? CommentedStr : CanCommentStr;
        }

        private void PostNewGetCourseCommentInfoCommand(int courseId, int classId)
        {
            var param = new CourseCommentInfoParams
            {
                AccountId = UserConfigInfos.Instance().Id,
                CourseId = courseId,
                TypeCode = (_userType == DradarelClientType.Student ? 2 : 1),
                ClassId = classId
            };
            var cmd = new CommandOfGetCourseCommented { DeliveryParam = param };
            cmd.NotifyResult += GetCourseCommentInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failure shows a toast and the retry layout. A success hides the button when IsOpen is
        /// 0, sets its text from IsCommented and then opens the online video.
        /// </summary>
        private void GetCourseCommentInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(LoadState.Repeat);
            }
            else
            {
                _infoModel = (CourseCommentStatusModel)cmd.Model;
                MakeCommentButton.Visibility = _infoModel.IsOpen == 0 ? Visibility.Collapsed : Visibility.Visible;
                ChangedCommentButtonContent(_infoModel.IsCommented);

                OpenOnlineVideo();
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false);
        }

        #endregion
    }
}
