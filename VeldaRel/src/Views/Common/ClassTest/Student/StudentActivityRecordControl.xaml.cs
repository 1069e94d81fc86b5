/*
 * Shows a student's paged list of cloud activity records for one class and opens a detail view for
 * a clicked record. Config stores the class id and starts the first load. That first load, and the
 * incremental viewer's refresh and load-more requests, each post a CommandOfLoadActivityList. Its
 * result comes back to CloudActivityList_NotifyResult, which resets or appends the shared list
 * view model according to the handle type. The detail control is created on demand through
 * ViewManager and removed when it raises Complete.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.ViewModel.Activity;
using VeldaRel.Views.Common.Notice;
using VeldaRel.Views.Container;

namespace VeldaRel.Views.Common.ClassTest.Student
{
    /// <summary>
    /// 学生端活动记录
    /// </summary>
    public partial class StudentActivityRecordControl : UserControl
    {
        /// <summary>
        /// Bound as the viewer's DataContext in the constructor; every load result is written here,
        /// and its PageIndex and OnePageSize drive the next request.
        /// </summary>
        private readonly ActivityListViewModel _cloudActivityListViewModel = new ActivityListViewModel();

        private int _classId;
        /// <summary>
        /// Null while no detail view is open; set on the first item click and cleared again when
        /// the detail view completes.
        /// </summary>
        private StudentActivityHistoryDetailControl _activityHistoryDetailControl;

        public StudentActivityRecordControl()
        {
            InitializeComponent();
            ActivityListIncrementalViewer.DataContext = _cloudActivityListViewModel;
        }

        private void ContentGrid_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the bubbling bring-into-view request handled here keeps enclosing scroll
            // viewers from scrolling to the child that asked.
            e.Handled = true;
        }

        /// <summary>
        /// Must be called before any load, since every request sends the stored class id; calling
        /// it again starts over from page 1.
        /// </summary>
        public void Config(int classId)
        {
            _classId = classId;
            FirstLoadCloudActivityList();
        }

        #region ActivityListIncrementalViewer
        /// <summary>
        /// ActivityListIncrementalViewer 加载处理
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

        private void ActivityListIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            var itemModel = (ActivityItemViewModel)sender.Content;
            // A click on an item with no content is ignored.
            if (itemModel == null) return;
            // The detail control is reused while it is open, so repeated clicks reconfigure the
            // same instance with the new activity id.
            ShowStudentActivityHistoryDetailControl();
            _activityHistoryDetailControl.Config(itemModel.Id);
        }
        #endregion


        #region StudentActivityHistoryDetailControl

        private void ShowStudentActivityHistoryDetailControl()
        {
            if (_activityHistoryDetailControl == null)
            {
                _activityHistoryDetailControl = ViewManager.Instance().Add<StudentActivityHistoryDetailControl>();
                _activityHistoryDetailControl.Complete += _activityHistoryDetailControl_Complete;
            }
        }

        private void HideStudentActivityHistoryDetailControl()
        {
            if (_activityHistoryDetailControl != null)
            {
                // Removing the view and unsubscribing before dropping the reference lets the next
                // click create and hook a fresh instance.
                ViewManager.Instance().Remove(_activityHistoryDetailControl);
                _activityHistoryDetailControl.Complete -= _activityHistoryDetailControl_Complete;
                _activityHistoryDetailControl = null;
            }
        }

        private void _activityHistoryDetailControl_Complete()
        {
            HideStudentActivityHistoryDetailControl();
        }

        #endregion

        private void ShowActivityListLayout(bool visible)
        {
            ActivityListIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowActivityListWaiting(bool visible, bool? loading = null)
        {
        }

        private void ShowLayout(LoadState state)
        {
            // Loading and Repeat both hide the list and Complete shows it; the waiting indicator
            // receives the state in every case.
            switch (state)
            {
                case LoadState.Loading:
                    ShowActivityListLayout(false);
                    break;
                case LoadState.Repeat:
                    ShowActivityListLayout(false);
                    break;
                case LoadState.Complete:
                    ShowActivityListLayout(true);
                    ShowActivityListWaiting(false);
                    break;
            }
            ActivityListWaiting.State = state;
        }

        #region 操作

        /// <summary>
        /// 首次加载云端活动记录列表
        /// </summary>
        private void FirstLoadCloudActivityList()
        {
            ShowLayout(LoadState.Loading);
            // Clears the viewer before requesting page 1, so the first-load result starts from an
            // empty list.
            ActivityListIncrementalViewer.Reset();
            PostNewGetCloudActivityListCommand(HandleType.FirstLoad, 1, _cloudActivityListViewModel.OnePageSize);
        }

        /// <summary>
        /// 刷新加载云端活动记录列表
        /// </summary>
        private void RefreshLoadCloudActivityList()
        {
            PostNewGetCloudActivityListCommand(HandleType.Refresh, 1, _cloudActivityListViewModel.OnePageSize);
        }

        /// <summary>
        /// 增量加载云端活动记录列表
        /// </summary>
        private void IncreaseLoadCloudActivityList()
        {
            // Asks for the page after the last one held; for example, PageIndex 2 with OnePageSize
            // 20 requests page 3 of 20 items.
            PostNewGetCloudActivityListCommand(HandleType.IncreaseLoad, _cloudActivityListViewModel.PageIndex + 1, _cloudActivityListViewModel.OnePageSize);
        }

        private void PostNewGetCloudActivityListCommand(HandleType type, int pageIndex, int pageSize)
        {
            var cmd = new CommandOfLoadActivityList();
            cmd.HandleType = type;
            cmd.DeliveryParam = new GetActivityListParams() { ClassId = _classId, PageIndex = pageIndex, PageSize = pageSize };
            // Each call makes a new command, so each result arrives here with its own HandleType
            // telling how to apply it.
            cmd.NotifyResult += CloudActivityList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        #endregion

        private void CloudActivityList_NotifyResult(Command cmd)
        {
            // The viewer is told the outcome first, on success or failure, so it can end its
            // refresh or load-more state.
            ActivityListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the Repeat layout; a failed refresh or
                // load-more keeps the current list and only shows the error.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLayout(LoadState.Repeat);
                }
                Toaster.Toast(this, cmd.GetErrorMessage());
                return;
            }
            var model = (PagedList<ActivityListItemModel>)cmd.Model;
            var items = model.Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLayout(LoadState.Complete);
                    _cloudActivityListViewModel.Reset();
                    // On first load an empty page leaves the list cleared and shows a notice
                    // instead of adding items.
                    if (items == null || items.Count == 0)
                    {
                        Toaster.Toast(this, "暂无活动列表.");
                        return;
                    }
                    _cloudActivityListViewModel.Add(items);
                    break;
                case HandleType.Refresh:
                    // A refresh replaces the list with page 1, while IncreaseLoad appends the next
                    // page to what is already shown.
                    _cloudActivityListViewModel.Reset();
                    _cloudActivityListViewModel.Add(items);
                    break;
                case HandleType.IncreaseLoad:
                    _cloudActivityListViewModel.Add(items);
                    break;
            }
        }

        private void OnTryLoadActivityList()
        {
            // Reruns the whole first load, including the Loading layout and viewer reset, for
            // example after a failed first load left the Repeat state.
            FirstLoadCloudActivityList();
        }

        #region 返回等

        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            CompleteEventHandle handle = Complete;
            if (handle != null) handle();
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            // The list is cleared before Complete is raised, so a later Config starts from an
            // empty model.
            _cloudActivityListViewModel.Reset();
            OnComplete();
        }

        #endregion
    }
}
