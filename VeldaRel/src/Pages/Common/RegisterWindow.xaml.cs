/*
 * Runs a modal sign-up dialog that fetches a verification code from the business layer, draws it
 * as an image, checks the form locally and then submits a registration command. Show creates the
 * window and its RegisterResult and blocks in ShowDialog. The Loaded handler requests the first
 * code, and each server reply arrives through a NotifyResult handler that hides the loading
 * overlay and re-enables input. A field error turns the matching input red, and any edit to that
 * input turns it gray again. A successful registration fills the result with the account and
 * password before closing, while the back button closes with Suc false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : Window
    {
        //===================================================================
        //initialization process
        //===================================================================
        public RegisterWindow()
        {
            InitializeComponent();
            // Hooked here so that the first verification code is requested once the window has
            // loaded.
            Loaded += RegisterWindow_Loaded;
        }

        //===================================================================
        //Constructions and variables
        //===================================================================
        private bool _inited = false;
        /// <summary>
        /// Result handed back by Show; it is created there before the dialog opens so that every
        /// handler can write to it.
        /// </summary>
        private RegisterResult _ret;
        /// <summary>
        /// Last successful verification code reply; it stays null until a fetch succeeds, and
        /// OnRegister rejects the form while it is null.
        /// </summary>
        private RegisterAuthCodeModel _model;
        /// <summary>
        /// Stream behind the code image; it is disposed when a new code replaces it or when the
        /// window closes through the back button or a successful registration.
        /// </summary>
        private Stream _imageStream;

        //===================================================================
        //In response to specific events
        //===================================================================
        void RegisterWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The flag limits the code request to the first Loaded event.
            if (_inited) return;
            _inited= true;

            PostNewGetRegistAuthCodeCommand();    
        }
        
        //Double mouse button icon
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing the left button on the element wired to
            // this handler.
            DragMove();
        }

        //===================================================================
        //The external interface
        //===================================================================
        public static RegisterResult Show()
        {
            // An exception is toasted and logged, and produces a fresh result with Suc false.
            try
            {
               
                //-------------------------------------------------------
                //Create window
                //-------------------------------------------------------
                RegisterWindow win = new RegisterWindow()
                                         {
                                             Owner = Application.Current.MainWindow
                                         };

                //-------------------------------------------------------
                //Show window
                //-------------------------------------------------------
                win._ret = new RegisterResult();
                // Stays false unless AddRegister_NotifyResult succeeds, so closing by any other
                // route reports failure.
                win._ret.Suc = false;
                win.ShowDialog();

                return win._ret;
                
            }
            catch (Exception ex )
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                
                return new RegisterResult(){Suc = false};
            }

        }

        //===================================================================
        //Internal interface
        //===================================================================

        //-------------------------------------------------------------------
        //Back to login page
        //-------------------------------------------------------------------
        private void OnBackLogin(object sender, RoutedEventArgs e)
        {
            // Suc false tells the caller that no account was created; the code image stream is
            // released before the window closes.
            _ret.Suc = false;

            //release resource
            if (_imageStream != null)
            {
                _imageStream.Dispose();
            }

            this.Close();
        }

        //===================================================================
        //The registered page
        //===================================================================

        //-------------------------------------------------------------------
        //Back to registered page
        //-------------------------------------------------------------------
        private void OnBackRegister(object sender, RoutedEventArgs e)
        {
            // Returns from the user agreement view to the form by swapping the visibility of the
            // two grids.
            RegisterGrid.Visibility = Visibility.Visible;
            UserAgreementGrid.Visibility = Visibility.Collapsed;
        }

        //-------------------------------------------------------------------
        //username
        //-------------------------------------------------------------------
        private void UserAccountBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return moves focus to the next field; the move is queued at Background priority
                // so it runs after the current key event has been handled.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        Keyboard.Focus(PasswordBox);
                    }));
            }
        }

        private void UserAccountBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit clears a red mark that OnRegister or a server reply set on this box.
            ChangeUserAccountBoxState(true);
        }

        private void ChangeUserAccountBoxState(bool valid)
        {
            // Opaque gray 0x838383 when valid and red when invalid; the other fields' state
            // methods use the same pair.
            Brush brush = valid ? new SolidColorBrush(new Color() { A = 0xFF, R = 0x83, G = 0x83, B = 0x83 }) : new SolidColorBrush(Colors.Red);
            UserAccountBox.Foreground = brush;
        }

        //-------------------------------------------------------------------
        //Password
        //-------------------------------------------------------------------
        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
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
            Brush brush = valid ? new SolidColorBrush(new Color() { A = 0xFF, R = 0x83, G = 0x83, B = 0x83 }) : new SolidColorBrush(Colors.Red);
            PasswordBox.Foreground = brush;
        }

        //-------------------------------------------------------------------
        //Reenter the password
        //-------------------------------------------------------------------
        private void RepeatPasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(EmailTextBox);
                    // Puts the caret after any existing text instead of selecting that text.
                    EmailTextBox.Select(EmailTextBox.Text.Length, 0);
                }));
            }
        }

        private void RepeatPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ChangeRepeatPasswordBoxState(true);
        }

        private void ChangeRepeatPasswordBoxState(bool valid)
        {
            Brush brush = valid ? new SolidColorBrush(new Color() { A = 0xFF, R = 0x83, G = 0x83, B = 0x83 }) : new SolidColorBrush(Colors.Red);
            RepeatPasswordBox.Foreground = brush;
        }

        //-------------------------------------------------------------------
        //email
        //-------------------------------------------------------------------
        private void EmailTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Keyboard.Focus(VerificationCodeTextBox);
                    VerificationCodeTextBox.Select(VerificationCodeTextBox.Text.Length, 0);
                }));
            }
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeEmailTextBoxState(true);
        }

        private void ChangeEmailTextBoxState(bool valid)
        {
            Brush brush = valid ? new SolidColorBrush(new Color() { A = 0xFF, R = 0x83, G = 0x83, B = 0x83 }) : new SolidColorBrush(Colors.Red);
            EmailTextBox.Foreground = brush;
        }

        //-------------------------------------------------------------------
        //authentication code
        //-------------------------------------------------------------------
        private void VerificationCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ChangeVerificationCodeTextBoxState(true);
        }

        private void ChangeVerificationCodeTextBoxState(bool valid)
        {
            Brush brush = valid ? new SolidColorBrush(new Color() { A = 0xFF, R = 0x83, G = 0x83, B = 0x83 }) : new SolidColorBrush(Colors.Red);
            VerificationCodeTextBox.Foreground = brush;
        }

        //-------------------------------------------------------------------
        //register
        //-------------------------------------------------------------------
        private void OnRegister(object sender, RoutedEventArgs e)
        {
            //username
            string account = UserAccountBox.Text;
            // Checks run in form order and stop at the first failure, so each click marks one
            // field and shows one message; the email is not checked here and is only flagged by
            // the server's 0x04 bit.
            if (String.IsNullOrWhiteSpace(account))
            {
                ChangeUserAccountBoxState(false);
                ToastMessage("用户名不能为空。");
                return;
            }
            // The bounds are inclusive and count the untrimmed text: "ab" fails and "abc" passes.
            if(account.Length<3 || account.Length>40)
            {
                ChangeUserAccountBoxState(false);
                ToastMessage("用户名长度超过限制。");
                return;
            }

            //password
            string newPassword = PasswordBox.Password;
            if (String.IsNullOrWhiteSpace(newPassword))
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码不能为空。");
                return;
            }
            // Passwords of 6 to 20 characters pass; lengths of 5 or 21 fail.
            if(newPassword.Length<6 || newPassword.Length>20)
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码长度超过限制。");
                return;
            }

            //Reenter the password
            string repeatPassword = RepeatPasswordBox.Password;
            // Ordinal, case-sensitive comparison of the two entries.
            if (!String.Equals(newPassword,repeatPassword))
            {
                ChangeRepeatPasswordBoxState(false);
                ToastMessage("密码输入不同,请检查输入信息。");
                return;
            }

            //authentication code
            string varificationCode = VerificationCodeTextBox.Text;
            // A code can pass only after a fetch has stored _model; the entry is compared
            // case-insensitively with the expected code, so "AbCd" matches "abcd".
            if (_model == null || String.IsNullOrWhiteSpace(varificationCode) || !String.Equals(varificationCode, _model.RightAuthCode,StringComparison.OrdinalIgnoreCase))
            {
                ChangeVerificationCodeTextBoxState(false);
                ToastMessage("验证码错误。");
                return;
            }

            //login register
            PostNewAddRegisterCommand(account, newPassword,EmailTextBox.Text, varificationCode,_model.AuthCodeToken);
        }

        //-------------------------------------------------------------------
        //View user Agreement
        //-------------------------------------------------------------------
        private void OnWatchUserAgreement(object sender, RoutedEventArgs e)
        {
            // Toasts a message when Browser.OpenLink reports that the agreement link could not be
            // opened.
            if (!Browser.OpenLink(SiteConst.UserProtocol))
            {
                ToastMessage("打开用户协议失败");
            }
        }

        //-------------------------------------------------------------------
        //Get the keyboard
        //-------------------------------------------------------------------
        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Starts the on-screen keyboard each time the password box gains focus.
            App.VirtualKeyboard().TryRun();
        }

        //===================================================================
        //The auxiliary function oriented users
        //===================================================================

        //-------------------------------------------------------------------
        //Show the prompt information
        //-------------------------------------------------------------------
        public void ToastMessage(string msg)
        {
            // Shows the message as a toast owned by this window.
            Toaster.Toast(this,msg,false,0,165);
        }

        //-------------------------------------------------------------------
        //Getting authentication code
        //-------------------------------------------------------------------
        private void OnGetRegistAuthCode(object sender, RoutedEventArgs e)
        {
            // Fetches a fresh code, which replaces _model and the image when the request succeeds.
            PostNewGetRegistAuthCodeCommand();
        }

        //===================================================================
        //Create business command and delegate response event
        //===================================================================
        //-------------------------------------------------------------------
        //Getting authentication code
        //-------------------------------------------------------------------
        private void PostNewGetRegistAuthCodeCommand()
        {
            // Shows the loading overlay and turns off hit testing so the form cannot be clicked
            // while the request runs; the NotifyResult handler undoes both.
            LoadingWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;

            CommandOfGetRegistAuthCode cmd = new CommandOfGetRegistAuthCode();
            // A new command is made for each request, and it carries only this handler.
            cmd.NotifyResult += GetRegistAuthCode_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Runs when the code request finishes; the overlay and input are restored first, whatever
        /// the outcome.
        /// </summary>
        private void GetRegistAuthCode_NotifyResult(Business.Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Hidden;
            IsHitTestVisible = true;
            // On failure the previous _model and image stay in place.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            
            // The reply supplies RightAuthCode, which OnRegister checks, and AuthCodeToken, which
            // is sent with the registration.
            RegisterAuthCodeModel model = (RegisterAuthCodeModel)cmd.Model;
            this._model = model;

            // Draws the expected code from the reply into an image stream.
            ValidCode validCode = new ValidCode(4, ValidCode.CodeType.Words, model.RightAuthCode);

            //dispose old resource
            if (this._imageStream != null)
            {
                // Releases the previous stream before the field is replaced.
                this._imageStream.Dispose();
            }
            this._imageStream = validCode.CreateCheckCodeImage();
            // The new stream stays in _imageStream rather than being disposed here; it is released
            // on the next refresh or when the window closes.
            VerificationCodeImage.Source = System.Windows.Media.Imaging.BitmapFrame.Create(this._imageStream);
        }

        //-------------------------------------------------------------------
        //register
        //-------------------------------------------------------------------
        private void PostNewAddRegisterCommand(string account, string password,string email, string authCode,string token)
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            IsHitTestVisible = false;

            CommandOfAddRegister cmd = new CommandOfAddRegister();
            // Sends the untrimmed account, the password and code as typed, the email text and the
            // token from the code reply that the entered code was checked against.
            cmd.DeliveryParam = new AddRegisterParam() { Account = account, Password = password, Email = email, AuthenCode = authCode, Token = token };
            cmd.NotifyResult += AddRegister_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddRegister_NotifyResult(Business.Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Hidden;
            IsHitTestVisible = true;
            // On failure cmd.Model is an int bit mask of rejected fields: 0x01 for the account,
            // 0x02 for the password, 0x04 for the email and 0x08 for the code; several bits may be
            // set, so 0x05 marks the account and email boxes red.
            if (cmd.LoadResult == LoadResult.Failed)
            {
               int field = (int)cmd.Model;
                //user name
                if ((field & 0x01) > 0)
                {
                    ChangeUserAccountBoxState(false);
                }

                //password
                if ((field & 0x02) > 0)
                {
                    // A password error marks both the password box and the repeat box.
                    ChangePasswordBoxState(false);
                    ChangeRepeatPasswordBoxState(false);
                }

                //email
                if ((field & 0x04) > 0)
                {
                    ChangeEmailTextBoxState(false);
                }

                //authentication code
                if ((field & 0x08) > 0)
                {
                    ChangeVerificationCodeTextBoxState(false);
                }

                // The server's message is shown once, after all flagged fields are marked.
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // The caller receives the trimmed account and the password through _ret.
            _ret.Account = UserAccountBox.Text.Trim();
            _ret.Password = PasswordBox.Password;
            _ret.Suc = true;

            //release resource
            if (_imageStream != null)
            {
                _imageStream.Dispose();
            }
            // Closing lets Show return _ret; the success toast is then raised with this window
            // passed as its owner.
            this.Close();
            Toaster.Toast(this, "注册成功.");
        }

        
    }
}
