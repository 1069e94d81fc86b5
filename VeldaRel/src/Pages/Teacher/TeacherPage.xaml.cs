/*
 * Hosts the teacher's main page. It has three tabs (class, course and school resource pool) whose
 * controls are created lazily, a message-center overlay, a school logo and a new-message marker.
 * The first Loaded resets the last-message view model, shows the stored notice flag, loads the
 * logo and starts a delay timer; the timer's tick sets up the messaging account and subscribes to
 * new-message notifications. Later Loaded events resubscribe and, outside web play, recreate and
 * configure the selected tab's control. Unloaded and Dispose both unsubscribe and drop the tab
 * controls, and _added makes each run once per load.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Common;
using VeldaRel.ImageLoad;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.MsgCenter;
using VeldaRel.Pages.Teacher.MyClass;
using VeldaRel.Pages.Teacher.MyCourse;

namespace VeldaRel.Pages.Teacher {
    /// <summary>
    /// TeacherPage.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherPage : IContentViewer, IMainFrame {
        /// <summary>
        /// True from a handled Loaded until the next Unloaded or Dispose, so subscribing and
        /// teardown are not repeated.
        /// </summary>
        private bool _added;
        /// <summary>
        /// Set on the first Loaded only, so the message reset, logo load and timer start are not
        /// repeated after the page is reloaded.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Started on the first Loaded only; its tick runs LoginNeAccount, which re-attaches the
        /// message handler without stacking it.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(1000);
        /// <summary>
        /// Each tab control is null until its tab is first shown, and is set back to null on
        /// teardown.
        /// </summary>
        private ClassControl _classControl;
        private CourseControl _myCourseControl;
        private SchoolCourseControl _schoolCourseControl;
        /// <summary>
        /// Non-null only while the overlay is added to the app's view container.
        /// </summary>
        private MessageCenterControl _msgCenterControl;

        public TeacherPage() {
            InitializeComponent();
            _delayTimer.TimerTick +=
                _delayTimer_TimerTick;
        }

        /// <summary>
        /// Does the same work as TeacherPage_OnUnloaded. It returns at once if the page was never
        /// loaded or is already torn down.
        /// </summary>
        public void Dispose() {
            if (!_added) {
                return;
            }
            _added = false;
            var bridger = WDTalkingManagerBridger.Instance();
            bridger.NotifyRecvNewMsg -=
                Bridger_NotifyNewMsg;

            // In web play mode, teardown stops after unsubscribing and the tab controls are left
            // in place.
            if (App.IsWebPlay) {
                return;
            }
            HideClassControl();
            HideMyCourseControl();
            HideResourcePoolControl();
        }

        private bool _delayTimer_TimerTick() {
            LoginNeAccount();
            return true;
        }

        private void TeacherPage_OnLoaded(object sender, RoutedEventArgs e) {
            if (_added) {
                return;
            }
            _added = true;

            // On the first load, subscribing to messages is left to the delay timer's
            // LoginNeAccount.
            if (!_inited) {
                _inited = true;
                WDTalkingManagerBridger.Instance().LastMsgViewModel().Reset(true);
                SetNewNeMsg(App.UserConfigInfos().HasNewNotice);
                SetLogoImage();
                _delayTimer.Start();
            } else {
                // The handler is removed before it is added, so a handler already attached by the
                // timer is not attached twice; removing an absent handler has no effect.
                var bridger = WDTalkingManagerBridger.Instance();
                bridger.NotifyRecvNewMsg -= Bridger_NotifyNewMsg;
                bridger.NotifyRecvNewMsg += Bridger_NotifyNewMsg;

                // The tab controls were dropped on unload, so the selected tab's control is
                // recreated and configured again, with the same calls that
                // Selector_OnSelectionChanged uses.
                if (!App.IsWebPlay) {
                    if (MyClassTabItem.IsSelected) {
                        ShowClassControl();
                        _classControl.Config();
                    } else if (MyCourseTabItem.IsSelected) {
                        ShowMyCourseControl();
                        _myCourseControl.Config(DradarelClientType.Teacher, CourseSourceType.Local);
                    } else if (ResourcePoolTabItem.IsSelected) {
                        ShowResourcePoolControl();
                        _schoolCourseControl.Config();
                    }
                }
            }
            // The page is set as the app's content viewer on every handled load, both first and
            // later.
            App.ContentViewer = this;
        }

        /// <summary>
        /// With a logo name, the URL is the school image root joined directly to the name, so root
        /// R and name a.png give Ra.png. A blank or whitespace name loads a local picture with no
        /// URL instead. The task becomes LogoImage's DataContext for binding.
        /// </summary>
        private void SetLogoImage() {
            var imageTask = new ImageTask {
                Type = ThumbnailType.Logo
            };
            var name = App.UserConfigInfos().LogoName;
            if (!string.IsNullOrWhiteSpace(name)) {
                imageTask.ImgUrl = PublicBusiness.RootUrlListModel.SchoolImageUrl + name;
                imageTask.IsLocalPicture = false;
            } else {
                imageTask.IsLocalPicture = true;
            }
            ImageLoader.LoadImage(imageTask);
            LogoImage.DataContext = imageTask;
        }

        private void TeacherPage_OnUnloaded(object sender, RoutedEventArgs e) {
            if (!_added) {
                return;
            }
            _added = false;
            var bridger = WDTalkingManagerBridger.Instance();
            bridger.NotifyRecvNewMsg -=
                Bridger_NotifyNewMsg;

            if (App.IsWebPlay) {
                return;
            }
            HideClassControl();
            HideMyCourseControl();
            HideResourcePoolControl();
        }

        public void ResetScrollPos() {
            ContentScrollViewer.ScrollToTop();
            ContentScrollViewer.ScrollToLeftEnd();
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectionChanged also bubbles up from selectors nested inside the tab content; only
            // events raised by the TabControl itself switch tabs.
            if (!(e.Source is TabControl)) {
                return;
            }

            var tabControl = (TabControl) sender;
            // Indices 0, 1 and 2 are the class, course and resource pool tabs; any other index
            // only resets the scroll position.
            switch (tabControl.SelectedIndex) {
                case 0:
                    ShowClassControl();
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
            ((App) Application.Current).DoResetScrollViewerPos();
        }

        private void OnMoreInfos(object sender, RoutedEventArgs e) {
            // The version shown is the entry assembly's, not this page's assembly.
            var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
            MoreInfosWindow.Show(App.UserConfigInfos().Logined,
                App.UserConfigInfos().NickName,
                version,
                App.UserConfigInfos().AuthenAccount,
                App.UserConfigInfos().Authen == AuthenState.Authenticated,
                UserType.Teacher,
                App.UserConfigInfos().HasNewNotice
                );
        }

        /// <summary>
        /// The control is created once and kept until HideClassControl; selecting the tab again
        /// reuses it and only moves the focus.
        /// </summary>
        private void ShowClassControl() {
            if (_classControl == null) {
                _classControl = new ClassControl();
                MyClassTabItem.Content = _classControl;
            }

            MyClassTabItem.Focus();
        }

        private void HideClassControl() {
            if (_classControl != null) {
                _classControl = null;
                MyClassTabItem.Content = null;
            }
        }

        private void ShowMyCourseControl() {
            if (_myCourseControl == null) {
                _myCourseControl = new CourseControl();
                MyCourseTabItem.Content = _myCourseControl;
            }

            MyCourseTabItem.Focus();
        }

        /// <summary>
        /// Of the three tab controls, only the course control is disposed before its reference is
        /// dropped.
        /// </summary>
        private void HideMyCourseControl() {
            if (_myCourseControl != null) {
                _myCourseControl.Dispose();
                _myCourseControl = null;
                MyCourseTabItem.Content = null;
            }
        }

        private void ShowResourcePoolControl() {
            if (_schoolCourseControl == null) {
                _schoolCourseControl = new SchoolCourseControl();
                ResourcePoolTabItem.Content = _schoolCourseControl;
            }

            ResourcePoolTabItem.Focus();
        }

        private void HideResourcePoolControl() {
            if (_schoolCourseControl != null) {
                _schoolCourseControl = null;
                ResourcePoolTabItem.Content = null;
            }
        }

        /// <summary>
        /// Marking the request handled stops it from bubbling to the enclosing ScrollViewer, so
        /// focusing or selecting content does not scroll the page.
        /// </summary>
        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) {
            e.Handled = true;
        }

        private void ContentGrid_OnLoaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// The marker is cleared as soon as the center opens; on Finish it is set again if unseen
        /// messages remain.
        /// </summary>
        private void OnMsgCenterControl(object sender, RoutedEventArgs e) {
            SetNewNeMsg(false);
            ShowMsgCenterControl();
        }

        /// <summary>
        /// Only one overlay exists at a time; further clicks while it is open add nothing.
        /// </summary>
        private void ShowMsgCenterControl() {
            if (_msgCenterControl == null) {
                _msgCenterControl = new MessageCenterControl();
                _msgCenterControl.Finish += _msgCenterControl_Finish;
                App.ViewContainer().Add(_msgCenterControl);
            }
        }

        private void _msgCenterControl_Finish(bool hasNoSeeMsg) {
            SetNewNeMsg(hasNoSeeMsg);
            HideMsgCenterControl();
        }

        /// <summary>
        /// Finish is unhooked before removal, so the dropped control no longer calls back into this
        /// page.
        /// </summary>
        private void HideMsgCenterControl() {
            if (_msgCenterControl != null) {
                _msgCenterControl.Finish -= _msgCenterControl_Finish;
                App.ViewContainer().Remove(_msgCenterControl);
                _msgCenterControl = null;
            }
        }

        /// <summary>
        /// The account is configured only when the user has one, but the notification subscription
        /// is made either way.
        /// </summary>
        private void LoginNeAccount() {
            var bridger = WDTalkingManagerBridger.Instance();

            if (App.UserConfigInfos().HadNeAccount()) {
                bridger.ConfigNeAccountInfo();
            }

            bridger.NotifyRecvNewMsg -= Bridger_NotifyNewMsg;
            bridger.NotifyRecvNewMsg += Bridger_NotifyNewMsg;
        }

        /// <summary>
        /// For live messages (not history), the main window flashes when it is inactive or
        /// minimized. When the window is active, FlashWindow(false) is called unless the message
        /// center is visible. Exceptions are logged and not rethrown.
        /// </summary>
        private void Bridger_NotifyNewMsg(bool isHistory, int notReadCount) {
            try {
                if (!isHistory) {
                    var window = Application.Current.MainWindow;
                    if (!window.IsActive || window.WindowState == WindowState.Minimized) {
                        window.FlashWindow(true);
                    } else {
                        if (_msgCenterControl == null ||
                            (_msgCenterControl != null && _msgCenterControl.Visibility != Visibility.Visible)) {
                            window.FlashWindow(false);
                        }
                    }
                }
                // The marker is only ever set here: a count of 0 leaves it as it was, so it clears
                // only through SetNewNeMsg(false).
                if (_msgCenterControl == null ||
                    (_msgCenterControl != null && _msgCenterControl.Visibility != Visibility.Visible)) {
                    if (notReadCount > 0) {
                        SetNewNeMsg(true);
                    }
                }
            } catch (Exception ex) {
                VeldaRel.Log.LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// Collapsed rather than Hidden, so the hidden marker takes no layout space.
        /// </summary>
        public void SetNewNeMsg(bool hasNew) {
            HasNewImage.Visibility = hasNew?Visibility.Visible : Visibility.Collapsed;
        }
    }
}
