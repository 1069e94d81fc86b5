/*
 * Dialog that starts password recovery from an account name. OnNextStep shows the loading overlay,
 * and PostIsActivePhoneOrEmailCommand disables the account form before starting a command that
 * looks up the account's verified contacts. IsActivePhoneOrEmail_NotifyResult restores both. If an
 * email comes back, this dialog closes and EmailAccountPasswordWindow takes over; if not, the
 * account form is swapped for the hint and recovery-mode panels.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// GetPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GetPasswordWindow : Window
    {
        /// <summary>
        /// Verified email from the last successful lookup. It is null before any lookup, and
        /// GetPasswordByEmail refuses to continue while it is blank.
        /// </summary>
        private string _authenEmail;

        public GetPasswordWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region 发送短信或邮件验证
        private void OnNextStep(object sender, RoutedEventArgs e)
        {
            var strAccount = AccountTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(strAccount))
            {
                Toaster.Toast(this, "请输入要找回密码的账号", false, 0.0, 0.0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
                return;
            }
            LoadingWaiting.Visibility = Visibility.Visible;
            PostIsActivePhoneOrEmailCommand(strAccount);
        }

        private void PostIsActivePhoneOrEmailCommand(string account)
        {
            AccountGrid.IsEnabled = false;
            var command = new CommandOfGetActivePhoneOrEmail()
            {
                UriParam = account
            };
            command.NotifyResult += this.IsActivePhoneOrEmail_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void IsActivePhoneOrEmail_NotifyResult(Command cmd)
        {

            // The overlay and form are restored before the result is checked, so a failed lookup
            // leaves the form usable for another try.
            LoadingWaiting.Visibility = Visibility.Collapsed;
            AccountGrid.IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(this, cmd.GetErrorMessage(), false, 0.0, 0.0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
            }
            else
            {
                // A successful command is expected to carry an AuthenPhoneEmailModel. The email is
                // stored even when blank, so GetPasswordByEmail later sees the same answer.
                var model = (AuthenPhoneEmailModel)cmd.Model;
                _authenEmail = model.Email;

                if (string.IsNullOrWhiteSpace(model.Email))
                {
                    HintGrid.Visibility = Visibility.Visible;
                    AccountGrid.Visibility = Visibility.Collapsed;
                    GetBackModeGrid.Visibility = Visibility.Visible;
                    return;
                }
                
                // This dialog closes before the email window opens, so only one recovery window is
                // showing.
                Close();
                EmailAccountPasswordWindow.Show(_authenEmail);
            }
        }
        #endregion

        private void GetPasswordByEmail(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_authenEmail))
            {
                Toaster.Toast("您未验证邮箱，请使用其它方式找回密码！");
                return;
            }
            Close();
            EmailAccountPasswordWindow.Show(_authenEmail);
        }

        public static void Show(Window owner)
        {
            try
            {
                var window = new GetPasswordWindow();
                // The window is modal to the given owner, and exceptions are toasted and logged
                // rather than thrown to the caller.
                window.Owner = owner;
                window.ShowDialog();
            }
            catch (Exception err)
            {
                Toaster.Toast("出现异常：" + err.Message);
                LogHelper.WriteException(err);
            }
        }
    }
}
