/*
 * Shows an update prompt and returns a flag that tells the caller whether to carry on. Show sets
 * the window up for a forced or optional update and blocks on ShowDialog. OnUpdate starts a
 * FileDownloader whose progress and completion callbacks are moved onto the UI dispatcher. On
 * completion the window offers a retry, closes after a cancellation, or marks the updater for an
 * update exit, closes the main window and records the downloaded file path. _forceUpdate decides
 * whether giving up means the caller must stop.
 */
using VeldaRel.Common.Other;
using System;
using System.Windows;
using System.Windows.Input;
using VeldaRel.Log;

namespace VeldaRel.Views.Login
{
    /// <summary>
    /// VersionUpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VersionUpdateWindow : Window
    {
        private readonly FileDownloader _downloader;
        private string _fileUrl;
        private bool _forceUpdate;
        /// <summary>
        /// Show returns this value. It stays false unless a path sets it, so a window closed by
        /// other means returns false.
        /// </summary>
        private bool _continued;
        /// <summary>
        /// Set once a download starts, this makes Cancel ask the downloader to stop instead of
        /// closing the window.
        /// </summary>
        private bool _updating;

        public VersionUpdateWindow()
        {
            InitializeComponent();
            _downloader = new FileDownloader();
            // These events can arrive off the UI thread, and both handlers re-dispatch themselves
            // when they do.
            _downloader.DownloadProgress += _downloader_DownloadProgress;
            _downloader.DownloadCompleted += _downloader_DownloadCompleted;
        }

        public static bool Show(Window owner, bool forceUpdate,string description,string fileUrl)
        {
            try
            {
                // A forced update disables the not-update button and uses the important-update
                // title.
                var window = new VersionUpdateWindow()
                {
                    Owner = owner,
                    _fileUrl = fileUrl,
                    _forceUpdate = forceUpdate,
                    NotUpdatedButton =
                    {
                        IsEnabled = !forceUpdate
                    },
                    TitleTextBlock =
                    {
                        Text = forceUpdate ? "重要更新" : " 版本更新"
                    },
                    InstructionTextBlock =
                    {
                        Text = description
                    }
                };
                window.ShowDialog();
                return window._continued;
            }
            catch (Exception e)
            {
                Toaster.Toast("出现异常：" + e.Message);
                LogHelper.WriteException(e);
                // If the dialog cannot be shown, the caller is told to carry on.
                return true;
            }
        }

        private void OnNotUpdate(object sender, RoutedEventArgs e)
        {
            Close();
            // Setting the flag after Close still counts, because Show reads it only after
            // ShowDialog returns.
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
            // Off the UI thread CheckAccess is false, so the same call is posted through
            // BeginInvoke with the same arguments and handled on the dispatcher.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                if (!successed)
                {
                    if (MessageBox.Show(this, "安装包下载失败，" + errorDescription + "\n是否重新下载文件包？", "提示",
                        MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The retry uses the same URL, and _updating stays true, so Cancel still
                        // stops the download instead of closing.
                        _downloader.DownFile(_fileUrl);
                    }
                    else
                    {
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
                else
                {
                    // A completion carrying this exact cancel text counts as the user cancelling,
                    // and the caller carries on only if the update was optional.
                    if (errorDescription == "取消下载。")
                    {
                        _continued = !_forceUpdate;
                        Close();
                    }
                    else
                    {
                        _continued = true;
                        // The main window is closed after the exit type is set; the downloaded
                        // file path is stored on the updater last.
                        Shutdown();
                        Close();
                        SoftwareUpdater.Instance().UpdateFilePath = _downloader.FilePath();
                    }
                }
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new DownloadCompletedEventHandler(_downloader_DownloadCompleted), successed,
                    errorDescription);
            }
        }

        private void _downloader_DownloadProgress(double percentage)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                SerProgress(percentage);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new DownloadProgressEventHandler(_downloader_DownloadProgress), percentage);
            }
        }

        private void SerProgress(double percentage)
        {
            // Redraws are skipped for changes under 0.01 percentage points, but a value of 1 or
            // more is always applied. For example, 0.5 followed by 0.50005 leaves the bar at 50.
            if (percentage < 1 && Math.Abs(percentage*100 - DownloadProgress.Value) < 0.01) return;

            DownloadProgress.Value = percentage*100;
            // The "P" format shows the fraction as a percentage with two decimals in the current
            // culture's style.
            ProgressTextBlock.Text = percentage.ToString("P");
        }

        private void SetDownloadGridVisible(bool visible)
        {
            DownloadGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            if (_forceUpdate)
            {
                // On a forced update the user must confirm closing the program, and any answer
                // other than Yes keeps the dialog open.
                if (MessageBox.Show(this, "当前版本已经不适用，必须更新后才能使用。\n确定要关闭程序吗？", "提示", MessageBoxButton.YesNo)!=MessageBoxResult.Yes) return;

                if (_updating)
                {
                    // While a download runs, cancelling only asks the downloader to stop. The
                    // window closes later from the completion callback.
                    _downloader.CancelDownload();
                    Toaster.Toast(this, "准备取消下载,请等待下载线程退出", false);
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
                    Toaster.Toast(this, "准备取消下载,请等待下载线程退出", false);
                }
                else
                {
                    // An optional update with no download in progress closes and lets the caller
                    // carry on.
                    _continued = true;
                    Close();
                }
            }
        }

        private void Shutdown()
        {
            // The updater's exit type is set before the main window is closed.
            SoftwareUpdater.Instance().Type = ExitType.UpdateExit;

            Application.Current.MainWindow.Close();
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
