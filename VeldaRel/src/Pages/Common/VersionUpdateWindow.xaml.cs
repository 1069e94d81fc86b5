/*
 * Shows a modal update prompt that tells the caller whether the program may keep running, and
 * drives the download of the update package. Show builds the window, fills in the title,
 * description and button state, and returns _continued once the dialog closes. Clicking update
 * starts FileDownloader, whose progress and completion events may arrive off the UI thread and are
 * re-posted through the application dispatcher. Completion or cancellation sets _continued and
 * closes the window, while a successful download flags an update exit, closes the main window and
 * records the package path.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// VersionUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VersionUpdateWindow : Window
    {
        /// <summary>
        /// Created once per window and wired in the constructor, so every download started here
        /// reports back to this window's handlers.
        /// </summary>
        private readonly FileDownloader _downloader;
        private string _fileUrl;
        /// <summary>
        /// When true, declining, failing or cancelling leaves _continued false.
        /// </summary>
        private bool _forceUpdate;
        /// <summary>
        /// Result handed back by Show: true lets the caller carry on running.
        /// </summary>
        private bool _continued;
        /// <summary>
        /// Set once a download has started; from then on cancel stops the download instead of
        /// closing the window.
        /// </summary>
        private bool _updating;

        public VersionUpdateWindow()
        {
            InitializeComponent();

            _downloader = new FileDownloader();
            _downloader.DownloadProgress += _downloader_DownloadProgress;
            _downloader.DownloadCompleted += _downloader_DownloadCompleted;
        }

        /// <summary>
        /// 显示版本更新提醒窗口
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="forceUpdate">是否强制更新</param>
        /// <param name="description">版本描述</param>
        /// <param name="fileUrl">更新包url</param>
        /// <returns></returns>
        public static bool Show(Window owner, bool forceUpdate, string description, string fileUrl)
        {
            try
            {
                // The object initializer sets the private fields and the named XAML elements;
                // NotUpdatedButton is disabled for forced updates.
                var window = new VersionUpdateWindow
                {
                    Owner = owner,
                    _fileUrl = fileUrl,
                    _forceUpdate = forceUpdate,
                    NotUpdatedButton = { IsEnabled = !forceUpdate },
                    TitleTextBlock = { Text = forceUpdate ? "重要更新" : " 版本更新" },
                    InstructionTextBlock = { Text = description },
                };
                window.ShowDialog();
                return window._continued;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(e);
                // A failure while showing the prompt lets the program continue rather than
                // blocking it.
                return true;
            }
        }

        private void OnNotUpdate(object sender, RoutedEventArgs e)
        {
            Close();
            _continued = true;
        }

        private void OnUpdate(object sender, RoutedEventArgs e)
        {
            _updating = true;
            _downloader.DownFile(_fileUrl);
            SetDownloadGridVisible(true);
        }
        private void _downloader_DownloadCompleted(bool successed, string errorDescription)
        {
            // When raised from the downloader's thread, the handler posts itself back to the
            // dispatcher with the same arguments and runs again on the UI thread.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                if (!successed)
                {
                    if (MessageBox.Show(this, "安装包下载失败，" + errorDescription + "\n是否重新下载文件包？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Retries with the same url; the window stays open and the progress grid
                        // stays visible.
                        _downloader.DownFile(_fileUrl);
                    }
                    else
                    {
                        //不必下载更新文件
                        if (_forceUpdate)
                        {
                            _continued = false;
                            Close();
                        }
                        else
                        {
                            _continued = true;
                            Close();
                        }
                    }
                }
                else if (errorDescription == "取消下载。")
                {
                    // A completion that reports success but carries the cancel-download
                    // description counts as cancelled: forced updates stop the program, optional
                    // ones continue.
                    _continued = !_forceUpdate;
                    Close();
                }
                else
                { 
                    // 启动安装程序并结束程序
                    _continued = true;
                    // Marks the exit as an update exit before the main window is closed.
                    Shutdown();
                    Close();
                    // Stores the downloaded package location in the program environment.
                    App.ProgramEnvironment().UpdateFilePath = _downloader.FilePath(); //配置程序安装包的下载路径
                }
            }
            else Application.Current.Dispatcher.BeginInvoke(new DownloadCompletedEventHandler(_downloader_DownloadCompleted), successed, errorDescription);
        }

        private void _downloader_DownloadProgress(double percentage)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                SerProgress(percentage);
            }
            else Application.Current.Dispatcher.BeginInvoke(new DownloadProgressEventHandler(_downloader_DownloadProgress), percentage);
        }

        /// <summary>
        /// Progress arrives as a fraction from 0 to 1 and the bar runs from 0 to 100. With the bar
        /// at 50, a report of 0.50005 gives 50.005, a difference of 0.005, so it is skipped; a
        /// report of 1 is always applied, so the bar reaches 100.
        /// </summary>
        private void SerProgress(double percentage)
        {
            // 百分比范围（0~1），进度值变化超过0.01才更新图形
            // 这样的条件判断是防止UI线程的消息堆积
            if (percentage < 1 && Math.Abs(percentage * 100 - DownloadProgress.Value) < 0.01) return;
            DownloadProgress.Value = percentage * 100;
            ProgressTextBlock.Text = percentage.ToString("P");
        }

        private void SetDownloadGridVisible(bool visible)
        {
            DownloadGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // A forced update must be confirmed first, since cancelling it ends the program.
            if (_forceUpdate)
            {
                if (MessageBox.Show(this, "当前版本已经不适用，必须更新后才能使用。\n确定要关闭程序吗？", "提示", MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
                if (_updating)
                {
                    // Cancelling does not close the window; it closes later, when the downloader
                    // reports completion.
                    _downloader.CancelDownload();
                    Toaster.Toast(this, "准备取消下载,请等待下载线程退出", false, 0, 0, PlacementMode.Center, 2000);
                }
                else
                {
                    _continued = false;
                    Close();
                }
            }
            else
            {
                if (_updating)
                {
                    _downloader.CancelDownload();
                    Toaster.Toast(this, "准备取消下载,请等待下载线程退出", false, 0, 0, PlacementMode.Center, 2000);
                }
                else
                {
                    _continued = true;
                    Close();
                }
            }
        }

        private void Shutdown()
        {
            App.ProgramEnvironment().Type = ExitType.UpdateExit;
            Application.Current.MainWindow.Close();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by the element wired to this handler.
            this.DragMove();
        }
    }
}
