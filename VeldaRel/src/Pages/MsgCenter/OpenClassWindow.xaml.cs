/*
 * A modal window that opens the class-opening web page after checking the account's
 * authentication. Before the check, an agency login without its own password must first set one in
 * SetWkAccountPasswordWindow, or the action stops. While the GetIsAuthen command runs, a loading
 * overlay is shown and the window ignores input. Both are restored when the result arrives. The
 * result is stored in UserConfigInfos, and then either the open-class URL is launched or
 * AuthenWindow is shown, which may lead to the authentication URL.
 */
namespace VeldaRel.Pages.MsgCenter
{
    using System;
    using System.Windows;
    using System.Windows.Input;

    using Business.Cmd;
    using Business.Enum;
    using Business.Model;
    using VeldaRel.Common.Config;
    using VeldaRel.Common.Helper;
    using VeldaRel.Common.Other;
    using Log;
    using Bridger.Common;
    using ViewModel.Account;

    public partial class OpenClassWindow
    {
        public OpenClassWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the user drag the borderless window from the element this handler is attached to.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 打开调起窗口
        /// </summary>
        public static void Show(Window owner)
        {
            try
            {
                var openwindow = new OpenClassWindow
                                        {
                                            Owner = owner
                                        };
                openwindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast($"出现异常：{ex.Message}");
                LogHelper.WriteException(ex);
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //调起权限班级
        private void OnOpenClass(object sender, RoutedEventArgs e)
        {
            if (UserConfigInfos.Instance().IsAgencyLogin && !UserConfigInfos.Instance().IsSetPasswordByAgency)
            {
                // A false result means the password was not set, so the authentication check is
                // never sent.
                if (!Views.Common.More.SetWkAccountPasswordWindow.Show())
                {
                    return;
                }
            }
            PostNewGetIsAuthenCommand(UserConfigInfos.Instance().AuthenAccount);
            
        }

        #region 网页版认证
        /// <summary>
        /// 获取认证状态
        /// </summary>
        /// <param name="account"></param>
        private void PostNewGetIsAuthenCommand(string account)
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;
            var cmd = new CommandOfGetIsAuthen
            {
                UriParam = account
            };
            cmd.NotifyResult += GetIsAuthen_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetIsAuthen_NotifyResult(Command cmd)
        {
            // Overlay and hit testing are restored before the failure check, so the window becomes
            // usable again whether or not the request succeeded.
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsHitTestVisible = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var localModel = (AccountAuthenModel) cmd.Model;
            UserConfigInfos.Instance().Authen = (AuthenState) localModel.IsAuthen;
            // The value 2 opens the open-class page directly; any other state shows AuthenWindow
            // with the server's reason, and only a true result opens the authentication page.
            if (localModel.IsAuthen == 2)
            {
                GoToOpenClass();
                return;
            }
            var result = Views.Common.Account.AuthenWindow.Show(this, (AuthenState) localModel.IsAuthen, localModel.Reason);
            if (result)
            {
                GoToAuthenAccount();
            }
        }

        /// <summary>
        /// 打开身份认证窗口
        /// </summary>
        private void GoToAuthenAccount()
        {
            var account = UserConfigInfos.Instance().AuthenAccount;
            var pwd = UserConfigInfos.Instance().Password;
            // The stored password is encrypted and then passed through GetUrlUtf8String before
            // going into the query string, as in GoToOpenClass.
            pwd = EncryptHelper.Encrypt(pwd);
            var url = $"{PublicBusiness.RootUrlListModel.AccountAuthenUrl}?SignIn_Type=3&Account={account}&ptype={DradarelStringConverter.GetUrlUtf8String(pwd)}";
            // If the browser cannot be launched, the full URL is shown in a message box.
            if (Browser.OpenLink(url)) return;
            MessageBox.Show(this, $"打开网址失败:{url}");
        }

        private void GoToOpenClass()
        {
            var account = UserConfigInfos.Instance().AuthenAccount;
            var pwd = UserConfigInfos.Instance().Password;
            pwd = EncryptHelper.Encrypt(pwd);
            var url = $"{PublicBusiness.RootUrlListModel.OpenClassUrl}?account={account}&ptype={DradarelStringConverter.GetUrlUtf8String(pwd)}";
            if (Browser.OpenLink(url)) return;
            MessageBox.Show(this, $"打开网址失败:{url}");
        }
        private void ToastMessage(string msg)
        {
            Toaster.Toast(this, msg);
        }
        #endregion 网页版认证
    }
}
