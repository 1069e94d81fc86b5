/*
 * Shows the guest view: a tab control whose first tab holds a local cache control and whose second
 * holds a course control set up for guests with a local course source. Each tab's control is
 * created when its tab is selected, and when the page unloads or is disposed both are torn down,
 * except when App.IsWebPlay is set. The _added flag pairs loading with teardown so neither runs
 * twice in a row. The page also opens the login page, an information window and a message center,
 * which it adds to the app's view container and removes when the message center reports it has
 * finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using VeldaRel.Bridger;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.MsgCenter;
using VeldaRel.Pages.Teacher.MyCourse;
using VeldaRel.Pages.Login;

namespace VeldaRel.Pages.Guest
{
    public partial class GuestPage : UserControl, IContentViewer, IMainFrame
    {
        /// <summary>
        /// True from load until unload or Dispose; it makes a repeated Loaded a no-op and lets only
        /// the first of unload and Dispose tear down.
        /// </summary>
        bool _added;
        bool _inited;

        /// <summary>
        /// Each of these is null until first shown and again after it is hidden.
        /// </summary>
        LocalCacheControl _localCacheControl;
        CourseControl _localCourseControl;
        MessageCenterControl _msgCenterControl;
        public GuestPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This shares the unload path, so whichever of the two runs first does the teardown and
        /// the other returns early.
        /// </summary>
        public void Dispose()
        {
            if (!_added)
                return;

            _added = false;

            // In web-play mode the tab contents are kept in place.
            if (App.IsWebPlay)
                return;

            HideLocalCacheControl();
            HideLocalCourseControl();
        }

        private void GuestPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_added)
                return;

            _added = true;

            if (!_inited)
            {
                _inited = true;
            }

            WDTalkingManagerBridger.Instance().LastMsgViewModel().Reset(true);
            App.ContentViewer = this; //在filpweb标签页切换时要置回去
        }

        private void GuestPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!_added)
                return;

            _added = false;

            if (App.IsWebPlay)
                return;

            HideLocalCacheControl();
            HideLocalCourseControl();
        }
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only indices 0 and 1 load content, but the scroll reset below runs for any
            // selection.
            switch (((TabControl)sender).SelectedIndex)
            {
                case 0:
                    ShowLocalCacheControl();
                    break;
                case 1:
                    ShowLocalCourseControl();
                    // Config runs on every selection of this tab, not only when the control is
                    // first created.
                    _localCourseControl.Config(DradarelClientType.Guest, VeldaRel.Common.CourseSourceType.Local);
                    break;
            }

            ((App)Application.Current).DoResetScrollViewerPos();
        }

        private void ShowLocalCacheControl()
        {
            // An existing control is reused, so its state survives switching tabs until
            // HideLocalCacheControl drops it.
            if (_localCacheControl == null)
            {
                _localCacheControl = new LocalCacheControl();
                _localCacheControl.SetLoginUserType(DradarelClientType.Guest);
                CacheTabItem.Content = _localCacheControl;
            }

            CacheTabItem.Focus();
        }

        private void HideLocalCacheControl()
        {
            if (_localCacheControl != null)
            {
                // This only drops the reference and clears the tab; no Dispose call is made here.
                _localCacheControl = null;
                CacheTabItem.Content = null;
            }
        }

        private void ShowLocalCourseControl()
        {
            if (_localCourseControl == null)
            {
                _localCourseControl = new CourseControl();

                CourseTabItem.Content = _localCourseControl;
            }

            CourseTabItem.Focus();
        }

        public void ResetScrollPos()
        {
            // Both axes are reset, so the view returns to its top-left corner.
            ContentScrollViewer.ScrollToTop();
            ContentScrollViewer.ScrollToLeftEnd();
        }

        void OnLogin(object sender, RoutedEventArgs e)
        {
            //Change to login
            App.ViewContainer().Replace(new LoginPage());
        }

        void OnMoreInfos(object sender, RoutedEventArgs e)
        {
            var currentVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();

            // The user type is always None here, whatever the stored login state is.
            MoreInfosWindow.Show(App.UserConfigInfos().Logined,
                App.UserConfigInfos().NickName,
                currentVersion,
                App.UserConfigInfos().Account,
                App.UserConfigInfos().Authen == VeldaRel.Common.AuthenState.Authenticated,
                VeldaRel.Common.UserType.None,
                App.UserConfigInfos().HasNewNotice);
        }

        private void HideLocalCourseControl()
        {
            if (_localCourseControl == null)
                return;

            // The control is disposed before the reference and the tab content are cleared.
            _localCourseControl.Dispose();

            _localCourseControl = null;
            CourseTabItem.Content = null;
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true; // 去掉badupdate时,ListView导致滚动Bar复位
        }

        private void ContentGrid_OnLoaded(object sender, RoutedEventArgs e)
        {

        }

        void OnMsgCenterControl(object sender, RoutedEventArgs e)
        {
            ShowMsgCenterControl();
        }

        void ShowMsgCenterControl()
        {
            // Only one message center exists at a time, so clicking again while it is open does
            // nothing.
            if (_msgCenterControl == null)
            {
                _msgCenterControl = new MessageCenterControl();
                _msgCenterControl.Finish += _msgCenterControl_Finish;

                App.ViewContainer().Add(_msgCenterControl);
            }
        }

        /// <summary>
        /// The flag is ignored, and any Finish closes the message center.
        /// </summary>
        void _msgCenterControl_Finish(bool hasNoSeeMsg)
        {
            HideMsgCenterControl();
        }

        void HideMsgCenterControl()
        {
            if (_msgCenterControl != null)
            {
                // Removing the handler first means the discarded control no longer calls back into
                // this page.
                _msgCenterControl.Finish -= _msgCenterControl_Finish;

                App.ViewContainer().Remove(_msgCenterControl);

                _msgCenterControl = null;
            }
        }
    }
}
