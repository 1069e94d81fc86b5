/*
 * Shows a paged, searchable list of classes for the message centre and turns a selection into a
 * messaging session. Page loads go out as commands through BusinessCommandManager. Their results
 * go to the incremental viewer and are applied to _listViewModel according to the command's
 * HandleType. Selecting a class starts _timer, and its tick either creates a team for a class
 * without a GroupId or, when one exists, raises SelectClassMsg and checks permission. A failed or
 * denied permission check raises RemoveClassMsg and reloads the list from page 1. Config must be
 * called by the host: it sets the control that is blocked during team creation, and its first call
 * performs the initial load.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.GlobalInterface;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Util.Paged;

namespace VeldaRel.Pages.MsgCenter
{
    /// <summary>
    /// ClassMsgControl.xaml 的交互逻辑
    /// </summary>
    public partial class ClassMsgControl
    {
        public delegate void SelectClassMsgEventHandle(NEClassListItemViewModel item);

        /// <summary>
        /// The handler's return value decides whether the team session is deleted after a
        /// permission denial.
        /// </summary>
        public delegate bool RemoveClassMsgEventHandle(int classId, string error);

        private MessageCenterControl _control;

        /// <summary>
        /// Makes Config trigger the initial load only on its first call.
        /// </summary>
        private bool _config;
        private readonly NEClassListViewModel _listViewModel = new NEClassListViewModel();

        /// <summary>
        /// Last search keyword, reused by refresh and increase loads so that paging stays within
        /// the same search.
        /// </summary>
        private string _keyword;

        private readonly DelayTimer _timer = new DelayTimer(200);
        /// <summary>
        /// Currently selected item. It is compared by reference to ignore repeat clicks, and it is
        /// cleared by Config so that a later click on the same item counts again.
        /// </summary>
        private NEClassListItemViewModel _itemViewModel;

        public ClassMsgControl()
        {
            InitializeComponent();

            ClassListIncrementalViewer.DataContext = _listViewModel;

            _timer.TimerTick += _delay_TimerTick;
        }

        /// <summary>
        /// Acts on whichever item is selected when the tick runs. For an empty GroupId a team is
        /// created first, and selection plus the permission check happen in
        /// NECreateTeam_NotifyResult. Otherwise the item is selected at once, and an NESign of 1
        /// also posts a member update.
        /// </summary>
        private bool _delay_TimerTick()
        {
            if (string.IsNullOrWhiteSpace(_itemViewModel.GroupId))
            {
                PostNewNECreateTeam(_itemViewModel.ClassId);
            }
            else
            {
                OnSelectClassMsg(_itemViewModel);

                PostNewNEClassIsHavePermiss(_itemViewModel.ClassId, _itemViewModel.GroupId);

                if (_itemViewModel.NESign == 1)
                {
                    PostNewNEUpdateGroupMembers(_itemViewModel.ClassId);
                }
            }

            return true;
        }

        public void Config(MessageCenterControl control)
        {
            _control = control;
            // Reset on every call, even though the list load below only happens once.
            _itemViewModel = null;

            if (_config)
            {
                return;
            }

            _config = true;

            Search(string.Empty);
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        private void ToSearch()
        {
            // The text is trimmed, so a box holding only spaces searches with an empty keyword,
            // like the initial load.
            string keyword = KeywordTextBox.Text.Trim();

            Search(keyword);
        }

        private void Search(string keyword)
        {
            _keyword = keyword;
            FirstLoadClassList();
        }

        public void RemoveNoPermissClass()
        {
            FirstLoadClassList();
        }

        private void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            NEClassListItemViewModel itemViewModel = sender.Content as NEClassListItemViewModel;
            if (itemViewModel == null)
                return;

            // Clicking the already selected item does not restart the timer or repeat the
            // permission check.
            if (_itemViewModel == itemViewModel)
            {
                return;
            }

            _itemViewModel = itemViewModel;

            _timer.Start();
        }

        public event SelectClassMsgEventHandle SelectClassMsg;

        protected virtual void OnSelectClassMsg(NEClassListItemViewModel item)
        {
            // Copying the delegate to a local keeps the null check and the call consistent if a
            // subscriber is removed in between.
            SelectClassMsgEventHandle handler = SelectClassMsg;

            if (handler != null)
            {
                handler(item);
            }
        }

        public event RemoveClassMsgEventHandle RemoveClassMsg;

        protected virtual bool OnRemoveClassMsg(int classId, string error)
        {
            // With no subscriber nothing counts as removed, so no team session is deleted.
            if (RemoveClassMsg == null)
            {
                return false;
            }

            bool isRemove = RemoveClassMsg(classId, error);
            return isRemove;
        }

        private void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshLoadClassList();
                    break;
                case LoadAction.Increase:
                    IncreaseLoadClassList();
                    break;
            }
        }

        /// <summary>
        /// Only the first load shows the full waiting layout. Refresh and increase rely on the
        /// viewer's own Notify feedback.
        /// </summary>
        private void FirstLoadClassList()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewLoadNEClassListCommand(HandleType.FirstLoad, 1, _listViewModel.OnePageSize,_keyword);
        }

        private void RefreshLoadClassList()
        {
            PostNewLoadNEClassListCommand(HandleType.Refresh, 1, _listViewModel.OnePageSize,_keyword);
        }

        private void IncreaseLoadClassList()
        {
            // Requests the page after the last loaded one. If PageIndex is 2, page 3 of
            // OnePageSize items is fetched with the same keyword.
            PostNewLoadNEClassListCommand(HandleType.IncreaseLoad, _listViewModel.PageIndex + 1, _listViewModel.OnePageSize,_keyword);
        }

        private void OnTryLoadClassList()
        {
            FirstLoadClassList();
        }

        /// <summary>
        /// The HandleType travels with the command, so one shared result handler knows whether to
        /// reset or append.
        /// </summary>
        private void PostNewLoadNEClassListCommand(HandleType type, int pageIndex, int pageSize, string keyword = "")
        {
            var cmd = new CommandOfLoadNEClassList()
            {
                HandleType = type,
                DeliveryParam = new NEClassParams() { AccountId = App.UserConfigInfos().Id, PageIndex = pageIndex, PageSize = pageSize, KeyWord = keyword }
            };

            cmd.NotifyResult += LoadNEClassList_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void LoadNEClassList_NotifyResult(Command cmd)
        {
            // The viewer is notified first on every outcome, so its refresh or increase indicator
            // ends even on failure.
            ClassListIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the failed layout. Failed refresh or
                // increase loads keep the current list and just toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var pagedList = (PagedList<NEClassListModel>)cmd.Model;
                var listItems = pagedList.Items;

                switch (cmd.HandleType)
                {
                    // A first load replaces the list. If it is empty and no keyword was used,
                    // OpenClassWindow is shown. With a keyword, a toast is shown instead and the
                    // list stays empty.
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(LoadState.Success);
                        _listViewModel.Reset();

                        var param = ((NEClassParams)cmd.DeliveryParam);
                        if (listItems == null || listItems.Count == 0)
                        {
                            if (string.IsNullOrWhiteSpace(param.KeyWord))
                            {
                                OpenClassWindow.Show(Application.Current.MainWindow);
                            }
                            else
                            {
                                ToastMessage("没有找到内容");
                            }
                            break;
                        }

                        _listViewModel.Add(listItems);

                        break;
                    // Refresh always replaces the list contents and then applies the same
                    // empty-result handling as a first load.
                    case HandleType.Refresh:
                        _listViewModel.Reset();
                        _listViewModel.Add(listItems);

                        var param1 = ((NEClassParams)cmd.DeliveryParam);
                        if (listItems == null || listItems.Count == 0)
                        {
                            if (string.IsNullOrWhiteSpace(param1.KeyWord))
                            {
                                OpenClassWindow.Show(Application.Current.MainWindow);
                            }
                            else
                            {
                                ToastMessage("没有找到内容");
                            }
                        }
                        break;
                    case HandleType.IncreaseLoad:
                        // Increase only appends, keeping earlier pages.
                        _listViewModel.Add(listItems);
                        break;
                }
            }
        }

        /// <summary>
        /// Loading and Failed both show the waiting layout, differing only in its layout state.
        /// Success hides it.
        /// </summary>
        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowClassListLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowClassListLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowClassListLoadWaiting(false);
                    break;
            }
        }

        private void ShowClassListLoadWaiting(bool visible, bool? loading = null)
        {
            // A null loading leaves the layout state as it is; team creation uses this to toggle
            // visibility alone.
            if (loading != null)
            {
                ListLoadWaiting.SetLayoutState(loading.Value);
            }

            ListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The group id is carried in Tag so the result handler can delete the matching team
        /// session.
        /// </summary>
        private void PostNewNEClassIsHavePermiss(int classId, string accId)
        {
            var cmd = new CommandOfNEClassIsHavePermiss()
            {
                UriParam = new NEClassPermissParams()
                {
                    ClassId = classId,
                    AccountId = App.UserConfigInfos().Id
                },
                Tag = accId
            };

            cmd.NotifyResult += NEClassIsHavePermiss_NotifyResult;

            BackgroudCommandManger.Start(cmd);
        }

        /// <summary>
        /// Runs on the background command path. A request failure is logged and reported as a
        /// removal with the error text. A successful check that denies permission reports removal
        /// with NoPermissionHint, deletes the team session only if a subscriber confirmed removal,
        /// and then reloads the list from page 1 in either case.
        /// </summary>
        private void NEClassIsHavePermiss_NotifyResult(Command cmd)
        {
            var param = (NEClassPermissParams)cmd.UriParam;

            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEClassIsHavePermiss Error:" + cmd.GetErrorMessage());

                OnRemoveClassMsg(param.ClassId, cmd.GetErrorMessage());
            }
            else
            {
                var model = (NEAccountClassModel)cmd.Model;

                if (!model.ClassHavePermiss)
                {
                    if (OnRemoveClassMsg(model.ClassId, SiteConst.NoPermissionHint))
                    {
                        string accId = (string)cmd.Tag;
                        WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeTeam, accId);
                    }

                    FirstLoadClassList();
                }
            }
        }

        private void ToastMessage(string message)
        {
            // Toasts are dropped while the control is collapsed, so background results do not pop
            // up messages over another view.
            if (Visibility == Visibility.Collapsed)
            {
                return;
            }
            Toaster.Toast(this, message, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        private void PostNewNECreateTeam(int classId)
        {
            // The host is made unclickable and the waiting layout is shown until
            // NECreateTeam_NotifyResult restores both.
            if (_control != null)
            {
                _control.IsHitTestVisible = false;
            }

            ShowClassListLoadWaiting(true);

            var cmd = new CommandOfNECreateTeam()
            {
                UriParam = new NEClassPermissParams()
                {
                    ClassId = classId,
                    AccountId = App.UserConfigInfos().Id
                }
            };

            cmd.NotifyResult += NECreateTeam_NotifyResult;

            BusinessCommandManager.Start(cmd);
        }

        private void NECreateTeam_NotifyResult(Command cmd)
        {
            // Hit testing and the waiting layout are restored before the result is checked, so a
            // failure does not leave the host blocked.
            if (_control != null)
            {
                _control.IsHitTestVisible = true;
            }

            ShowClassListLoadWaiting(false);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var param = (NEClassPermissParams)cmd.UriParam;
                // The new GroupId is applied only if the same class is still selected, so a late
                // reply does not alter a different selection.
                if (_itemViewModel != null && param.ClassId == _itemViewModel.ClassId)
                {
                    _itemViewModel.GroupId = (string)cmd.Model;

                    //邀请成员必须要等GroupId存在的时候写入
                    PostNewNEClassIsHavePermiss(param.ClassId, _itemViewModel.GroupId);

                    OnSelectClassMsg(_itemViewModel);
                }
            }
        }

        private void PostNewNEUpdateGroupMembers(int classId)
        {
            var cmd = new CommandOfNEUpdateGroupMembers()
            {
                UriParam = new NEClassPermissParams()
                {
                    ClassId = classId,
                    AccountId = App.UserConfigInfos().Id
                }
            };

            cmd.NotifyResult += NEUpdateGroupMembers_NotifyResult;

            BackgroudCommandManger.Start(cmd);
        }

        /// <summary>
        /// A failure is only logged and leaves NESign at 1, so the next selection of that class
        /// posts the update again. On success every list item with that ClassId is cleared to 0.
        /// </summary>
        private void NEUpdateGroupMembers_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEUpdateGroupMembers Error:" + cmd.GetErrorMessage());
            }
            else
            {
                var param = (NEClassPermissParams)cmd.UriParam;

                foreach (var item in _listViewModel.Items)
                {
                    if (item.ClassId == param.ClassId)
                    {
                        item.NESign = 0;
                    }
                }
            }
        }
    }
}
