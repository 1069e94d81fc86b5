/*
 * Runs a modal dialog that downloads one learn-plan or teaching-design file, chosen by id and a
 * source type, and returns a count. Show stores _id and _type, then blocks in ShowDialog. The
 * Loaded handler posts an info command, whose result supplies the name, guid, version and file
 * name used to start an FcPlanDesignDownloadTask. A finished download always leads to a
 * download-record command, and only that command's result completes the window. The download
 * callbacks and the info result check _cancelled, because OnCancel leaves the task's handlers
 * attached.
 */
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Log;
using VeldaRel.ViewModel.Account;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VeldaRel.Views.Common.Download
{
    public partial class DownloadPlanDesignWindow : Window
    {
        /// <summary>
        /// Ensures the info command is posted only on the first Loaded event.
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Empty until the info result arrives. It is then reused for the completion text and for
        /// building the path that OpenDirectory selects.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Value returned by Show: -1 on cancel, failure or a window closed early, otherwise the
        /// int model of the record command.
        /// </summary>
        private int _downloadCount = -1;

        /// <summary>
        /// Set when the user cancels, so a late info result or download event no longer touches
        /// this window.
        /// </summary>
        private bool _cancelled = false;

        /// <summary>
        /// Stored so OnCancel can stop it; OnCancel does not detach its event handlers.
        /// </summary>
        private FcPlanDesignDownloadTask _downloadTask;

        /// <summary>
        /// Set by Show before ShowDialog and read by the info and record commands; by the Show
        /// documentation, _type is 1 for a student learn plan and 2 for a teacher design.
        /// </summary>
        private int _id;
        private int _type;

        public DownloadPlanDesignWindow()
        {
            InitializeComponent();
            // Loaded fires only after ShowDialog opens the window, so _id and _type are already
            // set when the info command is posted.
            this.Loaded += DowloadPlanDesignWindow_Loaded;
        }

        private void _dradarelDownloader_DownloadProgress(VeldaRel.Bridger.Download.DradarelDownloadTask task, float progress)
        {
            // The task may still raise events after a cancel, so they are ignored here.
            if (_cancelled)
                return;
            ShowProgress(progress, true);
        }

        private void _dradarelDownloader_DownloadCompleted(VeldaRel.Bridger.Download.DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (_cancelled)
                return;
            if (suc)
            {
                // Every successful download posts a record with the same id and type, and the
                // window completes only when that command answers.
                PostNewAddLearnPlanDownloadRecordCommand(_id, _type);
            }
            else
            {
                _downloadCount = -1;
                string errMessage = "资源下载失败。\r\n" + errorDescription;

                // The window is closed first, and the toast then appears with no owner.
                Close();
                Toaster.Toast(errMessage, null, false, 0, 0, PlacementMode.Center, 2000);
            }
        }

        private void DowloadPlanDesignWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_loaded)
            {
                PostNewGetPlanDesignDownloadInfoCommand(_id, _type);
                _loaded = true;
            }
        }

        private void UIElement_OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left mouse button is pressed, which is why it is
            // called from this handler.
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
            if (downloading)
            {
                // Example: raw progress 0.25 maps to 0.2 + 0.25 * 0.8 = 0.4, so the bar never
                // drops below the 0.2 reached by the info step.
                p = 0.2f + progress * 0.8f;
            }

            // "P" renders the fraction as a percentage, for example 0.4 as about 40.00 %,
            // depending on culture.
            ProgressTextBlock.Text = p.ToString("P");
            ProgressBar.Value = p;
        }

        /// <summary>
        /// 显示资源管家通知消息提示框
        /// </summary>
        /// <param name="id">要下载的方案的id</param>
        /// <param name="type">方案来源类型,1,来自学生的学案方案，2来自教师的授课方案</param>
        public static int Show(int id, int type)
        {
            try
            {
                var window = new DownloadPlanDesignWindow
                {
                    Owner = Application.Current.MainWindow,

                };

                // The id and type must be set before ShowDialog, because the Loaded handler reads
                // them.
                window._id = id;
                window._type = type;
                //界面表示
                window.UpdateLayout(0, LoadState.Loading);
                // Blocks until a handler closes the window.
                window.ShowDialog();

                return window._downloadCount;
            }
            catch (Exception ex)
            {
                // An exception during creation or the dialog is toasted, logged and reported as
                // -1.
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
        private void OnCancel(Object sender, RoutedEventArgs e)
        {
            // Only a cancel while downloading sets the flag and stops the task; with the "完成"
            // label, the window just closes and keeps the count.
            if ((string)CancelButton.Content == "取消")
            {
                _cancelled = true;
                _downloadCount = -1;
                if (_downloadTask != null)
                {
                    _downloadTask.Cancel();
                }
            }

            Close();
        }

        /// <summary>
        /// 创建获取方案的下载信息命令
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        private void PostNewGetPlanDesignDownloadInfoCommand(int id, int type)
        {
            // The id and type travel together as the URI parameter, and the result handler reads
            // them back from there.
            var command = new CommandOfGetPlanDesignDownloadInfo
            {
                UriParam = new PlanDesignDownloadInfoParams
                {
                    LearnPlanId = id,
                    Type = type
                }
            };

            //事件处理
            command.NotifyResult += GetPlanDesignDownloadInfo_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// 获取方案信息结果通知
        /// </summary>
        /// <param name="cmd"></param>
        private void GetPlanDesignDownloadInfo_NotifyResult(Command cmd)
        {
            // Results that arrive after a cancel are dropped, so no download starts.
            if (_cancelled)
                return;
            if (cmd.LoadResult == LoadResult.Failed)//结果失败
            {
                // On disconnect the window closes with count -1. Other failures show the server
                // message and switch to the retryable Repeat state.
                if (cmd.Disconnected)
                    Close();
                else
                {
                    UpdateLayout(0, LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                }
            }
            else
            {
                //结果成功

                var model = (PlanDesignDownloadInfoModel)cmd.Model;

                // Marks the info step done at 0.2, the same base that ShowProgress uses while
                // downloading.
                ShowProgress(0.2f);
                //开始下载资源
                try
                {
                    _fileName = model.Name;

                    // The type is read back from the command's own parameter rather than from
                    // _type; both hold the value Show received.
                    var p = (PlanDesignDownloadInfoParams)cmd.UriParam;

                    // Type 1 uses the learn-plan file root and any other type uses the
                    // teaching-design root; for example, type 2 appends model.FileName to
                    // TeachDesignFileUrl.
                    var url = p.Type == 1
                        ? PublicBusiness.RootUrlListModel.LearnPlanFileUrl + model.FileName
                        : PublicBusiness.RootUrlListModel.TeachDesignFileUrl + model.FileName;



                    // The task is keyed by the server guid and version, and it is saved under
                    // model.Name.
                    var dradarel = new FcPlanDesignDownloadTask(model.Guid,
                        model.Version,
                        model.Name,
                        url,
                        DradarelDownloader.Instance());

                    // The handlers are attached before Start so that early events are not missed.
                    dradarel.DownloadProgress += _dradarelDownloader_DownloadProgress;
                    dradarel.DownloadCompleted += _dradarelDownloader_DownloadCompleted;
                    _downloadTask = dradarel;
                    dradarel.Start();

                    // Step 0 Complete switches from the info view to the progress view while the
                    // download runs.
                    UpdateLayout(0, LoadState.Complete);
                }
                catch (Exception ex)
                {
                    // An exception while building or starting the task is logged, and the window
                    // falls back to Repeat with a fixed message.
                    LogHelper.WriteException(ex);
                    string err = "源文件取后缀名失败。";
                    UpdateLayout(0, LoadState.Repeat);
                    ToastMessage(err);
                }
            }
        }

        /// <summary>
        /// 打开资源管家添加下载记录
        /// </summary>
        private void PostNewAddLearnPlanDownloadRecordCommand(int id, int type)
        {
            UpdateLayout(1, LoadState.Loading);

            var command = new CommandOfAddLearnPlanDownloadRecord
            {
                DeliveryParam = new AddPlanDesignRecordParams
                {
                    LearnPlanId = id,
                    LearnOrTeachType = type,
                    AccountId = UserConfigInfos.Instance().Id,
                }
            };

            //事件处理
            command.NotifyResult += AddLearnPlanDownloadRecord_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// 方案添加下载记录通知结果
        /// </summary>
        /// <param name="cmd"></param>
        private void AddLearnPlanDownloadRecord_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)//结果失败
            {
                // Any record failure sets the count to -1 and closes the window, even though the
                // file was downloaded.
                if (cmd.Disconnected)
                    Close();
                else
                {
                    _downloadCount = -1;
                    UpdateLayout(1, LoadState.Repeat);
                    ToastMessage(cmd.GetErrorMessage());
                    Close();
                }
            }
            else
            {
                //成功
                UpdateLayout(1, LoadState.Complete);

                // Requires cmd.Model to be a boxed int; the cast throws InvalidCastException
                // otherwise.
                _downloadCount = (int)cmd.Model;
                // With the "完成" label, a later OnCancel keeps this count.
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
            // The toast is owned by this window, unlike the toast raised after Close on a download
            // failure.
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, 2000);
        }

        /// <summary>
        /// 重试
        /// </summary>
        private void OnTryLoadCourseInfo()
        {
            // Resets step 0 to loading and re-posts the info command with the stored id and type.
            UpdateLayout(0, LoadState.Loading);
            PostNewGetPlanDesignDownloadInfoCommand(_id, _type);
        }

        /// <summary>
        /// 更新布局
        /// </summary>
        /// <param name="step"></param>
        /// <param name="state"></param>
        private void UpdateLayout(int step, LoadState state)
        {
            // Step 0 covers fetching the download info and step 1 covers adding the record; any
            // other step leaves the view unchanged.
            switch (step)
            {
                case 0:
                    ///第一步获取下载信息标题:正在获取下载信息
                    switch (state)
                    {
                        case LoadState.Loading:
                            SetCourseInfoWaitingVisible(true, true);
                            TitleTextBlock.Text = "正在获取下载信息...";
                            ProgressGird.Visibility = Visibility.Hidden;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                        case LoadState.Repeat:
                            SetCourseInfoWaitingVisible(true, false);
                            break;
                        case LoadState.Complete:
                            SetCourseInfoWaitingVisible(false);

                            TitleTextBlock.Text = "正在下载资源到本地...";
                            CourseInfoLoadWaiting.Visibility = Visibility.Hidden;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                    }

                    // Only step 0 pushes its state into CourseInfoLoadWaiting.
                    CourseInfoLoadWaiting.State = state;
                    break;
                case 1:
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

                            // Complete keeps the record title and shows the progress grid, which
                            // stays visible until the completion panel replaces DownloadGrid.
                            TitleTextBlock.Text = "正在添加下载记录...";
                            CourseInfoLoadWaiting.Visibility = Visibility.Hidden;
                            ProgressGird.Visibility = Visibility.Visible;
                            CancelButton.Visibility = Visibility.Visible;
                            break;
                    }

                    break;
                default:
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
                // because the return skips the Close below.
                if (FunConst.Islocked())
                {
                    Toaster.Toast("当前处于被管控状态，请使用其他方式打开");
                    return;
                }
                // The path is a plain concatenation of the download folder constant and the name
                // from the info result. The "/select," switch makes Explorer highlight that file.
                string path = @"/select," + (SitePathConst.ResourceDownloaderPath + _fileName);
                Process.Start("explorer.exe ", path);
            }
            catch (Exception ex)
            {
                // Launch failures are only logged, and the window still closes.
                LogHelper.WriteException(ex);
            }

            Close();
        }

    }
}
