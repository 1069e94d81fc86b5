/*
 * Runs a modal dialog that downloads a learning plan or teaching design file and records the
 * download on the server. Show stores the id and type and opens the dialog. The Loaded handler
 * posts the info request, and its result checks the file name, builds the URL by type and starts a
 * download task whose callbacks drive the progress bar. On a successful download the record
 * request is posted, and its result supplies the count that Show returns; every other path leaves
 * -1. UpdateLayout switches the UI for the two server steps: step 0 fetches the info, step 1 adds
 * the record.
 */
using System;
using System.Diagnostics;
using System.IO;
using VeldaRel.Bridger.Download;
using VeldaRel.Business;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;

namespace VeldaRel.Pages.Common
{
    public partial class DowloadPlanDesignWindow
    {
        /// <summary>
        /// Loaded can be raised more than once for a WPF window, so this flag keeps the info
        /// request from being posted twice.
        /// </summary>
        private bool _loaded;
        private string _message;
        private string _fileName;
        private int _id;
        private int _type;
        /// <summary>
        /// Value handed back by Show; -1 means no download was recorded, and only a successful
        /// record result replaces it.
        /// </summary>
        private int _downloadCount = -1;
        public DowloadPlanDesignWindow()
        {
            InitializeComponent();

            Loaded += DowloadPlanDesignWindow_Loaded;
        }

