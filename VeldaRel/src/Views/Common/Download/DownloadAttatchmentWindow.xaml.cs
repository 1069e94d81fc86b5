/*
 * Runs a modal dialog that downloads one attachment, identified by its md5, to a local file path
 * chosen by the caller, and reports a count back. Show fills the fields and blocks in ShowDialog.
 * The Loaded handler posts an info command, and its result builds the URL and starts an
 * FcAttatchmentDownloadTask whose events drive the progress bar. After a successful download, a
 * logged-in user first gets a download record posted; otherwise the completion panel appears at
 * once. _downloadCount carries the outcome back through Show, and _cancelled plus handler removal
 * stop late results from acting after a cancel.
 */
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.IO;
using System.Diagnostics;
using VeldaRel.Common.Config;
using VeldaRel.ViewModel.Account;
using CefSharp;

namespace VeldaRel.Views.Common.Download
{
    public partial class DownloadAttatchmentWindow : Window
    {
        /// <summary>
        /// Guards the Loaded handler so the info command is posted only once per window, even if
        /// Loaded is raised again.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Returned by Show after the dialog closes. It stays -1 unless a download finishes,
        /// becomes 0 when it finishes without login, or takes the int model of the record command
        /// when logged in.
        /// </summary>
        private int _downloadCount = -1;

        /// <summary>
        /// Full local save path; _path and _fileName are its directory and file name, both derived
        /// from it in Show.
        /// </summary>
        private string _file;
        private string _path;
        private string _fileName;
        private string _md5;
        /// <summary>
        /// Kept so OnCancel can detach its handlers and cancel it; null until the info result
        /// starts a download, and null again after a cancel.
        /// </summary>
        private FcAttatchmentDownloadTask _downloadTask;
        /// <summary>
        /// Set when the user cancels, so a late info result no longer starts the download.
        /// </summary>
        private bool _cancelled = false;

        public DownloadAttatchmentWindow()
        {
            InitializeComponent();
            // Posting the info command on Loaded rather than here means it runs only after
            // ShowDialog opens the window, by which time Show has set _md5 and the paths.
            this.Loaded += DowloadPlanDesignWindow_Loaded;
            
        }

        private void _dradarelDownloader_DownloadProgress(DradarelDownloadTask task, float progress)
        {
            // Passes downloading=true so raw task progress is mapped into the 0.2 to 1.0 part of
            // the bar.
            ShowProgress(progress, true);
        }

        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (suc)
            {
                // Login decides whether a record command runs before the completion panel is
                // shown; without login the panel is filled in directly.
                if (UserConfigInfos.Instance().Logined)
                {
                    PostNewAddAttachmentsRecordCommand(_md5);
                }
                else
                {
                    UpdateRecordLayout(LoadState.Complete);

                    // 0 marks a finished download with no record posted, distinct from the -1
                    // failure value.
                    _downloadCount = 0;
                    // Relabelling the button to "完成" makes OnCancel keep this count instead of
                    // resetting it to -1.
                    CancelButton.Content = "完成";
                    CompleteTextBlock.Text = _fileName + "文件,已经下载完成！";
                    DownloadGrid.Visibility = Visibility.Hidden;
                    OpenGrid.Visibility = Visibility.Visible;
                }
            }
            else
            {
                _downloadCount = -1;
                string errMessage = "资源下载失败。\r\n" + errorDescription;

                // The window is closed first, and the toast is then raised with a null owner.
                Close();
                Toaster.Toast(errMessage, null, false, 0, 0, PlacementMode.Center, 2000);
            }
        }

