/*
 * A teacher-side panel that lists test activities from either a local store or the cloud, pages
 * them through an incremental viewer, and lets the user delete or upload activities or open a
 * record's detail view. Config must be called first: it stores the class Id, gives the activity
 * manager to the local view model and performs the first local load. Switching the source swaps
 * the grid's DataContext between the two view models and restarts loading. Local pages are fetched
 * synchronously through Get, while cloud pages and deletions are sent as business commands whose
 * NotifyResult callbacks update the view model and the viewer. The edit toolbar's state controls
 * whether uploading, opening details and multi-selection for deletion are allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.ViewModel.Activity;
using VeldaRel.Views.Common.ClassTest.Common;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.Views.Common.ClassTest.Teacher
{
    /// <summary>
    /// Interaction logic for TeacherTestActivityRecordControl.xaml
    /// </summary>
    public partial class TeacherTestActivityRecordControl : UserControl
    {
        #region 定义变量

        /// <summary>
        /// 云端行为活动列表数据
        /// </summary>
        private readonly ActivityListViewModel _cloudActivityListViewModel = new ActivityListViewModel();

        /// <summary>
        /// 本地行为活动列表
        /// </summary>
        private readonly LocalActivityListViewModel _localActivityListViewModel = new LocalActivityListViewModel();

        /// <summary>
        /// 当前的行为源
        /// </summary>
        private TestActivitySourceType _sourceType;

        /// <summary>
        /// 检测班级ID
        /// </summary>
        private int _classId = 0;

        /// <summary>
        /// 行为记录详情视图
        /// </summary>
        private TeacherActivityHistoryDetailControl _activityHistoryDetailControl;

        #endregion

        #region 初始化该UI

        /// <summary>
        /// The panel shows nothing until Config supplies the class Id and the activity manager.
        /// </summary>
        public TeacherTestActivityRecordControl()
        {
            InitializeComponent();

        }


        /// <summary>
        /// Both view models are cleared before Complete is raised, so no stale list data remains
        /// when the owner handles it.
        /// </summary>
        private void OnGoback(object sender, RoutedEventArgs e)
        {
            _cloudActivityListViewModel?.Reset();
            _localActivityListViewModel?.Reset();
            OnComplete();
        }

        /// <summary>
        /// Raised when the user leaves the panel, either through the back button or through the
        /// mouse handler at the end of the class.
        /// </summary>
        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
           Complete?.Invoke();
        }

        /// <summary>
        /// Switching the source resets the toolbar and the viewer before loading, so edit mode and
        /// paging state from the other source do not carry over.
        /// </summary>
        private void OnSelectLocalActivity(object sender, RoutedEventArgs e)
        {
            //这里无需重复点击
            if (_sourceType == TestActivitySourceType.Local) return;

            _sourceType = TestActivitySourceType.Local;
            // The grid's bindings resolve against this DataContext, so this assignment decides
            // which of the two lists is displayed.
            WholeGrid.DataContext = _localActivityListViewModel;
            ActivityNewEditBar.Reset();
            ActivityListIncrementalViewer.Reset();

            FirstLoadLocalActivityList();
        }

        private void OnSelectCloudActivity(object sender, RoutedEventArgs e)
        {
            //这里无需重复点击
            if (_sourceType == TestActivitySourceType.Cloud) return;

            _sourceType = TestActivitySourceType.Cloud;
            WholeGrid.DataContext = _cloudActivityListViewModel;
            ActivityNewEditBar.Reset();
            ActivityListIncrementalViewer.Reset();

            FirstLoadCloudActivityList();
        }

        /// <summary>
        /// 将活动上传至云端
        /// </summary>
        private void OnUploadActivity(object sender, RoutedEventArgs e)
        {
            //这里需要对上传进行判断，如果当前为编辑模式，则不能进行上传
            if (ActivityNewEditBar.State == ToolbarState.Editing)
            {
                return;
            }
            // The upload button carries its row's view model in Tag; any other Tag value is
            // ignored.
            ActivityItemViewModel model = ((Button)sender).Tag as ActivityItemViewModel;
            if (model == null)
            {
                return;
            }
            //弹出活动上传的对话框
            UploadActivityWindow.Upload(model.Activity, _classId);
        }
        #endregion


        #region 外部调用
        /// <summary>
        /// 单个控件初始化数据
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="manager"></param>
        public void Config(int classId,DradarelActivityManager manager)
        {
            // _sourceType is set to Local before the radio button is checked, so if
            // OnSelectLocalActivity runs because of that check, it sees Local and returns without
            // loading a second time. Until this method runs, _classId stays 0 and the source holds
            // the enum's default value.
            _classId = classId;
            _localActivityListViewModel.SetActivityManager(manager);
            _sourceType = TestActivitySourceType.Local;
            LocalActivityRadioButton.IsChecked = true;
            WholeGrid.DataContext = _localActivityListViewModel;
            FirstLoadLocalActivityList();
        }
     
        #endregion


        #region  ActivityNewEditBar Event

        /// <summary>
        /// 编辑事件
        /// </summary>
        private void ActivityNewEditBar_OnEdit()
        {
            // Entering edit mode turns on multi-select and clears any selection left over from
            // browsing, so that item is not taken as marked for deletion.
            ChangeActivityListBoxSelectionMode(true);
            ClearActivityListSelected();
        }

        /// <summary>
        /// 完成事件
        /// </summary>
        private void ActivityNewEditBar_OnFinish()
        {
            ChangeActivityListBoxSelectionMode(false);
        }

        /// <summary>
        /// 删除事件
        /// </summary>
        private void ActivityNewEditBar_OnDelete()
        {
            // Nothing happens unless the user answers Yes. Cloud activities are deleted by one
            // command carrying their Ids, and the list is reloaded in
            // DeleteCloudActivity_NotifyResult. Local activities are removed at once and the first
            // page is reloaded immediately.
            MessageBoxResult result = MessageBox.Show(Application.Current.MainWindow,"所有选中的活动都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                //首先需要查询这些活动,然后删除本地或者云端活动
                IList selectList = ActivityListIncrementalViewer.IncreaseListBox.SelectedItems;
                // Cast throws if any selected item is not an ActivityItemViewModel.
                List<ActivityItemViewModel> models= selectList.Cast<ActivityItemViewModel>().ToList();
                if (_sourceType == TestActivitySourceType.Cloud)
                {
                    List<int> idlist = models.Select(t => t.Id).ToList();
                    // Step 1 is the delete stage of ShowLoadStateLayout, where Loading, Repeat and
                    // Complete each leave ContentGrid enabled.
                    ShowLoadStateLayout(1,LoadState.Loading);
                    PostNewDeleteCloudActivityCommand(idlist);
                }
                else if (_sourceType == TestActivitySourceType.Local)
                {
                    _localActivityListViewModel.Remove(models);
                    ClearActivityListSelected();
                    FirstLoadLocalActivityList();
                    ChangeActivityListBoxSelectionMode(false);
                }
                // The toolbar is reset straight after a cloud delete is posted, without waiting
                // for that command's result.
                ActivityNewEditBar.Reset();
            }
        }

        /// <summary>
        /// While editing, refresh and increase loading are turned off so that the list being
        /// selected from is not reloaded underneath the selection; leaving edit mode restores both
        /// and switches back to single-select.
        /// </summary>
        private void ActivityNewEditBar_OnEditStateChanged(ToolbarState state)
        {
            if (state == ToolbarState.Editing)
            {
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

        #endregion

        #region ActivityListIncrementalViewer Event

        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="loadaction"></param>
        private void ActivityListIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Maps the viewer's Refresh and Increase requests onto the current source; any other
            // action is ignored.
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

        #endregion


        #region 本地行为活动列表加载
        /// <summary>
        /// 本地行为活动数据列表第一次加载
        /// </summary>
        private void FirstLoadLocalActivityList()
        {
            // The result of Get is treated as the number of items loaded, with null meaning
            // failure. With OnePageSize 20, for example, 7 reports AllLoaded, 20 reports Successed
            // so the viewer may ask for more, and 0 toasts that there are no activities and
            // reports Failed. A null result shows the Repeat layout with an error toast.
            ShowLoadStateLayout(0,LoadState.Loading);
            ActivityListIncrementalViewer.Reset();
            _localActivityListViewModel.Reset();
            int? i = _localActivityListViewModel.Get(0, _localActivityListViewModel.OnePageSize);
            if (i == null)
            {
                ShowLoadStateLayout(0,LoadState.Repeat);
                ToastMessage("本地活动加载失败,参数错误。");
            }
            else
            {
                ShowLoadStateLayout(0,LoadState.Complete);
                if (i == 0)
                {
                    ToastMessage("暂无活动列表。");
                    ActivityListIncrementalViewer.Notify(LoadResult.Failed);
                }
                else if (i < _localActivityListViewModel.OnePageSize)
                    ActivityListIncrementalViewer.Notify(LoadResult.AllLoaded);
                else ActivityListIncrementalViewer.Notify(LoadResult.Successed);
            }
        }

        /// <summary>
        /// 本地行为活动数据列表刷新加载
        /// </summary>
        private void RefreshLoadLocalActivityList()
        {
            // Unlike the first load, an empty refresh reports AllLoaded instead of Failed, and
            // neither a toast nor the waiting layout is shown.
            _localActivityListViewModel.Reset();
            int? i = _localActivityListViewModel.Get(0, _localActivityListViewModel.OnePageSize);
            if (i == null)
            {
                ActivityListIncrementalViewer.Notify(LoadResult.Failed);
            }
            else
            {
                if (i == 0 || i < _localActivityListViewModel.OnePageSize)
                {
                    ActivityListIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else ActivityListIncrementalViewer.Notify(LoadResult.Successed);
            }
        }

        /// <summary>
        /// 本地行为活动数据列表增量加载
        /// </summary>
        private void IncreaseLoadLocalActivityList()
        {
            // The next page starts at the view model's Index, so each successful Get must advance
            // it; a short or empty page marks the end of the list.
            int? i = _localActivityListViewModel.Get(_localActivityListViewModel.Index, _localActivityListViewModel.OnePageSize);
            if (i == null)
            {
                ActivityListIncrementalViewer.Notify(LoadResult.Failed);
            }
            else
            {
                if (i == 0 || i < _localActivityListViewModel.OnePageSize)
                {
                    ActivityListIncrementalViewer.Notify(LoadResult.AllLoaded);
                }
                else ActivityListIncrementalViewer.Notify(LoadResult.Successed);
            }
        }
        #endregion

        #region 云端行为活动列表加载
        /// <summary>
        /// 云端行为活动数据列表第一次加载
        /// </summary>
        private void FirstLoadCloudActivityList()
        {
            ShowLoadStateLayout(0,LoadState.Loading);
            ActivityListIncrementalViewer.Reset();
            // The cloud view model is not cleared here; CloudActivityList_NotifyResult resets it
            // only when the first page arrives successfully, so the old items remain until then.
            PostNewGetCloudActivityListCommand(HandleType.FirstLoad, 1, _cloudActivityListViewModel.OnePageSize);
        }

        /// <summary>
        /// 云端行为活动列表刷新加载
        /// </summary>
        private void RefreshLoadCloudActivityList()
        {
            PostNewGetCloudActivityListCommand(HandleType.Refresh, 1, _cloudActivityListViewModel.OnePageSize);
        }

        /// <summary>
        /// 云端行为活动列表增量加载
        /// </summary>
        private void IncreaseLoadCloudActivityList()
        {
            // Cloud pages are numbered from 1: the first load and a refresh request page 1, and
            // increase loading requests PageIndex + 1.
            PostNewGetCloudActivityListCommand(HandleType.IncreaseLoad, _cloudActivityListViewModel.PageIndex + 1, _cloudActivityListViewModel.OnePageSize);
        }


        /// <summary>
        /// 提交请求云端活动列表命令 
        /// </summary>
        /// <param name="type">加载类型</param>
        /// <param name="pageIndex">页码Index</param>
        /// <param name="pageSize">页的大小</param>
        private void PostNewGetCloudActivityListCommand(HandleType type, int pageIndex, int pageSize)
        {
            // HandleType travels with the command and comes back on it, which is how the shared
            // callback decides whether to replace the list or append to it.
            var dealCmd = new CommandOfLoadActivityList
            {
                HandleType = type,
                DeliveryParam = new GetActivityListParams
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    AccountId = UserConfigInfos.Instance().Id,
                    ClassId=_classId //请求班级云端活动的时，需要传递班级ID
                }
            };
            // The list is changed only in CloudActivityList_NotifyResult, which the command raises
            // once it finishes.
            dealCmd.NotifyResult += CloudActivityList_NotifyResult;
            BusinessCommandManager.Start(dealCmd);
        }

        /// <summary>
        /// 响应请求云端活动列表命令
        /// </summary>
        /// <param name="cmd"></param>
        private void CloudActivityList_NotifyResult(Command cmd)
        {
            // The viewer is notified of the command's result first in every case, so its paging
            // state follows the server's answer even when the request fails.
            ActivityListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {              
                // Only a failed first load switches to the Repeat layout; a failed refresh or
                // increase load only shows a toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(0,LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // On success, cmd.Model is expected to be a PagedList of list items; the cast
                // throws for any other type.
                IList<ActivityListItemModel> list = ((PagedList<ActivityListItemModel>)cmd.Model).Items;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(0,LoadState.Complete);
                        _cloudActivityListViewModel.Reset();
                        // An empty first page still completes the layout, but shows a toast in
                        // place of items.
                        if (list == null || list.Count == 0)
                        {
                            ToastMessage("暂无活动列表.");                          
                        }
                        else
                            _cloudActivityListViewModel.Add(list);
                        break;
                    case HandleType.Refresh:
                        // A refresh replaces the current items, while an increase load appends the
                        // new page to them.
                        _cloudActivityListViewModel.Reset();
                        _cloudActivityListViewModel.Add(list);
                        break;
                    case HandleType.IncreaseLoad:
                        _cloudActivityListViewModel.Add(list);
                        break;
                }
            }
        }

        /// <summary>
        /// 提交请求删除云端活动命令 
        /// </summary>
        /// <param name="idList"></param>
        private void PostNewDeleteCloudActivityCommand(IList<int> idList)
        {
            // All selected Ids are sent in a single command together with the current account Id.
            var dealCmd = new CommandOfDeleteActivityList
            {
                DeliveryParam = new DeleteActivityListParams
                {
                    ActivityIdList = idList,
                    AccountId = UserConfigInfos.Instance().Id
                }
            };
            dealCmd.NotifyResult += DeleteCloudActivity_NotifyResult;
            BusinessCommandManager.Start(dealCmd);
        }

        /// <summary>
        /// 响应删除一个活动命令
        /// </summary>
        /// <param name="cmd"></param>
        private void DeleteCloudActivity_NotifyResult(Command cmd)
        {
            // Whatever the outcome, the edit selection is cleared and single-select is restored.
            ClearActivityListSelected();
            ChangeActivityListBoxSelectionMode(false);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                ShowLoadStateLayout(1,LoadState.Repeat);
            }
            else
            {
                // On success, the whole list is reloaded from page 1 instead of removing the
                // deleted rows locally.
                ShowLoadStateLayout(1,LoadState.Complete);
                ShowLoadStateLayout(0,LoadState.Loading);
                FirstLoadCloudActivityList();
            }
        }
        #endregion

        #region 内部用的工具方法

        /// <summary>
        /// 清除活动列表的选列
        /// </summary>
        private void ClearActivityListSelected()
        {
            // Setting SelectedIndex to -1 deselects every item, in multi-select mode as well.
            ActivityListIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// 修改活动列表listbox的SelectionMode
        /// </summary>
        private void ChangeActivityListBoxSelectionMode(bool multi)
        {
            ActivityListIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(msg);
        }

        /// <summary>
        /// Retries the first load for the current source; any source other than Cloud falls back to
        /// the local load.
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

        }

        /// <summary>
        /// Step 0 controls the list area: Loading and Repeat hide the list, Complete shows it, and
        /// ActivityListWaiting.State is given the same state in every case. Step 1 covers the
        /// delete stage and only sets ContentGrid.IsEnabled. Any other step value does nothing.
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
                    case LoadState.Repeat:
                    
                        ShowActivityListLayout(false);
                        ShowActivityListWaiting(true, false);
                        break;
                    case LoadState.Complete:

                        ShowActivityListLayout(true);
                        ShowActivityListWaiting(false);
                        break;
                }
                ActivityListWaiting.State = state;
            }
            else if (step == 1)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ContentGrid.IsEnabled = true;
                        break;
                    case LoadState.Repeat:
                    case LoadState.Complete:
                        ContentGrid.IsEnabled = true;
                        break;
                }
            }
        }
        #endregion

        #region ActivityHistoryDetail
        

        /// <summary>
        /// 活动列表选择发生变化
        /// </summary>
        /// <param name="sender"></param>
        private void ActivityListIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            //这里需要对查看活动记录详情进行禁用操作,当处于编辑模式的时候不允许查看记录详情
            if (ActivityNewEditBar.State == ToolbarState.Editing)
            {
                // Opening a record's details is blocked while editing, where clicks only toggle
                // selection.
                return;
            }
            //尚未进入编辑模式
            ActivityItemViewModel model = (ActivityItemViewModel)sender.Content;
            // The direct cast above throws for content of any other type, so only a null Content
            // reaches this check.
            if (model == null)
            return;
            ShowTeacherActivityHistoryDetailControl();
            // A local record is passed as its activity object, while a cloud record is passed only
            // by its Id.
            if (model.SourceType == TestActivitySourceType.Local)
            {
                _activityHistoryDetailControl.Config(model.Activity);
            }
            else
            {
                _activityHistoryDetailControl.Config(model.Id);
            }

        }

        private void ShowTeacherActivityHistoryDetailControl()
        {
            // An existing detail control is reused while it is still shown; otherwise a new one is
            // built, subscribed to Complete and placed in the content host.
            if (_activityHistoryDetailControl == null)
            {
                _activityHistoryDetailControl = new TeacherActivityHistoryDetailControl();
                _activityHistoryDetailControl.Complete += _activityHistoryDetailControl_Complete;
                ActivityHistoryDetailContentControl.Content = _activityHistoryDetailControl;
            }
            ActivityHistoryDetailContentControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 行为记录详情视图完成回调 
        /// </summary>
        private void _activityHistoryDetailControl_Complete()
        {
            HideTeacherActivityHistoryDetailControl();
        }

        private void HideTeacherActivityHistoryDetailControl()
        {
            if (_activityHistoryDetailControl != null)
            {
                // Unsubscribing and dropping the reference means the next item that is opened
                // builds a fresh detail control.
                _activityHistoryDetailControl.Complete -= _activityHistoryDetailControl_Complete;
                ActivityHistoryDetailContentControl.Content = null;
                _activityHistoryDetailControl = null;
            }
            ActivityHistoryDetailContentControl.Visibility = Visibility.Collapsed;

        }


        /// <summary>
        /// 如果选中的数目发生了变化之后，则改变活动列表里选择删除的数目
        /// </summary>
        private void ActivityListIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Outside edit mode, selection changes do not affect the delete count shown on the
            // toolbar.
            if (ActivityNewEditBar.State == ToolbarState.Editing)
            {
                ActivityNewEditBar.WillDeleteCount = ActivityListIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }
        #endregion

        /// <summary>
        /// Behaves like the back button: clears both view models and raises Complete.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _cloudActivityListViewModel?.Reset();
            _localActivityListViewModel?.Reset();
            OnComplete();
        }
    }
}
