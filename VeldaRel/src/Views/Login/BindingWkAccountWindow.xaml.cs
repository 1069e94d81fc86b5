/*
 * A modal login dialog that binds this client's agency credentials to an existing account typed by
 * the user, or creates a new account for them. Both paths build a command from the agency code,
 * account and password in UserConfigInfos and hand it to BusinessCommandManager. Each path has a
 * NotifyResult handler that restores the UI and either toasts the error or fills the shared result
 * and closes. The static Show opens the dialog and returns that result object to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;
using VeldaRel.Component.Waiting;
using VeldaRel.Log;

namespace VeldaRel.Views.Login
{
    public class RegisterResult
    {
        public bool Suc;
        public string Account;
        public string Password;
    }

    public partial class BindingWkAccountWindow : Window
    {
        #region
        /// <summary>
        /// Suc starts false, so any way of closing the dialog without a successful callback reports
        /// failure; Model is filled only alongside Suc = true.
        /// </summary>
        public class BindingWkAccountResult
        {
            public bool Suc;
            public AccountModel Model;
        }
        #endregion

        #region
        /// <summary>
        /// Show assigns this before the dialog opens, and the handlers that write Suc and Model
        /// rely on it being set.
        /// </summary>
        private BindingWkAccountResult _ret;
        #endregion

        #region
        public BindingWkAccountWindow()
        {
            InitializeComponent();
        }

        private void UserAccountBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Focus is moved at Background priority so the change happens after the current Return
            // key event has finished processing.
            if (e.Key == Key.Return)
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(PasswordBox);
                }));
        }

        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Runs every time the password box gains focus, including when Return in the account
            // box moves focus here.
            VirtualKeyboard.Instance().TryRun();
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                BindingWkAccount();
        }

        private void OnBindWkAccount(object sender, RoutedEventArgs e)
        {
            // Switches from the choice panel to the input panel and clears both fields, so values
            // from an earlier visit never reappear.
            BindingAccountGrid.Visibility = Visibility.Visible;
            SwitchBindingAccountGrid.Visibility = Visibility.Hidden;
            UserAccountBox.Text = string.Empty;
            PasswordBox.Password = string.Empty;
            UserAccountBox.Focus();
        }

        private void OnBindNewWkAccount(object sender, RoutedEventArgs e)
        {
            PostNewLoginByThirdOfNewCommand();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            BindingWkAccount();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Only swaps the panels back; the fields are cleared the next time the input panel is
            // opened.
            BindingAccountGrid.Visibility = Visibility.Hidden;
            SwitchBindingAccountGrid.Visibility = Visibility.Visible;
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _ret.Suc = false;
            Close();
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str);
        }

        private void BindingWkAccount()
        {
            // The account is trimmed, so "  abc " is sent as "abc".
            string account = UserAccountBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(account))
            {
                ToastMessage("请输入您的账号.");
                return;
            }

            // The password is not trimmed: a whitespace-only password is rejected, but one with
            // surrounding spaces is sent unchanged.
            string password = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                ToastMessage("请输入您的密码.");
                return;
            }

            PostNewLoginByThirdOfBindingCommand(account, password);

        }

        #region 微课云账号绑定
        private void PostNewLoginByThirdOfBindingCommand(string account, string password)
        {
            // The spinner is shown and the whole window is disabled until the result handler runs,
            // which blocks a second submit by button or Return.
            LoadingWaiting.Visibility = Visibility.Visible;
            IsEnabled = false;

            CommandOfLoginByThirdOfBinding cmd = new CommandOfLoginByThirdOfBinding
            {
                UriParam = new LoginByThirdOfBindingWkAccountParams
                {
                    Thirdcode = UserConfigInfos.Instance().AgencyCode,
                    Account =  UserConfigInfos.Instance().AgencyAccount,
                    Password = UserConfigInfos.Instance().AgencyPassword,
                    WkAccount = account,
                    WkPassword = password
                }
            };
            cmd.NotifyResult += LoginByThirdOfBinding_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void LoginByThirdOfBinding_NotifyResult(Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Hidden;
            IsEnabled = true;

            // On failure the window stays open with the input panel intact, so the user can
            // correct the values and retry.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // Success ends the modal loop, and Show returns this same _ret to its caller.
            _ret.Suc = true;
            _ret.Model = (AccountModel)cmd.Model;
            Close();
        }

        #endregion

        #region 微课云新建账号
        private void PostNewLoginByThirdOfNewCommand()
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            IsEnabled = false;

            CommandOfLoginByThirdOfNew cmd = new CommandOfLoginByThirdOfNew
            {
                UriParam = new LoginByThirdOfNewWkAccountParams
                {
                    Thirdcode = UserConfigInfos.Instance().AgencyCode,
                    Account = UserConfigInfos.Instance().AgencyAccount,
                    Password = UserConfigInfos.Instance().AgencyPassword,
                }
            };
            cmd.NotifyResult += LoginByThirdOfNew_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void LoginByThirdOfNew_NotifyResult(Command cmd)
        {
            // Mirrors the binding handler, so both paths leave the caller the same kind of result.
            LoadingWaiting.Visibility = Visibility.Hidden;
            IsEnabled = true;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            _ret.Suc = true;
            _ret.Model = (AccountModel)cmd.Model;
            Close();
        }
        #endregion

        public static BindingWkAccountResult Show()
        {
            try
            {
                // Setting Owner to the main window keeps the dialog tied to it; _ret is created
                // here before ShowDialog blocks.
                BindingWkAccountWindow wnd = new BindingWkAccountWindow { Owner = Application.Current.MainWindow,_ret = new BindingWkAccountResult()};
                wnd.ShowDialog();
                return wnd._ret;
            }
            catch (Exception ex)
            {
                // Any exception while creating or running the dialog is toasted and logged rather
                // than passed to the caller.
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }

            // Reached only after an exception, and returns a fresh result whose Suc is false and
            // whose Model is null.
            return new BindingWkAccountResult();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing the left button on the element that raises
            // this event.
            DragMove();
        }
        #endregion
    }
}
