/*
 * Shows the recent-message list and checks, for each conversation the user opens, whether they may
 * still see it. Config loads the list once through a business command, and the viewer's Refresh
 * request reloads it. Clicking an item stores it and starts a DelayTimer, and the timer's tick
 * raises SelectLastMsg and begins a background chain: fetch the peer's or group's info, then check
 * person or class permission. Each step carries the conversation id in the command's Tag. On
 * failure or lost permission, RemoveLastMsg subscribers decide whether the session is deleted, and
 * the entry leaves the recent list either way.
 */
namespace VeldaRel.Pages.MsgCenter
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.Generic;

    using IncrementalViewer;

    using VeldaRel.Common;
    using Log;
    using Bridger;
    using Business;
    using Business.Model;
    using Business.Params;
    using Business.ViewModel;
    using Control = System.Windows.Controls.Control;

    public partial class LastMsgControl : UserControl
    {
        /// <summary>
        /// Started on each new selection; the selection work runs in its tick handler, not in the
        /// click handler.
        /// </summary>
        readonly DelayTimer _timer = new DelayTimer(200);
        /// <summary>
        /// Set by the first Config call so the list is loaded only once per control instance.
        /// </summary>
        private bool _config;
        /// <summary>
        /// The item whose selection is pending or was last delivered, and the one the tick handler
        /// works on.
        /// </summary>
        private NELastMsgItemViewModel _itemViewModel;
        public delegate void SelectLastMsgEventHandle(NELastMsgItemViewModel item);
        public event SelectLastMsgEventHandle SelectLastMsg;

        public LastMsgControl()
        {
            InitializeComponent();
            _timer.TimerTick += _timer_TimerTick;
        }

        /// <summary>
        /// Fires the selection event, clears the unseen count, and for Class or Person items starts
        /// the info-then-permission chain. Always returns true to the timer.
        /// </summary>
        private bool _timer_TimerTick()
        {
            OnSelectLastMsg(_itemViewModel);
            _itemViewModel.NoSeeCount = 0;
            if ((_itemViewModel.Type == NEMsgType.Class) || (_itemViewModel.Type == NEMsgType.Person)) //私聊对方不在线时获取对方的信息
            {
                // For a P2P item whose NeAccId is the logged-in user's own account, the peer is
                // SenderAccId, so that id is looked up instead.
                if ((_itemViewModel.SessionType == NIM.Session.NIMSessionType.kNIMSessionTypeP2P) && (_itemViewModel.NeAccId == App.UserConfigInfos().NEAccId)) //接收自己消息时需要获取对方的id
                {
                    PostNewNEGetWkInfo(_itemViewModel.SenderAccId, _itemViewModel.SessionType);
                }
                else
                {
                    PostNewNEGetWkInfo(_itemViewModel.NeAccId, _itemViewModel.SessionType);
                }
            }
            return true;
        }

        protected virtual void OnSelectLastMsg(NELastMsgItemViewModel item)
        {
            SelectLastMsg?.Invoke(item);
        }

        /// <summary>
        /// A true return tells this control it may also delete the underlying session; errors from
        /// failed lookups are passed through the same event.
        /// </summary>
        public delegate bool RemoveLastMsgEventHandle(string accId, string error);
        public event RemoveLastMsgEventHandle RemoveLastMsg;

        /// <summary>
        /// Returns false when nothing is subscribed, so no session is deleted. With several
        /// subscribers, the multicast call returns the last handler's result.
        /// </summary>
        protected virtual bool OnRemoveLastMsg(string accId, string error)
        {
            if (RemoveLastMsg == null)
            {
                return false;
            }
            bool result = RemoveLastMsg(accId, error);
            return result;
        }

        /// <summary>
        /// Clears the remembered selection on every call, so clicking the previously selected item
        /// counts as a new selection again.
        /// </summary>
        public void Config()
        {
            _itemViewModel = null;
            if (_config)
            {
                return;
            }
            _config = true;
            FirstLoadLastMsg();
        }

        /// <summary>
        /// 选择最近消息
        /// </summary>
        /// <param name="sender"></param>
        private void LastMsgIncrementalViewer_OnClickItemChanged(ListBoxItem sender)
        {
            var selectItem = sender.Content as NELastMsgItemViewModel;
            if (selectItem == null)
            {
                return;
            }
            // Reclicking the already selected item does nothing, so the tick handler does not run
            // again for the same item.
            if (ReferenceEquals(_itemViewModel, selectItem))
            {
                return;
            }
            _itemViewModel = selectItem;
            _timer.Start();
        }

        #region 最近消息列表

        private void LastMsgIncrementalViewer_OnLoadActionHandle(LoadAction loadaction)
        {
            switch (loadaction)
            {
                case LoadAction.Refresh:
                    RefreshLoadLastMsg();
                    break;
                case LoadAction.Increase:
                    // Load-more requests are acknowledged at once without fetching anything, so
                    // the viewer stops waiting.
                    LastMsgIncrementalViewer.Notify(LoadResult.Successed); //无更多限制
                    break;
            }
        }

        private void OnTryLoadLastMsg()
        {
        }

        private void FirstLoadLastMsg()
        {
            ShowLastMsgLoadWaiting(true);
            PostNewGetNENews(HandleType.FirstLoad);
        }

        private void RefreshLoadLastMsg()
        {
            PostNewGetNENews(HandleType.Refresh);
        }

        /// <summary>
        /// 获取最近消息
        /// </summary>
        /// <returns></returns>
        private void PostNewGetNENews(HandleType type)
        {
            // Sends user id 0 when nobody is logged in.
            int userid = App.UserConfigInfos().Logined ? App.UserConfigInfos().Id : 0;
            CommandOfGetNENews cmd = new CommandOfGetNENews
            {
                HandleType = type,
                UriParam = userid
            };
            cmd.NotifyResult += GetNENews_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        /// <summary>
        /// Binds the shared view model only on first load, and then reports the result to the
        /// viewer before any failure check so its loading state always ends.
        /// </summary>
        private void GetNENews_NotifyResult(Command cmd)
        {
            var viewModel = WDTalkingManagerBridger.Instance().LastMsgViewModel();
            if (cmd.HandleType == HandleType.FirstLoad)
            {
                LastMsgIncrementalViewer.DataContext = viewModel;
            }
            LastMsgIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches the layout to the failed state; a failed
                // refresh just shows the toast and keeps the current list.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                }
                ToastMessage(cmd.GetErrorMessage());
                return;
            }
            var listModel = (IList<NENewsViewModel>)cmd.Model;
            switch (cmd.HandleType)
            {
                case HandleType.FirstLoad:
                    ShowLoadStateLayout(LoadState.Success);
                    // The list is cleared before the empty check, so an empty first result leaves
                    // an empty list plus a toast.
                    viewModel.Reset(false);
                    if ((listModel == null) || (listModel.Count == 0))
                    {
                        ToastMessage("暂无通知列表");
                        return;
                    }
                    viewModel.AddMsgNotice(listModel);
                    break;
                case HandleType.Refresh:
                    viewModel.Reset(false);
                    viewModel.AddMsgNotice(listModel);
                    break;
                // Appends without resetting, unlike FirstLoad and Refresh.
                case HandleType.IncreaseLoad:
                    viewModel.AddMsgNotice(listModel);
                    break;
            }
        }

        #endregion 最近消息列表

        #region 加载状态Ui

        /// <summary>
        /// A null loading value leaves the wait control's layout state unchanged and only toggles
        /// visibility.
        /// </summary>
        private void ShowLastMsgLoadWaiting(bool visible, bool? loading = null)
        {
            if (loading != null)
            {
                LastMsgListLoadWaiting.SetLayoutState(loading.Value);
            }
            LastMsgListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowLoadStateLayout(LoadState state, int step = 0)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowLastMsgLoadWaiting(true, true);
                    break;
                // Hides the waiting control but sets its layout state to false, unlike Success,
                // which leaves the state as it was.
                case LoadState.Failed:
                    ShowLastMsgLoadWaiting(false, false);
                    break;
                case LoadState.Success:
                    ShowLastMsgLoadWaiting(false);
                    break;
            }
        }

        private void ToastMessage(string msg)
        {
            Toaster.Toast(this, msg);
        }
        #endregion 加载状态Ui

        #region 获取最近消息对象班级信息

        /// <summary>
        /// AccId is filled only for P2P and GroupId only for Team; any other session type sends
        /// both empty. Tag keeps the original id for the result handlers.
        /// </summary>
        private void PostNewNEGetWkInfo(string accId, NIM.Session.NIMSessionType type)
        {
            CommandOfNEGetWkInfo cmd = new CommandOfNEGetWkInfo
            {
                UriParam = new NEGetWkInfoParams
                {
                    AccId = type == NIM.Session.NIMSessionType.kNIMSessionTypeP2P ? accId : string.Empty,
                    GroupId = type == NIM.Session.NIMSessionType.kNIMSessionTypeTeam ? accId : string.Empty,
                    NimType = (int)type
                },
                Tag = accId
            };
            cmd.NotifyResult += NEGetWkInfo_NotifyResult;
            BackgroudCommandManger.Start(cmd);
        }

        private void NEGetWkInfo_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write($"NEGetWkInfo Error:{cmd.GetErrorMessage()}");
                OnRemoveLastMsg((string) cmd.Tag, cmd.GetErrorMessage());
                return;
            }
            var localViewModel = (NEWkInfoViewModel)cmd.Model;
            var uriParam = (NEGetWkInfoParams) cmd.UriParam;
            // NimType carries the session type as an int. 0 goes to the person check with class id
            // 0, and any other value goes to the class check with the returned ClassId.
            if (uriParam.NimType == 0)
            {
                PostNewNEPersonIsHavePermiss(localViewModel.AccountId, 0, (string)cmd.Tag);//获取与其他人的权限  
            }
            else
            {
                PostNewNEClassIsHavePermiss(localViewModel.ClassId, (string) cmd.Tag);
            }
        }
        #endregion 获取最近消息对象班级信息

        #region 检测与其他人有权查看权限

        private void PostNewNEPersonIsHavePermiss(int otherAccountId, int classId, string accId)
        {
            CommandOfNEPersonIsHavePermiss cmd = new CommandOfNEPersonIsHavePermiss
            {
                UriParam = new NEPersonPermissParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    OtherAccountId = otherAccountId,
                    ClassId = classId
                },
                Tag = accId
            };
            cmd.NotifyResult += NEPersonIsHavePermiss_NotifyResult;
            BackgroudCommandManger.Start(cmd);
        }

        /// <summary>
        /// On failure, the error goes to RemoveLastMsg and the entry stays. With permission,
        /// nothing changes. Without it, the P2P session is deleted only if a subscriber returns
        /// true.
        /// </summary>
        private void NEPersonIsHavePermiss_NotifyResult(Command cmd)
        {
            var accId = (string) cmd.Tag;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write($"PostNewNEPersonIsHavePermiss Error:{cmd.GetErrorMessage()}");
                OnRemoveLastMsg(accId, cmd.GetErrorMessage());
                return;
            }
            var localViewModel = (NEAccountOwnOtherModel) cmd.Model;
            if (localViewModel.PersonHavePermiss)
            {
                return;
            }
            if (OnRemoveLastMsg(accId, SiteConst.NoPermissionHint))//自动删除会话
            {
                WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeP2P,accId);
            }
            // Runs whatever the subscriber answered, so a conversation without permission always
            // leaves the recent list.
            WDTalkingManagerBridger.Instance().LastMsgViewModel().Remove(accId);//删除与投送列表中内容
        }
        #endregion 检测与其他人有权查看权限

        #region 检测班级是否有权查看权限

        private void PostNewNEClassIsHavePermiss(int classId, string accId)
        {
            CommandOfNEClassIsHavePermiss cmd = new CommandOfNEClassIsHavePermiss
            {
                UriParam = new NEClassPermissParams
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
        /// Mirrors the person handler but deletes a Team session. For example, if ClassHavePermiss
        /// is false and no one subscribes, the session is kept but the entry is removed.
        /// </summary>
        private void NEClassIsHavePermiss_NotifyResult(Command cmd)
        {
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write($"PostNewNEClassIsHavePermiss Error:{cmd.GetErrorMessage()}");
                OnRemoveLastMsg((string)cmd.Tag, cmd.GetErrorMessage());
                return;
            }
            var localViewModel = (NEAccountClassModel) cmd.Model;
            if (localViewModel.ClassHavePermiss)
            {
                return;
            }
            var accId = (string) cmd.Tag;
            if (OnRemoveLastMsg(accId, SiteConst.NoPermissionHint))
            {
                WDTalkingManagerBridger.Instance().DeleteSession(NIM.Session.NIMSessionType.kNIMSessionTypeTeam, accId);
            }
            WDTalkingManagerBridger.Instance().LastMsgViewModel().Remove(accId);
        }
        #endregion 检测班级是否有权查看权限
    }
}
