/*
 * Asks the user, in a modal window owned by the main window, whether to start authentication, and
 * returns the answer. Show picks one panel and the prompt text from the given state, then blocks
 * in ShowDialog. A button handler stores the choice in _result and closes the window, and Show
 * returns that stored value.
 */
using System.Windows;
using VeldaRel.Common;

namespace VeldaRel.Pages.Teacher.MyClass {
    /// <summary>
    /// AuthenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuthenWindow {
        private bool _result = false;

        public AuthenWindow() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The reason text is shown only for the Failed state; the other two shown states take
        /// their prompt from SiteConst.
        /// </summary>
        public static bool Show(AuthenState authen, string reason) {
            var aw = new AuthenWindow {
                Owner = Application.Current.MainWindow
            };
            switch (authen) {
                case AuthenState.Unauthenticated:
                    aw.AuthenticateGird.Visibility = Visibility.Visible;
                    aw.PromptTextBlock.Text = SiteConst.UnauthenticatedPrompt;
                    break;
                case AuthenState.Authenticating:
                    aw.AuthenticatingGird.Visibility = Visibility.Visible;
                    aw.PromptTextBlock.Text = SiteConst.AuthenticatingPrompt;
                    break;
                case AuthenState.Failed:
                    aw.AthenticateFailedGird.Visibility = Visibility.Visible;
                    aw.PromptTextBlock.Text = reason;
                    break;
                case AuthenState.Authenticated:
                    // When the user is already authenticated, the window is closed without ever
                    // being shown, and the answer is false.
                    aw.Close();
                    return false;
            }
            aw.ShowDialog();
            return aw._result;
        }

        /// <summary>
        /// Only this handler yields true; the cancel and OK handlers both report false.
        /// </summary>
        private void OnAuthenticate(object sender, RoutedEventArgs e) {
            _result = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e) {
            _result = false;
            Close();
        }

        private void OnOk(object sender, RoutedEventArgs e) {
            _result = false;
            Close();
        }
    }
}
