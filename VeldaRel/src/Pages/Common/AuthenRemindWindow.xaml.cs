/*
 * Shows a modal authentication reminder with two ways out. OK closes at once. The not-ask button
 * posts CommandOfUpdateValidation for the user's authenticated account, shows a loading overlay
 * and closes when the result arrives. Show attaches the owner and toasts and logs any exception
 * instead of throwing it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Interaction logic for AuthenRemindWindow.xaml
    /// </summary>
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
                var win = new AuthenRemindWindow
                              {
                                  Owner = owner,
                              };
                win.ShowDialog();
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
            }
        }
        /// <summary>
        /// The command's URI parameter is just the account string from the user config, and the
        /// overlay stays visible until ActiveAccount_NotifyResult hides it.
        /// </summary>
        private void PostNewUpdateValidationCommand()
        {
            LoadingWaiting.Visibility = Visibility.Visible;

            var cmd = new CommandOfUpdateValidation
            {
                UriParam = App.UserConfigInfos().AuthenAccount
            };
            cmd.NotifyResult += ActiveAccount_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Every outcome closes the window: the Disconnected branch closes early, and all other
        /// results, failed or not, reach the final Close with no error shown.
        /// </summary>
        private void ActiveAccount_NotifyResult(Business.Command cmd)
        {
            LoadingWaiting.Visibility = Visibility.Collapsed;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
            }
            Close();
        }
    }
}
