/*
 * Loads teams, friends and message history for a chat window built on the NIM SDK, and keeps the
 * shared name cache GlobalMethod._allUsersDictionary filled for display. fc_class_helper queries
 * the user's teams, caches each team name under its team id, raises OnTeamNameCardUpdate, then
 * queries every team's members and hands their ids to the window, raising LoadStatus(true) once
 * all member replies are in. fc_friends_helper caches friend aliases from the friend list and,
 * between InitSDK and ReleaseSDK, keeps the cache current from SDK friend-change events.
 * fc_history_searcher runs text searches over the message log into a list bound to listBoxHistory.
 * It also renders history messages into LVHistoryDoc, where image and audio items start as
 * placeholders in dicPhotoBuf that are filled once the attachment file is on disk; unknown senders
 * trigger OnQueryNicName.
 */
namespace fc_talking_managerlib
{
	using NIM;
	using NIM.Team;
	using NIM.Friend;
	using NIM.Friend.Delegate;
	using NIM.Messagelog;
	using NIM.Nos;
	using NIM.Session;
	using NIM.User;
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Threading;
    using fc_talking_manager_org_datalib;
    using fc_talking_manager_user_control;
    using System.Windows.Media.Imaging;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;
    using fc_talking_managerlib;

	/// <summary>
	/// Team loader; LoadTeams is the entry point, and LoadAllTeamMembers depends on _teamInfo
	/// having been filled by it.
	/// </summary>
	public class fc_class_helper
	{
		/// <summary>
		/// Owning window, used to resolve member nicknames after each team member query returns.
		/// </summary>
		private fc_talking_manager _pWindow = null;
		/// <summary>
		/// Team id to team info, filled once per LoadTeams reply and then iterated to issue the
		/// member queries.
		/// </summary>
		private Dictionary<string, NIMTeamInfo> _teamInfo = new Dictionary<string, NIMTeamInfo>();
		public delegate void OnLoadStatusDelegate(bool bLoadOk);
		public delegate void OnTeamNameCardUpdateDelegate(Dictionary<string, string> dicId2NameCard);
		public event OnLoadStatusDelegate LoadStatus;
		public event OnTeamNameCardUpdateDelegate OnTeamNameCardUpdate;

        
		/// <summary>
		/// The window is stored for later callbacks; nothing is queried until LoadTeams is called.
		/// </summary>
		public fc_class_helper(fc_talking_manager pWindow)
		{
			this._pWindow = pWindow;
		}
		#region event

        /// <summary>
        /// Forwards the id-to-name map only when a handler is attached, so an unsubscribed event is
        /// a no-op.
        /// </summary>
        void OnTeamNameCardUpdateInner(Dictionary<string, string> dic)
        {
            if (OnTeamNameCardUpdate != null)
	        {
		        OnTeamNameCardUpdate(dic);
	        }
        }

		/// <summary>
		/// Raises LoadStatus only if something subscribed; with no handler the result is dropped.
		/// </summary>
		void OnLoadStatus(bool bLoadOK)
		{
			if (LoadStatus != null)
			{
				LoadStatus(bLoadOK);
			}
		}

		#endregion

		#region inner_function

		/// <summary>
		/// Asynchronous: the team query result arrives in the callback, and all later steps (cache,
		/// event, member loading) run from there.
		/// </summary>
		public void LoadTeams()
		{
            fc_talking_manager_logger.WriteLog("QueryMyTeamsInfo--------------------------------in-------------\n");
			TeamAPI.QueryMyTeamsInfo((teamList) =>			
			{
                fc_talking_manager_logger.WriteLog("QueryMyTeamsInfo--------------------------------return-------------\n");
				// A null or empty team list ends here, so neither OnTeamNameCardUpdate nor
				// LoadStatus is raised in that case.
				if (teamList == null || teamList.Length == 0)
				{
					return;
				}
                Dictionary<string, string> tempDic = new Dictionary<string, string>();
				foreach (var nimTeamInfo in teamList)
				{
					// Dictionary.Add throws if the team id is already stored, so this relies on
					// _teamInfo being empty when the reply arrives.
					_teamInfo.Add(nimTeamInfo.TeamId, nimTeamInfo);
					
					//add user cache
					UserInfo tempInfo = new UserInfo() { userName = nimTeamInfo.Name };
					// Team names go into the same cache as user accounts, keyed by team id, and
					// overwrite any earlier entry for that id.
					GlobalMethod._allUsersDictionary.AddOrUpdate(nimTeamInfo.TeamId, tempInfo, (k, oldv) => { return tempInfo; });
                    tempDic[nimTeamInfo.TeamId] = nimTeamInfo.Name;
				}
                // Name cards for all teams are published before member loading starts.
                OnTeamNameCardUpdateInner(tempDic);
				LoadAllTeamMembers();
			}
			);
		}

