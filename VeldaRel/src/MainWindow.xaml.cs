using System.Windows;
using VeldaRel.Views.Common.Guide;
using VeldaRel.Views.Container;
using VeldaRel.Views.Guest;

namespace VeldaRel
{
    /// <summary>
    /// 主窗口：承载所有界面。
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // The container grid is passed as both arguments, so every page shown through
            // ViewManager goes into it.
            ViewManager.Instance().Init(ContainerGrid, ContainerGrid);
        }

        /// <summary>
        /// 显示启动页，由启动页初始化运行环境。
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            StartupPage startupPage = new StartupPage();
            // The startup page gets the App instance so it can set up the runtime environment.
            startupPage.SetApp((App)Application.Current);

            ViewManager.Instance().Replace(startupPage);
        }

        /// <summary>
        /// 网页播放：不登录，直接进入游客界面播放。
        /// </summary>
        public void Play()
        {
            // Replaces the current page, so the guest page is shown without going through login.
            ViewManager.Instance().Replace(new GuestPage());
        }
    }
}
