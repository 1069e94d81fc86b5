/*
 * Lists a class's test activity records from two sources and manages them. The local list comes
 * from LocalActivityListViewModel, which loads one page at a time synchronously through the
 * activity manager. The cloud list comes from asynchronous business commands, whose results come
 * back in CloudActivityList_NotifyResult. _sourceType decides which view model is the grid's
 * DataContext and which loader handles the incremental viewer's refresh and load-more requests.
 * Config must run first, since it stores the class id and the manager. The edit bar switches the
 * list to multi-select for deletion. Clicking an item outside edit mode opens a detail control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Pages.Common;
using VeldaRel.Util.Paged;

namespace VeldaRel.Pages.ClassTest
{
    public partial class TeacherTestActivityRecordControl
    {
        /// <summary>
        /// Current source. Config and the two radio handlers set it, and every load, delete and
        /// retry branches on it.
        /// </summary>
        private TestActivitySourceType _sourceType;

        /// <summary>
        /// Class id sent with cloud list queries and with uploads.
        /// </summary>
        private int _classId;

        /// <summary>
        /// Both view models live as long as the control. Switching source only swaps DataContext,
        /// so each list keeps its items until it is reset.
        /// </summary>
        private readonly ActivityListViewModel _cloudActivityListViewModel = new ActivityListViewModel();
        private readonly LocalActivityListViewModel _localActivityListViewModel = new LocalActivityListViewModel();

        private DradarelActivityManager _activityManager;

        /// <summary>
        /// Created the first time an item is clicked. Discarded when the detail control completes,
        /// so the next click builds a fresh one.
        /// </summary>
        private TeacherActivityHistoryDetailControl _activityHistoryDetailControl;


        public TeacherTestActivityRecordControl()
        {
            InitializeComponent();
        }

        private void OnGoback(object sender, RoutedEventArgs e)
        {
            // Clearing both lists means the next time the control is shown it starts empty, not
            // with stale items.
            _cloudActivityListViewModel?.Reset();
            _localActivityListViewModel?.Reset();

            OnComplete();
        }


        private void OnSelectLocalActivity(object sender, RoutedEventArgs e)
        {
            // Selecting the source that is already shown does nothing, so it is not reloaded
            // again.
            if (_sourceType == TestActivitySourceType.Local)
                return;
            _sourceType = TestActivitySourceType.Local;
            WholeGrid.DataContext = _localActivityListViewModel;

            // The edit bar and viewer are reset before the first page loads, so edit mode and
            // paging state from the other source do not carry over.
            ActivityNewEditBar.Reset();
            ActivityListIncrementalViewer.Reset();
            FirstLoadLocalActivityList();
        }

        private void OnSelectCloudActivity(object sender, RoutedEventArgs e)
        {
            if (_sourceType == TestActivitySourceType.Cloud)
                return;
            _sourceType = TestActivitySourceType.Cloud;
            WholeGrid.DataContext = _cloudActivityListViewModel;

            ActivityNewEditBar.Reset();
            ActivityListIncrementalViewer.Reset();
            FirstLoadCloudActivityList();
        }

        private void OnUploadActivity(object sender, RoutedEventArgs e)
        {
            // While items are being selected for deletion, the upload buttons are ignored.
            if (ActivityNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                //编辑状态下不响应。
                return;
            }
            var btn = sender as Button;
            // Each row's upload button carries its item view model in Tag. Any other sender or Tag
            // is ignored.
            var activityInfo = btn?.Tag as ActivityItemViewModel;
            if (activityInfo == null)
            {
                return;
            }
            //上传本地活动
            UploadActivityWindow.Upload(activityInfo.Activity, _classId);
        }


        private void OnDownloadActivity(object sender, RoutedEventArgs e)
        {
            /*由于班级活动云空间和活动记录优盘有关联，所以这里无法实现*/
        }

        /// <summary>
        /// Must be called before the control is used. It stores the class id and manager, and
        /// selects and loads the local list.
        /// </summary>
        public void Config(int classId, DradarelActivityManager manager)
        {
            _classId = classId;
            _activityManager = manager;

            _localActivityListViewModel.SetActivityManager(manager);

            //默认是显示本地活动记录的。
            _sourceType = TestActivitySourceType.Local;
            LocalActivityRadioButton.IsChecked = true;
            WholeGrid.DataContext = _localActivityListViewModel;
            FirstLoadLocalActivityList();
        }

        private void ActivityNewEditBar_OnEdit()
        {
            // Entering edit mode switches to multi-select and clears the current selection, so
            // nothing chosen earlier is deleted by accident.
            ChangeActivityListBoxSelectionMode(true);
            //仅在Eidt的时候清除已经选择的项目。
            ClearActivityListSelected();
        }

        private void ActivityNewEditBar_OnFinish()
        {
            ChangeActivityListBoxSelectionMode(false);
        }

        /// <summary>
        /// Deletes the selected items only after the user confirms. Cloud deletion is asynchronous:
        /// the list is reloaded in DeleteCloudActivity_NotifyResult. Local deletion happens at
        /// once: items are removed, the selection is cleared, the first page is reloaded and the
        /// list goes back to single-select.
        /// </summary>
        private void ActivityNewEditBar_OnDelete()
        {
            if (
                MessageBox.Show(Application.Current.MainWindow, "所有选中的活动都会被删除。\n确定要删除吗？", "提示",
                    MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                return;

            IList selectedList = ActivityListIncrementalViewer.IncreaseListBox.SelectedItems;
            // The user may confirm with nothing selected; in that case nothing is sent or removed.
            if (selectedList == null || selectedList.Count == 0)
                return;

            var list = selectedList.Cast<ActivityItemViewModel>().ToList();
            if (_sourceType == TestActivitySourceType.Cloud)
            {
                // Only the ids of the selected items are sent to the cloud.
                var idList = list.Select(t => t.Id).ToList();
                ShowLoadStateLayout(1, LoadState.Loading);
                PostNewDeleteCloudActivityCommand(idList);
            }
            else if (_sourceType == TestActivitySourceType.Local)
            {
                _localActivityListViewModel.Remove(list);
                ClearActivityListSelected();
                FirstLoadLocalActivityList();
                ChangeActivityListBoxSelectionMode(false);
            }
        }

        private void ActivityNewEditBar_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            if (state == NewEditBar.ToolbarState.Editing)
            {
                // While editing, pull-to-refresh and load-more are turned off, so the list cannot
                // change under the selection.
                ActivityListIncrementalViewer.CanRefresh = false;
                ActivityListIncrementalViewer.CanIncrease = false;
                ActivityListIncrementalViewer.IncreaseListBox.SelectionMode = SelectionMode.Multiple;
            }
            else
            {
                ActivityListIncrementalViewer.CanRefresh = true;
                ActivityListIncrementalViewer.CanIncrease = true;
                ActivityListIncrementalViewer.IncreaseListBox.SelectionMode = SelectionMode.Single;
            }
        }

        /// <summary>
        /// Sends the viewer's refresh or load-more request to the local or cloud loader, based on
        /// the current source.
        /// </summary>
        private void ActivityListIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    if (_sourceType == TestActivitySourceType.Local)
                    {
                        RefreshLoadLocalActivityList();
                    }
                    else if (_sourceType == TestActivitySourceType.Cloud)
                    {
                        RefreshLoadCloudActivityList();
                    }
                    break;

                case LoadAction.Increase:
                    if (_sourceType == TestActivitySourceType.Local)
                    {
                        IncreaseLoadLocalActivityList();
                    }
                    else if (_sourceType == TestActivitySourceType.Cloud)
                    {
                        IncreaseLoadCloudActivityList();
                    }
                    break;
            }
        }

        /// <summary>
        /// Get returns a nullable count. Null means failure, 0 means no items, and fewer than
        /// OnePageSize means the last page. For example, with OnePageSize 20, a count of 7 gives
        /// AllLoaded and a count of 20 gives Successed, so the viewer may ask for more. Unlike
        /// refresh and load-more, an empty first load notifies Failed.
        /// </summary>
        private void FirstLoadLocalActivityList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            ActivityListIncrementalViewer.Reset();

            // Reset comes before Get so the first page starts at offset 0.
            _localActivityListViewModel.Reset();
            var count = _localActivityListViewModel.Get(0, _localActivityListViewModel.OnePageSize);
            if (!count.HasValue)
            {
                ShowLoadStateLayout(0, LoadState.Failed);
                ToastMessage("本地活动加载失败,参数错误。");
                return;
            }
            ShowLoadStateLayout(0, LoadState.Success);

            if (count == 0)
            {
                //提示视图没有活动记录。
                ToastMessage("暂无活动列表。");
                ActivityListIncrementalViewer.Notify(LoadResult.Failed);
            }
            else if (count < _localActivityListViewModel.OnePageSize)
            {
                ActivityListIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
                ActivityListIncrementalViewer.Notify(LoadResult.Successed);
        }

        /// <summary>
        /// Reloads from offset 0 without the waiting layout. Only the viewer is told the outcome.
        /// </summary>
        private void RefreshLoadLocalActivityList()
        {
            _localActivityListViewModel.Reset();
            var count = _localActivityListViewModel.Get(0, _localActivityListViewModel.OnePageSize);
            if (!count.HasValue)
            {
                ActivityListIncrementalViewer.Notify(LoadResult.Failed);
                return;
            }

            if (count == 0 || count < _localActivityListViewModel.OnePageSize)
            {
                //活动视图=0，或 个数<onePage都是加载全部的状态。
                ActivityListIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
                ActivityListIncrementalViewer.Notify(LoadResult.Successed);
        }

        private void IncreaseLoadLocalActivityList()
        {
            // The view model's current Index is the start offset, so this page follows the items
            // already loaded.
            var count = _localActivityListViewModel.Get(_localActivityListViewModel.Index,
                _localActivityListViewModel.OnePageSize);
            if (!count.HasValue)
            {
                ActivityListIncrementalViewer.Notify(LoadResult.Failed);
                return;
            }

            if (count == 0 || count < _localActivityListViewModel.OnePageSize)
            {
                //活动视图=0，或 个数<onePage都是加载全部的状态。
                ActivityListIncrementalViewer.Notify(LoadResult.AllLoaded);
            }
            else
                ActivityListIncrementalViewer.Notify(LoadResult.Successed);
        }

        /// <summary>
        /// Shows the waiting layout and asks for the first cloud page. The result arrives later in
        /// CloudActivityList_NotifyResult. Cloud pages count from 1.
        /// </summary>
        private void FirstLoadCloudActivityList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            ActivityListIncrementalViewer.Reset();
            PostNewGetCloudActivityListCommand(HandleType.FirstLoad, 1, _cloudActivityListViewModel.OnePageSize);
        }

        private void RefreshLoadCloudActivityList()
        {
            PostNewGetCloudActivityListCommand(HandleType.Refresh, 1, _cloudActivityListViewModel.OnePageSize);
        }

        private void IncreaseLoadCloudActivityList()
        {
            // Requests the page after the last one loaded. For example, PageIndex 2 requests page
            // 3.
            PostNewGetCloudActivityListCommand(HandleType.IncreaseLoad, _cloudActivityListViewModel.PageIndex + 1,
                _cloudActivityListViewModel.OnePageSize);
        }

        /// <summary>
        /// The account id comes from the current user's config. The callback is subscribed before
        /// Start, so a result cannot be missed. HandleType travels with the command so the callback
        /// knows whether to replace or append.
        /// </summary>
        private void PostNewGetCloudActivityListCommand(HandleType type, int pageIndex, int pageSize)
        {
            var cmd = new CommandOfLoadActivityList
            {
                HandleType = type,
                DeliveryParam = new VeldaRel.Business.Params.GetActivityListParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    AccountId = App.UserConfigInfos().Id,
                    ClassId = _classId
                }
            };
            cmd.NotifyResult += CloudActivityList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        private void CloudActivityList_NotifyResult(Command cmd)
        {
            // The viewer is told the outcome in every case, so its own loading state ends.
            ActivityListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the failed waiting layout. A failed refresh
                // or load-more keeps the current list and just shows a toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0, LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // On success, Model is expected to be a PagedList of ActivityListItemModel.
                IList<ActivityListItemModel> docList = ((PagedList<ActivityListItemModel>)cmd.Model).Items;

                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0, LoadState.Success);
                        // The list is reset before the empty check, so an empty first page also
                        // clears stale items.
                        _cloudActivityListViewModel.Reset();
                        if (docList == null || docList.Count == 0)
                        {
                            ToastMessage("暂无活动列表.");
                            return;
                        }

                        _cloudActivityListViewModel.Add(docList);
                        break;

                    case HandleType.Refresh:
                        // Refresh replaces the list. IncreaseLoad below appends to it.
                        _cloudActivityListViewModel.Reset();
                        _cloudActivityListViewModel.Add(docList);
                        break;

                    case HandleType.IncreaseLoad:
                        _cloudActivityListViewModel.Add(docList);
                        break;
                }
            }
        }


        /// <summary>
        /// Sends the delete request for the given ids with the current account id. The result
        /// arrives in DeleteCloudActivity_NotifyResult.
        /// </summary>
        private void PostNewDeleteCloudActivityCommand(IList<int> idList)
        {
            var cmd = new CommandOfDeleteActivityList
            {
                DeliveryParam = new VeldaRel.Business.Params.DeleteActivityListParams
                {
                    ActivityIdList = idList,
                    AccountId = App.UserConfigInfos().Id
                }
            };

            cmd.NotifyResult += DeleteCloudActivity_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void DeleteCloudActivity_NotifyResult(Command cmd)
        {
            // Success or failure, the selection is cleared and the list goes back to
            // single-select.
            ClearActivityListSelected();
            ChangeActivityListBoxSelectionMode(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(1, LoadState.Failed);
            }
            else
            {
                ShowLoadStateLayout(1, LoadState.Success);
                ShowLoadStateLayout(0, LoadState.Loading);
                // After a successful delete, the cloud list reloads from page 1 so removed items
                // disappear.
                FirstLoadCloudActivityList();
            }
        }

        private void ClearActivityListSelected()
        {
            // SelectedIndex -1 clears the selection in single-select and multi-select mode.
            ActivityListIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        private void ChangeActivityListBoxSelectionMode(bool multi)
        {
            ActivityListIncrementalViewer.IncreaseListBox.SelectionMode = multi
                ? SelectionMode.Multiple
                : SelectionMode.Single;
        }

        private void ToastMessage(string msg)
        {
            // Shows a centred toast with the given message.
            Toaster.Toast(msg, null, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        /// <summary>
        /// Retry from the failed layout. Any source other than Cloud reloads the local list.
        /// </summary>
        private void OnTryLoadActivityList()
        {
            if (_sourceType == TestActivitySourceType.Cloud)
            {
                FirstLoadCloudActivityList();
            }
            else
            {
                FirstLoadLocalActivityList();
            }
        }

        private void ShowActivityListLayout(bool visible)
        {
            ActivityListIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowActivityListWaiting(bool visible, bool? loading = null)
        {
            // When loading is null, the waiting panel keeps its current state and only its
            // visibility changes.
            if (loading != null)
            {
                ActivityListWaiting.SetLayoutState((bool)loading);
            }

            ActivityListWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Step 0 is the list area: Loading and Failed hide the list and show the waiting panel in
        /// the matching state, and Success shows the list. Step 1 is cloud deletion and only sets
        /// ContentGrid.IsEnabled. Any other step does nothing.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowActivityListLayout(false);
                        ShowActivityListWaiting(true, true);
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
            else if (step == 1)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ContentGrid.IsEnabled = true;
                        break;

                    case LoadState.Failed:
                    case LoadState.Success:
                        ContentGrid.IsEnabled = true;
                        break;
                }
            }
        }

        private void ActivityListIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            // Clicks made while selecting items for deletion do not open the detail view.
            if (ActivityNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                //编辑状态下不触发事件。
                return;
            }
            var a = (ActivityItemViewModel)sender.Content;
            if (a == null)
                return;
            ShowTeacherActivityHistoryDetailControl();
            // Local items pass the activity object to the detail control; cloud items pass only
            // their id.
            if (a.SourceType == TestActivitySourceType.Local)
            {
                _activityHistoryDetailControl.Config(a.Activity);
            }
            else
            {
                _activityHistoryDetailControl.Config(a.Id);
            }
        }

        private void ShowTeacherActivityHistoryDetailControl()
        {
            // Built and subscribed only once while it exists. The Complete handler unsubscribes it
            // and drops it.
            if (_activityHistoryDetailControl == null)
            {
                _activityHistoryDetailControl = new TeacherActivityHistoryDetailControl();
                _activityHistoryDetailControl.Complete += _activityHistoryDetailControl_Complete;
                ActivityHistoryDetailContentControl.Content = _activityHistoryDetailControl;
            }

            ActivityHistoryDetailContentControl.Visibility = Visibility.Visible;
        }

        private void _activityHistoryDetailControl_Complete()
        {
            HideTeacherActivityHistoryDetailControl();
        }


        private void HideTeacherActivityHistoryDetailControl()
        {
            if (_activityHistoryDetailControl != null)
            {
                // Unsubscribing before releasing the instance keeps the old control from calling
                // back into this one.
                _activityHistoryDetailControl.Complete -= _activityHistoryDetailControl_Complete;
                ActivityHistoryDetailContentControl.Content = null;
                _activityHistoryDetailControl = null;
            }
            ActivityHistoryDetailContentControl.Visibility = Visibility.Collapsed;
        }

        private void ActivityListIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ActivityNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                // Keeps the edit bar's delete count equal to the number of selected items while
                // editing.
                ActivityNewEditBar.WillDeleteCount = ActivityListIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }

        /// <summary>
        /// Raised when the user leaves the control.
        /// </summary>
        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            var handle = Complete;
            if (handle != null) handle();
        }
        /// <summary>
        /// A left mouse press on the element wired here acts like the back button: it clears both
        /// lists and raises Complete.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _cloudActivityListViewModel?.Reset();
            _localActivityListViewModel?.Reset();

            OnComplete();
        }
    }


}