		/// <summary>
		/// Sends one member query per stored team; a counter shared by all the callbacks decides
		/// when loading is complete.
		/// </summary>
		private void LoadAllTeamMembers()
		{
			// Captured by every callback below; e.g. with 3 teams the third reply to arrive makes
			// it 3 and fires LoadStatus(true).
			int nReadyIndex = 0;
			foreach (var teamInfo in _teamInfo)
			{
                TeamAPI.QueryTeamMembersInfo(teamInfo.Key, (info) =>
                {
                    List<string> memebers = new List<string>();
                    foreach (var nimTeamMemberInfo in info)
                    {
                        memebers.Add(nimTeamMemberInfo.AccountId);
                    }
                    // Passes the member account ids to the window so their nicknames can be looked
                    // up.
                    _pWindow.GetNicNameByID(memebers, false);
                    ++nReadyIndex;
                    // Compared against the team count at reply time, so the event fires once, on
                    // the last expected reply.
                    if (nReadyIndex == _teamInfo.Count)
                    {
                        OnLoadStatus(true);
                    }
                }
                );
			}
		}
		
		#endregion
	}

	/// <summary>
	/// Friend loader that fills the shared name cache from friend aliases and keeps it updated from
	/// SDK change notifications.
	/// </summary>
	public class fc_friends_helper
	{
		private string _selfId = "";
		/// <summary>
		/// Account id to friend profile, filled from the friend list reply.
		/// </summary>
		private readonly Dictionary<string, NIMFriendProfile> _friendsDictionary = new Dictionary<string, NIMFriendProfile>();
		private List<string> ownedTeamList = new List<string>();

		public delegate void OnLoadStatusDelegate(bool bLoadOk);
		public event OnLoadStatusDelegate LoadStatus;

		public fc_friends_helper(string selfId)
		{
			this._selfId = selfId;
		}

		/// <summary>
		/// 更新用户ID
		/// </summary>
		/// <param name="id"></param>
		public void SetSelfID(string id)
		{
			this._selfId = id;
		}

		/// <summary>
		/// 初始化
		/// </summary>
		public void InitSDK()
		{
			// Must be called for OnFriendChanged to receive friend-change notifications.
			FriendAPI.FriendProfileChangedHandler += new EventHandler<NIMFriendProfileChangedArgs>(OnFriendChanged);
		}

		/// <summary>
		/// 释放
		/// </summary>
		public void ReleaseSDK()
		{
			// A new delegate built from the same instance and method compares equal, so this
			// removes the handler added in InitSDK.
			FriendAPI.FriendProfileChangedHandler -= new EventHandler<NIMFriendProfileChangedArgs>(OnFriendChanged);
		}

		void OnLoadStatus(bool bLoadOK)
		{
			if (LoadStatus != null)
			{
				LoadStatus(bLoadOK);
			}
		}

		/// <summary>
		/// Asynchronous; the result is handled in GetFriendResult.
		/// </summary>
		public void LoadFriend()
		{
			FriendAPI.GetFriendsList(GetFriendResult);
		}

		private void GetFriendResult(NIMFriends ps)
		{
			// A null reply is still reported as a successful load, so listeners continue even
			// without a friend list.
			if (ps == null)
			{
                OnLoadStatus(true);
				return;
			}

			foreach (var nimFriendProfile in ps.ProfileList)
			{
				// Add throws on a repeated account id, so this expects each id once and an empty
				// dictionary beforehand.
				_friendsDictionary.Add(nimFriendProfile.AccountId, nimFriendProfile);
				//更新缓存
                UserInfo tempInfo = new UserInfo() { userName = nimFriendProfile.Alias };
                // The friend's alias replaces any cached name for that account.
                GlobalMethod._allUsersDictionary.AddOrUpdate(nimFriendProfile.AccountId, tempInfo, (k, oldv) => { return tempInfo; });
			}

            OnLoadStatus(true);
		}