        private void DowloadPlanDesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the md5 that Show stored before ShowDialog.
            if (!_loaded)
            {
                PostNewGetPlanDesignDownloadInfoCommand(_md5);
                _loaded = true;
            }
        }
        
        private void UIElement_OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // WPF allows DragMove only while the left mouse button is down, which is why it sits
            // in this handler.
            this.DragMove();
        }

        /// <summary>
        /// 显示进度
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="downloading"></param>
        private void ShowProgress(float progress, bool downloading = false)
        {
            //因为目前获取md5是一步
            //所以去掉获取md5的进度显示
            //获取到md5的模拟进度值是0.2
            float p = progress;
            // The info step already counts as 0.2, so download progress fills the remaining 0.8;
            // for example, progress 0.5 gives 0.2 + 0.4 = 0.6.
            if (downloading)
            {
                p = 0.2f + progress * 0.8f;
            }

            // The "P" format multiplies by 100 and adds a percent sign, so 0.6 shows as about
            // 60.00 %, with the exact form depending on culture.
            ProgressTextBlock.Text = p.ToString("P");
            ProgressBar.Value = p;
        }
        

        /// <summary>
        /// 显示资源管家通知消息提示框
        /// </summary>
        /// <param name="file">要下载的附件的本地保存路径</param>
        /// <param name="md5">附件的md5</param>
        public static int Show(string file,string md5)
        {
            try
            {
                // An object initializer can set the private fields because Show is a member of the
                // class.
                var window = new DownloadAttatchmentWindow
                {
                    Owner = Application.Current.MainWindow,
                    _file = file,
                    _path = Path.GetDirectoryName(file),
                    _fileName = Path.GetFileName(file),
                    _md5 = md5
                };
                // The layout is set before ShowDialog so the window opens already in the loading
                // state.
                window.UpdateDownloadLayout(LoadState.Loading);
                // Blocks until one of the handlers calls Close, after which _downloadCount holds
                // the outcome.
                window.ShowDialog();
                return window._downloadCount;
            }
            catch (Exception ex)
            {
                // Any exception while creating or running the dialog is toasted, logged and
                // reported as -1.
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);

                LogHelper.WriteException(ex);

                return -1;
            }
        }

        /// <summary>
        /// 点击取消或者完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancel(Object sender,RoutedEventArgs e)
        {
            // Only the "取消" label counts as a cancel; once the label is "完成", closing keeps the
            // count already earned.
            if ((string)CancelButton.Content == "取消")
            {
                _cancelled = true;
                _downloadCount = -1;
            }

            // The handlers are removed before Cancel, so no progress or completion event raised
            // later reaches this window, for example a completion that would post a record.
            if (_downloadTask != null)
            {
                _downloadTask.DownloadProgress -= _dradarelDownloader_DownloadProgress;
                _downloadTask.DownloadCompleted -= _dradarelDownloader_DownloadCompleted;
                _downloadTask.Cancel();
                _downloadTask = null;
            }

            Close();
        }

        /// <summary>
        /// 创建获取附件的下载信息命令
        /// </summary>
        /// <param name="md5"></param>
        private void PostNewGetPlanDesignDownloadInfoCommand(string md5)
        {
            // The md5 alone identifies the attachment on the server.
            var command = new CommandOfGetAttachmentsDownloadInfo
            {
                UriParam = md5
            };

            //事件处理
            command.NotifyResult += GetAttachmentsDownloadInfo_NotifyResult;
            // The result comes back through NotifyResult rather than as a return value.
            BusinessCommandManager.Start(command);
          
        }

        /// <summary>
        /// 获取附件信息结果通知
        /// </summary>
        /// <param name="cmd"></param>
        private void GetAttachmentsDownloadInfo_NotifyResult(Command cmd)
        {
            // A result that arrives after a cancel is dropped, so no download starts for a closed
            // window.
            if (_cancelled)
                return;
            if (cmd.LoadResult == LoadResult.Failed)//结果失败
            {
                // On disconnect the window closes with the count still -1. Other failures switch
                // to the Repeat state and show the server message.
                if (cmd.Disconnected)
                    Close();
                else
                {
                    UpdateDownloadLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                }
            }
            else
            {
                //结果成功
                var model = (PlanDesignDownloadInfoModel)cmd.Model;

                // Marks the info step as done at 0.2, which matches the offset ShowProgress adds
                // during the download.
                ShowProgress(0.2f);
                //开始下载资源
                try
                {
                    // The server file name from the info result is appended to the learn-plan file
                    // root. The local target comes from _file and _path, not from the model.
                    var url = PublicBusiness.RootUrlListModel.LearnPlanFileUrl + model.FileName;

                    var dradarel = new FcAttatchmentDownloadTask(
                        this._md5, 0,
                        this._file,
                        url,
                        this._path,
                        DradarelDownloader.Instance());

                    // The handlers are attached before Start so that no early event is missed.
                    dradarel.DownloadProgress += _dradarelDownloader_DownloadProgress;
                    dradarel.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                    // Stored before Start so a cancel during the download can reach the task.
                    _downloadTask = dradarel;
                    dradarel.Start();

                    // Complete here ends the info step and reveals the progress grid; the download
                    // itself is still running.
                    UpdateDownloadLayout(LoadState.Complete);
                }
                catch (Exception ex)
                {
                    // Any exception while building or starting the task is logged, and the window
                    // returns to the retryable Repeat state with a fixed message.
                    LogHelper.WriteException(ex);
                    string err = "源文件取后缀名失败。";
                    UpdateDownloadLayout(LoadState.Repeat);
                    ToastMessage(err);
                }
            }
        }

        /// <summary>
        /// 打开资源管家添加下载记录
        /// </summary>
        private void PostNewAddAttachmentsRecordCommand(string md5)
        {
            UpdateRecordLayout(LoadState.Loading);

            var command = new CommandOfAddAttachmentsRecord
            {
                DeliveryParam = new AddPlanDesignRecordParams
                {
                    LearnOrTeachType = 3,
                    LearnPlanGuid = md5,
                    AccountId = UserConfigInfos.Instance().Logined ? UserConfigInfos.Instance().Id : 0,
                }
            };



            //事件处理
            command.NotifyResult += AddAttachmentsRecord_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// 附件添加下载记录通知结果
        /// </summary>
        /// <param name="cmd"></param>
        private void AddAttachmentsRecord_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)//结果失败
            {
                // Even though the file itself downloaded, a record failure forces the count to -1
                // and closes the window.
                if (cmd.Disconnected)
                    Close();
                else
                {
                    _downloadCount = -1;
                    UpdateRecordLayout(LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    Close();
                }
            }
            else
            {
                //成功
                UpdateRecordLayout(LoadState.Complete);

                // This unboxing cast needs cmd.Model to hold a boxed int; any other value throws
                // InvalidCastException inside this handler.
                _downloadCount = (int)cmd.Model;
                CancelButton.Content = "完成";
                CompleteTextBlock.Text = _fileName + "文件,已经下载完成！";
                DownloadGrid.Visibility = Visibility.Hidden;
                OpenGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 显示通知消息
        /// </summary>
        /// <param name="message"></param>
        private void ToastMessage(string message)
        {
            // Unlike the download-failure toast, this one is owned by the window.
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, 2000);
        }

        /// <summary>
        /// 重试
        /// </summary>
        private void OnTryLoadInfo()
        {
            // Returns the view to loading before re-posting the same md5 request.
            UpdateDownloadLayout(LoadState.Loading);
            PostNewGetPlanDesignDownloadInfoCommand(this._md5);
        }

        /// <summary>
        /// 更新布局
        /// </summary>
        /// <param name="state"></param>
        private void UpdateDownloadLayout(LoadState state)
        {
            ///第一步获取下载信息标题:正在获取下载信息
            switch (state)
            {
                // Loading: shows the info title and hides the progress grid while the request is
                // pending.
                case LoadState.Loading:
                    SetCourseInfoWaitingVisible(true, true);
                    TitleTextBlock.Text = "正在获取下载信息...";
                    ProgressGird.Visibility = Visibility.Hidden;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
                case LoadState.Repeat:
                    SetCourseInfoWaitingVisible(true, false);
                    break;
                // Complete: hides the waiting control and shows the progress grid for the download
                // that has just started.
                case LoadState.Complete:
                    SetCourseInfoWaitingVisible(false);

                    TitleTextBlock.Text = "正在下载资源到本地...";
                    CourseInfoLoadWaiting.Visibility = Visibility.Hidden;
                    ProgressGird.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
            }

            // Runs for every state, including values that none of the cases handle.
            CourseInfoLoadWaiting.State = state;
        }

        /// <summary>
        /// 更新布局
        /// </summary>
        /// <param name="state"></param>
        private void UpdateRecordLayout(LoadState state)
        {
            ///第二步添加下载记录标题:正在添加下载记录
            switch (state)
            {
                case LoadState.Loading:
                    SetCourseInfoWaitingVisible(true, true);
                    TitleTextBlock.Text = "正在添加下载记录...";
                    ProgressGird.Visibility = Visibility.Hidden;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
                case LoadState.Repeat:
                    SetCourseInfoWaitingVisible(true, false);
                    break;
                case LoadState.Complete:
                    SetCourseInfoWaitingVisible(false);

                    // Complete keeps the same title as Loading and reveals the progress grid.
                    TitleTextBlock.Text = "正在添加下载记录...";
                    CourseInfoLoadWaiting.Visibility = Visibility.Hidden;
                    ProgressGird.Visibility = Visibility.Visible;
                    CancelButton.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// 修改界面
        /// </summary>
        /// <param name="visible"></param>
        private void SetCourseInfoWaitingVisible(bool visible, bool? loading = null)
        {
        }

        /// <summary>
        /// 打开路径
        /// </summary>
        private void OpenDirectory(object sender, RoutedEventArgs e)
        {
            try
            {
                // When this returns true, the toast and the early return leave the window open,
                // because the return skips the Close at the end.
                if (FunConst.Islocked())
                {
                    Toaster.Toast("当前处于被管控状态，请使用其他方式打开");
                    return;
                }


                // The "/select," switch opens Explorer on the containing folder with this file
                // selected.
                string path = @"/select," + _file;
                Process.Start("explorer.exe ", path);
            }
            catch (Exception ex)
            {
                // Launch failures are only logged, and the window still closes afterwards.
                LogHelper.WriteException(ex);
            }

            Close();
        }

    }
}
