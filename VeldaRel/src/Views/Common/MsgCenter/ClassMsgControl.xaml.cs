/*
 * Drives a searchable, paged list of classes or communication groups for a message center, with
 * the ClassGroupButton toggle choosing which kind is shown. Loads are sent as commands whose
 * NotifyResult callbacks fill the shared _listViewModel, and each tab keeps its own search
 * keyword. Clicking an item stores it in _itemViewModel and starts a delay timer. When the timer
 * ticks, a team is created if the item has no GroupId yet; otherwise SelectClassMsg is raised and
 * a background permission check runs. A failed or denied permission check raises RemoveClassMsg
 * and reloads the list. Config must be called before use, and only its first call triggers the
 * initial load.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using VeldaRel.Common.Other;
using VeldaRel.Common.Config;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Params;
using VeldaRel.Business.Model;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Business.Enum;
using VeldaRel.ViewModel.Ne;
using VeldaRel.Component.Control;
using VeldaRel.Common.Const;
using VeldaRel.Log;
namespace VeldaRel.Views.Common.MsgCenter
{
    public partial class ClassMsgControl
    {
        /// <summary>
        /// Shared by both tabs: every load callback resets or appends to this one view model, and
        /// the constructor binds it to the incremental viewer.
        /// </summary>
        private readonly NeClassListViewModel _listViewModel = new NeClassListViewModel();
        /// <summary>
        /// Holds the last submitted search text for the class tab. It is kept apart from
        /// _groupKeyword so switching tabs can restore each tab's own search.
        /// </summary>
        private string _keyword;
        private string _groupKeyword;
        /// <summary>
        /// Set by Config. Hit testing on it is turned off while a team is being created and turned
        /// back on in NECreateTeam_NotifyResult.
        /// </summary>
        private MessageCenterControl _control;
        /// <summary>
        /// Set on the first Config call so that later calls rebind the control without reloading
        /// the list.
        /// </summary>
        private bool _config;
        private readonly DelayTimer _timer = new DelayTimer(SiteConst.SelectInterval);
        /// <summary>
        /// The item last clicked, compared by reference in IncrementalViewer_OnClickItemChanged;
        /// the delay tick and team-creation callback act on it.
        /// </summary>
        private NeClassListItemViewModel _itemViewModel;
        public ClassMsgControl()
        {
            InitializeComponent();
            ClassListIncrementalViewer.DataContext = _listViewModel;
            // The tick handler reads _itemViewModel, so the timer is only started after a click
            // has set it.
            _timer.TimerTick += _delay_TimerTick;
        }

        /// <summary>
        /// Returns true on every path. An item whose GroupId is blank has no team yet, so a team is
        /// created for it (class or group variant by IsClass) and selection waits for
        /// NECreateTeam_NotifyResult.
        /// </summary>
        bool _delay_TimerTick()
        {
            if (string.IsNullOrWhiteSpace(_itemViewModel.GroupId))
            {
                if (_itemViewModel.IsClass)
                {
                    PostNewNeCreateTeam(_itemViewModel.ClassId);
                    return true;
                }
                else
                {
                    PostNewNeCreateTeamByGroup(_itemViewModel.ClassId);
                    return true;
                }
            }
            // Selection is raised before the permission result arrives. If the check later fails,
            // RemoveClassMsg is raised and the list reloads.
            OnSelectClassMsg(_itemViewModel);
            // GroupId travels as the command Tag, so the permission callback can delete that team
            // session.
            PostNewNeClassIsHavePermiss(_itemViewModel.ClassId,_itemViewModel.GroupId);
            // NeSign of 1 asks for a member update; both update callbacks set matching items back
            // to 0, so later selections skip it.
            if (_itemViewModel.NeSign == 1)
            {
                if (_itemViewModel.IsClass)
                    PostNewNeUpdateGroupMembers(_itemViewModel.ClassId);
                else
                    PostNewNeUpdateGroupMembersByGroup(_itemViewModel.ClassId);
            }
            return true;
        }
        /// <summary>
        /// _itemViewModel is cleared on every call, so clicking the previously selected item again
        /// restarts the timer instead of being ignored.
        /// </summary>
        public void Config(MessageCenterControl control)
        {
            _control = control;
            _itemViewModel = null;
            if (_config)
                return;
            _config = true;
            FirstLoadClassList();
        }

        private void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ToSearch();
            }
        }

        void ToSearch()
        {
            SetCurrentKeyword();
            FirstLoadClassList();
        }

        /// <summary>
        /// IsChecked is a nullable bool; both null and false count as the group tab.
        /// </summary>
        bool IsClassTab()
        {
            if (ClassGroupButton.IsChecked == true) return true;
            return false;
        }

        /// <summary>
        /// The trimmed text is stored only for the current tab; the other tab's keyword is left
        /// untouched.
        /// </summary>
        void SetCurrentKeyword()
        {
            if (IsClassTab())
                _keyword = KeywordTextBox.Text.Trim();
            else
                _groupKeyword = KeywordTextBox.Text.Trim();
        }

        string GetCurrentKeyword()
        {
            if (IsClassTab())
                return _keyword;
            return _groupKeyword;
        }

        /// <summary>
        /// Removal is done by reloading the first page from the server rather than editing the
        /// local list.
        /// </summary>
        public void RemoveNoPermissClass()
        {
            FirstLoadClassList();
        }

        /// <summary>
        /// A click on the item already held does nothing; any other item replaces the selection and
        /// starts the delay timer.
        /// </summary>
        void IncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            var v = sender.Content as NeClassListItemViewModel;
            if (v == null)
                return;
            if (_itemViewModel == v)
            {

            }
            else
            {
                _itemViewModel = v;
                _timer.Start();
            }
        }

        public delegate void SelectClassMsgEventHandle(NeClassListItemViewModel item);
        public event SelectClassMsgEventHandle SelectClassMsg;
        protected virtual void OnSelectClassMsg(NeClassListItemViewModel item)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list.
            var local = SelectClassMsg;
            if (local != null) local(item);
        }

        public delegate bool RemoveClassMsgEventHandle(int classId, string error);
        public event RemoveClassMsgEventHandle RemoveClassMsg;
        /// <summary>
        /// Returns false when nobody subscribes. The permission callback deletes the team session
        /// only when a handler returns true.
        /// </summary>
        protected virtual bool OnRemoveClassMsg(int classId, string error)
        {
            if (RemoveClassMsg == null)
            {
                return false;
            }
            return RemoveClassMsg(classId, error);
        }

        /// <summary>
        /// LoadAction values other than Refresh and Increase are ignored.
        /// </summary>
        void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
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

        void FirstLoadClassList()
        {
            ShowLoadStateLayout(LoadState.Loading);
            // The first load always requests page 1 and shows the loading layout; Refresh also
            // uses page 1 but without that layout.
            PostNewLoadNeClassListCommand(HandleType.FirstLoad, 1, _listViewModel.OnePageSize, GetCurrentKeyword());           
        }

        void RefreshLoadClassList()
        {
            PostNewLoadNeClassListCommand(HandleType.Refresh, 1, _listViewModel.OnePageSize, GetCurrentKeyword());            
        }

        void IncreaseLoadClassList()
        {
            // Requests the page after the current one, e.g. with PageIndex 2 this asks for page 3
            // with the same page size.
            PostNewLoadNeClassListCommand(HandleType.IncreaseLoad, _listViewModel.PageIndex + 1, _listViewModel.OnePageSize, GetCurrentKeyword());
        }

        void OnTryLoadClassList()
        {
            FirstLoadClassList();
        }

        /// <summary>
        /// The active tab picks both the command type and the callback, so a result is handled by
        /// the callback matching the tab that sent it.
        /// </summary>
        void PostNewLoadNeClassListCommand(HandleType type, int pageIndex, int pageSize,string keyword="")
        {
            if (IsClassTab())
            {
                var command = new CommandOfLoadNeClassList
                {
                    HandleType = type,
                    DeliveryParam = new NeClassParams
                    {
                        AccountId = UserConfigInfos.Instance().Id,
                        PageIndex = pageIndex,
                        PageSize = pageSize,
                        KeyWord = keyword
                    }
                };
                command.NotifyResult += LoadNEClassList_NotifyResult;
                BusinessCommandManager.Start(command);
            }
            else
            {
                var command = new CommandOfLoadNeClassListByGroup
                {
                    HandleType = type,
                    DeliveryParam = new NeClassParams
                    {
                        AccountId = UserConfigInfos.Instance().Id,
                        PageIndex = pageIndex,
                        PageSize = pageSize,
                        KeyWord = keyword
                    }
                };
                command.NotifyResult += LoadNEClassListByGroup_NotifyResult;
                BusinessCommandManager.Start(command); 
            }
        }

        void LoadNEClassList_NotifyResult(Command cmd)
        {
            // A result arriving after the user switched to the group tab is dropped, so it cannot
            // overwrite the other tab's list.
            if (!IsClassTab()) return;
            // The viewer is notified of the outcome before it is examined, so it hears about
            // failures too.
            ClassListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load shows the Repeat layout; failed refresh or paging just
                // shows the error toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            // A successful result's Model is cast to a paged list; only its Items are used.
            var list = ((PagedList<NeClassListModel>)cmd.Model).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    // On the first load, Reset runs before the empty check, so an empty result
                    // leaves the list cleared and returns without adding.
                    _listViewModel.Reset();
                    NeClassParams firstParams = (NeClassParams)cmd.DeliveryParam;
                    if(list == null || list.Count == 0)
                    {
                        if (string.IsNullOrWhiteSpace(firstParams.KeyWord))
                        {
                            ToastMessage(SiteConst.NoHadClassInMsgCenter);
                        }
                        else
                        {
                            // With a keyword, an empty result gets the not-found text instead of
                            // the no-class hint.
                            ToastMessage("没有找到内容");
                        }
                        return;
                    }
                    // The class callback passes true to Add and the group callback passes false.
                    _listViewModel.Add(list, true);
                    break;
                case HandleType.Refresh:
                    // Refresh resets and adds before checking for emptiness, so an empty result
                    // only adds a toast.
                    _listViewModel.Reset();
                    _listViewModel.Add(list, true);
                    NeClassParams pullParams = (NeClassParams)cmd.DeliveryParam;
                    if (list == null || list.Count == 0)
                    {
                        if (string.IsNullOrWhiteSpace(pullParams.KeyWord))
                        {
                            ToastMessage(SiteConst.NoHadClassInMsgCenter);
                        }
                        else
                        {
                            ToastMessage("没有找到内容");
                        }
                    }
                    break;
                case HandleType.IncreaseLoad:
                    _listViewModel.Add(list, true);
                    break;
            }
        }

        void LoadNEClassListByGroup_NotifyResult(Command cmd)
        {
            // Mirror of the class callback: results are dropped when the class tab is now active.
            if (IsClassTab()) return;
            ClassListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var list = ((PagedList<NeClassListModel>)cmd.Model).Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    _listViewModel.Reset();
                    NeClassParams firstParams = (NeClassParams)cmd.DeliveryParam;
                    // HandelEmpty both shows the toast and reports emptiness, so the first load
                    // returns before Add.
                    if (HandelEmpty(list, firstParams.KeyWord))
                    {
                        return;
                    }
                    _listViewModel.Add(list, false);
                    break;
                case HandleType.Refresh:
                    _listViewModel.Reset();
                    _listViewModel.Add(list, false);
                    NeClassParams pullParams = (NeClassParams)cmd.DeliveryParam;
                    // The result of HandelEmpty is ignored here, since the refreshed list was
                    // already added.
                    HandelEmpty(list, pullParams.KeyWord);
                    break;
                case HandleType.IncreaseLoad:
                    _listViewModel.Add(list,false);
                    break;
            }
        }

        /// <summary>
        /// Returns true and shows a toast when items is null or empty. With a blank keyword the
        /// toast is the no-group hint; with a keyword it is the not-found text.
        /// </summary>
        bool HandelEmpty(IList<NeClassListModel> items,string keyword)
        {
            if (items == null || items.Count == 0)
            {
                ToastMessage(string.IsNullOrWhiteSpace(keyword) ? SiteConst.NoHadGroupInMsgCenter : "没有找到内容");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loading and Repeat both show the waiting area, Complete hides it, and the state is
        /// always passed on to ListLoadWaiting.
        /// </summary>
        void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowClassListLoadWaiting(true,true);                   
                    break;
                case LoadState.Repeat:
                    ShowClassListLoadWaiting(true,false);
                    break;
                case LoadState.Complete:
                    ShowClassListLoadWaiting(false);
                    break;
            }
            ListLoadWaiting.State = state;                     
        }

        void ShowClassListLoadWaiting(bool visible, bool? loading = null)
        {      
        }

        void ToastMessage(string message)
        {
            // No toast is shown while the control is collapsed.
            if (Visibility == Visibility.Collapsed)
                return;
            Toaster.Toast(this, message, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }

        /// <summary>
        /// 是否有班级/群权限
        /// </summary>
        void PostNewNeClassIsHavePermiss(int classId,string accId)
        {
            // The account id is always the current user's; accId is carried only in Tag.
            var cmd = new CommandOfNeClassIsHavePermiss
            {
                UriParam = new NeClassPermissParams
                {
                    ClassId = classId,
                    AccountId = UserConfigInfos.Instance().Id
                },
                Tag = accId
            };
            cmd.NotifyResult += NEClassIsHavePermiss_NotifyResult;
            BackgroudCommandManager.Start(cmd);
        }

        void NEClassIsHavePermiss_NotifyResult(Command cmd)
        {
            // UriParam is read before the failure check because the failure branch needs its
            // ClassId.
            NeClassPermissParams param = (NeClassPermissParams)cmd.UriParam;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // A failed check is treated like a denial: it is logged and removal is requested
                // with the error text.
                LogHelper.Write("PostNewNEClassIsHavePermiss Error:" + cmd.GetErrorMessage());
                OnRemoveClassMsg(param.ClassId, cmd.GetErrorMessage());
                return;
            }
            NeAccountClassModel model = (NeAccountClassModel)cmd.Model;
            // When permission is denied, the session is deleted only if a handler accepted the
            // removal. The list is reloaded whether or not a handler accepted.
            if (!model.ClassHavePermiss)
            {
                if (OnRemoveClassMsg(model.ClassId, SiteConst.NoPermissionHint))
                {
                    var sessionId = (string) cmd.Tag;
                    WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeTeam,sessionId);
                }
                FirstLoadClassList();
            }
        }

        void PostNewNeCreateTeam(int classId)
        {
            // Hit testing on the host stays off until NECreateTeam_NotifyResult, so the user
            // cannot start another action while the team is being created.
            if (_control != null)
            {
                _control.IsHitTestVisible = false;
            }
            ShowClassListLoadWaiting(true);
            var cmd = new CommandOfNeCreateTeam
            {
                UriParam = new NeClassPermissParams
                {
                    ClassId = classId,
                    AccountId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += NECreateTeam_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// The group id is sent in the ClassId field, so the shared callback compares it with
        /// _itemViewModel.ClassId the same way as for classes.
        /// </summary>
        void PostNewNeCreateTeamByGroup(int groupId)
        {
            if (_control != null)
            {
                _control.IsHitTestVisible = false;
            }
            ShowClassListLoadWaiting(true);
            var cmd = new CommandOfNeCreateTeamByGroup
            {
                UriParam = new NeClassPermissParams
                {
                    ClassId = groupId,
                    AccountId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += NECreateTeam_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        void NECreateTeam_NotifyResult(Command cmd)
        {
            // Hit testing is turned back on before the failure check, so a failed creation does
            // not leave the host disabled.
            if (_control != null)
            {
                _control.IsHitTestVisible = true;
            }
            ShowClassListLoadWaiting(false);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var param = (NeClassPermissParams)cmd.UriParam;
            // The new team id is stored and the chat opens only if the selection still matches
            // the class the team was created for.
            if (_itemViewModel != null && param.ClassId == _itemViewModel.ClassId)
            {
                // On success, Model holds the new team id as a string. Storing it means later
                // ticks for this item go straight to selection.
                _itemViewModel.GroupId = (string)cmd.Model;
                PostNewNeClassIsHavePermiss(param.ClassId, _itemViewModel.GroupId);
                OnSelectClassMsg(_itemViewModel);
            }
        }

        void PostNewNeUpdateGroupMembers(int classId)
        {
            // Runs in the background; the user is not blocked while members are updated.
            var cmd = new CommandOfNeUpdateGroupMembers
            {
                UriParam = new NeClassPermissParams
                {
                    ClassId = classId,
                    AccountId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += NEUpdateGroupMembers_NotifyResult;
            BackgroudCommandManager.Start(cmd);
        }

        void NEUpdateGroupMembers_NotifyResult(Command cmd)
        {
            // Ignored unless the class tab is checked. On success, every loaded item with the
            // matching ClassId gets NeSign 0.
            if (ClassGroupButton.IsChecked == null || !ClassGroupButton.IsChecked.Value) return;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEUpdateGroupMembers Error:" + cmd.GetErrorMessage());
                return;
            }
            var param = (NeClassPermissParams)cmd.UriParam;
            foreach (var item in _listViewModel.Items)
            {
                if (item.ClassId == param.ClassId)
                {
                    item.NeSign = 0;
                }
            }
        }

        void PostNewNeUpdateGroupMembersByGroup(int groupId)
        {
            var cmd = new CommandOfNeUpdateGroupMembersByGroup
            {
                UriParam = new NeClassPermissParams
                {
                    ClassId = groupId,
                    AccountId = UserConfigInfos.Instance().Id
                }
            };
            cmd.NotifyResult += NEUpdateGroupMembersByGroup_NotifyResult;
            BackgroudCommandManager.Start(cmd);
        }

        void NEUpdateGroupMembersByGroup_NotifyResult(Command cmd)
        {
            // The inverse check: the group variant is ignored when the class tab is checked or its
            // state is null.
            if (ClassGroupButton.IsChecked == null || ClassGroupButton.IsChecked.Value) return;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEUpdateGroupMembers Error:" + cmd.GetErrorMessage());
                return;
            }
            var param = (NeClassPermissParams)cmd.UriParam;
            foreach (var item in _listViewModel.Items)
            {
                if (item.ClassId == param.ClassId)
                {
                    item.NeSign = 0;
                }
            }
        }
        void OnSelectClassGroup(object sender, RoutedEventArgs e)
        {
            // Restores the class tab's last submitted keyword before reloading, so text typed but
            // not submitted on the other tab is discarded.
            KeywordTextBox.Text = _keyword;
            FirstLoadClassList();
        }

        void OnSelectCommunicationGroup(object sender, RoutedEventArgs e)
        {
            // Restores the group tab's own keyword, then reloads the first page with it.
            KeywordTextBox.Text = _groupKeyword;
            FirstLoadClassList();
        }
         
    }
}