		/// <summary>
		/// Updates the name cache according to the change type; other change types are ignored.
		/// </summary>
		private void OnFriendChanged(object sender, NIMFriendProfileChangedArgs args)
		{
			if (args.ChangedInfo == null)
			{
				return;
			}

			if (args.ChangedInfo.ChangedType == NIMFriendChangeType.DeletedFriend)
			{
				FriendDeletedInfo deletedInfo = args.ChangedInfo as FriendDeletedInfo;
                UserInfo tempInfo;
                // Deleting a friend drops its cache entry; the removed value is not used.
                GlobalMethod._allUsersDictionary.TryRemove(deletedInfo.AccountId,out tempInfo);
			}
			else if (args.ChangedInfo.ChangedType == NIMFriendChangeType.RequestFriend)
			{
				FriendRequestInfo requestInfo = args.ChangedInfo as FriendRequestInfo;
				// Only these two verify types fetch the requester's name card; other request kinds
				// leave the cache unchanged.
				if (requestInfo.VerifyType == NIMVerifyType.VerifyRequest || 
					requestInfo.VerifyType == NIMVerifyType.Request)
				{
					//获取个人信息以缓存
                    List<string> Ids = new List<string>();
                    Ids.Add(requestInfo.AccountId);
                    UserAPI.GetUserNameCard(Ids, (UserNameCards) =>
                    {
                        // Only the first returned name card is read, matching the single id
                        // requested.
                        UserInfo tempInfo = new UserInfo() { userName = UserNameCards[0].NickName };
                        GlobalMethod._allUsersDictionary.AddOrUpdate(requestInfo.AccountId, tempInfo, (k, oldv) => { return tempInfo; });
                    });
				}
			}
            //批量获取好友资料
            else if (args.ChangedInfo.ChangedType == NIMFriendChangeType.BatchProfileSync)
            {
                // Every profile in the synced batch overwrites its cache entry with the alias.
                FriendListSyncInfo syncInfo = args.ChangedInfo as FriendListSyncInfo;
                foreach (var item in syncInfo.ProfileCollection)
                {
                    UserInfo tempInfo = new UserInfo() { userName = item.Alias };
                    GlobalMethod._allUsersDictionary.AddOrUpdate(item.AccountId, tempInfo, (k, oldv) => { return tempInfo; });
                }
            }
            //好友资料更新
            else if (args.ChangedInfo.ChangedType == NIMFriendChangeType.UpdatedFriend)
            {
                // A single updated profile replaces the cached name with its alias.
                FriendUpdatedInfo updatedInfo = args.ChangedInfo as FriendUpdatedInfo;
                UserInfo tempInfo = new UserInfo() { userName = updatedInfo.Profile.Alias };
                GlobalMethod._allUsersDictionary.AddOrUpdate(updatedInfo.Profile.AccountId, tempInfo, (k, oldv) => { return tempInfo; });
            }
		}
	}

	/// <summary>
	/// 历史消息搜索类
	/// </summary>
	public class fc_history_searcher
	{
		/// <summary>
		/// Window whose history list, history document and dispatcher this class drives.
		/// </summary>
		private fc_talking_manager _pWindow;
		private string _selfId;
		/// <summary>
		/// Last message processed by DisplayMsgFromHistoryLog, or null after an empty or null
		/// batch.
		/// </summary>
		private NIMIMMessage _lastSearchedMsg;
		/// <summary>
		/// Bound to listBoxHistory in the constructor, so changes here show up directly in that
		/// list.
		/// </summary>
		private ObservableCollection<BindingListBoxData> _collectionListBoxData = new ObservableCollection<BindingListBoxData>();
		private List<string> _seachedIds = new List<string>();
		private List<string> _listClientMsgId = new List<string>();
		/// <summary>
		/// Prefix joined directly to an attachment MD5 to form the local file path, so it needs its
		/// own trailing separator.
		/// </summary>
		private string _appImageBaseDir;
		private string _appAudioBaseDir;
		/// <summary>
		/// Pending image and audio placeholders keyed by MessageItem, whose filePath holds the
		/// attachment MD5; entries are filled by GlobalMethod.SetMsg and removed when
		/// SetDownloadMsg fills them.
		/// </summary>
		private Dictionary<MessageItem, Message2DSP> dicPhotoBuf = new Dictionary<MessageItem, Message2DSP>();
        /// <summary>
        /// Only one audio clip plays at a time; this is the one to stop when another starts.
        /// </summary>
        private SoundEF _lastPlayedAudio = null;    //记录最后播放的
     
		public delegate void OnQueryNicNameDelegate(List<string> Ids);
		public event OnQueryNicNameDelegate OnQueryNicName;

