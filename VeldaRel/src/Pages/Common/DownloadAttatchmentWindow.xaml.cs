/*
 * Runs an attachment download inside a modal window and hands a count back to the caller. Show
 * stores the target path and md5, and the Loaded handler posts a request for download info. If
 * that succeeds, the window builds a file task from the learn-plan root URL plus the returned file
 * name and starts it with itself as sponsor. Progress and completion callbacks drive the bar, and
 * for a logged-in user a second request adds a download record whose integer result becomes the
 * return value. UpdateLayout step 0 covers fetching the info and step 1 covers the record, while
 * _cancelled and _downloadCount span every stage.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// DownloadAttatchmentWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadAttatchmentWindow : Window, IDownloadTaskSponsor
    {
        /// <summary>
        /// Makes the info request go out at most once, even if Loaded is raised again.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Value returned by Show: -1 for failure, cancellation or an exception; 0 after a
        /// completed download without login; otherwise the integer model of the add-record result.
        /// </summary>
        private int _downloadCount = -1;
        /// <summary>
        /// Set when the user cancels before completion; later results are then ignored.
        /// </summary>
        private bool _cancelled;
        private string _message;
        /// <summary>
        /// _file is the full target path; _path and _fileName are its directory and file name,
        /// split once in Show and used for the task and the messages.
        /// </summary>
        private string _file;
        private string _path;
        private string _fileName;
        private string _md5;
        public DownloadAttatchmentWindow()
        {
            InitializeComponent();
            Loaded += DowloadPlanDesignWindow_Loaded;
        }

        private void DowloadPlanDesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                PostNewGetPlanDesignDownloadInfoCommand(_md5);
                _loaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Answers 0 for every task without inspecting it.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        /// <summary>
        /// 下载进度
        /// </summary>
        /// <param name="progress">大于等于0且小于等于1的浮点数</param>
        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {

            ShowProgress(progress, true);
        }

        private void ShowProgress(float progress, bool downloading = false)
        {
            float p = progress;
            // The first 20% of the bar belongs to the info request, so download progress is scaled
            // into the remaining 80%: a reported 0.5 becomes 0.2 + 0.5 × 0.8 = 0.6, shown as 60%.
            if (downloading)
            {
                p = 0.2f + progress * 0.8f;
            }
            ProgressTextBlock.Text = p.ToString("P");
            // The bar receives the same 0–1 fraction as the text, so it fills in step with the
            // percentage only when its maximum is 1.
            ProgressBar.Value = p;
        }

        /// <summary>
        /// 下载任务完成（成功或失败）
        /// </summary>
        /// <param name="suc">任务是否完成</param>
        /// <param name="errorDescription">如果任务失败，提示的错误消息</param>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (_cancelled)
            {
                return;
            }
            if (suc)
            {
                // A success that carries a non-blank errorDescription still counts as success; the
                // description replaces the default success text.
                if (string.IsNullOrWhiteSpace(errorDescription))
                {
                    _message = _fileName + "下载成功，请到" + _path + "查看。";
                }
                else
                {
                    _message = errorDescription + "\r\n请到" + _path + "查看。";
                }

                // Logged-in users go on to step 1 to record the download; everyone else finishes
                // here with a count of 0.
                if (App.UserConfigInfos().Logined)
                {
                    PostNewAddAttachmentsRecordCommand(_md5);
                }
                else
                {
                    // Sends the completion view through the application dispatcher so that the
                    // controls are updated on the UI thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateLayout(1, LoadState.Success);
                        _downloadCount = 0;
                        CancelButton.Content = "完成";
                        CompleteTextBlock.Text = _fileName + "文件,已经下载完成！";
                        DownloadGrid.Visibility = Visibility.Collapsed;
                        OpenGrid.Visibility = Visibility.Visible;
                    }));
                }
            }
            else
            {
                // On failure the window closes first and then toasts without an owner, so the
                // message does not depend on this window.
                _downloadCount = -1;
                string failed = "资源下载失败。\r\n" + errorDescription;
                Close();
                Toaster.Toast(failed);
            }
        }

        public static int Show(string file, string md5)
        {
            try
            {
                // The fields are set in the initializer before ShowDialog, so _md5 is ready by the
                // time Loaded posts the info request.
                var item = new DownloadAttatchmentWindow()
                {
                    Owner = App.Current.MainWindow,
                    _file = file,
                    _path = Path.GetDirectoryName(file),
                    _fileName = Path.GetFileName(file),
                    _md5 = md5
                };
                // Shows the info-loading view before the window appears; ShowDialog then blocks
                // until the window closes.
                item.UpdateLayout(0, LoadState.Loading);
                item.ShowDialog();
                return item._downloadCount;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
            }
            return -1;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // A close counts as a cancel only while the button still reads 取消. After completion
            // the button reads 完成, and the count already stored is kept.
            if ((string)CancelButton.Content == "取消")
            {
                _cancelled = true;
                _downloadCount = -1;
            }
            Close();
        }

        private void PostNewGetPlanDesignDownloadInfoCommand(string md5)
        {
            var cmd = new CommandOfGetAttachmentsDownloadInfo();
            cmd.UriParam = md5;
            cmd.NotifyResult += GetAttachmentsDownloadInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void GetAttachmentsDownloadInfo_NotifyResult(Command cmd)
        {
            if (_cancelled)
            {
                return;
            }
            // A lost connection just closes the window and leaves the count at -1; any other
            // failure shows the retry view together with the server's error.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                UpdateLayout(0, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var model = (PlanDesignDownloadInfoModel)cmd.Model;
                // The info has arrived, so the bar jumps to the 20% that ShowProgress reserves for
                // this step.
                ShowProgress(0.2f);
                try
                {
                    // The task saves the file into _path as _fileName and downloads it from the
                    // learn-plan root URL joined with the server's file name. Registering this
                    // window as Sponsor is what routes DownloadProgress and DownloadCompleted back
                    // here.
                    DradarelGeneralFileDownloadTask task = App.DownloadTaskManager().CreateGeneralFileTask(_path, _fileName);
                    string url = PublicBusiness.RootUrlListModel.LearnPlanFileUrl + model.FileName;
                    task.SetDownloadFile(_md5, 0, url);
                    var request = new DownloadRequest
                    {
                        Sponsor = this,
                        Task = task
                    };
                    App.DownloadTaskManager().StartTask(request);
                    // Switches to the progress view only after StartTask has returned without
                    // throwing.
                    UpdateLayout(0, LoadState.Success);
                }
                catch (Exception ex)
                {
                    // Any exception while creating or starting the task lands here and shows the
                    // step 0 failure view.
                    LogHelper.WriteException(ex);
                    string msg = "源文件取后缀名失败。";
                    UpdateLayout(0, LoadState.Failed);
                    ToastMessage(msg);
                }
            }
        }

        private void PostNewAddAttachmentsRecordCommand(string md5)
        {
            // Puts the view back into a waiting state while the record is added.
            UpdateLayout(1, LoadState.Loading);
            // LearnPlanGuid carries the file's md5; the account id falls back to 0 when nobody is
            // logged in.
            var cmd = new CommandOfAddAttachmentsRecord()
            {
                DeliveryParam = new AddPlanDesignRecordParams()
                {
                    LearnOrTeachType = 3,
                    LearnPlanGuid = md5,
                    AccountId = App.UserConfigInfos().Logined ? App.UserConfigInfos().Id : 0
                }
            };

            cmd.NotifyResult += AddAttachmentsRecord_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void AddAttachmentsRecord_NotifyResult(Command cmd)
        {
            // A lost connection closes the window without a toast. Any other failure resets the
            // count to -1, toasts and closes, so Show returns -1 even though the file was
            // downloaded.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    Close();
                    return;
                }
                _downloadCount = -1;
                UpdateLayout(1, LoadState.Failed);
                ToastMessage(cmd.GetErrorMessage());
                Close();
            }
            else
            {
                UpdateLayout(1, LoadState.Success);
                // The record command's model is an int and becomes Show's return value; the window
                // stays open on the open-folder view until the user closes it.
                _downloadCount = (int) cmd.Model;
                CancelButton.Content = "完成";
                CompleteTextBlock.Text = _fileName + "文件,已经下载完成！";
                DownloadGrid.Visibility = Visibility.Collapsed;
                OpenGrid.Visibility = Visibility.Visible;
            }
        }
        private void ToastMessage(string message)

        {
            Toaster.Toast(this, message);
        }
        /// <summary>
        /// Retry path: puts step 0 back into loading and posts the info request again.
        /// </summary>
        private void OnTryLoadInfo()
        {
            UpdateLayout(0, LoadState.Loading);
            PostNewGetPlanDesignDownloadInfoCommand(_md5);
        }

        /// <summary>
        /// Step 0 is the info request and step 1 is the record request. Failed only switches the
        /// waiting control to its failure look and leaves the other controls as they were.
        /// </summary>
        private void UpdateLayout(int step, LoadState state)
        {
            switch (step)
            {
                case 0:
                    switch (state)
                    {
                        case LoadState.Loading:
                            SetCourseInfoWaitingVisible(true, true);
                            TitleTextBlock.Text = "正在获取下载信息...";
                            ProgressGird.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            break;

                        case LoadState.Failed:
                            SetCourseInfoWaitingVisible(true, false);
                            break;

                        case LoadState.Success:
                            SetCourseInfoWaitingVisible(false);

                            TitleTextBlock.Text = "正在下载资源到本地...";
                            CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                    }
                    break;

                case 1:
                    switch (state)
                    {
                        case LoadState.Loading:
                            SetCourseInfoWaitingVisible(true, true);
                            TitleTextBlock.Text = "正在添加下载记录...";
                            ProgressGird.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            break;

                        case LoadState.Failed:
                            SetCourseInfoWaitingVisible(true, false);
                            break;

                        case LoadState.Success:
                            SetCourseInfoWaitingVisible(false);
                            TitleTextBlock.Text = "正在添加下载记录...";
                            CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                    }
                    break;
            }
        }

        private void SetCourseInfoWaitingVisible(bool visible, bool? loading = null)
        {
            // A null loading keeps the waiting control's current state and changes only its
            // visibility.
            if (loading != null)
            {
                //输入参数表示设置LoadingWaiting的视图的是Loading还是加载失败后显示的图片和重试按钮
                CourseInfoLoadWaiting.SetLayoutState(loading.Value);
            }
            CourseInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;

        }

        private void OpenDirectory(object sender, RoutedEventArgs e)
        {
            try
            {
                // When locked, the method returns before Close, so the window stays open.
                if (FunConst.Islocked())
                {

                    Toaster.Toast("当前处于被管控状态，请使用其他方式打开");
                    return;
                }
                // Running explorer with /select,<path> opens the containing folder with the file
                // highlighted.
                var str = string.Format("/select,{0}", _file);
                System.Diagnostics.Process.Start("explorer.exe ", str);
            }
            catch (Exception ex)
            {
                // Errors from starting explorer are only logged; the window closes either way.
                LogHelper.WriteException(ex);
            }
            Close();
        }
    }
}
