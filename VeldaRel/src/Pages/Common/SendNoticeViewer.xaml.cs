/*
 * A user control for writing a notice, choosing its target classes and type, sending it, and
 * browsing or deleting earlier notices. Show resets the state and starts an asynchronous
 * class-list request keyed by the guid. The callback for that request fills the selected classes
 * and then starts the first page load of the notice list. Loading runs in two steps switched by
 * ShowLoadStateLayout: step 0 covers the compose area and class list, and step 1 covers the notice
 * list. Each request is a command started through BusinessCommandManager, and its NotifyResult
 * handler updates the view. Complete is raised after a successful send or on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.Res;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Control;
using VeldaRel.Util.Paged;
using System.Windows.Media;
using VeldaRel.IncrementalViewer;

namespace VeldaRel.Pages.Common
{
    /// <summary>
    /// SendNoticeViewer.xaml 的交互逻辑
    /// </summary>
    public partial class SendNoticeViewer : UserControl
    {
        #region 字段

        /// <summary>
        /// Bound as the DataContext of NoticeListGrid; it holds the loaded notices and supplies the
        /// page index and page size for every paging request.
        /// </summary>
        private readonly NoticeListViewModel _listModel = new NoticeListViewModel();
        /// <summary>
        /// Every class returned by the class-list request, offered to the picker window; it is
        /// empty until that request succeeds.
        /// </summary>
        private IList<NoticeClassListModel> _classList;
        /// <summary>
        /// Classes the notice will go to: their ids are joined for sending and their names are
        /// joined for ClassListTextBlock.
        /// </summary>
        private IList<NoticeClassListModel> _selectClassList;
        /// <summary>
        /// These five fields are copied from the Show arguments and reused by every later request
        /// until Show is called again.
        /// </summary>
        private int _teacherId;
        private int _subjectId;
        private int _classId;
        private string _guid;
        /// <summary>
        /// In course mode the type combo box is locked and every returned class is preselected.
        /// </summary>
        private bool _isCourseNotice;

        #endregion

        #region 构造函数

        public SendNoticeViewer()
        {
            InitializeComponent();

            NoticeListGrid.DataContext = _listModel;

            // The entry with Id 0 stands for a class notice: SendNotice maps Id 0 to
            // NoticeType.Class and any other id to a Subject notice with that subject id.
            var subjectList = new List<SubjectInfoModel> { new SubjectInfoModel { Id = 0, Name = "班级" } };
            // When the teacher's subject list is null, only the class entry is offered.
            if (PublicBusiness.TeacherSubjectList != null)
            {
                subjectList.AddRange(PublicBusiness.TeacherSubjectList);
            }

            NoticeTypeComboBox.ItemsSource = subjectList;
        }    

        #endregion

        #region 公共函数

        /// <summary>
        /// Must be called before each use. It clears the previous content, selection and notices,
        /// then loads the class list; the notice list is only loaded from that request's callback.
        /// </summary>
        public void Show(int classId, string className, int teacherId, int subjectId, string guid,bool isCourseNotice)
        {
            ContenTextBox.Text = string.Empty;
            _teacherId = teacherId;
            _subjectId = subjectId;
            _guid = guid;
            _classId = classId;
            _isCourseNotice = isCourseNotice;

            // Clears the notices from an earlier call so they do not stay visible while the new
            // data loads.
            _listModel.Reset();
            _selectClassList = new List<NoticeClassListModel>();
            _classList = new List<NoticeClassListModel>();

            // In course mode the class names come from the class-list callback, so the label is
            // cleared and the type is fixed to this subject.
            if (isCourseNotice)
            {
                ClassListTextBlock.Text = string.Empty;
                NoticeTypeComboBox.Text = PublicBusiness.GetSubjectName(_subjectId);
                NoticeTypeComboBox.IsEnabled = false;
            }
            else
            {
                // In class mode the passed name is shown until the callback replaces it with the
                // name of the matched class.
                ClassListTextBlock.Text = className;
                NoticeTypeComboBox.Text = "班级";
                NoticeTypeComboBox.IsEnabled = true;
            }
            ShowLoadStateLayout(0, LoadState.Loading);
            PostNewGetNoticeClassListCommand(guid);
        }

        #endregion

        #region 事件处理函数

        private void ContenTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The remaining count goes negative past the limit: 5 characters over gives -5, and
            // the text turns red.
            int remaining = SiteConst.MaxNoticeLength - ContenTextBox.Text.Length;
            ContenRemainingTextBlock.Text = "还能输入" + remaining + "字";

            if (remaining >= 0)
            {
                ContenTextBox.Foreground = new SolidColorBrush(new Color { A = 255, R = 99, G = 99, B = 99 });
                ContenRemainingTextBlock.Foreground = new SolidColorBrush(new Color { A = 255, R = 99, G = 99, B = 99 });
            }
            else
            {
                ContenTextBox.Foreground = new SolidColorBrush(Colors.Red);
                ContenRemainingTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        #region 发送通知

        private void OnSend(object sender, RoutedEventArgs e)
        {
            SendNotice();
        }

        /// <summary>
        /// Validation runs in order: empty or whitespace content, length, class selection, then
        /// notice type. The first failure shows a toast and stops the send.
        /// </summary>
        private void SendNotice()
        {
            if (string.IsNullOrWhiteSpace(ContenTextBox.Text))
            {
                ToastMessage("内容不能为空。");
                return;
            }

            // Length is checked on the untrimmed text, the same way the counter shows it, although
            // the text is trimmed when it is sent.
            if (SiteConst.MaxNoticeLength - ContenTextBox.Text.Length < 0)
            {
                ToastMessage("内容字数超出范围。");
                return;
            }

            // This check applies in both modes; in class mode the list holds the matched class or
            // the picker's result.
            if (_selectClassList.Count <= 0)
            {
                ToastMessage("课件通知时发送班级列表不能为空。");
                return;
            }

            // For example, selected classes with ids 3 and 7 give "3,7".
            var classIdList = _selectClassList.Select(t => t.Id).ToList();
            var classIds = string.Join(",", classIdList);

            // A default that both branches below overwrite.
            NoticeType type = NoticeType.Subject;
            int subjectId = 0;
            if (_isCourseNotice)
            {
                type = NoticeType.Subject;
                subjectId = _subjectId;
            }
            else
            {
                var selectItem = NoticeTypeComboBox.SelectedItem as SubjectInfoModel;
                if (selectItem == null)
                {
                    ToastMessage("通知类型没选择。");
                    return;
                }

                // Choosing the class entry gives Class with subjectId 0, and choosing a subject
                // with Id 5 gives Subject with subjectId 5.
                type = selectItem.Id == 0 ? NoticeType.Class : NoticeType.Subject;
                subjectId = selectItem.Id;
            }

            PostNewSendNoticeCommand(ContenTextBox.Text.Trim(), type, subjectId, classIds, _teacherId, _guid);
        }

        #region 课程通知班级列表
        /// <summary>
        /// The teacher id comes from App.UserConfigInfos rather than from _teacherId.
        /// </summary>
        private void PostNewGetNoticeClassListCommand(string guid)
        {
            var cmd = new CommandOfGetNoticeClassListByGuid
            {
                UriParam = new GetNoticeClassListParams
                {
                    TeacherId = App.UserConfigInfos().Id,
                    Guid = guid
                }
            };
            cmd.NotifyResult += GetNoticeClassList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On failure, step 0 switches to its failed state, from which OnTryLoadClassList can
        /// retry.
        /// </summary>
        private void GetNoticeClassList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowLoadStateLayout(0, LoadState.Failed);
                Toaster.Toast(this, cmd.GetErrorMessage());
            }
            else
            {
                ShowLoadStateLayout(0, LoadState.Success);

                var list = cmd.Model as IList<NoticeClassListModel>;
                // An empty result leaves the selection empty, so SendNotice is blocked by its
                // class check, but the notice list is still loaded.
                if (list.Count <= 0)
                {
                    ToastMessage("可发送通知班级列表为0");
                }
                else
                {
                    if (_isCourseNotice)
                    {
                        // Course mode selects every returned class; the same list object is also
                        // stored in _classList.
                        _selectClassList = list;
                    }
                    else
                    {
                        // Only the first class whose id matches the id passed to Show is selected;
                        // if none matches, the selection stays empty.
                        foreach (var item in list.Where(t => t.Id == _classId))
                        {
                            _selectClassList.Add(item);
                            break;
                        }
                    }

                    _classList = list;
                    // Names are joined with ";", so classes A and B show as "A;B".
                    var classNames = _selectClassList.Select(t => t.Name).ToList();
                    string temp = string.Join(";", classNames);
                    ClassListTextBlock.Text = temp;
                }

                // The notice list loads only after the class list succeeds, whether or not the
                // class list is empty.
                ShowLoadStateLayout(1, LoadState.Loading);
                LoadFirstNotifyListData();
            }
        }
        #endregion

        #region 发送通知
        private void PostNewSendNoticeCommand(
            string content,
            NoticeType type,
            int subjectId,
            string classIds,
            int tearcherId,
            string guid)
        {
            var cmd = new CommandOfAddNotice
            {
                DeliveryParam = new AddNoticeParams
                {
                    Content = content,
                    Type = (int)type,
                    SubjectId = subjectId,
                    ClassIds = classIds,
                    TeacherId = tearcherId,
                    Guid = guid
                }
            };
            cmd.NotifyResult += SendNotice_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// On success the text is cleared and Complete is raised; on failure the text is kept so
        /// the user can retry.
        /// </summary>
        private void SendNotice_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                Toaster.Toast(this, cmd.GetErrorMessage());
            }
            else
            {
                ContenTextBox.Text = string.Empty;
                Toaster.Toast("通知发送成功。");
                OnComplete();
            }
        }
        #endregion

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }
        #endregion

        #region 通知列表

        #region 增量加载完成处理

        /// <summary>
        /// Pull actions from the incremental viewer: Refresh reloads page 1 and Increase fetches
        /// the next page.
        /// </summary>
        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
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
        #endregion

        /// <summary>
        /// Retry path for the notice list after a failed first load.
        /// </summary>
        private void OnTryLoad()
        {
            ShowLoadStateLayout(1, LoadState.Loading);
            LoadFirstNotifyListData();
        }

        private void RefreshNoticeList()
        {
            PostNewLoadNoticeListCommand(HandleType.Refresh, _teacherId, _classId, _guid, 1,
                _listModel.OnePageSize);
        }

        /// <summary>
        /// Requests the page after _listModel.PageIndex: after page 2 it asks for page 3.
        /// </summary>
        private void IncreaseNoticeList()
        {
            PostNewLoadNoticeListCommand(HandleType.IncreaseLoad, _teacherId, _classId, _guid, _listModel.PageIndex + 1,
                _listModel.OnePageSize);
        }

        #region 第一次加载

        /// <summary>
        /// Resets the viewer before fetching page 1 so its paging state starts over.
        /// </summary>
        private void LoadFirstNotifyListData()
        {
            NoticeIncrementalViewer.Reset();
            PostNewLoadNoticeListCommand(HandleType.FirstLoad, _teacherId, _classId, _guid, 1, _listModel.OnePageSize);
        }

        #endregion

        #region 请求加载记录列表
        /// <summary>
        /// All load modes share this method. HandleType travels on the command so the callback
        /// knows whether to replace or append.
        /// </summary>
        private void PostNewLoadNoticeListCommand(HandleType type, int teacherId, int classId, string guid, int pageIndex, int pageSize)
        {
            var cmd = new CommandOfLoadNoticeList
            {
                HandleType = type,
                DeliveryParam = new LoadNoticeParams
                {
                    TeacherId = teacherId,
                    ClassId = classId,
                    Guid = guid,
                    PageIndex = pageIndex,
                    PageSize = pageSize
                }
            };
            cmd.NotifyResult += LoadNoticeList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void LoadNoticeList_NotifyResult(Command cmd)
        {
            // The viewer is notified first, whatever the outcome, so its refresh or load-more
            // state can finish.
            NoticeIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the failed layout; a failed refresh or
                // load-more leaves the list shown and only shows a toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(1, LoadState.Failed);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var list = (cmd.Model as PagedList<NoticeModel>).Items;
                switch (cmd.HandleType)
                {
                    // An empty first page still ends in the success layout, with a toast shown on
                    // an empty list.
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(1, LoadState.Success);
                        _listModel.Reset();
                        if (list == null || list.Count == 0)
                        {
                            ToastMessage("暂无通知列表");
                            break;
                        }
                        _listModel.AddNotice(list);

                        break;
                    // Refresh replaces the list, while IncreaseLoad below appends to it.
                    case HandleType.Refresh:

                        _listModel.Reset();
                        _listModel.AddNotice(list);
                        break;
                    case HandleType.IncreaseLoad:

                        _listModel.AddNotice(list);
                        break;
                }
            }
        }
        #endregion

        private void ShowNoticeListGrid(bool visible)
        {
            NoticeIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// ShowLoadStateLayout passes true for Loading and false for Failed; null leaves the
        /// waiting control's state unchanged and only changes its visibility.
        /// </summary>
        private void ShowLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                NoticeListLoadWaiting.SetLayoutState(loading.Value);
            }
            NoticeListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region 加载状态布局

        /// <summary>
        /// Step 0 switches the compose area against the class-list waiting control; any other step
        /// switches the notice list against its waiting control.
        /// </summary>
        private void ShowLoadStateLayout(int step, LoadState state)
        {
            if (step == 0)
            {
                switch (state)
                {
                    case LoadState.Loading:
                        ShowContentGrid(false);
                        ShowClassListLoadWaiting(true, true);
                        break;       
                    case LoadState.Failed:
                        ShowContentGrid(false);
                        ShowClassListLoadWaiting(true, false);
                        break;               
                    case LoadState.Success: 
                        ShowContentGrid(true);
                        ShowClassListLoadWaiting(false);
                        break;
                }
                
            }
            else
            {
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
        }
        #endregion

        #region 弹出Toast
        /// <summary>
        /// Toasts here are shown over ContentGrid, while the class-list failure and send failure
        /// use Toaster.Toast(this, ...) instead.
        /// </summary>
        private void ToastMessage(string message)
        {
            Toaster.Toast(message, ContentGrid);
        }
        #endregion

        private void ShowContentGrid(bool visible)
        {
            ContentGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowClassListLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                ClassListLoadWaiting.SetLayoutState(loading.Value);
            }
            ClassListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnTryLoadClassList()
        {
            ShowLoadStateLayout(0, LoadState.Loading);
            PostNewGetNoticeClassListCommand(_guid);
        }
        /// <summary>
        /// The picker gets both the full list and the current selection. Cancel keeps the
        /// selection; otherwise it is replaced and the label is rebuilt.
        /// </summary>
        private void ClassListButton_OnClick(object sender, RoutedEventArgs e)
        {
            var result = NoticeClassListWindow.Show(_classList, _selectClassList);
            if (result.Cancel)
            {
                return;
            }

            _selectClassList = result.Items;
            var classNames = _selectClassList.Select(t => t.Name).ToList();
            string temp = string.Join(";", classNames);
            ClassListTextBlock.Text = temp;
        }

        #endregion

        #region 管理通知

        /// <summary>
        /// Multiple selection is used only while editing for deletion.
        /// </summary>
        private void ChangeNoticeListBoxSelectionMode(bool multi)
        {
            NoticeIncrementalViewer.IncreaseListBox.SelectionMode = multi
                ? SelectionMode.Multiple
                : SelectionMode.Single;
        }

        private void ClearNoticeListSelected()
        {
            NoticeIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Entering edit mode clears any earlier single selection so only items picked for deletion
        /// are counted.
        /// </summary>
        private void NoticeNewEditBar_OnEdit()
        {
            ChangeNoticeListBoxSelectionMode(true);
            ClearNoticeListSelected();
        }

        private void NoticeNewEditBar_OnFinish()
        {
            ChangeNoticeListBoxSelectionMode(false);
        }

        /// <summary>
        /// On Yes the list shows its loading state while the delete runs; on No the list goes back
        /// to single selection.
        /// </summary>
        private void NoticeNewEditBar_OnDelete()
        {
            if (MessageBox.Show(Application.Current.MainWindow, "所有选中的通知都会被删除。\n确定要删除吗？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ShowLoadStateLayout(1, LoadState.Loading);
                PostDeleteNoticeCommand();
            }
            else
                ChangeNoticeListBoxSelectionMode(false);
        }

        /// <summary>
        /// While editing, refresh and load-more are turned off so the list cannot change under the
        /// current selection.
        /// </summary>
        private void NoticeNewEditBar_OnEditStateChanged(NewEditBar.ToolbarState state)
        {
            if (state == NewEditBar.ToolbarState.Editing)
            {
                NoticeIncrementalViewer.CanRefresh = false;
                NoticeIncrementalViewer.CanIncrease = false;   
            }
            else
            {
                NoticeIncrementalViewer.CanRefresh = true;
                NoticeIncrementalViewer.CanIncrease = true;
            }
        }

        #region 删除选中的通知

        private void PostDeleteNoticeCommand()
        {
            // With nothing selected no request is sent, and the success layout is restored to undo
            // the loading state set by the delete handler.
            var selections = NoticeIncrementalViewer.IncreaseListBox.SelectedItems;
            if (selections == null || selections.Count == 0)
            {
                ShowLoadStateLayout(1, LoadState.Success);
                return;
            }

            // Each selected item is cast to NoticeInfos and its Id is collected.
            var idList = selections.Cast<object>()
                .Select(t => t as NoticeInfos)
                .Select(item => item.Id)
                .ToList();

            var cmd = new CommandOfDeleteNotice
            {
                DeliveryParam = new DeleteNoticeParams
                {
                    NoticeIdList = idList
                }
            };
            cmd.NotifyResult += DeleteNotice_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// After a successful delete the list is reloaded from page 1 as a FirstLoad, without the
        /// viewer reset that LoadFirstNotifyListData performs.
        /// </summary>
        private void DeleteNotice_NotifyResult(Command cmd)
        {
            ShowLoadStateLayout(1, LoadState.Success);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                PostNewLoadNoticeListCommand(HandleType.FirstLoad, _teacherId, _classId, _guid, 1, _listModel.OnePageSize);
            }

            // Both outcomes return the list to single selection.
            ChangeNoticeListBoxSelectionMode(false);
        }
        #endregion

        #region 选择状态改变处理

        /// <summary>
        /// The delete count on the toolbar is updated only while it is in the editing state.
        /// </summary>
        private void NoticeIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (NoticeNewEditBar.State == NewEditBar.ToolbarState.Editing)
            {
                NoticeNewEditBar.WillDeleteCount = NoticeIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }
        #endregion
        #endregion

        #region 完成事件

        public event CompleteEventHandle Complete;

        /// <summary>
        /// The handler is copied to a local first so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnComplete()
        {
            CompleteEventHandle handler = Complete;
            if (handler != null) handler();
        }

        #endregion
    }
}
