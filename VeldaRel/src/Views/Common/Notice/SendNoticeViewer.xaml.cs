/*
 * Implements a WPF panel for writing a notice to one or more classes and for browsing and
 * batch-deleting the notices already sent. Show resets the panel's state and requests the classes
 * allowed for the given guid. When that result arrives, the target classes are preselected and the
 * first page of the notice list is requested. Sending checks the text, the class selection and the
 * notice type, then posts an add-notice command and raises Complete on success. The incremental
 * viewer's refresh and load-more actions, and the reload after a delete, all go through one load
 * command whose HandleType decides how the result is merged into the list model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.ViewModel.Account;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.Views.Common.Notice
{
    /// <summary>
    /// 发送通知
    /// </summary>
    public partial class SendNoticeViewer
    {
        #region 全局变量

        /// <summary>
        /// Every class returned by the class-list command; it is passed to NoticeClassListWindow as
        /// the set of choices.
        /// </summary>
        private IList<NoticeClassListModel> _classList;

        /// <summary>
        /// Classes the notice will go to: their Ids become the comma-joined ClassIds and their
        /// names the semicolon-joined text in ClassListTextBlock.
        /// </summary>
        private IList<NoticeClassListModel> _selectClassList;

        //老师ID
        private int _teacherId;

        /// <summary>
        /// Backing data for NoticeListGrid; its OnePageSize and PageIndex set the page requested by
        /// every load command.
        /// </summary>
        private readonly NoticeListViewModel _listModel = new NoticeListViewModel();

        /// <summary>
        /// Guards the Loaded handler, since WPF can raise Loaded more than once, so the combo box
        /// source is built only on the first one.
        /// </summary>
        private bool _loaded;

        //当前科目
        private int _subjectId;

        //当前班级
        private int _classId;

        //Guid
        private string _guid;

        /// <summary>
        /// When true, the type is fixed to the current subject and all returned classes are
        /// selected; when false, only the class matching _classId is preselected and the type comes
        /// from the combo box.
        /// </summary>
        private bool _isCourseNotice;

        #endregion

        #region 订阅事件

        /// <summary>
        /// Raised after a successful send and by Cancel, so the owner gets the same signal either
        /// way.
        /// </summary>
        public event CompleteEventHandle Complete;

        protected virtual void OnComplete()
        {
            if (Complete != null)
            {
                Complete();
            }
        }

        #endregion

        #region Methods Of Constructor

        /// <summary>
        /// Caps typed input at SiteConst.MaxNoticeLength and leaves filling the combo box until the
        /// control is first loaded.
        /// </summary>
        public SendNoticeViewer()
        {
            InitializeComponent();
            NoticeListGrid.DataContext = _listModel;

            ContenTextBox.MaxLength = SiteConst.MaxNoticeLength;
            Loaded += (sender, args) => SendNoticeViewer_Loaded();
        }

        private void SendNoticeViewer_Loaded()
        {
            if (_loaded) return;

            _loaded = true;

            SetNoticeTypeSource();
        }
        #endregion

        #region 设置控件显示内容

        private void SetNoticeTypeSource()
        {
            // The Id 0 entry stands for a class notice: SendNotice maps Id 0 to NoticeType.Class
            // and any other Id to NoticeType.Subject with that Id as the subject.
            var list = new List<SubjectInfoModel> {new SubjectInfoModel {Id = 0, Name = "班级"}};

            // With no teacher subjects, the combo box offers only the class entry.
            if (PublicBusiness.TeacherSubjectList != null)
            {
                list.AddRange(PublicBusiness.TeacherSubjectList);
            }

            NoticeTypeComboBox.ItemsSource = list;
        }

        #endregion

        #region 更新控件显示内容.
        /// <summary>
        /// 显示.
        /// </summary>
        /// <param name="className">班级名称.</param>
        /// <param name="subjectId"></param>
        /// <param name="classId"></param>
        /// <param name="teacherId"></param>
        /// <param name="guid"></param>
        /// <param name="isCourseNotice"></param>
        public void Show(int classId, string className, int teacherId, int subjectId, string guid, bool isCourseNotice)
        {
            // Clearing the text also raises TextChanged, which resets the remaining-count label.
            ContenTextBox.Text = string.Empty;

            _teacherId = teacherId;

            _subjectId = subjectId;

            _guid = guid;

            _classId = classId;

            _isCourseNotice = isCourseNotice;

            // 重置列表.
            _listModel.Reset();

            // Fresh lists keep the previous Show's selection from carrying over; they stay empty
            // until the class list arrives, so sending before then is refused by the empty-class
            // check.
            _selectClassList = new List<NoticeClassListModel>();

            _classList = new List<NoticeClassListModel>();

            UpdateLayout(isCourseNotice, className);

            // The notice list is requested only from the class-list result handler, after a
            // successful load.
            PostNewGetNoticeClassListCommand(guid);
        }

        /// <summary>
        /// In course mode the class text stays blank until the class list arrives and the type is
        /// locked to the subject name; otherwise the passed class name shows and the type starts at
        /// the class entry.
        /// </summary>
        private void UpdateLayout(bool isCourseNotice, string className)
        {
            if (isCourseNotice)
            {
                ClassListTextBlock.Text = string.Empty;
                NoticeTypeComboBox.Text = PublicBusiness.GetSubjectName(_subjectId);
                NoticeTypeComboBox.IsEnabled = false;
            }
            else
            {
                ClassListTextBlock.Text = className;
                NoticeTypeComboBox.Text = "班级";
                NoticeTypeComboBox.IsEnabled = true;
            }

        }

        #endregion

        #region Methods Of Command

        /// <summary>
        /// 获取班级通通通知发送名单.
        /// </summary>
        /// <param name="guid"></param>
        private void PostNewGetNoticeClassListCommand(string guid)
        {
            // Hides the content grid and shows the waiting control until the result handler sets
            // another state.
            ShowContentLayout(LoadState.Loading);

            // The teacher id sent here comes from UserConfigInfos, not from the teacherId given to
            // Show.
            var cmd = new CommandOfGetNoticeClassListByGuid
            {
                UriParam = new GetNoticeClassListParams
                {
                    TeacherId = UserConfigInfos.Instance().Id,
                    Guid = guid
                }
            };

            cmd.NotifyResult += GetNoticeClassList_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// A failure switches the class area to the Repeat state and stops there; a success shows
        /// the content grid and always goes on to load the notice list, even when no classes came
        /// back.
        /// </summary>
        private void GetNoticeClassList_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ShowContentLayout(LoadState.Repeat);

                Toaster.Toast(this, cmd.GetErrorMessage());
            }
            else
            {
                ShowContentLayout(LoadState.Complete);

                //发送列表.
                var list = (IList<NoticeClassListModel>)cmd.Model;

                // With an empty list the selection stays empty and ClassListTextBlock keeps what
                // UpdateLayout put there.
                if (list.Count <= 0)
                {
                    const string message = "可发送通知班级列表为0";

                    ToastMessage(message);
                }
                else
                {
                    var classListText = GetClassListText(list);

                    ClassListTextBlock.Text = classListText;
                }

                ShowNoticeListLayout(LoadState.Loading);

                LoadFirstNotifyListData();
            }
        }

        // 获取班级列表显示.
        private string GetClassListText(IList<NoticeClassListModel> list)
        {
            // In course mode the whole result becomes the selection, and it is the same list
            // instance that is stored in _classList below.
            if (_isCourseNotice)
            {
                _selectClassList = list;
            }
            else
            {
                // The break keeps only the first class with a matching Id. For example, with Ids
                // 3, 5 and 7 and _classId 5, only class 5 is selected; with no match the selection
                // stays empty and the text is "".
                foreach (var item in list.Where(t => t.Id == _classId))
                {
                    _selectClassList.Add(item);

                    break;
                }
            }


            _classList = list;

            IList<string> classList = _selectClassList.Select(t => t.Name).ToList();

            // For example, the names "A" and "B" give "A;B".
            var classText = string.Join(";", classList);

            return classText;
        }

        /// <summary>
        /// 发送通知.
        /// </summary>
        /// <param name="content"></param>
        /// <param name="type"></param>
        /// <param name="subjectId"></param>
        /// <param name="classIds"></param>
        /// <param name="tearcherId"></param>
        /// <param name="guid"></param>
        private void PostNewSendNoticeCommand(string content, NoticeType type, int subjectId, string classIds, int tearcherId, string guid)
        {
            // Packs the send arguments into the delivery parameters, with the NoticeType enum sent
            // as its int value.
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
        /// A failure keeps the typed text so the user can try again; a success clears it, shows a
        /// toast and raises Complete.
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

        #region UI相关的逻辑

        /// <summary>
        /// Closes through the same Complete event as a successful send, without sending anything.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            OnComplete();
        }

        private void ContenTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // With a limit of 200 and 150 characters typed, the label reads "还能输入50字".
            var remainingCount = SiteConst.MaxNoticeLength - ContenTextBox.Text.Length;

            ContenRemainingTextBlock.Text = "还能输入" + remainingCount + "字";
        }

        private void OnSend(object sender, RoutedEventArgs e)
        {
            SendNotice();
        }

        /// <summary>
        /// 发送.
        /// </summary>
        private void SendNotice()
        {
            // Checks run in order: blank text, then length, then class selection, then type. Each
            // check stops at its toast.
            if (string.IsNullOrWhiteSpace(ContenTextBox.Text))
            {
                ToastMessage("内容不能为空。");
                return;
            }

            // Length is checked on the untrimmed text, although the trimmed text is what gets
            // sent.
            if (SiteConst.MaxNoticeLength - ContenTextBox.Text.Length < 0)
            {
                ToastMessage("内容字数超出范围。");
                return;
            }

            if (_selectClassList.Count <= 0)
            {
                const string msg = "课件通知时发送班级列表不能为空。";

                ToastMessage(msg);

                return;
            }

            // For example, selected classes 3 and 7 give "3,7".
            var classIds = _selectClassList.Select(t => t.Id).ToList();

            var classIdStr = string.Join(",", classIds);

            NoticeType type;

            int itemId;

            if (_isCourseNotice)
            {
                type = NoticeType.Subject;
                itemId = _subjectId;
            }
            else
            {
                // SelectedItem is null when no entry of the combo box is selected.
                var temp = (SubjectInfoModel)NoticeTypeComboBox.SelectedItem;

                if (temp == null)
                {
                    ToastMessage("通知类型没选择。");

                    return;
                }

                // The class entry sends itemId 0; a subject entry sends its own Id as the subject
                // id.
                type = (temp.Id == 0) ? NoticeType.Class : NoticeType.Subject;

                itemId = temp.Id;
            }

            PostNewSendNoticeCommand(ContenTextBox.Text.Trim(), type, itemId, classIdStr,
                _teacherId, _guid);
        }

        /// <summary>
        /// Retries the class-list request with the guid stored by the last Show.
        /// </summary>
        private void OnTryLoadClassList()
        {
            PostNewGetNoticeClassListCommand(_guid);
        }

        /// <summary>
        /// Opens the picker with every class and the current selection; a cancel leaves both the
        /// selection and the text unchanged.
        /// </summary>
        private void ClassListButton_OnClick(object sender, RoutedEventArgs e)
        {
            var result = NoticeClassListWindow.Show(_classList, _selectClassList);

            if (result.Cancel)
                return;

            _selectClassList = result.Items;

            IList<string> classList = _selectClassList.Select(t => t.Name).ToList();

            var classText = string.Join(";", classList);

            ClassListTextBlock.Text = classText;
        }

        #endregion

        #region UI相关的逻辑

        #region 加载Notify列表

        // 第一次加载.
        private void LoadFirstNotifyListData()
        {
            // Resets the viewer before requesting page 1, so it starts again from the first page.
            NoticeIncrementalViewer.Reset();

            // Pages are 1-based: first load and refresh ask for page 1, and load-more asks for
            // PageIndex + 1, so PageIndex 2 asks for page 3.
            PostNewLoadNoticeListCommand(HandleType.FirstLoad, _teacherId, _classId, _guid,
                1, _listModel.OnePageSize);
        }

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

        /// <summary>
        /// Retry after a failed first load: shows the loading state again and repeats the
        /// first-page request.
        /// </summary>
        private void OnTryLoad()
        {
            ShowNoticeListLayout(LoadState.Loading);

            LoadFirstNotifyListData();
        }

        // 刷新.
        private void RefreshNoticeList()
        {
            PostNewLoadNoticeListCommand(HandleType.Refresh, _teacherId, _classId, _guid,
                1, _listModel.OnePageSize);
        }

        // 加载更多的.
        private void IncreaseNoticeList()
        {
            PostNewLoadNoticeListCommand(HandleType.IncreaseLoad, _teacherId, _classId, _guid,
                _listModel.PageIndex + 1, _listModel.OnePageSize);
        }

        // 通用的加载Notice.
        private void PostNewLoadNoticeListCommand(HandleType type, int teacherId, int classId, string guid,
            int pageIndex, int pageSize)
        {
            // HandleType travels with the command and is read back in LoadNoticeList_NotifyResult
            // to choose how the page is merged.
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

        /// <summary>
        /// The viewer is told the outcome of every result before merging, whatever the HandleType.
        /// </summary>
        private void LoadNoticeList_NotifyResult(Command cmd)
        {
            NoticeIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the Repeat state; a failed refresh or
                // load-more just shows a toast and keeps the current items.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowNoticeListLayout(LoadState.Repeat);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The result model is a PagedList<NoticeModel>, and only its Items are used.
                var result = ((PagedList<NoticeModel>)cmd.Model);

                var list = result.Items;

                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:

                        ShowNoticeListLayout(LoadState.Complete);

                        // A first load replaces the list and shows a toast when the page is empty;
                        // a refresh also replaces it but adds the page without a null check; a
                        // load-more appends.
                        _listModel.Reset();

                        if (list == null || list.Count == 0)
                        {
                            ToastMessage("暂无通知列表");
                        }
                        else
                        {
                            _listModel.AddNotice(list);
                        }

                        break;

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

        private void ShowNoticeListGrid(bool visible)
        {
            NoticeIncrementalViewer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The content grid is visible only in the Complete state; in every other state the waiting
        /// control shows the state instead.
        /// </summary>
        private void ShowContentLayout(LoadState state)
        {
            ShowContentGrid(state == LoadState.Complete);

            ClassListLoadWaiting.State = state;
        }

        /// <summary>
        /// Does the same for the notice list: the viewer is visible only when the state is
        /// Complete.
        /// </summary>
        private void ShowNoticeListLayout(LoadState state)
        {
            ShowNoticeListGrid(state == LoadState.Complete);

            NoticeListLoadWaiting.State = state;
        }

        /// <summary>
        /// Toasts anchored to ContentGrid, while the command failures in the class-list and send
        /// handlers toast on the panel itself.
        /// </summary>
        private void ToastMessage(string message)
        {
            Toaster.Toast(message, ContentGrid);
        }

        private void ShowContentGrid(bool visible)
        {
            ContentGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region 列表区域批量编辑功能

        // 设置列表是否可以多选.
        private void ChangeNoticeListBoxSelectionMode(bool multi)
        {
            NoticeIncrementalViewer.IncreaseListBox.SelectionMode = multi ? SelectionMode.Multiple : SelectionMode.Single;
        }

        // 清空选择.
        private void ClearNoticeListSelected()
        {
            // SelectedIndex -1 clears every selected item, including in Multiple mode.
            NoticeIncrementalViewer.IncreaseListBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Starting an edit clears the selection so the delete count starts from zero.
        /// </summary>
        private void NoticeNewEditBar_OnEdit()
        {
            // 编辑状态下使用多选，
            ChangeNoticeListBoxSelectionMode(true);

            // 清空一次选择.
            ClearNoticeListSelected();
        }

        private void NoticeNewEditBar_OnFinish()
        {
            // 退出编辑时重置为单选.
            ChangeNoticeListBoxSelectionMode(false);
        }

        /// <summary>
        /// Asks for confirmation, then shows the loading state, posts the delete and returns the
        /// edit bar to its reset state.
        /// </summary>
        private void NoticeNewEditBar_OnDelete()
        {
            const string content = "所有选中的通知都会被删除。" + "\n" + "确定要删除吗？";

            var result = MessageBox.Show(Application.Current.MainWindow, content, "提示", MessageBoxButton.YesNo);

            if (result != MessageBoxResult.Yes)
                return;

            ShowNoticeListLayout(LoadState.Loading);

            PostDeleteNoticeCommand();

            NoticeNewEditBar.Reset();
        }

        /// <summary>
        /// Refresh and load-more are disabled while editing, so the list cannot be reloaded while
        /// items are being picked.
        /// </summary>
        private void NoticeNewEditBar_OnEditStateChanged(ToolbarState state)
        {
            // 设置IncrementalLoad的交互性
            if ((state == ToolbarState.Editing))
            {
                NoticeIncrementalViewer.CanRefresh = false;
                NoticeIncrementalViewer.CanIncrease = false;
            }
            else
            {
                // 不在编辑状态下可进行交互.
                NoticeIncrementalViewer.CanRefresh = true;
                NoticeIncrementalViewer.CanIncrease = true;
            }
        }

        // 发送删除的命令.
        private void PostDeleteNoticeCommand()
        {
            // With nothing selected no command is sent and DeleteNotice_NotifyResult never runs,
            // so the list state is restored here.
            var selectedItems = NoticeIncrementalViewer.IncreaseListBox.SelectedItems;

            if (selectedItems == null || selectedItems.Count == 0)
            {
                ShowNoticeListLayout(LoadState.Complete);
                return;
            }

            // Selected items are cast to NoticeInfos and their Ids collected into the delete
            // request.
            var idList = selectedItems.Cast<object>().Select(t => t as NoticeInfos)
                .Select(item => item.Id).ToList();

            var cmd = new CommandOfDeleteNotice
            {
                DeliveryParam = new DeleteNoticeParams { NoticeIdList = idList }
            };

            cmd.NotifyResult += DeleteNotice_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Always restores the list state and single selection; after a successful delete it
        /// reloads page 1 as a FirstLoad, which resets the list model.
        /// </summary>
        private void DeleteNotice_NotifyResult(Command cmd)
        {
            ShowNoticeListLayout(LoadState.Complete);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // 加载一次最新的列表.

                // 在编辑状态下刷新数据，每次都是清空之前的选择状态.
                PostNewLoadNoticeListCommand(HandleType.FirstLoad, _teacherId, _classId, _guid,
                    1, _listModel.OnePageSize);
            }

            // 清除选择状态.
            ChangeNoticeListBoxSelectionMode(false);
        }

        /// <summary>
        /// The delete count on the edit bar follows the selection only while the bar is in the
        /// Editing state.
        /// </summary>
        private void NoticeIncrementalViewer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 编辑状态时改变这个显示的值.
            if (NoticeNewEditBar.State == ToolbarState.Editing)
            {
                NoticeNewEditBar.WillDeleteCount = NoticeIncrementalViewer.IncreaseListBox.SelectedItems.Count;
            }
        }

        #endregion

        #endregion
    }

    #region .delegate.

    /// <summary>
    /// Parameterless, so Complete carries no result; the owner learns only that the panel has
    /// finished.
    /// </summary>
    public delegate void CompleteEventHandle();

    #endregion

}
