/*
 * Shows an authentication reminder with two choices. OK just closes, while the not-ask button
 * sends an update-validation command for the configured AuthenAccount and closes when it responds.
 * The response handler does not inspect the result, so the window closes whether the command
 * succeeded or failed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.Account
{
    public partial class AuthenRemindWindow
    {
        public AuthenRemindWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnNotAsk(object sender, RoutedEventArgs e)
        {
            PostNewUpdateValidationCommand();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public static void Show(Window owner)
        {
            try
            {
                var window = new AuthenRemindWindow {Owner = owner};
                window.ShowDialog();
            }
            catch (Exception exp)
            {
                Toaster.Toast("出现异常：" + exp.Message);
                Log.LogHelper.WriteException(exp);
            }
        }

        /// <summary>
        ///     发送更新认证提醒命令
        /// </summary>
        private void PostNewUpdateValidationCommand()
        {
            LoadingWaiting.Visibility = Visibility.Visible;
            // The command's UriParam is the account string itself rather than a parameter object.
            var cmd = new CommandOfUpdateValidation {UriParam = UserConfigInfos.Instance().AuthenAccount};
            cmd.NotifyResult += ActiveAccount_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        ///     更新认证提醒命令回应通知
        /// </summary>
        /// <param name="cmd"></param>
        private void ActiveAccount_NotifyResult(Command cmd)
        {
            // The loading indicator shown when the command was posted is hidden here, the only
            // place that hides it.
            LoadingWaiting.Visibility = Visibility.Collapsed;
            Close();
        }
    }
}
