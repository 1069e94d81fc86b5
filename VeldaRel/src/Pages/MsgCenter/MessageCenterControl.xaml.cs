/*
 * Runs a message center with three tabs (last messages, persons, classes) and a detail pane that
 * shows either a paged notice list or the chat view supplied by WDTalkingManagerBridger's talking
 * manager. Init subscribes to the bridger's events and makes sure an NE account exists, creating
 * one through a command when needed; Dispose removes those subscriptions and raises Finish.
 * Picking an entry in a tab, or a TalkToUser event, records the current peer and team ids in
 * _neAccId and _classAccId. Every asynchronous command callback compares its tag or parameters
 * with these fields and ignores results for a chat the user has already left. TalkToUser starts a
 * chain of requests: wk info first, then a class or person permission check whose denial closes or
 * redirects the chat.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VeldaRel.Bridger;
using VeldaRel.Business;
using VeldaRel.Business.Model;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.IncrementalViewer;
using VeldaRel.Log;
using VeldaRel.Util.Paged;
using VeldaRel.Waiting;
using fc_talking_managerlib;
using NIM.Session;

namespace VeldaRel.Pages.MsgCenter
{
    /// <summary>
    /// MessageCenterControl.xaml 的交互逻辑
    /// </summary>
    public partial class MessageCenterControl : UserControl, IInClassStudentSponsor
    {
        /// <summary>
        /// Raised from Dispose with the unseen-message flag that the bridger reports at teardown.
        /// </summary>
        public delegate void FinishEventHandle(bool hasNoSeeMsg);
        public event FinishEventHandle Finish; 

        /// <summary>
        /// Records which list opened the current detail; the remove handlers and permission
        /// callbacks check it before acting.
        /// </summary>
        public enum ChatUserType
        {
            LastMsg,
            Person,
            Class
        }

        /// <summary>
        /// Team id of the open chat, set by TalkToUser and the Set*MsgChat methods, and used as the
        /// freshness key when class-related results come back.
        /// </summary>
        private string _classAccId;
        /// <summary>
        /// Peer id of the open one-to-one chat; person permission results only count when they
        /// still match this.
        /// </summary>
        private string _neAccId;
        /// <summary>
        /// Last-message entry last selected; RefreshNoticeList, IncreaseNoticeList and
        /// FirstLoadNoticeList read its Type, so it must be set before any notice request is made.
        /// </summary>
        private NELastMsgItemViewModel _lastMsgItemViewModel;
        private LastMsgControl _lastMsgControl;
        private PersonMsgControl _personMsgControl;
        private NEPresonListItemViewModel _personItemViewModel;
        private ClassMsgControl _classMsgControl;
        private NEClassListItemViewModel _classItemViewModel;
        /// <summary>
        /// Type code of the latest notice request; results carrying any other code are dropped in
        /// LoadSystemNoticeList_NotifyResult.
        /// </summary>
        private int _typeCode;

        private ChatUserType _chatUserType = ChatUserType.LastMsg;
        private readonly NEMsgNoticeListViewModel _msgNoticeListViewModel = new NEMsgNoticeListViewModel();

        public MessageCenterControl()
        {
            InitializeComponent();
            // The notice view model is bound here, before Init, and stays the same instance for
            // the control's lifetime because the field is readonly.
            SystemInfoIncrementalViewer.DataContext = _msgNoticeListViewModel;
            Init();
        }

        /// <summary>
        /// Any class state change tears the control down the same way the back button does; the
        /// state value is not inspected, and 0 is always returned.
        /// </summary>
        public int InClassStateChanged(DradarelInClassState state)
        {
            Dispose();
            return 0;
        }

        private void OnGoBack(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Reads the unseen flag before anything is torn down, then detaches the four handlers that
        /// Init attached, so the bridger singleton no longer calls into this control once it
        /// closes.
        /// </summary>
        private void Dispose()
        {
            var hasNoSeeMsg = WDTalkingManagerBridger.Instance().HasNoSeeMsg();
            var instance = WDTalkingManagerBridger.Instance();
            instance.NotifyRecvNewMsg -= Instance_NotifyNewMsg;
            instance.NotifyShowCover -= Instance_NotifyShowCover;
            instance.TalkToUser -= Instance_TalkToUser;
            instance.LoginState -= Instance_LoginState;
            HideLastMsgControl();
            HideClassMsgControl();
            OnFinish(hasNoSeeMsg);
        }

        protected virtual void OnFinish(bool hasNoSeeMsg)
        {
            Finish?.Invoke(hasNoSeeMsg);
        }

        /// <summary>
        /// A left-button release is passed to the bridger as a return click; the local view is not
        /// changed here.
        /// </summary>
        private void UIElement_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            WDTalkingManagerBridger.Instance().ClickReturn();
        }

        /// <summary>
        /// Hides the person and class tabs for users who are not logged in, detaches any chat view,
        /// subscribes to the bridger, and then configures or creates the NE account.
        /// </summary>
        private void Init()
        {
            if (!App.UserConfigInfos().Logined)
            {
                PersonMsgTabItem.Visibility = Visibility.Collapsed;
                ClassMsgTabItem.Visibility = Visibility.Collapsed;
            }

            // ShowChat(false) also collapses the detail pane and calls StopChat, so the control
            // opens with no chat running.
            ShowChat(false);

            var instance = WDTalkingManagerBridger.Instance();
            instance.NotifyRecvNewMsg += Instance_NotifyNewMsg;
            instance.NotifyShowCover += Instance_NotifyShowCover;
            instance.TalkToUser += Instance_TalkToUser;
            instance.LoginState += Instance_LoginState;

            if (App.UserConfigInfos().Logined)
            {
                // A logged-in user without an NE account gets one created first; its callback
                // saves the credentials and then makes the same ConfigNeAccountInfo call as the
                // else branch.
                if (!App.UserConfigInfos().HadNeAccount())
                {
                    PostNewNECreateAccount();
                }
                else
                {
                    instance.ConfigNeAccountInfo();
                }
            }
        }

        private void Instance_LoginState(int resCode, string errorMsg)
        {
            // Only code 200 counts as success; any other code shows the accompanying message as a
            // toast.
            if (resCode != 200)
            {
                ToastMessage(errorMsg);
            }
        }

        /// <summary>
        /// Shows the new-message badge only while a tab other than the first is selected and the
        /// unread count is positive. For example, with tab 2 selected and a count of 3 the badge
        /// appears, while a count of 0 leaves it as it was. The isHistory flag is not used.
        /// </summary>
        private void Instance_NotifyNewMsg(bool isHistory, int notReadCount)
        {
            if (MsgTabControl.SelectedIndex == 0)
            {
                return;
            }

            if (notReadCount <= 0)
            {
                return;
            }

            IsNewMsgImage.Visibility = Visibility.Visible;
        }

        private void Instance_NotifyShowCover(bool visible)
        {
            LeftCoverPGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the chat host, then records both ids before starting the request so the callback
        /// can match them. Type 0 sends an empty peer id, which marks the request as a class-only
        /// lookup later on.
        /// </summary>
        private void Instance_TalkToUser(int type, string userAccId, string classAccId)
        {
            ShowChat(true);

            _neAccId = userAccId;
            _classAccId = classAccId;
            if (type == 0)
            {
                PostNewNEGetWkInfo(string.Empty, _classAccId);
            }
            else
            {
                PostNewNEGetWkInfo(userAccId, classAccId);
            }
        }

        /// <summary>
        /// Runs on the background command manager, and NEGetWkInfo_NotifyResult receives the
        /// result; the parameters travel with the command so the callback can tell which chat they
        /// were for.
        /// </summary>
        private void PostNewNEGetWkInfo(string accId, string groudId)
        {
            var cmd = new CommandOfNEGetWkInfo
            {
                UriParam = new Business.Params.NEGetWkInfoParams { AccId = accId, GroupId = groudId }
            };
            cmd.NotifyResult += NEGetWkInfo_NotifyResult;
            BackgroudCommandManger.Start(cmd);
        }

        /// <summary>
        /// A class-only request (empty AccId) is compared on the group id alone, and a person
        /// request on both ids. For example, if the user opens class A and then class B before A's
        /// reply arrives, _classAccId already holds B and A's reply is ignored. On failure, a class
        /// request hides the detail, while a person request sends the manager back to team chat. On
        /// success, the ids from the model go on to the matching permission check.
        /// </summary>
        private void NEGetWkInfo_NotifyResult(Command cmd)
        {
            var param = (Business.Params.NEGetWkInfoParams)cmd.UriParam;
            if (string.IsNullOrWhiteSpace(param.AccId))
            {
                if (_classAccId != param.GroupId)
                {
                    return;
                }
            }
            else
            {
                if (_classAccId != param.GroupId || _neAccId != param.AccId)
                {
                    return;
                }
            }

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
                    var manager = WDTalkingManagerBridger.Instance().TalkingManager();
                    manager.OnReturn2TeamChat();
                }
            }
            else
            {
                var model = (NEWkInfoViewModel)cmd.Model;
                if (string.IsNullOrWhiteSpace(param.AccId))
                {
                    PostNewNEClassIsHavePermiss(model.ClassId, param.GroupId);
                }
                else
                {
                    PostNewNEPersonIsHavePermiss(model.AccountId, model.ClassId, param.AccId, param.GroupId);
                }
            }
        }

        /// <summary>
        /// The team id goes in Tag because the permission parameters only carry the numeric class
        /// and account ids, and the callback needs the team id to spot stale replies.
        /// </summary>
        private void PostNewNEClassIsHavePermiss(int classId, string classAccId)
        {
            var cmd = new CommandOfNEClassIsHavePermiss
            {
                UriParam = new Business.Params.NEClassPermissParams
                {
                    ClassId = classId,
                    AccountId = App.UserConfigInfos().Id
                },
                Tag = classAccId
            };
            cmd.NotifyResult += NEClassIsHavePermiss_NotifyResult;
            BackgroudCommandManger.Start(cmd);
        }

        /// <summary>
        /// Drops replies for a team that is no longer current. A denied permission hides the detail
        /// and shows the hint, and, when the class tab opened the chat, tells the class list to
        /// remove the entry. Success with permission granted changes nothing.
        /// </summary>
        private void NEClassIsHavePermiss_NotifyResult(Command cmd)
        {
            if ((string)cmd.Tag != _classAccId)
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
                var model = (NEAccountClassModel)cmd.Model;
                if (!model.ClassHavePermiss)
                {
                    ShowDetailLayout(false);
                    ToastMessage(SiteConst.NoPermissionHint);
                    if (_chatUserType == ChatUserType.Class)
                    {
                        _classMsgControl.RemoveNoPermissClass();
                    }                 
                }
            }            
        }

        /// <summary>
        /// Tag holds a two-element array (peer id first, team id second), which the callback reads
        /// back by position.
        /// </summary>
        private void PostNewNEPersonIsHavePermiss(int otherAccountId, int classId, string accId, string classAccId)
        {
            var cmd = new CommandOfNEPersonIsHavePermiss
            {
                UriParam = new Business.Params.NEPersonPermissParams
                {
                    AccountId = App.UserConfigInfos().Id,
                    OtherAccountId = otherAccountId,
                    ClassId = classId
                },
                Tag = new[] { accId, classAccId }
            };
            cmd.NotifyResult += NEPersonIsHavePermiss_NotifyResult;
            BackgroudCommandManger.Start(cmd);
        }

        /// <summary>
        /// Ignores the reply unless both the peer and team ids still match. A failed request, or a
        /// denial of either class or person permission, returns the manager to team chat. A denial
        /// reached from the last-message tab also removes that peer's entry from the bridger's
        /// last-message list, if the list exists.
        /// </summary>
        private void NEPersonIsHavePermiss_NotifyResult(Command cmd)
        {
            var param = (string[])cmd.Tag;
            if (_neAccId != param[0] || _classAccId != param[1])
            {
                return;
            }

            if (cmd.LoadResult == LoadResult.Failed)
            {
                LogHelper.Write("PostNewNEPersonIsHavePermiss Error:" + cmd.GetErrorMessage());
                ToastMessage(cmd.GetErrorMessage());
                var manager = WDTalkingManagerBridger.Instance().TalkingManager();
                manager.OnReturn2TeamChat();
            }
            else
            {
                var model = (NEAccountOwnOtherModel)cmd.Model;
                if (!model.ClassHavePermiss || !model.PersonHavePermiss)
                {
                    ToastMessage(SiteConst.NoPermissionHint);
                    var manager = WDTalkingManagerBridger.Instance().TalkingManager();
                    manager.OnReturn2TeamChat();
                    if (_chatUserType == ChatUserType.LastMsg)
                    {
                        WDTalkingManagerBridger.Instance().LastMsgViewModel()?.Remove(param[0]);
                    }                    
                }
            }
        }

        /// <summary>
        /// SelectionChanged also bubbles up from selectors nested inside the tabs, so only changes
        /// raised by the tab control itself are handled. Tabs 1 and 2 return early when there is no
        /// NE account, which also skips the scroll reset below. Tab 0 clears the new-message badge.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.Source is TabControl))
            {
                return;
            }

            switch (((TabControl)sender).SelectedIndex)
            {
                case 0:
                    ShowLastMsgControl();
                    _lastMsgControl.Config();
                    SetNewLastMsg(false);
                    break;
                case 1:
                    if (!App.UserConfigInfos().HadNeAccount())
                    {
                        return;
                    }
                    ShowPersonMsgControl();
                    _personMsgControl.Config(this);
                    break;
                case 2:
                    if (!App.UserConfigInfos().HadNeAccount())
                    {
                        return;
                    }
                    ShowClassMsgControl();
                    _classMsgControl.Config(this);
                    break;
            }
            ((App)Application.Current).DoResetScrollViewerPos();
        }

        /// <summary>
        /// The list control is created and subscribed only when the field is null, so its handlers
        /// are attached once per instance; after HideLastMsgControl the next call builds a new one.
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
        /// Remembers the entry and source before handling it, because the notice-loading methods
        /// read _lastMsgItemViewModel.Type.
        /// </summary>
        private void _lastMsgControl_SelectLastMsg(NELastMsgItemViewModel item)
        {
            _chatUserType = ChatUserType.LastMsg;
            _lastMsgItemViewModel = item;
            HandleLastMsgNotice(item);
        }

        /// <summary>
        /// Returns true only when a last-message chat is open for the removed accId; system and
        /// notice entries never match because they show the notice list instead of a chat.
        /// </summary>
        private bool _lastMsgControl_RemoveLastMsg(string accId, string error)
        {
            if (_chatUserType != ChatUserType.LastMsg || _lastMsgItemViewModel == null)
            {
                return false;
            }

            if (_lastMsgItemViewModel.Type == NEMsgType.System || _lastMsgItemViewModel.Type == NEMsgType.Notice)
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
        /// Drops both the field and the tab content, so the next selection of tab 0 creates a fresh
        /// list control.
        /// </summary>
        private void HideLastMsgControl()
        {
            if (_lastMsgControl != null)
            {
                _lastMsgControl = null;
                LastMsgItem.Content = null;
            }
        }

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
        /// Opens the detail pane in chat mode before binding the session, so the chat host is
        /// visible when SetPersonMsgChat attaches the manager.
        /// </summary>
        private void _personMsgControl_SelectPresonMsg(NEPresonListItemViewModel item)
        {
            _chatUserType = ChatUserType.Person;
            _personItemViewModel = item;
            ShowDetailLayout(true);
            SwitchMsgOrChat(false);
            SetPersonMsgChat(item);
        }

        /// <summary>
        /// Matches on both class and account. For example, with a chat open for class 5 and account
        /// 12, a removal of (5, 12) closes the detail, while (6, 12) leaves it open.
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

        private void HidePersonMsgControl()
        {
            if (_personMsgControl != null)
            {
                _personMsgControl = null;
                PersonMsgTabItem.Content = null;
            }
        }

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

        private void _classMsgControl_SelectClassMsg(NEClassListItemViewModel item)
        {
            _chatUserType = ChatUserType.Class;
            _classItemViewModel = item;
            ShowDetailLayout(true);
            SwitchMsgOrChat(false);
            SetClassMsgChat(item);
        }

        /// <summary>
        /// Closes the detail only when the class tab opened it and the removed class id equals the
        /// open one; otherwise it returns false and changes nothing.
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

        private void HideClassMsgControl()
        {
            if (_classMsgControl != null)
            {
                _classMsgControl = null;
                ClassMsgTabItem.Content = null;
            }
        }

        private void ToastMessage(string message)
        {
            // Every message from this control is shown as a centred toast anchored to the control.
            Toaster.Toast(this, message, false, placement: PlacementMode.Center);
        }

        /// <summary>
        /// System and notice entries share one path: the viewer and view model are reset, page 1 of
        /// that type is loaded, the title is set, the list is shown and the running chat is
        /// stopped. Class and person entries both open a chat through SetLastMsgChat.
        /// </summary>
        private void HandleLastMsgNotice(NELastMsgItemViewModel item)
        {
            ShowDetailLayout(true);
            switch (item.Type)
            {
                case NEMsgType.System:
                    SystemInfoIncrementalViewer.Reset();
                    _msgNoticeListViewModel.Reset();
                    FirstLoadNoticeList();
                    DetailTitleTextBlock.Text = "系统消息";
                    SwitchMsgOrChat(true);
                    WDTalkingManagerBridger.Instance().StopChat();
                    break;
                case NEMsgType.Notice:
                    SystemInfoIncrementalViewer.Reset();
                    _msgNoticeListViewModel.Reset();
                    FirstLoadNoticeList();
                    DetailTitleTextBlock.Text = "通知";
                    SwitchMsgOrChat(true);
                    WDTalkingManagerBridger.Instance().StopChat();
                    break;
                case NEMsgType.Class:
                    SwitchMsgOrChat(false);
                    SetLastMsgChat(item);
                    break;
                case NEMsgType.Person:
                    SwitchMsgOrChat(false);
                    SetLastMsgChat(item);
                    break;
            }
        }

        /// <summary>
        /// Keeps exactly one of the notice grid and the chat host visible, and logs which one is
        /// shown.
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

        #region 通知消息

        /// <summary>
        /// The incremental viewer asks for a refresh or the next page; other actions are ignored.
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

        private void RefreshNoticeList()
        {
            // Uses account id 0 for users who are not logged in, and always reloads from page 1
            // using the type of the selected last-message entry.
            var accountId = App.UserConfigInfos().Logined ? App.UserConfigInfos().Id : 0;
            PostNewLoadNENoticeListCommand(HandleType.Refresh, accountId, 1, _msgNoticeListViewModel.OnePageSize, (int)_lastMsgItemViewModel.Type);
        }

        private void IncreaseNoticeList()
        {
            var accountId = App.UserConfigInfos().Logined ? App.UserConfigInfos().Id : 0;
            // Requests the page after the view model's current one; for example, a PageIndex of 2
            // requests page 3.
            PostNewLoadNENoticeListCommand(HandleType.IncreaseLoad, accountId, _msgNoticeListViewModel.PageIndex + 1, _msgNoticeListViewModel.OnePageSize, (int)_lastMsgItemViewModel.Type);
        }

        private void FirstLoadNoticeList()
        {
            // Unlike a refresh or an increase, a first load shows the loading overlay until its
            // result arrives.
            var accountId = App.UserConfigInfos().Logined ? App.UserConfigInfos().Id : 0;
            ShowLoadStateLayout(LoadState.Loading);
            PostNewLoadNENoticeListCommand(HandleType.FirstLoad, accountId, 1, _msgNoticeListViewModel.OnePageSize, (int)_lastMsgItemViewModel.Type);
        }

        private void OnTryLoadSystemInfo()
        {
            // Runs the same first-page load again, loading overlay included.
            FirstLoadNoticeList();
        }

        private void PostNewLoadNENoticeListCommand(HandleType type, int accountId, int pageIndex, int pageSize, int typeCode)
        {
            // The type code is recorded before the command starts, so only replies for the most
            // recently requested type pass the check in the callback.
            _typeCode = typeCode;
            var cmd = new CommandOfLoadNENoticeList
            {
                HandleType = type,
                DeliveryParam = new Business.Params.NENoticeParams
                {
                    AccountId = accountId,
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    TypeCode = typeCode
                }
            };
            cmd.NotifyResult += LoadSystemNoticeList_NotifyResult;
            BusinessCommandManager.Start(cmd);
        }

        private void LoadSystemNoticeList_NotifyResult(Command cmd)
        {
            // Drops the reply when the notice grid is hidden or the type has changed since the
            // request. For example, opening system messages and then notices before the first
            // reply arrives means the system reply is ignored.
            if (SystemInfoGrid.Visibility == Visibility.Collapsed
                || ((Business.Params.NENoticeParams)cmd.DeliveryParam).TypeCode != _typeCode)
            {
                return;
            }

            // The viewer is notified before branching so it can finish its refresh or load state
            // whether the request succeeded or failed.
            SystemInfoIncrementalViewer.Notify(cmd.LoadResult);

            if (cmd.LoadResult == LoadResult.Failed)
            {
                // Only a failed first load shows the failure layout; failed refreshes and page
                // loads just show the error toast.
                if (cmd.HandleType == HandleType.FirstLoad)
                {
                    ShowLoadStateLayout(LoadState.Failed);
                }

                ToastMessage(cmd.GetErrorMessage());
            }
            else
            {
                switch (cmd.HandleType)
                {
                    case HandleType.FirstLoad:
                        {
                            ShowLoadStateLayout(LoadState.Success);

                            var pagedList = (PagedList<NENoticeModel>)cmd.Model;
                            var items = pagedList.Items;

                            _msgNoticeListViewModel.Reset();

                            // An empty first page leaves the list cleared, because Reset has
                            // already run, and shows a hint toast.
                            if (items == null || items.Count == 0)
                            {
                                ToastMessage("暂无通知列表");
                                return;
                            }

                            _msgNoticeListViewModel.AddNotice(items);
                            break;
                        }
                    case HandleType.Refresh:
                        {
                            var pagedList = (PagedList<NENoticeModel>)cmd.Model;
                            var items = pagedList.Items;

                            // A refresh replaces the whole list with page 1, while IncreaseLoad
                            // below appends its page to the items already shown.
                            _msgNoticeListViewModel.Reset();
                            _msgNoticeListViewModel.AddNotice(items);

                            break;
                        }
                    case HandleType.IncreaseLoad:
                        {
                            var pagedList = (PagedList<NENoticeModel>)cmd.Model;
                            var items = pagedList.Items;

                            _msgNoticeListViewModel.AddNotice(items);
                            break;
                        }
                }
            }
        }

        private void ShowLoadStateLayout(LoadState state)
        {
            // Loading and Failed both show the waiting layout, in loading or non-loading form;
            // Success hides it without changing its state.
            switch (state)
            {
                case LoadState.Loading:
                    ShowSystemInfoListLoadWaiting(true, true);
                    break;
                case LoadState.Failed:
                    ShowSystemInfoListLoadWaiting(true, false);
                    break;
                case LoadState.Success:
                    ShowSystemInfoListLoadWaiting(false);
                    break;
            }
        }

        private void ShowSystemInfoListLoadWaiting(bool visible, bool? loading = null)
        {
            // A null loading value leaves the layout state as it is and only changes visibility.
            if (loading != null)
            {
                SystemInfoListLoadWaiting.SetLayoutState(loading.GetValueOrDefault());
            }

            SystemInfoListLoadWaiting.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        private void ShowDetailLayout(bool visible)
        {
            DetailGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SetNewLastMsg(bool visible)
        {
            // The badge is visible only when asked for and the first tab is not selected; passing
            // false always hides it.
            IsNewMsgImage.Visibility = MsgTabControl.SelectedIndex != 0 && visible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void PostNewNECreateAccount()
        {
            // Blocks input and shows the waiting overlay while the account is created; the
            // callback undoes both whatever the outcome.
            IsHitTestVisible = false;
            LoadingWaiting.Visibility = Visibility.Visible;
            var cmd = new CommandOfNECreateAccount { UriParam = App.UserConfigInfos().Id };
            cmd.NotifyResult += NECreateAccount_NotifyResult;
            BusinessCommandManager.Start(cmd);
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
                // Saves the new account id and token to the user config before configuring the
                // bridger, the same configuration call Init makes for an existing account.
                var model = (NetEaseModel)cmd.Model;
                App.UserConfigInfos().NEAccId = model.accid;
                App.UserConfigInfos().NEToken = model.token;

                WDTalkingManagerBridger.Instance().ConfigNeAccountInfo();
            }
        }

        private void SetLastMsgChat(NELastMsgItemViewModel item)
        {
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            // Without a talking manager, nothing happens: the chat is not shown and neither stored
            // id changes.
            if (manager == null)
            {
                return;
            }
            ShowChat(true);
            // Makes the entry the current session and zeroes its unread count; a team session
            // updates the class id, and any other session type updates the peer id.
            manager.SetCurrentSession(item.NeAccId, item.TypeName, item.SessionType);
            manager.SetSeesionUnReadToZero(item.NeAccId, item.SessionType);
            if (item.SessionType == NIMSessionType.Team)
            {
                _classAccId = item.NeAccId;
            }
            else
            {
                _neAccId = item.NeAccId;
            }
            LogHelper.Write(string.Format("SetLastMsgChat AccId：{0}", item.NeAccId));
        }

        private void SetPersonMsgChat(NEPresonListItemViewModel item)
        {
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            if (manager == null)
            {
                return;
            }
            ShowChat(true);
            // Person entries always open a one-to-one session keyed by the entry's account id, and
            // only the peer id is updated.
            manager.SetCurrentSession(item.AccId, item.NickName, NIM.Session.NIMSessionType.P2P);
            manager.SetSeesionUnReadToZero(item.AccId, NIM.Session.NIMSessionType.P2P);
            _neAccId = item.AccId;
            LogHelper.Write(string.Format("SetPersonMsgChat AccId：{0}", item.AccId));
        }

        private void SetClassMsgChat(NEClassListItemViewModel item)
        {
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            if (manager == null)
            {
                return;
            }
            ShowChat(true);
            // Class entries always open a team session keyed by the group id, and only the class
            // id is updated.
            manager.SetCurrentSession(item.GroupId, item.ClassName, NIM.Session.NIMSessionType.Team);
            manager.SetSeesionUnReadToZero(item.GroupId, NIM.Session.NIMSessionType.Team);
            _classAccId = item.GroupId;
            LogHelper.Write(string.Format("SetClassMsgChat GroupId：{0}", item.GroupId));
        }

        private void ShowChat(bool visible)
        {
            // A single manager view is shared, so it may still be hosted by another
            // ContentControl. Since a WPF element can have only one logical parent, it is detached
            // from that host before being placed here, and only when the host here is empty.
            // Hiding clears the host and stops the chat.
            var manager = WDTalkingManagerBridger.Instance().TalkingManager();
            if (visible)
            {
                ShowDetailLayout(true);
                if (ChatMsgContentControl.Content == null)
                {
                    var preParent = manager.Parent as ContentControl;
                    if (preParent != null && !Equals(preParent, ChatMsgContentControl))
                        preParent.Content = null;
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
    }
}
