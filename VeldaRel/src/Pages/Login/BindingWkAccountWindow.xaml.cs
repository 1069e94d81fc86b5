/*
 * Runs a modal dialog that binds a Wk account to the agency credentials held in
 * App.UserConfigInfos(), either by typing an existing account and password or by creating a new
 * one. Show creates the window with a fresh result object, blocks in ShowDialog and returns that
 * object after the window closes. The buttons and the Return key lead to BindingWkAccount or
 * PostNewLoginByThirdOfNewCommand; each disables the window, starts a business command and waits
 * for its NotifyResult callback. On success the callback fills _ret and closes the window; on
 * failure it toasts the error and leaves the window open for another try. SwitchBindingAccountGrid
 * offers the choice, and BindingAccountGrid holds the inputs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VeldaRel.Pages.Login
{
    /// <summary>
    /// 绑定walkingTec账号窗口
    /// </summary>
    public partial class BindingWkAccountWindow
    {
        /// <summary>
        /// 绑定Walkingtec账号回调结果
        /// </summary>
        public class BindingWkAccountResult
        {
            /// <summary>
            /// 成功否
            /// </summary>
            public bool Suc;

            /// <summary>
            /// Walkingtec账号信息
            /// </summary>
            public Business.Model.AccountModel Model;
        }

        /// <summary>
        /// 绑定Walkingtec账号回调结果
        /// </summary>
        private BindingWkAccountResult _ret;

        /// <summary>
        /// 初始化
        /// </summary>
        public BindingWkAccountWindow()
        {
            InitializeComponent();
        }

        #region UI元件事件相关

        #region 窗体输入框相关

        /// <summary>
        /// 账户输入框，按键事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void UserAccountBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return moves on; other keys reach the text box as usual.
            if (e.Key != Key.Return)
            {
                return;
            }

            // The focus change is queued at Background priority, so it runs after the current
            // KeyDown handling has finished rather than inside it.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => Keyboard.Focus(PasswordBox)));
        }

        /// <summary>
        /// 密码输入框，GoftFocus事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // 尝试显示虚拟键盘
            App.VirtualKeyboard().TryRun();
        }

        /// <summary>
        /// 密码输入框，按键事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return in the password box submits, the same as the OK button.
            if (e.Key == Key.Return)
            {
                BindingWkAccount();
            }
        }

        #endregion 窗体输入框相关

        #region 窗体按钮相关

        /// <summary>
        /// 绑定Walkingtec按钮，事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void OnBindWkAccount(object sender, RoutedEventArgs e)
        {
            // Swaps the choice grid for the input grid, then clears both fields so values from an
            // earlier attempt do not show.
            BindingAccountGrid.Visibility = Visibility.Visible;
            SwitchBindingAccountGrid.Visibility = Visibility.Collapsed;

            UserAccountBox.Text = string.Empty;
            PasswordBox.Password = string.Empty;
            UserAccountBox.Focus();
        }

        /// <summary>
        /// 新建并登录Walkingtec账号，事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void OnBindNewWkAccount(object sender, RoutedEventArgs e)
        {
            // Needs no input; the new-account request sends only the stored agency code, account
            // and password.
            PostNewLoginByThirdOfNewCommand();
        }

        /// <summary>
        /// 登录按钮，事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            BindingWkAccount();
        }

        /// <summary>
        /// 返回按钮，事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Only swaps the grids back; the window stays open and _ret is untouched.
            BindingAccountGrid.Visibility = Visibility.Collapsed;
            SwitchBindingAccountGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 返回按钮，事件处理
        /// </summary>
        /// <param name="sender">事件Object</param>
        /// <param name="e">事件参数</param>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // _ret is the object that Show returns, so Suc = false tells the caller nothing was
            // bound.
            _ret.Suc = false;
            Close();
        }

        #endregion 窗体按钮相关

        #endregion UI元件事件相关

        #region 数据处理相关

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="str">消息文本</param>
        private void ToastMessage(string str)
        {
            // The toast is anchored to this window.
            Common.Toaster.Toast(this, str);
        }

        /// <summary>
        /// 绑定Walkingtec账号
        /// </summary>
        private void BindingWkAccount()
        {
            // 校验账户输入
            string account = UserAccountBox.Text.Trim();
            // The account is trimmed before it is checked and sent, so " bob " becomes "bob". The
            // password below is not trimmed: an all-whitespace password is rejected, and " x " is
            // sent as typed.
            if (string.IsNullOrWhiteSpace(account))
            {
                ToastMessage("请输入您的账号.");
                return;
            }

            // 校验密码输入
            string password = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                ToastMessage("请输入您的密码.");
                return;
            }

            // 请求绑定
            PostNewLoginByThirdOfBindingCommand(account, password);
        }

        /// <summary>
        /// Post绑定并登录Walkingtec账号请求
        /// </summary>
        /// <param name="account">账户</param>
        /// <param name="password">密码</param>
        private void PostNewLoginByThirdOfBindingCommand(string account, string password)
        {
            // 加载中UI处理
            LoadingWaiting.Visibility = Visibility.Visible;
            // Disabling the whole window blocks a second request until the callback enables it
            // again.
            IsEnabled = false;

            // 请求登录
            var cmd = new Business.CommandOfLoginByThirdOfBinding
            {
                UriParam = new Business.Params.LoginByThirdOfBindingWkAccountParams
                {
                    Thirdcode = App.UserConfigInfos().AgencyCode,
                    Account = App.UserConfigInfos().AgencyAccount,
                    Password = App.UserConfigInfos().AgencyPassword,
                    WkAccount = account,
                    WkPassword = password
                }
            };

            // 设置消息返回回调
            cmd.NotifyResult += LoginByThirdOfBinding_NotifyResult;

            // 启动命令
            Business.BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 绑定并登录Walkingtec账号请求返回处理
        /// </summary>
        /// <param name="cmd">请求命令</param>
        private void LoginByThirdOfBinding_NotifyResult(Business.Command cmd)
        {
            // 加载中UI处理
            LoadingWaiting.Visibility = Visibility.Hidden;
            // The window is enabled again before the result is checked, so both the failure path
            // and the success path restore the UI.
            IsEnabled = true;

            // 处理请求失败
            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                // On failure the window stays open with the inputs kept, so the user can retry.
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // 处理请求成功
            _ret.Suc = true;
            // The cast expects this command's Model to be an AccountModel.
            _ret.Model = (Business.Model.AccountModel)cmd.Model;
            // Closing ends ShowDialog in Show, which then returns the filled _ret to the caller.
            Close();
        }

        /// <summary>
        /// Post新建并登录Walkingtec账号请求
        /// </summary>
        private void PostNewLoginByThirdOfNewCommand()
        {
            // 加载中UI处理
            LoadingWaiting.Visibility = Visibility.Visible;
            // Same disabling as in the binding request; only the callback enables the window
            // again.
            IsEnabled = false;

            // 请求登录
            var cmd = new Business.CommandOfLoginByThirdOfNew
            {
                UriParam = new Business.Params.LoginByThirdOfNewWkAccountParams
                {
                    Thirdcode = App.UserConfigInfos().AgencyCode,
                    Account = App.UserConfigInfos().AgencyAccount,
                    Password = App.UserConfigInfos().AgencyPassword
                }
            };

            // 设置消息返回回调
            cmd.NotifyResult += LoginByThirdOfNew_NotifyResult;

            // 启动命令
            Business.BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// 新建并登录Walkingtec账号请求返回处理
        /// </summary>
        /// <param name="cmd">请求命令</param>
        private void LoginByThirdOfNew_NotifyResult(Business.Command cmd)
        {
            // 加载中UI处理
            LoadingWaiting.Visibility = Visibility.Hidden;
            IsEnabled = true;

            // 处理请求失败
            if (cmd.LoadResult == Common.LoadResult.Failed)
            {
                // On failure the dialog stays open, and the user can pick either option again.
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            // 处理请求成功
            _ret.Suc = true;
            // The result has the same shape as in a binding, so the caller cannot tell a new
            // account from a bound one.
            _ret.Model = (Business.Model.AccountModel)cmd.Model;
            Close();
        }

        #endregion 数据处理相关

        #region 静态实例相关

        /// <summary>
        /// 打开窗体，以对话框方式显示
        /// </summary>
        /// <returns>绑定Walkingtec账号回调结果</returns>
        public static BindingWkAccountResult Show()
        {
            // Any exception while the window is created or shown is toasted and logged instead of
            // reaching the caller.
            try
            {
                // _ret is set only by this initializer, and both callbacks and OnGoback write into
                // it.
                var win = new BindingWkAccountWindow
                {
                    Owner = Application.Current.MainWindow,
                    _ret = new BindingWkAccountResult()
                };
                win.ShowDialog();
                // If the window is closed another way, for example from the title bar, Suc keeps
                // its default of false.
                return win._ret;
            }
            catch (Exception ex)
            {
                Common.Toaster.Toast("出现异常：" + ex.Message);
                Log.LogHelper.WriteException(ex);
            }

            // Reached only after an exception: a new result with Suc false and Model null.
            return new BindingWkAccountResult();
        }

        #endregion 静态实例相关

        /// <summary>
        /// 窗体左键拖拽移动窗口
        /// </summary>
        /// <param name="sender">事件提交者</param>
        /// <param name="e">事件参数</param>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Holding the left button and dragging moves the window.
            DragMove();
        }
    }
}
