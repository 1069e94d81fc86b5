/*
 * Shows the message-center list on the left, loads its entries through a background command, and
 * reports selection and removal to the host through two events. A first load, or a pull-to-refresh
 * from the incremental viewer, posts a news command whose callback fills the list view model
 * shared through WDTalkingManagerBridger. Clicking an entry records it and starts a delay timer;
 * when the timer ticks, the entry is reported as selected and its unseen count is cleared. Class
 * and person entries then go through a chain of info and permission commands, each passing the
 * entry's account id in Tag, and an entry without permission is removed from the list.
 */
using System;
using System.Collections.Generic;
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using System.Windows.Controls;
using VeldaRel.Component.Waiting;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.ViewModel.Ne;
using NIM.Session;
using VeldaRel.Common;
using VeldaRel.Log;
using System.Windows;

namespace VeldaRel.Views.Common.MsgCenter
{
    /// <summary>
    /// 消息中心左边列表控件
    /// </summary>
    public partial class LastMsgControl : UserControl
    {
        /// <summary>
        /// Set by the first Config call so that later calls do not load the list again.
        /// </summary>
        private bool _config;

        /// <summary>
        /// Debounces clicks: each click that picks a new entry restarts this timer, and the
        /// selection work runs in its tick handler.
        /// </summary>
        private readonly DelayTimer _timer = new DelayTimer(SiteConst.SelectInterval);

        /// <summary>
        /// The entry picked by the latest click; the tick handler reads it, so it must be set
        /// before the timer starts.
        /// </summary>
        private NeLastMsgItemViewModel _itemViewModel;

        /// <summary>
        /// 选中某个列表的委托
        /// </summary>
        public delegate void SelectLastMsgEventHandle(NeLastMsgItemViewModel item);

        /// <summary>
        /// 删除某个列表的委托
        /// </summary>
        /// <param name="accId"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public delegate bool RemoveLastMsgEventHandle(string accId, string error);

        /// <summary>
        /// 构造器
        /// </summary>
        public LastMsgControl()
        {
            InitializeComponent();
            _timer.TimerTick += _timer_TimerTick;
        }

        /// <summary>
        /// Reports the stored entry, clears its unseen count, and for class or person entries
        /// starts the info and permission check; other types stop after the count is cleared.
        /// </summary>
        private bool _timer_TimerTick()
        {
            OnSelectLastMsg(_itemViewModel);

            _itemViewModel.NoSeeCount = 0;

            if (_itemViewModel.Type == NeMsgType.Class || _itemViewModel.Type == NeMsgType.Person)
            {
                // In a P2P session whose NeAccId is the logged-in user's own id, the other party
                // is the sender, so the sender's id is checked instead.
                if (_itemViewModel.SessionType == NIMSessionType.kNIMSessionTypeP2P && _itemViewModel.NeAccId == UserConfigInfos.Instance().NEAccId)
                {
                    PostNewNeGetWkInfo(_itemViewModel.SenderAccId, _itemViewModel.SessionType);
                }
                else 
                {
                    PostNewNeGetWkInfo(_itemViewModel.NeAccId, _itemViewModel.SessionType);
                }
            }

            return true;
        }

        /// <summary>
        /// 配置控件
        /// </summary>
        public void Config()
        {
            // Clearing the selection on every call makes the next click count as a new pick, even
            // on the entry that was selected before.
            _itemViewModel = null;
            if (_config)
            {
                return; 
            }
            else
            {
                _config = true;
                FirstLoadLastMsg();
            }
        }


        /// <summary>
        /// 当点击某个消息列表的时候通知外部
        /// </summary>
        public event SelectLastMsgEventHandle SelectLastMsg;
        protected virtual void OnSelectLastMsg(NeLastMsgItemViewModel item)
        {
            // With no subscriber the selection is dropped silently.
            if (SelectLastMsg != null) SelectLastMsg(item);
        }

        /// <summary>
        /// 当删除列表的时候通知外部
        /// </summary>
        public event RemoveLastMsgEventHandle RemoveLastMsg; 
        /// <summary>
        /// Returns the host's answer, or false when no host has subscribed; permission callbacks
        /// use a true answer to also delete the underlying session.
        /// </summary>
        protected virtual bool OnRemoveLastMsg(string accId, string error)
        {
            if (RemoveLastMsg == null)
            {
                return false;
            }
            else 
            {
                return RemoveLastMsg(accId, error);
            }
        }

