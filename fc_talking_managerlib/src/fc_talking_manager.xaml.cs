/*
 * Wraps the NIM SDK in a chat control for one signed-in account. It logs in and out, keeps a
 * shared cache of user and team names, and sends text, image and file messages. It also shows live
 * and stored history and keeps the input box under a character limit. Login and LogOut both run on
 * the UI dispatcher and share a set of progress flags, so a logout asked for during login, or a
 * login asked for during logout, is replayed once the running step finishes. SDK callbacks arrive
 * through delegates and are marshalled back with Dispatcher.Invoke before any control is touched,
 * while the helper objects built in Initailize render the lists from the selected id and session
 * type kept here. In DeleteSession, SetCurrentSession and GetNicNameByID, an ID shorter than 32
 * characters is treated as a team and a longer one as a person.
 */
using fc_talking_manager_org_datalib;
using Microsoft.Win32;
using NIM;
using NimUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using NIM.Session;
using fc_talking_manager_user_control;
using Path = System.IO.Path;

namespace fc_talking_managerlib
{
	/// <summary>
	/// fc_talking_manager.xaml 的交互逻辑
	/// </summary>
	public partial class fc_talking_manager : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Binding source for the display name in the header; Initailize binds btCurName.Text to
		/// its CurNickName, and SetCurrentSession, LogOut and OnReturn2TeamChat change it.
		/// </summary>
		public BindingData localData;
		/// <summary>
		/// Public so outside code can reach the recent-session list; the SessionChange event
		/// accessors forward their handlers to this helper.
		/// </summary>
		public fc_recent_session_helper _fc_recent_session_helper;
		private fc_friends_helper _fc_friends_helper;
		private fc_class_helper _fc_class_helper;
		private fc_input_helper _fc_input_helper;
		private fc_history_searcher _fc_history_searcher;
		/// <summary>
		/// Set while a history page query is running and cleared in the QueryHistory callback, so
		/// the scroll auto-load handler does not start a second query on top of it.
		/// </summary>
		private bool _bQuering;
		/// <summary>
		/// Set only by a successful login step, either manual or auto-relogin, and cleared by a
		/// failed login step, a disconnect or a logout result; most entry points check it together
		/// with _bLogOutCalled.
		/// </summary>
		private bool _bLogin;
		/// <summary>
		/// Session type used for sending and resending; SetCurrentSession derives it from the
		/// length of the ID, not from its argument.
		/// </summary>
		private NIMSessionType _curSessionType;
		/// <summary>
		/// Snapshot of the paragraphs copied from the input box, one Paragraph per source
		/// paragraph; the paste handler rebuilds content from it.
		/// </summary>
		private List<object> _listObjectsCopied;
		/// <summary>
		/// Last successful history query result; the last record in it anchors the next page of
		/// older messages.
		/// </summary>
		private NIM.Messagelog.MsglogQueryResult lastHistoryRes;
		/// <summary>
		/// Last search hit opened on the history page, so picking it again does not reload the
		/// list.
		/// </summary>
		private BindingListBoxData _lastSelectedData;
		private bool bClassesOK;
		private bool bFriendOK;
		private bool bGetAllAcount;
		/// <summary>
		/// True when Login gets the account already held in _selfId; HandleLoginResult then keeps
		/// the helpers' data directories as they are.
		/// </summary>
		private bool _isSameAccid;
		/// <summary>
		/// ScrollViewer inside LVHistoryDoc, found in gWindow_Loaded; the mouse wheel handler does
		/// nothing while it is null.
		/// </summary>
		private ScrollViewer _scrollerForHistory;
		/// <summary>
		/// Makes InitSDK run its init and handler registration once; ReleaseSDK clears it so the
		/// next Login sets everything up again.
		/// </summary>
		private bool _inited;
		/// <summary>
		/// TextChanged fires while the control is still being built, so the length check waits for
		/// the window to load.
		/// </summary>
		private bool _bWindowLoaded;
		/// <summary>
		/// Set when a one-to-one chat is opened from a team member's header; Return then leads back
		/// to the team chat.
		/// </summary>
		private bool _bAtTeam2SingleChating;
		/// <summary>
		/// Set by every LogOut call and cleared only by a successful login step; while set,
		/// handlers behave as if logged out even before the SDK confirms.
		/// </summary>
		private bool _bLogOutCalled;
		/// <summary>
		/// Set by a LogOut that arrives while a login is running; HandleLoginResult runs the logout
		/// once the login step succeeds.
		/// </summary>
		private bool _bLogOutCalledInLoginProcess;
		/// <summary>
		/// Set by a Login that arrives while a logout is running; OnCleanUp then replays it from
		/// _loginPara.
		/// </summary>
		private bool _bLogInCalledinLogOutProcess;
		/// <summary>
		/// Set by the kick callback so HandleLogOutResult does not raise a second logout status for
		/// the same event.
		/// </summary>
		private bool _bKicked;
		/// <summary>
		/// True from the SDK login call until its login step, or a failed link step, comes back.
		/// </summary>
		private bool _bLoginProgressing;
		/// <summary>
		/// True from the SDK logout call until OnCleanUp has released the SDK.
		/// </summary>
		private bool _bLogoutProgressing;
		private ObservableCollection<BdImage> _imagePathCollection = new ObservableCollection<BdImage>();
		/// <summary>
		/// Off-screen box used as scratch space for turning pasted RTF into a FlowDocument that can
		/// be measured and stripped of images.
		/// </summary>
		private RichTextBox _rtb = new RichTextBox();
		/// <summary>
		/// Holds the credentials of a Login made during logout so OnCleanUp can replay the call.
		/// </summary>
		private loginPara _loginPara = new loginPara() { ID = "", token = "", appKey = "" };

		public fc_talking_manager()
		{
			// The XAML controls must exist before Initailize, which attaches handlers to
			// InputTextBox and LVHistoryDoc and binds to btCurName.
			this.InitializeComponent();

			// 插入代码以完成构造函数
			this.DataContext = this;
			GlobalMethod._pMainWindow = gWindow;
			Initailize();
			fc_talking_manager_logger.WriteLog("start up----------------\r\n");
			// The not-logged-in notice is shown by a send attempt and hidden by this timer two
			// seconds after it starts.
			dTimerNotLogin.Tick += DTimerNotLogin_Tick;
			dTimerNotLogin.Interval = new TimeSpan(0, 0, 2);
		}

		// 初始化方法
		#region
		private void Initailize()
		{
			// 将数据绑定到控件和表
			DataObject.AddPastingHandler(InputTextBox, OnRichTextBoxPaste);
			// Copy and paste handlers work as a pair: copying stores the RTF and the selected
			// inlines, and a paste with the same RTF is rebuilt from those inlines so images come
			// back.
			DataObject.AddCopyingHandler(InputTextBox, OnRichTextBoxCopy);

			// A preview handler sees scroll commands on the history list before the list runs
			// them; a scroll to the very top there loads older history.
			CommandManager.AddPreviewExecutedHandler(LVHistoryDoc, OnScorllCommandForRichLVHistoryDoc);

			// 插入代码以完成初始化
			fc_talking_manager_logger.Init();

			//set empty to reduce time spending in first sticker
			_rtb.Document.Blocks.Clear();
			Paragraph p = new Paragraph();

			_rtb.Document.Blocks.Add(p);
			_rtb.Document.Blocks.Remove(p);

			GlobalMethod.LoadAllRes();
			// localData has to exist before the header binding below uses it as its source.
			localData = new BindingData();

			EmoParser.LoadEmo();
			// 将Emoj文件加载到ListBox的Image里
			EmoParser.GetEmoj(ref _imagePathCollection);

			// 将数据源绑定到各绑定UI
			ListEmoj.ItemsSource = _imagePathCollection;

			// 把当前登录账户名字绑定到当前账户名称栏
			btCurName.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new Binding("CurNickName") { Source = localData });

			// 初始化各helper
			_fc_recent_session_helper = new fc_recent_session_helper(this);
			// _selfId is still empty at this point; Login later passes the real account to each
			// helper through SetSelfID.
			_fc_friends_helper = new fc_friends_helper(_selfId);
			_fc_class_helper = new fc_class_helper(this);
			_fc_input_helper = new fc_input_helper(_selfId, this);
			_fc_history_searcher = new fc_history_searcher(this, _selfId);

			// The class helper's status handler has an empty body, so only the friends load status
			// reaches OnSetCurrentSession.
			_fc_friends_helper.LoadStatus += _fc_friends_helper_LoadStatus;
			_fc_class_helper.LoadStatus += _fc_class_helper_LoadStatus;

