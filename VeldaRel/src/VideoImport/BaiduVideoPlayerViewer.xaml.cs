/*
 * Plays a course video either inside an embedded WebBrowser that hosts a local HTML player, or by
 * opening a link in the external browser. OpenVideoCourse stores the play info and calls Play,
 * which picks a path by PlayType. Local courses read the URL and size from the course object,
 * while resource and cloud courses first fetch play info from the server. Each asynchronous
 * command callback checks the shared PublicBusiness caches (root URL list and play set), fetches
 * whatever is missing, and then continues in PreparePlay or PreparePlayOffline according to
 * _playOffline. GoBack releases the browser, allows sleep again and raises Goback with the course
 * id and whether a watch log was recorded.
 */
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.RecordPlay;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.VideoImport
{
    public partial class BaiduVideoPlayerViewer : UserControl, IInClassStudentSponsor
    {

        /// <summary>
        /// Starts as Guest; only Student or Teacher together with NeedWatchLog makes PreparePlay
        /// post a watch-log command before playing.
        /// </summary>
        DradarelClientType _userType = DradarelClientType.Guest;
        /// <summary>
        /// Set true by AddWatchLog_NotifyResult and passed to Goback handlers; each OpenVideoCourse
        /// call resets it to false.
        /// </summary>
        bool _isWatchLog;
        /// <summary>
        /// Chooses where the root-URL and play-set callbacks continue: true leads to
        /// PreparePlayOffline and false to PreparePlay. Only PlayOfflineVideo sets it true.
        /// </summary>
        private bool _playOffline;
        CoursePlayInfo _playInfo = new CoursePlayInfo();
        /// <summary>
        /// Server play info for resource and cloud courses. PreparePlay and
        /// AddWatchLog_NotifyResult read its VideoUrl and PicUrl, so it must be loaded before
        /// either runs; the local path never sets it.
        /// </summary>
        private VeldaRel.Business.Model.CoursePlayInfoModel _coursePlayInfo;

        /// <summary>
        /// Pending Init call for the player page; _webBrowser_LoadCompleted runs it once and then
        /// clears it.
        /// </summary>
        private Action _webHandler;
        /// <summary>
        /// Created lazily on the first embedded-browser open and reused after that; GoBack removes
        /// and disposes it, so the next open builds a new one with a new LoadCompleted
        /// subscription.
        /// </summary>
        private WebBrowser _webBrowser;

        public BaiduVideoPlayerViewer()
        {
            InitializeComponent();
        }

        //离开退出
        public int InClassStateChanged(DradarelInClassState state)
        {
            // Any in-class state change leaves the player; the state is not inspected and the
            // result is always 0.
            GoBack();
            return 0;
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            GoBack();
        }
        private void GoBack()
        {
            // Lets the system sleep again, undoing the PreventSleep(true) call in Play.
            SystemSleepManagement.PreventSleep(false);
            // The browser is taken out of the grid and disposed, and the field is nulled so that
            // OpenVideoCourse creates a fresh one next time.
            if(_webBrowser!=null)
            {
                WebBrowserGrid.Children.Remove(_webBrowser);
                _webBrowser.Dispose();
                _webBrowser = null;
            }
            // Raised on every GoBack, which includes Dispose and in-class state changes as well as
            // the back button.
            OnGoback(_playInfo.CourseId, _isWatchLog);
        }

        public void Dispose()
        {
            // Disposing runs the whole leave sequence, including raising Goback.
            GoBack();
        }

        public void OpenVideoCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            _playInfo = info;
            _isWatchLog = false;
            _userType = userType;

            CourseNameTextBlock.Text = info.Name;

            ShowLoadStateLayout(LoadState.Loading);
            // Reset so that a true left over from an earlier local course can't send this course's
            // callbacks to PreparePlayOffline; PlayOfflineVideo sets it again when needed.
            _playOffline = false;
            Play();
        }

        public void OpenVideoCourse(string guid)
        {
            var playInfo = new CoursePlayInfo()
            {
                PlayType = PlayType.Cloud,
                Guid = guid,
                ContentType = DradarelCourseContentType.Video
            };
            // The Guest type means PreparePlay never posts a watch log for courses opened by guid.
            OpenVideoCourse(DradarelClientType.Guest, playInfo);
        }

        private void PostNewGetRootUrlListCommand()
        {
            var cmd = new CommandOfGetRootUrlList();
            cmd.NotifyResult += GetRootUrlList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void GetRootUrlList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                MessageBox.Show(App.Current.MainWindow, "获取根路径列表失败.");
                ShowLoadStateLayout(LoadState.Failed);
                return;
            }

            PublicBusiness.RootUrlListModel = (VeldaRel.Business.Model.RootUrlListModel)cmd.Model;

            // The stored list is shared by all later plays. If the play set is still missing it is
            // fetched next, and its own callback chooses between offline and online preparation.
            if (PublicBusiness.PlaySet == null)
            {
                PostNewGetPlaySetListCommand();
            }
            else if (_playOffline)
            {
                PreparePlayOffline();
            }
            else
            {
                PreparePlay();
            }
        }

        private void LoadingWaiting_OnTryLoad()
        {
            // Retrying from the failed layout restarts the sequence at Play; the cached root URL
            // list and play set are reused, so only missing pieces are fetched again.
            ShowLoadStateLayout(LoadState.Loading);
            Play();
        }

        void Play()
        {
            SystemSleepManagement.PreventSleep(true);//写在这里只能保险，因为其他地方有写锁屏设置代码，这样就到不了这一行。

            //离线
            switch (_playInfo.PlayType)
            {
                // Local plays from course data, Resource fetches server play info by course id and
                // Cloud by guid, and both fetches end in GetCoursePlayInfo_NotifyResult. Any other
                // PlayType does nothing, so the loading layout stays shown.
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

        void ShowWebBrowser(bool visible)
        {
            WebBrowserGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        void ShowLoadWaiting(bool visible, bool? loading = null)
        {
            // A null loading argument keeps the waiting control's current layout and only changes
            // its visibility; true or false selects the loading or the failed layout.
            if(loading!=null)
            {
                LoadingWaiting.SetLayoutState(loading.Value);
            }
            
            LoadingWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        void ShowLoadStateLayout(LoadState state)
        {
            // Keeps the browser grid and the waiting control mutually exclusive: Loading and
            // Failed hide the browser and show the waiting control in the matching layout, while
            // Success shows only the browser.
            switch(state)
            {
                case LoadState.Loading:
                    ShowWebBrowser(false);
                    ShowLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowWebBrowser(false);
                    ShowLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowWebBrowser(true);
                    ShowLoadWaiting(false);
                    break;
            }
        }
        #region 离线请求根文件路径

        void PlayOfflineVideo()
        {
            // Set before the possible play-set fetch so its callback continues with
            // PreparePlayOffline. The offline path needs the root url list only for the external
            // browser, and no server play info.
            _playOffline = true;

            // 获取根文件路径
            if (PublicBusiness.RootUrlListModel == null && !Browser.UseWebBrowser())
            {
                PostNewGetRootUrlListCommand();
                return;
            }

            // 获取基础服务
            if (PublicBusiness.PlaySet == null)
            {
                PostNewGetPlaySetListCommand();
                return;
            }
            // The URL, thumbnail file name and video size come from the course object instead of
            // from the server.
            var c = _playInfo.Course.CourseInfo();
            var v = _playInfo.Course.CourseBaiduVideo();
            var ak = PublicBusiness.PlaySet.AK.Trim();
            var sk = PublicBusiness.PlaySet.SK.Trim();
            // Keeps the first 16 characters of the trimmed secret; a secret shorter than 16
            // characters makes Substring throw ArgumentOutOfRangeException. PreparePlay,
            // PreparePlayOffline and AddWatchLog_NotifyResult repeat the same cut.
            sk = sk.Substring(0, 16);
            OpenVideoCourse(
                v.PlayUrl(),
 c.thumbnail_file_name,
 v.VideoWidth(), v.VideoHeight(),
 ak, sk);
        }
        #endregion


        #region 加载视频信息
        void PostGetCoursePlayInfoCommand(int courseId)
        {
            var cmd = new CommandOfGetCoursePlayInfo() { UriParam = courseId };
            cmd.NotifyResult += GetCoursePlayInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Shares GetCoursePlayInfo_NotifyResult with the course-id command; only the URI parameter
        /// differs.
        /// </summary>
        void PostGetCoursePlayInfoByGuidCommand(string guid)
        {
            var cmd = new CommandOfGetCoursePlayInfoByGuid() { UriParam = guid };
            cmd.NotifyResult += GetCoursePlayInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void GetCoursePlayInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                MessageBox.Show(App.Current.MainWindow, cmd.GetErrorMessage());
                ShowLoadStateLayout(LoadState.Failed);
                return;
            }

            _coursePlayInfo = (VeldaRel.Business.Model.CoursePlayInfoModel)cmd.Model;
            // The name from the server replaces the one OpenVideoCourse displayed.
            CourseNameTextBlock.Text = _coursePlayInfo.Name;
            // 获取根文件路径
            if (PublicBusiness.RootUrlListModel == null)
            {
                // Unlike the offline path, the online path needs the root URL list even with the
                // embedded browser, because PreparePlay builds the thumbnail URL from it.
                PostNewGetRootUrlListCommand();
                return;
            }

            // 获取基础服务
            if (PublicBusiness.PlaySet == null)
            {
                PostNewGetPlaySetListCommand();
                return;
            }

            PreparePlay();
        }
        #endregion

        #region 获取播放设置集合

        void PostNewGetPlaySetListCommand()
        {
            var cmd = new CommandOfGetPlaySetList();
            cmd.NotifyResult += GetPlaySetList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void GetPlaySetList_NotifyResult(Command cmd)
        {
            // Because || short-circuits, the model is cast and counted only when the command did
            // not fail; an empty list is treated as a failure as well.
            if (cmd.LoadResult == LoadResult.Failed || ((IList<VeldaRel.Business.Model.PlaySetModel>)cmd.Model).Count <= 0)
            {
                MessageBox.Show(App.Current.MainWindow, cmd.GetErrorMessage());
                ShowLoadStateLayout(LoadState.Failed);
                return;
            }

            // Only the first play set is used, and it is cached for every later play.
            PublicBusiness.PlaySet = ((IList<VeldaRel.Business.Model.PlaySetModel>)cmd.Model)[0];

            if (_playOffline)
            {
                PreparePlayOffline();
                return;
            }

            PreparePlay();
        }
        #endregion

        void PreparePlay()
        {
            // Watch logging comes before playback: the command is posted and
            // AddWatchLog_NotifyResult opens the video, so this method returns without playing.
            if (_userType == DradarelClientType.Student && _playInfo.NeedWatchLog)
            {
                PostAddStudentWatchLogCommand(_playInfo.ClassId, _playInfo.Guid);
                return;
            }

            if (_userType == DradarelClientType.Teacher && _playInfo.NeedWatchLog)
            {
                PostAddTeacherWatchLogCommand(_playInfo.CourseId);
                return;
            }
            var ak = PublicBusiness.PlaySet.AK.Trim();
            var sk = PublicBusiness.PlaySet.SK.Trim();
            sk = sk.Substring(0, 16);
            // The thumbnail URL is plain concatenation: root R, size string S and picture path P
            // give R+S+P, so any separators must already be part of those values.
            var pm = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl + PicSize.GetSizeString(PicSize.SizeType.Small) + _coursePlayInfo.PicUrl;
            // Online videos always open at 640 by 480 rather than at the course's own size.
            OpenVideoCourse(_coursePlayInfo.VideoUrl, pm, 640, 480, ak, sk);
        }

        void PreparePlayOffline()
        {
            // Same steps as the end of PlayOfflineVideo, reached after a missing root URL list or
            // play set has been fetched.
            var c = _playInfo.Course.CourseInfo();
            var v = _playInfo.Course.CourseBaiduVideo();
            var ak = PublicBusiness.PlaySet.AK.Trim();
            var sk = PublicBusiness.PlaySet.SK.Trim();
            sk = sk.Substring(0, 16);
            OpenVideoCourse(
                v.PlayUrl(),
                c.thumbnail_file_name, //交给播放器检查
 v.VideoWidth(), v.VideoHeight(),
 ak, sk);
        }

        void PostAddStudentWatchLogCommand(int classId, string guid)
        {
            // Student logs are keyed by class id and guid plus the current user's id, while
            // teacher logs use the course id and account id.
            var cmd = new CommandOfAddWatchLogByGuid()
            {
                UriParam = new VeldaRel.Business.Params.StudentVedioCourseWatchLogParam()
                {
                    ClassId = classId,
                    Guid = guid,
                    StudentId = App.UserConfigInfos().Id
                }
            };

            cmd.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void PostAddTeacherWatchLogCommand(int courseId)//当前教师播放量
        {
            var cmd = new CommandOfAddCourseAccountWatch()
            {
                UriParam = new VeldaRel.Business.Params.CourseWatchLogParam()
                {
                    CourseId = courseId,
                    AccountId = App.UserConfigInfos().Id
                }
            };
            cmd.NotifyResult += AddWatchLog_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void AddWatchLog_NotifyResult(Command cmd)
        {
            // LoadResult isn't checked, so the video opens and _isWatchLog becomes true however
            // the log command ended.
            _isWatchLog = true;

            var ak = PublicBusiness.PlaySet.AK.Trim();
            var sk = PublicBusiness.PlaySet.SK.Trim();
            sk = sk.Substring(0, 16);
            var pm = PublicBusiness.RootUrlListModel.CourseThumbnailRootUrl + PicSize.GetSizeString(PicSize.SizeType.Small) + _coursePlayInfo.PicUrl;
            OpenVideoCourse(_coursePlayInfo.VideoUrl, pm, 640, 480, ak, sk);
        }

        /// <summary>
        /// With the embedded browser, the player page reloads on every call and Init runs once it
        /// has loaded. Otherwise the video opens in the external browser, Goback is raised at once
        /// and this control hides. Exceptions are logged and the failed layout is shown.
        /// </summary>
        void OpenVideoCourse(string fileUrl, string picUrl, int width, int height, string accessKey, string secretKey)
        {
            try
            {
                if (Browser.UseWebBrowser())
                {
                    if (_webBrowser == null)
                    {
                        _webBrowser = new WebBrowser()
                        {
                            ObjectForScripting = new ScriptObject()
                        };
                        _webBrowser.LoadCompleted += _webBrowser_LoadCompleted;
                        WebBrowserGrid.Children.Add(_webBrowser);
                    }

                    // The Init call is stored before Navigate so that it is ready when
                    // LoadCompleted fires; it captures this call's arguments, so a newer open
                    // replaces an older pending one.
                    _webHandler = delegate ()
                    {
                        _webBrowser.InvokeScript("Init", fileUrl, picUrl, width, height, accessKey, secretKey);
                    };
                    // The player page is looked up under the application's base directory.
                    var u = Path.Combine("file:///",AppDomain.CurrentDomain.BaseDirectory, "baiduvideoplugin/player.html");
                    _webBrowser.Navigate(new Uri(u, UriKind.RelativeOrAbsolute));
                }
                else
                {
                    // This path needs the cached root URL list for BaiduPlayUrl; PlayOfflineVideo
                    // fetches that list only when the embedded browser is off.
                    var baiduUrl = BaiduVideoLink.GetVideoLink(PublicBusiness.RootUrlListModel.BaiduPlayUrl, fileUrl, picUrl,//不要加域名，由第三方服务器直接下载。
                        width, height, accessKey, secretKey);
                    Browser.OpenLink(baiduUrl);
                    OnGoback(_playInfo.CourseId, _isWatchLog);
                    Visibility = Visibility.Collapsed;
                }
            }
            catch(Exception ex)
            {
                LogHelper.WriteException(ex);
                ShowLoadStateLayout(LoadState.Failed);
            }
        }

        private void _webBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Clearing the handler after one run keeps later loads of the page, which raise
            // LoadCompleted again, from calling Init twice; the success layout is shown on every
            // load.
            if(_webHandler != null)
            {
                _webHandler();
                _webHandler = null;
            }
            ShowLoadStateLayout(LoadState.Success);
        }

        public event GobackEventHandle Goback;
        protected virtual void OnGoback(int courseId, bool isWacthLog)
        {
            // The event is copied to a local before the null check, so a handler removed between
            // the check and the call can't lead to invoking null.
            GobackEventHandle handle = Goback;
            if (handle != null) handle(courseId, isWacthLog);
        }

        /// <summary>
        /// ComVisible lets the page's script reach this object, which WebBrowser exposes as
        /// window.external through ObjectForScripting; Say shows the page's message in a dialog.
        /// </summary>
        [ComVisible(true)]
        public class ScriptObject
        {
            public ScriptObject()
            {
            }
            public void Say(string msg)
            {
                MessageBox.Show(msg, "来自服务器的消息", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
