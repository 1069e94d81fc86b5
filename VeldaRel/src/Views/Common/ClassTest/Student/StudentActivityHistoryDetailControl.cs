/*
 * Loads and shows the details of one past student activity. Config(id) clears the view model,
 * shows the loading state and sends a command for the activity's download info. The command's
 * result starts a background download of the activity file. The download-completed handler finds
 * the cached activity by Guid, shows the info and total panels and loads the activity into the
 * view model. If either stage fails, the info area goes to the Repeat state and an error toast is
 * shown; OnTryLoadActivityInfo resends the command with the stored id. Clicking an answer item
 * opens a mark-viewing control that is created on demand and discarded when it raises Complete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger.Activity;
using VeldaRel.Bridger.Download;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Component.Waiting;
using VeldaRel.Common.Other;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Activity;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Common.Config;

namespace VeldaRel.Views.Common.ClassTest.Student
{
    /*
     * 业务流程：
     * 1.自动下载作业文件，并读取对应的内部数据
     * 2.可重试
     */
    public partial class StudentActivityHistoryDetailControl
    {
        /// <summary>
        /// Id from the last accepted Config call, which the retry handler reuses.
        /// </summary>
        private int _id;
        /// <summary>
        /// Created on first use and set back to null when hidden, so each reopening after a close
        /// builds a fresh instance.
        /// </summary>
        private StudentWatchActivityQuestionMarkControl _watchActivityQuestionMarkControl;  //作业批阅视图
        private readonly StudentActivityDetailViewModel _activityDetailViewModel = new StudentActivityDetailViewModel();

        public StudentActivityHistoryDetailControl()
        {
            InitializeComponent();
            WholeGrid.DataContext = _activityDetailViewModel;   //后退按钮要用到该数据层
            // Both bindings share one view model instance, so SetActivity fills the back-button
            // area and the record info control together.
            ActivityRecordInfoControl.DataContext = _activityDetailViewModel;
        }

        /// <summary>
        /// 作业文件下载完成后读取作业数据
        /// </summary>
        private void _dradarelDownloader_DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            // A failed download puts only the info area into Repeat; the total layout keeps its
            // current state.
            if (!suc)
            {
                ShowActivityInfoLayout(LoadState.Repeat);
                Toaster.Toast(this, "下载失败。\r\n" + errorDescription, false, 0, 0,
                PlacementMode.Center, 2000);
            }
            else
            {
                //组织文件下动啊完成
                DradarelActivity activity = App.CacheActivityManager().Find(_activityDetailViewModel.Guid);
                // If the cache has no activity for the Guid stored from the command result,
                // nothing changes and the info area stays in Loading.
                if (activity == null) return;

                // Both panels are made visible before SetActivity fills in their data.
                ShowActivityInfoLayout(LoadState.Complete);
                ShowTotalLayout(LoadState.Complete);

                //读取课件文件内的数据
                _activityDetailViewModel.SetActivity(activity, UserConfigInfos.Instance().Id);   
            }
        }

        /// <summary>
        /// 获取Activity详情
        /// </summary>
        public void Config(int id)
        {
            // Ids of zero or less are ignored, which leaves _id and the current display unchanged.
            if (id <= 0) return;
            _id = id;
            // Clears the previous activity's data before the new request starts.
            _activityDetailViewModel.Reset();
            Visibility = Visibility.Visible;
            ShowActivityInfoLayout(LoadState.Loading);
            PostNewGetActivityDownloadCommand(id); //加载数据
        }

        /// <summary>
        /// 发送请求下载作业详情命令
        /// </summary>
        private void PostNewGetActivityDownloadCommand(int id)
        {
            var command = new CommandOfGetActivityDownload()
            {
                UriParam = id
            };
            // Each call builds a new command and subscribes to it; the result arrives in
            // GetActivityDownload_NotifyResult.
            command.NotifyResult += GetActivityDownload_NotifyResult;
            BusinessCommandManager.Start(command);	//发送命令
        }

        /// <summary>
        /// 获取作业详情下载地址结果
        /// </summary>
        private void GetActivityDownload_NotifyResult(Command cmd)
        {
            try
            {
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // Only a FirstLoad failure switches the info area to Repeat; failures of other
                    // handle types only show the toast.
                    if (cmd.HandleType == HandleType.FirstLoad)
                    {
                        ShowActivityInfoLayout(LoadState.Repeat);
                    }

                    Toaster.Toast(this, cmd.GetErrorMessage(), false, 0, 0,
                    PlacementMode.Center, 2000);
                    return;

                }

                // 接受请求的下载地址，开始后台下载FC课件文件
                var r = (ActivityDownloadInfoModel)cmd.Model;
                // The Guid must be stored before the download starts, because the completion
                // handler looks the activity up in the cache by this Guid.
                _activityDetailViewModel.Guid = r.Guid;  //获取作业Guid

                /**************开始单独下载FC文件， 并绑定下载完成事件，以在下载完成触发之后逻辑**************/
                FcActivityDownloadTask task = new FcActivityDownloadTask(r.Guid, (int)r.Version, PublicBusiness.RootUrlListModel.ActivityFileUrl + r.FileName, App.CacheActivityManager(), DradarelDownloader.Instance());
                task.DownloadCompleted += _dradarelDownloader_DownloadCompleted; 
                task.Start();
            }
            catch (Exception e)
            {
                // Any exception here, including a failed cast of cmd.Model, is only logged, and
                // the layout keeps whatever state it already had.
                LogHelper.WriteException(e);
            }
        }

        /*作业识别界面，作业批阅情况*/
        /// <summary>
        /// 查看作业批阅标记
        /// </summary>
        private void IncreaseListBox_OnClickItem(ListBoxItem sender)
        {
            ActivityTestAnswerInfos info = sender.Content as ActivityTestAnswerInfos;
            // Items whose content is not an ActivityTestAnswerInfos are ignored.
            if (info == null) return;

            ShowStudentWatchActivityQuestionMarkControl();  //显示作业批阅界面，并传输数据
            // The mark view gets the whole loaded activity plus the clicked item's big-question
            // number.
            _watchActivityQuestionMarkControl.Config(_activityDetailViewModel.Activity, info.BigQuestionNo);
        }
        private void ShowStudentWatchActivityQuestionMarkControl()
        {
            if (_watchActivityQuestionMarkControl == null)
            {
                _watchActivityQuestionMarkControl = new StudentWatchActivityQuestionMarkControl();
                _watchActivityQuestionMarkControl.Complete += _watchActivityQuestionMarkControl_Complete;
                WatchActivityQuestionMarkControl.Content = _watchActivityQuestionMarkControl;
            }
            WatchActivityQuestionMarkControl.Visibility = Visibility.Visible;
        }
        void _watchActivityQuestionMarkControl_Complete()
        {
            HideStudentWatchActivityQuestionMarkControl();
        }

        private void HideStudentWatchActivityQuestionMarkControl()
        {
            if (_watchActivityQuestionMarkControl != null)
            {
                // Unsubscribing before the instance is dropped means the discarded control keeps
                // no handler pointing back at this one.
                _watchActivityQuestionMarkControl.Complete -= _watchActivityQuestionMarkControl_Complete;
                WatchActivityQuestionMarkControl.Content = null;
                _watchActivityQuestionMarkControl = null;
            }
            WatchActivityQuestionMarkControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 显示作业详情
        /// </summary>
        private void ShowActivityInfoGrid(bool visible)
        {
            ActivityRecordInfoControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 显示作业总分统计
        /// </summary>
        private void ShowTestTotalGrid(bool visible)
        {
            TestTotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 显示作业信息布局
        /// </summary>
        public void ShowActivityInfoLayout(LoadState state)
        {
            // Loading and Repeat both hide the info grid and only Complete shows it; any other
            // state leaves the grid as it is but still goes to the waiting indicator.
            switch (state)
            {
                case LoadState.Loading:
                    ShowActivityInfoGrid(false);
                    break;
                case LoadState.Repeat:
                    ShowActivityInfoGrid(false);
                    break;
                case LoadState.Complete:
                    ShowActivityInfoGrid(true);
                    break;
            }
            ActivityInfoLoadWaiting.State = state;
        }

        /// <summary>
        /// 显示作业总分统计
        /// </summary>
        public void ShowTotalLayout(LoadState state)
        {
            // Follows the same mapping as ShowActivityInfoLayout, applied to the total-score grid
            // and its waiting indicator.
            switch (state)
            {
                case LoadState.Loading:
                    ShowTestTotalGrid(false);
                    break;
                case LoadState.Repeat:
                    ShowTestTotalGrid(false);
                    break;
                case LoadState.Complete:
                    ShowTestTotalGrid(true);
                    break;
            }
            TestTotalLoadWaiting.State = state;
        }

        private void OnTryLoadActivityInfo()
        {
            // A retry resets only the info area to Loading; the total layout is not touched until
            // the download completes.
            ShowActivityInfoLayout(LoadState.Loading);
            PostNewGetActivityDownloadCommand(_id);
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // The view model is cleared before Complete is raised, so the next Config starts from
            // empty data.
            _activityDetailViewModel.Reset();
            OnComplete();
        }

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            // Copying the event to a local means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handle = Complete;
            if (handle != null) handle();
        }

    }
}