        private void LastMsgIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            NeLastMsgItemViewModel itemVM = sender.Content as NeLastMsgItemViewModel;

            if (itemVM == null)
            {
                return; 
            }

            // Clicking the entry that is already selected neither restarts the timer nor reports
            // it again.
            if (_itemViewModel == itemVM)
            {
                return; 
            }
            else
            {
                _itemViewModel = itemVM;
                _timer.Start();
            }
        }

        private void LastMsgIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            // Refresh fetches the list again; Increase posts no command and reports success at
            // once, so the viewer cannot page further.
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshLoadLastMsg();
                    break;
                case LoadAction.Increase:
                    LastMsgIncrementalViewer.Notify(LoadResult.Successed);
                    break;
            }
        }

        void OnTryLoadLastMsg()
        {
            FirstLoadLastMsg();
        }

        /// <summary>
        /// 第一次从服务器上获取消息
        /// </summary>
        void FirstLoadLastMsg()
        {
            ShowLoadStateLayout(LoadState.Loading);
            PostNewGetNeNews(HandleType.FirstLoad);
        }

        void RefreshLoadLastMsg()
        {
            PostNewGetNeNews(HandleType.Refresh);
        }

        void PostNewGetNeNews(HandleType type)
        {
            // Anonymous users send account id 0.
            int accountId = UserConfigInfos.Instance().Logined ? UserConfigInfos.Instance().Id : 0;

            CommandOfGetNeNews cmd = new CommandOfGetNeNews() { HandleType = type, UriParam = accountId };
            // The callback decides first-load, refresh or append behaviour from the command's
            // HandleType.
            cmd.NotifyResult += GetNENews_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        void GetNENews_NotifyResult(Command cmd)
        {
            NeLastMsgListViewModel viewModel = WDTalkingManagerBridger.Instance().LastMsgViewModel();

            if (cmd.HandleType == HandleType.FirstLoad)
            {
                // Only the first load binds the viewer to the shared list view model; refreshes
                // reuse that binding.
                LastMsgIncrementalViewer.DataContext = viewModel;
            }

            // The viewer is told the result before the list changes, whether the load failed or
            // succeeded.
            LastMsgIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    // Only a failed first load switches the layout to the retry state; a failed
                    // refresh just shows the toast.
                    ShowLoadStateLayout(LoadState.Repeat);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // On success the command's Model is cast to a list of news view models.
                var list = ((IList<NeNewsViewModel>)cmd.Model);

                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(LoadState.Complete);

                        // A first load clears the list before filling it, and shows a toast
                        // instead of adding anything when the result is empty or null.
                        viewModel.Reset();
                        if (list == null || list.Count == 0)
                        {
                            ToastMessage("暂无通知列表");
                        }
                        else
                        {
                            viewModel.AddMsgNotice(list);
                        }
                        break;
                    case HandleType.Refresh:
                        // Refresh replaces the whole list, while IncreaseLoad below appends
                        // without clearing.
                        viewModel.Reset();
                        viewModel.AddMsgNotice(list);
                        break;
                    case HandleType.IncreaseLoad:
                        viewModel.AddMsgNotice(list);
                        break;
                }
            }
        }

        void ShowLastMsgLoadWaiting(bool visible, bool? loading = null)
        {
        }

        void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowLastMsgLoadWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    ShowLastMsgLoadWaiting(false, false);
                    break;
                case LoadState.Complete:
                    ShowLastMsgLoadWaiting(false);
                    break;
            }

            // The waiting control always receives the new state, after the branch above.
            LastMsgListLoadWaiting.State = state;
        }

        void ToastMessage(string msg)
        {
            Toaster.Toast(this, msg);
        }

        private void PostNewNeGetWkInfo(string accId, NIMSessionType type)
        {
            // The account id goes to AccId for P2P sessions and to GroupId for team sessions,
            // leaving the other field empty; Tag keeps the raw id so later callbacks know which
            // entry they concern.
            CommandOfNeGetWkInfo cmd = new CommandOfNeGetWkInfo() { UriParam = new NeGetWkInfoParams() { AccId = type == NIMSessionType.kNIMSessionTypeP2P ? accId : String.Empty, GroupId = type == NIMSessionType.kNIMSessionTypeTeam ? accId : String.Empty, NimType = (int)type }, Tag = accId };
            cmd.NotifyResult += NEGetWkInfo_NotifyResult;
            BackgroudCommandManager.Start(cmd);
        }

        private void NEGetWkInfo_NotifyResult(Command cmd)
        {
            var isError = cmd.LoadResult == LoadResult.Failed;
            if (isError)
            {
                // A failed info lookup is logged and offered to the host for removal, but the
                // session is not deleted here.
                LogHelper.Write("NEGetWkInfo Error:" + cmd.GetErrorMessage());
                
                OnRemoveLastMsg((string)cmd.Tag, cmd.GetErrorMessage());
            }
            else
            {
                NeWkInfoViewModel viewModel = (NeWkInfoViewModel)cmd.Model;

                NeGetWkInfoParams uri = (NeGetWkInfoParams)cmd.UriParam;
                // NimType 0 takes the person permission path with class id 0; any other value
                // checks class permission with the returned ClassId.
                if (uri.NimType == 0)
                {
                    PostNewNePersonIsHavePermiss(viewModel.AccountId, 0, (string)cmd.Tag);
                }
                else
                {
                    PostNewNeClassIsHavePermiss(viewModel.ClassId, (string)cmd.Tag);
                }
            }
        }

        private void PostNewNePersonIsHavePermiss(int otherAccountId, int classId, string accId)
        {
            // The permission is checked between the logged-in account and the other account.
            var cmd = new CommandOfNePersonIsHavePermiss() { UriParam = new NePersonPermissParams() { AccountId = UserConfigInfos.Instance().Id, OtherAccountId = otherAccountId, ClassId = classId }, Tag = accId };
            cmd.NotifyResult += NEPersonIsHavePermiss_NotifyResult;
            BackgroudCommandManager.Start(cmd);
        }

        private void NEPersonIsHavePermiss_NotifyResult(Command cmd)
        {
            string accId = (string)cmd.Tag;
            var isError = cmd.LoadResult == LoadResult.Failed;
            if (isError)
            {
                LogHelper.Write("PostNewNEPersonIsHavePermiss Error:" + cmd.GetErrorMessage());
                
                OnRemoveLastMsg(accId, cmd.GetErrorMessage());
            }
            else
            {
                NeAccountOwnOtherModel viewModel = (NeAccountOwnOtherModel)cmd.Model;
                // Nothing changes when permission is granted.
                if (!viewModel.PersonHavePermiss)
                {
                    // The session is deleted only if the host's handler returns true, but the
                    // entry is removed from the list either way, so with no subscriber only the
                    // list entry goes.
                    if (OnRemoveLastMsg(accId, SiteConst.NoPermissionHint))
                    {
                        WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeP2P, accId);
                    }
                    WDTalkingManagerBridger.Instance().LastMsgViewModel().Remove(accId);
                }
            }
        }

        private void PostNewNeClassIsHavePermiss(int classId, string accId)
        {
            // Checks whether the logged-in account may access the class; Tag again carries the
            // entry's id.
            CommandOfNeClassIsHavePermiss cmd = new CommandOfNeClassIsHavePermiss() { UriParam = new NeClassPermissParams() { ClassId = classId, AccountId = UserConfigInfos.Instance().Id }, Tag = accId };
            cmd.NotifyResult += NEClassIsHavePermiss_NotifyResult;
            BackgroudCommandManager.Start(cmd);
        }

        private void NEClassIsHavePermiss_NotifyResult(Command cmd)
        {
            var isError = cmd.LoadResult == LoadResult.Failed;
            if (isError)
            {
                LogHelper.Write("PostNewNEClassIsHavePermiss Error:" + cmd.GetErrorMessage());
                
                 OnRemoveLastMsg((string)cmd.Tag, cmd.GetErrorMessage());
            }
            else
            {
                NeAccountClassModel viewModel = (NeAccountClassModel)cmd.Model;
                if (!viewModel.ClassHavePermiss)
                {
                    string accId = (string)cmd.Tag; 
                    // Same rule as for persons: the team session is deleted only on a true answer
                    // from the host, and the list entry is always removed.
                    if (OnRemoveLastMsg(accId, SiteConst.NoPermissionHint))
                    {
                        WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeTeam, accId);
                    }
                    WDTalkingManagerBridger.Instance().LastMsgViewModel().Remove(accId);
                }
            }
        }
    }
}
