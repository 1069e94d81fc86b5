/*
 * Wraps one fc_talking_manager behind a singleton, relays its callbacks as this class's own
 * events, and keeps a NELastMsgViewModel of recent sessions. ConfigNeAccountInfo creates the
 * manager, subscribes seven handlers and starts a login. A 200 login result requests all sessions,
 * and both that list and later session changes are filtered, added to the view model and announced
 * through NotifyRecvNewMsg. Each callback handler that runs off the WPF dispatcher thread re-posts
 * itself there with BeginInvoke, so view-model changes and raised events happen on the UI thread.
 * Logout removes the same seven handlers, logs out, drops the manager and clears the view model,
 * so the next ConfigNeAccountInfo builds a fresh manager.
 */
using fc_talking_manager_org_datalib;
using fc_talking_managerlib;
using VeldaRel.Business.ViewModel;
using VeldaRel.Common;
using VeldaRel.Log;
using NIM.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VeldaRel.Business
{
    /// <summary>
    /// 客户端与fc-talking-manager对应的桥接器
    /// </summary>
    public class WDTalkingManagerBridger
    {
        /// <summary>
        /// One view model serves every login: Logout clears it with Reset(true) instead of
        /// replacing it, so bindings to it stay valid.
        /// </summary>
        private readonly NELastMsgViewModel _lastMsgViewModel = new NELastMsgViewModel();
        /// <summary>
        /// Login gate: only None or Failed lets ConfigNeAccountInfo start a login, and login or
        /// logout callbacks arriving in those states are dropped.
        /// </summary>
        private NeLoginState _state = NeLoginState.None;


        /// <summary>
        /// Created by the first Instance call and returned on every later call.
        /// </summary>
        private static WDTalkingManagerBridger _talkingManagerBridger;
        public static WDTalkingManagerBridger Instance()
        {
            if (_talkingManagerBridger == null)
            {
                _talkingManagerBridger = new WDTalkingManagerBridger();
            }
            return _talkingManagerBridger;
        }

        public NELastMsgViewModel LastMsgViewModel()
        {
            return _lastMsgViewModel;
        }

        /// <summary>
        /// True when at least one session has an unseen count above zero; false for an empty list.
        /// </summary>
        public bool HasNoSeeMsg()
        {
            return _lastMsgViewModel.Items.Any(t => t.NoSeeCount > 0);
        }

        /// <summary>
        /// isHistory is true for sessions from the full session list and false for live session
        /// changes; notReadCount carries the session's msgNumber.
        /// </summary>
        public delegate void NotifyRecvNewMsgEventHandle(bool isHistory,int notReadCount);
        /// <summary>
        /// 收到新消息通知
        /// </summary>
        public event NotifyRecvNewMsgEventHandle NotifyRecvNewMsg;
        protected virtual void OnNotifyRecvNewMsg(bool isHistory, int notReadCount)
        {
            if (NotifyRecvNewMsg != null)
            {
                NotifyRecvNewMsg(isHistory, notReadCount);
            }
        }

        public delegate void LoginStateEventHandle(int resCode,string errorMsg);
        /// <summary>
        /// 用户登录状态
        /// </summary>
        public event LoginStateEventHandle LoginState;
        protected virtual void OnLoginState(int rescode,string errormsg)
        {
            if (LoginState != null)
            {
                LoginState(rescode, errormsg);
            }
        }

        public delegate void NotifyShowCoverEventHandle(bool visible);
        /// <summary>
        /// 通知遮罩层
        /// </summary>
        public event NotifyShowCoverEventHandle NotifyShowCover;
        protected virtual void OnNotifyShowCover(bool visible)
        {
            if (NotifyShowCover != null)
            {
                NotifyShowCover(visible);
            }
        }

        /// <summary>
        /// Raised from the manager's OnCheckAuth callback with its type, user id and team id passed
        /// through unchanged.
        /// </summary>
        public delegate void TalkToUserEventHandle(int type, string userAccId, string classAccId);
        public event TalkToUserEventHandle TalkToUser;

        protected virtual void OnTalkToUser(int type, string userAccId, string classAccId)
        {
            if (TalkToUser != null)
            {
                TalkToUser(type, userAccId, classAccId);
            }
        }
        /// <summary>
        /// Null until ConfigNeAccountInfo runs and again after Logout, which is why each method
        /// using it checks for null first.
        /// </summary>
        private fc_talking_manager _talkingManager;
        public fc_talking_manager TalkingManager()
        {
            return _talkingManager;
        }

        public void ClickReturn()
        {
            if (_talkingManager!=null)
            {
                _talkingManager.Return();
            }
        }


        public void Logout()
        {
            // The state is set to None before LogOut so any login or logout callback that still
            // arrives hits the None guard and is ignored.
            _state = NeLoginState.None;
            if (_talkingManager != null)
            {
                // Handlers are removed before LogOut, and they match the subscriptions in
                // ConfigNeAccountInfo one for one, so a later re-login does not add a second
                // subscription.
                _talkingManager.SessionChange -= _talkingManager_SessionChange;
                _talkingManager.ClickReturn -= _talkingManager_ClickReturn;
                _talkingManager.LoginStatus -= _talkingManager_LoginStatus;
                _talkingManager.logOutStatus -= _talkingManager_logOutStatus;
                _talkingManager.OnUserNameCardChanged -= _talkingManager_OnUserNameCardChanged;
                _talkingManager.OnCheckAuth -= _talkingManager_OnCheckAuth;
                _talkingManager.OnGetAllRecentSessionsResult -= _talkingManager_OnGetAllRecentSessionsResult;
                _talkingManager.LogOut();
                _talkingManager = null;
                LogHelper.Write("fc_talking_manager logout");
            }
            if (_lastMsgViewModel != null)
            {
                _lastMsgViewModel.Reset(true);
            }
        }

        public void StopChat()
        {
            if (_talkingManager != null)
            {
                _talkingManager.StopAllChat();
            }
        }

        public void DeleteSession(NIMSessionType type, string id)// 删除会话
        {
            // Only logs when no manager exists; the delete is skipped.
            LogHelper.Write(String.Format("DeleteSession type:{0},id:{1}",type,id));
            if (_talkingManager != null)
            {
                _talkingManager.DeleteSession(type, id);
            }
        }


        public void ConfigNeAccountInfo()
        {
            // Users without an NE account get no manager and no login.
            if (!App.UserConfigInfos().HadNeAccount())
            {
                return;
            }
            // The manager is built only once, so repeated calls reuse it and its subscriptions.
            if (_talkingManager == null)
            {
                _talkingManager = new fc_talking_manager();
                _talkingManager.SessionChange += _talkingManager_SessionChange;
                _talkingManager.ClickReturn += _talkingManager_ClickReturn;
                _talkingManager.LoginStatus += _talkingManager_LoginStatus;
                _talkingManager.logOutStatus += _talkingManager_logOutStatus;
                _talkingManager.OnUserNameCardChanged += _talkingManager_OnUserNameCardChanged;
                _talkingManager.OnCheckAuth += _talkingManager_OnCheckAuth;
                _talkingManager.OnGetAllRecentSessionsResult += _talkingManager_OnGetAllRecentSessionsResult;
            }
            // Calls made while Logining or Successed are ignored, so repeated calls do not start
            // overlapping logins.
            if (_state == NeLoginState.Failed || _state==NeLoginState.None)
            {
                _state = NeLoginState.Logining;
                string json = String.Format("_talkingManager Login:id:{0},appkey:{1}", App.UserConfigInfos().NEAccId, SiteConst.NeAppKey);
                LogHelper.Write(json);
                _talkingManager.Login(App.UserConfigInfos().NEAccId, App.UserConfigInfos().NEToken, SiteConst.NeAppKey);
            }
        }

        public NeLoginState State
        {
            get { return _state; }
        }

        private void _talkingManager_LoginStatus(int ResCode, string errorMsg)
        {
            // Checked before the dispatcher hop and again when the re-posted call runs, so a
            // Logout in between drops the result.
            if (_state == NeLoginState.Failed || _state == NeLoginState.None)
            {
                return;
            }
            if (Application.Current.Dispatcher.CheckAccess())
            {
                LogHelper.Write(String.Format("_talkingManager_LoginStatus:{0},errorMsg:{1}",ResCode,errorMsg));
                // On 200 the full session list is requested (answered in
                // _talkingManager_OnGetAllRecentSessionsResult) and the state becomes Successed.
                // Any other code returns to None, so the next ConfigNeAccountInfo retries.
                if (ResCode == 200)
                {
                    _talkingManager.getAllSessions();
                    _state = NeLoginState.Successed;
                }
                else
            	{
                    _state = NeLoginState.None;
                }
                OnLoginState(ResCode, errorMsg);
            }
            else
            {
                // Re-posts the same handler with the same arguments to the UI thread; the state
                // check runs again there.
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnLoginStatusDelegate(_talkingManager_LoginStatus), ResCode, errorMsg);
            }
        }

        private void _talkingManager_logOutStatus(int ResCode, string logOutMsg, bool bNeedRelogin = false)
        {
            if (_state == NeLoginState.Failed || _state == NeLoginState.None)
            {
                return;
            }
            if (Application.Current.Dispatcher.CheckAccess())
            {
                LogHelper.Write(String.Format("_talkingManager_logOutStatus:ResCode:{0},logOutMsg:{1},bNeedRelogin:{2}",ResCode,logOutMsg,bNeedRelogin));
                // Both operands of & are always evaluated. The state falls back to None only when
                // a relogin is requested and ResCode is not -1. For example, ResCode 0 with
                // relogin true gives None, but ResCode -1 keeps the state. No event is raised
                // either way.
                if (ResCode != -1 & bNeedRelogin)
                {
                    _state = NeLoginState.None;
                }         
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnLogOutDelegate(_talkingManager_logOutStatus), ResCode, logOutMsg, bNeedRelogin);
            }
        }

        /// <summary>
        /// A session is kept only when both its Id, reached through the BdOrgData cast, and its
        /// senderId are non-blank.
        /// </summary>
        private bool IsValidSession(BdRecentSession session)
        {
            if (String.IsNullOrWhiteSpace(((BdOrgData)session).Id) || String.IsNullOrWhiteSpace(session.senderId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each valid session is added and raises NotifyRecvNewMsg(true, msgNumber), so one list of
        /// N valid sessions raises N events. Invalid sessions are skipped silently.
        /// </summary>
        private void _talkingManager_OnGetAllRecentSessionsResult(List<BdRecentSession> listData)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                foreach (BdRecentSession item in listData)
                {
                    if (IsValidSession(item))
                    {
                        _lastMsgViewModel.Add(item);
                        OnNotifyRecvNewMsg(true, item.msgNumber);
                    }
                }
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnGetAllRecentSessionsDelegate(_talkingManager_OnGetAllRecentSessionsResult), listData);
            }
        }
        /// <summary>
        /// Passes the map of changed ids to new names to the view model, which updates matching
        /// nicknames.
        /// </summary>
        private void _talkingManager_OnUserNameCardChanged(Dictionary<string, string> dicChangedID2Name)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                _lastMsgViewModel.UpdateNickName(dicChangedID2Name);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnUserNameCardChangedDelegate(_talkingManager_OnUserNameCardChanged), dicChangedID2Name);
            }
        }
        /// <summary>
        /// bMasked is forwarded unchanged to NotifyShowCover subscribers.
        /// </summary>
        private void _talkingManager_ClickReturn(bool bMasked)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnNotifyShowCover(bMasked);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnClickReturnDelegate(_talkingManager_ClickReturn), bMasked);
            }
        }
        /// <summary>
        /// Results other than 200 and invalid sessions are ignored. A valid change is added and
        /// raises NotifyRecvNewMsg with isHistory false.
        /// </summary>
        private void _talkingManager_SessionChange(int resCode, BdRecentSession changeData)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                if (resCode == 200)
                {
                    if (IsValidSession(changeData))
                    {
                        _lastMsgViewModel.Add(changeData);
                        OnNotifyRecvNewMsg(false, changeData.msgNumber);
                    }
                }
                
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnSessionChangeDelegate(_talkingManager_SessionChange), resCode, changeData);
            }
        }

        /// <summary>
        /// Forwards the check straight to TalkToUser on the UI thread.
        /// </summary>
        private void _talkingManager_OnCheckAuth(int type, string userID,string teamID)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                OnTalkToUser(type, userID, teamID);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnCheckAuthencationDelegate(_talkingManager_OnCheckAuth), type, userID, teamID);
            }
        }


    }
}
