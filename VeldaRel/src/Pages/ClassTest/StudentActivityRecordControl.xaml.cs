/*
 * Lists a class's activities page by page in an incremental viewer and opens the detail control
 * for a clicked item. Config stores the class id and runs a first load. The viewer's Refresh and
 * Increase requests become a reload of page 1 or a request for the next page. All three kinds of
 * load post the same list command and share one result handler, which branches on HandleType. The
 * detail control is created on demand, added to the app's view container and removed again when it
 * raises Complete.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.IncrementalViewer;
using VeldaRel.Pages.Common;
using VeldaRel.Util.Paged;

namespace VeldaRel.Pages.ClassTest
{
    public partial class StudentActivityRecordControl : UserControl
    {
        /// <summary>
        /// Sent with every list request; set by Config.
        /// </summary>
        private int _classId;
        #region ViewModel
        private readonly ActivityListViewModel _cloudActivityListViewModel =new ActivityListViewModel();
        #endregion
        /// <summary>
        /// Null while no detail view is open.
        /// </summary>
        private StudentActivityHistoryDetailControl _activityHistoryDetailControl;
        #region Constructor

        public StudentActivityRecordControl()
        {
            InitializeComponent();
            ActivityListIncrementalViewer.DataContext = _cloudActivityListViewModel;
        }

        #endregion

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the routed request handled stops it bubbling further, so ancestor scroll
            // containers do not scroll to bring the child into view.
            e.Handled = true;
        }

        public void Config(int classId)
        {
            _classId = classId;
            FirstLoadCloudActivityList();
        }

        #region privew method


        /// <summary>
        /// Refresh reloads from page 1 and Increase asks for the next page; other actions are
        /// ignored.
        /// </summary>
        private void ActivityListIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshLoadCloudActivityList();
                    break;
                case LoadAction.Increase:
                    IncreaseLoadCloudActivityList();
                    break;
            }
        }

        #endregion

      

        #region Activity

        private void ActivityListIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            var activityItem =(ActivityItemViewModel)sender.Content;
            if (activityItem == null) return;
            // An open detail control is reused and simply reconfigured with the new item's Id.
            ShowStudentActivityHistoryDetailControl();
            _activityHistoryDetailControl.Config(activityItem.Id);
        }

        private void ShowStudentActivityHistoryDetailControl()
        {
            if (_activityHistoryDetailControl == null)
            {
                // Created once, subscribed to Complete and added to the app's view container,
                // where it stays until Complete fires.
                _activityHistoryDetailControl = new StudentActivityHistoryDetailControl();
                _activityHistoryDetailControl.Complete += _activityHistoryDetailControl_Complete;
                App.ViewContainer().Add(_activityHistoryDetailControl);
            }
        }

        private void HideStudentActivityHistoryDetailControl()
        {
            if (_activityHistoryDetailControl != null)
            {
                // Removing the control and unsubscribing means the next click builds a new one.
                App.ViewContainer().Remove(_activityHistoryDetailControl);
                _activityHistoryDetailControl.Complete -= _activityHistoryDetailControl_Complete;
                _activityHistoryDetailControl = null;
            }
        }

        void _activityHistoryDetailControl_Complete()
        {
            HideStudentActivityHistoryDetailControl();
        }

        #endregion

     
        #region Layout


        private void ShowActivityListLayout(bool visible)
        {
            ActivityListIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowActivityListWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
                ActivityListWaiting.SetLayoutState((bool)loading);
            ActivityListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowActivityListLayout(false);
                    ShowActivityListWaiting(true,true);
                    break;
                case LoadState.Failed:
                    ShowActivityListLayout(false);
                    ShowActivityListWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowActivityListLayout(true);
                    ShowActivityListWaiting(false);
                    break;
            }
        }

        #endregion

        #region Private Method


        /// <summary>
        /// Only the first load shows the waiting layout and resets the viewer before requesting
        /// page 1.
        /// </summary>
        private void FirstLoadCloudActivityList()
        {
            ShowLayout(LoadState.Loading);

            ActivityListIncrementalViewer.Reset();
            PostNewGetCloudActivityListCommand(
                HandleType.FirstLoad,
                1,
                _cloudActivityListViewModel.OnePageSize);
        }

        private void RefreshLoadCloudActivityList()
        {
            PostNewGetCloudActivityListCommand(
                HandleType.Refresh,
                1,
                _cloudActivityListViewModel.OnePageSize);
        }

        /// <summary>
        /// The page number is one past the view model's PageIndex, so with PageIndex 2 this
        /// requests page 3.
        /// </summary>
        private void IncreaseLoadCloudActivityList()
        {
            PostNewGetCloudActivityListCommand(
                HandleType.IncreaseLoad,
                _cloudActivityListViewModel.PageIndex + 1,
                _cloudActivityListViewModel.OnePageSize);
        }

        /// <summary>
        /// Every load sends page index, page size and class id, and its result goes to
        /// CloudActivityList_NotifyResult.
        /// </summary>
        private void PostNewGetCloudActivityListCommand(
            HandleType type,
            int pageIndex,
            int pageSize)
        {
            var getCloudActivityListCommand = new CommandOfLoadActivityList
            {
                HandleType = type,
                DeliveryParam = new GetActivityListParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    ClassId = _classId
                }
            };
            getCloudActivityListCommand.NotifyResult += CloudActivityList_NotifyResult;
            BusinessCommandManager.Start(getCloudActivityListCommand);
        }

        private void CloudActivityList_NotifyResult(Command cmd)
        {
            // The viewer is notified before the failure check, so it receives failed results as
            // well as successful ones.
            ActivityListIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the failed waiting state, from which
                // OnTryLoadActivityList retries; a failed refresh or page load keeps the current
                // list and only shows the toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLayout(LoadState.Failed);
                }

                Toaster.Toast(this, cmd.GetErrorMessage(), false);

                return;
            }

            var data = ((PagedList<ActivityListItemModel>)cmd.Model).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    // A first load shows the list and clears old items; null or empty data gives a
                    // toast and leaves the list empty.
                    ShowLayout(LoadState.Success);
                    _cloudActivityListViewModel.Reset();
                    if (data == null || data.Count == 0)
                    {

                        Toaster.Toast(this, "暂无活动列表.", false);
                        return;
                    }
                    _cloudActivityListViewModel.Add(data);
                    break;
                case HandleType.Refresh:

                    // Refresh replaces the list with page 1, while IncreaseLoad appends the new
                    // page.
                    _cloudActivityListViewModel.Reset();
                    _cloudActivityListViewModel.Add(data);
                    break;
                case HandleType.IncreaseLoad:
                    _cloudActivityListViewModel.Add(data);
                    break;
            }
        }

        #endregion

        #region Event Handle

        private void OnTryLoadActivityList()
        {
            // A retry repeats the whole first load, including the viewer reset.
            FirstLoadCloudActivityList();
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            // The list is cleared before Complete is raised to whoever hosts this control.
            _cloudActivityListViewModel.Reset();
            OnComplete();
        }

        #endregion
        #region Event

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            CompleteEventHandle handle = Complete;
            if (handle != null) handle();
        }

        #endregion
    }
}
