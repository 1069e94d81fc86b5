/*
 * Modal dialog that changes the signed-in account's password. Show opens it over the main window.
 * Return in a password box or the OK button runs GoModifyPassword, which checks the three boxes in
 * order and stops at the first failure with a toast. Once all checks pass,
 * PostNewModifyPasswordCommand locks the window and starts a command, and its NotifyResult
 * callback unlocks the window again. On success an agency login only gets a toast, while any other
 * login sees a hint, is logged out and is returned to the login page.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Container;
using VeldaRel.Views.Login;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// ModifyPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyPasswordWindow
    {
        public ModifyPasswordWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Focusing a password box tries to start the shared on-screen keyboard.
        /// </summary>
        private void Password_OnGotFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboard.Instance().TryRun();
        }

        /// <summary>
        /// Blocks until the dialog closes; an exception while building or showing it is toasted and
        /// logged, not passed to the caller.
        /// </summary>
        public static void Show()
        {
            try
            {
                var view = new ModifyPasswordWindow
                               {
                                   Owner = Application.Current.MainWindow
                               };
                view.ShowDialog();
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                GoModifyPassword();
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            GoModifyPassword();
        }

        /// <summary>
        /// Example: old "abc123" and new " abc123 " trim to the same text, so the same-as-old check
        /// fires first. A new password of only spaces trims to "" and passes that check, but the
        /// whitespace check catches it.
        /// </summary>
        private void GoModifyPassword()
        {
            string oldPassword = OldPasswordBox.Password;
            if (string.IsNullOrEmpty(oldPassword))
            {
                ToastMessage("密码不能为空");
                return;
            }
            string newPassword = NewPasswordBox.Password;
            string confirmPassword = ConfirmPasswordBox.Password;
            // Only the new password is trimmed for this comparison; the old password is used and
            // sent exactly as typed.
            if (oldPassword == newPassword.Trim())
            {
                ToastMessage("新密码跟旧密码一样");
                return;
            }
            if (string.IsNullOrWhiteSpace(newPassword))
            {
                ToastMessage("新密码不能为空或空格");
                return;
            }
            // The confirmation is compared untrimmed, so "abc1234 " and "abc1234" count as
            // different.
            if (!string.Equals(newPassword, confirmPassword))
            {
                ToastMessage("新密码与确认密码不一致");
                return;
            }
            // Length is counted after trimming, so surrounding spaces do not help reach
            // SiteConst.MinPasswordLength.
            if (newPassword.Trim().Count() < SiteConst.MinPasswordLength)
            {
                ToastMessage("新密码位数不能少于" + SiteConst.MinPasswordLength + "位");
                return;
            }
            // The trimmed value is the one sent to the server.
            newPassword = newPassword.Trim();
            PostNewModifyPasswordCommand(UserConfigInfos.Instance().AuthenAccount, oldPassword, newPassword);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region 密码修改命令
        /// <summary>
        /// The overlay and the disabled window block a second submit while the command runs;
        /// ModifyPassword_NotifyResult re-enables them. The handler is subscribed before Start so
        /// it is in place for the result.
        /// </summary>
        private void PostNewModifyPasswordCommand(string account, string oldPassword, string newPassword)
        {
            Waiting.Visibility = Visibility.Visible;
            IsEnabled = false;
            var cmd = new CommandOfModifyPassword
            {
                UriParam = new ModifyPasswordParam
                {
                    Account = account,
                    OldPassword = oldPassword,
                    NewPassword = newPassword
                }
            };
            cmd.NotifyResult += ModifyPassword_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Unlocks the window whatever the outcome. A failure caused by disconnection closes the
        /// dialog without a message. Any other failure shows the error and keeps the dialog open
        /// for another try.
        /// </summary>
        private void ModifyPassword_NotifyResult(Business.Cmd.Command cmd)
        {
            Waiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                Toaster.Toast(this, cmd.GetErrorMessage());
                return;
            }
            Close();
            if (UserConfigInfos.Instance().IsAgencyLogin)
            {
                Toaster.Toast("修改密码成功。");
                return;
            }
            // Once the user dismisses the hint, the session is logged out and the course manager
            // is cleared, and then the current view is replaced by the login page.
            MessageBox.Show(this, SiteConst.ModifyPasswordHintText);
            UserConfigInfos.Instance().Logout();
            App.ClearUserCourseManager();
            ViewManager.Instance().Replace(new LoginPage());
        }
        #endregion

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str);
        }
    }
}
