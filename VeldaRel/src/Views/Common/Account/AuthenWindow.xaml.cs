/*
 * Shows an authentication prompt matched to the given AuthenState and reports whether the user
 * chose to authenticate. Show makes one of three panels visible, sets its prompt text and opens
 * the dialog modally. Only the authenticate button sets _result to true; cancel, OK, or closing
 * the window any other way leaves it false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;

namespace VeldaRel.Views.Common.Account
{
    public partial class AuthenWindow
    {
        private bool _result;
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
                var window = new AuthenWindow {Owner = owner};

                // Unauthenticated and Authenticating take fixed prompts from SiteConst, while
                // Failed shows the reason text passed by the caller.
                switch (authen)
                {
                    case AuthenState.Unauthenticated:
                        window.AuthenticateGird.Visibility = Visibility.Visible;
                        window.PromptTextBlock.Text = SiteConst.UnauthenticatedPrompt;
                        break;
                    case AuthenState.Authenticating:
                        window.AuthenticatingGird.Visibility = Visibility.Visible;
                        window.PromptTextBlock.Text = SiteConst.AuthenticatingPrompt;
                        break;
                    case AuthenState.Failed:
                        window.AthenticateFailedGird.Visibility = Visibility.Visible;
                        window.PromptTextBlock.Text = reason;
                        break;
                    case AuthenState.Authenticated:
                        // An authenticated account needs no prompt, so the window is closed
                        // without ever being shown and Show returns false.
                        window.Close();
                        return false;
                }

                window.ShowDialog();
                return window._result;
            }
            catch (Exception exp)
            {
                Toaster.Toast("出现异常：" + exp.Message);
                Log.LogHelper.WriteException(exp);
                // Errors are toasted and logged and count as a refusal.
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