		public bool _bSearching = true;

		public fc_history_searcher(fc_talking_manager pWindow, string id)
		{
			this._pWindow = pWindow;
			this._selfId = id;
			// Binding here means search results appear as soon as they are added to the
			// collection.
			_pWindow.listBoxHistory.ItemsSource = _collectionListBoxData;
		}

        #region public  method

        /// <summary>
        /// 更新用户ID
        /// </summary>
        /// <param name="id"></param>
        public void SetSelfID(string id)
        {
            this._selfId = id;
        }

        /// <summary>
        /// 设置base目录
        /// </summary>
        public void SetBaseDir(string imageBase, string audioBase)
        {
            // If either argument is null, both directories keep their previous values.
            if (imageBase == null || audioBase == null)
            {
                return;
            }

            this._appImageBaseDir = imageBase;
            this._appAudioBaseDir = audioBase;
        }

        /// <summary>
        /// 清除历史消息记录
        /// </summary>
        public void ClearHistory()
        {
            // Empties the bound search list, which clears listBoxHistory.
            _listClientMsgId.Clear();
            _collectionListBoxData.Clear();
        }

        /// <summary>
        /// Search from history
        /// </summary>
        /// <param name="strContent">the content to be searched</param>
        /// <param name="ids">the id list to search by condition</param>
        /// <param name="sType">the sessionType, 0 p2p, 1 Team, others all</param>
        public void SearChHistory(string strContent, string[] ids, NIMSessionType sType = NIMSessionType.P2P)
	    {
            // Without ids no query is sent and the current results stay as they are.
            if (ids == null || ids.Length == 0)
            {
                return;
            }

            // P2P maps to the P2P range, Team to the team range, and every other session type to
            // all sessions.
            NIMMsgLogQueryRange _queryRange = NIMMsgLogQueryRange.MsgLogQueryP2P;
            switch (sType)
            {
                case NIMSessionType.P2P:
                    _queryRange = NIMMsgLogQueryRange.MsgLogQueryP2P;
                    break;
                case NIMSessionType.Team:
                    _queryRange = NIMMsgLogQueryRange.MsgLogQueryTeam;
                    break;
                default:
                     _queryRange = NIMMsgLogQueryRange.MsgLogQueryAll;
                    break;
            }
            // Runs when the log query returns; the list rebuild is wrapped in an action for the
            // window's dispatcher.
            NIM.Messagelog.QueryMsglogResultDelegate delg = new QueryMsglogResultDelegate((resCode, accId, sType1, res) =>
            {
                fc_talking_manager_org_datalib.fc_talking_manager_logger.WriteLog("SearChHistory: resCode{0} ,count {1}",resCode,res.Count);
                Action action = new Action(() =>
                    {
                        // A failed query or an empty result clears the list instead of leaving
                        // stale results.
                        if (resCode != ResponseCode.kNIMResSuccess)
                        {
                            this._collectionListBoxData.Clear();
                            return;
                        }

                        if (res.MsglogCollection == null || res.MsglogCollection.Length == 0)
                        {
                            this._collectionListBoxData.Clear();
                            return; 
                        }

                        // Cleared first, so each search replaces the previous results rather than
                        // appending to them.
                        this._collectionListBoxData.Clear();
                        foreach (var msgItem in res.MsglogCollection)
                        {
                            // The query is restricted to text messages, so each result is read as
                            // a text message.
                            var item = msgItem as NIMTextMessage;
                            string imagePath = GlobalMethod._dicRes["Receiver"];
                            string Id = item.SenderID;
                            // May be empty for an unknown sender; in that case a nickname query is
                            // raised and the blank name is shown for now.
                            string userName = GetOrQueryUserName(Id);

                            BindingListBoxData liteDataItem = new BindingListBoxData()
                            {
                                sType = item.SessionType,
                                Id = Id,
                                sessionID = item.TalkID,
                                content = item.TextContent,
                                userName = userName,
                                timeTag = GlobalMethod.FormateDateTimeToString(GlobalMethod.StampToDateTime(item.TimeStamp.ToString())),
                                imagePath = imagePath,
                                ClientMsgId = item.ClientMsgID,
                                _dateTime = GlobalMethod.StampToDateTime(item.TimeStamp.ToString()),
                                msg2DSP = CreateSingleTextMessage(item),
                            };
                            _collectionListBoxData.Add(liteDataItem);
                        }
                    });
                // Invoke blocks until the window's dispatcher has run the rebuild, so the bound
                // collection is changed only there.
                _pWindow.Dispatcher.Invoke(action);
            });

            // Searches text messages whose content matches strContent in the chosen range for the
            // given ids, delivering results to delg.
            MessagelogAPI.QueryMsglogByCustomCondition(
                _queryRange, ids, 0, 0, 0, "", true, NIMMessageType.MessageTypeText,strContent, delg);
        }
   