        private void DowloadPlanDesignWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_loaded) return;
            this.PostNewGetPlanDesignDownloadInfoCommand(this._id, this._type);
            _loaded = true;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Answers every overwrite query from the task with 0, whatever the task.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
            ShowProgress(progress, true);
        }

        /// <summary>
        /// Splits the bar in two: fetching the info fills the first 20% and the download fills the
        /// remaining 80%. For example, a download progress of 0.5 becomes 0.2 + 0.4 = 0.6 and is
        /// shown as a percentage.
        /// </summary>
        private void ShowProgress(float progress, bool downloading = false)
        {
            var progressValue = progress;
            if (downloading)
            {
                progressValue = 0.2f + (progress * 0.8f);
            }
            ProgressTextBlock.Text = progressValue.ToString("P");
            ProgressBar.Value = progressValue;
        }

        /// <summary>
        /// Called by the download task when it ends. On success the message names the file, or uses
        /// errorDescription when that is non-empty, and the record request follows. On failure the
        /// count is reset and the window closes before the toast is shown.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (suc)
            {
                if (string.IsNullOrWhiteSpace(errorDescription))
                {
                    _message = _fileName + "下载成功，请到" + SitePathConst.ResourceDownloaderPath + "查看。"; 
                }
                else
                {
                    _message = errorDescription + "\r\n请到" + SitePathConst.ResourceDownloaderPath + "查看。";
                }
                this.PostNewAddLearnPlanDownloadRecordCommand(this._id, this._type);
            }
            else
            {
                this._downloadCount = -1;
                string message = "资源下载失败。\r\n" + errorDescription;
                this.Close();
                Toaster.Toast(message);
            }
        }

        /// <summary>
        /// Sets id and type before ShowDialog so the Loaded handler posts the request with them.
        /// The count is read after the dialog closes. Any exception is toasted and logged, and -1
        /// is returned.
        /// </summary>
        public static int Show(int id, int type)
        {
            try
            {
                DowloadPlanDesignWindow wnd = new DowloadPlanDesignWindow {Owner = App.Current.MainWindow};
                wnd._id = id;
                wnd._type = type;
                wnd.UpdateLayout(0, LoadState.Loading);
                wnd.ShowDialog();
                return wnd._downloadCount;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message);
                LogHelper.WriteException(ex);
                return -1;
            }
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            // The button only reads "取消" until the record succeeds. After that it reads "完成", so
            // closing keeps the recorded count.
            if ((string)CancelButton.Content == "取消")
            {
                this._downloadCount = -1;
            }

            this.Close();
        }
        #region server
        //获取下载文件地址信息
        private void PostNewGetPlanDesignDownloadInfoCommand(int id, int type)
        {
            CommandOfGetPlanDesignDownloadInfo cmd = new CommandOfGetPlanDesignDownloadInfo
            {
                UriParam = new PlanDesignDownloadInfoParams {LearnPlanId = id, Type = type}
            };
            // The handler is attached before Start so the result cannot arrive before anyone is
            // listening.
            cmd.NotifyResult += this.GetPlanDesignDownloadInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetPlanDesignDownloadInfo_NotifyResult(Command cmd)
        {
            // A disconnected failure closes the dialog without a message. Other failures leave it
            // in the retry state with the server error.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    this.Close();
                    return;
                }
                this.UpdateLayout(0, LoadState.Repeat);
                this.ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                PlanDesignDownloadInfoModel model = (PlanDesignDownloadInfoModel)cmd.Model;
                // The info step is done, so the bar jumps to the 20% mark before the download adds
                // the rest.
                this.ShowProgress(0.2f);
                try
                {
                    _fileName = model.Name; //获取文件名称
                    // Rejects names that resolve outside the download folder, such as "..\\a.doc",
                    // and shows the retry state.
                    if (!IsInsideDownloadFolder(_fileName))
                    {
                        this.UpdateLayout(0, LoadState.Repeat);
                        this.ToastMessage("资源文件名无效。");
                        return;
                    }
                    PlanDesignDownloadInfoParams param = (PlanDesignDownloadInfoParams)cmd.UriParam;//获取参数 type  id
                    string fileUrl;
                    // Type 1 uses the learning plan root URL and any other value uses the teaching
                    // design root. The URL uses model.FileName, while the local name comes from
                    // model.Name.
                    if (param.Type == 1) //根据type区分学案/教案下载地址
                    {
                        fileUrl = PublicBusiness.RootUrlListModel.LearnPlanFileUrl + model.FileName;//获取学案文件下载地址
                    }
                    else
                    {
                        fileUrl = PublicBusiness.RootUrlListModel.TeachDesignFileUrl + model.FileName; //教案
                    }

                    //创建下载任务 指定下载文件夹和文件名 设置下载文件 传参：guid version fileurl
                    var task = new FcPlanDesignDownloadTask(model.Guid, model.Version, _fileName, fileUrl, DradarelDownloader.Instance());
                    // All three callbacks are attached before Start so no progress or completion
                    // event is missed.
                    task.DownloadOverwrite += DownloadOverwrite;
                    task.DownloadProgress += DownloadProgress;
                    task.DownloadCompleted += DownloadCompleted;
                    task.Start();
                    // The layout switches to the progress view only after the task has started; an
                    // exception from the task skips this and falls into the catch.
                    UpdateLayout(0, LoadState.Complete);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteException(ex);
                    string message = "源文件取后缀名失败。";
                    this.UpdateLayout(0, LoadState.Repeat);
                    this.ToastMessage(message);
                }
            }
        }

        //下载成功添加下载记录
        private void PostNewAddLearnPlanDownloadRecordCommand(int id, int type)
        {
            // Step 1 reuses the waiting control while the record is posted; AccountId is taken
            // from the current user's config.
            this.UpdateLayout(1, LoadState.Loading);
            CommandOfAddLearnPlanDownloadRecord cmd = new CommandOfAddLearnPlanDownloadRecord
            {
                DeliveryParam = new AddPlanDesignRecordParams { LearnPlanId = id, LearnOrTeachType = type, AccountId = UserConfigInfos.Instance().Id}
            };
            cmd.NotifyResult += this.AddLearnPlanDownloadRecord_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddLearnPlanDownloadRecord_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                {
                    this.Close();
                    return;
                }
               // A failed record means the download is not counted, so the count is reset before
               // the window closes.
               this._downloadCount = -1;
                this.UpdateLayout(1, LoadState.Repeat);
                this.ToastMessage(cmd.GetErrorMessage());
                this.Close();
            }
            else
            {
                this.UpdateLayout(1, LoadState.Complete);
                // The server model is cast to int and becomes the value returned by Show.
                this._downloadCount = (int)cmd.Model;
                // Relabelling the button stops OnCancel from resetting the count, and the grids
                // swap to show the open-folder view.
                this.CancelButton.Content = "完成";
                this.CompleteTextBlock.Text = _fileName + "文件,已经下载完成！";
                this.DownloadGrid.Visibility = System.Windows.Visibility.Collapsed;
                this.OpenGrid.Visibility = System.Windows.Visibility.Visible;
            }
        }
        #endregion

        #region me
        private void ToastMessage(string message)
        {
            // Shows the toast attached to this window, unlike the global toasts used when the
            // window is closing.
            Toaster.Toast(this, message);
        }

        private static bool IsInsideDownloadFolder(string fileName)
        {
            // An empty or null name passes and is not resolved.
            if (string.IsNullOrEmpty(fileName)) return true;
            string baseDir = SitePathConst.ResourceDownloaderPath;
            // An empty download path falls back to the current directory, and GetFullPath
            // normalises ".." segments.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator keeps a base like "C:\\Res" from matching "C:\\Res2\\x" by
            // prefix.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // Path.Combine returns the second path when it is rooted, so an absolute name outside
            // the base fails the prefix check. For example, base "C:\\Res\\" with "..\\a.txt"
            // resolves to "C:\\a.txt" and is rejected.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Retries step 0: the waiting control goes back to loading and the info request is posted
        /// again.
        /// </summary>
        private void OnTryLoadCourseInfo()
        {
            this.UpdateLayout(0, LoadState.Loading);
            this.PostNewGetPlanDesignDownloadInfoCommand(this._id, this._type);
        }

        /// <summary>
        /// Any step other than 0 or 1, or any other state, changes nothing. Repeat only switches
        /// the waiting control to its retry look.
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
                            this.ProgressTextBlock.Text = "正在获取下载信息...";
                            this.ProgressGird.Visibility = System.Windows.Visibility.Collapsed;
                            this.CancelButton.Visibility = System.Windows.Visibility.Visible;
                            break;
                        case LoadState.Repeat:
                            SetCourseInfoWaitingVisible(true, false);
                            break;
                        case LoadState.Complete:
                            SetCourseInfoWaitingVisible(false);
                            this.ProgressTextBlock.Text = "正在下载资源到本地...";
                            this.CourseInfoLoadWaiting.Visibility = System.Windows.Visibility.Collapsed;
                            this.ProgressGird.Visibility = System.Windows.Visibility.Visible;
                            this.CancelButton.Visibility = System.Windows.Visibility.Visible;
                            break;
                    }
                    break;
                case 1:
                    switch (state)
                    {
                        case LoadState.Loading:
                            SetCourseInfoWaitingVisible(true, true);
                            this.ProgressTextBlock.Text = "正在添加下载记录...";
                            this.ProgressGird.Visibility = System.Windows.Visibility.Collapsed;
                            this.CancelButton.Visibility = System.Windows.Visibility.Visible;
                            break;
                        case LoadState.Repeat:
                            SetCourseInfoWaitingVisible(true, false);
                            break;
                        case LoadState.Complete:
                            SetCourseInfoWaitingVisible(false);
                            this.ProgressTextBlock.Text = "正在添加下载记录...";
                            this.CourseInfoLoadWaiting.Visibility = System.Windows.Visibility.Collapsed;
                            this.ProgressGird.Visibility = System.Windows.Visibility.Visible;
                            this.CancelButton.Visibility = System.Windows.Visibility.Visible;
                            break;
                    }
                    break;
            }
        }

        private void SetCourseInfoWaitingVisible(bool visible, bool? loading = null)
        {
            // A null loading value leaves the control's state as it is and changes only its
            // visibility.
            if (loading.HasValue)
            {
                CourseInfoLoadWaiting.State = loading.Value ? LoadState.Loading : LoadState.Repeat;
            }

            CourseInfoLoadWaiting.Visibility = visible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// 打开下载路径
        /// </summary>
        private void OpenDirectory(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // In the locked state the dialog stays open and only a toast is shown.
                if (FunConst.Islocked())
                {
                    Toaster.Toast("当前处于被管控状态，请使用其他方式打开");
                    return;
                }
                // The explorer /select argument opens the folder with the file selected; the path
                // is the download folder followed directly by the file name.
                var fileDir = string.Format("/select,\"{0}\"", SitePathConst.ResourceDownloaderPath + _fileName);
                Process.Start("explorer.exe ", fileDir);
            }
            catch (Exception ex)
            {
                LogHelper.WriteException( ex);
            }
            // Runs after the explorer call or after a logged exception, so the dialog closes
            // either way unless the locked check returned early.
            this.Close();
        }
        #endregion
    }
}
