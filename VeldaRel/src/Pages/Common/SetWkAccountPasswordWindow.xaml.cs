/*
 * Collects a new password twice and submits it with the logged-in user's agency code, agency
 * account and id. Pressing Enter or OK runs validation. On success the window disables itself,
 * shows a waiting overlay and posts the request. The server's integer result decides whether _suc
 * is set and the window closes. Show returns _suc after ShowDialog, so a caller sees true only
 * when the server answered 1 or 2.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VeldaRel.Business;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Business.Model;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Interaction logic for SetWkAccountPasswordWindow.xaml
    /// </summary>
    public partial class SetWkAccountPasswordWindow : Window
    {

        /// <summary>
        /// Read by Show after the dialog closes; only result codes 1 and 2 set it to true.
        /// </summary>
        private bool _suc = false;


        public SetWkAccountPasswordWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any edit clears the red error color that validation may have set.
        /// </summary>
        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ChangePasswordBoxState(true);
        }

        /// <summary>
        /// valid picks the normal gray foreground (131,131,131); invalid picks red.
        /// </summary>
        private void ChangePasswordBoxState(bool valid)
        {
            SolidColorBrush foreground = valid
                ? new SolidColorBrush(new Color
                {
                    A = 255,
                    R = 131,
                    G = 131,
                    B = 131
                })
                : new SolidColorBrush(Colors.Red);

            PasswordBox.Foreground = foreground;
        }

        private void RepeatPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ChangeRepeatPasswordBoxState(true);
        }

        private void ChangeRepeatPasswordBoxState(bool valid)
        {
            SolidColorBrush foreground = valid
                ? new SolidColorBrush(new Color
                {
                    A = 255,
                    R = 131,
                    G = 131,
                    B = 131
                })
                : new SolidColorBrush(Colors.Red);

            RepeatPasswordBox.Foreground = foreground;
        }

        private void PasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Focus moves at Background priority, after the current key event has been
                // handled.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {

                    Keyboard.Focus(RepeatPasswordBox);


                }));
            }
        }

        private void RepeatPasswordBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetWkPasswordByAgency();
            }
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            SetWkPasswordByAgency();
        }

        private void SetWkPasswordByAgency()
        {
            string passwordStr = PasswordBox.Password;


            // Blank or whitespace-only input is rejected before the length check.
            if (string.IsNullOrWhiteSpace(passwordStr))
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码不能为空。");
                return;
            }

            // Accepts 6 to 20 characters inclusive; a 5-character or a 21-character password fails
            // here.
            if (passwordStr.Length < 6 || passwordStr.Length > 20)
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码长度超过限制。");
                return;
            }
            string repeatpasswordStr = RepeatPasswordBox.Password;
            // Ordinal comparison, so case and every character must match.
            if (!String.Equals(passwordStr, repeatpasswordStr))
            {

                ChangeRepeatPasswordBoxState(false);
                ToastMessage("密码输入不同,请检查输入信息。");
                return;
            }

            PostNewLoginByThirdOfNewCommand(passwordStr);
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _suc = false;
            Close();
        }

        private void ToastMessage(string str)
        {
            Toaster.Toast(this, str);
        }

        private void PostNewLoginByThirdOfNewCommand(string password)
        {
            // The overlay and the disabled window block a second submission until the result
            // arrives; SetPassWordByThird_NotifyResult undoes both first.
            LoadingWaiting.Visibility = Visibility.Visible;
            IsEnabled = false;
            var cmd = new CommandOfSetPassWordByThird()
            {
                UriParam = new ThirdSetWkPasswordParams()
                {
                    Thirdcode = App.UserConfigInfos().AgencyCode,
                    ThirdAccount = App.UserConfigInfos().AgencyAccount,
                    WkAccountId = App.UserConfigInfos().Id,
                    WkPassword = password
                }
            };
            cmd.NotifyResult += SetPassWordByThird_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void SetPassWordByThird_NotifyResult(Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // Codes 0 and 3 keep the window open for another try. Codes 1 and 2 mark the password
            // as agency-set and close; code 2 also toasts the server's message without an owner,
            // since the window is closing. Any other value changes nothing.
            switch ((int)cmd.Model)
            {
                case 0:
                    _suc = false;
                    ToastMessage("设置密码失败。");
                    break;
                case 1:
                    _suc = true;
                    App.UserConfigInfos().IsSetPasswordByAgency = true;
                    Close();
                    break;
                case 2:
                    _suc = true;
                    App.UserConfigInfos().IsSetPasswordByAgency = true;
                    Toaster.Toast(cmd.GetErrorMessage());
                    Close();
                    break;
                case 3:
                    _suc = false;
                    ToastMessage("不存在该账号的绑定记录。");
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Blocks until the window closes; any exception is toasted, logged and reported as false.
        /// </summary>
        public static bool Show()
        {
            try
            {
                var item = new SetWkAccountPasswordWindow()
                {
                    Owner = Application.Current.MainWindow,
                };
                item.ShowDialog();
                return item._suc;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            return false;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

    }
}