			_fc_class_helper.OnTeamNameCardUpdate += OnTeamNameCardUpdateInner;
			_fc_input_helper.OnQueryNicName += OnQueryUserNicNameInner;
			_fc_history_searcher.OnQueryNicName += OnQueryUserNicNameInner;
			_fc_recent_session_helper.OnQueryNicName += OnQueryUserNicNameInner;
			// The recent-session helper's full session list is passed on unchanged through
			// OnGetAllRecentSessionsResult.
			_fc_recent_session_helper.OnQueryAllRecentSessions += OnGetAllRecentSessionsResultInner;
		}
		#endregion

		private void _fc_friends_helper_LoadStatus(bool bLoadOk)
		{
			// The flag is set whatever bLoadOk says, and OnSetCurrentSession is called only when
			// the class flag is also set.
			bFriendOK = true;
			if(bFriendOK && bClassesOK)
			{
				OnSetCurrentSession(true);
			}

		}

		public void DeleteSession(NIM.Session.NIMSessionType sType, string sID)
		{
            // A null ID is ignored and no SDK call is made.
            if(sID == null)
            {
                return;
            }
            // Example: a 10-character ID is deleted as a team session whatever type was passed,
            // while an ID of 32 or more characters keeps the type given.
            if(sID.Length < 32)
            {
                sType = NIMSessionType.kNIMSessionTypeTeam;
            }
			fc_talking_manager_logger.WriteLog("DeleteRecentSession: (in) Id:{0}  SessionType:{1}****", sID, sType);
			NIM.Session.SessionAPI.DeleteRecentSession(sType, sID, delegate (int rescode, SessionInfo result, int totalUnreadCounts)
			{
				fc_talking_manager_logger.WriteLog("DeleteRecentSession:(out) rescode:{0} Id:{1} MsgId{2} SessionType:{3}****", rescode, result.Id, result.MsgId, result.SessionType);
				if(result.SessionType != sType)
				{
					// 回调中的SessionType表示真正删除的会话类型，但当时调用时并不知道该类型，所以先按ULT进行删除
					// 如果回调中的真正删除的会话类型和当时删除的不一致，则再次调用DeleteRecentSession，对另外的类型再删除一遍
					SessionAPI.DeleteRecentSession(result.SessionType, sID, null);
				}
				return;
			});
		}

		#region 各种事件
		// 添加事件定义
		private void _fc_class_helper_LoadStatus(bool bLoadOk)
		{
			// do nothing
		}

		/// <summary>
		/// Raised with true when the history search page opens and with false when Return goes back
		/// from it to the chat page.
		/// </summary>
		public delegate void OnClickReturnDelegate(bool bMasked);
		public event OnClickReturnDelegate ClickReturn;
		private void OnClickReturn(bool bMasked)
		{
			if (ClickReturn != null)
			{
				ClickReturn(bMasked);
			}
		}

		/// <summary>
		/// Raised for both the link and the login steps, from manual logins and from auto-relogin,
		/// with the numeric code and the enum name.
		/// </summary>
		public delegate void OnLoginStatusDelegate(int ResCode,string errorMsg);
		public event OnLoginStatusDelegate LoginStatus;
		private void OnLoginStatus(NIM.ResponseCode resCode)
		{
			if (LoginStatus != null)
			{
				LoginStatus((int)resCode, resCode.ToString());
			}
		}

		/// <summary>
		/// Codes seen here: -1 on disconnect, -2 on kick with bNeedRelogin true, and otherwise the
		/// SDK logout code with bNeedRelogin true.
		/// </summary>
		public delegate void OnLogOutDelegate(int ResCode, string logOutMsg, bool bNeedRelogin = false);
		public event OnLogOutDelegate logOutStatus;

		public delegate void OnClickUserHeaderDelegate(string NimID);
		public event OnClickUserHeaderDelegate ClickUserHeader;
		private void OnOnClickUserHeader(string NimID)
		{
			if (ClickUserHeader != null)
			{
				ClickUserHeader(NimID);
			}
		}

		public delegate void OnSessionChangeDelegate(int resCode,BdRecentSession changeData);
		/// <summary>
		/// Keeps no handler list of its own; add and remove go straight to the recent-session
		/// helper.
		/// </summary>
		public event OnSessionChangeDelegate SessionChange
       {
           add
           {
               if (_fc_recent_session_helper!=null)
               {
                   _fc_recent_session_helper.SessionChange += value;
               }
           }
           remove
           {
               if (_fc_recent_session_helper!=null)
               {
                   _fc_recent_session_helper.SessionChange -= value;
               }
           }
       }

		private void OnSetCurrentSession(bool bOk)
		{

		}

		public delegate void OnGetAllRecentSessionsDelegate(List<BdRecentSession> listData);
		public event OnGetAllRecentSessionsDelegate OnGetAllRecentSessionsResult;

		/// <summary>
		/// Raised with type 1 and the sender when a member's one-to-one chat is opened from a team,
		/// and with type 0 and the team when Return goes back to it.
		/// </summary>
		public delegate void OnCheckAuthencationDelegate(int type, string userID,string teamID);
		public event OnCheckAuthencationDelegate OnCheckAuth;
		private void OnCheckAuthInner(int type, string userID, string teamID)
		{
			if(OnCheckAuth != null)
			{
				OnCheckAuth(type, userID, teamID);
			}
		}

		public delegate void OnCanSetCurrentSessionDelegate(bool bOk);
		public event OnCanSetCurrentSessionDelegate CanSetCurrentSessionStatus;
		private void GetUserCardReady(bool bOk)
		{
			if(CanSetCurrentSessionStatus != null)
			{
				CanSetCurrentSessionStatus(bOk);
			}
		}

		private void OnlogOutStatus(int rescode, string resStr,bool bNeedReLogin = false)
		{
			if (logOutStatus != null)
			{
				logOutStatus(rescode, resStr, bNeedReLogin);
			}
		}

		public delegate void OnUserNameCardChangedDelegate(Dictionary<string, string> dicChangedID2Name);
		public event OnUserNameCardChangedDelegate OnUserNameCardChanged;
		private void OnUserNameCardChangedInner(Dictionary<string,string> changedDic)
		{
			// Name updates arriving while logged out, or after LogOut was called, are dropped.
			if (!_bLogin || _bLogOutCalled)
			{
				return;
			}
			Action res = () => 
			{
				foreach (var ele in changedDic)
				{
					fc_talking_manager_logger.WriteLog("OnUserNameCardChangedInner:Id:{0} Name:{1}", ele.Key, ele.Value);
				}
				if (OnUserNameCardChanged!=null)
				{
					OnUserNameCardChanged(changedDic);
				}
			};
			// Invoke blocks the calling SDK thread until the handlers finish on the UI thread, so
			// controls can be updated safely inside them.
			Dispatcher.Invoke(res);
		}

		private void OnQueryUserNicNameInner(List<string> Ids)
		{
			// An empty list is dropped so no empty SDK query is made.
			if(Ids.Count == 0)
			{
				return;
			}
			GetNicNameByID(Ids);
		}

		private void OnTeamNameCardUpdateInner(Dictionary<string, string> dic)
		{
			OnUserNameCardChangedInner(dic);
		}

		private void OnGetAllRecentSessionsResultInner(List<BdRecentSession> listData)
		{
			if(OnGetAllRecentSessionsResult != null)
			{
				OnGetAllRecentSessionsResult(listData);
			}
		}

		private void OnScorllCommandForRichLVHistoryDoc(object sender, ExecutedRoutedEventArgs e)
		{
			// if List is longer than screen, This method will be trigged by Mouse wheel events.
			// unless using the scroll bar.
			// so we compute the condition: If listview is scroll up and to the top ...
			RoutedCommand rC = (RoutedCommand)e.Command;

			// LineDown can never reach the top of the list, so it is ignored.
			if (rC.Name.Equals("LineDown", StringComparison.CurrentCultureIgnoreCase))
			{
				return;
			}
			else if (rC.Name.Equals("ScrollToVerticalOffset", StringComparison.CurrentCultureIgnoreCase))
			{
				ScrollViewer sv = e.OriginalSource as ScrollViewer;
				// An offset of exactly 0 means the user scrolled to the top, so the next page of
				// older records is requested.
				if (sv.VerticalOffset == 0)
				{
					SearchMoreHistory();
				}
				return;
			}
		}

		private void SearchMoreHistory()
		{
			// The anchor is the history searcher's last shown message, not lastHistoryRes; a null
			// anchor means nothing has been searched yet.
			NIM.NIMIMMessage msg = _fc_history_searcher.GetLastSearchedMsg();
			if (msg == null)
			{ 
				// skip
				return;
			}
			_bQuering = true;
			int count = lastHistoryRes.Count;

			long clientMsgId = 0; 
			long.TryParse(msg.ClientMsgID, out clientMsgId);
			// Asks for 20 local records before that message's time and client id, with no busy
			// indicator since the last argument is false.
			QueryHistory(msg.TalkID, msg.SessionType, msg.TimeStamp, 20, clientMsgId, false, false, false);
		}
		#endregion

		#region 登录登出
		// SDK及各账户信息初始化
		#region
		private void InitSDK(string appKey)
		{
			// Every Login calls this method; after the first call it returns here until ReleaseSDK
			// clears _inited.
			if (_inited)
			{
				return;
			}
			// The SDK data folder is named after the app key, so each app key gets its own folder
			// under "MessageCenter/".
			_appKey = appKey;
			// App data dir can be set to relative path or absolute path
			// App data dir under USER_AppData will be created automatically to save log, chat log, etc.
			if (!NIM.ClientAPI.Init("MessageCenter/" + _appKey, "", null))
			{
                fc_talking_manager_logger.WriteLog("Init failed--------------------------------\n");
			}

			// The helpers register their own SDK callbacks, and ReleaseSDK undoes the registration
			// on the same two helpers.
			_fc_recent_session_helper.InitSDK();
            _fc_friends_helper.InitSDK();
			NIM.ClientAPI.KickoutResultHandler KickoutResult = result =>
			{
				fc_talking_manager_logger.WriteLog("logOut by kick:reason:{0}--------------------------------\n", result.KickReason.ToString());
				// The flag is set before reporting so the logout started below does not report the
				// kick a second time from HandleLogOutResult.
				_bKicked = true;
				string errStr = result.KickReason.ToString();
				// Reported as -2 with relogin requested, then a full LogOut releases the SDK.
				OnlogOutStatus(-2, errStr,true);
				LogOut();
			};

			Action DisConnectedResult = () =>
			{
                fc_talking_manager_logger.WriteLog("dissconnected---------------------------------------\n");
				// A disconnect only clears _bLogin; the SDK stays set up, and the auto-relogin
				// callback below sets _bLogin again on success.
				_bLogin = false;
                OnlogOutStatus(-1, "Disconnected");
                
            };


			NIM.ClientAPI.RegKickoutCb(KickoutResult);
			NIM.ClientAPI.RegDisconnectedCb(DisConnectedResult);
         

            // Auto-relogin results go through the same LoginStatus event as manual logins; only a
            // successful login step changes _bLogin.
            NIM.ClientAPI.RegAutoReloginCb(result =>
            {
                if (result.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLink)
                {
                    if (result.Code != NIM.ResponseCode.kNIMResSuccess)
                    {
                       fc_talking_manager_logger.WriteLog("AutoRelogin---------------------------------------Code: {0}\n", result.Code);
                    }
                }
                else if (result.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLogin)
                {
                    fc_talking_manager_logger.WriteLog("AutoRelogin---------------------------------------Code: {0}\n", result.Code);
                    if (result.Code == ResponseCode.kNIMResSuccess)
                    {
						_bLogin = true;
                    }
                }
                OnLoginStatus(result.Code );
            });

            // 添加发送消息和接术消息回调（和登陆无关，可以放在登陆之前）
            NIM.TalkAPI.OnSendMessageCompleted += this.SendMessageResultHandler;
			// ReleaseSDK removes these four handlers again, and InitSDK runs once per release, so
			// each handler stays subscribed at most once.
			NIM.TalkAPI.OnReceiveMessageHandler += this.ReceiveMessageHandler;
			NIM.User.UserAPI.UserNameCardChangedHandler += NimUserNameCardChanged;
			NIM.Team.TeamAPI.TeamEventNotificationHandler += OnTeamEventNotify;
			_fc_input_helper.RegDownLoadCallback();
			// Set last, so a failure in the setup above leaves the next Login free to try again.
			_inited = true;
		}
        // 登陆入口
		private class loginPara
		{
			public string ID;
			public string token;
			public string appKey;
		}
		static object lockObj = new Object();
        public void Login(string selfId, string passWd, string appKey)
		{
			fc_talking_manager_logger.WriteLog("Login: _bLogin ;{0} Id:{1},appKey:{2}\r\n*************************************", _bLogin, selfId, appKey);
			// All the work runs synchronously on the UI thread, so a call from OnCleanUp's worker
			// thread waits here until it is done.
			this.Dispatcher.Invoke(new Action(() =>
			{
				try
				{
					// This comparison runs before the null check, so _isSameAccid is updated even
					// by a call that goes on to return early.
					if (selfId == _selfId)
					{
						_isSameAccid = true;
					}
					else
					{
						_isSameAccid = false;
					}

					if (selfId == null || passWd == null || appKey == null)
					{
						return;
					}

					// During a logout the credentials are parked, and OnCleanUp replays them after
					// ReleaseSDK has finished, so the SDK is not set up again halfway through its
					// cleanup.
					if(_bLogoutProgressing)
					{
						_loginPara.ID = selfId;
						_loginPara.token = passWd;
						_loginPara.appKey = appKey;
						_bLogInCalledinLogOutProcess = true;
						return;
					}

					_bLoginProgressing = true;
					// A LogOut from before this login attempt must not be carried over into it.
					_bLogOutCalledInLoginProcess = false;

					// The new account goes to every helper before InitSDK and the SDK login, so
					// callbacks for this session see the right self id.
					_selfId = selfId;
					_fc_friends_helper.SetSelfID(_selfId);
					_fc_recent_session_helper.SetSelfID(_selfId);
					_fc_input_helper.SetSelfID(_selfId);
					_fc_history_searcher.SetSelfID(_selfId);

					// 每次登陆时调用一次初始化，如果已完成初始化则会立即返回，所以只有第一次登陆有效
					InitSDK(appKey);
					// 执行登陆操作
					NIM.ClientAPI.Login(appKey, selfId, passWd, HandleLoginResult);
				}
				catch(Exception e)
				{
					fc_talking_manager_logger.WriteLog("login exception*********message:{0}", e.Message);
				}
			}));
			
		}

        // 登出的入口
        public void LogOut()
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				try
				{
					// Set at once, so the receive and name handlers start ignoring events before
					// the SDK has confirmed the logout.
					_bLogOutCalled = true;
					fc_talking_manager_logger.WriteLog("LogOut---------_bLogin = {0} ,_bLogoutProgressing = {1}", _bLogin, _bLogoutProgressing);
					// The SDK logout runs only when logged in and no logout is already running; a
					// call during login is deferred to HandleLoginResult; in other cases only the
					// local clearing below happens.
					if (_bLogin && !_bLogoutProgressing)
					{
						_bLogoutProgressing = true;
						NIM.ClientAPI.Logout(NIM.NIMLogoutType.kNIMLogoutChangeAccout, HandleLogOutResult);
					}
					else if(_bLoginProgressing)
					{
						_bLogOutCalledInLoginProcess = true;
					}
					// 清空数据
					localData.CurNickName = "";
					LVMessageDoc.Items.Clear();
					// Draining the concurrent queue means completions that arrive later find no
					// stale entries to mark as failed.
					while(GlobalMethod._SendCache.Count>0)
					{
						Message2DSP o;
						GlobalMethod._SendCache.TryDequeue(out o);
					}
					fc_talking_manager_logger.WriteLog("LogOut---------complete");
                }
				catch(Exception e)
				{
					fc_talking_manager_logger.WriteLog("LogOut exception---------message:{0}", e.Message);
				}
				
			}));
		}
        private void HandleLogOutResult(NIMLogoutResult result)
        {
            _bLogin = false;


            fc_talking_manager_logger.WriteLog("HandleLogOutResult :{0}--------------------------\r\n", result.Code);

            // After a kick the kick callback has already reported, so only a normal logout is
            // reported here.
            if (_bKicked == false)
            {
                OnlogOutStatus((int)result.Code, result.Code.ToString(),true);
            }
			_bKicked = false;
			// ReleaseSDK runs on a new thread instead of inside this SDK callback.
			Thread thread = new Thread(OnCleanUp);
			thread.Start();
		}

		private void OnCleanUp()
		{
			// Order matters: the SDK is released first, then the progress flag is cleared, and
			// only then is a parked login replayed, because Login would park itself again while
			// _bLogoutProgressing is still true.
			ReleaseSDK();
			fc_talking_manager_logger.WriteLog("HandleLogOutResult: OnCleanUp _bLogOutCalled:{0} --------------------------\r\n", _bLogOutCalled);
			_bLogoutProgressing = false;
			if (_bLogInCalledinLogOutProcess == true)
			{
				fc_talking_manager_logger.WriteLog("HandleLogOutResult: Delay login called in Logout process --------------------------\r\n");
				Login(_loginPara.ID, _loginPara.token,_loginPara.appKey);
				_bLogInCalledinLogOutProcess = false;
			}
		}

		~fc_talking_manager()
		{
			// Finalisation starts the same cleanup on a new thread.
			Thread thread = new Thread(OnCleanUp);
			thread.Start();
		}

		public void ReleaseSDK()
		{
			// Clearing the flag first lets the next Login call InitSDK again and register its
			// handlers anew.
			_inited = false;

			_fc_friends_helper.ReleaseSDK();
			_fc_recent_session_helper.ReleaseSDK();

			NIM.User.UserAPI.UserNameCardChangedHandler -= NimUserNameCardChanged;
			NIM.TalkAPI.OnReceiveMessageHandler -= this.ReceiveMessageHandler;
			NIM.TalkAPI.OnSendMessageCompleted -= this.SendMessageResultHandler;
			NIM.Team.TeamAPI.TeamEventNotificationHandler -= OnTeamEventNotify;
            // 清理SDK
			NIM.ClientAPI.Cleanup();
		}


        #endregion
        #endregion

		#region 历史会话相关
		public void DeleteAllSessions()
		{
			fc_talking_manager_logger.WriteLog("DeleteAllSessions--------------------------");
			// A null callback means no result is reported for the deletion.
			NIM.Session.SessionAPI.DeleteAllRecentSession(null);
		}

		public void getAllSessions()
		{
			// Does nothing while logged out or after LogOut was called.
			if(_bLogin == false || _bLogOutCalled == true)
			{
				return;
			}
			_fc_recent_session_helper.LoadSessions();
		}

		// 在选中其他好友时会调用

		public void StopAllChat()
		{
			// 清空相关数据
			_selectedId = "";
			// With _selectedId empty, ReceiveMessageHandler ignores incoming messages and the send
			// paths refuse to send until a session is chosen again.
			_talkId = "";
			_fc_recent_session_helper.SetSelectedId(_selectedId);
			LVHistoryDoc.Items.Clear();
			LVMessageDoc.Items.Clear();
			LVTeamMessageDoc.Items.Clear();
		}
		private void DisplayChatView(NIM.Session.NIMSessionType sType)
		{
			// Only the P2P type shows the one-to-one list; every other type shows the team list.
			if (sType == NIMSessionType.kNIMSessionTypeP2P)
			{
				LVMessageDoc.Visibility = Visibility.Visible;
				LVTeamMessageDoc.Visibility = Visibility.Hidden;
			}
			else
			{
				LVTeamMessageDoc.Visibility = Visibility.Visible;
				LVMessageDoc.Visibility = Visibility.Hidden;
			}
        }

		#endregion
        #region 最专项部分、主窗口相关

        //历史部分
        public void SetCurrentSession(string targetId, string name, NIM.Session.NIMSessionType sType)
        {
            fc_talking_manager_logger.WriteLog("SetCurrentSession: id:{0},name:{1},sType{2}",targetId,name,sType);
            // Does nothing while logged out or after LogOut was called.
            if (_bLogin == false || _bLogOutCalled == true)
            {
                return;
            }
            if (targetId == null || name == null || targetId == "")
            {
                return;
            }
            // For an unknown name an async query updates the cache later; GetOrAdd returns a
            // cached name, or stores and shows the empty one until that query reports.
            if (name == "")
            {
				List<string> listIDs = new List<string>();
				listIDs.Add(targetId);
				OnQueryUserNicNameInner(listIDs);
				localData.CurNickName = GlobalMethod._allUsersDictionary.GetOrAdd(targetId,new UserInfo() { userName = name }).userName;
			}
            else
            {
                localData.CurNickName = name;
				UserInfo info = new UserInfo() { userName = name };
				GlobalMethod._allUsersDictionary.AddOrUpdate(targetId, info, (k, oldv) => { return info; });
			}
			// Pages are switched before the same-id check, so selecting the current chat again
			// just brings the chat page back without reloading history.
			SetVisibleOfSearchMiddlePage(Visibility.Hidden);
            SetVisibleOfThirdPage(Visibility.Hidden);
            SetVisibleOfTalkingFirstPage(Visibility.Visible);
            DisplayChatView(sType);
            if (targetId == _selectedId)
            {
                return;
            }
            // Clears only the list that DisplayChatView has just made visible.
            if (LVMessageDoc.Visibility == Visibility.Visible)
            {
                LVMessageDoc.Items.Clear();
            }
            else
            {
                LVTeamMessageDoc.Items.Clear();
            }

            // The sType argument is overwritten here; example: a 20-character ID becomes a team
            // session even if P2P was passed.
            if(targetId.Length < 32)
            {
                sType = NIMSessionType.kNIMSessionTypeTeam;
            }
            else
            {
                sType = NIMSessionType.kNIMSessionTypeP2P;
            }

            _selectedId = targetId;
            if (sType == NIM.Session.NIMSessionType.kNIMSessionTypeTeam)
            {
                // The team id and name are kept for OnReturn2TeamChat, so a member's one-to-one
                // chat can lead back to this team.
                _talkId = targetId;
                _lastChatTeamName = localData.CurNickName;
            }
			_curSessionType = sType;
			// 设置当前会话
			_fc_recent_session_helper.SetSelectedId(targetId);
			// 设置当前输入会话
			_fc_input_helper.SetCurSessionType(sType);
            // 显示该会话最新的20条记录
            SearChInitializeHistory(targetId, sType);
                   
        }

		// 查最近聊天记录
		private void SearChInitializeHistory(string targetId, NIM.Session.NIMSessionType sType)
        {
			if (_bLogin == false || _bLogOutCalled == true)
			{
				return;
			}
			// Starts with time 0 and message id 0, the values used for a first page, and shows the
			// busy indicator.
			QueryHistory(targetId, sType, 0, 20, 0, false, false, true);
        }
        public void SetSeesionUnReadToZero(string id, NIM.Session.NIMSessionType toType)
        {
			if (_bLogin == false || _bLogOutCalled == true)
			{
				return;
			}
			// Passes the call to the recent-session helper only while logged in.
			_fc_recent_session_helper.SetSeesionUnReadToZeroInner(id, toType);
        }
        public void ClearTalkingHistory()
        {
            LVMessageDoc.Items.Clear();
        }

        // 登陆完成后调用
        private void HandleLoginResult(NIM.NIMLoginResult result)
        {
            if (result.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLink)
            {
                if (result.Code != NIM.ResponseCode.kNIMResSuccess)
                {
                    fc_talking_manager_logger.WriteLog("HandleLoginResult: step Link failed--------------------------Code: {0}\n", result.Code);
					// A failed link step also ends the login attempt. A successful one leaves it in
					// progress until the login step, which alone decides the value of _bLogin.
					_bLoginProgressing = false;
                }
				// Link step results are reported whether they succeed or fail.
				OnLoginStatus(result.Code);
            }
            else if (result.LoginStep == NIM.NIMLoginStep.kNIMLoginStepLogin)
            {
                fc_talking_manager_logger.WriteLog("HandleLoginResult: step login Code:{0}", result.Code);
                // The login step ends the attempt whatever its code.
                _bLoginProgressing = false;
                if (result.Code != ResponseCode.kNIMResSuccess)
                {
					_bLogin = false;
				}
                else
                {
					_bLogin = true;
					// A successful login re-enables every handler gated on _bLogOutCalled.
					_bLogOutCalled = false;
					// A LogOut that came in during login runs now; returning here skips the login
					// status report.
					if (_bLogOutCalledInLoginProcess == true)
					{
						fc_talking_manager_logger.WriteLog("HandleLoginResult Delay LogOut called in login process---------");
						LogOut();
						_bLogOutCalledInLoginProcess = false;
						return;
					}

					// Friends and teams are loaded only once per control, since bGetAllAcount is
					// not reset on logout.
					if (bGetAllAcount == false)
					{
						_fc_friends_helper.LoadFriend();
						_fc_class_helper.LoadTeams();
						bGetAllAcount = true;
					}

					// The helpers' image and audio directories are per account, so they are reset
					// only when the account changed.
					if (_isSameAccid != true)
					{
						string inputDir = NIM.ToolsAPI.GetUserSpecificAppDataDir(_selfId, NIMAppDataType.kNIMAppDataTypeImage);
						string recentFileDir = NIM.ToolsAPI.GetUserSpecificAppDataDir(_selfId, NIMAppDataType.kNIMAppDataTypeAudio);
						// 输入材料存储目录
						_fc_input_helper.SetBaseDir(inputDir, recentFileDir);
						// 历史记录
						_fc_history_searcher.SetBaseDir(inputDir, recentFileDir);
					}
				}
				OnLoginStatus(result.Code);
            }
        }

        // 程序关闭事件
        private void Window_Closing(object sender, CancelEventArgs e)
        {

        }
        #endregion
        #region //发消息部分
        /// <summary>
        /// 通过内存流从RTB获取rtf格式的文本
        /// </summary>
        /// <param name="rtb"></param>
        /// <returns></returns>
        public string GetRtfFromRTB(RichTextBox rtb)
        {
            // Saves the whole document as RTF through a memory stream and then trims the trailing
            // paragraph break.
            string rtf = string.Empty;
            TextRange rct = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            using (MemoryStream ms = new MemoryStream())
            {
                rct.Save(ms, DataFormats.Rtf);
                ms.Seek(0, SeekOrigin.Begin);
                rtf = new StreamReader(ms).ReadToEnd();
            }
            // Example: "abc\par\r\n}\r\n" loses its last two "\r\n" pairs to become "abc\par}",
            // then its last "\par" to become "abc}"; the loop stops early if no "\r\n" is left
            // after the first character.
            for (int t = 0; t < 2; t++)
            {
                int lastIndexOfLineChange = rtf.LastIndexOf("\r\n");
                if (lastIndexOfLineChange <= 0) break;
                rtf = rtf.Remove(lastIndexOfLineChange, 2);
            }
            var lastIndexOfParaEnd = rtf.LastIndexOf(@"\par"); //查找在文档最后的换行符，并且去掉它
            if (lastIndexOfParaEnd > 0)
            {
                rtf = rtf.Remove(lastIndexOfParaEnd, 4);
            }
            return rtf;
        }


        #region
        // 键盘消息的处理
        private List<String> _listQueriedId = new List<string>();
		/// <summary>
		/// Returns true when the id was seen before and otherwise records it and returns false; for
		/// example, "a" then "a" gives false, then true.
		/// </summary>
		private bool CheckId(string id)
		{
			if (_listQueriedId.Count == 0)
			{
				_listQueriedId.Add(id);
				return false;
			}

			foreach (var i in _listQueriedId)
			{
				if (i == id)
				{
					return true;
				}
			}
			_listQueriedId.Add(id);
			return false;
		}

		/// <summary>
		/// ID of the chat now open, person or team; an empty value means no chat is selected.
		/// </summary>
		private string _selectedId = "";
		/// <summary>
		/// Team ID of the last team chat, used when returning from a member's one-to-one chat.
		/// </summary>
		private string _talkId = "";
		private string _lastHistorySearchTimeTag = "";
		private string _selfId = "";
		private string _appKey = "";
		// 输入框输入事件
		private void InputTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs arg)
		{
			// Only Ctrl+Enter sends; Enter on its own goes on to the input box.
			if (arg.KeyStates == Keyboard.GetKeyStates(Key.Return) && Keyboard.Modifiers == ModifierKeys.Control)
			{
				if (_bLogin == false || _bLogOutCalled == true)
				{
					// When logged out a notice is shown and hidden two seconds later by
					// dTimerNotLogin.
					gNotLogin.Visibility = Visibility.Visible;
					if(dTimerNotLogin.IsEnabled == false)
					{
						dTimerNotLogin.Start();
					}
					
					return;
				}
				if (_selectedId == "")
				{
					return;
				}
				// The input helper builds the message from the input box; GetMsgToSent then
				// returns the text to send.
				_fc_input_helper.GenerateMsgFromUserInput(_selectedId, _curSessionType);

				sendMsgToSomeTarget(_selectedId, _fc_input_helper.GetMsgToSent(), _curSessionType, false);

				// After sending, the send button is swapped back for the add-file button.
				btSendMsg.Visibility = Visibility.Hidden;
				btAddFile.Visibility = Visibility.Visible;
			}
		}

		// 发送消息
		public void sendMsgToSomeTarget(string id, string content, NIM.Session.NIMSessionType sType = NIMSessionType.kNIMSessionTypeP2P, bool bReSend = false, string ClientMsgId = "")
		{
			// Empty content is not sent, and no pending entry is queued for it here.
			if (content.Length == 0)
			{
				return;
			}
			NIM.NIMTextMessage msg = new NIM.NIMTextMessage();
			// 消息相关信息（一些SDK试用的特有参数）
			if (bReSend)
			{
				msg.ResendFlag = 1;// 1标示message中的消息标记为重发消息
				msg.ClientMsgID = ClientMsgId;
			}
			// Example: 3000 characters become the first 2048, the same number as nInputLimit.
			if (content.Length > 2048)
			{
				content = content.Substring(0, 2048);
			}

			msg.ReceiverID = id;// 接收方是谁
			msg.SessionType = sType;//会话类型
			msg.TextContent = content;//文本内容

			// No callback is passed; the result arrives through TalkAPI.OnSendMessageCompleted in
			// SendMessageResultHandler.
			NIM.TalkAPI.SendMessage(msg, null);

		}

		// 发送选中文件
		public void SendFileToTarget(string path, bool bReSend = false, string ClientMsgId = "")
		{
			// The display name and extension come from the original path even when a compressed
			// copy is sent.
			string name = Path.GetFileNameWithoutExtension(path);
			string ex = Path.GetExtension(path);

			// Image or file is decided by the first two bytes of the file, not by its extension.
			if (this.IsImageFile(path))
			{
				// The helper may return a compressed copy; a null result means the original is
				// sent.
				string sendPath = _fc_input_helper.ChecktoCompress(path);
				if(sendPath == null)
				{
					sendPath = path;
				}
				NIM.NIMImageMessage msg = new NIM.NIMImageMessage();
				// 消息相关信息（一些SDK试用的特有参数）
				if (bReSend)
				{
					msg.ClientMsgID = ClientMsgId;
					msg.ResendFlag = 1;// 1标示message中的消息标记为重发消息
				}
				msg.LocalFilePath = sendPath;
				msg.ImageAttachment = new NIM.NIMImageAttachment();
				msg.ImageAttachment.DisplayName = name+ex;
				msg.ImageAttachment.FileExtension = ex;
				msg.ReceiverID = _selectedId;// 接收方是谁
				msg.SessionType = _curSessionType;//会话类型

				// DelayCreation with no cache reads the header for the size without decoding the
				// whole image, and the stream is closed straight after.
				using (FileStream stream = new FileStream(sendPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{ 
					// 读取图像长宽
					BitmapFrame decoder = BitmapFrame.Create(
						stream,
						BitmapCreateOptions.DelayCreation,
						BitmapCacheOption.None);
					msg.ImageAttachment.Width = (int)decoder.Width;
					msg.ImageAttachment.Height = (int)decoder.Height;
				}

				msg.ClientMsgID = NIM.ToolsAPI.GetUuid();
				
				NIM.TalkAPI.SendMessage(msg, null);
			}
			else
			{
				// A non-image is sent as a file message whose display name has no extension, which
				// goes in FileExtension instead.
				NIM.NIMFileMessage msg = new NIM.NIMFileMessage();
				if (bReSend)
				{
					msg.ResendFlag = 1;// 1标示message中的消息标记为重发消息
				}
				msg.FileAttachment = new NIM.NIMMessageAttachment();
				msg.LocalFilePath = path;

				msg.FileAttachment = new NIM.NIMMessageAttachment();
				msg.FileAttachment.DisplayName = name;
				msg.FileAttachment.FileExtension = ex;
				msg.ReceiverID = _selectedId;// 接收方是谁
				msg.SessionType = _curSessionType;//会话类型
				NIM.TalkAPI.SendMessage(msg, null);
			}
		}

        private bool IsImageFile(string path)
        {
            // The first two bytes are joined big-endian and looked up in this table; example:
            // bytes 0x12, 0x34 give 0x1234, which is 4660.
            int[] imageHeaders = new int[] { 35152, 65496, 19778, 16973 };
          
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int b1 = fs.ReadByte();
                int b2 = fs.ReadByte();
                // An empty file reads -1 twice and gives (-1 << 8) + (-1), which is -257 and never
                // in the table, so it is not an image.
                int header = (b1 << 8) + b2;
                return imageHeaders.Contains(header);
            }
        }

        /// <summary>
        /// Each send completion is paired with the oldest queued message, so it relies on
        /// completions arriving in the order messages were queued.
        /// </summary>
        private Message2DSP DeleteCache()
        {
			Message2DSP m;
			GlobalMethod._SendCache.TryDequeue(out m);
			if (m == null)
			{
				return null;
			}
			m.RemoveCache();
			List<System.Windows.UIElement> l = m.GetUIList();
			if (l.Count > 0 && l[0] is System.Windows.Controls.Image)
			{
				string localPath = (l[0] as System.Windows.Controls.Image).Source.ToString().Substring(8) + "_temp";
				if (System.IO.File.Exists(localPath))
				{
					System.IO.File.Delete(localPath);
				}
			}
			return m;
		}
		// 发送消息结果回调
		private void SendMessageResultHandler(object sender, NIM.MessageArcEventArgs args)
        {
            // 发送消息完成
            Action refreshMessageUI = () =>
            {
                fc_talking_manager_logger.WriteLog("SendMessageResultHandler: Response:{0} , MsgId:{1} , TalkId:{2}", args.ArcInfo.Response, args.ArcInfo.MsgId, args.ArcInfo.TalkId);

                Message2DSP m = DeleteCache();
                // On success, or when no queued message is left, nothing more happens.
                if (args.ArcInfo.Response == ResponseCode.kNIMResSuccess ||m == null )
                {
                    return;
                }
                // On failure an error tip is added; the first time, it is made clickable for a
                // resend with the SDK's message id, and a tip that already has an id is not wired
                // again.
                MyImage i = (MyImage)m.AddErrorTip();
                if (i.ClientMsgId == "")
                {
                    i.ClientMsgId = args.ArcInfo.MsgId;
                    i.MouseLeftButtonDown += tempImage_MouseLeftButtonDown;
                    i.Cursor = Cursors.Hand;
                }

            };
            // Blocks the SDK callback thread until the UI work is done.
            Dispatcher.Invoke(refreshMessageUI);
        }

        public void tempImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
			if (_bLogin == false || _bLogOutCalled == true)
			{
				gNotLogin.Visibility = Visibility.Visible;
				if (dTimerNotLogin.IsEnabled == false)
				{
					dTimerNotLogin.Start();
				}

				return;
			}
			MyImage p = (MyImage)(sender);
            Message2DSP m = p.msgItem;


            // A resend is made only from the open chat, because the send methods below always
            // target _selectedId.
            if (p.msgItem.GetTargetId() != _selectedId)
            {
                return;
            }
            m.RemoveErrorTip();
            List<System.Windows.UIElement> l = m.GetUIList();
			// Requeued before sending so the completion handler finds this entry and can show a
			// new error tip if the resend fails.
			GlobalMethod._SendCache.Enqueue(m);
			m.AddCache();
			// No UI elements means a text message; otherwise the first element's local path is
			// resent as a file or image.
			if (l.Count == 0)
			{
				sendMsgToSomeTarget(_selectedId, m.GetTextMsg(), _curSessionType, true, p.ClientMsgId);
				return;
			}
			SendFileToTarget(((MyImage)(l[0])).localPath, true, p.ClientMsgId);
        }

        #endregion
        // 接受消息 hadnle
        private void ReceiveMessageHandler(object sender, NIMReceiveMessageEventArgs args)
        {
			if (_bLogin == false || _bLogOutCalled == true)
			{
				return;
			}
            // Messages are dropped when no chat is open.
            if (args.Message == null || _selectedId == "")
            {
                return;
            }
			// Only messages in the open chat from another account are shown and clear the unread
			// count; the account's own messages are skipped.
			if (args.Message.MessageContent.TalkID == _selectedId && args.Message.MessageContent.SenderID != _selfId)
			{
				// 如果该会话处于open会话列表，则清空该会话的未读
				_fc_recent_session_helper.SetSeesionUnReadToZeroInner(_selectedId, args.Message.MessageContent.SessionType);

				_fc_input_helper.DisplayReceivedMsg(args.Message.MessageContent);
			}
		}
        #endregion

        #region //查看历史记录部分

        public void btMoreHistory_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (lastHistoryRes == null || lastHistoryRes.Count == 0)
            {
                return;
            }
            // The last record of the previous result is the anchor for the next page.
            int nCount = lastHistoryRes.Count - 1;
			long clientMsgId = 0;
			long.TryParse(lastHistoryRes.MsglogCollection[nCount].ClientMsgID,out clientMsgId);
			// A non-zero timestamp kept by the input helper wins over the last record, and then
			// the message id anchor is 0.
			if(_fc_input_helper._lastTimeStamp != 0)
			{
				QueryHistory(_selectedId, _curSessionType, _fc_input_helper._lastTimeStamp, 20, 0, false, false, true);
			}
			else
			{
				QueryHistory(_selectedId, lastHistoryRes.MsglogCollection[nCount].SessionType, lastHistoryRes.MsglogCollection[nCount].TimeStamp, 20, clientMsgId, false, false, true);
			}
		}

		private void Buffering()
		{
			// The indicator goes to the one-to-one list when it is visible and otherwise to the
			// history list, never to the team list.
			ListView lv = null;
			if (LVMessageDoc.Visibility == Visibility.Visible) 
			{
				lv = LVMessageDoc;
			}
			else
			{
				lv = LVHistoryDoc;
			}

			if (lv.Items.Count == 0)
			{
				lv.Items.Add(new BusyRounding() { gridHeight = "35", gridWidth = "35", radiusX = "2", radiusY = "5", HorizontalAlignment = HorizontalAlignment.Center });
			}
			else
			{
				// The indicator sits at index 0, which is what RemoveBuffering removes, so the two
				// calls must see the same list visible.
				lv.Items.Insert(0,new BusyRounding() { gridHeight = "35", gridWidth = "35", radiusX = "2", radiusY = "5",HorizontalAlignment = HorizontalAlignment.Center });
			}
		}

		private void RemoveBuffering()
		{
			ListView lv = null;
			if (LVMessageDoc.Visibility == Visibility.Visible) 
			{
				 lv = LVMessageDoc;
			}
			else 
			{
				 lv = LVHistoryDoc;
			}

			if (lv.Items.Count > 0)
			{
				lv.Items.Remove(lv.Items[0]);
			}
		}

		private void QueryHistory(string targetId, NIM.Session.NIMSessionType sType, long endTimeStamp, int QueryNo = 20, long lastMsgId = 0, bool bReserse = false, bool bOnline = false,bool bNeedtoCache = true)
		{
			// QueryNo must be from 1 to 100; other values make the call do nothing.
			if (QueryNo <= 0 || QueryNo > 100)
			{
				return;
			}
			if (bNeedtoCache == true)
			{
				// 加入延时过程
				Buffering();
			}
			// lMsgId 上一条记录的ClientMsgid,第一条记录需输入0
			NIM.Messagelog.QueryMsglogResultDelegate callback = (resCode, accId, sType1, res) =>
			{
				fc_talking_manager_logger.WriteLog("QueryHistory: Id:{0},sType:{1},resCode:{2} , count:{3}", targetId, sType, resCode, res.Count);
				Action a = () =>
				{
					if(bNeedtoCache == true)
					{
						RemoveBuffering();
					}

					if (resCode != ResponseCode.kNIMResSuccess)
					{
						fc_talking_manager_logger.WriteLog("QueryMsglogResultDelegate: rescode:{0}", resCode);
					}
					else
					{
						// The history page renders through the searcher; otherwise the input
						// helper adds the records to the chat list.
						if (LVHistoryDoc.Visibility == Visibility.Visible)
						{
							_fc_history_searcher.DisplayMsgFromHistoryLog(res.MsglogCollection, bReserse);
						}
						else 
						{
							// Example: a local query that finds 0 records is repeated online with
							// the same arguments; that call shows its own indicator, whose
							// callback removes it and clears _bQuering.
							if (!bOnline && res.Count == 0)
							{
								// try online search
								QueryHistory(targetId, sType, endTimeStamp, QueryNo, lastMsgId, bReserse, true,bNeedtoCache);
								return;
							}
							_fc_input_helper.DisplayMsgFromHistoryLog(res.MsglogCollection, sType, true, false);
						}
						
						// lastHistoryRes is replaced only on success with a non-null collection,
						// so a failed page keeps the old anchor.
						if (res.MsglogCollection != null)
						{
							lastHistoryRes = res;


						}

                    }
					// Cleared on failure too, so scrolling can try again.
					_bQuering = false;
                };
				Application.Current.Dispatcher.Invoke(a);
			};
			if (bOnline)
			{
				// An online query passes 0 as the start time and endTimeStamp and lastMsgId as the
				// end anchor, with the same callback.
				NIM.Messagelog.MessagelogAPI.QueryMsglogOnline(targetId, sType, QueryNo, 0, endTimeStamp, lastMsgId, bReserse, true, callback);
				return;
			}
			
			NIM.Messagelog.MessagelogAPI.QueryMsglogLocally(targetId, sType, QueryNo, endTimeStamp, callback);
		}

		#endregion
		#region //表情添加
		#region //添加文件

		private void btAddFile_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// A file cannot be chosen until a chat is open.
			if (_selectedId == "")
			{
				return;
			}
			btAddFile_SendFile();
		}

		/// <summary>
		/// 添加文件
		/// </summary>
		public void btAddFile_SendFile()
		{
			string filename = "";
			// 选择文件
			Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
			// The dialog only lists image types, so the send below goes through the image path
			// whenever the file header matches.
			openFileDialog1.Filter = "图像文件(*.jpg;*.png;*.jpeg;*.bmp)|*.jpg;*.png;*.jpeg;*.bmp";
			if (openFileDialog1.ShowDialog() == false)
			{
				return;
			}
			filename = openFileDialog1.FileName;



            // 将文件添加到SendDocument里并显示在Document里
            _fc_input_helper.AppendPicture(openFileDialog1.FileName, _selectedId, _curSessionType, true);

            // The picture is first shown locally in the chat, then sent.
            SendFileToTarget(filename);
        }

        // 点击Emoj后产生的事件  插入emoj图片
        private void ListEmoj_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Setting SelectedIndex to -1 at the end raises this handler again, and that second
			// call returns here; it also lets the same emoji be picked twice in a row.
			if (((System.Windows.Controls.ListBox)sender).SelectedIndex == -1)
			{
				return;
			}
			popEmoji.IsOpen = false;
			string inputEmoJPath = ((BdImage)((System.Windows.Controls.ListBox)sender).SelectedItem).imagePath;
			ApplifyInputBox();
			_fc_input_helper.inputStickerToSendDoc(inputEmoJPath);

			((System.Windows.Controls.ListBox)sender).SelectedIndex = -1;

		}

		// 点击表情包后产生的事件 弹出窗口事件
		private void bt_AddEmoj_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Toggles the emoji popup; choosing an emoji closes it too.
			if (popEmoji.IsOpen)
			{
				popEmoji.IsOpen = false;
			}
			else
			{
				popEmoji.IsOpen = true;
			}
		}
		#endregion
		#endregion

		#region //最原始输入框的各种触发设置
		// 限制输入框输入字数
		public void LimitInputWordsCount()
		{
			// Images and emoji count as one each, so a limit of 2048 counts them next to
			// characters.
			int wordsCount = CalcTotalCount(InputTextBox.Document);

			// Any content shows the send button, and an empty box shows the add-file button.
			if (wordsCount >0)
			{
				btSendMsg.Visibility = Visibility.Visible;
				btAddFile.Visibility = Visibility.Hidden;
			}
			else
			{
				btAddFile.Visibility = Visibility.Visible ;
				btSendMsg.Visibility = Visibility.Hidden;
				return;
			}
			Paragraph para = InputTextBox.Document.Blocks.LastBlock as Paragraph;
			// Over the limit, one character before the caret is removed; that edit raises
			// TextChanged again, so removal continues until the count is back at the limit.
			if (wordsCount > nInputLimit && para !=null)
			{
				InputTextBox.CaretPosition.DeleteTextInRun(-1);
			}
		}

		private void CheckParaLength(int nLimit,FlowDocument doc,FlowDocument lastDoc)
		{
            // Images are stripped from doc first, so only text counts against the limit.
            DeletImageFromDoc(doc);

            int totalCount = CalcTotalCount(doc);
			#region // 获取
			Paragraph pNew = null;
			Paragraph pOld = null;

			// Within the limit, or with no blocks, nothing is trimmed.
			if  (totalCount <= nLimit)
			{ 
				return;
			}
			if (doc.Blocks.Count == 0)
			{
				return;
			}

			// Only single-block documents set pNew; pOld is set only when lastDoc also has one
			// block.
			if (doc.Blocks.Count == 1 && lastDoc.Blocks.Count == 0)
			{
				pNew = doc.Blocks.FirstBlock as Paragraph;
				pOld = null;
			}
			else if (doc.Blocks.Count == 1 && lastDoc.Blocks.Count == 1)
			{
				pNew = doc.Blocks.FirstBlock as Paragraph;
				pOld = lastDoc.Blocks.FirstBlock as Paragraph;
			}
			#endregion
			RemoveAdditionalLines(ref pNew, ref pOld, totalCount, nLimit);
		}





		private void RemoveAdditionalLines(ref Paragraph pNew,ref Paragraph pOld,int nTotal,int nLimit)
		{
			// With no old paragraph the new one is trimmed from its first inline onward; with one,
			// the whole input box is cleared.
			if (pOld == null)
			{
				foreach (var ele in pNew.Inlines)
				{
					if (ele != null && (pOld == null || !pOld.Inlines.Contains(ele)))
					{
						while (nTotal > nLimit)
						{
							// Each image counts as one character, so removing it closes the gap by
							// one.
							if (ele is InlineUIContainer)
							{
								pNew.Inlines.Remove(ele);
								nTotal--;
							}
							else if (ele is Run)
							{
								// Example: with nTotal 2050 and nLimit 2048 the gap is 2; a run
								// "hi" is removed whole, while a run "hello" becomes "hel" and
								// trimming stops.
								if ((ele as Run).Text.Length <= nTotal - nLimit)
								{
									nTotal -= (ele as Run).Text.Length;
									pNew.Inlines.Remove(ele);
									continue;
								}
								else
								{
									int lenGap = nTotal - nLimit;
									string text = (ele as Run).Text;
									(ele as Run).Text = text.Remove(text.Length - lenGap, lenGap);
									return;
								}
							}
							else if(ele is Span)
							{
								// For a span only its first inline, taken to be a Run, is measured
								// and trimmed.
								string st = (((ele as Span).Inlines.FirstInline) as Run).Text;
								if (st.Length <= nTotal - nLimit)
								{
									nTotal -= st.Length;
									pNew.Inlines.Remove(ele);
									continue;
								}
								else
								{
									int lenGap = nTotal - nLimit;
									(((ele as Span).Inlines.FirstInline) as Run).Text = st.Remove(st.Length - lenGap, lenGap);
									return;
								}
							}
						}
					}
				}
			}
			else
			{
			   InputTextBox.Document.Blocks.Clear();
			   InputTextBox.CaretPosition = InputTextBox.Document.ContentStart;
			}
		}


		/// <summary>
		/// Runs count their characters, and each InlineUIContainer and BlockUIContainer counts one;
		/// spans are read one level deep; example: "ab", an emoji and "cde" count 6.
		/// </summary>
		public int CalcTotalCount(FlowDocument doc)
		{
			int nCount = 0;
			Paragraph para = null;

			foreach (Block bl in doc.Blocks)
			{
				para = bl as Paragraph;
				if (para != null)
				{
					foreach (Inline inl in para.Inlines)
					{
						if (inl is Run)
						{
							nCount += (inl as Run).Text.Length;
						}
						else if (inl is InlineUIContainer)
						{
							nCount++;
						}
                        else if(inl is Span)
                        {
                            foreach(Inline ins in (inl as Span).Inlines)
                            {
                                 if (ins is Run)
                                {
                                    nCount += (ins as Run).Text.Length;
                                }
                                else if (ins is InlineUIContainer)
                                {
                                    nCount++;
                                }
                            }
                        }
					}
				}
				else
				{
					if (bl is BlockUIContainer)
					{
						nCount++;
					}
				}
			}
			return nCount;
		}

        /// <summary>
        /// Removes every inline and block UI container, which hold the images and emoji, from
        /// paragraphs, one-level spans and the top-level blocks.
        /// </summary>
        private void DeletImageFromDoc(FlowDocument doc)
        {
            Paragraph p1 = null;
            List<Block> l = new List<Block>();
            Dictionary<Inline, Paragraph> toPara = new Dictionary<Inline, Paragraph>();
            Dictionary<Inline, Span> toSpan = new Dictionary<Inline, Span>();

            // Targets are only collected during the walk, because a Blocks or Inlines collection
            // cannot change while it is being enumerated.
            foreach (Block bl in doc.Blocks)
            {
                p1 = bl as Paragraph;
                if (p1 != null)
                {
                    foreach (Inline inl in p1.Inlines)
                    {
                        if (inl is InlineUIContainer)
                        {
                            toPara[inl] = p1;
                        }
                        else if (inl is Span)
                        {
                            Span span = inl as Span;
                            foreach (Inline innerInl in span.Inlines)
                            {
                                if (innerInl is InlineUIContainer)
                                {
                                    toSpan[innerInl] = span;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (bl is BlockUIContainer)
                    {
                        l.Add(bl);
                    }
                }
            }
            // The removals run after the walk has ended, through the owner recorded for each
            // element.
            if (toSpan.Count > 0)
            {
                foreach (var ele in toSpan)
                {
                    ele.Value.Inlines.Remove(ele.Key);
                }
            }
            if (toPara.Count > 0)
            {
                foreach (var ele in toPara)
                {
                    ele.Value.Inlines.Remove(ele.Key);
                }
            }
            if (l.Count > 0)
            {
                foreach (var ele in l)
                {
                    doc.Blocks.Remove(ele);
                }
            }

        }

        #endregion

        #region //输入框监视相关
        private Paragraph _buffedInputPara = new Paragraph();
		private void InputTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// Before gWindow_Loaded has set the flag, edits are not checked.
			if (_bWindowLoaded==false)
			{
				return;
			}
			LimitInputWordsCount();
		}
		
        public void OnRichTextBoxCopy(object sender, System.Windows.DataObjectCopyingEventArgs e)
		{
			// Copies without RTF leave the stored copy unchanged, so a later paste compares
			// against older data.
			if (e.DataObject.GetDataPresent(DataFormats.Rtf))
			{
				_textCopied = e.DataObject.GetData(DataFormats.Rtf) as string;
				_listObjectsCopied = GetInlines(e.Source as RichTextBox);
				return;
			}
        }
		private string _textCopied = "";
		/// <summary>
		/// Limit on counted characters in the input box, shared by typing, paste checks and the
		/// send truncation size.
		/// </summary>
		public int nInputLimit = 2048;
		/// <summary>
		/// Builds a new Paragraph for each source paragraph holding only its selected parts,
		/// reading spans one level deep; paragraphs with nothing selected are left out.
		/// </summary>
		private List<object> GetInlines(RichTextBox targetBox)
		{

			var inlines = new List<object>();
			var selection = targetBox.Selection;

			if (targetBox.Document.Blocks.Count == 0)
			{
				return inlines;
			}
			var newPara = new Paragraph();

			// 获取各段信息
			foreach (Paragraph paragraph in targetBox.Document.Blocks.OfType<Paragraph>())
			{
				// The first paragraph with no inlines ends the walk, and what was gathered so far
				// is returned.
				if (paragraph.Inlines.Count == 0)
				{
					return inlines;
				}
				foreach (var inline in paragraph.Inlines)
				{
					if (inline is Span)
					{
						var spans = (Span)inline;
						foreach (var s in spans.Inlines)
						{
							GetSelectedInlines(s, selection, ref newPara);
						}
						continue;
					}
					GetSelectedInlines(inline, selection, ref newPara);


				}
					if(newPara.Inlines.Count != 0)
					{
						inlines.Add(newPara);
						newPara = new Paragraph();
					
					}
			}
			return inlines;
		}



		/// <summary>
		/// get selected text include specifed inlines from rtb inline
		/// </summary>
		/// <param name="inline"></param>
		/// <param name="selection"></param>
		/// <param name="inputPara"></param>
		private void GetSelectedInlines(Inline inline, TextSelection selection, ref Paragraph inputPara)
		{
			// Each edge of the inline is tested against the selection to pick a case: whole
			// inline, selection inside one run, or selection starting or ending inside it.
			var inlineStartAfter = selection.Contains(inline.ContentStart);
			var inlineEndBefore = selection.Contains(inline.ContentEnd);

			if (inlineStartAfter == inlineEndBefore)
			{
				// Both edges inside the selection copy the whole inline.
				if (inlineEndBefore)
				{
					ProcessSelectedInline(inline, null, ref inputPara);
					return;
				}
				else
				{
					if (inline is Run)
					{
						// A run that extends past both ends of the selection holds all of it, so
						// the selection text is copied.
						if (inline.ContentEnd.CompareTo(selection.End) > 0 &&
							inline.ContentStart.CompareTo(selection.Start) < 0)
						{
							ProcessSelectedInline(inline, selection.Text, ref inputPara);
							return;
						}
					}
				}
			}
			else
			{
				if (inline is Run)
				{
					string partialValue;

					// Only the end inside means the selection starts within this run, so the text
					// from the selection start forward to the run's end is copied.
					if (inlineEndBefore)
					{
						if (inline.ContentEnd.CompareTo(selection.Start) < 0) return;

						partialValue = selection.Start.GetTextInRun(LogicalDirection.Forward);
						ProcessSelectedInline(inline, partialValue, ref inputPara);
						return;
					}
					else
					{
						// Only the start inside means the selection ends within this run, so the
						// text backward from the selection end is copied.
						if (inline.ContentStart.CompareTo(selection.End) > 0) return;

						partialValue = selection.End.GetTextInRun(LogicalDirection.Backward);
						ProcessSelectedInline(inline, partialValue, ref inputPara);
						return;
					}
				}
			}
		}

		/// <summary>
		/// A non-null partial replaces the run's full text; other inline types are skipped.
		/// </summary>
		private void ProcessSelectedInline(Inline inline, object partial, ref Paragraph inputPara)
		{
			if (inline is Run)
			{
				var run = (Run)inline;
				if (partial != null)
				{
					inputPara.Inlines.Add(new Run { Text = partial as string });
					return;
				}
				inputPara.Inlines.Add(new Run { Text = run.Text });
			}
			else if(inline is InlineUIContainer)
			{
				// A WPF element can have only one parent, so a new Image with the same source and
				// size is built instead of moving the original.
				Image i = (((inline as InlineUIContainer).Child) as Image);
				Image newi = new Image() { Source = i.Source, Width = i.Width, Height = i.Height, Name = i.Name };
				// Adding a UIElement to an InlineCollection wraps it in a new InlineUIContainer.
				inputPara.Inlines.Add(newi);
			}
		}

		/// <summary>
		/// Returns the paragraphs' inlines in document order, with spans replaced by their direct
		/// children.
		/// </summary>
		private List<Inline> GetLineFromDOC(FlowDocument doc)
		{
			List<Inline> list = new List<Inline>();
			foreach (Block elem in doc.Blocks.OfType<Paragraph>())
			{
				foreach (var inl in (elem as Paragraph).Inlines)
				{
					if (inl is Span)
					{
						foreach (var temp in (inl as Span).Inlines)
						{
							list.Add(temp);
						}
						continue;
					}
					if (inl != null)
					{
						list.Add(inl);
					}
				}

			}
			return list;

		}
		/// <summary>
		/// Lazily yields inlines from paragraphs and from nested sections at any depth, while spans
		/// are opened only one level.
		/// </summary>
		private IEnumerable<Inline> GetInlinesFromDocument(FlowDocument doc)
		{
			foreach (Block block in doc.Blocks)
			{
				foreach (Inline inline in GetInlinesFromBlock(block))
				{
					yield return inline;
				}
			}
		}

		private IEnumerable<Inline> GetInlinesFromBlock(Block block)
		{
			if (block is Paragraph)
			{
				var thisBlock = (Paragraph)block;
				foreach (Inline inline in thisBlock.Inlines)
				{
					foreach (Inline j in GetInlinesFromInline(inline))
					{
						yield return j;
					}
				}
			}
			else if (block is Section)
			{
				var thisBlock = (Section)block;
				foreach (Block nestedBlock in thisBlock.Blocks)
				{
					foreach (Inline inline in GetInlinesFromBlock(nestedBlock))
					{
						yield return inline;
					}
				}
			}
		}

		private IEnumerable<Inline> GetInlinesFromInline(Inline inline)
		{
			if (inline is Span)
			{
				var span = (Span)inline;
				foreach (Inline innerInline in span.Inlines)
				{
					yield return innerInline;
				}
			}
			else if (inline != null)
			{
				yield return inline;
			}
		}
		#endregion

		#region //复制粘贴

		/// <summary>
		/// Turns one inline into message items: runs of text, or images by their source string;
		/// whitespace-only runs add nothing.
		/// </summary>
		private void SetData(Inline item, ref List<MessageItem> listMsg)
		{
			if (item is Run)
			{
				var textRange = ((Run)item).Text;
				if (String.IsNullOrWhiteSpace(textRange))
				{
					return;
				}
				listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.Text, msgContent = textRange });
			}
			else if (item is InlineUIContainer)
            {
				Image i = ((InlineUIContainer)item).Child as Image;
				if (i == null)
				{
					return;
				}
				listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.Image, filePath = i.Source.ToString() });
			}
			else if (item is Span)
			{
				Span span = item as Span;
				foreach (var inline in span.Inlines)
				{
					if (inline is Run)
					{
						var textRange = ((Run)inline).Text;
						if (String.IsNullOrWhiteSpace(textRange))
						{
							continue;
						}
						listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.Text, msgContent = textRange });
					}
					else if (inline is InlineUIContainer)
					{
						// 另外针对不同的消息类型.
						Image i = ((InlineUIContainer)inline).Child as Image;
						if (i == null)
						{
							// Inside a span, a container that holds no Image ends the whole call,
							// so inlines after it in that span are skipped.
							return;
						}
						listMsg.Add(new MessageItem() { msgType = EnumType.MessageType.Image, filePath = i.Source.ToString() });
					}
				}
			}
		}
		#endregion
		// 添加TextBox粘贴事件控制
		private void OnRichTextBoxPaste(object sender, DataObjectPastingEventArgs e)
		{
			// The rebuild from the stored copy is tried first; when it does not apply, the
			// filtered paste takes over.
			if(!ProcessPastDataWithImage(e))
			{
				ProcessPasteDataWithNoImage(e);
			}
			
		}

		private bool ProcessPastDataWithImage(DataObjectPastingEventArgs e)
		{
			if (e.SourceDataObject.GetDataPresent(DataFormats.Rtf))
			{
				// The clipboard RTF must equal what the copy handler stored, which means the
				// content was copied from this input box.
				if ((e.DataObject.GetData(DataFormats.Rtf) as string) != _textCopied)
				{
					return false;
				}
				if (_listObjectsCopied.Count <= 0)
				{
					return false;
				}
				// A single image not named "icon" is sent at once as a picture instead of being
				// placed in the input box.
				if(_listObjectsCopied.Count == 1 && (_listObjectsCopied[0] as Paragraph).Inlines.Count == 1
					&& ((_listObjectsCopied[0] as Paragraph).Inlines.FirstInline as InlineUIContainer) != null
					&& (((_listObjectsCopied[0] as Paragraph).Inlines.FirstInline as InlineUIContainer).Child as Image).Name !="icon")
				{
					string originPath = (((_listObjectsCopied[0] as Paragraph).Inlines.FirstInline as InlineUIContainer).Child as Image).Source.ToString();
					// removed fileprefix
					originPath = originPath.Substring(8);
					_fc_input_helper.AppendPicture(originPath, _selectedId, _curSessionType, true);
					// 重新推送图片
					SendFileToTarget(originPath);
				}
				else
				{
					foreach (var ele in _listObjectsCopied)
					{
						// The first paragraph is merged at the caret; each later one is added as a
						// new paragraph at the end, and the caret moves to the end.
						if (ele == _listObjectsCopied[0])
						{
							foreach (Inline inl1 in (ele as Paragraph).Inlines)
							{
								if (inl1 is Run)
								{
									// The Run(text, position) constructor inserts the run at the
									// caret, and the caret then moves past it.
									Run r = new Run((inl1 as Run).Text, InputTextBox.CaretPosition);
									InputTextBox.CaretPosition = r.ElementEnd;
								}
								else
								{
									Image i = (inl1 as InlineUIContainer).Child as Image;
									Image newi = new Image() { Source = i.Source, Width = i.Width, Height = i.Height, Name = i.Name };
									InlineUIContainer New = new InlineUIContainer(newi, InputTextBox.CaretPosition);
									InputTextBox.CaretPosition = New.ElementEnd;
								}
							}
						}
						else
						{
							Paragraph p = new Paragraph();
							if ((ele as Paragraph).Inlines.Count != 0)
							{
								foreach (Inline inl in (ele as Paragraph).Inlines)
								{
									if (inl is Run)
									{
										Run New = new Run((inl as Run).Text);
										p.Inlines.Add(New);
									}
									else
									{
										Image i = (inl as InlineUIContainer).Child as Image;
										Image newi = new Image() { Source = i.Source, Width = i.Width, Height = i.Height, Name = i.Name };
										InlineUIContainer New = new InlineUIContainer(newi);
										p.Inlines.Add(New);
									}
								}
							}
							InputTextBox.Document.Blocks.Add(p);
							InputTextBox.CaretPosition = InputTextBox.Document.ContentEnd;
						}
					}

				}
				// The default paste is cancelled because the content has already been inserted or
				// sent by hand.
				e.CancelCommand();
				return true;
			}
			return false;
		}
		
		private void ProcessPasteDataWithNoImage(DataObjectPastingEventArgs e)
		{
			int cPasted = 0;
			int cTotal = 0;

			if (e.SourceDataObject.GetDataPresent(DataFormats.Rtf))
			{
				// 把原来的doc变成flowDoc后再拷贝过来
				_rtb.Document.Blocks.Clear();
				var txt = e.DataObject.GetData(DataFormats.Rtf);
				// The RTF string is turned into bytes with the system default encoding and loaded
				// into the scratch box.
				MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes((string)txt));
				_rtb.Selection.Load(stream, DataFormats.Rtf);

				// Images are dropped from the pasted content, so pasting foreign RTF adds text
				// only.
				DeletImageFromDoc(_rtb.Document);

				cPasted = CalcTotalCount(_rtb.Document);
				cTotal = CalcTotalCount(InputTextBox.Document);

				DataObject tempObject = new DataObject();
				// Example: 2000 counted characters in the box plus 100 pasted make 2100, over
				// 2048, so the whole paste is cancelled rather than cut.
				if (cPasted + cTotal > nInputLimit)
				{
					// 取消粘贴
					e.CancelCommand();
					return;
				}
				// cPasted has already considered images,so there is only text..

				txt = GetRtfFromRTB(_rtb);
				// The stripped RTF, trimmed by GetRtfFromRTB, replaces the data the paste command
				// will insert.
				tempObject.SetData(DataFormats.Rtf, txt);
				e.DataObject = tempObject;
				return;
			}
			else if (e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText))
			{
				var txt = e.SourceDataObject.GetData(DataFormats.UnicodeText);
				DataObject tempObject = new DataObject();
				// the text cpoied from tencent-qq doesn't get clipboardformat:rtf 

				cPasted = (txt as string).Length;
				cTotal = CalcTotalCount(InputTextBox.Document);
				if (cTotal + cPasted > nInputLimit)
				{
					e.CancelCommand();
					return;
				}
			}
			else
			{
				// Wrong Case ,but no existed as well.
				e.CancelCommand();
			}
		}

        private void NewMessageLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ListView l = null;
            if (LVMessageDoc.Visibility == Visibility.Visible)
            {
                l = LVMessageDoc;
            }
            else
            {
                l = LVTeamMessageDoc;
            }
            // Jumps to the last item of the visible chat list and hides the new-message label; the
            // same scroll is done in both branches.
            if (l.Items.Count > 0)
            {
                if (l.Visibility == Visibility.Visible)
                {
					GlobalMethod.ScrollToItem(l, l.Items[l.Items.Count - 1]);
				}
                else
                {
					GlobalMethod.ScrollToItem(l, l.Items[l.Items.Count - 1]);
				}
                gLabel.Visibility = Visibility.Hidden;
            }
        }

		#region
		// 用户查看历史记录不滚动到最底层，新消息暗示

		// 滚动流文档
		private void PART_ContentHost_OnScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			//if it's in last decile, do set log view to bottom
			if ((sender as ScrollViewer).ScrollableHeight == e.VerticalOffset && e.VerticalOffset !=0)
			{
				gLabel.Visibility = Visibility.Hidden;
				return;
			}
			// The branches below end without making any change.
			if (e.ExtentHeight < e.ViewportHeight)
			{
				// do nothing
				return;
			}
			if (e.ExtentHeightChange > 0)
			{
				double offsest = e.ExtentHeight - e.ViewportHeight;
				if (e.ExtentHeightChange > offsest)
				{
				}
				else
				{
					return;
				}
			}
		}
        #endregion
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clickable image swaps the chat page for the search page and focuses the search
            // box.
            SetVisibleOfTalkingFirstPage(System.Windows.Visibility.Hidden);
            SetVisibleOfSearchMiddlePage(Visibility.Visible);
            searchBox.Focus();

        }
        private void listBoxHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
           BindingListBoxData bl = (BindingListBoxData)(((System.Windows.Controls.ListBox)sender).SelectedItem);
            // Set before the null check, so the reset below also marks the searcher as searching.
            _fc_history_searcher._bSearching = true;
			// The SelectedIndex reset at the end raises this handler again with no item, and that
			// call stops here.
			if (bl == null)
            {
                return;
            }          
            SetVisibleOfSearchMiddlePage(System.Windows.Visibility.Hidden);
            SetVisibleOfThirdPage(System.Windows.Visibility.Visible);
            // Picking the same hit again just clears the selection and keeps the list already
            // shown.
            if (_lastSelectedData == bl)
			{
				(sender as System.Windows.Controls.ListBox).SelectedIndex = -1;
				return;
			}
			_lastSelectedData = bl;
			LVHistoryDoc.Items.Clear();
			// add Current searched data forward
			AddCurrentSearchRsult(bl);
			// Queries 20 records anchored at the hit's time, showing the busy indicator in the
			// history list.
			QueryHistory(bl.sessionID, bl.sType, DateTimeConvert.ToTimetag(bl._dateTime), 20, 0, false, false, true);
			_lastHistorySearchTimeTag = bl.timeTag;
            (sender as System.Windows.Controls.ListBox).SelectedIndex = -1;
        }
		/// <summary>
		/// 添加当前搜索出的结果于历史记录末端
		/// </summary>
		/// <param name="bdData"></param>
		private void AddCurrentSearchRsult(BindingListBoxData bdData)
		{
			// A button showing the hit's time tag goes in as a header, then the matched message,
			// and the list scrolls to that message.
			Button bt = new Button();
			bt.Margin = new Thickness(0);
			bt.Content = bdData.timeTag;
			bt.Template = gWindow.FindResource("CornerButton") as ControlTemplate;
			bt.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#f4f4f4"));
			bt.FontSize = 13;
			bt.Padding = new Thickness(0, 10, 0, 10);
			bt.HorizontalAlignment = HorizontalAlignment.Center;
			LVHistoryDoc.Items.Add(bt);
			LVHistoryDoc.Items.Add(bdData.msg2DSP.getMessageItem());
			GlobalMethod.ScrollToItem(LVHistoryDoc, LVHistoryDoc.Items[LVHistoryDoc.Items.Count - 1]);

		}
		public void SetVisibleOfTalkingFirstPage(Visibility visible)
        {
            btHistory.Visibility = visible;
            btCurName.Visibility = visible;
            // Both chat lists get the same visibility; callers then use DisplayChatView or hide
            // one of them.
            LVMessageDoc.Visibility = visible;
            LVTeamMessageDoc.Visibility = visible;
            InputTextBox.Visibility = visible;
            btAddEmoj.Visibility = visible;

            if (visible == Visibility.Hidden)
            {
                btAddFile.Visibility = visible;
                btSendMsg.Visibility = visible;
            }
            else
            {
                //判断下属内容时候为空。
                if (CalcTotalCount(InputTextBox.Document) > 0)
                {
                    btAddFile.Visibility = Visibility.Hidden;
                    btSendMsg.Visibility = Visibility.Visible;
                }
                else
                {
                    btAddFile.Visibility = Visibility.Visible;
                    btSendMsg.Visibility = Visibility.Hidden;
                }
            }
            gpInput.Visibility = visible;
        }
        public void SetVisibleOfSearchMiddlePage(Visibility visible)
        {
            listBoxHistory.Visibility = visible;
            searchBox.Visibility = visible;
            bdSearchBox.Visibility = visible;
            bdSearchRes.Visibility = visible;
            // The middle and third pages share btReturn, so hiding either page also hides it.
            btReturn.Visibility = visible;
                  
        }
        public void SetVisibleOfThirdPage(Visibility visible)
        {
            btChat.Visibility = visible;
            LVHistoryDoc.Visibility = visible;
            btReturn.Visibility = visible;

        }
        #region 搜索框查找相关 搜索设置
        private void searchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
			
        }

        private void PART_ContentHost_OnScrollChangedAutoLoad(object sender, ScrollChangedEventArgs e)
        {
            // Content shorter than the viewport cannot be scrolled, so nothing is loaded.
            if (e.ExtentHeight < e.ViewportHeight)
            {
                // do nothing
                return;
            }
            // Only reaching the top with no growth in content loads more; growth from records just
            // inserted at the top is left out, so it cannot start another load.
            if (e.ExtentHeightChange <= 0 && e.VerticalOffset == 0)
            {
                // An empty last result or a query already running stops a new load.
                if (lastHistoryRes.Count == 0 || _bQuering == true)
                {
                    return;
                }
                // make the scroll act like normal once
                (sender as ScrollViewer).ScrollToVerticalOffset(0.1);
				// Cleared in the QueryHistory callback once the page arrives.
				_bQuering = true;
                int nCount = lastHistoryRes.Count -1;

				long clientMsgId = 0;
				long.TryParse(lastHistoryRes.MsglogCollection[nCount].ClientMsgID, out clientMsgId);

				string targetId = "";
				// For team messages the history key is the receiver (the team). For one-to-one
				// messages it is the other party, whoever sent the message.
				if (lastHistoryRes.MsglogCollection[nCount].SessionType == NIMSessionType.kNIMSessionTypeTeam)
				{
					targetId = lastHistoryRes.MsglogCollection[nCount].ReceiverID;
				}
				else 
				{
					targetId = lastHistoryRes.MsglogCollection[nCount].TalkID;
				}
                // The page loads without the busy indicator, since the last argument is false.
                QueryHistory(targetId, lastHistoryRes.MsglogCollection[nCount].SessionType, lastHistoryRes.MsglogCollection[nCount].TimeStamp, 20, clientMsgId,false,false,false);
                return;
            }
            if (e.ExtentHeightChange > 0)
            {
                double offsest = e.ExtentHeight - e.ViewportHeight;
                if (e.ExtentHeightChange > offsest)
                {
                }
                else
                {
                    return;
                }
            }
        }

		# region //HistoryMessageDocument load message from history

		private void gWindow_Loaded(object sender, RoutedEventArgs e)
		{
			_bWindowLoaded = true;

			// The ScrollViewer inside the list can be found only once the visual tree exists,
			// which is why this runs on Loaded.
			_scrollerForHistory = GlobalMethod.GetScorollViewer(LVHistoryDoc);
		}

        private void MenuItem1_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void ScrollViewer_LVMessageDocScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			//if it's in last decile, do set log view to bottom
			if ((sender as ScrollViewer).ScrollableHeight == e.VerticalOffset && e.VerticalOffset != 0)
			{
				gLabel.Visibility = Visibility.Hidden;
				return;
			}
		}
		private void ScrollViewer_LVHistoryDocScrollChanged(object sender, ScrollChangedEventArgs e)
		{
		}
		#endregion
		#endregion
		//返回聊天页
		public void OnReturn2TeamChat()
		{
			// Restores the team chat from the id and name saved in SetCurrentSession and hands the
			// team type to the helpers.
			LVTeamMessageDoc.Visibility = Visibility.Visible;
			LVMessageDoc.Visibility = Visibility.Hidden;
			btReturn.Visibility = Visibility.Hidden;
			localData.CurNickName = _lastChatTeamName;
			_bAtTeam2SingleChating = false;
			_curSessionType = NIMSessionType.kNIMSessionTypeTeam;
			_selectedId = _talkId;
			_fc_recent_session_helper.SetSelectedId(_selectedId);
			_fc_input_helper.SetCurSessionType(_curSessionType);
		}

		private void btReturn_MouseLeftButtonDown(object sender, RoutedEventArgs e)
		{
			Return();
		}

		public void Return()
		{
			// Return steps back one page: history results to the search page, the search page to
			// the chat page, and otherwise a member's one-to-one chat back to its team.
			if (LVHistoryDoc.Visibility == Visibility.Visible)
			{
				SetVisibleOfThirdPage(Visibility.Hidden);
				SetVisibleOfSearchMiddlePage(Visibility.Visible);
			}
			else if (searchBox.Visibility == Visibility.Visible)
			{
				SetVisibleOfSearchMiddlePage(Visibility.Hidden);
				SetVisibleOfTalkingFirstPage(Visibility.Visible);
				if (_curSessionType == NIMSessionType.kNIMSessionTypeP2P)
                {
				  LVTeamMessageDoc.Visibility = Visibility.Hidden;
                }
				else
				{
					LVMessageDoc.Visibility = Visibility.Hidden;
				}

                // When the chat left was a member's one-to-one chat, the return button stays so
                // the user can still go back to the team.
                if (_bAtTeam2SingleChating)
                {
                    btReturn.Visibility = Visibility.Visible;
                }
                OnClickReturn(false);
			}
			else
			{
				OnReturn2TeamChat();
				OnCheckAuthInner(0, "", _talkId);
			}
		}

		private void btSendMsg_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Same flow as Ctrl+Enter in InputTextBox_KeyDown, then focus goes back to the input
			// box.
			if (_bLogin == false || _bLogOutCalled == true)
			{
				gNotLogin.Visibility = Visibility.Visible;
				if (dTimerNotLogin.IsEnabled == false)
				{
					dTimerNotLogin.Start();
				}
				return;
			}
			if (_selectedId == "")
			{
				return;
			}
			_fc_input_helper.GenerateMsgFromUserInput(_selectedId, _curSessionType);

			sendMsgToSomeTarget(_selectedId, _fc_input_helper.GetMsgToSent(), _curSessionType);

			btAddFile.Visibility = Visibility.Visible;
			btSendMsg.Visibility = Visibility.Hidden;

			InputTextBox.Focus();
		}

        /// <summary>
        /// Interval and Tick handler are set in the constructor; the tick stops the timer, so the
        /// notice hides once for each start.
        /// </summary>
        private DispatcherTimer dTimerNotLogin = new DispatcherTimer();

        private void DTimerNotLogin_Tick(object sender, EventArgs e)
        {
            dTimerNotLogin.Stop();
            this.gNotLogin.Visibility = Visibility.Hidden;
        }

		private void btHistory_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (_bLogin == false || _bLogOutCalled == true)
			{
				return;
			}
			SetVisibleOfTalkingFirstPage(Visibility.Hidden);
			SetVisibleOfSearchMiddlePage(Visibility.Visible);

			// Tells the host the search page is open, then clears the last search.
			OnClickReturn(true);
			searchBox.Text = "";
			_fc_history_searcher.ClearHistory();
			searchBox.Focus();

		}

		private void btSendInPopup_Click_1(object sender, RoutedEventArgs e)
		{
            this.popSendMsg.IsOpen = false;
			// The sender and the chat come from the header the mouse last entered, kept in
			// GlobalMethod.
			string senderId = GlobalMethod._mouseEnteredHeaderMsg.SenderID;


            string talkingId = GlobalMethod._mouseEnteredHeaderMsg.TalkID;
            OnCheckAuthInner(1, senderId,talkingId);
            // An empty name makes SetCurrentSession look the name up; the sender ID picks the
            // one-to-one type by its length.
            SetCurrentSession(GlobalMethod._mouseEnteredHeaderMsg.SenderID, "", NIMSessionType.kNIMSessionTypeP2P);
			btReturn.Visibility = Visibility.Visible;
            _bAtTeam2SingleChating = true;
		}
        /// <summary>
        /// Shared by NimUserNameCardChanged and OnTeamEventNotify, each of which clears it before
        /// filling it.
        /// </summary>
        Dictionary<string, string> _ChangedNameCardDic = new Dictionary<string, string>();
		// this function act as: 
		// 1. update the dictionary once function GetNickNameByID is called
		// 2. send message to the outer App
		public void GetNicNameByID(List<string> listID,bool NeedToReport = true)
		{
			// discriminate teamID/userID
			List<string> listTeamId = new List<string>();
			List<string> listMemberId = new List<string>();
			foreach (string item in listID)
			{
				// Example: an ID of 10 characters goes to the team list, one of 32 or more to the
				// member list.
				if (item.Length < 32)
				{
					//team
					listTeamId.Add(item);
				}
				else 
				{
					listMemberId.Add(item);
				}
			}

			Dictionary<string, string> dicUsrInfo = new Dictionary<string, string>();
			Dictionary<string, string> dicTeamInfo = new Dictionary<string, string>();
			foreach (var item in listTeamId)
			{
				// Each team is queried online on its own, and every callback reuses dicTeamInfo,
				// clearing it so each report holds one team.
				NIM.Team.TeamAPI.QueryTeamInfoOnline(
				item,
					(NIM.Team.NIMTeamEventData teamEventData) =>
					{
						if (teamEventData.TeamEvent.ResponseCode != ResponseCode.kNIMResSuccess)
						{
							// error occurs
							return; 
						}

						// Only successful responses get here, and a response with no team event is
						// dropped.
						if (item == null || teamEventData == null || teamEventData.TeamEvent == null )
						{
							return;
						}
						dicTeamInfo.Clear();
						UserInfo info = new UserInfo() { userName = teamEventData.TeamEvent.TeamInfo.Name };
						GlobalMethod._allUsersDictionary.AddOrUpdate(teamEventData.TeamEvent.TeamId, info, (k, oldv) => { return info; });
						dicTeamInfo[teamEventData.TeamEvent.TeamId] = info.userName ;
						fc_talking_manager_logger.WriteLog("QueryTeamMembersOnline id:{0} , name:{1}", teamEventData.TeamEvent.TeamId, info.userName);
						if (NeedToReport)
						{
							OnUserNameCardChangedInner(dicTeamInfo);
						}
					});
			}

			


			// operation asynchronous ,so all dicInfo
			NIM.User.UserAPI.GetUserNameCard(listMemberId, res =>
			{
				if (res != null)
				{
					for (int i = 0; i < res.Length; i++)
					{
						UserInfo info = new UserInfo() { userName = res[i].NickName };
						// Members with a non-empty local nickname are cached and taken off
						// listMemberId, so only the rest are queried online.
						if (info.userName != "")
						{
							GlobalMethod._allUsersDictionary.AddOrUpdate(res[i].AccountId, info, (k, oldv) => { return info; });
							listMemberId.Remove(res[i].AccountId);
							dicUsrInfo[res[i].AccountId] = info.userName;
							fc_talking_manager_logger.WriteLog("GetUserNameCard id:{0} , name:{1}", res[i].AccountId, info.userName);
						}
					}
                    // The report holds only the names found locally and can be empty.
                    if (NeedToReport)
                    {
                        OnUserNameCardChangedInner(dicUsrInfo);
                    }
                }

				// When every member was resolved locally, no online query is made.
				if (listMemberId.Count == 0)
				{
					return;
				}
				// Cleared so the online report carries only the names found online.
				dicUsrInfo.Clear();
				NIM.User.UserAPI.QueryUserNameCardOnline(listMemberId, resOnLine =>
				{
					if (resOnLine == null)
					{
						return;
					}
					for (int i = 0; i < resOnLine.Length; i++)
					{
						UserInfo info = new UserInfo() { userName = resOnLine[i].NickName };
						// Online names are cached even when empty.
						GlobalMethod._allUsersDictionary.AddOrUpdate(resOnLine[i].AccountId, info, (k, oldv) => { return info; });
						dicUsrInfo[resOnLine[i].AccountId] = info.userName;
						fc_talking_manager_logger.WriteLog("QueryUserNameCardOnline id:{0} , name:{1}", resOnLine[i].AccountId, info.userName);
					}
					if (NeedToReport)
					{
						OnUserNameCardChangedInner(dicUsrInfo);
					}
				});
				
			});
		   
		}

		public void NimUserNameCardChanged(object sender, NIM.User.UserNameCardChangedArgs e)
        {
			if (e.UserNameCardList == null || _bLogin == false || _bLogOutCalled == true)
			{
				return;
			}

			_ChangedNameCardDic.Clear();
			
            foreach (NIM.User.UserNameCard item in e.UserNameCardList)
            {
                // Only accounts already in the cache whose nickname differs are updated; accounts
                // never cached are ignored.
                if (GlobalMethod._allUsersDictionary.ContainsKey(item.AccountId) && GlobalMethod._allUsersDictionary[item.AccountId].userName != item.NickName)
                {
					GlobalMethod._allUsersDictionary[item.AccountId].userName = item.NickName;
                    // 将要显示的
                    _ChangedNameCardDic[item.AccountId] = item.NickName;
                    fc_talking_manager_logger.WriteLog("QueryUserNameCardOnline id:{0} , name:{1}", item.AccountId, item.NickName);
                    // Reported after each change with all the changes so far; example: two changed
                    // accounts give a first report with one entry and a second with both.
                    OnUserNameCardChangedInner(_ChangedNameCardDic);
                }
            }
        }
        #region //滚轴鼠标滚动事件
        private void LVHistoryDoc_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_scrollerForHistory == null)
            {
                return;
            }
            // A wheel turn upward, with Delta above 0, at the very top loads older history.
            if (_scrollerForHistory.VerticalOffset == 0 && e.Delta > 0)
            {
                SearchMoreHistory();
            }
            return;
        }
        #endregion

        // 被踢出群组、群信息更新之类的效果异步处理响应
        private void OnTeamEventNotify(object sender, NIM.Team.NIMTeamEventArgs e)
        {
			if (_bLogin == false || _bLogOutCalled == true)
			{
				return;
			}
			fc_talking_manager_logger.WriteLog("OnTeamEventNotify: NotificationId:{0}**************** IN", e.Data.NotificationId);

			// Operator name cards go into the shared cache; events without them return here, kicks
			// included.
			if (e.Data.TeamEvent.OperatorNameCards != null)
			{
				foreach (var namecard in e.Data.TeamEvent.OperatorNameCards)
				{
					UserInfo info = new UserInfo() { userName = namecard.NickName };
					GlobalMethod._allUsersDictionary.AddOrUpdate(namecard.AccountId, info, (k, oldv) => { return info; });
				}
			}
			else
			{
				return;
			}
			
			switch(e.Data.NotificationId)
			{
				case NIM.Team.NIMNotificationType.kNIMNotificationIdTeamKick:
						// The team's recent session is deleted only when this account is among the
						// kicked IDs.
						foreach (var targetId in e.Data.TeamEvent.IdCollection)
						{
							if(targetId == _selfId)
							{
								NIM.Session.SessionAPI.DeleteRecentSession(NIMSessionType.kNIMSessionTypeTeam, e.Data.TeamEvent.TeamId,null);
							}
						}
						break;
				case NIM.Team.NIMNotificationType.kNIMNotificationIdTeamUpdate:
					// A team update with an empty or missing name is ignored; otherwise the new
					// name is cached and reported.
					if(e.Data.TeamEvent.TeamInfo != null && e.Data.TeamEvent.TeamInfo.Name !="" )
					{
						_ChangedNameCardDic.Clear();
						string teamId = e.Data.TeamEvent.TeamId;
						UserInfo info = new UserInfo() { userName = e.Data.TeamEvent.TeamInfo.Name };
						GlobalMethod._allUsersDictionary.AddOrUpdate(teamId, info, (k, oldv) => { return info; });
						_ChangedNameCardDic[teamId] = info.userName;
						OnUserNameCardChangedInner(_ChangedNameCardDic);
					}

					break;
			}
			fc_talking_manager_logger.WriteLog("OnTeamEventNotify: NotificationId:{0}****************OUT",e.Data.NotificationId);
		}
        private string _lastChatTeamName = "";
		/// <summary>
		/// 搜索框回车事件按下
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void searchBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Enter with an empty query, or with no chat open, clears the results; otherwise only
			// the open chat is searched.
			if (e.KeyStates == Keyboard.GetKeyStates(Key.Return))
			{
				string searchContent = searchBox.Text;
				if (searchContent == "" || _selectedId =="")
				{
					// clear history
					_fc_history_searcher.ClearHistory();
					return;
				}
				// one session one time may be nice.
				string[] arrayIds = { _selectedId };
				_fc_history_searcher.SearChHistory(searchContent, arrayIds,_curSessionType);
			}
		}

		private void close_gNotLogin_Click(object sender, RoutedEventArgs e)
		{
            // Hides the not-logged-in notice at once and stops the timer so it does not fire
            // later.
            dTimerNotLogin.Stop();
            this.gNotLogin.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// 开启输入框
		/// </summary>
		private bool _bInput;


		private void InputTextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			ApplifyInputBox();
		}
		private void ApplifyInputBox()
		{
		}

		private void MinimizeInputBox()
		{
			// Only shrinks the box while _bInput is set, removing 17 units of height and clearing
			// the flag so the next call does nothing.
			if (_bInput == false)
			{
				return;
			}
			_bInput = false;
			InputTextBox.Height = InputTextBox.Height - 17;
		}

		private void InputTextBox_Drop(object sender, DragEventArgs e)
		{
			InputTextBox.Focus();
		}

		private void gWindow_LayoutUpdated(object sender, EventArgs e)
		{
			// Runs on every layout pass and stops while the window has no measured width.
			if (Double.IsNaN(gWindow.ActualWidth))
			{
				return;
			}
			ListView l = null;
			// Uses whichever chat list is visible, or the history list when neither is.
			if (LVMessageDoc.Visibility == Visibility.Visible)
			{
				l = LVMessageDoc;
			}
			else if (LVTeamMessageDoc.Visibility == Visibility.Visible)
			{
				l = LVTeamMessageDoc;
			}
			else
			{
				l = LVHistoryDoc;
			}
			if (l.Items.Count == 0)
			{
				return;
			}
			foreach (var i in l.Items)
			{
				// 根据自适应代码来进行限定
				if (i is Button)
				{
					// Notification buttons are capped at nine tenths of the list width; example: a
					// 500-wide list allows 450.
					if ((i as Button).Name == "bt_notify")
					{
						((i as Button).Content as TextBlock).MaxWidth = l.ActualWidth * 9 / 10;
					}
				}
				if (i is MyGrid)
				{
					// Message grids have their width set again from their content through the
					// input helper, so the layout follows the new list size.
					if (((i as MyGrid).Name == "g_message"))
					{
						var message = (i as MyGrid)._msgItem;
						List<MessageItem> listMsg = (i as MyGrid)._listMsg;
						// 防止原条目滚动条处闪烁
						message.SetLength(_fc_input_helper.AdjustMessageLength(listMsg));
					}
				}

			}


		}
    }
}
