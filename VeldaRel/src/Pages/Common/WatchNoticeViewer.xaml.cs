/*
 * Shows a paged notice list in one of two modes: class and subject notices, or school notices for
 * a teacher. The Show overload that is called picks the mode and resets the list. Each load posts
 * a business command whose result handler fills the shared NoticeListViewModel: a first load or
 * refresh replaces the items, and an increase load appends the next page. The incremental viewer
 * drives refresh and paging and is notified of every result. OnOk raises NoticeUpdate with the
 * first item's content and date, or with empty strings when there is none.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Util.Paged;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// WatchNoticeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class WatchNoticeViewer : UserControl
    {
        private int _classId;
        private int _subjectId;
        private int _teacherId;
        /// <summary>
        /// Chooses which command pair to use: true sends teacher-based school notice commands and
        /// false sends class and subject commands. Only the Show overloads set it.
        /// </summary>
        private bool _isResourceNotice;

        public WatchNoticeViewer()
        {
            InitializeComponent();

            // _listModel is a field initializer, so it already exists when the constructor body
            // runs, even though it is declared at the end of the class.
            NoticeListIncrementalViewer.DataContext = _listModel;
        }

        public void Show(int classId, int subjectId)
        {
            _isResourceNotice = false;
            _classId = classId;
            _subjectId = subjectId;

            // Clearing the list before loading keeps items from the previous mode or class from
            // showing while the new first page loads.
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
            // Only the first item in the list is passed on; an empty or missing list reports empty
            // strings.
            if (_listModel != null && _listModel.Items != null && _listModel.Items.Any())
            {
                OnNoticeUpdate(_listModel.Items[0].Content, _listModel.Items[0].Date);
            }
            else
            {
                OnNoticeUpdate(string.Empty, string.Empty);
            }
        }



        #region 通知列表

        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Load actions other than Refresh and Increase are ignored.
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshNoticeList();
                    break;
                case LoadAction.Increase:
                    IncreaseNoticeList();
                    break;
            }
        }

        private void OnTryLoad()
        {
            ShowLoadStateLayout(LoadState.Loading);
            LoadFirstNotifyListData();
        }

        private void RefreshNoticeList()
        {
            if (_isResourceNotice)
            {
                // A refresh always asks for page 1 with the model's page size, and its result
                // replaces the list.
                PostNewLoadSchoolNoticeListCommand(HandleType.Refresh, _teacherId, 1, _listModel.OnePageSize);
            }
            else
            {
                PostNewLoadNoticeListCommand(HandleType.Refresh, _classId,_subjectId, 1, _listModel.OnePageSize);
            }
        }

        private void IncreaseNoticeList()
        {
            if (_isResourceNotice)
            {
                // Paging asks for the page after the model's current PageIndex, so with PageIndex
                // 2 and page size 10 it requests page 3 of 10 items.
                PostNewLoadSchoolNoticeListCommand(HandleType.IncreaseLoad,
                _teacherId, _listModel.PageIndex + 1, _listModel.OnePageSize);
            }
            else
            {
                PostNewLoadNoticeListCommand(HandleType.IncreaseLoad,
                _classId, _subjectId, _listModel.PageIndex + 1, _listModel.OnePageSize);
            }
        }

        private void LoadFirstNotifyListData()
        {
            // Resets the incremental viewer before a first load so that it starts again from its
            // initial state.
            NoticeListIncrementalViewer.Reset();
            if (_isResourceNotice)
            {
                PostNewLoadSchoolNoticeListCommand(HandleType.FirstLoad, _teacherId, 1,
                    _listModel.OnePageSize);
            }
            else
            {
                PostNewLoadNoticeListCommand(HandleType.FirstLoad, _classId, _subjectId, 1,
                    _listModel.OnePageSize);
            }
        }

        /// <summary>
        /// The HandleType stored on the command comes back in the result, where it decides whether
        /// the list is replaced or extended.
        /// </summary>
        private void PostNewLoadNoticeListCommand(HandleType type, int classId, int subjectId, int pageIndex, int pageSize)
        {
            var command = new CommandOfLoadNoticeList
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
            command.NotifyResult += LoadNoticeList_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void LoadNoticeList_NotifyResult(Command cmd)
        {
            // The viewer is notified of every result, failures included, before any other
            // handling.
            NoticeListIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the retry layout; a failed refresh or page
                // load only shows a toast and keeps the current items.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Failed);

                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }

            var model = ((PagedList<NoticeModel>)cmd.Model).Items;

            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Success);
                    // The list is reset again here, so an empty first page leaves it empty after
                    // the "no notices" toast.
                    _listModel.Reset();

                    if (model == null || model.Count == 0)
                    {
                        ToastMessage("暂无通知列表");
                        return;
                    }
                    _listModel.AddNotice(model);
                    break;
                case HandleType.Refresh:
                    // A refresh replaces the items, while an increase load below appends them.
                    _listModel.Reset();
                    _listModel.AddNotice(model);
                    break;
                case HandleType.IncreaseLoad:
                    _listModel.AddNotice(model);
                    break;
            }
        }

        private void PostNewLoadSchoolNoticeListCommand(HandleType type, int teacherId, int pageIndex, int pageSize)
        {
            var command = new CommandOfLoadSchoolNoticeList
            {
                HandleType = type,
                DeliveryParam = new LoadSchoolNoticeParams()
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

            // School notices check for failure in each branch; only the first-load branch switches
            // layouts or checks for an empty page.
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    if (cmd.LoadResult == LoadResult.Failed)
                    {
                        // A failed first load shows the retry layout, whose OnTryLoad starts the
                        // first load again.
                        ShowLoadStateLayout(LoadState.Failed);

                        ToastMessage(cmd.GetErrorMessage());
                        return;
                    }
                    ShowLoadStateLayout(LoadState.Success);
                    var modelFirst = ((PagedList<SchoolNoticeModel>)cmd.Model).Items;
                    _listModel.Reset();

                    if (modelFirst == null || modelFirst.Count == 0)
                    {
                        ToastMessage("暂无通知列表");
                    }
                    else
                        _listModel.AddNotice(modelFirst);
                    break;
                case HandleType.Refresh:
                    if (cmd.LoadResult == LoadResult.Failed)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                        return;
                    }

                    var modelRefresh = ((PagedList<SchoolNoticeModel>)cmd.Model).Items;
                    // As with class notices, a refresh clears the list before adding the returned
                    // page.
                    _listModel.Reset();
                    _listModel.AddNotice(modelRefresh);
                    break;
                case HandleType.IncreaseLoad:
                    if (cmd.LoadResult == LoadResult.Failed)
                    {
                        ToastMessage(cmd.GetErrorMessage());
                        return;
                    }
                    var modelLoad = ((PagedList<SchoolNoticeModel>)cmd.Model).Items;
                    _listModel.AddNotice(modelLoad);
                    break;
            }
        }

        #endregion

        #region 界面层

        private void ShowNoticeListGrid(bool visible)
        {
            NoticeListIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadWaiting(bool visible, bool? loading = null)
        {
            // true puts the waiting control into its loading look and false into its failed look;
            // null leaves it as it is.
            if (loading != null) NoticeListLoadWaiting.SetLayoutState(loading.Value);
            NoticeListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            // LoadState values other than these three leave the layout unchanged.
            switch (state)
            {
                case LoadState.Loading:
                    ShowNoticeListGrid(false);
                    ShowLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowNoticeListGrid(false);
                    ShowLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowNoticeListGrid(true);
                    ShowLoadWaiting(false);
                    break;
            }
        }


        #endregion

        private void ToastMessage(string message)
        {
            // Toasts are placed over NoticeListGrid rather than the whole window.
            Toaster.Toast(message, NoticeListGrid, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        public event NoticeUpdateEventHandle NoticeUpdate;

        protected virtual void OnNoticeUpdate(string msg, string date)
        {
            var handler = NoticeUpdate;
            if (handler != null) handler(msg, date);
        }

        /// <summary>
        /// The one list model shared by both modes and by all load types; every result handler
        /// writes to it.
        /// </summary>
        private readonly NoticeListViewModel _listModel = new NoticeListViewModel();
    }
}
