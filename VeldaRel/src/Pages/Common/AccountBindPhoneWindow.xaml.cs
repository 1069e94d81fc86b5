/*
 * Binds a phone number to the current authenticated account using an SMS verification code and a
 * password, through two asynchronous business commands. The verify-code button sends the first
 * command, and its success starts a countdown that keeps the button disabled until _remainingTime
 * runs out. The OK button, or Enter in the password box, validates the fields and posts the bind
 * command. While either command runs, the content grid is disabled and a loading overlay is shown,
 * until that command's result callback re-enables them. Show runs the window modally and returns
 * the string model from a successful bind, or null otherwise.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Interaction logic for AccountBindPhoneWindow.xaml
    /// </summary>
    public partial class AccountBindPhoneWindow
    {
        /// <summary>
        /// Drives the resend countdown; its TimerTick is wired once in the constructor to
        /// _delayTimer_TimerTick.
        /// </summary>
        private readonly DelayTimer _delayTimer;
        
        /// <summary>
        /// Countdown value shown on the verify-code button; it is reset from
        /// SiteConst.PhoneCodeInterval each time a code is sent.
        /// </summary>
        private int _remainingTime = 0;
        /// <summary>
        /// Value returned by Show; it stays null unless the bind command succeeds.
        /// </summary>
        private string _ret = null;

        public AccountBindPhoneWindow()
        {
            InitializeComponent();

            _delayTimer = new DelayTimer(1000);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Decrements the countdown on each tick and returns false while it continues. At zero or
        /// below it re-enables the button with its retry caption and returns true. For example,
        /// starting from 3, the ticks show 2, then 1, and the third tick re-enables the button.
        /// </summary>
        private bool _delayTimer_TimerTick()
        {
            _remainingTime--;
            if (_remainingTime <= 0)
            {
                GetVerifyCodeButton.IsEnabled = true;
                GetVerifyCodeButton.Content = "重新获取";
                return true;
            }

            GetVerifyCodeButton.Content = string.Format("{0}秒", _remainingTime);
            return false;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            ActiveChangeAccount();
        }

        /// <summary>
        /// Checks in a fixed order: the phone is present, the phone passes FunConst.IsPhone, the
        /// code is present, then the password is present. It toasts the first failure and stops,
        /// and it posts the bind command only when every check passes. The password is read
        /// untrimmed, unlike the phone and the code.
        /// </summary>
        private void ActiveChangeAccount()
        {
            var phone = CellphoneNumberTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(phone))
            {
                ToastMessage("请输入手机号");
                return;
            }

            if (!FunConst.IsPhone(phone))
            {
                ToastMessage("不是合法的手机账号");
                return;
            }

            var verifyCode = VerifyCodeTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                ToastMessage("短信验证码不能为空或空字符串");
                return;
            }

            var password = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                Toaster.Toast(this, "请输入密码");
                return;
            }
            PostNewActiveChangeAccountByPhoneCommand(App.UserConfigInfos().AuthenAccount, verifyCode, phone, password);
        }

        private void Password_OnGotFocus(object sender, RoutedEventArgs e)
        {
            App.VirtualKeyboard().TryRun();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str);
        }

        private void OnGetVerifyCode(object sender, RoutedEventArgs e)
        {
            var phone = CellphoneNumberTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(phone))
            {
                ToastMessage("手机账号不能为空或空字符串");
                return;
            }

            if (!FunConst.IsPhone(phone))
            {
                ToastMessage("不是合法的手机账号");
                return;
            }

            PostNewGetVerifyCodeCommand(phone);
        }

        /// <summary>
        /// The request carries the authenticated account plus the phone, and the grid stays
        /// disabled until GetVerifyCode_NotifyResult runs.
        /// </summary>
        private void PostNewGetVerifyCodeCommand(string phone)
        {
            EnableContentGrid(false);

            var cmd = new Business.CommandOfActiveAccountByPhone
            {
                UriParam = new Business.Params.ActiveAccountByPhoneParam { Account = App.UserConfigInfos().AuthenAccount, Phone =phone },
            };
            cmd.NotifyResult += GetVerifyCode_NotifyResult;
            Business.BusinessCommandManager.Start(cmd);
        }
        private void GetVerifyCode_NotifyResult(Business.Command cmd)
        {
            // Re-enabling first leaves the window usable on both the failure path and the success
            // path.
            EnableContentGrid(true);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var str = string.Format("短信验证码已发送到手机号为{0}\r\n的手机上。", CellphoneNumberTextBox.Text.Trim());
            ToastMessage(str);
            // Only a successful send starts the countdown, so a failed request leaves the button
            // clickable for an immediate retry.
            _remainingTime = SiteConst.PhoneCodeInterval;
            GetVerifyCodeButton.IsEnabled = false;
            // The custom format prints the count followed by the literal suffix; with "##", a
            // count of 0 prints no digits.
            GetVerifyCodeButton.Content = _remainingTime.ToString("##'秒'");
            _delayTimer.Start();
        }

        private void PostNewActiveChangeAccountByPhoneCommand(string account, string authCode, string phone, string password)
        {
            EnableContentGrid(false);

            var cmd = new Business.CommandOfActiveChangeAccountByPhone
            {
                UriParam = new Business.Params.ActiveChangeAccountByPhone { Account = account, Phone = phone, AuthCode = authCode, Password = password },
            };
            cmd.NotifyResult += ActiveChangeAccountByPhone_NotifyResult;
            Business.BusinessCommandManager.Start(cmd);
        }
        /// <summary>
        /// A failure with Disconnected set closes the window silently, leaving _ret null. Other
        /// failures toast the error and keep the window open for another attempt. On success, Model
        /// is cast to string and stored before closing, so that Show can return it.
        /// </summary>
        private void ActiveChangeAccountByPhone_NotifyResult(Business.Command cmd)
        {
            EnableContentGrid(true);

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
            Toaster.Toast("手机验证成功。");
            _ret = (string) cmd.Model;
            Close();
        }

        /// <summary>
        /// Disabling the grid while a command is in flight blocks a second submission, and the
        /// overlay is visible exactly when the grid is disabled.
        /// </summary>
        private void EnableContentGrid(bool enable)
        {
            ContentGrid.IsEnabled = enable;
            LoadingWaiting.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The owner is the application's main window. Any exception from construction or from the
        /// dialog is toasted and logged, and Show then returns null.
        /// </summary>
        public static string Show()
        {
            try
            {
                var win = new AccountBindPhoneWindow { Owner = Application.Current.MainWindow };
                win.ShowDialog();
                return win._ret;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return null;
            }
        }

        /// <summary>
        /// Enter in the password box runs the same validation and submit path as OK.
        /// </summary>
        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Return))
            {
                ActiveChangeAccount();
            }
        }
    }
}
