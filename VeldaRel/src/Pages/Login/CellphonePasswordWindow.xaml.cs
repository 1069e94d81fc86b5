/*
 * Lets a user reset a password by phone in two server round-trips. OnGetVerifyCode checks the
 * number and requests an SMS code. GetBackPassword checks the code and both password fields before
 * posting the change. While a command is in flight, EnableContentGrid disables input and shows the
 * loading indicator, and each result handler undoes that first. After a code is sent, the
 * DelayTimer counts _remainingTime down once per tick and keeps the resend button disabled until
 * the count reaches zero. Show opens the window modally over the main window with the phone number
 * already filled in.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Login
{
    public partial class CellphonePasswordWindow
    {
        /// <summary>
        /// Created once in the constructor and reused for every countdown, so the tick handler is
        /// attached only once.
        /// </summary>
        private readonly DelayTimer _delayTimer;
        private int _remainingTime;

        public CellphonePasswordWindow()
        {
            InitializeComponent();
            _delayTimer = new DelayTimer(1000);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        private bool _delayTimer_TimerTick()
        {
            // The count is decremented before it is displayed. If _remainingTime starts at 60, the
            // first tick shows 59秒 and the sixtieth tick re-enables the button.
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

        private void Password_OnGotFocus(object sender, RoutedEventArgs e)
        {
            App.VirtualKeyboard().TryRun();
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Pressing Return in a password box takes the same submit path as the button.
            if (e.Key == Key.Return)
            {
                GetBackPassword();
            }
        }

        private void OnGetBack(object sender, RoutedEventArgs e)
        {
            GetBackPassword();
        }

        private void GetBackPassword()
        {
            string phoneNumber = CellphoneNumberTextBlock.Text.Trim();
            // 第1步 验证手机账号
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                ToastMessage("请输入手机号");
                return;
            }
            if (!FunConst.IsPhone(phoneNumber))
            {
                ToastMessage("不是合法的手机账号");
                return;
            }

            // 第2步 检测验证码
            string verifyCode = VerifyCodeTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                ToastMessage("短信验证码不能为空或空字符串");
                return;
            }

            // 第3步 检测密码
            string n1 = NewPasswordBox.Password;
            string n2 = ConfirmPasswordBox.Password;
            // The passwords are compared before trimming, so "abc " and "abc" count as different,
            // even though the trimmed value is what gets sent.
            if (!string.Equals(n1, n2))
            {
                ToastMessage("新密码与确认密码不一致");
                return;
            }
            // Only the trimmed new password is posted, so leading and trailing spaces are dropped.
            n1 = n1.Trim();
            if (string.IsNullOrWhiteSpace(n1))
            {
                ToastMessage("新密码不能为空字串");
                return;
            }
            n2 = n2.Trim();
            if (string.IsNullOrWhiteSpace(n2))
            {
                ToastMessage("确认密码不能为空字串");
                return;
            }

            PostNewModifyCellphonePasswordCommand(phoneNumber, verifyCode, n1);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnGetVerifyCode(object sender, RoutedEventArgs e)
        {
            string phoneNumber = CellphoneNumberTextBlock.Text.Trim();
            // 验证手机账号
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                ToastMessage("手机账号不能为空或空字符串");
                return;
            }
            if (!FunConst.IsPhone(phoneNumber))
            {
                ToastMessage("不是合法的手机账号");
                return;
            }

            PostNewGetVerifyCodeCommand(phoneNumber);
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str, false, 0, 0, PlacementMode.Center, 2000);
        }

        private void PostNewGetVerifyCodeCommand(string account)
        {
            EnableContentGrid(false);
            // Input stays disabled until RetrievePasswordByPhone_NotifyResult runs.
            var cmd = new CommandOfRetrievePasswordByPhone { UriParam = account };
            cmd.NotifyResult += RetrievePasswordByPhone_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void RetrievePasswordByPhone_NotifyResult(Command cmd)
        {
            // Input is re-enabled before the result is checked, so a failure leaves the form
            // usable for another try.
            EnableContentGrid(true);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            const string text = "验证码发送成功，请在30分钟内输入。";
            ToastMessage(text);
            _remainingTime = SiteConst.PhoneCodeInterval;
            GetVerifyCodeButton.IsEnabled = false;
            // The "##'秒'" format prints the number followed by 秒, so 60 becomes 60秒; a zero would
            // print only 秒 because # suppresses it.
            GetVerifyCodeButton.Content = _remainingTime.ToString("##'秒'");
            _delayTimer.Start();
        }

        private void PostNewModifyCellphonePasswordCommand(string account, string phoneCode, string newPassword)
        {
            EnableContentGrid(false);

            var param = new ModifyPhonePasswordParam
            {
                Phone = account,
                PhoneCode = phoneCode,
                NewPassword = newPassword
            };

            var cmd = new CommandOfChangePasswordByPhone { UriParam = param };
            cmd.NotifyResult += ChangePasswordByPhone_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void ChangePasswordByPhone_NotifyResult(Command cmd)
        {
            EnableContentGrid(true);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A lost connection closes the window without a toast; any other failure keeps the
                // window open and shows the error.
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    Toaster.Toast(this, cmd.GetErrorMessage(), false, 0, 0, PlacementMode.Center, 2000);
                }
                return;
            }
            // The window closes first and the toast is then shown without a window, since this one
            // no longer exists to anchor the message.
            Close();
            Toaster.Toast("手机修改密码成功。");
        }

        private void EnableContentGrid(bool enable)
        {
            ContentGrid.IsEnabled = enable;
            LoadingWaiting.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
        }

        public static void Show(string phone)
        {
            try
            {
                // The nested initializer sets Text on the text block that InitializeComponent
                // created, before the dialog is shown.
                var w = new CellphonePasswordWindow
                {
                    Owner = Application.Current.MainWindow,
                    CellphoneNumberTextBlock = { Text = phone }
                };
                // ShowDialog blocks until the window closes; any exception from creating or
                // showing the window is toasted and logged.
                w.ShowDialog();
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by the element that received the left-button press.
            DragMove();
        }
    }
}
