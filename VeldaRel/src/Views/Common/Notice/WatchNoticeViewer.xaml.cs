/*
 * Loads and pages a notice list in one of two modes: class-and-subject notices, or school notices
 * for a teacher. The Show overload that was called last sets _isResourceNotice, and every later
 * load reads it to choose the command. Each load posts a business command tagged FirstLoad,
 * Refresh or IncreaseLoad. The command's result handler notifies the incremental viewer, then
 * replaces or appends the list model's items depending on that tag. OK raises NoticeUpdate with
 * the first loaded notice, or with empty strings when the list is empty.
 */
using System.Windows;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.ViewModel.Other;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;

namespace VeldaRel.Views.Common.Notice
{
    /// <summary>
    /// WatchNoticeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class WatchNoticeViewer : UserControl
    {
        // 通知列表监理
        private readonly NoticeListViewModel _listModel = new NoticeListViewModel();
        /// <summary>
        /// These ids are the request parameters for later Refresh and IncreaseLoad calls. The class
        /// and subject ids are only sent when _isResourceNotice is false; the teacher id only when
        /// it is true.
        /// </summary>
        private int _classId;
        private int _subjectId;
        private int _teacherId;
        private bool _isResourceNotice;
        public WatchNoticeViewer()
        {
            InitializeComponent();
            NoticeListIncrementalViewer.DataContext = _listModel;
        }
        public void Show(int classId, int subjectId)
        {
            // The mode and ids have to be set before LoadFirstNotifyListData, because that method
            // reads them to build the request.
            _isResourceNotice = false;
            _classId = classId;
            _subjectId = subjectId;
            // Clearing the model here keeps notices from a previous Show off the screen while the
            // first page is loading.
            _listModel.Reset();
            LoadFirstNotifyListData();
        }
        public void Show(int teacherId)
        {
            _isResourceNotice = true;
            _teacherId = teacherId;
            _listModel.Reset();
            LoadFirstNotifyListData();
        }
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (_listModel != null && _listModel.Items != null && _listModel.Items.Any())
            {
                // The first item in list order supplies both the content and the date sent with
                // NoticeUpdate.
                OnNoticeUpdate(_listModel.Items[0].Content, _listModel.Items[0].Date);
            }
            else
            {
                OnNoticeUpdate(string.Empty, string.Empty);
            }
        }
        #region 智能加载

        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Refresh asks for page 1 again and replaces the list. Increase asks for the page
            // after PageIndex and appends it; for example, with PageIndex 2 it requests page 3.
            // Any other action is ignored.
            switch (loadaction)
            {
                case LoadAction.Refresh: // 刷新
                    RefreshNoticeList();
                    break;
                case LoadAction.Increase: // 加载更多
                    IncreaseNoticeList();
                    break;
            }
        }

        private void OnTryLoad()
        {
            // Switching to Loading hides the list grid until the first-load result arrives.
            ShowLoadStateLayout(LoadState.Loading);
            LoadFirstNotifyListData();
        }

        // 刷新消息列表
        private void RefreshNoticeList()
        {
            if (_isResourceNotice)
            {
                PostNewLoadSchoolNoticeListCommand(HandleType.Refresh, _teacherId, 1, _listModel.OnePageSize);
            }
            else
            {
                PostNewLoadNoticeListCommand(HandleType.Refresh, _classId, _subjectId, 1, _listModel.OnePageSize);
            }
        }

        // 加载更多消息列表
        private void IncreaseNoticeList()
        {
            if (_isResourceNotice)
            {
                PostNewLoadSchoolNoticeListCommand(HandleType.IncreaseLoad, _teacherId, _listModel.PageIndex + 1, _listModel.OnePageSize);
            }
            else
            {
                PostNewLoadNoticeListCommand(HandleType.IncreaseLoad, _classId, _subjectId, _listModel.PageIndex + 1, _listModel.OnePageSize);
            }
        }
        #endregion

        private void LoadFirstNotifyListData()
        {
            // The incremental viewer is reset before a first load so that its paging state starts
            // over.
            NoticeListIncrementalViewer.Reset();
            if (_isResourceNotice)
            {
                PostNewLoadSchoolNoticeListCommand(HandleType.FirstLoad, _teacherId, 1, _listModel.OnePageSize);
            }
            else
            {
                PostNewLoadNoticeListCommand(HandleType.FirstLoad, _classId, _subjectId, 1, _listModel.OnePageSize);
            }
        }
        private void PostNewLoadNoticeListCommand(HandleType type, int classId, int subjectId, int pageIndex, int pageSize)
        {
            var command = new CommandOfLoadNoticeList()
            {
                HandleType = type,
                DeliveryParam = new LoadNoticeParams
                {
                    SubjectId = subjectId,
                    ClassId = classId,
                    PageIndex = pageIndex,
                    PageSize = pageSize
                }
            };
            // Each request is a new command object with its own handler subscription, so results
            // arrive only for commands this control posted.
            command.NotifyResult += LoadNoticeList_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        private void LoadNoticeList_NotifyResult(Command cmd)
        {
            // The viewer is told the result before anything else, whether the load succeeded or
            // failed.
            NoticeListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the retry layout. A failed refresh or
                // increase shows a toast and keeps the current list.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // On success, the command's Model is cast to PagedList<NoticeModel>; any other
                // model type makes the cast throw.
                var treeModel = ((PagedList<NoticeModel>)cmd.Model).Items;
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(LoadState.Complete);
                        // An empty first page shows a toast and returns. The layout is already
                        // Complete, so an empty list is shown.
                        _listModel.Reset();
                        if (treeModel == null || treeModel.Count == 0)
                        {
                            ToastMessage("暂无通知列表");
                            return;
                        }
                        _listModel.AddNotice(treeModel);
                        break;
                    case HandleType.Refresh:
                        // Refresh replaces the whole list with page 1. Unlike a first load, it
                        // does not check for an empty page.
                        _listModel.Reset();
                        _listModel.AddNotice(treeModel);
                        break;
                    case HandleType.IncreaseLoad:
                        // IncreaseLoad appends to the items already in the list.
                        _listModel.AddNotice(treeModel);
                        break;
                }
            }
        }
        private void PostNewLoadSchoolNoticeListCommand(HandleType type, int teacherId, int pageIndex, int pageSize)
        {
            var command = new CommandOfLoadSchoolNoticeList()
            {
                HandleType = type,
                DeliveryParam = new LoadSchoolNoticeParams
                {
                    TeacherId = teacherId,
                    PageIndex = pageIndex,
                    PageSize = pageSize
                }
            };
            command.NotifyResult += LoadSchoolNoticeList_NotifyResult;
            BusinessCommandManager.Start(command);
        }
        private void LoadSchoolNoticeList_NotifyResult(Command cmd)
        {
            NoticeListIncrementalViewer.Notify(cmd.LoadResult);
            // Behaves like the class variant, but it tests for failure inside each case and casts
            // Model to PagedList<SchoolNoticeModel>.
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    if (cmd.LoadResult == LoadResult.Failed)
                    {
                        ShowLoadStateLayout(LoadState.Repeat);
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    else
                    {
                        ShowLoadStateLayout(LoadState.Complete);
                        var treeModel = ((PagedList<SchoolNoticeModel>)cmd.Model).Items;
                        _listModel.Reset();
                        if (treeModel == null || treeModel.Count == 0)
                        {
                            ToastMessage("暂无通知列表");
                            return;
                        }
                        _listModel.AddNotice(treeModel);
                    }
                    break;
                case HandleType.Refresh:
                    if (cmd.LoadResult == LoadResult.Failed)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    else
                    {
                        var treeModel = ((PagedList<SchoolNoticeModel>)cmd.Model).Items;
                        _listModel.Reset();
                        _listModel.AddNotice(treeModel);
                    }
                    break;
                case HandleType.IncreaseLoad:
                    if (cmd.LoadResult == LoadResult.Failed)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                    }
                    else
                    {
                        var treeModel = ((PagedList<SchoolNoticeModel>)cmd.Model).Items;
                        _listModel.AddNotice(treeModel);
                    }
                    break;
            }
        }
        private void ShowNoticeListGrid(bool visible)
        {
            NoticeListIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        private void ShowLoadStateLayout(LoadState state)
        {
            // Loading and Repeat both hide the list. Complete shows it even when no notices were
            // returned.
            switch (state)
            {
                case LoadState.Loading: // 加载中
                    ShowNoticeListGrid(false);
                    break;
                case LoadState.Repeat: // 数据加载失败或网络异常
                    ShowNoticeListGrid(false);
                    break;
                case LoadState.Complete: // 数据加载成功不一定有数据
                    ShowNoticeListGrid(true);
                    break;
            }
            // The waiting indicator receives every state, including Complete.
            NoticeListLoadWaiting.State = state;
        }
        private void ToastMessage(string message)
        {
            // Messages are centred over NoticeListGrid; the last argument passed is 2000.
            Toaster.Toast(message, NoticeListGrid, false, 0, 0, PlacementMode.Center, 2000);
        }

        #region UI Event

        public event NoticeUpdateEventHandle NoticeUpdate;
        protected virtual void OnNoticeUpdate(string msg, string date)
        {
            if (NoticeUpdate != null)
                NoticeUpdate(msg, date);
        }
        #endregion
    }
}
