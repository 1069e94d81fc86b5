/*
 * Main page for a guest user: one course tab plus a local cache overlay opened from the "more"
 * menu. Child controls are built lazily the first time they are needed and released in Dispose.
 * The _added flag pairs each Loaded event with one Dispose, so repeated Loaded events neither
 * register the page again nor cause a second teardown. On each load the page makes itself the
 * application's content viewer, and tab changes configure the selected control for a guest with
 * local course sources.
 */
using System.Reflection;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Config;
using VeldaRel.Views.Login;
using VeldaRel.Bridger.Common;
using VeldaRel.Views.Common.Cache;
using VeldaRel.Views.Common.More;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.MyCourse.Course;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Guest
{
    /// <summary>
    /// GuestPage.xaml 的交互逻辑
    /// </summary>
    public partial class GuestPage : IContentViewer, IMainFrame
    {
        /// <summary>
        /// Set on Loaded and cleared in Dispose, so teardown runs at most once per load.
        /// </summary>
        private bool _added;
        private bool _inited;
        private LocalCacheControl _localCacheControl;
        private CourseControl _localCourseControl;

        public GuestPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only does work after a load; in web-play mode the hide steps are skipped and the child
        /// controls stay referenced.
        /// </summary>
        public void Dispose()
        {
            if (!_added) return;
            _added = false;

            if (!App.IsWebPlay)
            {
                HideLocalCacheControl();

                HideLocalCourseControl();
            }
        }

        private void GuestPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_added) return;
            _added = true;

            if (!_inited)
            {
                _inited = true;
            }

            // Runs on every load that passes the guard, so the most recently loaded page becomes
            // the app's content viewer.
            App.ContentViewer = this;
        }

        #region HandleTabControl

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only events whose source is a TabControl are handled, so selection changes that
            // bubble up from other selectors do not re-run the tab logic.
            if (!(e.Source is TabControl)) return;

            var index = ((TabControl)sender).SelectedIndex;
            switch (index)
            {
                case 0:
                    // Show must come before Config because it creates _localCourseControl on the
                    // first selection.
                    ShowLocalCourseControl();
                    _localCourseControl.Config(DradarelClientType.Guest, CourseSourceType.Local);
                    break;
            }

            ((App)Application.Current).DoResetScrollViewerPos();
        }

        #endregion

        #region Local Cache

        /// <summary>
        /// The overlay is created through ViewManager only when none exists, so a second Cache
        /// request while it is open adds nothing.
        /// </summary>
        private void ShowLocalCacheControl()
        {
            if (_localCacheControl == null)
            {
                _localCacheControl = ViewManager.Instance().Add<LocalCacheControl>();
                _localCacheControl.Complete += _localCacheControl_Complete;
                _localCacheControl.SetLoginUserType(DradarelClientType.Guest);
            }
        }

        private void _localCacheControl_Complete()
        {
            HideLocalCacheControl();
        }

        /// <summary>
        /// Removes the overlay, detaches the Complete handler, disposes it and clears the field, so
        /// the next Show builds a fresh one.
        /// </summary>
        private void HideLocalCacheControl()
        {
            if (_localCacheControl != null)
            {
                ViewManager.Instance().Remove(_localCacheControl);
                _localCacheControl.Complete -= _localCacheControl_Complete;
                _localCacheControl.Dispose();
                _localCacheControl = null;
            }
        }

        #endregion

        #region Local Course

        private void ShowLocalCourseControl()
        {
            if (_localCourseControl == null)
            {
                _localCourseControl = new CourseControl();
                // Created once and kept as the tab's content, so reselecting the tab reuses the
                // same instance until HideLocalCourseControl runs.
                CourseTabItem.Content = _localCourseControl;
            }

            CourseTabItem.Focus();
        }

        private void HideLocalCourseControl()
        {
            if (_localCourseControl != null)
            {
                _localCourseControl.Dispose();
                _localCourseControl = null;
                CourseTabItem.Content = null;
            }
        }

        #endregion

        #region WPF ScrollViewer issue

        public void ResetScrollPos()
        {
            ContentScrollViewer.ScrollToTop();
            ContentScrollViewer.ScrollToLeftEnd();
        }

        #endregion

        #region LeftTopInfo

        private void OnLogin(object sender, RoutedEventArgs e)
        {
            ViewManager.Instance().Replace(new LoginPage());
        }

        private void OnMoreInfos(object sender, RoutedEventArgs e)
        {
            var appVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            var cfg = UserConfigInfos.Instance();
            var item = new MoreInfos(cfg.Logined, cfg.NickName, appVersion, cfg.Account, cfg.Authen == AuthenState.Authenticated,
                UserType.None, cfg.HasNewNotice);
            var action = MoreInfosWindow.Show(item);
            // Only the Cache action is acted on here; any other result just closes the dialog.
            if (action == MoreAction.Cache)
            {
                ShowLocalCacheControl();
            }
        }

        #endregion

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling to the ScrollViewer, so focusing
            // an element inside the grid does not scroll the view.
            e.Handled = true;
        }

        private void ContentGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
