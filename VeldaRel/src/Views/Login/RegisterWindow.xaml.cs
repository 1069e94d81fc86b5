/*
 * Runs a modal registration dialog that fetches an auth code when it first loads, draws that code
 * as a captcha image, checks the form locally on submit and then sends a register command. Each
 * command shows the loading overlay and blocks input until its NotifyResult handler runs. The
 * auth-code reply kept in _model supplies both the expected code and the token sent with
 * registration, and _ret carries the outcome back to the static Show caller. A field turns red on
 * a local or server error and goes back to grey as soon as the user edits it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Const;
using VeldaRel.Common.Helper;
using VeldaRel.Common.Other;
using VeldaRel.Component.Control;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// Guards against Loaded firing more than once, so only the first load requests an auth
        /// code.
        /// </summary>
        private bool _inited;
        /// <summary>
        /// Result handed back by Show. Show creates it with Suc false, and only a successful
        /// registration fills it in.
        /// </summary>
        private RegisterResult _ret;
        /// <summary>
        /// Latest auth-code reply. It stays null until the first request succeeds, and until then
        /// OnRegister rejects any code.
        /// </summary>
        private RegisterAuthCodeModel _model;

        public RegisterWindow()
        {
            InitializeComponent();
            Loaded += RegisterWindow_Loaded;
        }

        private void RegisterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_inited)
                return;
            _inited = true;
            PostNewGetRegistAuthCodeCommand();
        } 

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Blocks until the dialog closes and returns its result. If creating or showing the window
        /// throws, the error is toasted and logged, and the caller gets a new failed result.
        /// </summary>
        public static RegisterResult Show()
        {
            try
            {
                // _ret must exist before ShowDialog, because OnBackLogin and
                // AddRegister_NotifyResult write to it.
                RegisterWindow w = new RegisterWindow
                {
                    Owner = Application.Current.MainWindow,
                    _ret = new RegisterResult
                    {
                        Suc = false
                    }
                };
               w.ShowDialog();
                return w._ret;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
                return new RegisterResult
                {
                    Suc = false
                };
            }
        }

        private void OnBackLogin(object sender, RoutedEventArgs e)
        {
            // Leaving through the back button reports failure to Show's caller and clears the
            // captcha image.
            _ret.Suc = false;
            VerificationCodeImage.Source = null;
            this.Close();
        }

        private void OnBackRegister(object sender, RoutedEventArgs e)
        {
            // Swaps the agreement panel back out for the registration form.
            RegisterGrid.Visibility = Visibility.Visible;
            UserAgreementGrid.Visibility = Visibility.Collapsed;
        }

        private void UserAccountBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Focus moves at Background priority, so the change is queued until after the
                // current key handling has finished.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(PasswordBox);
                }));
            }
        }

        private void UserAccountBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeUserAccountBoxState(true);
        }

        private void ChangeUserAccountBoxState(bool valid)
        {
            // Grey (131,131,131) marks a normal field and red marks an invalid one. Each
            // Change*State method below applies this same pair of brushes to its own control.
            SolidColorBrush brush = valid
                ? new SolidColorBrush(new Color {A = 255, R = 131, G = 131, B = 131})
                : new SolidColorBrush(Colors.Red);
            UserAccountBox.Foreground = brush;
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(RepeatPasswordBox);
                }));
            }
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ChangePasswordBoxState(true);
        }

        private void ChangePasswordBoxState(bool valid)
        {
            SolidColorBrush brush = valid
                ? new SolidColorBrush(new Color {A = 255, R = 131, G = 131, B = 131})
                : new SolidColorBrush(Colors.Red);
            PasswordBox.Foreground = brush;
        }

        private void RepeatPasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FocusHelper.FocusLast(EmailTextBox, Dispatcher);
            }
        }

        private void RepeatPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ChangeRepeatPasswordBoxState(true);
        }

        private void ChangeRepeatPasswordBoxState(bool valid)
        {
            SolidColorBrush brush = valid
                ? new SolidColorBrush(new Color {A = 255, R = 131, G = 131, B = 131})
                : new SolidColorBrush(Colors.Red);
            RepeatPasswordBox.Foreground = brush;
        }

        private void EmailTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FocusHelper.FocusLast(VerificationCodeTextBox, Dispatcher);
            }
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeEmailTextBoxState(true);
        }

        private void ChangeEmailTextBoxState(bool valid)
        {
            SolidColorBrush brush = valid
                ? new SolidColorBrush(new Color {A = 255, R = 131, G = 131, B = 131})
                : new SolidColorBrush(Colors.Red);
            EmailTextBox.Foreground = brush;
        }

        private void VerificationCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeVerificationCodeTextBoxState(true);
        }

        private void ChangeVerificationCodeTextBoxState(bool valid)
        {
            SolidColorBrush brush = valid
                ? new SolidColorBrush(new Color {A = 255, R = 131, G = 131, B = 131})
                : new SolidColorBrush(Colors.Red);
            VerificationCodeTextBox.Foreground = brush;
        }

        /// <summary>
        /// Checks run in form order and stop at the first failure, colouring only that field red
        /// and toasting the reason. For example, a two-character account fails the 3 to 40 length
        /// check before the password is examined.
        /// </summary>
        private void OnRegister(object sender, RoutedEventArgs e)
        {
            string account = UserAccountBox.Text;
            if (string.IsNullOrWhiteSpace(account))
            {
                ChangeUserAccountBoxState(false);
                ToastMessage("用户名不能为空。");
                return;
            }
            if (account.Length < 3 ||account.Length>40)
            {
                ChangeUserAccountBoxState(false);
                ToastMessage("用户名长度超过限制。");
                return;
            }

            string password = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码不能为空。");
                return;
            }
            // The upper limit is 20 characters. The lower bound comes from
            // SiteConst.MinPasswordLength.
            if (password.Length <SiteConst.MinPasswordLength || password.Length > 20)
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码长度超过限制。");
                return;
            }

            string repeatPassword = RepeatPasswordBox.Password;
            if (!string.Equals(password, repeatPassword))
            {
                ChangeRepeatPasswordBoxState(false);
                ToastMessage("密码输入不同,请检查输入信息。");
                return;
            }

            // The entry is compared case-insensitively with the code from the last auth-code
            // reply, so "ab1c" matches "AB1C". While _model is null, every entry is rejected.
            string verificationCode = VerificationCodeTextBox.Text;
            if (string.IsNullOrWhiteSpace(verificationCode)|| _model == null || !string.Equals(verificationCode,_model.RightAuthCode,StringComparison.OrdinalIgnoreCase))
            {
                ChangeVerificationCodeTextBoxState(false);
                ToastMessage("验证码错误。");
                return;
            }
            // The email is sent as typed, with no local check. The token from the same auth-code
            // reply goes along with the code.
            PostNewAddRegisterCommand(account, password, EmailTextBox.Text, verificationCode, _model.AuthCodeToken);
        }

        private void OnWatchUserAgreement(object sender, RoutedEventArgs e)
        {
            if (!Browser.OpenLink(SiteConst.UserProtocol))
            {
                ToastMessage("打开用户协议失败");
            }
        }

        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboard.Instance().TryRun();
        }

        public void ToastMessage(string msg)
        {
            Toaster.Toast(this, msg, false, 0, 165);
        }

        private void OnGetRegistAuthCode(object sender, RoutedEventArgs e)
        {
            PostNewGetRegistAuthCodeCommand();
        }

        /// <summary>
        /// The overlay and IsHitTestVisible false keep the window from taking input until
        /// GetRegistAuthCode_NotifyResult restores both.
        /// </summary>
        private void PostNewGetRegistAuthCodeCommand()
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;
            CommandOfGetRegistAuthCode cmd = new CommandOfGetRegistAuthCode();
            cmd.NotifyResult += GetRegistAuthCode_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Input is restored first. On failure, the previous _model and image are left as they
        /// were. On success, the new model is stored and its RightAuthCode is drawn as a
        /// four-character word captcha.
        /// </summary>
        private void GetRegistAuthCode_NotifyResult(Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsHitTestVisible = true;
            if (cmd.LoadResult == Business.Enum.LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            RegisterAuthCodeModel model = (RegisterAuthCodeModel)cmd.Model;
            _model = model;
            ValidCode code = new ValidCode(4, ValidCode.CodeType.Words, model.RightAuthCode);
            VerificationCodeImage.Source = code.CreateCheckCodeImage();
        }

        private void PostNewAddRegisterCommand(string account,string password,string email,string authCode,string token)
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;
            CommandOfAddRegister cmd = new CommandOfAddRegister
            {
                DeliveryParam = new AddRegisterParam
                {
                     Account = account,
                     Password = password,
                     Email = email,
                     AuthenCode = authCode,
                     Token = token
                }
            };
            cmd.NotifyResult += AddRegister_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On failure, an int Model is read as bit flags for the fields the server rejected: 1 for
        /// account, 2 for both password boxes, 4 for email and 8 for the verification code. For
        /// example, 5 turns the account and email red. The error message is toasted in every
        /// failure case.
        /// </summary>
        private void AddRegister_NotifyResult(Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsHitTestVisible = true;
            if (cmd.LoadResult == Business.Enum.LoadResult.Failed)
            {
                if (cmd.Model is int)
                {
                    var errCode = (int) cmd.Model;
                    if ((errCode & 1) > 0)
                    {
                        ChangeUserAccountBoxState(false);
                    }
                    if ((errCode & 2) > 0 )
                    {
                        ChangePasswordBoxState(false);
                        ChangeRepeatPasswordBoxState(false);
                    }
                    if ((errCode & 4) > 0)
                    {
                        ChangeEmailTextBoxState(false);
                    }
                    if ((errCode & 8) >0 )
                    {
                        ChangeVerificationCodeTextBoxState(false);
                    }
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // On success, the trimmed account and the password go to Show's caller, and Close lets
            // ShowDialog return. The toast that follows is shown with this window as its owner.
            _ret.Account = UserAccountBox.Text.Trim();
            _ret.Password = PasswordBox.Password;
            _ret.Suc = true;
            VerificationCodeImage.Source = null;
            this.Close();
            Toaster.Toast(this, "注册成功.");
        }

    }
}
