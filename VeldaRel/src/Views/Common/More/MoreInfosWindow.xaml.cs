/*
 * Modal "more" panel for account and app actions: login or logout, editing account info, cache
 * server settings, update check, role switch, cache clearing, an about page, and the open-class
 * authentication and application flow. Two static Show entry points build the window, run it as a
 * dialog owned by the main window, wait until it is really closed and return the chosen
 * MoreAction. Network steps are posted as commands through BusinessCommandManager; most show the
 * waiting layout, and their NotifyResult handlers hide it and act on the result. Sub-screens are
 * switched by toggling visibility between the base grid, the about grid and the two open-class
 * grids.
 */
using System;
using System.Windows;
using VeldaRel.Business;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Common.Config;
using VeldaRel.Views.Common.Account;
using VeldaRel.Common.Const;
using VeldaRel.Utils;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Container;
using VeldaRel.Views.Login;
using VeldaRel.Views.Student;
using VeldaRel.Views.Teacher;
using VeldaRel.ViewModel.Other;
using VeldaRel.Business.Params;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// MoreInfosWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MoreInfosWindow
    {
        /// <summary>
        /// Guards the Loaded handler so the auth flow for a preset model starts at most once, even
        /// if Loaded fires again.
        /// </summary>
        private bool _loaded;
        private SystemInfoListViewModel _listModel = new SystemInfoListViewModel();
        private UserType _userType;
        /// <summary>
        /// Value returned by the static Show methods; it stays None unless the local cache button
        /// or the apply grid's completion sets it.
        /// </summary>
        private MoreAction _action = MoreAction.None;
        /// <summary>
        /// Set only by Show(string, AccountAuthenModel); when present, the window enters the auth
        /// flow on load instead of the base menu, and completing the auth grid closes the window.
        /// </summary>
        private AccountAuthenModel _model;
        /// <summary>
        /// Set by the Closed handler so WaitUntilClosed can return at once, since subscribing to
        /// Closed after it has fired would never end the frame.
        /// </summary>
        private bool _closed;

        public MoreInfosWindow()
        {
            InitializeComponent();
            Closed += MoreInfosWindow_Closed;
            Loaded += MoreInfosWindow_Loaded;
        }

        void MoreInfosWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (null != _model && !_loaded)
            {
                _loaded = true;
                GotoByAuthenModel(_model);
            }
        }

        void MoreInfosWindow_Closed(object sender, EventArgs e)
        {
            _closed = true;
            // Runs on every close, whichever button or callback closed the window.
            OpenClassApplyGrid.Release();
        }

        /// <summary>
        /// Empties and drops the list view model; called before closing on OK, logout, login and a
        /// successful role switch.
        /// </summary>
        private void Clear()
        {
            _listModel?.Items?.Clear();
            _listModel = null;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Entry point for the normal menu: fills in account and version, picks the logged-in or
        /// logged-out button set and the role label, then blocks until the window is closed.
        /// Exceptions are toasted and logged and give MoreAction.None.
        /// </summary>
        public static MoreAction Show(MoreInfos infos)
        {
            try
            {
                var w = new MoreInfosWindow
                {
                    Owner = Application.Current.MainWindow,
                };
                w.AccountRun.Text = infos.Account;
                w.OpenClassAuthGrid.SetAccount(infos.Account);
                if (infos.Logined)
                {
                    w.ShowLoginedLayout();
                }
                else
                {
                    w.ShowNotLoginedLayout();
                }
                w.VersionRun.Text = infos.Version;

                // The switch button names the opposite role; for any other user type its text is
                // left unchanged.
                switch (infos.Type)
                {
                    case UserType.Student:
                        w.RoleSwitchTextBlock.Text = SiteConst.RoleToTeacherStr;
                        break;
                    case UserType.Teacher:
                        w.RoleSwitchTextBlock.Text = SiteConst.RoleToStudentStr;
                        break;
                }
                // The local cache entry is hidden for teachers. _userType is recorded so
                // OnSwitchRole knows which way to switch.
                w.LocalCacheButton.Visibility = infos.Type == UserType.Teacher ? Visibility.Collapsed : Visibility.Visible;
                w._userType = infos.Type;
                w.ShowDialog();
                w.WaitUntilClosed();
                return w._action;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0,
                    System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return MoreAction.None;
            }
        }

        private void ShowLoginedLayout()
        {
            AccountBorder.Visibility = Visibility.Visible;
            LoginButton.Visibility = Visibility.Collapsed;
            ModifyAccountInfoButton.Visibility = Visibility.Visible;
            SetModifyButtonText();
            CacheServerButton.Visibility = Visibility.Visible;
            LogoutButton.Visibility = Visibility.Visible;
            RoleSwitchButton.Visibility = Visibility.Visible;
        }

        private void ShowNotLoginedLayout()
        {
            AccountBorder.Visibility = Visibility.Collapsed;
            LoginButton.Visibility = Visibility.Visible;
            ModifyAccountInfoButton.Visibility = Visibility.Collapsed;
            CacheServerButton.Visibility = Visibility.Collapsed;
            LogoutButton.Visibility = Visibility.Collapsed;
            RoleSwitchButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Entry point that goes straight into authentication: no layout, role label, version or
        /// _userType is set here, and the stored model is acted on once the window has loaded.
        /// </summary>
        public static MoreAction Show(string account, AccountAuthenModel model)
        {
            try
            {
                var w = new MoreInfosWindow
                {
                    Owner = Application.Current.MainWindow,
                };
                w.OpenClassAuthGrid.SetAccount(account);
                w.AccountRun.Text = account;
                w._model = model;
                w.ShowDialog();
                w.WaitUntilClosed();
                return w._action;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0,
                    System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return MoreAction.None;
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            Clear();
            Close();
        }

        private void AboutUsGrid_OnComplete()
        {
            MoreInfoBaseGrid.Visibility = Visibility.Visible;
            AboutUsGrid.Visibility = Visibility.Collapsed;
            OpenClassAuthGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With a preset model the window exists only for authentication, so completion closes it;
        /// otherwise the base menu comes back.
        /// </summary>
        private void OpenClassAuthGrid_OnComplete()
        {
            if (_model != null)
            {
                Close();
            }
            else
            {
                MoreInfoBaseGrid.Visibility = Visibility.Visible;
                OpenClassAuthGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void OnLogout(object sender, RoutedEventArgs e)
        {
            // The token is read before Logout runs and is handed to the server logout command.
            var token = UserConfigInfos.Instance().Token;
            // Local course managers, user config, both command queues and the talking manager are
            // cleared first. Then the logout is posted, the window closes and the login page
            // replaces the view, all without waiting for the command's result.
            App.ClearUserCourseManager();
            UserConfigInfos.Instance().Logout(false);
            BusinessCommandManager.Instance().Clear();
            BackgroudCommandManager.Instance().Clear();
            MsgCenter.WDTalkingManagerBridger.Instance().Logout();
            PostNewLogoutCommand(token);
            Clear();
            Close();
            ViewManager.Instance().Replace(new LoginPage());
        }

        private void OnModifyAccountInfo(object sender, RoutedEventArgs e)
        {
            ModifyUserInfoWindow.Show(Application.Current.MainWindow, UserConfigInfos.Instance().NickName, UserConfigInfos.Instance().AuthenPhone, UserConfigInfos.Instance().AuthenEmail);
            SetModifyButtonText();
        }

        private void SetModifyButtonText()
        {
            // Agency logins that have not set a password see an orange account-verification label
            // (ARGB 255,255,86,0); all others see the dark grey modify-info label (51,51,51). It
            // is also called after the modify window returns, so the label follows any change.
            if (UserConfigInfos.Instance().IsAgencyLogin && !UserConfigInfos.Instance().IsSetPasswordByAgency)
            {
                ModifyAccountInfoButton.Content = "账号验证";
                var color = new System.Windows.Media.Color
                {
                    A = 255,
                    R = 255,
                    G = 86,
                    B = 0
                };
                ModifyAccountInfoButton.Foreground = new System.Windows.Media.SolidColorBrush(color);
            }
            else
            {
                ModifyAccountInfoButton.Content = "修改资料";
                var color = new System.Windows.Media.Color
                {
                    A = 255,
                    R = 51,
                    G = 51,
                    B = 51
                };
                ModifyAccountInfoButton.Foreground = new System.Windows.Media.SolidColorBrush(color);
            }
        }

        private void OnCacheServer(object sender, RoutedEventArgs e)
        {
            ConfigCacheServerWindow.Show(Application.Current.MainWindow, CacheServerConfig.Instance().Use, CacheServerConfig.Instance().Server);
        }

        private void PostNewLogoutCommand(string token)
        {
            ShowWaitingLayout(true);
            CommandOfLogout cmd = new CommandOfLogout
            {
                UriParam = token
            };
            cmd.NotifyResult += Logout_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void Logout_NotifyResult(Command cmd)
        {
            ShowWaitingLayout(false);
        }

        private void OnLogin(object sender, RoutedEventArgs e)
        {
            Clear();
            Close();
            ViewManager.Instance().Replace(new LoginPage());
        }

        private void OnCheckUpdate(object sender, RoutedEventArgs e)
        {
            PostNewCheckVersionCommand();
        }

        private void ShowWaitingLayout(bool visible)
        {
            if (visible)
            {
                LoadingWaiting.Visibility = Visibility.Visible;
                ContentGrid.IsEnabled = false;
            }
            else
            {
                LoadingWaiting.Visibility = Visibility.Collapsed;
                ContentGrid.IsEnabled = true;
            }
        }

        private void PostNewCheckVersionCommand()
        {
            ShowWaitingLayout(true);
            CommandOfCheckVersion cmd = new CommandOfCheckVersion();
            cmd.NotifyResult += CheckVersion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void CheckVersion_NotifyResult(Command cmd)
        {
            ShowWaitingLayout(false);
            // A failed check toasts the command's error; otherwise the returned
            // SoftwareVersionModel is handed to SoftVersionChecker, whose NeedUpdate and
            // ForceUpdate drive the branches below.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                SoftVersionChecker checker = SoftVersionChecker.Instance();
                checker.SetSoftVersionInfo((SoftwareVersionModel)cmd.Model);

                if (checker.NeedUpdate)
                {
                    bool update = VersionUpdateWindow.Show(this, checker.ForceUpdate, checker.Description, checker.FileUrl);
                    // Declining an optional update changes nothing; declining a forced one makes
                    // the updater end the program and closes the main window.
                    if (!update)
                    {
                        if (checker.ForceUpdate)
                        {
                            SoftwareUpdater.Instance().EndProgram();
                            Application.Current.MainWindow.Close();
                        }
                    }
                }
                else
                {
                    ToastMessage("当前已经是最新版本");
                }
            }
        }

        private void OnSwitchRole(object sender, RoutedEventArgs e)
        {
            // Teacher switches to Student and Student to Teacher; any other _userType posts
            // nothing.
            if (_userType == UserType.Teacher)
            {
                PostNewUpdateLoginRoleCommand(UserConfigInfos.Instance().AuthenAccount, UserType.Student);
            }
            else if (_userType == UserType.Student)
            {
                PostNewUpdateLoginRoleCommand(UserConfigInfos.Instance().AuthenAccount, UserType.Teacher);
            }
        }

        private void PostNewUpdateLoginRoleCommand(string account, UserType type)
        {
            ShowWaitingLayout(true);
            var cmd = new CommandOfUpdateLoginRole
            {
                UriParam = new UpdateLoginRoleParam
                {
                    Account = account,
                    Type = type
                }
            };
            cmd.NotifyResult += UpdateLoginRole_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void UpdateLoginRole_NotifyResult(Command cmd)
        {
            ShowWaitingLayout(false);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // On success the window closes first. The new role is taken from the command's own
                // UriParam, stored in the user config, and the matching home page replaces the
                // view.
                Clear();
                Close();
                UpdateLoginRoleParam param = (UpdateLoginRoleParam)cmd.UriParam;
                UserConfigInfos.Instance().UserType = param.Type;
                UserType userType = param.Type;

                NavigateTo(userType);
            }
        }

        private void NavigateTo(UserType type)
        {
            switch (type)
            {
                case UserType.Teacher:
                    ViewManager.Instance().Replace(new TeacherPage());
                    break;
                case UserType.Student:
                    ViewManager.Instance().Replace(new StudentPage());
                    break;
                // Any other role leaves the current view in place.
                default:
                    break;
            }
        }

        private void OnClearCache(object sender, RoutedEventArgs e)
        {
            ClearCacheWindow.Show();
        }

        private void OnAboutUs(object sender, RoutedEventArgs e)
        {
            MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            AboutUsGrid.Visibility = Visibility.Visible;
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 0,
                    System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        private void OnOpenClass(object sender, RoutedEventArgs e)
        {
            // Agency logins without a password must set one first, and cancelling that window
            // aborts opening a class; otherwise the server's authentication state for the account
            // is queried and handled by GotoByAuthenModel.
            if (UserConfigInfos.Instance().IsAgencyLogin && !UserConfigInfos.Instance().IsSetPasswordByAgency)
            {
                bool result = SetWkAccountPasswordWindow.Show();
                if (!result) return;
            }
            PostNewGetIsAuthenCommand(UserConfigInfos.Instance().AuthenAccount);
        }

        /// <summary>
        /// No waiting layout is shown for this query, unlike the other posted commands.
        /// </summary>
        private void PostNewGetIsAuthenCommand(string account)
        {
            CommandOfGetIsAuthen cmd = new CommandOfGetIsAuthen
            {
                UriParam = account
            };
            cmd.NotifyResult += GetIsAuthen_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetIsAuthen_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                GotoByAuthenModel((AccountAuthenModel)cmd.Model);
            }
        }

        private void GotoByAuthenModel(AccountAuthenModel model)
        {
            var accountAuthenModel = model;
            // IsAuthen is cast to AuthenState and stored in the user config before branching.
            UserConfigInfos.Instance().Authen = (AuthenState)accountAuthenModel.IsAuthen;
            // Unauthenticated opens the auth grid directly when the window was opened with a
            // model, otherwise only after the user accepts AuthenWindow. Authenticated opens the
            // apply grid, Authenticating and Failed show the matching auth grid page with the
            // server's reason, and any other value does nothing.
            switch ((AuthenState)accountAuthenModel.IsAuthen)
            {
                case AuthenState.Unauthenticated:
                    if (_model != null)
                    {
                        GoToAuthenAccount();
                    }
                    else
                    {
                        var result = AuthenWindow.Show(this, (AuthenState)accountAuthenModel.IsAuthen, accountAuthenModel.Reason);
                        if (result)
                        {
                            GoToAuthenAccount();
                        }
                    }
                    break;
                case AuthenState.Authenticated:
                    GoToOpenClass();
                    break;
                case AuthenState.Authenticating:
                    GoToAuthResultIsAuthing(accountAuthenModel.Reason);
                    break;
                case AuthenState.Failed:
                    GoToAuthResultIsFailed(accountAuthenModel.Reason);
                    break;
                default:
                    break;
            }
        }

        private void GoToAuthenAccount()
        {
            MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            OpenClassAuthGrid.Visibility = Visibility.Visible;
            OpenClassAuthGrid.GotoAuth();
        }

        private void GoToAuthResultIsAuthing(string reason)
        {
            MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            OpenClassAuthGrid.Visibility = Visibility.Visible;
            OpenClassAuthGrid.GotoAuthRequesting(reason);
        }

        private void GoToAuthResultIsFailed(string reason)
        {
            MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            OpenClassAuthGrid.Visibility = Visibility.Visible;
            OpenClassAuthGrid.GotoAuthFailed(reason);
        }

        private void GoToOpenClass()
        {
            MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            OpenClassApplyGrid.Visibility = Visibility.Visible;
            OpenClassApplyGrid.GotoOpenClass();
        }

        private void LocalCacheButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing with Cache lets the caller of the static Show act on the local cache choice.
            _action = MoreAction.Cache;
            Close();
        }

        private void OpenClassApplyGrid_OnCancel()
        {
            Close();
        }

        private void OpenClassApplyGrid_OnComplete(MoreAction obj)
        {
            // The apply grid supplies the action that the static Show returns.
            _action = obj;
            Close();
        }

        private void OpenClassApplyGrid_OnDoPhoto(bool show)
        {
            // Hiding for the photo ends ShowDialog; the later Show call is the base Window.Show,
            // so the window returns modeless and only WaitUntilClosed keeps the static Show
            // blocked.
            if (show)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        /// <summary>
        /// Hiding the window for a photo ends ShowDialog early, so the static Show methods wait
        /// here until the window is really closed before they read _action.
        /// </summary>
        private void WaitUntilClosed()
        {
            if (_closed) return;
            var frame = new System.Windows.Threading.DispatcherFrame();
            // The nested frame ends when Closed fires, which lets PushFrame return to the static
            // Show so it can read _action.
            Closed += (sender, e) => frame.Continue = false;
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
    }
}
