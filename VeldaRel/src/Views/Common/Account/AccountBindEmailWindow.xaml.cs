/*
 * Collects an email and password for the account passed to Show and submits them as an activation
 * command. Show opens the dialog in its first layout. The OK button, or Enter in the password box,
 * runs ActiveAccount, which validates the input and posts the command through
 * BusinessCommandManager. While the command runs, the whole window is disabled and a loading
 * indicator is shown. The NotifyResult callback then restores the window and either closes it on
 * disconnection, toasts the error, or switches to the second layout with the returned message,
 * where the complete button closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.Account
{
    public partial class AccountBindEmailWindow
    {
        /// <summary>
        /// Account identifier that only Show's object initializer sets; it is sent with the
        /// activation request and stays null if the window is created any other way.
        /// </summary>
        private string _account;
        public AccountBindEmailWindow()
        {
            InitializeComponent();

        }



        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnComplete(object sender, RoutedEventArgs e)
        {
            
            Close();
        }

        private void Password_OnGotFocus(object sender, RoutedEventArgs e)
        {
            VeldaRel.Common.Helper.VirtualKeyboard.Instance().TryRun();
        }

        public static void Show(Window owner, string account,bool passive=false)
        {
            try
            {
                // The static method can set the private _account because it belongs to the same
                // class.
                var window = new AccountBindEmailWindow{Owner = owner,_account = account};
               
                window.ShowLayout(1);
                window.ShowDialog();
            }
            catch (Exception exp)
            {
                Toaster.Toast("出现异常：" + exp.Message);
                Log.LogHelper.WriteException(exp);
            }
        }

        /// <summary>
        /// Only two states are handled: 1 is the input form with the complete button hidden, and 2
        /// is the result message with the complete button shown. Any other value leaves visibility
        /// unchanged.
        /// </summary>
        private void ShowLayout(int state)
        {
            switch(state)
            {
                case 1:
                    CompleteButton.Visibility=Visibility.Collapsed;
                    FirstGrid.Visibility = Visibility.Visible;
                    SecondGrid.Visibility = Visibility.Collapsed;
                   break;
                case 2:
                    CompleteButton.Visibility=Visibility.Visible;
                    FirstGrid.Visibility = Visibility.Collapsed;
                    SecondGrid.Visibility = Visibility.Visible;
                   break;
            }
        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
           
           ActiveAccount();
        }

        private void ActiveAccount()
        {
            // Checks run in order: empty email, email format, then empty password. The first
            // failure toasts a prompt and returns without sending anything. The email is trimmed,
            // but the password is used exactly as typed.
            String email=EmailTexbox.Text.Trim();
            if (string.IsNullOrWhiteSpace(email))
            {
                Toaster.Toast(this, "请输入邮箱.");
                return;
            }
            if(!FunConst.IsValidEmail(email))
            {
                Toaster.Toast(this, "邮箱格式不正确.");
                return;
            }
            String passowrd = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(passowrd))
            {
                Toaster.Toast(this, "请输入密码");
                return;
            }
            PostNewActiveAccountCommand(email,_account, passowrd);
        }
        /// <summary>
        ///     刷新控件状态
        /// </summary>
        private void UpdateLayout(bool activing)
        {
            // Disabling the whole window blocks further clicks and Enter presses, so the UI cannot
            // start a second command while one is pending.
            if (activing)
            {   
                LoadingWaiting.Visibility = Visibility.Visible; 
                IsEnabled = false;
            }
            else
            {
                LoadingWaiting.Visibility = Visibility.Collapsed; 
                IsEnabled = true;
            }
        }

        

        #region 请求激活账号

        /// <summary>
        ///     发送激活账号命令
        /// </summary>
        /// <param name="email"></param>
        /// <param name="account"></param>
        /// <param name="password"></param>
        private void PostNewActiveAccountCommand(string email, string account, string password)
        {
            // The window stays disabled until ActiveAccount_NotifyResult runs, which is the only
            // caller that re-enables it.
            UpdateLayout(true);

            var cmd = new CommandOfActiveAccount
            {
                UriParam = new ActivationEmailParam {Email = email, Account = account, Passowrd = password}
            };
            cmd.NotifyResult += ActiveAccount_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        ///     激活账号命令回应通知
        /// </summary>
        /// <param name="cmd"></param>
        private void ActiveAccount_NotifyResult(Command cmd)
        {
            UpdateLayout(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A failed command that reports a lost connection closes the dialog instead of
                // toasting. Other failures keep the form open so the user can retry.
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                Toaster.Toast(this, cmd.GetErrorMessage());
            }
            else
            {
                // On success, the command's Model is treated as the text to display in the second
                // layout.
                ShowLayout(2);
                MsgTextBlock.Text = (string) cmd.Model;
            }
        }

        #endregion

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ActiveAccount();
            }
        }
    }
}
