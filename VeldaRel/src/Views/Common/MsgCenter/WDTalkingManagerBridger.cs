/*
 * A single shared instance wraps the fc_talking_manager chat component. It logs in with the
 * account held in UserConfigInfos, tracks login state, keeps the recent-session list model, and
 * turns component callbacks into events for the UI. Each callback handler checks the application
 * dispatcher; when called from another thread, it re-posts itself with BeginInvoke, so view-model
 * changes and events happen on the UI thread. ConfigNeAccountInfo creates and subscribes the
 * component and starts login. Logout unsubscribes, logs out, drops the component and clears the
 * list, so a later ConfigNeAccountInfo builds a fresh one.
 */
using VeldaRel.Business.Model;
using VeldaRel.Common.Config;
using VeldaRel.Common.Const;
using VeldaRel.Log;
using VeldaRel.ViewModel.Ne;
using fc_talking_manager_org_datalib;
using fc_talking_managerlib;
using NIM.Message;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace VeldaRel.Views.Common.MsgCenter
{
    public class WDTalkingManagerBridger
    {
        static WDTalkingManagerBridger _talkingManagerBridger;
        /// <summary>
        /// Created on the first call; every later call returns the same instance.
        /// </summary>
        public static WDTalkingManagerBridger Instance()
        {
            if (_talkingManagerBridger == null)
            {
                _talkingManagerBridger = new WDTalkingManagerBridger();
            }
            return _talkingManagerBridger;
        }

        public NeLastMsgListViewModel LastMsgViewModel()
        {
            return _lastMsgViewModel;
        }

        //判断是否存在未读取消息
        public bool HasNoSeeMsg()
        {
            // True when any session has unread messages; false for an empty list.
            return _lastMsgViewModel.Items.Any(t => t.NoSeeCount > 0);
        }

        public delegate void NotifyRecvNewMsgEventHandle(bool isHistory, int notReadCount);
        public event NotifyRecvNewMsgEventHandle NotifyRecvNewMsg;
        protected virtual void OnNotifyRecvNewMsg(bool isHistory, int notReadCount)
        {
            if (NotifyRecvNewMsg != null)
            {
                NotifyRecvNewMsg(isHistory, notReadCount);
            }
        }

        public delegate void LoginStateEventHandle(int resCode, string errorMsg);
        public event LoginStateEventHandle LoginState;
        protected virtual void OnLoginState(int rescode, string errormsg)
        {
            if (LoginState != null)
            {
                LoginState(rescode, errormsg);
            }
        }

        public delegate void NotifyShowCoverEventHandle(bool visible);
        public event NotifyShowCoverEventHandle NotifyShowCover;
        protected virtual void OnNotifyShowCover(bool visible)
        {
            if (NotifyShowCover != null)
            {
                NotifyShowCover(visible);
            }
        }

        public delegate void TalkToUserEventHandle(int type, string userAccId, string classAccId);
        public event TalkToUserEventHandle TalkToUser;
        protected virtual void OnTalkToUser(int type, string userAccId, string classAccId)
        {
            if (TalkToUser != null)
            {
                TalkToUser(type, userAccId, classAccId);
            }
        }

        public fc_talking_manager TalkingManager()
        {
            return _talkingManager;
        }
        /// <summary>
        /// 响应右上角返回，收起会话列表
        /// </summary>
        public void ClickReturn()
        {
            if (_talkingManager != null)
            {
                _talkingManager.Return();
            }
        }
        /// <summary>
        /// 退出聊天
        /// </summary>
        public void Logout()
        {
            // The state is reset before logging out so that login and logout callbacks arriving
            // afterwards return early on the None check.
            _state = NeLoginState.None;
            if (_talkingManager != null)
            {
                _talkingManager.SessionChange -= _talkingManager_SessionChange;
                _talkingManager.ClickReturn -= _talkingManager_ClickReturn;
                _talkingManager.LoginStatus -= _talkingManager_LoginStatus;
                _talkingManager.logOutStatus -= _talkingManager_logOutStatus;
                _talkingManager.OnUserNameCardChanged -= _talkingManager_OnUserNameCardChanged;
                _talkingManager.OnCheckAuth -= _talkingManager_OnCheckAuth;
                _talkingManager.OnGetAllRecentSessionsResult -= _talkingManager_OnGetAllRecentSessionsResult;
                
                _talkingManager.LogOut();
                // Dropping the reference makes the next ConfigNeAccountInfo create and subscribe a
                // new component.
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

        public void DeleteSession( NIM.Session.NIMSessionType type, string id)
        {
            LogHelper.Write(string.Format("DeleteSession type:{0},id:{1}", type, id));
            if (_talkingManager != null)
            {
                _talkingManager.DeleteSession(type, id);
            }
        }

        private NeLoginState _state = NeLoginState.None;

        /// <summary>
        /// Does nothing for a user without a chat account. Login starts only from None, so repeated
        /// calls while logging in or logged in are ignored. A failed login returns the state to
        /// None, which allows a retry.
        /// </summary>
        public void ConfigNeAccountInfo()
        {
            if (!UserConfigInfos.Instance().HadNeAccount())
            {
                return;
            }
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
            if (_state == NeLoginState.None)
            {
                _state = NeLoginState.Logining;
                var log = string.Format("_talkingManager Login:id:{0}", UserConfigInfos.Instance().NEAccId);
                LogHelper.Write(log);
                _talkingManager.Login(UserConfigInfos.Instance().NEAccId, UserConfigInfos.Instance().NEToken, SiteConst.NeAppKey);
            }
        }

        public NeLoginState State
        {
            get { return _state; }
        }
        /// <summary>
        /// Code 200 requests all sessions and marks the state Successed; any other code returns it
        /// to None. LoginState is raised in both cases.
        /// </summary>
        void _talkingManager_LoginStatus(int ResCode, string errorMsg)
        {
            if (_state == NeLoginState.None) return;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                LogHelper.Write(string.Format("_talkingManager_LoginStatus:{0},errorMsg:{1}",ResCode,errorMsg));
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
                // Re-posts the same arguments to the UI thread, where the None check runs again
                // before any state changes.
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnLoginStatusDelegate(_talkingManager_LoginStatus), ResCode, errorMsg);
            }
        }

        void _talkingManager_logOutStatus(int ResCode, string logOutMsg, bool bNeedRelogin = false)
        {
            if (_state == NeLoginState.None) return;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                LogHelper.Write(string.Format("_talkingManager_logOutStatus:ResCode:{0},logOutMsg:{1},bNeedRelogin:{2}",ResCode,logOutMsg,bNeedRelogin));
                // The state returns to None only when relogin is requested and ResCode is not -1.
                // For example, (-1, true) leaves the state unchanged. No event is raised here.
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

        readonly NeLastMsgListViewModel _lastMsgViewModel = new NeLastMsgListViewModel();

        /// <summary>
        /// Sessions with a blank Id or blank senderId are skipped by both session handlers.
        /// </summary>
        bool IsValidSession(BdRecentSession session)
        {
            //无效群ID的情况
            if (string.IsNullOrWhiteSpace(session.Id) || string.IsNullOrWhiteSpace(session.senderId))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Adds each valid session and raises NotifyRecvNewMsg once per session, with isHistory
        /// true and that session's msgNumber.
        /// </summary>
        void _talkingManager_OnGetAllRecentSessionsResult(List<BdRecentSession> listData)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                foreach (BdRecentSession session in listData)
                {
                    if (IsValidSession(session))
                    {
                        _lastMsgViewModel.Add(session);
                        OnNotifyRecvNewMsg(true, session.msgNumber);
                    }
                }
            } 
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnGetAllRecentSessionsDelegate(_talkingManager_OnGetAllRecentSessionsResult), listData);
            }
        }

        void _talkingManager_OnUserNameCardChanged(Dictionary<string, string> dicChangedID2Name)
        { 
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Passes the id-to-name changes to the list model on the UI thread.
                _lastMsgViewModel.UpdateNickName(dicChangedID2Name);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnUserNameCardChangedDelegate(_talkingManager_OnUserNameCardChanged), dicChangedID2Name);
            }
        }

        void _talkingManager_ClickReturn(bool bMasked)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Forwards the component's mask flag as NotifyShowCover.
                OnNotifyShowCover(bMasked);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnClickReturnDelegate(_talkingManager_ClickReturn), bMasked);
            }
        }

        void _talkingManager_SessionChange(int resCode, BdRecentSession changeData)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Only code 200 updates the list; the event is raised with isHistory false to mark
                // a live message.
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

        void _talkingManager_OnCheckAuth(int type, string userID, string teamID)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Forwards the type, user id and team id unchanged as TalkToUser.
                OnTalkToUser(type, userID, teamID);
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new fc_talking_manager.OnCheckAuthencationDelegate(_talkingManager_OnCheckAuth), type, userID, teamID);
            }
        }
		fc_talking_manager _talkingManager;
	}
}