        /// <summary>
        /// get last searched msg
        /// </summary>
        /// <returns></returns>
        public NIMIMMessage GetLastSearchedMsg()
        {
            // Set by DisplayMsgFromHistoryLog; can be used as the starting point for loading older
            // history.
            return _lastSearchedMsg;
        }
        #endregion 
        
        /// <summary>
        /// 头像点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _btHeader_Click(Object sender, RoutedEventArgs e)
        {
            // Stores the message behind the clicked avatar for the popup, then opens the popup
            // anchored on that button.
            GlobalMethod._mouseEnteredHeaderMsg = (((ToggleButton)sender).Content as MyImage).nimMsg;
            _pWindow.popSendMsg.PlacementTarget = sender as ToggleButton;
            _pWindow.popSendMsg.IsOpen = true;
        }

        #region inner function
		/// <summary>
		/// Fills a placeholder from the local cache if possible, and otherwise downloads the
		/// attachment and fills it when the download finishes.
		/// </summary>
		private void DownLoadMedia(NIMIMMessage msg)
		{
			string medialPath = "";
			string md5 = "";
			switch (msg.MessageType)
			{
				case NIMMessageType.MessageTypeImage:
					md5 = (msg as NIMImageMessage).ImageAttachment.MD5;
					medialPath = _appImageBaseDir + md5;
					break;
				case NIMMessageType.MessageTypeAudio:
					md5 = (msg as NIMAudioMessage).AudioAttachment.MD5;
					medialPath = _appAudioBaseDir + md5;
					break;
				default:
					break;
			}

			// The cast happens before the multiply, so e.g. ActualWidth 600.7 gives 600 * 2 / 3 =
			// 400.
			int widthLimit = (int)_pWindow.LVHistoryDoc.ActualWidth * 2 / 3;
			// With a cached file, the first placeholder whose MD5 matches is filled. If none
			// matches, the code goes on to download.
			if (File.Exists(medialPath))
			{
                foreach (var pair in dicPhotoBuf)
                {
                    if (md5 == pair.Key.filePath)
                    {
                        SetDownloadMsg(medialPath, pair, msg, widthLimit, _selfId);
				        // Returning right after Remove leaves the foreach before its enumerator is
				        // advanced over the changed dictionary.
				        dicPhotoBuf.Remove(pair.Key);
				        return;
                    }
                }
				
			}

			// The download runs even when a local file exists but no placeholder matched; the
			// progress callback does nothing.
			NosAPI.DownloadMedia(msg, (resCode, filePath, callId, resId) =>
			{
			    // On failure the placeholder is left as it is in dicPhotoBuf.
			    if (resCode != (int)ResponseCode.kNIMResSuccess)
			    {
			        return;
			    }
				Action action = new Action(() =>
				{
				    foreach (var pair in dicPhotoBuf)
				    {
				        // The downloaded path is matched by containing the placeholder's MD5, so
				        // the file name must include that MD5.
				        if (filePath.IndexOf(pair.Key.filePath) != -1)
				        {
                            SetDownloadMsg(filePath, pair, msg, widthLimit, _selfId);
				            dicPhotoBuf.Remove(pair.Key);
				            return;
				        }
				    }
				});
				// Placeholder updates create WPF elements, so they run through the application
				// dispatcher.
				System.Windows.Application.Current.Dispatcher.Invoke(action);
			}, 
            (pgData) =>
			{
			}, null);
		}

	   private void temImg_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Only a double click or more opens the preview; single clicks pass through.
			if (e.ClickCount < 2)
			{
				return;
			}
			if (sender == null)
			{
				return;
			}
			MyImage iSender = (MyImage)sender;
			fc_window_preview preview = new fc_window_preview(iSender);
			// ShowDialog blocks until the preview window closes.
			preview.ShowDialog();
		}

       private void OnStartPlayAudio(SoundEF playingObj)
       {
            // Starting a different clip stops the previous one; starting the same clip again
            // leaves it alone.
            if (_lastPlayedAudio != null && _lastPlayedAudio != playingObj)
            {
                _lastPlayedAudio.StopPlay();
            }
            _lastPlayedAudio = playingObj;
       }

