/*
 * Binds a phone number to the account stored as AuthenAccount in UserConfigInfos, using an SMS
 * verification code. OnGetVerifyCode first validates the number and posts a code request. On
 * success, a DelayTimer counts SiteConst.PhoneCodeInterval down on the request button and keeps it
 * disabled until the count ends. OK, or Enter in the password box, then validates the number, code
 * and password and posts the bind command. Both commands disable the content grid and show a
 * loading indicator until their NotifyResult handler runs. A successful bind stores the command's
 * Model in _ret, which the static Show returns once the dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.Account
{
    public partial class AccountBindPhoneWindow
    {
        /// <summary>
        /// Created with 1000 and wired to _delayTimer_TimerTick in the constructor; it is started
        /// only after a verification code has been sent.
        /// </summary>
        private readonly DelayTimer _delayTimer;

        /// <summary>
        /// Countdown value shown on the request button; it is set from SiteConst.PhoneCodeInterval
        /// and decremented once per tick.
        /// </summary>
        private int _remainingTime;
        /// <summary>
        /// Value returned by Show; it stays null unless the bind command succeeds.
        /// </summary>
        private string _ret;
        public AccountBindPhoneWindow()
        {
            InitializeComponent();
            _delayTimer=new DelayTimer(1000);
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Decrements before comparing. With a starting value of 3, the ticks show "2秒", then "1秒".
        /// The third tick reaches 0, re-enables the button with its retry label and returns true;
        /// every earlier tick returns false.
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

        private void ActiveChangeAccount()
        {
            // Empty and malformed numbers get the same prompt. Checks run on the number, the code,
            // then the password, and the first failure returns without sending.
            string phone = CellphoneNumberTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(phone))
            {
                ToastMessage("请输入正确手机号。");
                return;
            }
            if (!FunConst.IsPhone(phone))
            {
                ToastMessage("请输入正确手机号。");
                return;
            }

            String authCode = VerifyCodeTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(authCode))
            {
                ToastMessage("短信验证码不能为空或空字符串");
                return;
            }
            String passowrd = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(passowrd))
            {
                Toaster.Toast(this, "请输入密码");
                return;
            }
            // The account comes from the shared user configuration, not from anything the user
            // typed here.
            string account = UserConfigInfos.Instance().AuthenAccount;
            PostNewActiveChangeAccountByPhoneCommand(account, authCode, phone, passowrd);
        }

        private void Password_OnGotFocus(object sender, RoutedEventArgs e)
        {
            VeldaRel.Common.Helper.VirtualKeyboard.Instance().TryRun();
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
            string cellphone = CellphoneNumberTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(cellphone))
            {
                ToastMessage("手机账号不能为空或空字符串");
                return;
            }
            if (!FunConst.IsPhone(cellphone))
            {
                ToastMessage("不是合法的手机账号");
                return;
            }
            PostNewGetVerifyCodeCommand(cellphone);
        }
        /// <summary>
        ///     发送获取验证码命令
        /// </summary>
        /// <param name="phone"></param>
        private void PostNewGetVerifyCodeCommand(string phone)
        {
            EnableContentGrid(false);
             
            // The code request carries the same configured account together with the typed number.
            var cmd = new CommandOfActiveAccountByPhone
            {
                UriParam = new ActiveAccountByPhoneParam()
                {
                    Account = UserConfigInfos.Instance().AuthenAccount,
                    Phone = phone
                }
            };
            cmd.NotifyResult += GetVerifyCode_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        ///     接收获取验证码命令回应通知
        /// </summary>
        /// <param name="cmd"></param>
        private void GetVerifyCode_NotifyResult(Command cmd)
        {
            EnableContentGrid(true);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The number is read again from the text box when the response arrives, rather
                // than taken from the request.
                string str = string.Format("短信验证码已发送到手机号为{0}\r\n的手机上。",
                    CellphoneNumberTextBox.Text.Trim());
                ToastMessage(str);

                _remainingTime = SiteConst.PhoneCodeInterval;
                GetVerifyCodeButton.IsEnabled = false;
                // The "##" pattern drops a zero value entirely, so a starting interval of 60 shows
                // "60秒" while 0 would show just "秒".
                GetVerifyCodeButton.Content = _remainingTime.ToString("##'秒'");
                _delayTimer.Start();
            }
        }
        /// <summary>
        ///     发送激活账号命令
        /// </summary>
        /// <param name="account"></param>
        /// <param name="authCode"></param>
        /// <param name="phone"></param>
        /// <param name="password"></param>
        private void PostNewActiveChangeAccountByPhoneCommand(string account, string authCode, string phone,
                                                              string password)
        {
            EnableContentGrid(false);
            var cmd = new CommandOfActiveChangeAccountByPhone
                          {
                              UriParam =
                                  new ActiveChangeAccountByPhone
                                      {
                                          Account = account,
                                          Phone = phone,
                                          AuthCode = authCode,
                                          Password = password
                                      }
                          };
            cmd.NotifyResult += ActiveChangeAccountByPhone_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        ///     接收激活账号命令回应通知
        /// </summary>
        /// <param name="cmd"></param>
        private void ActiveChangeAccountByPhone_NotifyResult(Command cmd)
        {
            EnableContentGrid(true);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A lost connection closes the dialog with _ret still null, so Show returns null.
                // Other failures keep the form open for another try.
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                Toaster.Toast("手机验证成功。");

                // Model is stored before Close so that Show, which reads _ret after ShowDialog
                // returns, can hand it to the caller.
                _ret = (string)cmd.Model;
                Close();
            }
        }

        /// <summary>
        ///     使内容界面可用
        /// </summary>
        /// <param name="enable"></param>
        private void EnableContentGrid(bool enable)
        {
            // Called with false before each command starts and with true at the top of each
            // response handler, which keeps input blocked while a request is pending.
            ContentGrid.IsEnabled = enable;
            LoadingWaiting.Visibility = enable ? Visibility.Collapsed : Visibility.Visible;
        }

        public static string Show()
        {
            try
            {
                // The owner is always the application's main window. If constructing or showing
                // the dialog throws, the error is toasted and logged and Show returns null.
                var window = new AccountBindPhoneWindow{Owner = Application.Current.MainWindow};
                window.ShowDialog();
                return window._ret;

            }
            catch (Exception exp)
            {
                Toaster.Toast("出现异常：" + exp.Message);
                Log.LogHelper.WriteException(exp);
                return null;
            }
        }
        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ActiveChangeAccount();
            }
        }
    }
}
