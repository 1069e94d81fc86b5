/*
 * Shows one of three panels chosen by the given AuthenState and reports whether the user chose to
 * authenticate. Show makes the matching panel visible and sets the prompt text before opening the
 * dialog. The Authenticate button yields true, while Cancel and OK yield false. For Authenticated,
 * false is returned without the dialog being shown, and exceptions are toasted, logged and also
 * yield false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// Interaction logic for AuthenWindow.xaml
    /// </summary>
    public partial class AuthenWindow
    {
        /// <summary>
        /// Stays false unless OnAuthenticate runs, so any other way of closing returns false.
        /// </summary>
        private bool _result = false;
        public AuthenWindow()
        {
            InitializeComponent();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        public static bool Show(Window owner, AuthenState authen, string reason)
        {
            try
            {
                var win = new AuthenWindow
                              {
                                  Owner = owner,
                              };
                // The first two states take their prompt text from SiteConst, while Failed shows
                // the caller's reason. A state not listed here reaches ShowDialog with no panel
                // made visible.
                switch (authen)
                {
                    case AuthenState.Unauthenticated:
                        win.AuthenticateGird.Visibility = Visibility.Visible;
                        win.PromptTextBlock.Text = SiteConst.UnauthenticatedPrompt;
                        break;
                    case AuthenState.Authenticating:
                        win.AuthenticatingGird.Visibility = Visibility.Visible;
                        win.PromptTextBlock.Text = SiteConst.AuthenticatingPrompt;
                        break;
                    case AuthenState.Failed:
                        win.AthenticateFailedGird.Visibility = Visibility.Visible;
                        win.PromptTextBlock.Text = reason;
                        break;
                    case AuthenState.Authenticated:
                        // Returning here means ShowDialog is never reached for an already
                        // authenticated user.
                        win.Close();
                        return false;
                }
                win.ShowDialog();
                return win._result;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                return false;
            }
        }

        private void OnAuthenticate(object sender, RoutedEventArgs e)
        {
            _result = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            _result = false;
            Close();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            _result = false;
            Close();
        }
    }
}
