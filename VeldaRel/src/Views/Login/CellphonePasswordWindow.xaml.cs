/*
 * Dialog for resetting a password by phone: the user first requests an SMS code, then submits the
 * code with a new password. OnGetVerifyCode and GetBackPassword validate the input, and each
 * starts a business command whose NotifyResult handler runs when the command completes. Until
 * then, EnableContentGrid locks the form and shows the loading overlay. After a code is sent,
 * _delayTimer counts _remainingTime down on the resend button. Show is the entry point: it fills
 * in the phone number, then opens the window modally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// CellphonePasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CellphonePasswordWindow : Window
    {
        /// <summary>
        /// Constructed with 1000, matching the one-second step of _remainingTime per tick. It is
        /// started only in RetrievePasswordByPhone_NotifyResult.
        /// </summary>
        private readonly DelayTimer _delayTimer;
        /// <summary>
        /// Seconds left before another code may be requested. It is reset to
        /// SiteConst.PhoneCodeInterval after each successful send.
        /// </summary>
        private int _remainingTime;
        public CellphonePasswordWindow()
        {
            InitializeComponent();

            _delayTimer = new DelayTimer(1000);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// Decrements once per tick; for example, from 60 the button reads "59秒". At zero or below
        /// it re-enables the button, shows the retry label and returns true; otherwise it returns
        /// false.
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

        /// <summary>
        ///     密码控件获得焦点事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Password_OnGotFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboard.Instance().TryRun();
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in a password box submits the same way as the button does.
            if (e.Key == Key.Return)
            {
                this.GetBackPassword();
            }
        }

        private void OnGetBack(object sender, RoutedEventArgs e)
        {
            GetBackPassword();
        }

        private void GetBackPassword()
        {
            // The number was filled in by Show, but it is still checked here, for blank and for
            // phone format, and both failures give the same message.
            var strAccount = CellphoneNumberTextBlock.Text.Trim();
            if (string.IsNullOrWhiteSpace(strAccount))
            {
                ToastMessage("请输入正确手机号。");
                return;
            }
            if (!FunConst.IsPhone(strAccount))
            {
                ToastMessage("请输入正确手机号。");
                return;
            }

            var phoneCode = VerifyCodeTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(phoneCode))
            {
                ToastMessage("短信验证码不能为空或空字符串");
                return;
            }

            var newPassword = this.NewPasswordBox.Password;
            var confirmPassword = this.ConfirmPasswordBox.Password;
            // The two passwords are compared before trimming, so entries that differ only by
            // surrounding spaces are rejected as mismatched. The trimmed new password is what gets
            // sent.
            if (!String.Equals(newPassword, confirmPassword))
            {
                ToastMessage("新密码与确认密码不一致");
                return;
            }

            newPassword = newPassword.Trim();
            if (string.IsNullOrWhiteSpace(newPassword))
            {
                ToastMessage("新密码不能为空字串");
                return;
            }

            confirmPassword = confirmPassword.Trim();
            if (string.IsNullOrWhiteSpace(confirmPassword))
            {
                ToastMessage("确认密码不能为空字串");
                return;
            }
            this.PostNewModifyCellphonePasswordCommand(strAccount, phoneCode,newPassword);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnGetVerifyCode(object sender,RoutedEventArgs e)
        {
            var strAccount = CellphoneNumberTextBlock.Text.Trim();
            if (string.IsNullOrWhiteSpace(strAccount))
            {
                this.ToastMessage("手机账号不能为空或空字符串");
                return;
            }
            if (!FunConst.IsPhone(strAccount))
            {
                this.ToastMessage("不是合法的手机账号");
                return;
            }

            PostNewGetVerifyCodeCommand(strAccount);
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str, false, 0.0, 0.0, PlacementMode.Center, 2000);
        }

        #region 找回密码

        private void PostNewGetVerifyCodeCommand(string account)
        {
            // The form is locked before the command starts so the request cannot be resent, and
            // the result handler unlocks it on both success and failure.
            this.EnableContentGrid(false);
            var command = new CommandOfRetrievePasswordByPhone()
            {
                UriParam = account
            };
            command.NotifyResult += this.RetrievePasswordByPhone_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void RetrievePasswordByPhone_NotifyResult(Command cmd)
        {
            this.EnableContentGrid(true);
            if (cmd.LoadResult == Business.Enum.LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            string message = "验证码发送成功，请在30分钟内输入。";
            ToastMessage(message);
            // Starts the resend countdown. For example, an interval of 60 shows "60秒" through the
            // custom format, and the timer then ticks it down to zero.
            _remainingTime = SiteConst.PhoneCodeInterval;
            GetVerifyCodeButton.IsEnabled = false;
            GetVerifyCodeButton.Content = _remainingTime.ToString("##'秒'");
            _delayTimer.Start();
        }
        #endregion

        #region 找回密码通过手机更新密码

        private void PostNewModifyCellphonePasswordCommand(string account, string phoneCode,string newPassword)
        {
            this.EnableContentGrid(false);
            var command = new CommandOfChangePasswordByPhone()
            {
                UriParam = new ModifyPhonePasswordParam()
                {
                    Phone = account,
                    PhoneCode = phoneCode,
                    NewPassword = newPassword
                }
            };
            command.NotifyResult += this.ChangePasswordByPhone_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void ChangePasswordByPhone_NotifyResult(Command cmd)
        {
            EnableContentGrid(true);
            // A failure flagged as disconnected closes the dialog without a toast. Any other
            // failure keeps the dialog open and shows the error.
            if (cmd.LoadResult == Business.Enum.LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                Toaster.Toast(this, cmd.GetErrorMessage(), false, 0.0, 0.0, PlacementMode.Center, 2000);
            }
            else
            {
                // The dialog closes before the toast, so the success message goes through the
                // overload that is given no window.
                this.Close();
                Toaster.Toast("手机修改密码成功。", null, false, 0.0, 0.0, PlacementMode.Center, 2000);
            }
        }
        #endregion

        void EnableContentGrid(bool enable)
        {
            ContentGrid.IsEnabled = enable;
            LoadingWaiting.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
        }

        public static void Show(string phone)
        {
            try
            {
                var window = new CellphonePasswordWindow();
                // The window is owned by the application's main window, and ShowDialog blocks
                // until it closes. Any exception from building or showing it is toasted and logged
                // instead of reaching the caller.
                window.Owner = System.Windows.Application.Current.MainWindow;
                window.CellphoneNumberTextBlock.Text = phone;
                window.ShowDialog();
            }
            catch (Exception err)
            {
                Toaster.Toast("出现异常：" + err.Message);
                LogHelper.WriteException(err);
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
