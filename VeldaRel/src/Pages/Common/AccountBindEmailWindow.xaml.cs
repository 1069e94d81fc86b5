/*
 * A modal dialog that takes an email address and password, sends an activation request for the
 * account given to Show, and on success switches to a confirmation layout showing that email. Show
 * stores the owner and account, selects layout 1 and blocks in ShowDialog. The OK button or Enter
 * in the password box runs ActiveAccount, which validates input and calls
 * PostNewActiveAccountCommand. That method disables the window while CommandOfActiveAccount runs,
 * and ActiveAccount_NotifyResult re-enables it and then closes, shows the error, or switches to
 * layout 2.
 */
using Microsoft.Windows.Themes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Response;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Business.Model;
using VeldaRel.Business;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// AccountBindEmailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AccountBindEmailWindow : Window
    {
        /// <summary>
        /// 用户账号
        /// </summary>
        private string _account;

        public AccountBindEmailWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window鼠标左键按下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is down, which is the case inside
            // this handler.
            this.DragMove();
        }

        private void OnComplete(object sender, RoutedEventArgs e)
        {
            this.EmailRun.Text = this.EmailTexbox.Text = string.Empty;
            this.Close();
        }

        /// <summary>
        /// 密码框获取焦点（放入虚拟键盘）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Password_OnGotFocus(object sender, RoutedEventArgs e)
        {
            App.VirtualKeyboard().TryRun();
        }

        #region 静态方法
        /// <summary>
        /// 激活账户
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="account"></param>
        /// <param name="passive">是否被动</param>
        public static void Show(Window owner, string account, bool passive = false)
        {
            try
            {
                // _account is private, so this initializer inside the class is the only place a
                // caller's account reaches the window.
                AccountBindEmailWindow win = new AccountBindEmailWindow()
                {
                    Owner = owner,
                    _account = account
                };

                // Called before ShowDialog so the entry form is visible and the Complete button is
                // hidden the moment the dialog appears.
                win.ShowLayout(1);

                // Blocks until the window closes; no activation outcome is passed back to the
                // caller.
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any exception raised while building or running the dialog is shown as a toast
                // and logged instead of propagating to the caller.
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
        }
        #endregion

        /// <summary>
        /// 显示布局
        /// </summary>
        /// <param name="state"></param>
        private void ShowLayout(int state)
        {
            // State 1 is the entry form and state 2 the confirmation with the Complete button; any
            // other value changes nothing.
            switch (state)
            {
                case 1:
                    this.CompleteButton.Visibility = Visibility.Collapsed;
                    this.FirstGrid.Visibility = Visibility.Visible;
                    this.SecondGrid.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    this.CompleteButton.Visibility = Visibility.Visible;
                    this.FirstGrid.Visibility = Visibility.Collapsed;
                    this.SecondGrid.Visibility = Visibility.Visible;
                    // Copies the submitted address into the confirmation text; the text box still
                    // holds it because the window stays disabled while the request runs.
                    this.EmailRun.Text = this.EmailTexbox.Text;
                    break;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// --确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            ActiveAccount();
        }

        /// <summary>
        /// --激活账号
        /// </summary>
        private void ActiveAccount()
        {
            // Checks stop at the first failure with a toast: empty email, bad format, then empty
            // password. The email is trimmed, but the password is not, so "  abc " is sent with
            // its spaces while "   " is rejected.
            string email = EmailTexbox.Text.Trim();
            if (string.IsNullOrWhiteSpace(email))
            {
                Toaster.Toast(this, "请输入邮箱.");
                return;
            }

            if (!FunConst.IsValidEmail(email))
            {
                Toaster.Toast(this, "邮箱格式不正确.");
                return;
            }

            string password = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                Toaster.Toast(this, "请输入密码");
                return;
            }

            PostNewActiveAccountCommand(email, _account, password);
        }

        /// <summary>
        /// 布局更新处理
        /// </summary>
        /// <param name="activing">是否正在激活账户</param>
        private void UpdateLayout(bool activing)
        {
            if (activing)
            {
                LoadingWaiting.Visibility = Visibility.Visible;
                // Disabling the whole window blocks a second submit by button or Enter until the
                // result arrives.
                this.IsEnabled = false;
            }
            else
            {
                LoadingWaiting.Visibility = Visibility.Collapsed;
                this.IsEnabled = true;
            }
        }

        #region 网络请求
        /// <summary>
        /// 发送激活账号请求
        /// </summary>
        /// <param name="email"></param>
        /// <param name="account"></param>
        /// <param name="password"></param>
        private void PostNewActiveAccountCommand(string email, string account, string password)
        {
            // The loading state is entered before the command starts, so nothing can be
            // resubmitted while it is pending.
            UpdateLayout(true);

            CommandOfActiveAccount cmd = new CommandOfActiveAccount();
            cmd.UriParam = new Business.Params.ActivationEmailParam
            {
                Email = email,
                Account = account,
                Passowrd = password
            };
            // The handler is attached before Start so it is in place whenever the result is
            // raised.
            cmd.NotifyResult += ActiveAccount_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// --获取激活账号返回结果
        /// </summary>
        /// <param name="cmd"></param>
        private void ActiveAccount_NotifyResult(Command cmd)
        {
            // The window is re-enabled first, on every outcome.
            UpdateLayout(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A disconnected failure closes the dialog without a message; any other failure
                // shows the server error and leaves the form open for another attempt.
                if (cmd.Disconnected)
                {
                    this.Close();
                }
                else
                    Toaster.Toast(this, cmd.GetErrorMessage());
            }
            else
            {
                ShowLayout(2);
            }
        }
        #endregion

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box runs the same validation and request as the OK button.
            if (e.Key == Key.Return)
            {
                ActiveAccount();
            }
        }
    }
}
