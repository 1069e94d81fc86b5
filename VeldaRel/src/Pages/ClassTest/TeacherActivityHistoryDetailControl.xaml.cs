/*
 * Shows the details of one teacher activity in two panels: activity info and test totals. An
 * activity already in hand is loaded through Config(activity), which fills the shared view model
 * directly. Config(id) instead sends a command for download info and keeps the returned Guid. It
 * then starts a download task with this control as sponsor, and DownloadCompleted finds the cached
 * activity by that Guid. Clicking an answer item opens a question total control in the app view
 * container, which is removed when that control completes. The back button resets the model and
 * raises Complete.
 */
using System.Windows.Controls;
using System.Windows;
using VeldaRel.Business;
using VeldaRel.Common;
using VeldaRel.Business.ViewModel;
using VeldaRel.Business.Model;
using VeldaRel.Log;
using VeldaRel.Waiting;
using VeldaRel.Bridger;
using VeldaRel.Pages.Common;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    /// TeacherActivityHistoryDetailControl.xaml 的交互逻辑
    /// </summary>
    public partial class TeacherActivityHistoryDetailControl : UserControl, IDownloadTaskSponsor
    {
        // 活动id
        private int _id = 0;

        // 详细数据;
        private readonly ActivityDetailViewModel _activityDetailViewModel = new ActivityDetailViewModel();

        // 答题情况详细界面;
        private TeacherActivityQuestionAnswerTotalControl _activityQuestionTotalControl = null;

        public TeacherActivityHistoryDetailControl()
        {
            InitializeComponent();

            // The grid and the info control share one view model instance, so a single SetActivity
            // call updates both.
            this.WholeGrid.DataContext = _activityDetailViewModel;

            this.ActivityRecordInfoControl.DataContext = _activityDetailViewModel;
        }

        /// <summary>
        /// Returns 0 for every task; the task is not inspected.
        /// </summary>
        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        /// <summary>
        /// On failure only a toast is shown, so the activity panel stays in whatever state it had,
        /// usually Loading.
        /// </summary>
        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            if (!suc)
            {
                Toaster.Toast(this, "下载失败。" + "\r\n" + errorDescription);
                return;
            }

            // The Guid was stored in GetActivityDownload_NotifyResult before the download started.
            // If the cache has no entry for it, the layout is left unchanged.
            var activity = App.CacheActivityManager().Find(this._activityDetailViewModel.Guid);
            if (activity == null)
            {
                return;
            }

            // The layout is switched to success before the model is filled.
            ShowLayout(0, LoadState.Success); // 显示活动加载完成
            ShowLayout(1, LoadState.Success); // 显示测试统计加载完成

            this._activityDetailViewModel.SetActivity(activity);
        }

        /// <summary>
        /// A null activity is ignored. IsCloud is not set on this path, so it keeps whatever value
        /// Reset leaves.
        /// </summary>
        public void Config(DradarelActivity activity)
        {
            if (activity == null)
            {
                return;
            }

            this._activityDetailViewModel.Reset();
            ShowLayout(0, LoadState.Loading);// 显示活动加载中

            this._activityDetailViewModel.SetActivity(activity);

            // Step 0 collapses the detail grid and step 1 shows it again, so these two calls must
            // run in this order.
            ShowLayout(0, LoadState.Success);// 显示活动加载完成
            ShowLayout(1, LoadState.Success);// 显示测试统计加载完成
        }

        /// <summary>
        /// Ids of zero or below are ignored and the current display is kept. IsCloud is set here
        /// and later passed to the question total control.
        /// </summary>
        public void Config(int id)
        {

            if (id <= 0)
            {
                return;
            }

            this._id = id;
            this._activityDetailViewModel.Reset();

            this._activityDetailViewModel.IsCloud = true;

            ShowLayout(0, LoadState.Loading);// 显示活动加载中

            PostNewGetActivityDownloadCommand(id);
        }

        /// <summary>
        /// The id goes in UriParam, and the result comes back through
        /// GetActivityDownload_NotifyResult.
        /// </summary>
        private void PostNewGetActivityDownloadCommand(int id)
        {
            CommandOfGetActivityDownload cmd = new CommandOfGetActivityDownload()
            {
                UriParam = id,
            };
            cmd.NotifyResult += GetActivityDownload_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void GetActivityDownload_NotifyResult(Business.Command cmd)
        {
            try
            {

                if (cmd.LoadResult == LoadResult.Failed)
                {
                    // Only a first load switches the panel to its failed state; other handle types
                    // just show the toast.
                    if (cmd.HandleType == HandleType.FirstLoad)
                    {
                        ShowLayout(0, LoadState.Failed);
                    }
                    Toaster.Toast(this, cmd.GetErrorMessage());
                    return;
                }

                ActivityDownloadInfoModel model = (ActivityDownloadInfoModel)cmd.Model;
                // The Guid is stored so DownloadCompleted can look the activity up in the cache
                // after the file arrives.
                this._activityDetailViewModel.Guid = model.Guid;

                DradarelActivityDownloadTask task = App.DownloadTaskManager().CreateActivityTask(App.CacheActivityManager());
                // The file URL is the root ActivityFileUrl followed by the model's FileName, and
                // the version is cast to int.
                task.SetDownloadFile(model.Guid, (int)model.Version, PublicBusiness.RootUrlListModel.ActivityFileUrl + model.FileName);

                // Setting this control as Sponsor routes the progress and completion callbacks
                // back to it.
                DownloadRequest request = new DownloadRequest()
                {
                    Sponsor = this,
                    Task = task,
                };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed, so the layout stays in its loading state.
                LogHelper.WriteException(ex);
            }
        }


        private void IncreaseListBox_OnClickItem(ListBoxItem sender)
        {
            // The item's Index chooses which question the total control opens on.
            var data = (ActivityAnswerTotalInfos)sender.Content;
            if (data == null)
            {
                return;
            }

            var index = data.Index;

            ShowTeacherActivityQuestionAnswerTotalControl();

            // This call needs the view model's Activity to be set, because it reads
            // Activity.Guid().
            this._activityQuestionTotalControl.Config(this._activityDetailViewModel.Items, index, this._activityDetailViewModel.Activity.Guid(), this._activityDetailViewModel.IsCloud);
        }

        private void ShowTeacherActivityQuestionAnswerTotalControl()
        {
            // The control is created once and reused for later clicks, each of which calls Config
            // on the same instance.
            if (this._activityQuestionTotalControl == null)
            {
                this._activityQuestionTotalControl = new TeacherActivityQuestionAnswerTotalControl();
                this._activityQuestionTotalControl.Complete += _activityQuestionTotalControl_Complete;
                App.ViewContainer().Add(this._activityQuestionTotalControl);
            }
        }

        private void HideTeacherActivityQuestionAnswerTotalControl()
        {
            if (this._activityQuestionTotalControl != null)
            {
                // Unsubscribing and clearing the field means the next click creates a fresh
                // control.
                App.ViewContainer().Remove(this._activityQuestionTotalControl);
                this._activityQuestionTotalControl.Complete -= _activityQuestionTotalControl_Complete;
                this._activityQuestionTotalControl = null;
            }
        }

        private void _activityQuestionTotalControl_Complete()
        {
            HideTeacherActivityQuestionAnswerTotalControl();
        }

        #region 布局

        private void ShowDetailGrid(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowActivityInfoGrid(bool visible)
        {
            this.ActivityRecordInfoControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The loading flag reaches SetLayoutState only when it is given. Success calls omit it, so
        /// only the visibility changes.
        /// </summary>
        private void ShowActivityInfoLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
                this.ActivityInfoLoadWaiting.SetLayoutState(loading.Value);
            this.ActivityInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTestTotalGrid(bool visible)
        {
            this.TestTotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTestTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
                this.TestTotalLoadWaiting.SetLayoutState(loading.Value);
            this.TestTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 collapses the detail grid and step 1 shows it; any other step does nothing. For
        /// example, Config(id) calls ShowLayout(0, Loading), which hides the detail grid and the
        /// info panel and shows the waiting control with loading set to true.
        /// </summary>
        public void ShowLayout(int step, LoadState state)
        {
            if (step == 0) // 发布后活动信息
            {
                ShowDetailGrid(false);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowActivityInfoGrid(false);
                        ShowActivityInfoLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowActivityInfoGrid(false);
                        ShowActivityInfoLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowActivityInfoGrid(true);
                        ShowActivityInfoLoadWaiting(false);
                        break;
                }
            }
            else if (step == 1) // 发布后作答情况
            {
                ShowDetailGrid(true);
                switch (state)
                {
                    case LoadState.Loading:
                        ShowTestTotalGrid(false);
                        ShowTestTotalLoadWaiting(true, true);
                        break;
                    case LoadState.Failed:
                        ShowTestTotalGrid(false);
                        ShowTestTotalLoadWaiting(true, false);
                        break;
                    case LoadState.Success:
                        ShowTestTotalGrid(true);
                        ShowTestTotalLoadWaiting(false);
                        break;
                }
            }
        }

        #endregion


        #region 按钮点击事件

        private void OnTryLoadActivityInfo()
        {
        }

        private void OnTryLoadTestTotal()
        {

        }
        #endregion

        #region 公共事件

        public event CompleteEventHandle Complete;

        /// <summary>
        /// Nothing is raised if no handler is attached.
        /// </summary>
        protected virtual void OnComplete()
        {
            if (Complete != null)
            {
                Complete();
            }
        }
        #endregion

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // The model is reset before Complete is raised, so the owner receives a cleared
            // control.
            this._activityDetailViewModel.Reset();
            OnComplete();
        }
    }
}
