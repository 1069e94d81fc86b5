/*
 * Lists people grouped either by class or by communication group, pages them into an incremental
 * viewer, and lets the user pick one to chat with. ClassGroupButton decides which of two list
 * commands is posted. Each tab keeps its own search keyword, and each result handler drops replies
 * that belong to the other tab. A click stores the person in _itemViewModel and starts a delay
 * timer. On tick, a person without an AccId first goes through account creation; the selection is
 * then raised through SelectPresonMsg and a permission check is posted, which may raise
 * RemovePersonMsg and reload the list. Config must be called before use, and only its first call
 * loads the list.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Other;
using VeldaRel.Common.Const;
using VeldaRel.ViewModel.Ne;
using System;
using System.Windows.Controls;
using System.Windows;
using VeldaRel.Log;
using System.Windows.Input;
using VeldaRel.Component.IncrementalViewer;
using System.Collections.Generic;

namespace VeldaRel.Views.Common.MsgCenter
{
    /// <summary>
    /// PersonMsgControl.xaml 的互动逻辑
    /// </summary>
    public partial class PersonMsgControl : UserControl
    {
        /// <summary>
        /// Raised with the chosen person only once that person has an AccId, either from the timer
        /// tick or after account creation succeeds.
        /// </summary>
        public delegate void SelectPresonMsgEventHandle(NePresonListItemViewModel item);
        public event SelectPresonMsgEventHandle SelectPresonMsg;
        protected virtual void OnSelectPresonMsg(NePresonListItemViewModel item)
        {
            if (SelectPresonMsg != null)
            {
                SelectPresonMsg(item);
            }
        }

        /// <summary>
        /// The handler's bool result decides whether the peer-to-peer chat session is deleted after
        /// a failed person permission check.
        /// </summary>
        public delegate bool RemovePersonMsgEventHandle(int classId, int personId, string error);
        public event RemovePersonMsgEventHandle RemovePersonMsg;
        /// <summary>
        /// With no subscriber this returns false, so NEPersonIsHavePermiss_NotifyResult skips the
        /// session deletion.
        /// </summary>
        protected virtual bool OnRemovePersonMsg(int classId, int personId,string error)
        {
            if (RemovePersonMsg == null)
            {
                return false;
            }
            else
            {
                return RemovePersonMsg(classId, personId,error);
            }
        }
        public PersonMsgControl()
        {
            InitializeComponent();

            // Every load writes into this one shared view model, whichever tab is active.
            PersonClassListIncrementalViewer.DataContext = _listViewModel;

            // Selection work runs on the timer tick, SiteConst.SelectInterval after a click, not
            // inside the click handler.
            _delayTimer.TimerTick += _delayTimer_TimerTick;
        }

        /// <summary>
        /// Reads _itemViewModel when the tick fires, so it acts on the person stored by the latest
        /// click.
        /// </summary>
        bool _delayTimer_TimerTick()
        {
            if (string.IsNullOrWhiteSpace(_itemViewModel.AccId))
            {
                //触发账号信息
                PostNewNeCreateAccount(_itemViewModel.AccountId);
            }
            else
            {
                OnSelectPresonMsg(_itemViewModel);
                //发消息时，判断是否存在这个人(消息中心点击是肯定存在的)
                PostNewNePersonIsHavePermiss(_itemViewModel.AccountId, _itemViewModel.ClassId, _itemViewModel.AccId);
            }
            return true;
        }

        bool _config=false;
        MessageCenterControl _control;
        /// <summary>
        /// _itemViewModel is cleared on every call, so clicking the same person again after
        /// re-entry is not ignored by the equality check in ClickListBox_OnClickItem. _control is
        /// stored and the first page is loaded only on the first call.
        /// </summary>
        public void Config(MessageCenterControl control)
        {
            _itemViewModel = null;
            
            if (_config)
            {
                return;
            }
            _control = control;
            _config = true;
            FirstLoadClassPersonList();
        }

        readonly NePersonClassListViewModel _listViewModel = new NePersonClassListViewModel();
        readonly DelayTimer _delayTimer = new DelayTimer(SiteConst.SelectInterval);

        /// <summary>
        /// Enter commits the box text as the current tab's keyword and reloads from page 1.
        /// </summary>
        void KeyBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetCurrentKeyword();
                FirstLoadClassPersonList();
            }
        }

        bool IsClassTab()
        {
            if (ClassGroupButton.IsChecked == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The two tabs keep separate keywords. Typed text counts only once Enter commits it here;
        /// until then GetCurrentKeyword returns the stored value.
        /// </summary>
        void SetCurrentKeyword()
        {
            if (IsClassTab())
            {
                _keyword = KeywordTextBox.Text.Trim();
            }
            else
            {
                _groupKeyword = KeywordTextBox.Text.Trim();
            }
        }

        string GetCurrentKeyword()
        {
            if (IsClassTab())
            {
                return _keyword;
            }
            else
            {
                return _groupKeyword;
            }
        }

        string _keyword="";
        string _groupKeyword = "";

        /// <summary>
        /// Refresh reloads page 1; Increase asks for the next page. Any other action is ignored.
        /// </summary>
        void IncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshLoadClassPersonList();
                    break;
                case LoadAction.Increase:
                    IncreaseLoadClassPersonList();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 首次加载班级成员列表
        /// </summary>
        void FirstLoadClassPersonList()
        {
            // Only a first load shows the loading state. The result handler replaces it with
            // Complete or Repeat.
            LoadingWaiting.State = LoadState.Loading;

            PostNewLoadNePersonClassListCommand(HandleType.FirstLoad, 1, _listViewModel.OnePageSize, GetCurrentKeyword());
        }
        /// <summary>
        /// 刷新加载班级成员列表
        /// </summary>
        void RefreshLoadClassPersonList()
        {
            PostNewLoadNePersonClassListCommand(HandleType.Refresh, 1, _listViewModel.OnePageSize, GetCurrentKeyword());
        }
        /// <summary>
        /// 增加加载班级成员列表
        /// </summary>
        void IncreaseLoadClassPersonList()
        {
            // Requests the page after the current PageIndex: for example, PageIndex 2 requests
            // page 3.
            PostNewLoadNePersonClassListCommand(HandleType.IncreaseLoad, _listViewModel.PageIndex + 1, _listViewModel.OnePageSize, GetCurrentKeyword());
        }

        void OnTryLoadClassList()
        {
            FirstLoadClassPersonList();
        }
        /// <summary>
        /// 发起班级成员列表异步请求
        /// </summary>
        /// <param name="type"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        void PostNewLoadNePersonClassListCommand(HandleType type, int pageIndex, int pageSize,string keyword="")
        {
			// The tab is read here and read again in the result handler. If the user switches tabs
			// while the request is in flight, the reply is discarded.
			if (ClassGroupButton.IsChecked == true)
			{
				var cmd = new CommandOfLoadNePersonList
				{
					HandleType = type,
					DeliveryParam = new NePersonParams
					{
						AccountId = UserConfigInfos.Instance().Id,
						PageIndex = pageIndex,
						PageSize = pageSize,
						ClassId = 0,
						KeyWord = keyword
					}
				};
				// The handler is attached before Start so the result is not missed.
				cmd.NotifyResult += LoadNEClassList_NotifyResult;
				BusinessCommandManager.Start(cmd);
			} 
			else 
			{
                var cmd = new CommandOfLoadNePersonListByGroup
                {
                    HandleType = type,
                    DeliveryParam = new NePersonParams
                    {
                        AccountId = UserConfigInfos.Instance().Id,
                        PageIndex = pageIndex,
                        PageSize = pageSize,
                        ClassId = 0,
                        KeyWord = keyword
                    }
                };
                cmd.NotifyResult += LoadNEClassListByGroup_NotifyResult;
                BusinessCommandManager.Start(cmd);
            
			}
        }

        /// <summary>
        /// 班级成员列表请求返回数据
        /// </summary>
        /// <param name="cmd"></param>
        void LoadNEClassList_NotifyResult(Command cmd)
        {
            // A reply for the class list that arrives after the user has switched to the group tab
            // is dropped.
            if (!IsClassTab())
            {
                return;
            }
            // Notify runs before the failure check so the viewer also ends its refresh or load
            // state when the request fails.
            PersonClassListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                //首次加载失败后，显示重试界面
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    // Only a failed first load shows the retry layout. A failed refresh or page
                    // load just toasts and keeps the items already shown.
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var model = (PagedList<NePersonClassListModel>)cmd.Model;
            var items = model.Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Complete);
                    // The list is cleared first, so an empty first page leaves it empty.
                    // HandleEmpty then toasts and returns before Add.
                    _listViewModel.Reset();
                    var param1 = (NePersonParams)cmd.DeliveryParam;
                    if (HandleEmpty(items, param1.KeyWord, SiteConst.NoHadClassInMsgCenter))
                    {
                        return;
                    }
                    _listViewModel.Add(items);
                    break;
                // Refresh clears and adds before checking emptiness, so an empty result still
                // empties the list and a toast follows.
                case HandleType.Refresh:
                    _listViewModel.Reset();
                    _listViewModel.Add(items);
                    var param2 = (NePersonParams)cmd.DeliveryParam;
                    HandleEmpty(items, param2.KeyWord, SiteConst.NoHadClassInMsgCenter);
                    break;
                // Appends a page without any empty check; an empty page adds nothing and shows no
                // message.
                case HandleType.IncreaseLoad:
                    _listViewModel.Add(items);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 班级成员列表请求返回数据
        /// </summary>
        /// <param name="cmd"></param>
        void LoadNEClassListByGroup_NotifyResult(Command cmd)
        {
            // Mirrors the class handler: replies that arrive while the class tab is active are
            // dropped.
            if (IsClassTab())
            {
                return;
            }
            PersonClassListIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                //首次加载失败后，显示重试界面
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var model = (PagedList<NePersonClassListModel>)cmd.Model;
            var items = model.Items;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    
                    ShowLoadStateLayout(LoadState.Complete);
                    _listViewModel.Reset();

                    var param1 = (NePersonParams)cmd.DeliveryParam;
                    // Uses the group-specific empty message instead of the class one.
                    if (HandleEmpty(items, param1.KeyWord, SiteConst.NoHadGroupInMsgCenter))
                    {
                        return;
                    }
                    _listViewModel.Add(items);
                    break;
                case HandleType.Refresh:
                    _listViewModel.Reset();
                    _listViewModel.Add(items);
                    var param2 = (NePersonParams)cmd.DeliveryParam;
                    HandleEmpty(items, param2.KeyWord, SiteConst.NoHadGroupInMsgCenter);
                    break;
                case HandleType.IncreaseLoad:
                    _listViewModel.Add(items);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Returns true for a null or empty list. Without a keyword it toasts msg; with a keyword
        /// it toasts a generic "nothing found" text. A non-empty list returns false and shows
        /// nothing.
        /// </summary>
        bool HandleEmpty<T>(IList<T> list, string keyword, string msg)
        {
            if ((list == null) || (list.Count == 0))
            {
                ToastMessage(string.IsNullOrWhiteSpace(keyword) ? msg : "没有找到内容");
                return true;
            }
            return false;
        }

        void ShowLoadStateLayout(LoadState state)
        {
            LoadingWaiting.State = state;
        }

        void ToastMessage(string message)
        {
            // No toast is shown while the control is collapsed, so reloads triggered in the
            // background stay silent.
            if (Visibility == Visibility.Collapsed)
            {
                return;
            }
            Toaster.Toast(this, message, false, 0, 0, System.Windows.Controls.Primitives.PlacementMode.Center, 2000);
        }
        /// <summary>
        /// 展开班级成员列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnExtendMembers(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the class row; anything else is ignored. Each click toggles
            // whether its members are expanded.
            var button = (Button)sender;
            var listviewmodel = button.Tag as NePersonClassListItemViewModel;
            if (listviewmodel == null) return;
            listviewmodel.IsExtend = !listviewmodel.IsExtend;
        }

        /// <summary>
        /// 点击班级中成员，加载聊天
        /// </summary>
        /// <param name="sender"></param>
        void ClickListBox_OnClickItem(ListBoxItem sender)
        { 
            var selectedItem = sender.Content as NePresonListItemViewModel;
            if (selectedItem == null) return;

            // Re-clicking the current person does nothing until Config clears _itemViewModel.
            if (_itemViewModel == selectedItem)
            {
                return;
            }
            _itemViewModel = selectedItem;
            // The tick handler reads _itemViewModel when it fires, not the value it had at click
            // time.
            _delayTimer.Start();
        }

        NePresonListItemViewModel _itemViewModel;

        /// <summary>
        /// 断定是否存在这个人
        /// </summary>
        /// <param name="otherAccountId"></param>
        void PostNewNePersonIsHavePermiss(int otherAccountId, int classId,string accId)
        {
            // accId travels in Tag so the result handler can delete the chat session without
            // depending on _itemViewModel.
            var cmd = new CommandOfNePersonIsHavePermiss
            {
                UriParam = new NePersonPermissParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    OtherAccountId = otherAccountId,
                    ClassId = classId
                },
                Tag = accId
            };
            cmd.NotifyResult += NEPersonIsHavePermiss_NotifyResult;
            // Runs through BackgroudCommandManager, unlike the list and account commands, which
            // use BusinessCommandManager.
            BackgroudCommandManager.Start(cmd);
        }
        void NEPersonIsHavePermiss_NotifyResult(Command cmd)
        {
            // A failed check is logged and passed to the host as a removal, using the error text
            // and the ids taken from the request parameters.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEPersonIsHavePermiss Error:" + cmd.GetErrorMessage());
                var param = (NePersonPermissParams)cmd.UriParam;
                OnRemovePersonMsg(param.ClassId, param.OtherAccountId, cmd.GetErrorMessage());
            }
            else
            {
                var ownmodel = (NeAccountOwnOtherModel)cmd.Model;

                // Without class permission the chat is removed and the list reloaded, but no
                // session is deleted. When both permissions hold, nothing happens.
                if (!ownmodel.ClassHavePermiss)
                {
                    OnRemovePersonMsg(ownmodel.ClassId, ownmodel.OtherAccountId, SiteConst.NoPermissionHint);
                    FirstLoadClassPersonList();
                }
                else  if (!ownmodel.PersonHavePermiss)
                {
                    // The session is deleted only when a RemovePersonMsg handler exists and
                    // returns true. The list is reloaded either way.
                    if (OnRemovePersonMsg(ownmodel.ClassId, ownmodel.OtherAccountId, SiteConst.NoPermissionHint))
                    {
                        var accId = (string)cmd.Tag;
                        WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeP2P, accId);
                    }
                    FirstLoadClassPersonList();
                }
            }
        }
        /// <summary>
        /// 假如点击的成员没有云信账号，则触发
        /// </summary>
        /// <param name="accountId"></param>
        void PostNewNeCreateAccount(int accountId)
        {
            // The host stops taking clicks and the overlay is shown until
            // NECreateAccount_NotifyResult restores both, whether the request succeeds or fails.
            if (_control != null)
            {
                _control.IsHitTestVisible = false;
            }
            LoadingWaiting.Visibility = Visibility.Visible;
            var cmd = new CommandOfNeCreateAccount
            {
                UriParam = accountId,
                Tag = _itemViewModel.ClassId
            };
            cmd.NotifyResult += NECreateAccount_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }
        void NECreateAccount_NotifyResult(Command cmd)
        {
            if (_control != null)
            {
                _control.IsHitTestVisible = true;
            }
            LoadingWaiting.Visibility = Visibility.Collapsed;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var neModel = (NetEaseModel)cmd.Model;
                // Stores the new accid on the matching list items. If _itemViewModel is one of
                // those items, it has an AccId by the time the permission check below reads it.
                UpdateStudentAccId((int)cmd.UriParam, neModel.accid);

                OnSelectPresonMsg(_itemViewModel);

                //发消息时，判断是否存在这个人
                PostNewNePersonIsHavePermiss(_itemViewModel.AccountId, _itemViewModel.ClassId, _itemViewModel.AccId);
            }
        }

        //设置当前云信账号
        void UpdateStudentAccId(int accountId, string accId)
        {
            // break leaves only the inner loop, so a person listed under several classes is
            // updated in each of them.
            foreach (var citem in _listViewModel.Items)
            {
                foreach (var item in citem.Items)
                {
                    if (item.AccountId == accountId)
                    {
                        item.AccId = accId;
                        break;
                    }
                }
            }
        }

        private void OnSelectClassGroup(object sender, RoutedEventArgs e)
        {
            // Restores this tab's stored keyword into the box before reloading, so the load
            // matches the text shown.
            KeywordTextBox.Text = _keyword;
            FirstLoadClassPersonList();
        }

        private void OnSelectCommunicationGroup(object sender, RoutedEventArgs e)
        {
            // Same as above for the group tab, using _groupKeyword.
            KeywordTextBox.Text = _groupKeyword;
            FirstLoadClassPersonList();
        }
    }
}
