/*
 * Shows a startup message while the application environment is initialised, then replaces itself
 * with the guide or the login page. SetApp must be called before the page loads, because without
 * an App the queued work returns early. The result code from InitEnvironment selects the path: 0
 * continues, and any other value shows an error and ends the process.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using VeldaRel.Common;
using VeldaRel.Pages.Login;

namespace VeldaRel.Pages.Guide
{
    public partial class StartupPage : IInitEvent
    {
        private App _app;

        public StartupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets InitEnvironment, which receives this page, report progress text while it runs.
        /// </summary>
        public void SetMsg(string msg)
        {
            MsgTextBlock.Text = msg;
        }

        public void SetApp(App app)
        {
            _app = app;
        }

        private void GuidePage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The work is queued on the dispatcher, so the Loaded handler returns before
            // initialisation starts.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (_app == null)
                {
                    return;
                }

                int initRes = _app.InitEnvironment(this);
                if (initRes == 0)
                {
                    // SkipGuide is set by GuidePage.NavigateLoginPage once the user finishes or
                    // skips the guide.
                    if (!App.UserConfigInfos().SkipGuide)
                    {
                        App.ViewContainer().Replace(new GuidePage());
                    }
                    else
                    {
                        App.ViewContainer().Replace(new LoginPage());
                    }
                }
                else if (initRes == -1)
                {
                    // A result of -1 gets its own fixed message, and Environment.Exit(0) ends the
                    // process rather than continuing.
                    MessageBox.Show(Application.Current.MainWindow, "获取设备ID失败，请修复系统服务。", "提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }
                else
                {
                    // Any other non-zero code shows the text held in
                    // ProgramEnvironmentChecker.ErrorMessag.
                    MessageBox.Show(ProgramEnvironmentChecker.ErrorMessag, "提示", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }
            }));
        }
    }
}
