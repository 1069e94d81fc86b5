/*
 * Shows one student activity record in two areas: an info area and a test-total area. Config takes
 * a record id and posts a command for the activity's download info. The command's result stores
 * the activity Guid in the shared view model and hands a download task to the app's download
 * manager, with this control as the sponsor. When the download completes, the activity is read
 * back from the cache by that Guid and both areas are revealed. Clicking an answer item opens a
 * nested mark viewer, and going back resets the view model and raises Complete.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.PublicBusiness;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using VeldaRel.Pages.Common;

namespace VeldaRel.Pages.ClassTest
{
    /// <summary>
    ///     活动历史详细的view（单个）
    /// </summary>
    public partial class StudentActivityHistoryDetailControl : UserControl,IDownloadTaskSponsor
    {
        /// <summary>
        /// Bound to both WholeGrid and the info control in the constructor; its Guid is the link
        /// between the command result and the later download completion.
        /// </summary>
        private readonly StudentActivityDetailViewModel _activityDetailViewModel =new StudentActivityDetailViewModel();

        /// <summary>
        /// Kept so that the retry handler can post the same command again without a new Config
        /// call.
        /// </summary>
        private int _id;
        //学生观看编辑情况控件
        private StudentWatchActivityQuestionMarkControl _watchActivityQuestionMarkControl;
        #region Constructor

        public StudentActivityHistoryDetailControl()
        {
            InitializeComponent();
            WholeGrid.DataContext = _activityDetailViewModel;
            ActivityRecordInfoControl.DataContext = _activityDetailViewModel;
        }

        #endregion

        #region Implementation IDownloadTaskSponsor

        public int DownloadOverwrite(DradarelDownloadTask task)
        {
            return 0;
        }

        public void DownloadProgress(DradarelDownloadTask task, float progress)
        {
        }

        public void DownloadCompleted(DradarelDownloadTask task, bool suc, string errorDescription)
        {
            // On failure a toast is shown and the info area switches to its retry state.
            if (suc == false)
            {
                ShowLayout(0, LoadState.Failed);
                Toaster.Toast(this, "下载失败。" + "\r\n" + errorDescription, false);
            }
            else
            {
                // The Guid was set in GetActivityDownload_NotifyResult before the task started, so
                // this finds the activity just downloaded into the cache; if it is not found, the
                // layout is left as it was.
                var activity = App.CacheActivityManager().Find(_activityDetailViewModel.Guid);
                if (activity == null) return;

                ShowLayout(0, LoadState.Success);
                // Step 1, the test-total area, is switched only here, after a successful download.
                ShowLayout(1, LoadState.Success);

                _activityDetailViewModel.SetActivity(activity, App.UserConfigInfos().Id);
            }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Ids of zero or below are ignored, so Config(0) leaves the control as it was; otherwise
        /// it clears the old record, becomes visible and shows the info area as loading before
        /// posting the command.
        /// </summary>
        public void Config(int id)
        {
            if (id <= 0) return;

            _id = id;
            _activityDetailViewModel.Reset();
            Visibility =System.Windows.Visibility.Visible;
            ShowLayout(0, LoadState.Loading);

            PostNewGetActivityDownloadCommand(id);
        }

        #endregion

        #region Private Method

        /// <summary>
        /// The record id travels as UriParam, and the result arrives in
        /// GetActivityDownload_NotifyResult.
        /// </summary>
        private void PostNewGetActivityDownloadCommand(int id)
        {
            var getActivityDownloadCommand = new CommandOfGetActivityDownload
            {
                UriParam = id
            };
            getActivityDownloadCommand.NotifyResult += GetActivityDownload_NotifyResult;
            BusinessCommandManager.Start(getActivityDownloadCommand);
        }

        private void GetActivityDownload_NotifyResult(Command cmd)
        {
            try
            {
                // On failure only a FirstLoad command switches the info area to its failed (retry)
                // state; any other handle type only shows the error toast.
                if (cmd.LoadResult == LoadResult.Failed)
                {
                    if (cmd.HandleType == HandleType.FirstLoad)
                    {
                        ShowLayout(0, LoadState.Failed);
                    }

                    Toaster.Toast(this, cmd.GetErrorMessage(), false);
                    return;
                }

                // The Guid must be stored before the download starts because DownloadCompleted
                // reads it back from the view model; the file URL is ActivityFileUrl with FileName
                // appended.
                var downloadMode = (ActivityDownloadInfoModel)cmd.Model;
                _activityDetailViewModel.Guid = downloadMode.Guid;
                var task = App.DownloadTaskManager().CreateActivityTask(App.CacheActivityManager());
                task.SetDownloadFile(
                    downloadMode.Guid,
                    (int)downloadMode.Version,
                    RootUrlListModel.ActivityFileUrl + downloadMode.FileName);

                // Passing this control as Sponsor routes the download's progress and completion
                // calls to the IDownloadTaskSponsor methods above.
                var request = new DownloadRequest
                {
                    Sponsor = this,
                    Task = task
                };
                App.DownloadTaskManager().StartTask(request);
            }
            catch (System.Exception ex)
            {
                // Any exception here is logged and not rethrown, so the info area keeps whatever
                // state it showed.
                LogHelper.WriteException(ex);
            }
        }

        #endregion


        /// <summary>
        ///     当ListBoxItem Select发生后
        /// </summary>
        /// <param name="sender"></param>
        private void IncreaseListBox_OnClickItem(ListBoxItem sender)
        {
            // Items whose content is not an ActivityTestAnswerInfos are ignored.
            var picInfo = sender.Content as ActivityTestAnswerInfos;
            if (picInfo == null) return;
            ShowStudentWatchActivityQuestionMarkControl();
            // The viewer gets the whole activity plus the clicked item's BigQuestionNo.
            _watchActivityQuestionMarkControl.Config(_activityDetailViewModel.Activity, picInfo.BigQuestionNo);
            
        }
      
        #region Student Watch Question Mark Control

        /// <summary>
        /// The mark viewer is built once, hooked to Complete and placed in the
        /// WatchActivityQuestionMarkControl host; later calls only make the host visible again.
        /// </summary>
        private void ShowStudentWatchActivityQuestionMarkControl()
        {
            if (_watchActivityQuestionMarkControl == null)
            {
                _watchActivityQuestionMarkControl = new StudentWatchActivityQuestionMarkControl();
                _watchActivityQuestionMarkControl.Complete += _watchActivityQuestionMarkControl_Complete;
                WatchActivityQuestionMarkControl.Content = _watchActivityQuestionMarkControl;
            }
            WatchActivityQuestionMarkControl.Visibility = System.Windows.Visibility.Visible;
        }

        void _watchActivityQuestionMarkControl_Complete()
        {
            HideStudentWatchActivityQuestionMarkControl();
        }

        /// <summary>
        /// Clearing the host content and the field means the next Show builds a new viewer.
        /// </summary>
        private void HideStudentWatchActivityQuestionMarkControl()
        {
            if (_watchActivityQuestionMarkControl != null)
            {
                _watchActivityQuestionMarkControl.Complete += _watchActivityQuestionMarkControl_Complete;
                WatchActivityQuestionMarkControl.Content = null;
                _watchActivityQuestionMarkControl = null;
            }
            WatchActivityQuestionMarkControl.Visibility = Visibility.Collapsed;
        }
        #endregion


        #region Layout

        private void ShowActivityInfoGrid(bool visible)
        {
            ActivityRecordInfoControl.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A null loading argument leaves the waiting control's state as it is; true gives its
        /// loading look and false its failed look.
        /// </summary>
        private void ShowActivityInfoLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                ActivityInfoLoadWaiting.SetLayoutState((bool)loading);
            }
            ActivityInfoLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTestTotalGrid(bool visible)
        {
            TestTotalGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowTestTotalLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                TestTotalLoadWaiting.SetLayoutState((bool)loading);
            }
            TestTotalLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 is the info area and step 1 the test-total area; any other step does nothing.
        /// Each state shows either the grid or its waiting control, never both.
        /// </summary>
        public void ShowLayout(int step, LoadState state)
        {
            if (step == 0)
            {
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
            else if (step == 1)
            {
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
       
        #region Event
       
        /// <summary>
        /// Retries with the id saved by Config.
        /// </summary>
        private void OnTryLoadActivityInfo()
        {
            ShowLayout(0, LoadState.Loading);

            PostNewGetActivityDownloadCommand(_id);
        }

        /// <summary>
        /// The view model is cleared before Complete is raised; the listing control handles
        /// Complete by removing this control from the view container.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _activityDetailViewModel.Reset();
            OnComplete();
        }
     
        #endregion

        #region Event
        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            Complete?.Invoke();
        }

        #endregion
    }
}