		/// <summary>
		/// 设置下载的消息
		/// </summary>
		/// <param name="fullPath"></param>
		/// <param name="msgItem"></param>
		/// <param name="msg"></param>
		/// <param name="widthLimit"></param>
		/// <param name="selfId"></param>
		public void SetDownloadMsg(string fullPath, KeyValuePair<MessageItem, Message2DSP> msgItem, NIMIMMessage msg, int widthLimit, string selfId)
		{
            // Any failure while building the image or sound element replaces the placeholder with
            // an error icon.
            try
            {
                switch (msg.MessageType)
                {
                    case NIMMessageType.MessageTypeImage:
                        {
                            string displayName = (msg as NIMImageMessage).ImageAttachment.DisplayName;
                            BitmapImage bi = new BitmapImage(new Uri(fullPath, UriKind.RelativeOrAbsolute));
                            MyImage temImg = new MyImage()
                            {
                                Source = bi,
                                MaxWidth = widthLimit,
                                Tag = fullPath,
                                Stretch = Stretch.Uniform,
                                orgName = displayName,
                                localPath = fullPath
                            };
                            temImg.PreviewMouseDown += new MouseButtonEventHandler(temImg_PreviewMouseDown);
                            int finalWidth = 0;
                            // Caps the display width at widthLimit; e.g. a 800-wide image with
                            // limit 400 gives 400 and a length of 405.
                            if (bi.Width > widthLimit)
                            {
                                finalWidth = widthLimit;
                            }
                            else
                            {
                                finalWidth = (int)bi.Width;
                            }
                            // The 5 extra units pad the item beyond the image width.
                            msgItem.Value.SetLength(finalWidth + 5);
                            msgItem.Value.AddContent(temImg);
                        }
                        break;
                    case NIMMessageType.MessageTypeAudio:
                        {
							//Create sound field
							SoundEF sef = new SoundEF(msg.ClientMsgID, true);
                            // Lets this searcher stop the previously played clip when this one
                            // starts.
                            sef.onStartPlay += OnStartPlayAudio;
                            sef.fullPath = fullPath;
							// Own messages align right, messages from others align left.
							if (msg.SenderID == selfId)
							{
								sef.hAlignment = HorizontalAlignment.Right;
								sef.HorizontalAlignment = HorizontalAlignment.Right;
							}
							else
							{
								sef.hAlignment = HorizontalAlignment.Left;
								sef.HorizontalAlignment = HorizontalAlignment.Left;
							}
							// Length scales with duration against two thirds of the message
							// document's width, in integer steps; e.g. width 900 gives 600, and
							// 30000 ms gives 600 * 30000 / 60000 = 300.
							int nTempLength = (int)_pWindow.LVMessageDoc.ActualWidth * 2 / 3 * (msg as NIMAudioMessage).AudioAttachment.Duration / 60000;
							// Clamped to widthLimit above and 70 below; if widthLimit is under 70
							// the upper cap wins.
							if (nTempLength > widthLimit)
							{
								nTempLength = widthLimit;
							}
							else if (nTempLength < 70)
							{
								nTempLength = 70;
							}
							sef.LastingTime = (msg as NIMAudioMessage).AudioAttachment.Duration;
							sef.BorderLength = nTempLength;
                            // 20 extra units are added around the sound element.
                            msgItem.Value.SetLength(nTempLength + 20);
                            msgItem.Value.AddContent(sef);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Logs the error with the session id and file path before showing the failure
                // icon.
                fc_talking_manager_logger.WriteLog("history searcher: SetDownloadMsg exception ex:{0} talkID:{1} fullPath:{2}", ex.Message,msg.TalkID, fullPath);
                SetHistoryMsgFailed(msgItem);
            }
		}

		/// <summary>
		/// Replaces whatever the placeholder held with the load-error image at a fixed length.
		/// </summary>
		private void SetHistoryMsgFailed(KeyValuePair<MessageItem, Message2DSP> msgItem)
		{
			//set failed image icon
			BitmapImage bi = new BitmapImage(new Uri(GlobalMethod._dicRes["LoadErrorImage"], UriKind.RelativeOrAbsolute));
			MyImage temImg = new MyImage() { Source = bi };
			//清除历史信息，释放文件占用
			msgItem.Value.ClearContent();
			msgItem.Value.RemoveCache();
			// Fixed length sized for the error icon, independent of the failed content.
			msgItem.Value.SetLength(120);
			msgItem.Value.AddContent(temImg);
		}

	   /// <summary>
       /// 创建文字类型消息
		/// </summary>
		/// <returns></returns>
		private Message2DSP CreateSingleTextMessage(NIMIMMessage msg)
		{
		    // Filled by EmoParser with text and emoticon parts for GlobalMethod.SetMsg.
		    List<MessageItem> lstMsgItem = new List<MessageItem>();
            // Only text messages get a display item; any other type returns null.
            if (msg.MessageType == NIMMessageType.MessageTypeText)
            {
                EmoParser.ParseFromReceivedMsg((msg as NIMTextMessage).TextContent, ref lstMsgItem);
            }
            else
            {
                return null;
            }

		    Message2DSP theMsg = null;
			// The sender id decides between a sent item with the sender icon and a received item
			// with the receiver icon.
			if (msg.SenderID == _selfId)
			{
				theMsg = new Message2DSP_Sent();
				theMsg.SetHeadIcon(GlobalMethod._dicRes["Sender"]);
			}
			else
			{
				theMsg = new Message2DSP_Rev();
				theMsg.SetHeadIcon(GlobalMethod._dicRes["Receiver"]);
				//添加缓存
                GetOrQueryUserName(msg.SenderID);
                theMsg.SetUserName(GlobalMethod._allUsersDictionary[msg.SenderID].userName);
                theMsg.SetNimMsg(msg);
			}

			GlobalMethod.SetMsg(lstMsgItem, ref theMsg, ref dicPhotoBuf, false);
			//Set msg item length
			int nTextMessageWidth = GlobalMethod.CheckWidth(lstMsgItem, _pWindow.LVHistoryDoc.FontSize, _pWindow.LVHistoryDoc.FontFamily.ToString());

			// Width is capped at two thirds of the document; e.g. width 600 gives cap 400, text
			// 500 gives 400, and text 200 gives 215.
			if (nTextMessageWidth > _pWindow.LVHistoryDoc.ActualWidth * 2.0 / 3.0)
			{
				theMsg.SetLength((int)_pWindow.LVHistoryDoc.ActualWidth * 2 / 3);
			}
			else
			{
				theMsg.SetLength(nTextMessageWidth + 15);
			}
			//set time
			GlobalMethod.SetTime(_pWindow.gWindow, _pWindow.LVHistoryDoc, GlobalMethod.StampToDateTime(msg.TimeStamp.ToString()), false);

			return theMsg;
		}

		/// <summary>
		/// 展示搜索历史消息
		/// </summary>
		public void DisplayMsgFromHistoryLog(NIMIMMessage[] msgCollection, bool bAppendToEnd = true)
		{
			// A null or empty batch resets _lastSearchedMsg and adds nothing.
			if (msgCollection == null)
			{
				_lastSearchedMsg = null;
				return;
			}
			if (msgCollection.Length == 0)
			{
				_lastSearchedMsg = null;
				return;
			}

			List<MessageItem> lstMsgItem = new List<MessageItem>();
			// Item count before the batch, used afterward to find how many items were added.
			int nSizeBeforeAdd = _pWindow.LVHistoryDoc.Items.Count;

			//填充聊天记录
			foreach(NIMIMMessage msg in msgCollection)
			{
				// The part list is reused for each message, so it is emptied first.
				lstMsgItem.Clear();
			    // Updated even for messages that are skipped below, so it ends as the last message
			    // in the batch.
			    _lastSearchedMsg = msg;
				if (msg.MessageType == NIMMessageType.MessageTypeText)
				{
					EmoParser.ParseFromReceivedMsg((msg as NIMTextMessage).TextContent, ref lstMsgItem);
				}
				else if (msg.MessageType == NIMMessageType.MessageTypeImage)
				{
					// For media, filePath holds the MD5; DownLoadMedia later matches placeholders
					// by that value.
					string imagePath = (msg as NIMImageMessage).ImageAttachment.MD5;
					lstMsgItem.Add(new MessageItem() { msgType = EnumType.MessageType.Image, filePath = imagePath });
				}
				else if (msg.MessageType == NIMMessageType.MessageTypeAudio)
				{
					NIMAudioMessage audioMsg = msg as NIMAudioMessage;
					string auidoPath = audioMsg.AudioAttachment.MD5;
					lstMsgItem.Add(new MessageItemAudio() { msgType = EnumType.MessageType.Audio, filePath = auidoPath, duration =audioMsg.AudioAttachment.Duration.ToString(), });
				}
				else if (msg.MessageType == NIMMessageType.MessageTypeVideo)
				{
					// Video is parsed but not shown: the loop moves on without creating a display
					// item.
					NIMVedioMessage msgVideo = msg as NIMVedioMessage;
					lstMsgItem.Add(new MessageItem() { msgType = EnumType.MessageType.Vedio, msgContent = msgVideo.VedioAttachment.MD5 });
					//界面不展示msg2DSP
					continue;
				}
				else
				{
					continue;
				}

				//其他人的消息被sdk通知后界面处理
			    Message2DSP theMsg = null;
				if (msg.SenderID == _selfId)
				{
					theMsg = new Message2DSP_Sent();
					theMsg.SetHeadIcon(GlobalMethod._dicRes["Sender"]);
				}
				else
				{
					theMsg = new Message2DSP_Rev();
					theMsg.SetHeadIcon(GlobalMethod._dicRes["Receiver"]);
						//添加缓存
                    GetOrQueryUserName(msg.SenderID);
                    theMsg.SetUserName(GlobalMethod._allUsersDictionary[msg.SenderID].userName);
					theMsg.SetNimMsg(msg);
				}

				GlobalMethod.SetMsg(lstMsgItem, ref theMsg, ref dicPhotoBuf,false);

				//Set msg item length
				if (msg.MessageType == NIMMessageType.MessageTypeText)
				{
					int nTextMessageWidth = GlobalMethod.CheckWidth(lstMsgItem, _pWindow.LVHistoryDoc.FontSize, _pWindow.LVHistoryDoc.FontFamily.ToString());
					if (nTextMessageWidth > _pWindow.LVHistoryDoc.ActualWidth * 2.0 / 3.0)
					{
						theMsg.SetLength((int)_pWindow.LVHistoryDoc.ActualWidth * 2 / 3);
					}
					else
					{
						theMsg.SetLength(nTextMessageWidth + 15);
					}
				}
				// When prepending, each message is inserted at index 0, so a batch A then B ends
				// up as B above A.
				if (_pWindow.LVHistoryDoc.Items.Count > 0 && !bAppendToEnd)
				{
					_pWindow.LVHistoryDoc.Items.Insert(0, theMsg.getMessageItem());
				}
				else
				{
					_pWindow.LVHistoryDoc.Items.Add(theMsg.getMessageItem());
				}
                //insert time
				GlobalMethod.SetTime(_pWindow.gWindow, _pWindow.LVHistoryDoc, GlobalMethod.StampToDateTime(msg.TimeStamp.ToString()),false);

				//DownLoad
				if (msg.MessageType == NIMMessageType.MessageTypeImage ||
					msg.MessageType == NIMMessageType.MessageTypeAudio)
				{
					// Runs after the item is added, so the placeholder registered by SetMsg is
					// already in dicPhotoBuf.
					DownLoadMedia(msg);
				}
			}
			// How many items the document grew by during this batch.
			int nAdded = _pWindow.LVHistoryDoc.Items.Count - nSizeBeforeAdd;
				if (nAdded>0)
			{
				// Scrolls to index nAdded - 1 from the top; e.g. 3 added items gives Items[2].
				GlobalMethod.ScrollToItem(_pWindow.LVHistoryDoc, _pWindow.LVHistoryDoc.Items[nAdded-1]);
			}
		}

        /// <summary>
        /// Wraps the single id in a list and raises OnQueryNicName only when a handler is attached.
        /// </summary>
        void OnQueryNicNameInner(string Id)
        {
            if (OnQueryNicName != null)
            {
                List<string> Ids = new List<string>();
                Ids.Add(Id);
                OnQueryNicName(Ids);
            }
		}

		/// <summary>
		/// Returns the cached name for Id. GetOrAdd stores a blank entry for an unknown id, e.g.
		/// "x" is added with a blank name, a query for ["x"] is raised, and a blank name is
		/// returned.
		/// </summary>
		private string GetOrQueryUserName(string Id)
		{
		    UserInfo info = new UserInfo(){userName = ""};
            string name = GlobalMethod._allUsersDictionary.GetOrAdd(Id, info).userName;
            // A blank name raises the query on every call until something replaces the cache
            // entry.
            if (name == "")
            {
                OnQueryNicNameInner(Id);
            }
		    return name;
		}
        #endregion
	}
}
