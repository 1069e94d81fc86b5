/*
 * Runs the student main page. On Loaded it does one-time setup: it clears window flashing, shows
 * the logo and the new-message badge, starts a delayed login to the messaging bridger, and
 * prepares the in-class student engine. It also hooks the message and in-class events. Unloaded
 * and Dispose undo that hooking and drop the tab contents, which the page rebuilds on the next
 * load. The tab pages, the test-activity overlay and the message-center overlay are each created
 * only when first needed and released when hidden. `_added` keeps Loaded and teardown paired, so
 * no handler is subscribed twice or removed before it was added.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Bridger;
using VeldaRel.Business.PublicBusiness;
using VeldaRel.Common;
using VeldaRel.ImageLoad;
using VeldaRel.Log;
using VeldaRel.Pages.ClassTest;
using VeldaRel.Pages.Common;
using VeldaRel.Pages.MsgCenter;
using VeldaRel.Pages.Student.MyClass;
using VeldaRel.Pages.Student.WrongQuestion;

namespace VeldaRel.Pages.Student
{
    /// <summary>
    /// StudentPage.xaml 的交互逻辑
    /// </summary>
    public partial class StudentPage : IContentViewer, IMainFrame
    {
        /// <summary>
        /// True between a Loaded and the next Unloaded or Dispose, so a repeated Loaded does
        /// nothing and teardown runs only once per load.
        /// </summary>
        private bool _added;
        /// <summary>
        /// Set on the first load only, so the logo, the timer start and the in-class engine Init
        /// run once per page instance.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Its tick calls LoginNeAccount, so the messaging login happens after the page has loaded
        /// rather than during construction.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(1000);
        /// <summary>
        /// The tab and overlay controls below stay null until their Show method creates them, and
        /// each Hide method sets them back to null.
        /// </summary>
        private MyClassControl _myClassControl;
        private WrongQuestionCollectionControl _wrongQuestionsControl;
        private LocalCacheControl _cacheControl;
        private StudentTestActivityControl _studentTestActivityControl;
        private MessageCenterControl _msgCenterControl;

        public StudentPage()
        {
            InitializeComponent();
            // Subscribed once in the constructor, because the timer is owned by this page and
            // lives as long as it does.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        public void Dispose()
        {
            // If Unloaded has already torn down, or the page never loaded, there is nothing to
            // undo.
            if (!_added)
            {
                return;
            }
            _added = false;
            WDTalkingManagerBridger peerWDTalkingManager = WDTalkingManagerBridger.Instance();
            // The bridger is reached through Instance(), so the page unsubscribes here; otherwise
            // it would keep receiving message notifications after teardown.
            peerWDTalkingManager.NotifyRecvNewMsg -= Bridger_NotifyNewMsg;

            // The tab pages are only created when not in web play, so they are only released in
            // that mode too.
            if (!App.IsWebPlay)
            {
                HideMyClassControl();
                HideWrongQuestionsControl();
                HideLocalCacheControl();
            }

            UnbindInClassStudentEvent();
        }

        //初始化客户端时，延时自动登录助通客户端
        private bool _delayTimer_TimerTick()
        {
            // Same login path a caller can reach through the public LoginNeAccount.
            this.LoginNeAccount();
            return true;
        }

        private void StudentPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_added)
            {
                return;
            }
            _added = true;
            
            if (!_inited)
            {
                _inited = true;
                // The true argument passed to Reset is what stops any pending window flash for
                // earlier messages.
                WDTalkingManagerBridger.Instance().LastMsgViewModel().Reset(true);//如果有消息，取消窗口闪烁
                // Shows the badge from the stored notice flag before the bridger reports anything.
                this.SetNewNeMsg(App.UserConfigInfos().HasNewNotice);
                SetLogoImage();
                _delayTimer.Start();
                // The engine gets the question library before Init. Init receives the per-user
                // activity folder, built by concatenation: BaseUserPath + Id +
                // BaseUserStudentActivityPath.
                App.InClassStudent().SetQuestionManager(App.CacheDradarelCourseManager().QuestionLibrary());
                App.InClassStudent().Init(SiteConst.BaseUserPath + App.UserConfigInfos().Id + SiteConst.BaseUserStudentActivityPath,
                    App.UserConfigInfos().Id);
            }
            else
            {
                WDTalkingManagerBridger peerWDTalkingManager = WDTalkingManagerBridger.Instance();
                // On the first load this subscription comes from LoginNeAccount once the timer
                // ticks. On later loads it is restored here, and removing first prevents a double
                // subscription.
                peerWDTalkingManager.NotifyRecvNewMsg -= Bridger_NotifyNewMsg;
                peerWDTalkingManager.NotifyRecvNewMsg += Bridger_NotifyNewMsg;

                // Unloaded dropped the tab controls, and the unchanged selection raises no
                // SelectionChanged, so the selected tab is rebuilt here.
                if (!App.IsWebPlay)
                {
                    if (MyClassTabItem.IsSelected)
                    {
                        ShowMyClassControl();
                        _myClassControl.Config();
                    }
                    else if (WrongTitleTabItem.IsSelected)
                    {
                        ShowWrongQuestionsControl();
                        _wrongQuestionsControl.Config();
                    }
                    else if (CacheTabItem.IsSelected)
                    {
                        ShowLocalCacheControl();
                    }
                }
            }

            // Bound on every load and unbound on every teardown, so the in-class handlers never
            // stack up.
            BindInClassStudentEvent();

            // Registers this page as the application's current content viewer.
            App.ContentViewer = this;
        }

        private void SetLogoImage()
        {
            // With a non-blank logo name, the image comes from the school image URL plus that
            // name. Otherwise the task is flagged as a local picture and no URL is set.
            var imageTask = new ImageTask { Type = ThumbnailType.Logo };
            string logoName = App.UserConfigInfos().LogoName;
            if (!string.IsNullOrWhiteSpace(logoName))
            {
                imageTask.ImgUrl = RootUrlListModel.SchoolImageUrl + logoName;
                imageTask.IsLocalPicture = false;
            }
            else
            {
                imageTask.IsLocalPicture = true;
            }
            ImageLoader.LoadImage(imageTask);
            // The Logo image binds to the task object through its DataContext, so the view is tied
            // to whatever the loader puts in it.
            this.LogoImage.DataContext = imageTask;
        }

        private void StudentPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors Dispose, and the two share the `_added` guard, so whichever runs second does
            // nothing.
            if (!_added)
            {
                return;
            }
            _added = false;
            WDTalkingManagerBridger peerWDTalkingManager = WDTalkingManagerBridger.Instance();
            peerWDTalkingManager.NotifyRecvNewMsg -= Bridger_NotifyNewMsg;
            if (!App.IsWebPlay)
            {
                HideMyClassControl();
                HideWrongQuestionsControl();
                HideLocalCacheControl();
            }
            UnbindInClassStudentEvent();
        }

        public void ResetScrollPos()
        {
            // Scrolls the page content back to its top-left origin.
            ContentScrollViewer.ScrollToTop();
            ContentScrollViewer.ScrollToLeftEnd();
        }

        private void OnMoreInfos(object sender, RoutedEventArgs e)
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            MoreInfosWindow.Show(
                App.UserConfigInfos().Logined, App.UserConfigInfos().NickName,
                version.ToString(),
                App.UserConfigInfos().AuthenAccount,
                (App.UserConfigInfos().Authen == AuthenState.Authenticated),
                UserType.Student,
                App.UserConfigInfos().HasNewNotice
                );
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selectors nested inside the tabs (list boxes,
            // combo boxes) would bubble up here. Only events raised by a TabControl switch tabs.
            if (!(e.Source is TabControl))
            {
                return;
            }
            // Index 0 is My Class, 1 is Wrong Questions and 2 is the local cache. Any other index
            // only resets the scroll position.
            switch (((TabControl)sender).SelectedIndex)
            {
                case 0:
                    ShowMyClassControl();
                    // Config runs on every selection, not only when the control is first created,
                    // so the tab reloads each time it is shown.
                    _myClassControl.Config();
                    break;
                case 1:
                    ShowWrongQuestionsControl();
                    _wrongQuestionsControl.Config();
                    break;
                case 2:
                    ShowLocalCacheControl();
                    break;
            }
            ((App)Application.Current).DoResetScrollViewerPos();
        }

        private void ShowMyClassControl()
        {
            // Creates the control once and keeps reusing it until HideMyClassControl clears it.
            if (_myClassControl == null)
            {
                _myClassControl = new MyClassControl();
                MyClassTabItem.Content = _myClassControl;
            }
            // Focusing the tab item can raise a bring-into-view request.
            // ContentGrid_OnRequestBringIntoView marks such requests handled.
            MyClassTabItem.Focus();
        }

        private void HideMyClassControl()
        {
            if (_myClassControl != null)
            {
                // Clears both the field and the tab content, so the next Show builds a fresh
                // control.
                _myClassControl = null;
                MyClassTabItem.Content = null;
            }
        }

        private void ShowWrongQuestionsControl()
        {
            if (_wrongQuestionsControl == null)
            {
                _wrongQuestionsControl = new WrongQuestionCollectionControl();
                WrongTitleTabItem.Content = _wrongQuestionsControl;
            }
            WrongTitleTabItem.Focus();
        }

        private void HideWrongQuestionsControl()
        {
            if (_wrongQuestionsControl != null)
            {
                // This tab's control is disposed before it is released; the other two tabs'
                // controls are only dereferenced.
                _wrongQuestionsControl.Dispose();
                _wrongQuestionsControl = null;
                WrongTitleTabItem.Content = null;
            }
        }
        
        private void ShowLocalCacheControl()
        {
            if (_cacheControl == null)
            {
                _cacheControl = new LocalCacheControl();
                // The user type is set before the control is placed in the tab.
                _cacheControl.SetLoginUserType(DradarelClientType.Student);
                CacheTabItem.Content = _cacheControl;
            }
            CacheTabItem.Focus();
        }

        private void HideLocalCacheControl()
        {
            if (_cacheControl != null)
            {
                _cacheControl = null;
                CacheTabItem.Content = null;
            }
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking bring-into-view requests handled stops them from scrolling
            // ContentScrollViewer when a child gains focus, for example when a tab item is
            // focused.
            e.Handled = true;
        }
        
        private void ContentGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        
        #region ClassStudent

        private void UnbindInClassStudentEvent()
        {
            // Removes exactly the three handlers that BindInClassStudentEvent adds.
            App.InClassStudent().InClassStateChanged -= StudentTestActivityControl_InClassStateChanged;
            App.InClassStudent().InClassQuestionBegin -= StudentTestActivityControl_InClassQuestionBegin;
            App.InClassStudent().InClassQuestionEnd -= StudentTestActivityControl_InClassQuestionEnd;
        }

        private void BindInClassStudentEvent()
        {
            App.InClassStudent().InClassStateChanged += StudentTestActivityControl_InClassStateChanged;
            App.InClassStudent().InClassQuestionBegin += StudentTestActivityControl_InClassQuestionBegin;
            App.InClassStudent().InClassQuestionEnd += StudentTestActivityControl_InClassQuestionEnd;
        }

        private void ShowStudentTestActivityControl()
        {
            if (_studentTestActivityControl == null)
            {
                // Created at most once. It is placed in the shared view container and removed only
                // when it raises Complete.
                _studentTestActivityControl = new StudentTestActivityControl();
                _studentTestActivityControl.Complete += _studentTestActivityControl_Complete;
                App.ViewContainer().Add(_studentTestActivityControl);
            }
        }

        void _studentTestActivityControl_Complete()
        {
            HideStudentTestActivityControl();
        }

        private void HideStudentTestActivityControl()
        {
            if (_studentTestActivityControl != null)
            {
                App.ViewContainer().Remove(_studentTestActivityControl);
                // Unsubscribing releases the page's handler so the dropped control no longer
                // points back at it.
                _studentTestActivityControl.Complete -= _studentTestActivityControl_Complete;
                _studentTestActivityControl = null;
            }
        }

        private int StudentTestActivityControl_InClassStateChanged(DradarelInClassStudent inclassStudent, string inclassGuid,
                                                                   DradarelInClassState state, int code,
                                                                   string errorDescription)
        {
            #region 事件LOG

            string sLog =
                string.Format(
                    "StudentTestActivityControl_InClassStateChanged:student:{0},inclassGuid:{1},state：{2},code:{3},errorDescription:{4}",
                    inclassStudent.InclassGuid(), inclassGuid, state, code, errorDescription);
            LogHelper.Write(sLog);

            #endregion

            // Only Opening and Running create the overlay; None and Stopped leave it as it is. For
            // example, Stopped after Running keeps the overlay open and forwards the stop to it,
            // and the overlay disappears only when it raises Complete.
            switch (state)
            {
                case DradarelInClassState.DradarelInClassStateNone:
                    break;
                case DradarelInClassState.DradarelInClassStateOpening://准备考试
                    ShowStudentTestActivityControl();
                    break;
                case DradarelInClassState.DradarelInClassStateRunning://考试中
                    ShowStudentTestActivityControl();
                    break;
                case DradarelInClassState.DradarelInClassStateStopped://考试结束
                    break;
            }

            // The state is forwarded after any creation above, so a newly created overlay also
            // receives the Opening or Running state that created it.
            if (_studentTestActivityControl != null)
            {
                _studentTestActivityControl.StudentTestActivityControl_InClassStateChanged(inclassStudent, inclassGuid, state,
                                                                                           code, errorDescription);
            }
            // Returns 0 whatever the state.
            return 0;
        }

        private int StudentTestActivityControl_InClassQuestionBegin(DradarelInClassStudent student,
                                                                    string questionSubactivityGuid, DradarelQuestion question, int answer)
        {
            #region 事件LOG

            string sLog =
                string.Format(
                    "StudentTestActivityControl_InClassQuestionBegin:student:{0},questionSubactivityGuid:{1},question:{2}",
                    student.InclassGuid(), questionSubactivityGuid, question.QuestionGuid());
            LogHelper.Write(sLog);
            #endregion

            // Questions are forwarded only while the overlay exists; otherwise the event is only
            // logged.
            if (_studentTestActivityControl != null)
            {
                _studentTestActivityControl.InClassQuestionBegin(student, questionSubactivityGuid, question, answer);
            }
            return 0;
        }

        private int StudentTestActivityControl_InClassQuestionEnd(DradarelInClassStudent student,
                                                                  string questionSubactivityGuid, string questionGuid,
                                                                  int code, string errorDescription)
        {
            #region 事件LOG

            string sLog =
                string.Format(
                    "StudentTestActivityControl_InClassQuestionEnd:student:{0},questionSubactivityGuid:{1},questionGuid:{2},code:{3},errorDescription:{4}",
                    student.InclassGuid(), questionSubactivityGuid, questionGuid, code, errorDescription);
            LogHelper.Write(sLog);
            #endregion

            // Like question begin, an end with no open overlay is only logged.
            if (_studentTestActivityControl != null)
            {
                _studentTestActivityControl.InClassQuestionEnd(student, questionSubactivityGuid, questionGuid, code,
                                                               errorDescription);
            }
            return 0;
        }

        #endregion

        #region 消息中心

        private void OnMsgCenterControl(object sender, RoutedEventArgs e)
        {
            this.ShowMsgCenterControl();
        }

        private void ShowMsgCenterControl()
        {
            // Opens at most one message center at a time, placed in the shared view container.
            if (_msgCenterControl == null)
            {
                _msgCenterControl = new MessageCenterControl();
                _msgCenterControl.Finish += _msgCenterControl_Finish;
                App.ViewContainer().Add(_msgCenterControl);
            }
        }

        void _msgCenterControl_Finish(bool hasNoSeeMsg)
        {
            // Finish reports whether unseen messages remain, and the badge follows that before the
            // overlay is removed.
            this.SetNewNeMsg(hasNoSeeMsg);
            this.HideMsgCenterControl();
        }

        private void HideMsgCenterControl()
        {
            if (_msgCenterControl != null)
            {
                _msgCenterControl.Finish -= _msgCenterControl_Finish;
                App.ViewContainer().Remove(_msgCenterControl);
                _msgCenterControl = null;
            }
        }

        //登录助通客户端
        public void LoginNeAccount()
        {
            WDTalkingManagerBridger peerWDTalkingManager = WDTalkingManagerBridger.Instance();
            // The account is configured only when the user has one, but the message subscription
            // is set up in both cases. Removing before adding keeps this safe to call repeatedly.
            if (App.UserConfigInfos().HadNeAccount())
            {
                peerWDTalkingManager.ConfigNeAccountInfo();
            }
            peerWDTalkingManager.NotifyRecvNewMsg -= this.Bridger_NotifyNewMsg;
            peerWDTalkingManager.NotifyRecvNewMsg += this.Bridger_NotifyNewMsg;
        }

        private void Bridger_NotifyNewMsg(bool isHistory, int notReadCount)
        {
            try
            {
                // History notifications never touch window flashing; only live messages do.
                if (!isHistory)
                {
                    Window mainWindow = Application.Current.MainWindow;
                    // An inactive or minimized window is flashed to draw attention. Otherwise
                    // flashing is turned off, unless the message center is open and visible.
                    if (!mainWindow.IsActive || mainWindow.WindowState == WindowState.Minimized)
                    {
                        mainWindow.FlashWindow(true);
                    }
                    else
                    {
                        if (_msgCenterControl == null || (_msgCenterControl != null && _msgCenterControl.Visibility != Visibility.Visible))
                        {
                            mainWindow.FlashWindow(false);
                        }
                    }
                }

                // The badge is only ever turned on here, never cleared. For example, notReadCount
                // 3 with the message center closed shows it, and 0 leaves it unchanged.
                if (_msgCenterControl == null || (_msgCenterControl != null && _msgCenterControl.Visibility != Visibility.Visible))
                {
                    if (notReadCount > 0)
                    {
                        this.SetNewNeMsg(true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the window or overlay access is logged and not rethrown, so a
                // failure here does not propagate out of the handler.
                LogHelper.WriteException(ex);
            }
        }

        public void SetNewNeMsg(bool hasNew)
        {
            // Collapsed hides the badge and also removes the space it takes in the layout.
            this.HasNewImage.Visibility = hasNew ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion
    }
}
