/*
 * Asks for an account, looks up which of its phone and email are verified, and routes the user to
 * the matching recovery window. OnNextStep checks the input and starts
 * CommandOfGetActivePhoneOrEmail. IsActivePhoneOrEmail_NotifyResult stores both values and then
 * either opens a recovery window directly or shows the mode choice. The stored _authenPhone and
 * _authenEmail are what the phone and email buttons check later.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.Views.Login;

namespace VeldaRel.Pages.Login
{
    public partial class PasswordGetModeWindow
    {
        /// <summary>
        /// Stays blank until a successful lookup stores the phone value from the result model.
        /// </summary>
        private string _authenPhone;
        private string _authenEmail;

        public PasswordGetModeWindow()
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

        private void OnNextStep(object sender, RoutedEventArgs e)
        {
            string account = AccountTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(account))
            {
                const string str = "请输入要找回密码的账号";
                Toaster.Toast(this, str, false, 0, 0, PlacementMode.Center, 2000);
                return;
            }

            // The loading indicator is shown here, and the account grid is disabled in
            // PostIsActivePhoneOrEmailCommand; the result handler reverses both.
            LoadingWaiting.Visibility = Visibility.Visible;
            PostIsActivePhoneOrEmailCommand(account);
        }

        private void PostIsActivePhoneOrEmailCommand(string account)
        {
            AccountGrid.IsEnabled = false;
            var cmd = new CommandOfGetActivePhoneOrEmail { UriParam = account };
            cmd.NotifyResult += IsActivePhoneOrEmail_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void IsActivePhoneOrEmail_NotifyResult(Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            AccountGrid.IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                string errorMessage = cmd.GetErrorMessage();
                Toaster.Toast(this, errorMessage, false, 0, 0, PlacementMode.Center, 2000);
            }
            else
            {
                // A successful result is read as AuthenPhoneEmailModel; any other model type would
                // make the cast throw.
                var model = (AuthenPhoneEmailModel)cmd.Model;
                _authenPhone = model.Phone;
                _authenEmail = model.Email;
                // When neither is verified, the hint and the mode choice are both shown, and
                // either mode button then answers with a toast because both stored values are
                // blank.
                if (string.IsNullOrWhiteSpace(model.Phone) && string.IsNullOrWhiteSpace(model.Email))
                {
                    HintGrid.Visibility = Visibility.Visible;
                    AccountGrid.Visibility = Visibility.Collapsed;
                    GetBackModeGrid.Visibility = Visibility.Visible;
                }
                else if (!string.IsNullOrWhiteSpace(model.Phone) && !string.IsNullOrWhiteSpace(model.Email))
                {
                    // When both are verified, the mode choice is shown without the hint so the
                    // user can pick one.
                    HintGrid.Visibility = Visibility.Collapsed;
                    AccountGrid.Visibility = Visibility.Collapsed;
                    GetBackModeGrid.Visibility = Visibility.Visible;
                }
                else if (!string.IsNullOrWhiteSpace(model.Phone))
                {
                    // When only the phone is verified, this window closes before the phone window
                    // opens modally over the main window.
                    Close();
                    CellphonePasswordWindow.Show(_authenPhone);
                }
                else
                {
                    // Reached when the phone is blank and the email is not, because the case where
                    // both are blank is handled first.
                    Close();
                    EmailAccountPasswordWindow.Show(_authenEmail);
                }
            }
        }

        private void GetPasswordByEmail(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_authenEmail))
            {
                const string text = "您未验证邮箱，请使用其它方式找回密码！";
                Toaster.Toast(text);
            }
            else
            {
                // Because Close runs before Show, this dialog is gone while the next modal window
                // runs.
                Close();
                EmailAccountPasswordWindow.Show(_authenEmail);
            }
        }

        private void GetPasswordByCellphone(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_authenPhone))
            {
                const string text = "您未验证手机，请使用其它方式找回密码！";
                Toaster.Toast(text);
            }
            else
            {
                Close();
                CellphonePasswordWindow.Show(_authenPhone);
            }
        }

        /// <summary>
        /// Opens the chooser modally with the given owner; any exception during creation or display
        /// is toasted and logged.
        /// </summary>
        public static void Show(Window owner)
        {
            try
            {
                var w = new PasswordGetModeWindow { Owner = owner };
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
        }
    }
}
