/*
 * Shows the cached course list and lets the user either multi-select and delete entries or play
 * one of them. The edit bar and the list box both take their data context from
 * App.CacheCourseListViewModel(), and deletion removes items through that same call. A play button
 * builds a CoursePlayInfo marked as cache playback. Video content goes to a video player viewer
 * and other content goes to a PlayerViewer. Each viewer is created on first use, added to
 * App.ViewContainer(), and removed, unsubscribed and set to null when it raises Goback. The user
 * type stored by SetLoginUserType is passed to whichever viewer opens the course.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Business.ViewModel;
using VeldaRel.Pages.RecordPlay;
using VeldaRel.VideoImport;
using UserControl = System.Windows.Controls.UserControl;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// LocalCacheControl.xaml 的交互逻辑
    /// </summary>
    public partial class LocalCacheControl : UserControl
    {   
        /// <summary>
        /// Stays Guest until SetLoginUserType is called, and is read again on every play, so a
        /// later call affects the next course opened.
        /// </summary>
        private DradarelClientType _loginUserType = DradarelClientType.Guest;

        /// <summary>
        /// Null while no course viewer is shown; the Hide method resets it so the next play builds
        /// a new instance.
        /// </summary>
        private PlayerViewer _playerViewer;
        /// <summary>
        /// Null while no video is shown; it is cleared only through BaiduVideoPlayer_OnGoback,
        /// after the sponsor registration is undone.
        /// </summary>
        private BaiduVideoPlayerViewer _baiduVideoPlayerViewer;
        public LocalCacheControl()
        {
            InitializeComponent();
            CacheNewEditBar.DataContext = App.CacheCourseListViewModel();
            CourseListBox.DataContext = App.CacheCourseListViewModel();
        }

        public void SetLoginUserType(DradarelClientType type)
        {
            _loginUserType = type;
        }

        private void NewEditBar_OnEdit()
        {
            // Edit mode switches to multiple selection and clears any earlier single selection, so
            // the delete count shown while editing starts from the user's new picks.
            ChangeCourseListBoxSelectionMode(true);
            ResetClassCourseSelected();
        }

        private void NewEditBar_OnDelete()
        {
            // Deletion runs only on confirmation and must come before ResetClassCourseSelected,
            // because DeleteLocalViewModel reads SelectedItems. Either way the list then returns
            // to single selection with nothing selected.
            if (UserMessageBox.Show(Application.Current.MainWindow, "所有选中的课件都会被删除。\n确定要删除吗？", "提示", isBlocking: true))
            {
                DeleteLocalViewModel();
            }
            ChangeCourseListBoxSelectionMode(false);
            ResetClassCourseSelected();
        }

        private void NewEditBar_OnFinish()
        {
            ChangeCourseListBoxSelectionMode(false);
        }

        private void DeleteLocalViewModel()
        {
            var items = CourseListBox.SelectedItems;
            if (items == null || items.Count == 0)  return;
            // ToList snapshots the selection before Remove changes the source the list box shows.
            // Cast requires every selected item to be a CourseInfosViewModel.
            var list = items.Cast<CourseInfosViewModel>().ToList();
            App.CacheCourseListViewModel().Remove(list);
        }

        private void ResetClassCourseSelected()
        {
            // An index of -1 clears the selection, which also raises ListBox_OnSelectionChanged.
            CourseListBox.SelectedIndex = -1;
        }

        protected virtual void OnPlayCourse(CoursePlayInfo info)
        {
            // Video content uses the separate video player. Everything else opens in PlayerViewer
            // set to non-preview mode with no questions, and passes along whether the course is a
            // related one.
            if(info.ContentType == DradarelCourseContentType.Video)
            {//视频课程
                PlayVideoCourse(_loginUserType, info);
            }else
            {
                ShowPlayerViewer(false, false, info.IsRelatedCourse);
                _playerViewer.OpenCourse(_loginUserType, info);
            }
            
        }

        #region playerviewer
        

        private void ShowPlayerViewer()
        {
            // The viewer is created and subscribed only once, so later plays reuse the same
            // instance and do not stack Goback handlers.
            if (_playerViewer == null)
            {
                _playerViewer = new PlayerViewer();
                _playerViewer.Goback += PlayerViewer_OnGoback;
                App.ViewContainer().Add(_playerViewer);
            }
        }

        private void ShowPlayerViewer(bool isPreview, bool canHasQuestion, bool isRelevantCourse)
        {
            // The viewer must exist before SetPlayerMode can be called on it.
            ShowPlayerViewer();
            _playerViewer.SetPlayerMode(isPreview, canHasQuestion, isRelevantCourse);
        }

        private void PlayerViewer_OnGoback(int courseId, bool isWacthLog)
        {
            HidePlayerViewer();
        }

        private void HidePlayerViewer()
        {
            // Removes the viewer from the container and detaches the handler before dropping the
            // reference, so a later ShowPlayerViewer starts clean.
            if (_playerViewer != null)
            {
                App.ViewContainer().Remove(_playerViewer);
                _playerViewer.Goback -= PlayerViewer_OnGoback;
                _playerViewer = null;
            }
        }
        #endregion

        #region single percent video
        private void PlayVideoCourse(DradarelClientType userType, CoursePlayInfo info)
        {
            ShowBaiduVideoPlayer();
            // The viewer is registered with App.InClassStudent() before the video opens.
            // BaiduVideoPlayer_OnGoback undoes this registration.
            App.InClassStudent().AddSponsor(_baiduVideoPlayerViewer);
            _baiduVideoPlayerViewer.OpenVideoCourse(userType, info);
        }

        private void ShowBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer == null)
            {
                _baiduVideoPlayerViewer = new BaiduVideoPlayerViewer();
                _baiduVideoPlayerViewer.Goback += BaiduVideoPlayer_OnGoback;
                App.ViewContainer().Add(_baiduVideoPlayerViewer);
            }
        }

        private void HideBaiduVideoPlayer()
        {
            if (_baiduVideoPlayerViewer != null)
            {
                _baiduVideoPlayerViewer.Goback -= BaiduVideoPlayer_OnGoback;
                App.ViewContainer().Remove(_baiduVideoPlayerViewer);
                _baiduVideoPlayerViewer = null;
            }
        }

        void BaiduVideoPlayer_OnGoback(int courseId, bool isWacthLog)
        {
            // RemoveSponsor has to run before HideBaiduVideoPlayer, because the hide step sets the
            // field to null.
            App.InClassStudent().RemoveSponsor(_baiduVideoPlayerViewer);
            HideBaiduVideoPlayer();
        }
        #endregion
        private void OnPlayCourse(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the row's course view model. A button whose Tag holds
            // anything else is ignored.
            var course = ((Button) sender).Tag as CourseInfosViewModel;
            if (course == null) return;
            // Cached courses are played with PlayType.Cache and NeedWatchLog false. Content type,
            // name and the course object are copied from the row.
            var info = new CoursePlayInfo
                           {
                               PlayType = PlayType.Cache,
                               ContentType = course.CourseContentType,
                               Name = course.Name,
                               Course = course.DradarelCourse,
                               NeedWatchLog = false
                           };
            OnPlayCourse(info);
        }

        private void ListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection count is passed to the edit bar as the pending delete count only while
            // it is in the Editing state.
            if (CacheNewEditBar.State == Control.NewEditBar.ToolbarState.Editing)
            {
                CacheNewEditBar.WillDeleteCount = CourseListBox.SelectedItems.Count;
            }
        }

        private void ChangeCourseListBoxSelectionMode(bool multi)
        {
            CourseListBox.SelectionMode = multi ? System.Windows.Controls.SelectionMode.Multiple : System.Windows.Controls.SelectionMode.Single;
        }
    }
}
