/*
 * Modal dialog in which a user signed in through an agency sets a password. Show opens it over the
 * main window and returns the _suc flag after the dialog closes. SetWkPasswordByAgency checks both
 * password boxes and colours the failing box red. PostNewLoginByThirdOfNewCommand then locks the
 * window and sends the agency code, agency account, user id and password as a command. The
 * callback turns the SetPassWordByThirdResult into _suc, sets IsSetPasswordByAgency on success and
 * closes; failure results keep the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;

namespace VeldaRel.Views.Common.More
{
    /// <summary>
    /// SetWkAccountPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetWkAccountPasswordWindow
    {
        /// <summary>
        /// Result returned by Show. It stays false unless a success result arrives, so cancelling
        /// or closing the window otherwise reports false.
        /// </summary>
        private bool _suc;
        public SetWkAccountPasswordWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typing resets the text to grey, clearing the red error mark.
        /// </summary>
        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ChangePasswordBoxState(true);
        }

        /// <summary>
        /// valid gives the grey (131,131,131) and invalid gives red; a new brush is created on each
        /// call.
        /// </summary>
        private void ChangePasswordBoxState(bool valid)
        {
            SolidColorBrush textColor = valid ? new SolidColorBrush(new Color { A = 255, R = 131, G = 131, B = 131 }) : new SolidColorBrush(Colors.Red);
            PasswordBox.Foreground = textColor;
        }

        private void RepeatPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ChangeRepeatPasswordBoxState(true);
        }

        private void ChangeRepeatPasswordBoxState(bool valid)
        {
            SolidColorBrush textColor = valid ? new SolidColorBrush(new Color { A = 255, R = 131, G = 131, B = 131 }) : new SolidColorBrush(Colors.Red);
            RepeatPasswordBox.Foreground = textColor;
        }

        /// <summary>
        /// Return moves focus to the repeat box. The move is queued at Background priority so it
        /// runs after the current key event has been handled.
        /// </summary>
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

        /// <summary>
        /// The password is not trimmed, so spaces count toward the length and are sent. Example: 21
        /// characters fail the upper limit of 20. Too short and too long both give the same
        /// message.
        /// </summary>
        private void SetWkPasswordByAgency()
        {
            string password = PasswordBox.Password;
            if (string.IsNullOrWhiteSpace(password))
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码不能为空。");
                return;
            }
            if (password.Length < SiteConst.MinPasswordLength || password.Length > 20)
            {
                ChangePasswordBoxState(false);
                ToastMessage("密码长度超过限制。");
                return;
            }
            string repeatPassword = RepeatPasswordBox.Password;
            // The repeat must match exactly; a mismatch marks only the repeat box red.
            if (!string.Equals(password, repeatPassword))
            {
                ChangeRepeatPasswordBoxState(false);
                ToastMessage("密码输入不同,请检查输入信息。");
                return;
            }
            PostNewLoginByThirdOfNewCommand(password);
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

        #region NewLoginByThirdOfNew命令
        /// <summary>
        /// The overlay and the disabled window stop repeat submits until
        /// SetPassWordByThird_NotifyResult runs.
        /// </summary>
        private void PostNewLoginByThirdOfNewCommand(string password)
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            IsEnabled = false;
            var cmd = new CommandOfSetPassWordByThird
                          {
                              UriParam = new ThirdSetWkPasswordParams
                                             {
                                                 Thirdcode = UserConfigInfos.Instance().AgencyCode,
                                                 ThirdAccount = UserConfigInfos.Instance().AgencyAccount,
                                                 WkAccountId = UserConfigInfos.Instance().Id,
                                                 WkPassword = password
                                             }
                          };
            cmd.NotifyResult += SetPassWordByThird_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Unlocks first. A command-level failure toasts the error and leaves _suc unchanged. Both
        /// success results set the config flag and close. SuccessAndHasInfos also shows the
        /// command's message through the app-wide toaster, because this window is closing. Fail and
        /// NotExist keep the window open.
        /// </summary>
        private void SetPassWordByThird_NotifyResult(Business.Cmd.Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;
            IsEnabled = true;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            switch ((SetPassWordByThirdResult) cmd.Model)
            {
                    case SetPassWordByThirdResult.Fail:
                    _suc = false;
                    ToastMessage("设置密码失败。");
                    return;
                    case SetPassWordByThirdResult.Success:
                    _suc = true;
                    UserConfigInfos.Instance().IsSetPasswordByAgency = true;
                    Close();
                    return;
                    case SetPassWordByThirdResult.SuccessAndHasInfos:
                    _suc = true;
                    UserConfigInfos.Instance().IsSetPasswordByAgency = true;
                    Toaster.Toast(cmd.GetErrorMessage());
                    Close();
                    return;
                    case SetPassWordByThirdResult.NotExist:
                    _suc = false;
                    ToastMessage("不存在该账号的绑定记录。");
                    return;
            }
        }
        #endregion

        /// <summary>
        /// Returns false if an exception occurs while building or showing the dialog.
        /// </summary>
        public static bool Show()
        {
            try
            {
                var view = new SetWkAccountPasswordWindow
                {
                    Owner = Application.Current.MainWindow
                };
                view.ShowDialog();
                return view._suc;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
            return false;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
