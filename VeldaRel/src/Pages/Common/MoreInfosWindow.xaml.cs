/*
 * A modal dialog owned by the main window that gathers account and application actions. It shows
 * the account and version, logs in or out, switches between the student and teacher role, checks
 * for updates, and opens the class or verification pages in the browser. It also pages through
 * system notices and lists linked agency accounts, which can be unbound. Each server call follows
 * one pattern: build a command, subscribe a NotifyResult callback, and pass it to
 * BusinessCommandManager.Start. The callback then clears the waiting layout and applies the
 * result. Sub-panels share the window and are switched purely by visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.PublicBusiness;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Pages.Login;
using VeldaRel.Pages.Student;
using VeldaRel.Pages.Teacher;
using VeldaRel.Util.Paged;
using System.Collections.Generic;

namespace VeldaRel.Pages.Common
{
    public partial class MoreInfosWindow : Window
    {
        /// <summary>
        /// Role passed to Show; OnSwitchRole reads it to request the opposite role (Teacher asks
        /// for Student, Student asks for Teacher, any other value does nothing).
        /// </summary>
        private VeldaRel.Common.UserType _userType;
        private bool _logined;

        /// <summary>
        /// Notice list bound to the incremental viewer; it also supplies OnePageSize and PageIndex
        /// for every notice request. Clear sets it to null, and every call to Clear in this class
        /// is immediately followed by Close.
        /// </summary>
        private SystemInfoListViewModel _listModel = new SystemInfoListViewModel();
        /// <summary>
        /// Bound to the binding list box; it is reset before each reload, so the list only ever
        /// holds the latest server result.
        /// </summary>
        private readonly AgencyAccountBindingInfoViewModel _bindingInfoViewModel = new AgencyAccountBindingInfoViewModel();

        public MoreInfosWindow()
        {
            this.InitializeComponent();
            // DataContexts are assigned after InitializeComponent because the named XAML elements
            // only exist once it has run.
            this.SystemInfoIncrementalViewer.DataContext = this._listModel;
            this.BindingAccountListBox.DataContext = this._bindingInfoViewModel;
        }

        /// <summary>
        /// Empties the notice items before dropping the reference, so anything still bound to the
        /// collection sees it empty; the null checks make a second call harmless.
        /// </summary>
        private void Clear()
        {
            if (this._listModel != null && this._listModel.Items != null)
                this._listModel.Items.Clear();
            this._listModel = null;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held down, which is guaranteed because this
            // runs from a MouseLeftButtonDown handler; it lets the window be moved by dragging
            // this element.
            this.DragMove();
        }

        /// <summary>
        /// Builds the window, sets the controls for the logged-in or logged-out state, and then
        /// blocks in ShowDialog until the window closes. Any exception is toasted and logged here,
        /// so callers never see it.
        /// </summary>
        public static void Show(bool logined, string nickName, string version, string account, bool isAuthen, VeldaRel.Common.UserType type, bool hasNewInfos)
        {
            try
            {
                // Owning the dialog by the main window keeps it above that window while it is
                // open.
                MoreInfosWindow wnd = new MoreInfosWindow
                                      {
                                          Owner = Application.Current.MainWindow
                                      };

                wnd.AccountRun.Text = account;

                wnd._logined = logined;
                // A logged-in user gets the account, cache, class, logout and role-switch buttons;
                // a logged-out user only gets the login button.
                if (logined)
                {
                    wnd.AccountBorder.Visibility = Visibility.Visible;
                    wnd.LoginButton.Visibility = Visibility.Collapsed;
                    wnd.ModifyAccountInfoButton.Visibility = Visibility.Visible;
                    // The label depends on the agency-login flags in App.UserConfigInfos, not on
                    // the arguments to Show.
                    wnd.SetModifyButtonText();
                    wnd.CacheServerButton.Visibility = Visibility.Visible;
                    wnd.OpenClassButton.Visibility = Visibility.Visible;
                    // The class button text is set in both branches from isAuthen, so it is
                    // already correct if the button becomes visible.
                    wnd.OpenClassTextBlock.Text = isAuthen ? "班级管理" : "我要开班";
                    wnd.LogoutButton.Visibility = Visibility.Visible;
                    wnd.RoleSwitchButton.Visibility = Visibility.Visible;
                }
                else
                {
                    wnd.AccountBorder.Visibility = Visibility.Collapsed;
                    wnd.LoginButton.Visibility = Visibility.Visible;
                    wnd.ModifyAccountInfoButton.Visibility = Visibility.Collapsed;
                    wnd.CacheServerButton.Visibility = Visibility.Collapsed;
                    wnd.OpenClassButton.Visibility = Visibility.Collapsed;
                    wnd.OpenClassTextBlock.Text = isAuthen ? "班级管理" : "我要开班";
                    wnd.LogoutButton.Visibility = Visibility.Collapsed;
                    wnd.RoleSwitchButton.Visibility = Visibility.Collapsed;
                }

                wnd.VersionRun.Text = version;

                // The switch button offers the role opposite to the current one; user types other
                // than Student and Teacher keep the text defined in XAML.
                switch (type)
                {
                    case VeldaRel.Common.UserType.Student:
                        wnd.RoleSwitchTextBlock.Text = SiteConst.RoleToTeacherStr;
                        break;
                    case VeldaRel.Common.UserType.Teacher:
                        wnd.RoleSwitchTextBlock.Text = SiteConst.RoleToStudentStr;
                        break;
                }
                // Stored before ShowDialog because ShowDialog blocks, and OnSwitchRole reads this
                // value while the window is open.
                wnd._userType = type;
                wnd.ShowDialog();
            }
            catch (Exception exc)
            {
                Toaster.Toast("出现异常：" + exc.Message);
                LogHelper.WriteException(exc);
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            this.Clear();
            this.Close();
        }

        #region 关于我们

        /// <summary>
        /// Returns from the about panel to the base menu by hiding every sub-panel.
        /// </summary>
        private void OnCompleteAboutUs(object sender, RoutedEventArgs e)
        {
            this.MoreInfoBaseGrid.Visibility = Visibility.Visible;
            this.AboutUsGrid.Visibility = Visibility.Collapsed;
            this.SystemInfoGrid.Visibility = Visibility.Collapsed;
            this.AccountSetGrid.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region 系统信息

        /// <summary>
        /// Returns from the notice panel to the base menu. Loads still in flight are then ignored,
        /// because their callback checks whether this panel is visible.
        /// </summary>
        private void OnCompleteSystemInfo(object sender, RoutedEventArgs e)
        {
            this.MoreInfoBaseGrid.Visibility = Visibility.Visible;
            this.AboutUsGrid.Visibility = Visibility.Collapsed;
            this.SystemInfoGrid.Visibility = Visibility.Collapsed;
            this.AccountSetGrid.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region 账户设置

        /// <summary>
        /// Returns from the account-settings panel to the base menu.
        /// </summary>
        private void OnCompleteAccountSet(object sender, RoutedEventArgs e)
        {
            this.MoreInfoBaseGrid.Visibility = Visibility.Visible;
            this.AboutUsGrid.Visibility = Visibility.Collapsed;
            this.SystemInfoGrid.Visibility = Visibility.Collapsed;
            this.AccountSetGrid.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// 退出登录
        /// </summary>
        private void OnLogout(object sender, RoutedEventArgs e)
        {
            // The token is read before the local logout calls, so the logout request sent below
            // carries the token of the session being ended.
            string token = App.UserConfigInfos().Token;
            App.ClearUserCourseManager();
            App.UserConfigInfos().Logout(false);

            // Pending commands in both managers are cleared before the logout command is started,
            // so the logout command itself is not among the commands being cleared.
            BusinessCommandManager.Instcane().Clear();

            BackgroudCommandManger.Instance().Clear();

            // The window closes right after posting, so the callback only turns the waiting layout
            // off again.
            this.PostNewLogoutCommand(token);
             
            Clear();
            this.Close();
            // The login page replaces the current root view once this dialog has closed.
            App.ViewContainer().Replace(new LoginPage());
        }

        private void OnModifyAccountInfo(object sender, RoutedEventArgs e)
        {
            ModifyUserInfoWindow.Show(Application.Current.MainWindow,
                                        App.UserConfigInfos().NickName,
                                        App.UserConfigInfos().AuthenPhone,
                                        App.UserConfigInfos().AuthenEmail);

            // Re-evaluated after the edit window is shown, so the label follows the current agency
            // and password flags.
            this.SetModifyButtonText();
        }

        /// <summary>
        /// 设置显示“修改资料”还是“账号验证”
        /// </summary>
        private void SetModifyButtonText()
        {
            // This is the same condition OnOpenClass uses to demand a password. An agency login
            // with no password set gets the verification label in opaque R255 G86 B0. Every other
            // case gets the modify label in opaque dark grey (R51 G51 B51).
            if (App.UserConfigInfos().IsAgencyLogin && !App.UserConfigInfos().IsSetPasswordByAgency)
            {
                ModifyAccountInfoButton.Content = "账号验证";

                Color color = new Color
                {
                    A = 255, R = 255, G = 86, B = 0
                };
                ModifyAccountInfoButton.Foreground = new SolidColorBrush(color);
            }
            else
            {
                ModifyAccountInfoButton.Content = "修改资料";
                Color color = new Color
                {
                    A = 255,
                    R = 51,
                    G = 51,
                    B = 51
                };
                ModifyAccountInfoButton.Foreground = new SolidColorBrush(color);
            }
        }

        private void OnCacheServer(object sender, RoutedEventArgs e)
        {
            // Passes the current cache-server switch and address so the config window opens with
            // the existing values.
            ConfigCacheServerWindow.Show(Application.Current.MainWindow,
                                App.UserConfigInfos().UseCacheServer,
                                App.UserConfigInfos().CacheServer);
        }

        private void PostNewLogoutCommand(string token)
        {
            this.ShowWaitingLayout(true);
            // The session token travels as UriParam to identify the session the server should end.
            CommandOfLogout cmd = new CommandOfLogout
            {
                UriParam = token,
            };
            cmd.NotifyResult += new Command.NotifyEventHandle(this.Logout_NotifyResult);

            BusinessCommandManager.Start(cmd);
        }

        private void Logout_NotifyResult(Command cmd)
        {
            // Runs for success and failure alike; the logout outcome is not otherwise inspected.
            this.ShowWaitingLayout(false);
        }
        
        private void OnLogin(object sender, RoutedEventArgs e)
        {
            // Same closing order as logout: release the notice list, close the dialog, then show
            // the login page.
            Clear();
            this.Close();
            App.ViewContainer().Replace(new LoginPage());
        }

        private void OnCheckUpdate(object sender, RoutedEventArgs e)
        {
            this.PostNewCheckVersionCommand();
        }

        /// <summary>
        /// 显示加载
        /// </summary>
        private void ShowWaitingLayout(bool visible)
        {
            // While a command is pending, ContentGrid is disabled so no second action can be
            // started. Every callback for a command posted with the waiting layout turns it off
            // again.
            if (visible)
            {
                this.LoadingWaiting.Visibility = Visibility.Visible;
                this.ContentGrid.IsEnabled = false;
            }
            else
            {
                this.LoadingWaiting.Visibility = Visibility.Collapsed;
                this.ContentGrid.IsEnabled = true;
            }
        }

        private void PostNewCheckVersionCommand()
        {
            this.ShowWaitingLayout(true);
            CommandOfCheckVersion cmd = new CommandOfCheckVersion();
            cmd.NotifyResult += new Command.NotifyEventHandle(this.CheckVersion_NotifyResult);

            BusinessCommandManager.Start(cmd);
        }

        private void CheckVersion_NotifyResult(Command cmd)
        {
            this.ShowWaitingLayout(false);
            // On failure the server's error text is toasted. On success the version model is
            // handed to the shared SoftVersionChecker, which then provides NeedUpdate,
            // ForceUpdate, Description and FileUrl.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                App.SoftVersionChecker().SetSoftVersionInfo((SoftwareVersionModel)cmd.Model);
                if (App.SoftVersionChecker().NeedUpdate)
                {                    
                    bool result = VersionUpdateWindow.Show(this, App.SoftVersionChecker().ForceUpdate,
                                                        App.SoftVersionChecker().Description,
                                                        App.SoftVersionChecker().FileUrl);

                    // Declining a forced update ends the program. Declining an optional update, or
                    // accepting either kind, leaves the app running.
                    if (result == false)
                    {
                        if (App.SoftVersionChecker().ForceUpdate)
                        {
                            App.ProgramEnvironment().EndProgram();
                        }
                    }
                    else
                    { 
                    }
                }
                else
                {
                    this.ToastMessage("当前已经是最新版本");
                }
            }
        }

        /// <summary>
        /// Uses AuthenAccount as the account whose login role the server should change.
        /// </summary>
        private void OnSwitchRole(object sender, RoutedEventArgs e)
        {
            if (this._userType == VeldaRel.Common.UserType.Teacher)
            {
                this.PostNewUpdateLoginRoleCommand(App.UserConfigInfos().AuthenAccount, VeldaRel.Common.UserType.Student);
            }
            else if (this._userType == VeldaRel.Common.UserType.Student)
            {
                this.PostNewUpdateLoginRoleCommand(App.UserConfigInfos().AuthenAccount, VeldaRel.Common.UserType.Teacher);
            }
        }

        private void PostNewIsNewInSystemNoticeCommand()
        {
            // The user Id is sent as UriParam, and on success the callback reads the command's
            // Model as a bool.
            CommandOfIsNewInSystemNotice cmd = new CommandOfIsNewInSystemNotice
            {
                UriParam = App.UserConfigInfos().Id,
            };
            cmd.NotifyResult += new Command.NotifyEventHandle(this.IsNewInSystemNotice_NotifyResult);

            BusinessCommandManager.Start(cmd);
        }

        private void IsNewInSystemNotice_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
            }
            else
            {
                bool hasNewInfo = (bool)cmd.Model;
            }
        }

        /// <summary>
        ///  角色切换
        /// </summary>
        private void PostNewUpdateLoginRoleCommand(string account, VeldaRel.Common.UserType type)
        {
            // The param object is kept on the command as UriParam, and the result callback reads
            // the requested role back from it.
            this.ShowWaitingLayout(true);
            UpdateLoginRoleParam param = new UpdateLoginRoleParam
                                             {
                                                 Account = account,
                                                 Type = type,
                                             };
            CommandOfUpdateLoginRole cmd = new CommandOfUpdateLoginRole()
                                             {
                                                 UriParam = param,
                                             };
			cmd.NotifyResult += new Command.NotifyEventHandle(this.UpdateLoginRole_NotifyResult);

            BusinessCommandManager.Start(cmd);
        }

        private void UpdateLoginRole_NotifyResult(Command cmd)
        {
            // A failed switch only toasts the error; the dialog stays open and the stored role is
            // unchanged.
            this.ShowWaitingLayout(false);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
				//通知更新登录角色
                this.Clear();
                this.Close();

                // The new role comes from the request that was sent, not from the server response.
                // It is written to the user config before the matching page is shown.
                UpdateLoginRoleParam param = (UpdateLoginRoleParam)cmd.UriParam;
                App.UserConfigInfos().UserType = param.Type;
                VeldaRel.Common.UserType newRole = param.Type;
                NavigateTo(newRole);
            }
        }

        /// <summary>
        /// Replaces the root view with the page for the role; other user types cause no navigation.
        /// </summary>
        private void NavigateTo(VeldaRel.Common.UserType type)
        {
            switch (type)
            {
                case VeldaRel.Common.UserType.Teacher:
                    App.ViewContainer().Replace(new TeacherPage());
                    break;
                case VeldaRel.Common.UserType.Student:
                    App.ViewContainer().Replace(new StudentPage());
                    break;
            }
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        private void OnClearCache(object sender, RoutedEventArgs e)
        {
            ClearCacheWindow.Show();
        }

        #region 关于我们
        /// <summary>
        /// Opens the about panel in place of the base menu; OnCompleteAboutUs returns to the menu.
        /// </summary>
        private void OnAboutUs(object sender, RoutedEventArgs e)
        {
            this.MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            this.AboutUsGrid.Visibility = Visibility.Visible;
            this.SystemInfoGrid.Visibility = Visibility.Collapsed;
        }

        private void OnGoOfficialWebsite(object sender, RoutedEventArgs e)
        {
            // Browser.OpenLink reports failure by returning false, and the address that failed is
            // shown to the user.
            if (!Browser.OpenLink(SiteConst.OfficialWebsite))
            {
                MessageBox.Show(this, "打开网址失败:" + SiteConst.OfficialWebsite);
            }
        }
        
        private void OnLookUserAgreement(object sender, RoutedEventArgs e)
        {
            if (!Browser.OpenLink(SiteConst.UserProtocol))
            {
                ToastMessage("打开用户协议失败");
            }
        }
        #endregion

        /// <summary>
        /// Toasts are anchored to this window; the static Show uses the overload without a window,
        /// because the dialog may never have been created.
        /// </summary>
        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }

        /// <summary>
        /// 开班
        /// </summary>
        private void OnOpenClass(object sender, RoutedEventArgs e)
        {
            //第一次通过代理商账户登录需要设置账户密码
            if (App.UserConfigInfos().IsAgencyLogin && !App.UserConfigInfos().IsSetPasswordByAgency)
            {
                // A first agency login must set a password first; if that window returns false,
                // the authentication check is never sent.
                if (!SetWkAccountPasswordWindow.Show())
                {
                    return;
                }
            }
            this.PostNewGetIsAuthenCommand(App.UserConfigInfos().AuthenAccount);
        }

        private void PostNewGetIsAuthenCommand(string account)
        {
            // Unlike the other commands, this one shows no waiting layout, so the window stays
            // usable while the check is pending.
            CommandOfGetIsAuthen cmd = new CommandOfGetIsAuthen()
            {
                UriParam = account,
            };
            cmd.NotifyResult += new Command.NotifyEventHandle(this.GetIsAuthen_NotifyResult);

            BusinessCommandManager.Start(cmd);
        }

        private void GetIsAuthen_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                AccountAuthenModel model = (AccountAuthenModel)cmd.Model;
                // The integer state is stored as AuthenState. The value 2 is the only one treated
                // as authenticated: it relabels the button and opens the class page. Any other
                // value is shown in AuthenWindow with the server's reason, and confirming it opens
                // the verification page.
                App.UserConfigInfos().Authen = (AuthenState)model.IsAuthen;
                if (model.IsAuthen == 2)
                {
                    this.OpenClassTextBlock.Text = "班级管理";
                    this.GoToOpenClass();
                }
                else
                {
                    bool result = AuthenWindow.Show(this, (AuthenState)model.IsAuthen, model.Reason);
                    if (result)
                    {
                        this.GoToAuthenAccount();
                    }
                }
            }
        }

        private void GoToAuthenAccount()
        {
            // The verification URL carries the account as is and the encrypted password, which is
            // URL-converted before it is appended as ptype.
            string account = App.UserConfigInfos().AuthenAccount;
            string password = App.UserConfigInfos().Password;
            password = DesEncrypt.Encrypt(password);
            string url = RootUrlListModel.AccountAuthenUrl + "?SignIn_Type=3&Account=" + account + "&ptype="
                         + DradarelStringConverter.GetUrlUtf8String(password);

            if (!Browser.OpenLink(url))
            {
                MessageBox.Show(this, "打开网址失败:" + url);
            }
        }

        private void GoToOpenClass()
        {
            // Built the same way as the verification URL, but against OpenClassUrl and with a
            // lower-case account parameter.
            string account = App.UserConfigInfos().AuthenAccount;
            string password = App.UserConfigInfos().Password;
            password = DesEncrypt.Encrypt(password);
            string url = RootUrlListModel.OpenClassUrl + "?account=" + account + "&ptype="
                + DradarelStringConverter.GetUrlUtf8String(password);

            if (!Browser.OpenLink(url))
            {
                MessageBox.Show(this, "打开网址失败:" + url);
            }
        }

        /// <summary>
        /// Opening the notice panel clears the new-notice flag, shows the loading layout and
        /// requests page 1 with the view model's page size.
        /// </summary>
        private void OnSystemInfo(object sender, RoutedEventArgs e)
        {
            App.UserConfigInfos().HasNewNotice = false;
            this.MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            this.AboutUsGrid.Visibility = Visibility.Collapsed;
            this.SystemInfoGrid.Visibility = Visibility.Visible;
            this.ShowLoadStateLayout(LoadState.Loading);
            this.PostNewLoadSystemNoticeListCommand(HandleType.FirstLoad, App.UserConfigInfos().Id, 1, this._listModel.OnePageSize);
        }

        private void PostNewLoadSystemNoticeListCommand(HandleType type, int accountId, int pageIndex, int pageSize)
        {
            CommandOfLoadSystemNoticeList cmd = new CommandOfLoadSystemNoticeList
            {
                HandleType = type,
                DeliveryParam = new LoadSystemNoticeParams
                {
                    AccountId = accountId,
                    PageIndex = pageIndex,
                    PageSize = pageSize
                }
            };

            cmd.NotifyResult += new Command.NotifyEventHandle(this.LoadSystemNoticeList_NotifyResult);
            BusinessCommandManager.Start(cmd);
        }

        private void LoadSystemNoticeList_NotifyResult(Command cmd)
        {
            // A result that arrives after the user has left the notice panel is dropped entirely,
            // and the viewer is not notified.
            if (this.SystemInfoGrid.Visibility == Visibility.Collapsed)
            {
                return;
            }

            // The viewer is told every outcome, including failure, so its own refresh or load-more
            // state always ends.
            this.SystemInfoIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches the panel to the failed layout; a failed
                // refresh or load-more keeps the items already shown and only toasts.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    this.ShowLoadStateLayout(LoadState.Failed);
                }

                this.ToastMessage(cmd.GetErrorMessage());
                return;
            }

            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    this.ShowLoadStateLayout(LoadState.Success);
                    IList<SystemNoticeModel> items = ((PagedList<SystemNoticeModel>)cmd.Model).Items;
                    // The list is reset before the first page is added. An empty or null page
                    // leaves the list empty and only shows a toast.
                    this._listModel.Reset();
                    if (items == null || items.Count == 0)
                    {
                        this.ToastMessage("暂无通知列表");
                        return;
                    }
                    this._listModel.AddNotice(items);
                    break;
                case HandleType.Refresh:
                    IList<SystemNoticeModel> refreshItems = ((PagedList<SystemNoticeModel>)cmd.Model).Items;
                    // A refresh replaces the whole list with page 1.
                    this._listModel.Reset();
                    this._listModel.AddNotice(refreshItems);
                    break;
                case HandleType.IncreaseLoad:
                    IList<SystemNoticeModel> addItems = ((PagedList<SystemNoticeModel>)cmd.Model).Items;
                    // A load-more appends the next page after the existing items.
                    this._listModel.AddNotice(addItems);
                    break;
            }
        }

        /// <summary>
        /// The loading flag is passed to the control's SetLayoutState; null leaves the current
        /// layout and changes only visibility.
        /// </summary>
        private void ShowLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                this.NoticeListLoadWaiting.SetLayoutState((bool)loading);
            }

            this.NoticeListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            // Loading shows the control in loading mode, Failed shows it in non-loading mode, and
            // Success hides it.
            switch (state)
            {
                case LoadState.Loading:
                    this.ShowLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    this.ShowLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    this.ShowLoadWaiting(false, null);
                    break;
            }
        }

        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // The viewer asks for a refresh or for the next page; any other action is ignored.
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    this.RefreshNoticeList();
                    break;
                case LoadAction.Increase:
                    this.IncreaseNoticeList();
                    break;
            }
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void RefreshNoticeList()
        {
            this.PostNewLoadSystemNoticeListCommand(HandleType.Refresh, App.UserConfigInfos().Id, 1, this._listModel.OnePageSize);
        }

        /// <summary>
        /// 增量加载
        /// </summary>
        private void IncreaseNoticeList()
        {
            // The next page is requested from the view model's PageIndex. For example, with
            // PageIndex 2 this asks for page 3 at the same page size.
            this.PostNewLoadSystemNoticeListCommand(HandleType.IncreaseLoad, App.UserConfigInfos().Id, this._listModel.PageIndex + 1, this._listModel.OnePageSize);
        }

        /// <summary>
        /// Retries the first load from page 1; unlike OnSystemInfo, it neither sets the loading
        /// layout nor clears the notice flag.
        /// </summary>
        private void OnTryLoad()
        {
            this.PostNewLoadSystemNoticeListCommand(HandleType.FirstLoad, App.UserConfigInfos().Id, 1, this._listModel.OnePageSize);
        }

        #region 账户设置

        /// <summary>
        /// The binding list is reloaded every time this panel is opened.
        /// </summary>
        private void OnAccountSet(object sender, RoutedEventArgs e)
        {
            this.MoreInfoBaseGrid.Visibility = Visibility.Collapsed;
            this.AboutUsGrid.Visibility = Visibility.Collapsed;
            this.SystemInfoGrid.Visibility = Visibility.Collapsed;
            this.AccountSetGrid.Visibility = Visibility.Visible;
            this.PostNewLoadThirdinfoListCommand(App.UserConfigInfos().Id);
        }

        private void PostNewLoadThirdinfoListCommand(int accountId)
        {
            // The old entries are removed and the whole window is disabled until the callback
            // re-enables it, so the panel never shows stale or partial data.
            this._bindingInfoViewModel.Reset();
            this.ShowBindingLoadStateLayout(LoadState.Loading);
            this.IsEnabled = false;
            this.BindingAreaGrid.Visibility = Visibility.Collapsed;
            CommandOfLoadThirdinfoList cmd = new CommandOfLoadThirdinfoList
            {
                DeliveryParam = new ThirdBindingInfoParams
                {
                    AccountId = accountId,
                    PageIndex = 1,
                    PageSize = Int32.MaxValue
                }
            };

            cmd.NotifyResult += new Command.NotifyEventHandle(this.LoadThirdinfoList_NotifyResult);
            BusinessCommandManager.Start(cmd);
        }

        private void LoadThirdinfoList_NotifyResult(Command cmd)
        {
            // The binding area and the window are re-enabled before the result is checked, so a
            // failure cannot leave the window locked.
            this.BindingAreaGrid.Visibility = Visibility.Visible;
            this.IsEnabled = true;
            this.SystemInfoIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                this.ShowBindingLoadStateLayout(LoadState.Failed);
                this.ToastMessage(cmd.GetErrorMessage());
                return;
            }

            this.ShowBindingLoadStateLayout(LoadState.Success);
            IList<AgencyBindingInfoModel> items = ((PagedList<AgencyBindingInfoModel>)cmd.Model).Items;
            // Entries are added after the Reset done when the request was posted, so the list
            // matches this response.
            this._bindingInfoViewModel.Add(items);
        }

        private void OnTryLoadBindingInfo()
        {
            this.PostNewLoadThirdinfoListCommand(App.UserConfigInfos().Id);
        }

        private void ShowBindingLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    this.ShowBindingLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    this.ShowBindingLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    this.ShowBindingLoadWaiting(false, null);
                    break;
            }
        }

        private void ShowBindingLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                this.BindingInfoListLoadWaiting.SetLayoutState((bool)loading);
            }

            this.BindingInfoListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnUnbindingWkAccount(object sender, RoutedEventArgs e)
        {
            // Each list button carries its item view model in Tag; a click on anything else does
            // nothing.
            AgencyAccountBindingInfoItemViewModel param = ((Button)sender).Tag as AgencyAccountBindingInfoItemViewModel;
            if (param == null)
            {
                return;
            }

            // The dialog is hidden while the unbind window is open and shown again afterwards,
            // unless the unbind ends the session.
            this.Hide();

            bool? result = UnbindingWkAccountWindow.Show(param);
            // Only an explicit true removes the entry; false and null leave the list as it was.
            if (result != null && result == true)
            {
                this._bindingInfoViewModel.Items.Remove(param);
                // Unbinding the agency account the user is logged in with ends the session. It
                // uses the same steps as OnLogout, except that Logout is called with true and
                // before the user course manager is cleared.
                if (App.UserConfigInfos().IsAgencyLogin && App.UserConfigInfos().AgencyAccount == param.AgencyAccount)
                {
                    string token = App.UserConfigInfos().Token;
                    App.UserConfigInfos().Logout(true);
                    App.ClearUserCourseManager();
                    BusinessCommandManager.Instcane().Clear();
                    BackgroudCommandManger.Instance().Clear();
                    this.PostNewLogoutCommand(token);
                    this.Clear();
                    this.Close();
                    App.ViewContainer().Replace(new LoginPage());
                    return;
                }
            }

            // Reached when the unbind was cancelled or did not affect the current login, so the
            // dialog reappears.
            this.Show();
        }

        #endregion

    }
}
