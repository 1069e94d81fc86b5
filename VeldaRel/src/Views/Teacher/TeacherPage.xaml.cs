/*
 * Main page for a teacher, with three lazily built tabs (classes, own courses, school resource
 * pool) and a message-center overlay. Loaded and Dispose are paired through the _added flag, and
 * first-time setup (unread-notice badge and logo) runs only once per instance through _inited.
 * Each tab change creates the matching control if needed, configures it and resets the scroll
 * position. The message center is added through ViewManager and reports back through its Finish
 * event, which updates the unread badge and removes it again.
 */
using System.Reflection;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Utils.ImageLoad;
using VeldaRel.Views.Common.More;
using VeldaRel.Views.Common.MsgCenter;
using VeldaRel.Views.Container;
using VeldaRel.Views.Teacher.MyClass.Class;
using VeldaRel.Views.Teacher.MyCourse.Course;
using VeldaRel.Views.Teacher.Resource;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VeldaRel.Views.Teacher
{
    /// <summary>
    /// TeacherPage.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherPage : IContentViewer, IMainFrame
    {
        private bool _added;
        private bool _inited;

        #region UserControl

        private ClassControl _classControl;
        private CourseControl _myCourseControl;
        private SchoolCourseControl _schoolCourseControl;
        private MessageCenterControl _msgCenterControl;

        #endregion

        public TeacherPage()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            if (!_added) return;
            _added = false;
            // The message center is always released; the tab controls are released only outside
            // web-play mode.
            HideMsgCenterControl();

            if (!App.IsWebPlay)
            {
                HideClassControl();
                HideMyCourseControl();
                HideResourcePoolControl();
            }
        }

        private void TeacherPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_added) return;
            _added = true;

            if (!_inited)
            {
                _inited = true;

                // First load only: the badge is set from the stored notice flag and the logo is
                // loaded; later loads skip both.
                SetNewNeMsg(UserConfigInfos.Instance().HasNewNotice);

                SetLogoImage();
            }

            App.ContentViewer = this;
        }

        private void SetLogoImage()
        {
            // The task becomes LogoImage's DataContext, so any bindings on that element read from
            // it.
            ImageTask task = LogoManager.Create();
            LogoImage.DataContext = task;
        }

        #region WPF ScrollViewer Content与Viewer的问题

        public void ResetScrollPos()
        {
            ContentScrollViewer.ScrollToTop();
            ContentScrollViewer.ScrollToLeftEnd();
        }

        #endregion

        #region HandleTabControl

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only events whose source is a TabControl are handled; selection changes bubbling up
            // from other selectors are ignored.
            if (!(e.Source is TabControl)) return;

            var index = ((TabControl)sender).SelectedIndex;
            // Index 0 is the class tab, 1 is the teacher's own courses, 2 is the resource pool;
            // any other index only resets the scroll position.
            switch (index)
            {
                case 0:
                    ShowClassControl();
                    // Each Show call must precede Config, since Show creates the control on first
                    // selection.
                    _classControl.Config();
                    break;
                case 1:
                    ShowMyCourseControl();
                    _myCourseControl.Config(DradarelClientType.Teacher, CourseSourceType.Local);
                    break;
                case 2:
                    ShowResourcePoolControl();
                    _schoolCourseControl.Config();
                    break;
            }

            ((App)Application.Current).DoResetScrollViewerPos();
        }

        #endregion
        private void OnMoreInfos(object sender, RoutedEventArgs e)
        {
            var appVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
            var cfg = UserConfigInfos.Instance();
            var item = new MoreInfos(cfg.Logined, cfg.NickName, appVersion, cfg.AuthenAccount, cfg.Authen == AuthenState.Authenticated,
                UserType.Teacher, cfg.HasNewNotice);
            var action = MoreInfosWindow.Show(item);

            // Only Refresh is acted on: it reloads the class list shown in the class tab.
            if (action == MoreAction.Refresh)
            {
                _classControl.RefreshClass();
            }
        }

        #region MyClass

        private void ShowClassControl()
        {
            if (_classControl == null)
            {
                _classControl = new ClassControl();
                MyClassTabItem.Content = _classControl;
            }

            MyClassTabItem.Focus();
        }

        /// <summary>
        /// Dropping the reference and clearing the tab content means the next ShowClassControl
        /// builds a new instance.
        /// </summary>
        private void HideClassControl()
        {
            if (_classControl != null)
            {
                _classControl = null;
                MyClassTabItem.Content = null;
            }
        }

        #endregion

        #region MyCourse

        private void ShowMyCourseControl()
        {
            if (_myCourseControl == null)
            {
                _myCourseControl = new CourseControl();
                MyCourseTabItem.Content = _myCourseControl;
            }

            MyCourseTabItem.Focus();
        }

        private void HideMyCourseControl()
        {
            if (_myCourseControl != null)
            {
                _myCourseControl.Dispose();
                _myCourseControl = null;
                MyCourseTabItem.Content = null;
            }
        }

        #endregion

        #region ResourcePool

        private void ShowResourcePoolControl()
        {
            if (_schoolCourseControl == null)
            {
                _schoolCourseControl = new SchoolCourseControl();
                ResourcePoolTabItem.Content = _schoolCourseControl;
            }

            ResourcePoolTabItem.Focus();
        }

        private void HideResourcePoolControl()
        {
            if (_schoolCourseControl != null)
            {
                _schoolCourseControl = null;
                ResourcePoolTabItem.Content = null;
            }
        }

        #endregion

        #region MsgCenter

        /// <summary>
        /// The badge is cleared as soon as the center opens; Finish later sets it again from what
        /// the user left unread.
        /// </summary>
        private void OnMsgCenterControl(object sender, RoutedEventArgs e)
        {
            SetNewNeMsg(false);
            ShowMsgCenterControl();
        }

        /// <summary>
        /// Added through ViewManager; the null check keeps at most one message center open at a
        /// time.
        /// </summary>
        private void ShowMsgCenterControl()
        {
            if (_msgCenterControl == null)
            {
                _msgCenterControl = ViewManager.Instance().Add<MessageCenterControl>();
                _msgCenterControl.Finish += _msgCenterControl_Finish;
            }
        }

        /// <summary>
        /// If hasNoSeeMsg is true (messages were left unread), the badge comes back before the
        /// overlay is removed.
        /// </summary>
        private void _msgCenterControl_Finish(bool hasNoSeeMsg)
        {
            SetNewNeMsg(hasNoSeeMsg);
            HideMsgCenterControl();
        }

        private void HideMsgCenterControl()
        {
            if (_msgCenterControl != null)
            {
                // The handler is detached before removal so the removed control no longer calls
                // back into this page.
                _msgCenterControl.Finish -= _msgCenterControl_Finish;
                ViewManager.Instance().Remove(_msgCenterControl);
                _msgCenterControl = null;
            }
        }

        #endregion

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// true gives Visible and false gives Collapsed, which also frees the badge's layout space.
        /// </summary>
        public void SetNewNeMsg(bool hasNew)
        {
            HasNewImage.Visibility = hasNew ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
