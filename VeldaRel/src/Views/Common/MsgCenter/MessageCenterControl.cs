/*
 * Hosts a message center with three tabs (recent conversations, people, classes), a notice list
 * and a shared chat view, and keeps them in step with the object returned by
 * WDTalkingManagerBridger.Instance(). The constructor binds the notice list view model and calls
 * Init, which subscribes to the bridger's events and, when logged in, either creates an account
 * through a command or configures the existing one. Dispose detaches the same handlers, drops the
 * child controls, stops the chat and raises Finish. Picking an item in a child list records which
 * tab it came from and opens either the notice list or a chat session. Requests run as commands
 * whose results come back in NotifyResult handlers; the permission and notice-list handlers
 * compare the request's tag or parameters with the current _classAccId, _neAccId or selected item
 * and drop results that no longer match.
 */
using VeldaRel.Business.Cmd;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Business.Params;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Common.Other;
using VeldaRel.Component.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.ViewModel.Ne;
using NIM.Session;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VeldaRel.Views.Common.MsgCenter
{
    public partial class MessageCenterControl : UserControl
    {
        /// <summary>
        /// Signature of Finish; hasNoSeeMsg carries the bridger's HasNoSeeMsg value read when the
        /// control closes.
        /// </summary>
        public delegate void FinishEventHandle(bool hasNoSeeMsg);

        /// <summary>
        /// Records which list the current chat selection came from; the Select handlers set it, and
        /// the Remove handlers and permission results read it to decide whether they apply.
        /// </summary>
        public enum ChatUserType
        {
            LastMsg = 0,
            Person = 1,
            Class = 2,
        }

        /// <summary>
        /// Team id of the class currently targeted by a chat; set by TalkToUser and the Set*MsgChat
        /// methods and compared against command tags and parameters so stale permission results are
        /// ignored.
        /// </summary>
        private string _classAccId;
        /// <summary>
        /// Person id currently targeted by a chat, compared in the same way as _classAccId for
        /// person permission results.
        /// </summary>
        private string _neAccId;
        private ChatUserType _chatUserType = ChatUserType.LastMsg;
        /// <summary>
        /// Item last picked in the recent list; its Type is the type code for every notice-list
        /// request, and its NeAccId is matched by _lastMsgControl_RemoveLastMsg.
        /// </summary>
        private NeLastMsgItemViewModel _lastMsgItemViewModel;
        /// <summary>
        /// Created once and bound as DataContext of SystemInfoIncrementalViewer in the constructor,
        /// so the viewer shows whatever the notice handlers add or reset here.
        /// </summary>
        private readonly NeMsgNoticeListViewModel _msgNoticeListViewModel = new NeMsgNoticeListViewModel();

        /// <summary>
        /// The three tab controls are created on first selection of their tab and then reused, so
        /// each event subscription is made once per instance.
        /// </summary>
        private LastMsgControl _lastMsgControl;
        private PersonMsgControl _personMsgControl;
        private NePresonListItemViewModel _personItemViewModel;
        private ClassMsgControl _classMsgControl;
        private NeClassListItemViewModel _classItemViewModel;

        /// <summary>
        /// Notice item whose join request is being agreed or refused; the audit result handler
        /// updates its Status.
        /// </summary>
        private NeMsgNoticeListItemViewModel _itemViewModel;

        public MessageCenterControl()
        {
            InitializeComponent();
            // The data context must be set before Init, because Init may already start commands
            // whose results fill this view model.
            SystemInfoIncrementalViewer.DataContext = _msgNoticeListViewModel;
            Init();
        }

        /// <summary>
        /// Raised only from Dispose, after all bridger handlers are detached and the chat is
        /// stopped.
        /// </summary>
        public event FinishEventHandle Finish;

        protected virtual void OnFinish(bool hasNoSeeMsg)
        {
            // Copying to a local keeps a handler removed between the null check and the call from
            // causing a null invocation.
            var handle = Finish;
            if (handle != null)
            {
                handle(hasNoSeeMsg);
            }
        }

        /// <summary>
        /// The back action closes the whole message center through Dispose.
        /// </summary>
        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Tears down everything Init set up; the unread flag is read first, before the controls
        /// are dropped and the chat is stopped, and is then handed to Finish listeners.
        /// </summary>
        private void Dispose()
        {
            var hasNoSeeMsg = WDTalkingManagerBridger.Instance().HasNoSeeMsg();
            var bridger = WDTalkingManagerBridger.Instance();
            // Each handler attached in Init is detached here; without that, the bridger would keep
            // calling into a control that has been closed.
            bridger.NotifyRecvNewMsg -= Instance_NotifyNewMsg;
            bridger.NotifyShowCover -= Instance_NotifyShowCover;
            bridger.TalkToUser -= Instance_TalkToUser;
            bridger.LoginState -= Instance_LoginState;
            HideLastMsgControl();
            HideClassMsgControl();
            bridger.StopChat();
            OnFinish(hasNoSeeMsg);
        }

        #region 其他处理

        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Forwards the click to the bridger's ClickReturn; the control itself changes nothing
            // here.
            WDTalkingManagerBridger.Instance().ClickReturn();
        }

        #endregion

        #region 消息中心

        /// <summary>
        /// Logged-out users keep only the recent tab. ShowChat(false) starts with the detail area
        /// closed and the chat stopped. Account setup runs only when logged in: with no account
        /// yet, PostNewNeCreateAccount creates one and configures the bridger from its result;
        /// otherwise the bridger is configured right away.
        /// </summary>
        private void Init()
        {
            if (!UserConfigInfos.Instance().Logined)
            {
                PersonMsgTabItem.Visibility = Visibility.Collapsed;
                ClassMsgTabItem.Visibility = Visibility.Collapsed;
            }
            ShowChat(false);
            var bridger = WDTalkingManagerBridger.Instance();
            bridger.NotifyRecvNewMsg += Instance_NotifyNewMsg;
            bridger.NotifyShowCover += Instance_NotifyShowCover;
            bridger.TalkToUser += Instance_TalkToUser;
            bridger.LoginState += Instance_LoginState;
            if (UserConfigInfos.Instance().Logined)
            {
                if (!UserConfigInfos.Instance().HadNeAccount())
                {
                    PostNewNeCreateAccount();
                }
                else
                {
                    bridger.ConfigNeAccountInfo();
                }
            }
        }

        /// <summary>
        /// Only a result code other than 200 is reported, as a toast of the supplied error text;
        /// success is silent.
        /// </summary>
        private void Instance_LoginState(int resCode, string errorMsg)
        {
            if (resCode != 200)
            {
                ToastMessage(errorMsg);
            }
        }

        /// <summary>
        /// While the recent tab (index 0) is showing, no badge is needed; on other tabs the badge
        /// is shown when notReadCount is above zero. It is only cleared through
        /// SetNewLastMsg(false) when tab 0 is selected.
        /// </summary>
        private void Instance_NotifyNewMsg(bool isHistory, int notReadCount)
        {
            if (MsgTabControl.SelectedIndex == 0)
            {
                return;
            }
            if (notReadCount > 0)
            {
                IsNewMsgImage.Visibility = Visibility.Visible;
            }
        }

        private void Instance_NotifyShowCover(bool visible)
        {
            // Shows or hides the cover over the left side as the bridger asks.
            LeftCoverGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the chat area at once, then records the target ids before posting, so
        /// NeedCheckPermiss can tell whether the reply still matches. Type 0 is a class chat and
        /// sends an empty AccId; any other type is a person chat inside classAccId.
        /// </summary>
        private void Instance_TalkToUser(int type, string userAccId, string classAccId)
        {
            ShowChat(true);
            _neAccId = userAccId;
            _classAccId = classAccId;
            if (type == 0)
            {
                PostNewNeGetWkInfo(string.Empty, _classAccId);
            }
            else
            {
                PostNewNeGetWkInfo(userAccId, classAccId);
            }
        }

        /// <summary>
        /// Starts the first step of the permission chain: the account info reply goes to
        /// NEGetWkInfo_NotifyResult, which then asks for class or person permission.
        /// </summary>
        private void PostNewNeGetWkInfo(string accId, string groudId)
        {
            var command = new CommandOfNeGetWkInfo
            {
                UriParam = new NeGetWkInfoParams
                {
                    AccId = accId,
                    GroupId = groudId,
                },
            };
            command.NotifyResult += NEGetWkInfo_NotifyResult;
            BackgroudCommandManager.Start(command);
        }

        /// <summary>
        /// Returns true only when the reply's parameters still match the current target. With an
        /// empty AccId only GroupId is compared; otherwise both must match. Example: a request went
        /// out for group A, then the user picked group B, so _classAccId is B and the reply for A
        /// returns false and is dropped.
        /// </summary>
        private bool NeedCheckPermiss(NeGetWkInfoParams param)
        {
            if (string.IsNullOrWhiteSpace(param.AccId))
            {
                if (_classAccId != param.GroupId)
                {
                    return false;
                }
            }
            else
            {
                if (_classAccId != param.GroupId || _neAccId != param.AccId)
                {
                    return false;
                }
            }
            return true;
        }

        private void NEGetWkInfo_NotifyResult(Command cmd)
        {
            var param = (NeGetWkInfoParams) cmd.UriParam;
            if (!NeedCheckPermiss(param))
            {
                return;
            }
            // On failure a class request only closes the detail area, while a person request sends
            // the talking manager back to the team chat through OnReturn2TeamChat.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEGetWkInfo Error:" + cmd.GetErrorMessage());
                if (string.IsNullOrWhiteSpace(param.AccId))
                {
                    ToastMessage(cmd.GetErrorMessage());
                    ShowDetailLayout(false);
                }
                else
                {
                    ToastMessage(cmd.GetErrorMessage());
                    var talkingManager = WDTalkingManagerBridger.Instance().TalkingManager();
                    talkingManager.OnReturn2TeamChat();
                }
            }
            else
            {
                // On success the chain continues: an empty AccId means a class check with the
                // returned ClassId and the original group id; otherwise a person check with the
                // returned AccountId and ClassId plus both original ids.
                var acctInfo = (NeWkInfoViewModel) cmd.Model;
                if (string.IsNullOrWhiteSpace(param.AccId))
                {
                    PostNewNeClassIsHavePermiss(acctInfo.ClassId, param.GroupId);
                }
                else
                {
                    PostNewNePersonIsHavePermiss(acctInfo.AccountId, acctInfo.ClassId, param.AccId, param.GroupId);
                }
            }
        }

        /// <summary>
        /// The team id travels as Tag so the result handler can drop the reply if _classAccId has
        /// changed meanwhile.
        /// </summary>
        private void PostNewNeClassIsHavePermiss(int classId, string classAccId)
        {
            var command = new CommandOfNeClassIsHavePermiss
            {
                UriParam = new NeClassPermissParams
                {
                    ClassId = classId,
                    AccountId = UserConfigInfos.Instance().Id,
                },
                Tag = classAccId,
            };
            command.NotifyResult += NEClassIsHavePermiss_NotifyResult;
            BackgroudCommandManager.Start(command);
        }

        /// <summary>
        /// A failed request or a reply with ClassHavePermiss false closes the detail area and shows
        /// a toast; a successful reply with permission changes nothing.
        /// </summary>
        private void NEClassIsHavePermiss_NotifyResult(Command cmd)
        {
            if ((string) cmd.Tag != _classAccId)
            {
                return;
            }
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEClassIsHavePermiss Error:" + cmd.GetErrorMessage());
                ToastMessage(cmd.GetErrorMessage());
                ShowDetailLayout(false);
            }
            else
            {
                var res = (NeAccountClassModel) cmd.Model;
                if (!res.ClassHavePermiss)
                {
                    ShowDetailLayout(false);
                    ToastMessage(SiteConst.NoPermissionHint);
                    // 无权限则删除班级消息
                    if (_chatUserType == ChatUserType.Class)
                    {
                        // The class entry is removed only when the chat was opened from the class
                        // tab, which is also the only path that creates _classMsgControl.
                        _classMsgControl.RemoveNoPermissClass();
                    }
                }
            }
        }

        /// <summary>
        /// Both original ids are kept in a two-element Tag array, [accId, classAccId], matched
        /// against _neAccId and _classAccId when the reply arrives.
        /// </summary>
        private void PostNewNePersonIsHavePermiss(int otherAccountId, int classId, string accId, string classAccId)
        {
            var command = new CommandOfNePersonIsHavePermiss
            {
                UriParam = new NePersonPermissParams
                {
                    AccountId = UserConfigInfos.Instance().Id,
                    OtherAccountId = otherAccountId,
                    ClassId = classId,
                },
                Tag = new[]
                {
                    accId,
                    classAccId
                }
            };
            command.NotifyResult += NEPersonIsHavePermiss_NotifyResult;
            BackgroudCommandManager.Start(command);
        }

        private void NEPersonIsHavePermiss_NotifyResult(Command cmd)
        {
            var arr = (string[]) cmd.Tag;
            if (_neAccId != arr[0] || _classAccId != arr[1])
            {
                return;
            }
            // Failure and lack of permission both return the talking manager to the team chat; a
            // reply passes only when both ClassHavePermiss and PersonHavePermiss are true.
            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEPersonIsHavePermiss Error:" + cmd.GetErrorMessage());
                ToastMessage(cmd.GetErrorMessage());
                var talkingManager = WDTalkingManagerBridger.Instance().TalkingManager();
                talkingManager.OnReturn2TeamChat();
            }
            else
            {
                var res = (NeAccountOwnOtherModel) cmd.Model;
                if (!res.ClassHavePermiss || !res.PersonHavePermiss)
                {
                    var talkingManager = WDTalkingManagerBridger.Instance().TalkingManager();
                    talkingManager.OnReturn2TeamChat();
                    if (_chatUserType == ChatUserType.LastMsg)
                    {
                        // 无权限则删除对话消息
                        var lastMsgViewModel = WDTalkingManagerBridger.Instance().LastMsgViewModel();
                        // Only a chat opened from the recent tab removes its entry, by person id,
                        // from the bridger's recent-message view model, if that view model exists.
                        lastMsgViewModel?.Remove(arr[0]);
                    }
                    ToastMessage(SiteConst.NoPermissionHint);
                }
            }
        }

        #endregion

        #region 最近会话消息处理

        /// <summary>
        /// SelectionChanged is a routed event that bubbles up from lists inside the tabs, so only
        /// events whose source is a TabControl are handled. Index 0 shows the recent list and
        /// clears the new-message badge; indexes 1 and 2 need an account and return early, skipping
        /// the scroll reset, when there is none.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.Source is TabControl))
            {
                return;
            }
            switch (((TabControl) sender).SelectedIndex)
            {
                case 0:
                    ShowLastMsgControl();
                    _lastMsgControl.Config();
                    SetNewLastMsg(false);
                    break;
                case 1:
                    if (!UserConfigInfos.Instance().HadNeAccount())
                    {
                        return;
                    }
                    ShowPersonMsgControl();
                    _personMsgControl.Config(this);
                    break;
                case 2:
                    if (!UserConfigInfos.Instance().HadNeAccount())
                    {
                        return;
                    }
                    ShowClassMsgControl();
                    _classMsgControl.Config(this);
                    break;
            }
            ((App) Application.Current).DoResetScrollViewerPos();
        }

        /// <summary>
        /// Subscriptions are made only when the control is created, so showing the tab again does
        /// not add duplicate handlers.
        /// </summary>
        private void ShowLastMsgControl()
        {
            if (_lastMsgControl == null)
            {
                _lastMsgControl = new LastMsgControl();
                _lastMsgControl.SelectLastMsg += _lastMsgControl_SelectLastMsg;
                _lastMsgControl.RemoveLastMsg += _lastMsgControl_RemoveLastMsg;
                LastMsgItem.Content = _lastMsgControl;
            }
        }

        /// <summary>
        /// The tab type and item are recorded before HandleLastMsgNotice, which reads
        /// _lastMsgItemViewModel when it loads notices.
        /// </summary>
        private void _lastMsgControl_SelectLastMsg(NeLastMsgItemViewModel item)
        {
            _chatUserType = ChatUserType.LastMsg;
            _lastMsgItemViewModel = item;
            HandleLastMsgNotice(item);
        }

        /// <summary>
        /// Returns true and closes the detail area only when the open chat came from the recent
        /// tab, is not a system or notice entry, and has the given person id; in every other case
        /// it returns false and does nothing.
        /// </summary>
        private bool _lastMsgControl_RemoveLastMsg(string accId, string error)
        {
            if (_chatUserType != ChatUserType.LastMsg || _lastMsgItemViewModel == null)
            {
                return false;
            }
            if (_lastMsgItemViewModel.Type == NeMsgType.System
                || _lastMsgItemViewModel.Type == NeMsgType.Notice)
            {
                return false;
            }
            if (_lastMsgItemViewModel.NeAccId == accId)
            {
                ToastMessage(error);
                ShowDetailLayout(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clearing both the field and the tab content makes the next ShowLastMsgControl build a
        /// fresh control.
        /// </summary>
        private void HideLastMsgControl()
        {
            if (_lastMsgControl != null)
            {
                _lastMsgControl = null;
                LastMsgItem.Content = null;
            }
        }

        #endregion

        #region 个人消息处理

        private void ShowPersonMsgControl()
        {
            if (_personMsgControl == null)
            {
                _personMsgControl = new PersonMsgControl();
                _personMsgControl.SelectPresonMsg += _personMsgControl_SelectPresonMsg;
                _personMsgControl.RemovePersonMsg += _personMsgControl_RemovePersonMsg;
                PersonMsgTabItem.Content = _personMsgControl;
            }
        }

        /// <summary>
        /// Records the selection, opens the detail area in chat mode and then binds the chat
        /// session to the picked person.
        /// </summary>
        private void _personMsgControl_SelectPresonMsg(NePresonListItemViewModel item)
        {
            _chatUserType = ChatUserType.Person;
            _personItemViewModel = item;
            ShowDetailLayout(true);
            SwitchMsgOrChat(false);
            SetPersonMsgChat(item);
        }

        /// <summary>
        /// Matches the open person chat by both ClassId and AccountId, since the same person can
        /// appear under more than one class; returns true only on a match.
        /// </summary>
        private bool _personMsgControl_RemovePersonMsg(int classId, int personId, string error)
        {
            if (_chatUserType != ChatUserType.Person)
            {
                return false;
            }
            if (_personItemViewModel.ClassId == classId && _personItemViewModel.AccountId == personId)
            {
                ToastMessage(error);
                ShowDetailLayout(false);
                return true;
            }
            return false;
        }

        #endregion

        #region 班级消息处理

        private void ShowClassMsgControl()
        {
            if (_classMsgControl == null)
            {
                _classMsgControl = new ClassMsgControl();
                _classMsgControl.SelectClassMsg += _classMsgControl_SelectClassMsg;
                _classMsgControl.RemoveClassMsg += _classMsgControl_RemoveClassMsg;
                ClassMsgTabItem.Content = _classMsgControl;
            }
        }

        /// <summary>
        /// Same sequence as the person tab, but the chat is bound to the class's group id as a team
        /// session.
        /// </summary>
        private void _classMsgControl_SelectClassMsg(NeClassListItemViewModel item)
        {
            _chatUserType = ChatUserType.Class;
            _classItemViewModel = item;
            ShowDetailLayout(true);
            SwitchMsgOrChat(false);
            SetClassMsgChat(item);
        }

        /// <summary>
        /// Returns true and closes the detail area only when the open chat came from the class tab
        /// and has the same ClassId.
        /// </summary>
        private bool _classMsgControl_RemoveClassMsg(int classId, string error)
        {
            if (_chatUserType != ChatUserType.Class)
            {
                return false;
            }
            if (_classItemViewModel.ClassId == classId)
            {
                ToastMessage(error);
                ShowDetailLayout(false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dropping the control here makes the class tab rebuild its list the next time it is
        /// shown.
        /// </summary>
        private void HideClassMsgControl()
        {
            if (_classMsgControl != null)
            {
                _classMsgControl = null;
                ClassMsgTabItem.Content = null;
            }
        }

        #endregion

        #region 提示消息

        private void ToastMessage(string message)
        {
            // Every toast in this control goes through here with the same centered placement and
            // the same 2000 duration argument.
            Toaster.Toast(this, message, false, 0, 0, PlacementMode.Center, 2000);
        }

        #endregion

        #region 最近会话聊天界面

        /// <summary>
        /// System and Notice entries clear the viewer and list, start a first page load, set the
        /// title, switch to the notice list and stop any running chat. Class and Person entries
        /// switch to the chat view and open their session. Any other type only shows the detail
        /// area.
        /// </summary>
        private void HandleLastMsgNotice(NeLastMsgItemViewModel item)
        {
            ShowDetailLayout(true);
            switch (item.Type)
            {
                case NeMsgType.System:
                    SystemInfoIncrementalViewer.Reset();
                    _msgNoticeListViewModel.Reset();
                    FirstLoadNoticeList();
                    DetailTitleTextBlock.Text = "系统消息";
                    SwitchMsgOrChat(true);
                    WDTalkingManagerBridger.Instance().StopChat();
                    break;
                case NeMsgType.Notice:
                    SystemInfoIncrementalViewer.Reset();
                    _msgNoticeListViewModel.Reset();
                    FirstLoadNoticeList();
                    DetailTitleTextBlock.Text = "通知";
                    SwitchMsgOrChat(true);
                    WDTalkingManagerBridger.Instance().StopChat();
                    break;
                case NeMsgType.Class:
                    SwitchMsgOrChat(false);
                    SetLastMsgChat(item);
                    break;
                case NeMsgType.Person:
                    SwitchMsgOrChat(false);
                    SetLastMsgChat(item);
                    break;
            }
        }

        /// <summary>
        /// Exactly one of the notice list and the chat host is visible after each call.
        /// </summary>
        private void SwitchMsgOrChat(bool isMsg)
        {
            if (isMsg)
            {
                InfoGrid.Visibility = Visibility.Visible;
                ChatMsgContentControl.Visibility = Visibility.Collapsed;
                LogHelper.Write("SwitchMsgOrChat show msg");
            }
            else
            {
                InfoGrid.Visibility = Visibility.Collapsed;
                ChatMsgContentControl.Visibility = Visibility.Visible;
                LogHelper.Write("SwitchMsgOrChat show chat");
            }
        }

        #endregion

        #region 系统消息列表

        /// <summary>
        /// Maps the incremental viewer's pull actions to a reload of page 1 (Refresh) or the next
        /// page (Increase).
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

        /// <summary>
        /// Refresh reloads from page 1; the account id is 0 when no user is logged in. Like the
        /// other loaders it needs _lastMsgItemViewModel set, since its Type is the request's type
        /// code.
        /// </summary>
        private void RefreshNoticeList()
        {
            var accountId = UserConfigInfos.Instance().Logined ? UserConfigInfos.Instance().Id : 0;
            PostNewLoadNeNoticeListCommand(HandleType.Refresh, accountId, 1, _msgNoticeListViewModel.OnePageSize,
                (int) _lastMsgItemViewModel.Type);
        }

        /// <summary>
        /// Asks for the page after the last one loaded: with PageIndex 2 it requests page 3 with
        /// the same page size.
        /// </summary>
        private void IncreaseNoticeList()
        {
            var accountId = UserConfigInfos.Instance().Logined ? UserConfigInfos.Instance().Id : 0;
            PostNewLoadNeNoticeListCommand(HandleType.IncreaseLoad, accountId, _msgNoticeListViewModel.PageIndex + 1,
                _msgNoticeListViewModel.OnePageSize, (int) _lastMsgItemViewModel.Type);
        }

        /// <summary>
        /// Puts the list into its Loading state before sending; the result handler moves it to
        /// Complete or Repeat.
        /// </summary>
        private void FirstLoadNoticeList()
        {
            var accountId = UserConfigInfos.Instance().Logined ? UserConfigInfos.Instance().Id : 0;
            ShowLoadStateLayout(LoadState.Loading);
            PostNewLoadNeNoticeListCommand(HandleType.FirstLoad, accountId, 1, _msgNoticeListViewModel.OnePageSize,
                (int) _lastMsgItemViewModel.Type);
        }

        /// <summary>
        /// Retry starts a new first load, with its loading state.
        /// </summary>
        private void OnTryLoadSystemInfo()
        {
            FirstLoadNoticeList();
        }

        /// <summary>
        /// The type code is sent both as a request field and as Tag, so the result handler can drop
        /// a page that belongs to a notice type no longer selected.
        /// </summary>
        private void PostNewLoadNeNoticeListCommand(HandleType type, int accountId, int pageIndex, int pageSize,
            int typeCode)
        {
            var command = new CommandOfLoadNeNoticeList
            {
                HandleType = type,
                Tag = typeCode,
                DeliveryParam = new NeNoticeParams
                {
                    AccountId = accountId,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TypeCode = typeCode,
                }
            };
            command.NotifyResult += LoadSystemNoticeList_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        /// <summary>
        /// Results are ignored when SystemInfoGrid itself is collapsed or when they belong to a
        /// notice type other than the one selected now.
        /// </summary>
        private void LoadSystemNoticeList_NotifyResult(Command cmd)
        {
            if (SystemInfoGrid.Visibility == Visibility.Collapsed
                || _lastMsgItemViewModel == null || (int) cmd.Tag != (int) _lastMsgItemViewModel.Type)
            {
                return;
            }
            // The viewer is told about every accepted result, success or failure, before the list
            // is changed.
            SystemInfoIncrementalViewer.Notify(cmd.LoadResult);
            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load switches to the Repeat state; a failed refresh or page
                // load leaves the list as it was and just shows a toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Repeat);
                }
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        ShowLoadStateLayout(LoadState.Complete);
                        var notices = ((PagedList<NeNoticeModel>) cmd.Model).Items;
                        // A first load always clears the list, so an empty reply leaves it empty
                        // and shows a toast instead of adding items.
                        _msgNoticeListViewModel.Reset();
                        if (notices == null || notices.Count == 0)
                        {
                            ToastMessage("暂无通知列表");
                            return;
                        }
                        _msgNoticeListViewModel.AddNotice(notices);
                        break;
                    case HandleType.Refresh:
                        var refreshItems = ((PagedList<NeNoticeModel>)cmd.Model).Items;
                        // Refresh replaces the list with page 1, while IncreaseLoad below appends
                        // to what is already shown.
                        _msgNoticeListViewModel.Reset();
                        _msgNoticeListViewModel.AddNotice(refreshItems);
                        break;
                    case HandleType.IncreaseLoad:
                        var increaseItems = ((PagedList<NeNoticeModel>)cmd.Model).Items;
                        _msgNoticeListViewModel.AddNotice(increaseItems);
                        break;
                }
            }
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            switch (state)
            {
                case LoadState.Loading:
                    ShowSystemInfoListLoadWaiting(true, true);
                    break;
                case LoadState.Repeat:
                    ShowSystemInfoListLoadWaiting(true, false);
                    break;
                case LoadState.Complete:
                    ShowSystemInfoListLoadWaiting(false);
                    break;
            }
            // Loading is set during a first load, Repeat after a failed first load, and Complete
            // after a successful one.
            SystemInfoListLoadWaiting.State = state;
        }

        private void ShowSystemInfoListLoadWaiting(bool visible, bool? loading = null)
        {
        }

        #endregion

        #region 消息

        private void ShowDetailLayout(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetNewLastMsg(bool visible)
        {
            // The badge is shown only when asked for and the recent tab is not selected, so
            // passing false always hides it.
            IsNewMsgImage.Visibility = visible && MsgTabControl.SelectedIndex != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region 注册网易账号

        /// <summary>
        /// Mouse hit testing is turned off and the loading overlay shown until the creation result
        /// comes back; the result handler restores both on success and failure.
        /// </summary>
        private void PostNewNeCreateAccount()
        {
            IsHitTestVisible = false;
            LoadingWaiting.Visibility = Visibility.Visible;
            var command = new CommandOfNeCreateAccount
            {
                UriParam = UserConfigInfos.Instance().Id,
            };
            command.NotifyResult += NECreateAccount_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void NECreateAccount_NotifyResult(Command cmd)
        {
            IsHitTestVisible = true;
            LoadingWaiting.Visibility = Visibility.Collapsed;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                // The new account id and token are stored in UserConfigInfos before
                // ConfigNeAccountInfo is called, so the bridger is configured with the account
                // just created.
                var account = (NetEaseModel) cmd.Model;
                UserConfigInfos.Instance().NEAccId = account.accid;
                UserConfigInfos.Instance().NEToken = account.token;
                WDTalkingManagerBridger.Instance().ConfigNeAccountInfo();
            }
        }

        #endregion

        #region 聊天对话

        /// <summary>
        /// Does nothing when the bridger has no talking manager. Otherwise it opens the session,
        /// sets its unread count to zero and stores the id as _classAccId for team sessions or as
        /// _neAccId for others, which the permission handlers compare against later.
        /// </summary>
        private void SetLastMsgChat(NeLastMsgItemViewModel item)
        {
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            if (manager == null)
            {
                return;
            }
            ShowChat(true);
            manager.SetCurrentSession(item.NeAccId, item.TypeName, item.SessionType);
            manager.SetSeesionUnReadToZero(item.NeAccId, item.SessionType);
            if (item.SessionType == NIMSessionType.kNIMSessionTypeTeam)
            {
                _classAccId = item.NeAccId;
            }
            else
            {
                _neAccId = item.NeAccId;
            }
            LogHelper.Write(string.Format("SetLastMsgChat AccId：{0}", item.NeAccId));
        }

        /// <summary>
        /// Opens a peer-to-peer session for the picked person, sets its unread count to zero and
        /// records the person id in _neAccId.
        /// </summary>
        private void SetPersonMsgChat(NePresonListItemViewModel item)
        {
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            if (manager == null)
            {
                return;
            }
            ShowChat(true);
            manager.SetCurrentSession(item.AccId, item.NickName, NIMSessionType.kNIMSessionTypeP2P);
            manager.SetSeesionUnReadToZero(item.AccId, NIMSessionType.kNIMSessionTypeP2P);
            _neAccId = item.AccId;
            LogHelper.Write(string.Format("SetPersonMsgChat AccId：{0}", item.AccId));
        }

        /// <summary>
        /// Opens a team session for the class's group id, sets its unread count to zero and records
        /// that id in _classAccId.
        /// </summary>
        private void SetClassMsgChat(NeClassListItemViewModel item)
        {
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            if (manager == null)
            {
                return;
            }
            ShowChat(true);
            manager.SetCurrentSession(item.GroupId, item.ClassName, NIMSessionType.kNIMSessionTypeTeam);
            manager.SetSeesionUnReadToZero(item.GroupId, NIMSessionType.kNIMSessionTypeTeam);
            _classAccId = item.GroupId;
            LogHelper.Write(string.Format("SetClassMsgChat GroupId：{0}", item.GroupId));
        }

        /// <summary>
        /// Showing hosts the single talking manager inside ChatMsgContentControl; hiding removes it
        /// and stops the chat, so closing the chat always ends the session too.
        /// </summary>
        private void ShowChat(bool visible)
        {
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            if (visible)
            {
                ShowDetailLayout(true);
                if (ChatMsgContentControl.Content == null)
                {
                    // A WPF element can have only one logical parent, so the manager is taken out
                    // of any other ContentControl that still holds it before it is set here.
                    var container = manager.Parent as ContentControl;
                    if (container != null && !Equals(container, ChatMsgContentControl)) container.Content = null;
                    ChatMsgContentControl.Content = manager;
                }
            }
            else
            {
                ShowDetailLayout(false);
                if (ChatMsgContentControl.Content != null)
                {
                    ChatMsgContentControl.Content = null;
                }
                WDTalkingManagerBridger.Instance().StopChat();
            }
        }

        #endregion

        #region 班级审核

        /// <summary>
        /// The clicked button's Tag holds the notice item; it is saved so the result handler can
        /// update it, and status 1 is sent for agree.
        /// </summary>
        private void OnAgreeJoinClass(object sender, RoutedEventArgs e)
        {
            var root = ((Button) sender).Tag as NeMsgNoticeListItemViewModel;
            if (root == null)
            {
                return;
            }
            _itemViewModel = root;
            PostNewAddClassTeaStuAuditStatus(root.ClassTeaStuId, 1);
        }

        /// <summary>
        /// Same as agree, but sends status 2 for refuse.
        /// </summary>
        private void OnRefuseJoinClass(object sender, RoutedEventArgs e)
        {
            var root = ((Button) sender).Tag as NeMsgNoticeListItemViewModel;
            if (root == null)
            {
                return;
            }
            _itemViewModel = root;
            PostNewAddClassTeaStuAuditStatus(root.ClassTeaStuId, 2);
        }

        /// <summary>
        /// Mouse hit testing stays off until the result arrives, so another button click in this
        /// control cannot replace _itemViewModel while the request runs.
        /// </summary>
        private void PostNewAddClassTeaStuAuditStatus(int id, int status)
        {
            IsHitTestVisible = false;
            SystemInfoListLoadWaiting.Visibility = Visibility.Visible;
            var command = new CommandOfAddClassTeaStuAuditStatus
            {
                UriParam = new AuditingParams
                {
                    Id = id,
                    Status = status
                },
            };
            command.NotifyResult += AddClassTeaStuAuditStatus_NotifyResult;
            BusinessCommandManager.Start(command);
        }

        private void AddClassTeaStuAuditStatus_NotifyResult(Command cmd)
        {
            IsHitTestVisible = true;
            SystemInfoListLoadWaiting.Visibility = Visibility.Collapsed;
            if (cmd.LoadResult == LoadResult.Failed)
            {
                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                var param = (AuditingParams)cmd.UriParam;
                // The status sent is read back from the request: 1 becomes AuditStatus.Agree and
                // any other value AuditStatus.Refuse.
                _itemViewModel.Status = param.Status == 1 ? AuditStatus.Agree : AuditStatus.Refuse;
            }
        }

        #endregion

    }
}
