/*
 * Runs a modal dialog that downloads a learning-plan or teaching-design file in two remote steps
 * plus a local download. It first posts a command for the file's download info. It then hands a
 * general file task to the download task manager, with this window receiving the progress and
 * completion callbacks. After a successful download it posts a second command that records the
 * download for the current account. Show sets the id and type before ShowDialog, and the Loaded
 * handler starts the chain. Show's result is _downloadCount, which stays -1 unless the record
 * command succeeds and its model supplies the count.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Common;
using VeldaRel.Log;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// DownloadPlanDesignWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadPlanDesignWindow : IDownloadTaskSponsor
    {
        /// <summary>
        /// Keeps the info command from being posted again if Loaded is raised more than once.
        /// </summary>
        private bool _loaded;
        /// <summary>
        /// Value returned by Show; -1 means nothing was recorded, and each failure path resets it
        /// to -1.
        /// </summary>
        private int _downloadCount = -1;
        private string _message;
        private string _fileName;

        /// <summary>
        /// Set by Show before ShowDialog and sent with both commands; the type also picks which
        /// root URL the file comes from.
        /// </summary>
        private int _id;
        private int _type;
        /// <summary>
        /// Set by OnCancel so that download callbacks and the info result arriving after the window
        /// closes return without touching the UI.
        /// </summary>
        private bool _cancelled;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DownloadPlanDesignWindow()
        {
            InitializeComponent();
            Loaded += DowloadPlanDesignWindow_Loaded;
        }

        private void DowloadPlanDesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                // Loaded is raised only after ShowDialog has started, so _id and _type already
                // hold Show's arguments here.
                PostNewGetPlanDesignDownloadInfoCommand(_id, _type);
                _loaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        #region 实现下载进度回调的接口

        /// <summary>
        /// Answers every overwrite query with 0 without looking at the task.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
            if (_cancelled)
                return;
            ShowProgress(progress, true);
        }

        /// <summary>
        /// Splits the bar into two phases: the first 20% marks the info step, and download progress
        /// fills the remaining 80%. For example, progress 0.5 while downloading gives 0.2 + 0.5 *
        /// 0.8 = 0.6, which the "P" format shows as a percentage such as "60.00 %" (culture
        /// dependent). The same 0–1 value goes to the bar.
        /// </summary>
        private void ShowProgress(float progress, bool downloading = false)
        {
            float progressValue = progress;
            if (downloading)
            {
                progressValue = 0.2f + progress * 0.8f;
            }
            ProgressTextBlock.Text = progressValue.ToString("P");
            ProgressBar.Value = progressValue;
        }

        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (_cancelled)
                return;
            // On success the window stays open and moves on to the record step; the dialog's
            // result is settled only when that command returns.
            if (suc)
            {
                if (string.IsNullOrWhiteSpace(errorDescription))
                    _message = _fileName + "下载成功，请到" + SiteConst.ResourceDownloaderPath + "查看。";
                else
                    _message = errorDescription + "\r\n请到" + SiteConst.ResourceDownloaderPath + "查看。";
                PostNewAddLearnPlanDownloadRecordCommand(_id, _type);
            }
            else
            {
                _downloadCount = -1;
                var message = "资源下载失败。\r\n" + errorDescription;
                // Closes before toasting, so ShowDialog returns -1 while the failure message is
                // still shown.
                Close();
                Toaster.Toast(message, null, false, 0, 0, PlacementMode.Center, 2000);
            }
        }

        #endregion

        /// <summary>
        /// 显示
        /// </summary>
        /// <returns></returns>
        public static int Show(int id, int type)
        {
            // Any exception while creating or running the dialog is toasted and logged, and the
            // caller gets -1.
            try
            {
                var window = new DownloadPlanDesignWindow {Owner = Application.Current.MainWindow};
                window._id = id;
                window._type = type;
                // Puts the window into the loading layout before it is shown, so it opens with the
                // waiting indicator visible.
                window.UpdateLayout(0, LoadState.Loading);
                window.ShowDialog();
                // ShowDialog blocks until the window closes, so the count read here is the final
                // one.
                return window._downloadCount;
            }
            catch (Exception ex)
            {
                Toaster.Toast("出现异常：" + ex.Message, null, false, 0, 0, PlacementMode.Center, 2000);
                LogHelper.WriteException(ex);
                return -1;
            }
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The caption is still "取消" until the record succeeds, when it becomes "完成". Closing
            // through the same button after success therefore keeps the recorded count.
            if (CancelButton.Content as string == "取消")
            {
                _downloadCount = -1;
            }
            // Set before Close so that late download or info callbacks are ignored.
            _cancelled = true;
            Close();
        }

        private void PostNewGetPlanDesignDownloadInfoCommand(int id, int type)
        {
            var cmd = new CommandOfGetPlanDesignDownloadInfo
            {
                UriParam = new Params.PlanDesignDownloadInfoParams
                {
                    LearnPlanId = id,
                    Type = type
                }
            };
            cmd.NotifyResult += GetPlanDesignDownloadInfo_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetPlanDesignDownloadInfo_NotifyResult(Command cmd)
        {
            if (_cancelled)
                return;
            // On a disconnect the window just closes and Show returns -1. Other failures leave the
            // window open in the failed layout with the error toasted.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.Disconnected)
                    Close();
                else
                {
                    UpdateLayout(0, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                }
                return;
            }
            var detailModel = (PlanDesignDownloadInfoModel) cmd.Model;
            // 0.2 marks the end of the info step, the same offset ShowProgress adds during the
            // download.
            ShowProgress(0.2f);
            try
            {
                _fileName = detailModel.Name;
                // The file is saved under SiteConst.ResourceDownloaderPath with the name from the
                // info model, which is also kept for the completion text and OpenDirectory.
                var task = App.DownloadTaskManager()
                    .CreateGeneralFileTask(SiteConst.ResourceDownloaderPath, _fileName);
                var param = (Params.PlanDesignDownloadInfoParams) cmd.UriParam;
                string fileUrl;
                // The type comes from the command's own parameters, which carry the _type value
                // posted with it. Type 1 selects the learning-plan URL, and any other value
                // selects the teaching-design URL.
                if (param.Type == 1)
                    fileUrl = PublicBusiness.RootUrlListModel.LearnPlanFileUrl + detailModel.FileName;
                else
                    fileUrl = PublicBusiness.RootUrlListModel.TeachDesignFileUrl + detailModel.FileName;
                task.SetDownloadFile(detailModel.Guid, detailModel.Version, fileUrl);
                var request = new DownloadRequest
                {
                    Sponsor = this,
                    Task = task
                };
                App.DownloadTaskManager().StartTask(request);
                // The success layout overwrites the percentage text with a status line until the
                // first DownloadProgress call writes a percentage again.
                UpdateLayout(0, LoadState.Success);
            }
            catch (Exception e)
            {
                LogHelper.WriteException(e);
                var msg = "源文件取后缀名失败。";
                UpdateLayout(0, LoadState.Failed);
                ToastMessage(msg);
            }
        }

        private void PostNewAddLearnPlanDownloadRecordCommand(int id, int type)
        {
            // Hides the progress grid and shows the waiting indicator while the record command
            // runs.
            UpdateLayout(1, LoadState.Loading);
            var cmd = new CommandOfAddLearnPlanDownloadRecord
            {
                DeliveryParam = new Params.AddPlanDesignRecordParams
                {
                    LearnPlanId = id,
                    LearnOrTeachType = type,
                    AccountId = App.UserConfigInfos().Id
                }
            };
            cmd.NotifyResult += AddLearnPlanDownloadRecord_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void AddLearnPlanDownloadRecord_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // The non-disconnect failure still ends the dialog, after resetting the count and
                // toasting the error on this window.
                if (cmd.Disconnected)
                    Close();
                else
                {
                    _downloadCount = -1;
                    UpdateLayout(1, LoadState.Failed);
                    ToastMessage(cmd.GetErrorMessage());
                    Close();
                }
            }
            else
            {
                UpdateLayout(1, LoadState.Success);
                // The command's model is the count that Show returns.
                _downloadCount = (int) cmd.Model;
                // The new caption stops OnCancel from resetting the count when the user closes the
                // window.
                CancelButton.Content = "完成";
                CompleteTextBlock.Text = _fileName + "文件,已经下载完成！";
                DownloadGrid.Visibility = Visibility.Collapsed;
                OpenGrid.Visibility = Visibility.Visible;
            }
        }

        private void ToastMessage(string message)
        {
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, 2000);
        }

        /// <summary>
        /// Returns to the loading layout and posts the info command again.
        /// </summary>
        private void OnTryLoadCourseInfo()
        {
            UpdateLayout(0, LoadState.Loading);
            PostNewGetPlanDesignDownloadInfoCommand(_id, _type);
        }

        /// <summary>
        /// Step 0 covers fetching info and downloading, and step 1 covers recording; other step
        /// values change nothing. Failed only switches the waiting control out of its loading state
        /// and leaves the rest of the layout as it was.
        /// </summary>
        private void UpdateLayout(int step, LoadState state)
        {
            switch (step)
            {
                case 0:
                {
                    switch (state)
                    {
                        case LoadState.Loading:
                        {
                            SetCourseInfoWaitingVisible(true, true);
                            ProgressTextBlock.Text = "正在获取下载信息...";
                            ProgressGird.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        }
                        case LoadState.Failed:
                        {
                            SetCourseInfoWaitingVisible(true, false);
                            break;
                        }
                        case LoadState.Success:
                        {
                            SetCourseInfoWaitingVisible(false);
                            ProgressTextBlock.Text = "正在下载资源到本地...";
                            CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                    break;
                }
                case 1:
                {
                    switch (state)
                    {
                        case LoadState.Loading:
                        {
                            SetCourseInfoWaitingVisible(true, true);
                            ProgressTextBlock.Text = "正在添加下载记录...";
                            ProgressGird.Visibility = Visibility.Collapsed;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        }
                        case LoadState.Failed:
                        {
                            SetCourseInfoWaitingVisible(true, false);
                            break;
                        }
                        case LoadState.Success:
                        {
                            SetCourseInfoWaitingVisible(false);
                            ProgressTextBlock.Text = "正在添加下载记录...";
                            CourseInfoLoadWaiting.Visibility = Visibility.Collapsed;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                    break;
                }
                default:
                    break;
            }
        }

        /// <summary>
        /// A null loading leaves the waiting control's layout state unchanged and only sets its
        /// visibility.
        /// </summary>
        private void SetCourseInfoWaitingVisible(bool visible, bool? loading = null)
        {
            if (loading.HasValue)
            {
                CourseInfoLoadWaiting.SetLayoutState(loading.Value);
            }
            CourseInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OpenDirectory(object sender, RoutedEventArgs e)
        {
            try
            {
                // When locked, the method returns from inside the try, so the window stays open
                // after the toast.
                if (FunConst.Islocked())
                {
                    Toaster.Toast("当前处于被管控状态，请使用其他方式打开");
                    return;
                }
                else
                {
                    // Explorer's /select switch opens the folder with the file highlighted. The
                    // path is a plain concatenation, so ResourceDownloaderPath needs a trailing
                    // separator.
                    string argument = "/select,\"" + SiteConst.ResourceDownloaderPath + _fileName + "\"";
                    Process.Start("explorer.exe ", argument);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteException(ex);
            }
            // Reached after a successful launch or a logged exception; only the locked case skips
            // it.
            Close();
        }
    }
}
