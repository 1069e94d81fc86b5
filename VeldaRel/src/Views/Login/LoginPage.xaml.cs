/*
 * Drives the login screen in two modes: normal account login, and agency login with an agency
 * code. Each mode has its own grid, chosen by the persisted IsAgencyLogin setting. Input is
 * checked for protocol agreement and blank fields, then handed to an AccountLogger whose Progress,
 * NotifyAdvert, NotifyFailed and NotifySuc events drive the hint panel, an advertisement overlay
 * and navigation. A successful login replaces this view with the teacher, student or guest page,
 * or first shows a role picker whose choice is sent to the server. _navigateType and _canIntoRole
 * hold the pending destination so navigation blocked by a showing advert can resume when the
 * advert's EndGuide fires.
 */
using System.Windows.Controls;
using VeldaRel.Bridger.Common;
using VeldaRel.Business.Account;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.Upload;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Utils.Advert;
using VeldaRel.ViewModel.Account;
using VeldaRel.Views.Common.More;
using VeldaRel.Views.Container;
using VeldaRel.Views.Guest;
using VeldaRel.Views.Student;
using VeldaRel.Views.Teacher;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// LoginPage.xaml 的交互逻辑
    /// </summary>
    public partial class LoginPage : UserControl
    {
        /// <summary>
        /// Set by PrepareNavigateTo and cleared by OnLogin and OnAgencyLogin. EndGuide only
        /// navigates while it is true, so an advert closing during a fresh login attempt does not
        /// jump to an earlier destination.
        /// </summary>
        private bool _canIntoRole;
        /// <summary>
        /// Destination remembered for a navigation that CanNavigateTo deferred. The EndGuide
        /// handler replays it later.
        /// </summary>
        private DradarelClientType _navigateType;
        /// <summary>
        /// Records which input field the shared dropdown popup is serving, so
        /// AccountListBox_SelectionChanged knows which boxes to fill.
        /// </summary>
        private DropDataType _dropType;
        /// <summary>
        /// Overlay added to ViewManager on demand. It is null whenever no advert is shown;
        /// HideAdvertisementControl resets it together with _advertImageViewModel.
        /// </summary>
        private AdvertisementControl _advertisementControl;
        private AdvertImageViewModel _advertImageViewModel;
        private DropdownListPopup _dropdownListPopup;
        /// <summary>
        /// Mirrors the popup's open state from its Opened and Closed events. The three dropdown
        /// buttons use it to decide between Show and Hide.
        /// </summary>
        private bool _droped;
        /// <summary>
        /// Set true on Loaded and false on Unloaded.
        /// </summary>
        private bool _addUserGuide;
        private RoleSwitchControl _roleSwitchControl;

        /// <summary>
        /// Debounces agency code edits. Each non-blank edit calls Start, and the tick sends a
        /// server lookup for whatever the box holds at that moment.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(200);
        /// <summary>
        /// Runs the login requests and reports back only through the four events wired up in the
        /// constructor.
        /// </summary>
        private readonly AccountLogger _logger = new AccountLogger();

        public LoginPage()
        {
            InitializeComponent();

            // The tick handler reads AgencyCodeBox at tick time rather than capturing a value, so
            // only the latest text is looked up.
            _delayTimer.TimerTick += _delayTimer_TimerTick;

            // The subscriptions below are the only way the page learns how a login attempt went.
            // They must be in place before ConfigUserLoginInfos can trigger an auto-login on
            // Loaded.
            _logger.Progress += _manager_Progress;
            _logger.NotifyAdvert += _manager_NotifyAdvert;
            _logger.NotifyFailed += _manager_NotifyFailed;
            _logger.NotifySuc += _manager_NotifySuc;
        }

        /// <summary>
        /// Both the advert and the hint are dropped first. Clearing the advert view model makes
        /// CanNavigateTo pass, so the navigation below happens immediately instead of waiting for
        /// EndGuide.
        /// </summary>
        private void _manager_NotifySuc(UserType type)
        {
            HideAdvert();

            HideHint();

            if (type == UserType.Teacher)
            {
                PrepareNavigateTo(DradarelClientType.Teacher);
            }
            else if (type == UserType.Student)
            {
                PrepareNavigateTo(DradarelClientType.Student);
            }
            else
            {
                // Any user type other than Teacher or Student must pick a role; the choice comes
                // back through RoleSwitchControl_OnNotifyRoleSwitch.
                ShowRoleSwitch();
            }
        }

        private void _manager_NotifyFailed(string msg)
        {
            HideAdvert();

            HideHint();

            // A blank failure message hides the advert and hint without showing a toast.
            if (!string.IsNullOrWhiteSpace(msg))
            {
                ToastMessage(msg);
            }
        }

        private void _manager_NotifyAdvert(SchoolImageListModel model)
        {
            // A null model makes the comparison false, so nothing happens. Otherwise a non-null
            // result from Select for this school is shown at once, and Load is given the whole
            // model whether or not Select found anything.
            if (model?.ImageList.Count > 0)
            {
                UserAdvert ua = AdvertManager.Instance().Select(model.SchoolId);

                if (ua != null)
                {
                    // Creates the overlay and its view model before SetAdvert, because
                    // _advertImageViewModel is null until ShowAdvertisementControl runs.
                    ShowAdvertisementControl();

                    _advertImageViewModel.SetAdvert(ua);
                }

                AdvertManager.Instance().Load(model);
            }
        }


        private void _manager_Progress(string msg)
        {
            ShowHintMessage(msg);
        }

        /// <summary>
        /// Fires after the debounce delay set up in AgencyCodeBox_OnTextChanged. The server reply
        /// is checked against the box text again in GetThirdName_NotifyResult.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            string agencyCode = AgencyCodeBox.Text.Trim();

            PostNewGetThirdNameCommand(agencyCode);

            return true;
        }

        #region 广告窗口
        private void ShowAdvertisementControl()
        {
            // The null check keeps a second advert notification from adding a second overlay or
            // subscribing EndGuide twice.
            if (_advertisementControl == null)
            {
                _advertisementControl = ViewManager.Instance().Add<AdvertisementControl>();

                _advertImageViewModel = new AdvertImageViewModel();
                _advertImageViewModel.EndGuide += _advertImageViewModel_EndGuide;

                _advertisementControl.DataContext = _advertImageViewModel.Model;
            }
        }

        /// <summary>
        /// Called when the advert finishes. It resumes a navigation that CanNavigateTo blocked, but
        /// only if a login or guest choice has already set _canIntoRole.
        /// </summary>
        private void _advertImageViewModel_EndGuide()
        {
            if (!_canIntoRole)
            {
                return;
            }

            NavigateTo(_navigateType);
        }

        private void HideAdvertisementControl()
        {
            if (_advertisementControl != null)
            {
                // Removes the view, unsubscribes, closes the view model and nulls both fields.
                // Nulling them lets a later ShowAdvertisementControl start fresh and lets
                // CanNavigateTo succeed.
                ViewManager.Instance().Remove(_advertisementControl);

                _advertImageViewModel.EndGuide -= _advertImageViewModel_EndGuide;

                _advertImageViewModel.Close();
                _advertImageViewModel = null;
                _advertisementControl = null;
            }
        }
        #endregion

        #region 账号输入框对应的下拉列表
        /// <summary>
        /// Lazily creates the one popup shared by the account, agency code and agency account
        /// fields. Handlers must call this before SetDropdownListPopupType, which uses the field
        /// directly.
        /// </summary>
        private DropdownListPopup DropdownListPopup()
        {
            if (_dropdownListPopup == null)
            {
                _dropdownListPopup = new DropdownListPopup
                {
                    StaysOpen = false,
                    PlacementTarget = AccountBorder,
                    Placement = PlacementMode.Bottom,
                    Width = 344,
                    Height = 192
                };

                _dropdownListPopup.Opened += _dropdownListPopup_Opened;
                _dropdownListPopup.Closed += _dropdownListPopup_Closed;

                _dropdownListPopup.AccountListBox.SelectionChanged += AccountListBox_SelectionChanged;
            }

            return _dropdownListPopup;
        }

        /// <summary>
        /// Moves the shared popup under the field it now serves and records that field in _dropType
        /// for the selection handler.
        /// </summary>
        private void SetDropdownListPopupType(DropDataType type)
        {
            _dropType = type;

            switch (type)
            {
                case DropDataType.Account:
                    _dropdownListPopup.PlacementTarget = AccountBorder;
                    break;
                case DropDataType.AgencyCode:
                    _dropdownListPopup.PlacementTarget = AgencyCodeBorder;
                    break;
                case DropDataType.AgencyAccount:
                    _dropdownListPopup.PlacementTarget = AgencyAccountBorder;
                    break;
            }
        }

        private void AccountListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast assumes every list source supplies AccountLoginInfoViewModel items.
            // SelectedItem is null when the selection is cleared, so that case returns early.
            AccountLoginInfoViewModel vm = (AccountLoginInfoViewModel)((ListBox)sender).SelectedItem;

            if (vm == null) return;

            // For agency codes the Account property holds the code, and no password is filled. The
            // two account modes fill both the account and password boxes.
            switch (_dropType)
            {
                case DropDataType.Account:
                    UserAccountBox.Text = vm.Account;
                    PasswordBox.Password = vm.Password;
                    break;
                case DropDataType.AgencyCode:
                    AgencyCodeBox.Text = vm.Account;
                    break;
                case DropDataType.AgencyAccount:
                    AgencyAccountBox.Text = vm.Account;
                    AgencyPasswordBox.Password = vm.Password;
                    break;
            }

            // Hiding raises Closed, which resets _droped and swaps the drop and fold buttons back.
            _dropdownListPopup.Hide();
        }

        private void _dropdownListPopup_Closed(object sender, EventArgs e)
        {
            _droped = false;

            DropAccountButton.Visibility = Visibility.Visible;
            FoldAccountButton.Visibility = Visibility.Hidden;
        }

        private void _dropdownListPopup_Opened(object sender, EventArgs e)
        {
            _droped = true;

            DropAccountButton.Visibility = Visibility.Hidden;
            FoldAccountButton.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// The same button toggles the popup. While it is open, _droped is true and the click
        /// closes it instead of reopening it with a new AccountDropdownSource.
        /// </summary>
        private void OnDropdownAccountList(object sender, RoutedEventArgs e)
        {
            DropdownListPopup popup = DropdownListPopup();

            if (!_droped)
            {
                SetDropdownListPopupType(DropDataType.Account);

                popup.Show(new AccountDropdownSource());
            }
            else
            {
                popup.Hide();
            }
        }

        private void OnFoldAccountList(object sender, RoutedEventArgs e)
        {
            DropdownListPopup popup = DropdownListPopup();

            popup.Hide();
        }
        #endregion

        private void OnClearPassword(object sender, RoutedEventArgs e)
        {
            PasswordBox.Clear();

            // Focus is queued at Background priority so it runs after the dispatcher's pending
            // layout and input work. The same pattern is used for every deferred focus change on
            // this page.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                Keyboard.Focus(PasswordBox);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Resets the pending destination before a new attempt, so a late EndGuide from an earlier
        /// advert cannot navigate on stale state.
        /// </summary>
        private void OnLogin(object sender, RoutedEventArgs e)
        {
            _navigateType = DradarelClientType.None;
            _canIntoRole = false;

            Login();
        }

        private void Login()
        {
            // Checks run in order: protocol agreement, then a non-blank trimmed account, then a
            // non-blank password. The first failure shows a toast and stops.
            if (!checkProtocol())
            {
                return;
            }

            string account = UserAccountBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(account))
            {
                ToastMessage("请输入您的账号.");

                return;
            }

            // The password is not trimmed, unlike the account, but a whitespace-only password is
            // still rejected.
            string password = PasswordBox.Password;

            if (string.IsNullOrWhiteSpace(password))
            {
                ToastMessage("请输入您的密码.");

                return;
            }

            _logger.Login(account, password);
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message);
        }

        private void OnGetPassword(object sender, RoutedEventArgs e)
        {
            GetPasswordWindow.Show(Application.Current.MainWindow);
        }

        /// <summary>
        /// Switching to agency mode persists the mode and wipes the saved normal password, so the
        /// next start will not auto-login with normal credentials.
        /// </summary>
        private void OnGoAgencyLogin(object sender, RoutedEventArgs e)
        {
            UserConfigInfos.Instance().IsAgencyLogin = true;
            UserConfigInfos.Instance().SaveIsAgencyLogin();
            UserConfigInfos.Instance().Password = string.Empty;
            UserConfigInfos.Instance().SaveNormalLoginInfo();

            NormalLoginGrid.Visibility = Visibility.Hidden;
            AgencyLoginGrid.Visibility = Visibility.Visible;

            SetDefaultFocusInAgencyLogin();
        }

        private void OnNavigateGuest(object sender, RoutedEventArgs e)
        {
            PrepareNavigateTo(DradarelClientType.Guest);
        }

        /// <summary>
        /// Stores the destination and sets _canIntoRole before NavigateTo, so that if the advert
        /// blocks navigation, EndGuide can replay it. The play record manager gets the current user
        /// id and client type first.
        /// </summary>
        private void PrepareNavigateTo(DradarelClientType type)
        {
            _navigateType = type;
            _canIntoRole = true;

            DradarelPlayRecordManager manager = DradarelPlayRecordManager.Instance();

            manager.SetCurrentUserId(UserConfigInfos.Instance().Id, type);

            NavigateTo(type);
        }

        /// <summary>
        /// Returns without doing anything while CanNavigateTo is false. For Guest this can happen
        /// because OnNavigateGuest does not hide the advert beforehand.
        /// </summary>
        private void NavigateTo(DradarelClientType type)
        {
            if (!CanNavigateTo()) return;

            HideAdvert();

            // Replace swaps this page out for the role's page. None, and any type not listed,
            // leaves the login page in place.
            switch (type)
            {
                case DradarelClientType.Teacher:
                    ViewManager.Instance().Replace(new TeacherPage());
                    break;
                case DradarelClientType.Student:
                    ViewManager.Instance().Replace(new StudentPage());
                    break;
                case DradarelClientType.Guest:
                    ViewManager.Instance().Replace(new GuestPage());
                    break;
                case DradarelClientType.None:
                    return;
            }
        }

        private bool CanNavigateTo()
        {
            // Navigation is blocked only while an advert view model exists and reports HadAdvert.
            // A missing view model counts as not blocking.
            if (_advertImageViewModel?.HadAdvert ?? false) return false;

            return true;
        }

        private void LoginPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!_addUserGuide)
            {
                _addUserGuide = true;
            }

            // Runs on every Loaded event; the first-start logic inside is guarded by
            // FirstAutoLogin.
            ConfigUserLoginInfos();
        }

        private void LoginPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!_addUserGuide) return;
            _addUserGuide = false;
        }

        /// <summary>
        /// The hint stays visible until UpdateLoginRole_NotifyResult hides it on either outcome.
        /// </summary>
        private void PostNewUpdateLoginRoleCommand(string account, UserType type)
        {
            ShowHintMessage("正在通知服务器更换角色");

            CommandOfUpdateLoginRole cmd = new CommandOfUpdateLoginRole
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
            // Only Failed counts as failure; any other LoadResult is treated as success.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                UpdateLoginRoleParam param = (UpdateLoginRoleParam)cmd.UriParam;
                // The chosen role is saved before navigating. A type other than Teacher or Student
                // only hides the hint and stays on this page.
                UserConfigInfos.Instance().UserType = param.Type;

                HideHint();

                UserType type = param.Type;
                if (type == UserType.Teacher)
                {
                    PrepareNavigateTo(DradarelClientType.Teacher);
                }
                else if (type == UserType.Student)
                {
                    PrepareNavigateTo(DradarelClientType.Student);
                }
            }
        }

        /// <summary>
        /// 每次启动时先尝试自动登录
        /// </summary>
        private void ConfigUserLoginInfos()
        {
            // Must run before the auto-login check below, because it fills the password boxes from
            // saved settings and NeedCheckVersion reads those boxes.
            SwitchLoginPage();

            //检测到该机器第一次使用 则提示用户阅读并同意协议
            if (!UserConfigInfos.Instance().FirstAutoLogin) return;

            // Cleared at once, so later Loaded events on this page never repeat the first-start
            // branch.
            UserConfigInfos.Instance().FirstAutoLogin = false;

            if (App.IsWebPlay)
            {
                ((MainWindow)Application.Current.MainWindow).Play();
            }
            else if (UserConfigInfos.Instance().IsNotifyProtocol)
            {
                // When the protocol notice is shown, auto-login is skipped for this start and both
                // checkboxes are synced to the saved agreement.
                AgreeProtocolWindow.Show(Application.Current.MainWindow);

                ProtocolPolicyControl.ProtocolCheckBox.IsChecked = UserConfigInfos.Instance().IsAgreeProtocol;
                AgencyProtocolPolicyControl.ProtocolCheckBox.IsChecked = UserConfigInfos.Instance().IsAgreeProtocol;
            }
            else
            {
                // Auto-login runs only when a saved password was restored for the active mode, and
                // still requires protocol agreement. It reads the boxes directly and skips the
                // blank-field toasts of Login and AgencyLogin.
                if (NeedCheckVersion())
                {
                    if (!checkProtocol())
                    {
                        return;
                    }

                    if (UserConfigInfos.Instance().IsAgencyLogin)
                    {
                        _logger.Login(AgencyCodeBox.Text.Trim(), AgencyAccountBox.Text.Trim(), AgencyPasswordBox.Password);
                    }
                    else
                    {
                        _logger.Login(UserAccountBox.Text.Trim(), PasswordBox.Password);
                    }
                }
            }
        }

        /// <summary>
        /// 是否已保存密码可自动登录
        /// </summary>
        private bool NeedCheckVersion()
        {
            // Only the password box of the active mode is checked. A saved normal password does
            // not count in agency mode, and the reverse also holds.
            if (UserConfigInfos.Instance().IsAgencyLogin && !string.IsNullOrWhiteSpace(AgencyPasswordBox.Password))
            {
                return true;
            }
            else if (!UserConfigInfos.Instance().IsAgencyLogin && !string.IsNullOrWhiteSpace(PasswordBox.Password))
            {
                return true;
            }

            return false;
        }

        private void SwitchLoginPage()
        {
            // Fills the active mode's fields and sets its focus, then shows that mode's grid and
            // hides the other.
            if (UserConfigInfos.Instance().IsAgencyLogin)
            {
                SetDefaultFocusInAgencyLogin();

                NormalLoginGrid.Visibility = Visibility.Hidden;
                AgencyLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                SetDefaultFocusInNormalLogin();

                NormalLoginGrid.Visibility = Visibility.Visible;
                AgencyLoginGrid.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// 设置普通登录的默认焦点
        /// </summary>
        private void SetDefaultFocusInNormalLogin()
        {
            // Both checkboxes are set in either mode, so switching modes shows the same agreement
            // state.
            bool agreeProtocol = UserConfigInfos.Instance().IsAgreeProtocol;

            ProtocolPolicyControl.ProtocolCheckBox.IsChecked = agreeProtocol;
            AgencyProtocolPolicyControl.ProtocolCheckBox.IsChecked = agreeProtocol;

            string account = UserConfigInfos.Instance().Account;
            UserAccountBox.Text = account;
            // With no saved account, focus goes to the account box with the caret at the end.
            // Otherwise the saved password is restored and focus goes to the password box.
            if (string.IsNullOrWhiteSpace(account))
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Keyboard.Focus(UserAccountBox);

                    UserAccountBox.Select(UserAccountBox.Text.Length, 0);
                }), DispatcherPriority.Background);
            }
            else
            {
                PasswordBox.Password = UserConfigInfos.Instance().Password;

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Keyboard.Focus(PasswordBox);
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 设置机构登录的默认焦点
        /// </summary>
        private void SetDefaultFocusInAgencyLogin()
        {
            bool agreeProtocol = UserConfigInfos.Instance().IsAgreeProtocol;

            ProtocolPolicyControl.ProtocolCheckBox.IsChecked = agreeProtocol;
            AgencyProtocolPolicyControl.ProtocolCheckBox.IsChecked = agreeProtocol;

            string agencyCode = UserConfigInfos.Instance().AgencyCode;
            AgencyCodeBox.Text = agencyCode;

            // Shows the locally known agency name, or clears it, straight away without waiting for
            // the server.
            GetAgencyNameByCode(agencyCode);

            // Focus goes to the first empty field, working through code, account and password; the
            // saved password is only restored when both code and account exist.
            if (string.IsNullOrWhiteSpace(agencyCode))
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Keyboard.Focus(AgencyCodeBox);

                    UserAccountBox.Select(AgencyCodeBox.Text.Length, 0);
                }), DispatcherPriority.Background);
            }
            else
            {
                string agencyAccount = UserConfigInfos.Instance().AgencyAccount;
                AgencyAccountBox.Text = agencyAccount;

                if (string.IsNullOrWhiteSpace(agencyAccount))
                {
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Keyboard.Focus(AgencyAccountBox);

                        UserAccountBox.Select(AgencyAccountBox.Text.Length, 0);
                    }), DispatcherPriority.Background);
                }
                else
                {
                    AgencyPasswordBox.Password = UserConfigInfos.Instance().AgencyPassword;

                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        Keyboard.Focus(AgencyPasswordBox);
                    }), DispatcherPriority.Background);
                }
            }
        }
        /// <summary>
        /// Shares one panel with Progress messages and the role update notice. HideHint only hides
        /// it and leaves the old text in place.
        /// </summary>
        private void ShowHintMessage(string message)
        {
            HintTextBlock.Text = message;
            HintGrid.Visibility = Visibility.Visible;
        }
        private void HideHint()
        {
            HintGrid.Visibility = Visibility.Hidden;
        }

        private void HideAdvert()
        {
            HideAdvertisementControl();
        }

        /// <summary>
        /// Enter in the account box moves focus to the password box; Enter there logs in.
        /// </summary>
        private void UserAccountBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Keyboard.Focus(PasswordBox);
                }), DispatcherPriority.Background);
            }
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Calls Login directly rather than OnLogin, so _navigateType and _canIntoRole keep
                // their current values.
                Login();
            }
        }

        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboard.Instance().TryRun();
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the content grid from scrolling focused elements
            // into view.
            e.Handled = true;
        }

        private void ContentGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void ShowRoleSwitch()
        {
            // The null check keeps repeated success notifications from stacking role pickers or
            // duplicating the subscription.
            if (_roleSwitchControl == null)
            {
                _roleSwitchControl = ViewManager.Instance().Add<RoleSwitchControl>();
                _roleSwitchControl.NotifyRoleSwitch += RoleSwitchControl_OnNotifyRoleSwitch;
            }
        }

        private void HideRoleSwitch()
        {
            if (_roleSwitchControl != null)
            {
                // Removes the view and unsubscribes before nulling, so a later ShowRoleSwitch
                // creates a fresh control.
                ViewManager.Instance().Remove(_roleSwitchControl);

                _roleSwitchControl.NotifyRoleSwitch -= RoleSwitchControl_OnNotifyRoleSwitch;

                _roleSwitchControl = null;
            }
        }

        private void RoleSwitchControl_OnNotifyRoleSwitch(UserType type)
        {
            HideRoleSwitch();

            // Sends the picked role with the account stored in AuthenAccount rather than the text
            // in the account box.
            PostNewUpdateLoginRoleCommand(UserConfigInfos.Instance().AuthenAccount, type);
        }

        private void OnDropdownAgencyCodeList(object sender, RoutedEventArgs e)
        {
            DropdownListPopup popup = DropdownListPopup();

            // Same toggle as the account dropdown, but the popup is placed under the agency code
            // box and filled from AgencyCodeDropdownSource.
            if (!_droped)
            {
                SetDropdownListPopupType(DropDataType.AgencyCode);

                popup.Show(new AgencyCodeDropdownSource());
            }
            else
            {
                popup.Hide();
            }
        }

        private void OnFoldAgencyCodeList(object sender, RoutedEventArgs e)
        {
            DropdownListPopup popup = DropdownListPopup();

            popup.Hide();
        }

        private void OnDropdownAgencyAccountList(object sender, RoutedEventArgs e)
        {
            DropdownListPopup popup = DropdownListPopup();

            if (!_droped)
            {
                SetDropdownListPopupType(DropDataType.AgencyAccount);

                popup.Show(new AgencyAccountDropdownSource());
            }
            else
            {
                popup.Hide();
            }
        }

        private void OnFoldAgencyAccountList(object sender, RoutedEventArgs e)
        {
            DropdownListPopup popup = DropdownListPopup();

            popup.Hide();
        }

        private void AgencyCodeBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Keyboard.Focus(AgencyAccountBox);
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Ignored outside agency mode. This includes the text set by SetDefaultFocusInAgencyLogin
        /// before OnGoAgencyLogin persists the mode, which is why that method calls
        /// GetAgencyNameByCode itself.
        /// </summary>
        private void AgencyCodeBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!UserConfigInfos.Instance().IsAgencyLogin)
            {
                return;
            }

            string agencyCode = AgencyCodeBox.Text.Trim();

            GetAgencyNameByCode(agencyCode);

            // A blank code stops the timer, so no server lookup goes out for empty input; the name
            // label is already cleared above.
            if (!string.IsNullOrWhiteSpace(agencyCode))
            {
                _delayTimer.Start();
            }
            else
            {
                _delayTimer.Stop();
            }
        }

        /// <summary>
        /// Looks the code up in AgencyCodeDatabase and shows the stored name. An unknown or blank
        /// code shows an empty label in normal gray.
        /// </summary>
        private void GetAgencyNameByCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                SetAgencyName(string.Empty);

                return;
            }

            AgencyCodeInfo info = AgencyCodeDatabase.Instance().Select(code);

            SetAgencyName(info != null ? info.Name : string.Empty);
        }

        private void SetAgencyName(string name, bool isError = false)
        {
            // In error mode the name argument is ignored and the fixed SiteConst.AgencyCodeError
            // text is shown in red. Otherwise the name appears in an opaque gray with all three
            // channels at 0x83.
            if (isError)
            {
                AgencyNameTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                AgencyNameTextBlock.Text = SiteConst.AgencyCodeError;
            }
            else
            {
                AgencyNameTextBlock.Foreground = new SolidColorBrush(new Color { A = 0xFF, R = 0x83, G = 0x83, B = 0x83 });
                AgencyNameTextBlock.Text = name;
            }
        }

        private void AgencyAccountBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Keyboard.Focus(AgencyPasswordBox);
                }), DispatcherPriority.Background);
            }
        }

        private void OnClearAgencyPassword(object sender, RoutedEventArgs e)
        {
            AgencyPasswordBox.Clear();

            Dispatcher.BeginInvoke((Action)(() =>
            {
                Keyboard.Focus(AgencyPasswordBox);
            }), DispatcherPriority.Background);
        }

        private void AgencyPasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                AgencyLogin();
            }
        }

        private void OnReturnLogin(object sender, RoutedEventArgs e)
        {
            // Leaving agency mode persists the switch and wipes the saved agency password,
            // mirroring OnGoAgencyLogin.
            UserConfigInfos.Instance().IsAgencyLogin = false;
            UserConfigInfos.Instance().SaveIsAgencyLogin();
            UserConfigInfos.Instance().AgencyPassword = string.Empty;
            UserConfigInfos.Instance().SaveAgencyLoginInfo();

            NormalLoginGrid.Visibility = Visibility.Visible;
            AgencyLoginGrid.Visibility = Visibility.Hidden;

            SetDefaultFocusInNormalLogin();
        }

        private void OnAgencyLogin(object sender, RoutedEventArgs e)
        {
            // Same reset as OnLogin, so that a deferred EndGuide navigation from an earlier
            // attempt is dropped.
            _navigateType = DradarelClientType.None;
            _canIntoRole = false;

            AgencyLogin();
        }

        private void AgencyLogin()
        {
            if (!checkProtocol())
            {
                return;
            }

            // Checks run in order: protocol, then trimmed agency code, then trimmed account, then
            // password. The first blank value shows a toast and stops.
            string agencyCode = AgencyCodeBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(agencyCode))
            {
                ToastMessage("请输入您的机构代码。");

                return;
            }

            string agencyAccount = AgencyAccountBox.Text.Trim();

            if (string.IsNullOrWhiteSpace(agencyAccount))
            {
                ToastMessage("请输入您的账号。");

                return;
            }

            string agencyPassword = AgencyPasswordBox.Password;

            if (string.IsNullOrWhiteSpace(AgencyPasswordBox.Password))
            {
                ToastMessage("请输入您的密码。");

                return;
            }

            _logger.Login(agencyCode, agencyAccount, agencyPassword);
        }

        private void PostNewGetThirdNameCommand(string agencyCode)
        {
            CommandOfGetThirdName cmd = new CommandOfGetThirdName
            {
                UriParam = agencyCode
            };

            // Runs asynchronously, so several lookups can be in flight while the user types. The
            // result handler discards any that are out of date.
            cmd.Do(CommandManagerType.Async, GetThirdName_NotifyResult);
        }

        private void GetThirdName_NotifyResult(Command cmd)
        {
            // A reply whose code no longer matches the box's trimmed text is stale and dropped.
            // For example, a reply for "12" arriving after the box reads "123" changes nothing.
            if ((string)cmd.UriParam != AgencyCodeBox.Text.Trim())
            {
                return;
            }

            // Failure shows the red error text. A successful but blank name leaves the label as it
            // was; a non-blank name is shown and saved as the agency name.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                SetAgencyName(SiteConst.AgencyCodeError, true);
            }
            else
            {
                string agencyName = (string)cmd.Model;

                if (!string.IsNullOrWhiteSpace(agencyName))
                {
                    SetAgencyName(agencyName);

                    UserConfigInfos.Instance().AgencyName = agencyName;
                    UserConfigInfos.Instance().SaveAgencyCodeInfo();
                }
            }
        }

        /// <summary>
        /// Counts left clicks on the help element for this page instance; the clicks need not be
        /// close together in time.
        /// </summary>
        private int _clickCount = 0;

        /// <summary>
        /// 帮助按钮点击10次 设置服务地址
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _clickCount++;

            // The tenth click opens the server address window and resets the count, so the
            // twentieth click opens it again.
            if (_clickCount >= 10)
            {
                _clickCount = 0;

                ConfigServerUrlWindow.Show(Application.Current.MainWindow);
            }
        }


        private bool checkProtocol()
        {
            // Reads the persisted agreement flag rather than the checkbox. Every login path,
            // including auto-login, goes through this check.
            bool isAgree = UserConfigInfos.Instance().IsAgreeProtocol;

            if (!isAgree)
            {
                ToastMessage("请阅读并勾选下方协议.");

                return false;
            }

            return true;
        }
    }

}
