/*
 * A modal, draggable dialog takes a user through email activation of an account in three layouts:
 * address entry, a confirmation that echoes the address, and a success view. Show opens it with
 * the entry layout. The activate handler validates the address and posts an activation command.
 * Its result either moves to confirmation or shows an error toast. While a command runs,
 * UpdateLayout shows a loading indicator and disables the window. Any failed result flagged as
 * disconnected closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// AccountActivationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AccountActivationWindow : Window
    {
        /// <summary>
        /// Account identifier set by Show and sent with every activation and check command.
        /// </summary>
        private string _account;

        public AccountActivationWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnComplete(object sender, RoutedEventArgs e)
        {
            // Blanks the typed address and its echoed copy in the confirmation text before
            // closing.
            EmailRun.Text = EmailTexbox.Text = string.Empty;

            Close();
        }

        /// <summary>
        /// When passive is true the don't-ask-again button is collapsed. ShowDialog blocks the
        /// caller until the dialog closes.
        /// </summary>
        public static void Show(string email, string account, bool passive = false)
        {
            var window = new AccountActivationWindow()
                             {
                                 Owner = Application.Current.MainWindow,
                                 DontAskAgainButton = {Visibility = !passive ? Visibility.Visible : Visibility.Collapsed},
                                 _account = account
                             };
            window.ShowLayout(1);
            window.ShowDialog();
        }

        /// <summary>
        /// State 1 is the entry form without the complete button, 2 is the confirmation, which
        /// copies the typed address into EmailRun, and 3 is success; any other value leaves the
        /// layout unchanged.
        /// </summary>
        private void ShowLayout(int state)
        {
            switch (state)
            {
                case 1:
                    CompleteButton.Visibility = Visibility.Collapsed;
                    FirstGrid.Visibility = Visibility.Visible;
                    SecondGrid.Visibility = Visibility.Collapsed;
                    ThirdGrid.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    CompleteButton.Visibility = Visibility.Visible;
                    FirstGrid.Visibility = Visibility.Collapsed;
                    SecondGrid.Visibility = Visibility.Visible;
                    ThirdGrid.Visibility = Visibility.Collapsed;
                    EmailRun.Text = EmailTexbox.Text;
                    break;
                case 3:
                    CompleteButton.Visibility = Visibility.Visible;
                    FirstGrid.Visibility = Visibility.Collapsed;
                    SecondGrid.Visibility = Visibility.Collapsed;
                    ThirdGrid.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void OnDontAskAgain(object sender, RoutedEventArgs e)
        {
            // Clears AskActive and saves the configuration, then closes.
            UserConfigInfos.Instance().AskActive = false;
            UserConfigInfos.Instance().SaveConfigInfo();
            Close();
        }

        private void OnDontActiveEmail(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnActiveEmail(object sender, RoutedEventArgs e)
        {
            var email = EmailTexbox.Text.Trim();
            // An invalid or blank address only shows a toast; no command is posted.
            if (FunConst.IsValidEmail(email) == false)
            {
                Toaster.Toast(this, "邮箱格式不正确");
                return;
            }
            PostNewActiveAccountCommand(email, _account);
        }

        private void UpdateLayout(bool activing)
        {
            if (activing)
            {
                LoadingWaiting.Visibility = Visibility.Visible;
                // Disabling the whole window blocks repeat clicks while a command is pending; only
                // UpdateLayout(false) enables it again.
                IsEnabled = false;
            }
            else
            {
                LoadingWaiting.Visibility = Visibility.Collapsed;
                IsEnabled = true;
            }
        }

        private void PostNewCheckAccountActivation(string account)
        {
            UpdateLayout(true);
            var cmd = new CommandOfCheckAccountActivation
                          {
                              UriParam = account
                          };
            cmd.NotifyResult += CheckAccountActivation_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void CheckAccountActivation_NotifyResult(Command cmd)
        {
            // The address is read from the text box when the result arrives, so a retry uses
            // whatever is typed then.
            var email = EmailTexbox.Text.Trim();
            if (cmd.LoadResult != LoadResult.Successed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    // A failure that is not a disconnect re-posts the activation command instead
                    // of reporting an error.
                    PostNewActiveAccountCommand(email, _account);
                }
            }
            else
            {
                // A successful check must carry a bool Model, since the unboxing cast throws on
                // anything else.
                var result = (bool) cmd.Model;
                if (result)
                {
                    UpdateLayout(false);
                    UserConfigInfos.Instance().AccountActived = true;
                    // Shows the success layout and records AccountActived in the in-memory config,
                    // which is not saved here.
                    ShowLayout(3);
                }
                else
                {
                    // An unactivated account falls through to sending the activation email.
                    PostNewActiveAccountCommand(email, _account);
                }
            }
        }

        private void PostNewActiveAccountCommand(string email, string account)
        {
            UpdateLayout(true);
            var cmd = new CommandOfActiveAccount
                          {
                              UriParam = new ActivationEmailParam {Email = email, Account = account}
                          };
            cmd.NotifyResult += ActiveAccount_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void ActiveAccount_NotifyResult(Command cmd)
        {
            // Re-enabled before the result is inspected, so the form is usable again after an
            // error.
            UpdateLayout(false);
            if (cmd.LoadResult != LoadResult.Successed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                }
                else
                {
                    // Relabels the button so the same handler serves as a retry.
                    ActiveButton.Content = "重新验证";
                    // Falls back to the command's default message when the server returns no error text.
                    var message = cmd.GetErrorMessage();
                    Toaster.Toast(this, message);
                }
            }
            else
            {
                // Success switches to the confirmation layout, which echoes the submitted address.
                ShowLayout(2);
            }
        }
    }
}
