/*
 * Drives the login screen in two modes, a normal account form and an agency form (agency code,
 * account, password), and carries a successful sign-in through a fixed chain of server commands
 * before replacing the view with the teacher, student or guest page. Each step posts a command and
 * moves on only from that command's NotifyResult handler, in this order: version check, login,
 * promotional images, root URLs, video parse settings, common lists, two filter lists, teacher
 * subjects, then role choice and an optional watch-record upload. An advertisement control may
 * appear mid-chain, and navigation happens only once both the chain has set _canIntoRole and the
 * advert allows closing; whichever of the two finishes last calls NavigateTo. One popup serves the
 * three dropdown fields, and agency codes are turned into names from a local database at once and
 * from the server after a DelayTimer tick. Most state is read from and written to
 * App.UserConfigInfos().
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VeldaRel.Account;
using VeldaRel.Advert;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Pages.Guest;
using VeldaRel.Pages.Student;
using VeldaRel.Pages.Teacher;
using VeldaRel.Pages.Common;
using VeldaRel.Log;
using VeldaRel.Business.Params;

namespace VeldaRel.Pages.Login
{
    /// <summary>
    /// 登录界面
    /// </summary>
    public partial class LoginPage
    {
        /// <summary>
        /// Target page for deferred navigation; None makes NavigateTo only remove the advert and
        /// leave the current view in place.
        /// </summary>
        public enum NavigatePageType
        {
            None,

            /// <summary>
            /// 教师
            /// </summary>
            Teacher,

            /// <summary>
            /// 学生
            /// </summary>
            Student,

            /// <summary>
            /// 游客
            /// </summary>
            Guest,
        }

        /// <summary>
        /// Created lazily by ShowAdvertisementControl and set back to null by
        /// HideAdvertisementControl; while it is non-null and its CanClose is false, NavigateTo
        /// refuses to switch pages.
        /// </summary>
        private AdvertisementControl _advertisementControl;
        /// <summary>
        /// Single popup reused for the account, agency code and agency account lists; only its
        /// PlacementTarget and the data type it is shown with change between uses.
        /// </summary>
        private DropdownListPopup _dropdownListPopup;
        /// <summary>
        /// Mirrors whether the shared popup is open, kept in step by its Opened and Closed handlers
        /// so each dropdown button can act as a toggle.
        /// </summary>
        private bool _droped;
        /// <summary>
        /// Becomes true only once the login chain, or guest entry, has reached the point where a
        /// page may be shown; AdvertisementControl_OnEndGuide checks it so an advert that ends
        /// early does not navigate before the data is loaded. OnLogin and OnAgencyLogin reset it to
        /// false.
        /// </summary>
        private bool _canIntoRole;
        /// <summary>
        /// Page chosen by PrepareNavigateTo, remembered so that a navigation deferred by the
        /// watch-record upload or by the advert still reaches the right page.
        /// </summary>
        private NavigatePageType _navigateType;
        /// <summary>
        /// Drives the remote agency-name lookup: started on each non-empty agency code edit and
        /// stopped when the code is emptied; its tick posts the lookup for whatever the box holds
        /// at that moment.
        /// </summary>
        private readonly DelayTimer _delayTimer = new DelayTimer(200);
        /// <summary>
        /// Guards the MainWindow.Closed subscription so repeated Loaded events add the handler only
        /// once; Unloaded clears it and unsubscribes.
        /// </summary>
        private bool _addUserGuide;
        /// <summary>
        /// Created lazily by ShowRoleSwitch and cleared by HideRoleSwitch, so each showing after a
        /// hide uses a fresh control.
        /// </summary>
        private RoleSwitchControl _roleSwitchControl;
        /// <summary>
        /// Counts left clicks on the hidden settings trigger; UIElement_OnMouseLeftButtonDown
        /// explains how it wraps.
        /// </summary>
        private int _clickCount;

        public LoginPage()
        {
            InitializeComponent();

            // Subscribed once for the page's lifetime; AgencyCodeBox_OnTextChanged starts and
            // stops the timer.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        #region 代理机构登录
        private bool _delayTimer_TimerTick()
        {
            // Reads the box at tick time rather than the text that started the timer, so the
            // lookup uses the latest code.
            var code = AgencyCodeBox.Text.Trim();
            PostNewGetThirdNameCommand(code);
            return true;
        }
        #endregion

        #region 广告控件

        private void ShowAdvertisementControl()
        {
            // Reuses an existing control; a new one is built, with its EndGuide handler attached,
            // only after HideAdvertisementControl has cleared the field.
            if (_advertisementControl == null)
            {
                _advertisementControl = new AdvertisementControl();
                _advertisementControl.EndGuide += AdvertisementControl_OnEndGuide;
            }

            App.ViewContainer().Add(_advertisementControl);
        }

        private void HideAdvertisementControl()
        {
            if (_advertisementControl != null)
            {
                App.ViewContainer().Remove(_advertisementControl);
                // Detaching EndGuide before dropping the reference keeps a removed advert from
                // calling NavigateTo later.
                _advertisementControl.EndGuide -= AdvertisementControl_OnEndGuide;
                // Clearing the field also lifts the CanClose gate in NavigateTo.
                _advertisementControl = null;
            }
        }

        private void AdvertisementControl_OnEndGuide()
        {
            // An advert can finish before the login chain does; then nothing happens here and the
            // chain's own NavigateTo call performs the switch later.
            if (!_canIntoRole)
            {
                return;
            }

            // Passes the remembered target; NavigateTo itself removes the advert through
            // HideAdvert.
            NavigateTo(_navigateType);
        }

        private void LoginPage_Closed(object sender, EventArgs e)
        {
        }

        #endregion

        #region 账号框弹出

        /// <summary>
        /// Builds the shared popup on first use with StaysOpen false, so a click outside closes it
        /// and raises Closed; later calls return the same instance.
        /// </summary>
        private DropdownListPopup DropdownListPopup()
        {
            if (_dropdownListPopup == null)
            {
                _dropdownListPopup = new DropdownListPopup
                    {
                        StaysOpen = false,
                        PlacementTarget = AccountBorder,
                        Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                        Width = 344,
                        Height = 192
                    };
                _dropdownListPopup.Opened += _dropdownListPopup_Opened;
                _dropdownListPopup.Closed += _dropdownListPopup_Closed;
                // One selection handler serves all three lists; it decides which fields to fill
                // from the popup's current type.
                _dropdownListPopup.AccountListBox.SelectionChanged += AccountListBox_SelectionChanged;
            }

            return _dropdownListPopup;
        }

        /// <summary>
        /// Moves the shared popup under the border of the field it belongs to; call it before Show
        /// so the popup opens in the right place. It relies on the popup already existing, which
        /// the dropdown handlers ensure by calling DropdownListPopup first.
        /// </summary>
        private void SetDropdownListPopupType(DropDataType type)
        {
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

        /// <summary>
        /// Copies the chosen saved entry into the fields of the list that was open: account and
        /// password for normal login, only the code for the agency code list, account and password
        /// for the agency account list.
        /// </summary>
        private void AccountListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var box = sender as System.Windows.Controls.ListBox;
            var accountInfo = box.SelectedItem as VeldaRel.Business.ViewModel.AccountLoginInfoViewModel;
            // A null selection, such as a cleared selection or an item of another type, leaves the
            // fields untouched and keeps the popup open.
            if (accountInfo == null) return;

            switch (_dropdownListPopup.Type())
            {
                case DropDataType.Account:
                    UserAccountBox.Text = accountInfo.Account;
                    PasswordBox.Password = accountInfo.Password;
                    break;
                case DropDataType.AgencyCode:
                    AgencyCodeBox.Text = accountInfo.Account;
                    break;
                case DropDataType.AgencyAccount:
                    AgencyAccountBox.Text = accountInfo.Account;
                    AgencyPasswordBox.Password = accountInfo.Password;
                    break;
            }

            // Hiding raises Closed, which swaps the drop and fold buttons back and clears _droped.
            _dropdownListPopup.Hide();
        }

        /// <summary>
        /// Runs however the popup closes, whether by Hide, by a selection or by an outside click,
        /// so _droped stays accurate.
        /// </summary>
        private void _dropdownListPopup_Closed(object sender, EventArgs e)
        {
            _droped = false;
            DropAccountButton.Visibility = Visibility.Visible;
            FoldAccountButton.Visibility = Visibility.Collapsed;
        }

        private void _dropdownListPopup_Opened(object sender, EventArgs e)
        {
            _droped = true;
            DropAccountButton.Visibility = Visibility.Collapsed;
            FoldAccountButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Toggles the account list: when closed, it repositions the popup under the account field
        /// and opens it; when open, it hides it.
        /// </summary>
        private void OnDropdownAccountList(object sender, RoutedEventArgs e)
        {
            var popup = DropdownListPopup();
            if (!_droped)
            {
                SetDropdownListPopupType(DropDataType.Account);
                popup.Show(DropDataType.Account);
            }
            else
            {
                popup.Hide();
            }
        }

        private void OnFoldAccountList(object sender, RoutedEventArgs e)
        {
            var popup = DropdownListPopup();
            popup.Hide();
        }
        #endregion

        #region 登录

        private void OnClearPassword(object sender, RoutedEventArgs e)
        {
            PasswordBox.Clear();

            // Queued at Background priority, below input and render, so focus moves only after the
            // current click and any pending layout have been processed.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(PasswordBox);
                }));
        }

        private void OnLogin(object sender, RoutedEventArgs e)
        {
            // Clears any navigation target and ready flag left over from an earlier attempt before
            // starting a new one.
            _navigateType = NavigatePageType.None;
            _canIntoRole = false;
            Login();
        }

        /// <summary>
        /// Checks only that both fields are filled: the account after trimming, the password as
        /// typed, with whitespace-only input rejected. The login request itself is posted later
        /// from CheckVersion_NotifyResult once the version check passes.
        /// </summary>
        private void Login()
        {
            var account = UserAccountBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(account))
            {
                ToastMessage("请输入您的账号.");
                return;
            }

            if (string.IsNullOrWhiteSpace(PasswordBox.Password))
            {
                ToastMessage("请输入您的密码.");
                return;
            }

            // The version check always comes before the login request; its handler reads the
            // fields again.
            PostNewCheckVersionCommand();
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false);
        }

        private void OnGetPassword(object sender, RoutedEventArgs e)
        {
            PasswordGetModeWindow.Show(Application.Current.MainWindow);
        }

        private void OnGoAgencyLogin(object sender, RoutedEventArgs e)
        {
            // Switching to agency mode is persisted, and the saved normal-login password is
            // blanked and saved, so it is not prefilled next time.
            App.UserConfigInfos().IsAgencyLogin = true;
            App.UserConfigInfos().SaveIsAgencyLogin();
            App.UserConfigInfos().Password = string.Empty;
            App.UserConfigInfos().SaveNormalLoginInfo();
            NormalLoginGrid.Visibility = Visibility.Collapsed;
            AgencyLoginGrid.Visibility = Visibility.Visible;
            // Called after IsAgencyLogin is set, so filling AgencyCodeBox here, when the text
            // actually changes, triggers the lookups in AgencyCodeBox_OnTextChanged instead of
            // being ignored.
            SetDefaultFocusInAgencyLogin();
        }

        private void OnRegister(object sender, RoutedEventArgs e)
        {
            var result = RegisterWindow.Show();
            // A successful registration fills the normal fields and goes straight to the version
            // check, skipping the empty-field checks in Login.
            if (result.Suc)
            {
                UserAccountBox.Text = result.Account;
                PasswordBox.Password = result.Password;
                Toaster.HideToastViewer();
                PostNewCheckVersionCommand();
            }
        }

        private void OnNavigateGuest(object sender, RoutedEventArgs e)
        {
            PrepareNavigateTo(NavigatePageType.Guest);
        }

        /// <summary>
        /// Guest entry navigates at once; student and teacher entry first hand any pending play
        /// record to the server through PostPlayRecord, which navigates when it is done. In each
        /// case the play-record manager is first pointed at the current user Id with the matching
        /// client type.
        /// </summary>
        private void PrepareNavigateTo(NavigatePageType type)
        {
            _navigateType = type;

            var wtkManager = DradarelPlayRecordManager.Instance();

            switch (type)
            {
                case NavigatePageType.Guest:
                    _canIntoRole = true;
                    wtkManager.SetCurrentUserId(App.UserConfigInfos().Id, DradarelClientType.Guest);
                    NavigateTo(type);
                    break;
                case NavigatePageType.Student:
                    wtkManager.SetCurrentUserId(App.UserConfigInfos().Id, DradarelClientType.Student);
                    PostPlayRecord();
                    break;
                case NavigatePageType.Teacher:
                    wtkManager.SetCurrentUserId(App.UserConfigInfos().Id, DradarelClientType.Teacher);
                    PostPlayRecord();
                    break;
            }

        }

        /// <summary>
        /// 做一些用户登录时必须要做的事情
        /// </summary>
        private void PostPlayRecord()
        {
            var dradarelManager = DradarelPlayRecordManager.Instance();
            var wtkPlayRecord = dradarelManager.CurrentUserPlayRecord();
            // Only a record whose JSON is non-blank is uploaded; navigation then waits for
            // AddCourseWatchRecord_NotifyResult, which is why this branch returns early.
            if (wtkPlayRecord != null)
            {
                string json = wtkPlayRecord.RecordJson();
                if (!string.IsNullOrWhiteSpace(json))
                {
                    PostAddWatchRecordCommand(json);
                    return;
                }
            }

            // With no record or an empty one, the page may be shown now.
            _canIntoRole = true;
            NavigateTo(_navigateType);
        }

        private void PostAddWatchRecordCommand(string json)
        {
            var cmd = new CommandOfAddCourseWatchRecord();
            cmd.DeliveryParam = new WatchRecordParams
                {
                    strRecord = json
                };
            cmd.NotifyResult += AddCourseWatchRecord_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddCourseWatchRecord_NotifyResult(Command cmd)
        {
            // Navigation goes ahead after both a failed and a successful upload; only success
            // clears the local record, so after a failure it is still held locally.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write(string.Format("添加播放记录偏片断失败：{0}", cmd.GetErrorMessage()));
            }
            else
            {
                var dradarelManager = DradarelPlayRecordManager.Instance();
                var wtkPlayRecord = dradarelManager.CurrentUserPlayRecord();
                // Cleared after success so the same segments are not posted again.
                wtkPlayRecord.Clear();
            }

            _canIntoRole = true;
            NavigateTo(_navigateType);
        }

        private void NavigateTo(NavigatePageType type)
        {
            // Does nothing while an advert is present that cannot yet close; the advert's EndGuide
            // handler calls back here once it ends, provided _canIntoRole is set. Otherwise it
            // removes the advert and replaces the whole view with a new page instance.
            if (_advertisementControl != null && !_advertisementControl.CanClose)
            {
                return;
            }

            HideAdvert();

            switch (type)
            {
                // None only removes the advert.
                case NavigatePageType.None:
                    break;
                case NavigatePageType.Teacher:
                    App.ViewContainer().Replace(new TeacherPage());
                    break;
                case NavigatePageType.Student:
                    App.ViewContainer().Replace(new StudentPage());
                    break;
                case NavigatePageType.Guest:
                    App.ViewContainer().Replace(new GuestPage());
                    break;
            }
        }
        #endregion

        #region 自动登录

        private void LoginPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each load re-applies the saved mode and fields; the Closed subscription is guarded
            // so it is added once per load and unload cycle.
            if (!_addUserGuide)
            {
                Application.Current.MainWindow.Closed += LoginPage_Closed;
                _addUserGuide = true;
            }

            ConfigUserLoginInfos();
        }

        private void LoginPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the handler only if Loaded attached it, keeping the subscriptions balanced.
            if (!_addUserGuide)
            {
                return;
            }

            _addUserGuide = false;
            Application.Current.MainWindow.Closed -= LoginPage_Closed;
        }


        /// <summary>
        /// 检查版本
        /// </summary>
        private void PostNewCheckVersionCommand()
        {
            // Each step of the chain replaces this hint text with its own; failure branches hide
            // it.
            ShowHintMessage("正在检查版本更新");

            var cmd = new CommandOfCheckVersion();
            cmd.UriParam = true;
            cmd.NotifyResult += CheckVersion_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void CheckVersion_NotifyResult(Command cmd)
        {
            // Hidden first; the next step shows its own hint.
            HideHint();

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // Stores the returned version info so that NeedUpdate, ForceUpdate, Description
                // and FileUrl below reflect it.
                App.SoftVersionChecker().SetSoftVersionInfo((SoftwareVersionModel)cmd.Model);
                if (App.SoftVersionChecker().NeedUpdate)
                {
                    bool isOk = VersionUpdateWindow.Show(Application.Current.MainWindow
                                                , App.SoftVersionChecker().ForceUpdate
                                                , App.SoftVersionChecker().Description
                                                , App.SoftVersionChecker().FileUrl);
                    // If the user declines the update, the program ends when the update is forced,
                    // and in either case the login stops here.
                    if (!isOk)
                    {
                        if (App.SoftVersionChecker().ForceUpdate)
                        {
                            App.ProgramEnvironment().EndProgram();
                        }
                        return;
                    }
                }

                // In web-play mode the main window's Play is called instead of any login request.
                if (App.IsWebPlay)
                {
                    ((MainWindow)Application.Current.MainWindow).Play();
                }
                else
                {
                    // The mode flag, not which grid is visible, picks the agency or the normal
                    // request; the fields are read again at this point.
                    if (App.UserConfigInfos().IsAgencyLogin)
                    {
                        PostNewAgencyLoginCommand(AgencyCodeBox.Text.Trim()
                            , AgencyAccountBox.Text.Trim()
                            , AgencyPasswordBox.Password);
                    }
                    else
                    {
                        PostNewLoginCommand(UserAccountBox.Text.Trim(), PasswordBox.Password);
                    }
                }
            }
        }

        /// <summary>
        /// 登录
        /// </summary>
        private void PostNewLoginCommand(string account, string password)
        {
            ShowHintMessage("正在进行登录");

            var cmd = new CommandOfGoLogin();
            cmd.UriParam = new LoginParams
                {
                    Account = account,
                    Password = password
                };
            cmd.NotifyResult += GoLogin_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On success, stores the account model and credentials in the user config, resets cached
        /// course data, rebuilds the token HTTP client and may show the verification reminder, then
        /// asks for promotional images with the returned user type. On failure it only hides the
        /// hint and shows the error, leaving the user on the form.
        /// </summary>
        private void GoLogin_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var model = (AccountModel)cmd.Model;
                // The account saved is the trimmed box text, not an account taken from the model.
                var account = UserAccountBox.Text.Trim();
                App.UserConfigInfos().Account = account;
                App.UserConfigInfos().SetAccountModel(model);
                App.UserConfigInfos().Logined = true;
                App.UserConfigInfos().Password = PasswordBox.Password;
                App.UserConfigInfos().GetCategory();
                App.ClearUserCourseManager();
                // Runs after the user config has been updated with the new account.
                WebServer.CreateHttpClientToken();
                AuthenAccountEmailAndPhone();

                // The user type enum is passed as its integer value.
                PostGetSchoolImageListCommand(account, (int)model.UserType);
            }
        }

        private void AuthenAccountEmailAndPhone()
        {
            // Shows the reminder only when reminders are enabled and both the verified phone and
            // the verified e-mail are blank; having either one is enough to skip it.
            if (App.UserConfigInfos().IsRemindAuthen)
            {
                if (string.IsNullOrWhiteSpace(App.UserConfigInfos().AuthenPhone)
                    && string.IsNullOrWhiteSpace(App.UserConfigInfos().AuthenEmail))
                {
                    AuthenRemindWindow.Show(Application.Current.MainWindow);
                }
            }
        }

        /// <summary>
        /// Called by the failure branches from the root-URL step onward to drop the signed-in state
        /// that the login step set: nickname and token are emptied, Logined becomes false and the
        /// user type goes back to Administrator.
        /// </summary>
        private void ResetLoginState()
        {
            App.UserConfigInfos().NickName = string.Empty;
            App.UserConfigInfos().UserType = UserType.Administrator;
            App.UserConfigInfos().Logined = false;
            App.UserConfigInfos().Token = string.Empty;
        }


        /// <summary>
        /// 获取推广图片
        /// </summary>
        private void PostGetSchoolImageListCommand(string account, int userType)
        {
            ShowHintMessage("正在获取推广图片");

            var cmd = new CommandOfGetSchoolImageList();
            cmd.UriParam = new SchoolImageListParams
                {
                    Account = account,
                    UserType = userType
                };
            cmd.NotifyResult += CommandOfGetSchoolImageList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// With a non-empty image list, a cached advert for the school is shown at once and the
        /// cache is then refreshed with Load(model, false); without a cached advert, Load(model,
        /// true) runs first and the advert is shown only if Select then finds it. An empty list
        /// shows nothing. Every non-failed case continues to the root URL list.
        /// </summary>
        private void CommandOfGetSchoolImageList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var model = (SchoolImageListModel)cmd.Model;
            if (model.ImageList.Count > 0)
            {
                var advert = App.AdvertManager().Select(model.SchoolId);
                if (advert == null)
                {
                    App.AdvertManager().Load(model, true);
                    var advert2 = App.AdvertManager().Select(model.SchoolId);
                    if (advert2 != null)
                    {
                        ShowAdvertisementControl();
                        _advertisementControl.SetAdvert(advert2);
                    }
                }
                else
                {
                    ShowAdvertisementControl();
                    _advertisementControl.SetAdvert(advert);

                    App.AdvertManager().Load(model, false);
                }
            }

            PostNewGetRootUriListCommand();
        }

        /// <summary>
        /// 获取根目录
        /// </summary>
        private void PostNewGetRootUriListCommand()
        {
            ShowHintMessage("正在获取根路径");

            var cmd = new CommandOfGetRootUrlList();
            cmd.NotifyResult += GetRootUrlList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetRootUrlList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                HideAdvert();
                ToastMessage(cmd.GetErrorMessage());

                ResetLoginState();
            }
            else
            {
                PublicBusiness.RootUrlListModel = (RootUrlListModel)cmd.Model;
                // The file service URL from the root list becomes the upload address before the
                // upload HTTP client is created, so the client is built against it.
                App.UserConfigInfos().UploadAddress = PublicBusiness.RootUrlListModel.FileServicesUrl;

                WebServer.CreateUploadHttpClient();

                PostNewGetPlaySetListCommand();
            }
        }

        /// <summary>
        /// 获取视频解析参数
        /// </summary>
        private void PostNewGetPlaySetListCommand()
        {
            ShowHintMessage("正在获视频解析参数");

            var cmd = new CommandOfGetPlaySetList();
            cmd.NotifyResult += GetPlaySetList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetPlaySetList_NotifyResult(Command cmd)
        {
            // Fails when the command failed or returned an empty list; the || short-circuits, so
            // the list cast is never tried on a failed command.
            if (cmd.LoadResult == LoadResult.Failed
                || ((System.Collections.Generic.IList<VeldaRel.Business.Model.PlaySetModel>)cmd.Model).Count <= 0)
            {
                HideHint();
                HideAdvert();
                ToastMessage(cmd.GetErrorMessage());

                ResetLoginState();
            }
            else
            {
                // Only the first play set in the list is used.
                PublicBusiness.PlaySet = ((System.Collections.Generic.IList<VeldaRel.Business.Model.PlaySetModel>)cmd.Model)[0];
                // If the video importer rejects the parameters, the chain stops here with a fixed
                // message.
                if (!App.BaiduVideoImportor().SetParam(PublicBusiness.PlaySet))
                {
                    HideHint();
                    HideAdvert();
                    ToastMessage("设置视频网页解析参数失败。");
                }
                else
                    PostNewGetCommonInfoCommand();
            }
        }

        /// <summary>
        /// 公共列表
        /// </summary>
        private void PostNewGetCommonInfoCommand()
        {
            ShowHintMessage("正在获取公共信息列表");

            var cmd = new CommandOfGetCommonList();
            cmd.NotifyResult += GetCommonList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetCommonList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                HideAdvert();
                ToastMessage(cmd.GetErrorMessage());

                ResetLoginState();
            }
            else
            {
                // One model supplies four PublicBusiness lists: subjects, grades, schools and
                // school stages.
                var schoolStageGradeSubjectListModel = (SchoolStageGradeSubjectListModel)cmd.Model;
                PublicBusiness.SubjectList = schoolStageGradeSubjectListModel.SubjectList;
                PublicBusiness.GradeList = schoolStageGradeSubjectListModel.GradeList;
                PublicBusiness.SchoolList = schoolStageGradeSubjectListModel.SchoolList;
                PublicBusiness.SchoolStageList = schoolStageGradeSubjectListModel.SchoolStageList;
                PostNewGetSchoolStageGradeSubjectListCommand();
            }
        }

        /// <summary>
        /// 获取远程服务器教材筛选列表
        /// </summary>
        private void PostNewGetSchoolStageGradeSubjectListCommand()
        {
            ShowHintMessage("正在获取资源库筛选列表");

            var cmd = new CommandOfGetSchoolStageGradeSubjectList();
            // This step and the next two key their requests by the user Id stored during login.
            cmd.UriParam = App.UserConfigInfos().Id;
            cmd.NotifyResult += SchoolStageGradeSubjectList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void SchoolStageGradeSubjectList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                HideAdvert();
                ToastMessage(cmd.GetErrorMessage());

                ResetLoginState();
            }
            else
            {
                var schoolStageGradeSubjectListModel = (CommonStuAndTeaModel)cmd.Model;
                // The teacher and student parts of the model go to separate PublicBusiness
                // properties.
                PublicBusiness.SchoolStageGradeSubjectList = schoolStageGradeSubjectListModel.TeacherCommon;
                PublicBusiness.StuSchoolStageGradeSubjectList = schoolStageGradeSubjectListModel.StudentCommon;
                PostNewGetStageGradeSubjectListCommand();
            }
        }

        /// <summary>
        /// 获取远程服务器教材筛选列表
        /// </summary>
        private void PostNewGetStageGradeSubjectListCommand()
        {
            ShowHintMessage("正在获取课件属性筛选列表");

            var cmd = new CommandOfGetStageGradeSubjectList();
            cmd.UriParam = App.UserConfigInfos().Id;
            cmd.NotifyResult += StageGradeSubjectList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void StageGradeSubjectList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                HideAdvert();
                ToastMessage(cmd.GetErrorMessage());

                ResetLoginState();
            }
            else
            {
                PublicBusiness.StageGradeSubjectLinkageList = (System.Collections.Generic.IList<VeldaRel.Business.Model.StageFilterModel>)cmd.Model;
                PostNewGetTeacherSubjectListCommand();
            }
        }

        private void PostNewGetTeacherSubjectListCommand()
        {
            ShowHintMessage("正在获教师所教科目列表");

            var cmd = new CommandOfGetTeacherSubjectList();
            cmd.UriParam = App.UserConfigInfos().Id;
            cmd.NotifyResult += GetTeacherSubjectList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Last data step: it stores the teacher subjects, persists the login info and then
        /// branches on user type. Teacher and Student go straight to PrepareNavigateTo; any other
        /// type removes the advert and shows the role switch, whose choice comes back through
        /// PostNewUpdateLoginRoleCommand.
        /// </summary>
        private void GetTeacherSubjectList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                HideAdvert();
                ToastMessage(cmd.GetErrorMessage());

                ResetLoginState();
            }
            else
            {
                PublicBusiness.TeacherSubjectList = (System.Collections.Generic.IList<VeldaRel.Business.Model.SubjectInfoModel>)cmd.Model;
                // Login info is saved only here, after every earlier data step has succeeded.
                App.UserConfigInfos().SaveLoginInfo();
                var type = App.UserConfigInfos().UserType;
                if (type != UserType.Teacher && type != UserType.Student)
                {
                    HideAdvert();
                    ShowRoleSwitch();
                }
                else if (type == UserType.Teacher)
                {
                    HideHint();
                    PrepareNavigateTo(NavigatePageType.Teacher);
                }
                else if (type == UserType.Student)
                {
                    HideHint();
                    PrepareNavigateTo(NavigatePageType.Student);
                }
            }
        }

        private void PostNewUpdateLoginRoleCommand(string account, UserType type)
        {
            ShowHintMessage("正在通知服务器更换角色");

            var cmd = new CommandOfUpdateLoginRole();
            // The same parameter object is read back in UpdateLoginRole_NotifyResult to learn
            // which role was chosen.
            cmd.UriParam = new UpdateLoginRoleParam
                    {
                        Account = account,
                        Type = type
                    };
            cmd.NotifyResult += UpdateLoginRole_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Reads the role back from the command's UriParam, the UpdateLoginRoleParam built in
        /// PostNewUpdateLoginRoleCommand, and stores it as the user's type before navigating. A
        /// type other than Teacher or Student is stored but leads to no navigation.
        /// </summary>
        private void UpdateLoginRole_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var param = (UpdateLoginRoleParam)cmd.UriParam;
            App.UserConfigInfos().UserType = param.Type;
            HideHint();
            switch (param.Type)
            {
                case UserType.Teacher:
                    PrepareNavigateTo(NavigatePageType.Teacher);
                    break;
                case UserType.Student:
                    PrepareNavigateTo(NavigatePageType.Student);
                    break;
            }
        }
        #endregion

        #region 配置用户登录信息
        /// <summary>
        /// Auto-login runs at most once per FirstAutoLogin flag, because the flag is cleared before
        /// the attempt, so later loads only refill the fields. Outside web play, it starts only
        /// when SwitchLoginPage filled a saved password into the active form.
        /// </summary>
        private void ConfigUserLoginInfos()
        {
            SwitchLoginPage();

            if (!App.UserConfigInfos().FirstAutoLogin)
            {
                return;
            }

            App.UserConfigInfos().FirstAutoLogin = false;

            if (App.IsWebPlay)
            {
                PostNewCheckVersionCommand();
            }
            else
            {
                if (App.UserConfigInfos().IsAgencyLogin)
                {
                    // AgencyPasswordBox holds a password here only if SetDefaultFocusInAgencyLogin
                    // found both a saved agency code and a saved account.
                    if (!string.IsNullOrWhiteSpace(AgencyPasswordBox.Password))
                    {
                        PostNewCheckVersionCommand();
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(PasswordBox.Password))
                    {
                        PostNewCheckVersionCommand();
                    }
                }
            }            
        }

        private void SwitchLoginPage()
        {
            // Fields are filled and focus queued before the grid is shown; the focus calls run at
            // Background priority, after the visibility change has been laid out.
            if (App.UserConfigInfos().IsAgencyLogin)
            {
                SetDefaultFocusInAgencyLogin();
                NormalLoginGrid.Visibility = Visibility.Collapsed;
                AgencyLoginGrid.Visibility = Visibility.Visible;
            }
            else
            {
                SetDefaultFocusInNormalLogin();
                NormalLoginGrid.Visibility = Visibility.Visible;
                AgencyLoginGrid.Visibility = Visibility.Collapsed;
            }
        }

        #region 配置登录焦点

        /// <summary>
        /// Focus goes to the first empty field: with no saved account, the account box with the
        /// caret at the end; otherwise the saved password is filled in and the password box is
        /// focused.
        /// </summary>
        private void SetDefaultFocusInNormalLogin()
        {
            var account = App.UserConfigInfos().Account;
            UserAccountBox.Text = account;
            if (string.IsNullOrWhiteSpace(account))
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(UserAccountBox);
                    UserAccountBox.Select(UserAccountBox.Text.Length, 0);
                }));
            }
            else
            {
                PasswordBox.Password = App.UserConfigInfos().Password;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(PasswordBox);
                }));
            }
        }

        /// <summary>
        /// Cascades through code, account and password, and focus lands on the first empty one; the
        /// saved password is filled only when both a code and an account were saved. The local name
        /// lookup runs at once for the saved code.
        /// </summary>
        private void SetDefaultFocusInAgencyLogin()
        {
            var agencyCode = App.UserConfigInfos().AgencyCode;
            AgencyCodeBox.Text = agencyCode;

            GetAgencyNameByCode(agencyCode);

            if (string.IsNullOrWhiteSpace(agencyCode))
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(AgencyCodeBox);
                    AgencyCodeBox.Select(AgencyCodeBox.Text.Length, 0);
                }));
            }
            else
            {
                var agencyAccount = App.UserConfigInfos().AgencyAccount;
                AgencyAccountBox.Text = agencyAccount;
                if (string.IsNullOrWhiteSpace(agencyAccount))
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Keyboard.Focus(AgencyAccountBox);
                        AgencyAccountBox.Select(AgencyAccountBox.Text.Length, 0);
                    }));
                }
                else
                {
                    AgencyPasswordBox.Password = App.UserConfigInfos().AgencyPassword;
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Keyboard.Focus(AgencyPasswordBox);
                    }));
                }
            }
        }

        #endregion
        #endregion

        #region 提示

        /// <summary>
        /// Shows the progress overlay with the given text; each step of the chain calls it with its
        /// own message.
        /// </summary>
        private void ShowHintMessage(string message)
        {
            HintTextBlock.Text = message;
            HintGrid.Visibility = Visibility.Visible;
        }

        private void HideHint()
        {
            HintGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Removing the advert also nulls its field, which lifts the CanClose gate in NavigateTo.
        /// </summary>
        private void HideAdvert()
        {
            HideAdvertisementControl();
        }
        #endregion

        #region Gui

        private void UserAccountBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the password box instead of submitting.
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Keyboard.Focus(PasswordBox);
                    }));
            }
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the same validation and version check as the login button, through Login.
            if (e.Key == Key.Return)
            {
                Login();
            }
        }

        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            App.VirtualKeyboard().TryRun();
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops RequestBringIntoView from bubbling to an enclosing
            // ScrollViewer, so focusing a field inside the grid does not scroll the view.
            e.Handled = true;
        }

        private void ContentGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region 角色变换推送
        private void RoleSwitchControl_OnNotifyRoleSwitch(UserType type)
        {
            // The picker is removed before the server is told; the role is sent with AuthenAccount
            // from the user config, not the typed account.
            HideRoleSwitch();

            PostNewUpdateLoginRoleCommand(App.UserConfigInfos().AuthenAccount, type);
        }

        private void ShowRoleSwitch()
        {
            if (_roleSwitchControl == null)
            {
                _roleSwitchControl = new RoleSwitchControl();
                _roleSwitchControl.NotifyRoleSwitch += RoleSwitchControl_OnNotifyRoleSwitch;
            }

            App.ViewContainer().Add(_roleSwitchControl);
        }

        private void HideRoleSwitch()
        {
            if (_roleSwitchControl != null)
            {
                App.ViewContainer().Remove(_roleSwitchControl);
                // Unsubscribing and clearing the field means the next ShowRoleSwitch builds a
                // fresh control.
                _roleSwitchControl.NotifyRoleSwitch -= RoleSwitchControl_OnNotifyRoleSwitch;
                _roleSwitchControl = null;
            }
        }
        #endregion

        #region 代理机构机构代码框弹出
        /// <summary>
        /// Same toggle as the account list, but anchored under the agency code field.
        /// </summary>
        private void OnDropdownAgencyCodeList(object sender, RoutedEventArgs e)
        {
            var popup = DropdownListPopup();
            if (!_droped)
            {
                SetDropdownListPopupType(DropDataType.AgencyCode);
                popup.Show(DropDataType.AgencyCode);
            }
            else
            {
                popup.Hide();
            }
        }

        private void OnFoldAgencyCodeList(object sender, RoutedEventArgs e)
        {
            var popup = DropdownListPopup();
            popup.Hide();
        }

        /// <summary>
        /// Same toggle, anchored under the agency account field.
        /// </summary>
        private void OnDropdownAgencyAccountList(object sender, RoutedEventArgs e)
        {
            var popup = DropdownListPopup();
            if (!_droped)
            {
                SetDropdownListPopupType(DropDataType.AgencyAccount);
                popup.Show(DropDataType.AgencyAccount);
            }
            else
            {
                popup.Hide();
            }
        }

        private void OnFoldAgencyAccountList(object sender, RoutedEventArgs e)
        {
            var popup = DropdownListPopup();
            popup.Hide();
        }

        private void AgencyCodeBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(AgencyAccountBox);
                }));
            }
        }

        private void AgencyCodeBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Ignored outside agency mode, so filling the box while the normal form is active does
            // nothing.
            if (!App.UserConfigInfos().IsAgencyLogin)
            {
                return;
            }

            var agencyCode = AgencyCodeBox.Text.Trim();
            // The local database gives a name at once; the timer then schedules the remote lookup,
            // and an emptied code stops the timer and leaves the label cleared.
            GetAgencyNameByCode(agencyCode);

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
        /// Local-only lookup: a blank or unknown code clears the name label.
        /// </summary>
        private void GetAgencyNameByCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                SetAgencyName(string.Empty);
            }
            else
            {
                var model = App.AgencyCodeDatabase().Select(code);
                if (model == null)
                {
                    SetAgencyName(string.Empty);
                }
                else
                {
                    SetAgencyName(model.Name);
                }
            }
        }

        /// <summary>
        /// With isError the fixed error text is shown in red and name is not used; otherwise name
        /// is shown in a fixed opaque grey.
        /// </summary>
        private void SetAgencyName(string name, bool isError = false)
        {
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
                // Enter moves focus on to the agency password box.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(AgencyPasswordBox);
                }));
            }
        }
        #endregion

        #region 代理机构登录事件

        private void OnClearAgencyPassword(object sender, RoutedEventArgs e)
        {
            AgencyPasswordBox.Clear();

            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Keyboard.Focus(AgencyPasswordBox);
            }));
        }

        private void AgencyPasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter submits the agency form through the same checks as the agency login
                // button.
                AgencyLogin();
            }
        }


        #endregion

        #region 返回正常登录
        private void OnReturnLogin(object sender, RoutedEventArgs e)
        {
            // Mirror of OnGoAgencyLogin: it persists normal mode and blanks and saves the agency
            // password so it is not prefilled.
            App.UserConfigInfos().IsAgencyLogin = false;
            App.UserConfigInfos().SaveIsAgencyLogin();
            App.UserConfigInfos().AgencyPassword = string.Empty;
            App.UserConfigInfos().SaveAgencyLoginInfo();
            NormalLoginGrid.Visibility = Visibility.Visible;
            AgencyLoginGrid.Visibility = Visibility.Collapsed;
            SetDefaultFocusInNormalLogin();
        }
        #endregion

        #region 代理机构登录
        private void OnAgencyLogin(object sender, RoutedEventArgs e)
        {
            _navigateType = NavigatePageType.None;
            _canIntoRole = false;
            AgencyLogin();
        }

        /// <summary>
        /// Checks code, account and password in that order and reports the first one that is
        /// missing; as with Login, the request itself is sent from CheckVersion_NotifyResult.
        /// </summary>
        private void AgencyLogin()
        {
            var agencyCode = AgencyCodeBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(agencyCode))
            {
                ToastMessage("请输入您的机构代码。");
                return;
            }

            var agencyAccount = AgencyAccountBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(agencyAccount))
            {
                ToastMessage("请输入您的账号。");
                return;
            }

            if (string.IsNullOrWhiteSpace(AgencyPasswordBox.Password))
            {
                ToastMessage("请输入您的密码。");
                return;
            }

            PostNewCheckVersionCommand();
        }
        #endregion

        #region 获取机构名字
        private void PostNewGetThirdNameCommand(string agencyCode)
        {
            var cmd = new CommandOfGetThirdName();
            cmd.UriParam = agencyCode;
            cmd.NotifyResult += GetThirdName_NotifyResult;
            // Posted through AsyncCommandManager rather than BusinessCommandManager; the code
            // travels in UriParam so the reply can be matched against it.
            AsyncCommandManager.Start(cmd);
        }

        private void GetThirdName_NotifyResult(Command cmd)
        {
            string agencyCode = (string)cmd.UriParam;
            // Drops replies for a code that is no longer in the box. For example, typing A and
            // then AB can post lookups for both; if the reply for A arrives while the box holds
            // AB, it is ignored.
            if (agencyCode != AgencyCodeBox.Text.Trim())
            {
                return;
            }

            if (cmd.LoadResult == LoadResult.Failed)
            {
                SetAgencyName(SiteConst.AgencyCodeError, true);
            }
            else
            {
                var thirdName = (string)cmd.Model;
                // A blank name from the server leaves the label from the local lookup as it was; a
                // non-blank name is shown and saved as AgencyName.
                if (!string.IsNullOrWhiteSpace(thirdName))
                {
                    SetAgencyName(thirdName);

                    App.UserConfigInfos().AgencyName = thirdName;
                    App.UserConfigInfos().SaveAgencyCodeInfo();
                }
            }
        }
        #endregion

        #region 代理登录
        private void PostNewAgencyLoginCommand(string agencyCode, string account, string password)
        {
            ShowHintMessage("正在进行登录");

            var cmd = new CommandOfLoginByThird();
            cmd.UriParam = new LoginByThirdParams
                {
                    Thirdcode = agencyCode,
                    Account = account,
                    Password = password
                };
            cmd.NotifyResult += LoginByThird_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On success, saves the account model and the agency code, account and password, then
        /// joins the shared chain at the promotional-image step with the account and user type from
        /// the returned model, while the normal path uses the typed account.
        /// </summary>
        private void LoginByThird_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                HideHint();
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var model = (AccountModel)cmd.Model;
                App.UserConfigInfos().SetAccountModel(model);
                var account = AgencyAccountBox.Text.Trim();
                App.UserConfigInfos().AgencyAccount = account;
                App.UserConfigInfos().AgencyCode = AgencyCodeBox.Text.Trim();
                App.UserConfigInfos().AgencyPassword = AgencyPasswordBox.Password;
                App.UserConfigInfos().GetCategory();
                App.ClearUserCourseManager();
                App.UserConfigInfos().Logined = true;
                WebServer.CreateHttpClientToken();

                PostGetSchoolImageListCommand(model.Account, (int)model.UserType);
            }
        }
        #endregion

        #region 转到配置页面
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hidden entry to the server URL settings. Counter values 1 to 9 return early;
            // reaching 10 opens the window and sets the counter to 4, so values 5 to 9 return
            // again and every later opening needs six more clicks.
            _clickCount++;
            if (_clickCount < 10)
            {
                return;
            }
            else
            {
                _clickCount = 4;
            }

            ConfigServerUrlWindow.Show(Application.Current.MainWindow);
        }
        #endregion
    }
}
