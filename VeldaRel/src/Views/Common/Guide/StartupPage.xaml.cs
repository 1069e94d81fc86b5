/*
 * Splash page that runs the application's environment setup after it loads and then chooses the
 * next page. SetApp must be called before the page loads; otherwise the deferred Loaded work
 * returns without doing anything. The page passes itself to InitEnvironment as the IInitEvent. A
 * zero result leads to the guide or the login page, depending on the saved skip-guide flag. Any
 * other result shows an error box and ends the process.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VeldaRel.Common.Other;
using VeldaRel.Views.Container;
using VeldaRel.Views.Login;

namespace VeldaRel.Views.Common.Guide
{
    /// <summary>
    /// 启动页。
    /// </summary>
    public partial class StartupPage : IInitEvent
    {
        /// <summary>
        /// 应用程序。
        /// </summary>
        private App _app;

        public StartupPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示文本。
        /// </summary>
        public void SetMsg(string msg)
        {
            MsgTextBlock.Text = msg;
        }

        /// <summary>
        /// 设置程序。
        /// </summary>
        public void SetApp(App app)
        {
            _app = app;
        }

        /// <summary>
        /// 加载。
        /// </summary>
        private void GuidePage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Deferring through the dispatcher lets the Loaded handler return before
            // initialisation starts; the work still runs on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_app == null) return;
                int error = _app.InitEnvironment(this);
                if (error == 0)
                {
                    NavegateTo();
                }
                else
                {
                    HandleEnvironmentError(error);
                }
            }));
        }

        /// <summary>
        /// 是否直接进入登录界面。
        /// </summary>
        private void NavegateTo()
        {
            // Reads the flag that GuidePage sets when the guide is finished or skipped.
            if (!VeldaRel.Common.Config.GuideConfig.Instance().SkipGuide)
            {
                ViewManager.Instance().Replace(new GuidePage());
            }
            else
            {
                ViewManager.Instance().Replace(new LoginPage());
            }
        }

        /// <summary>
        /// 处理环境错误。
        /// </summary>
        private void HandleEnvironmentError(int error)
        {
            // -1 has its own message; every other nonzero code shows the text held by
            // ProgramEnvironmentChecker.
            string msg = error == -1 ? "获取设备ID失败，请修复系统服务。" : ProgramEnvironmentChecker.ErrorMessag;
            MessageBox.Show(Application.Current.MainWindow, msg, "提示", MessageBoxButton.OK, MessageBoxImage.Error);
            // The process ends once the user dismisses the modal message box.
            Environment.Exit(0);
        }
    }
}
