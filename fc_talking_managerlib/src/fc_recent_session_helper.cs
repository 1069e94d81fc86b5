namespace fc_talking_managerlib
{
	using System.Collections.Generic;
	using NIM.Session;
	using fc_talking_manager_org_datalib;

	/// <summary>
	/// The recent sessions and their unread counts that the host lists, loaded at login and
	/// reported again whenever a session changes.
	/// </summary>
	public class fc_recent_session_helper
	{
		private string _selfId = "";
		private string _selectedId = "";

		public delegate void OnQueryNicNameDelegate(List<string> Ids);
		public delegate void OnQueryAllRecentSessionsDelegate(List<BdRecentSession> listData);
		public event fc_talking_manager.OnSessionChangeDelegate SessionChange;
		public event OnQueryNicNameDelegate OnQueryNicName;
		public event OnQueryAllRecentSessionsDelegate OnQueryAllRecentSessions;

		public fc_recent_session_helper(fc_talking_manager pWindow)
		{
		}

		public void SetSelfID(string id)
		{
			_selfId = id;
		}

		public void SetSelectedId(string id)
		{
			_selectedId = id;
		}

		public void InitSDK()
		{
			SessionAPI.RecentSessionChangedHandler += OnRecentSessionChanged;
		}

		public void ReleaseSDK()
		{
			SessionAPI.RecentSessionChangedHandler -= OnRecentSessionChanged;
		}

		public void LoadSessions()
		{
			SessionAPI.QueryAllRecentSession((totalUnreadCounts, sessions) =>
			{
				List<BdRecentSession> listData = new List<BdRecentSession>();
				foreach (SessionInfo info in sessions)
				{
					listData.Add(ToRecentSession(info));
				}
				QueryNames(listData);
				if (OnQueryAllRecentSessions != null)
				{
					OnQueryAllRecentSessions(listData);
				}
			});
		}

		public void SetSeesionUnReadToZeroInner(string id, NIMSessionType sType)
		{
			SessionAPI.SetUnreadCountZero(sType, id, (rescode, result, totalUnreadCounts) =>
			{
				OnSessionChange(rescode, ToRecentSession(result));
			});
		}

		private void OnRecentSessionChanged(object sender, SessionChangedEventArgs e)
		{
			BdRecentSession changeData = ToRecentSession(e.Info);
			// The open session is being read, so it is reported without unread messages.
			if (changeData.Id == _selectedId)
			{
				changeData.msgNumber = 0;
			}
			QueryNames(new List<BdRecentSession>() { changeData });
			OnSessionChange((int)e.ResponseCode, changeData);
		}

		private void OnSessionChange(int resCode, BdRecentSession changeData)
		{
			if (SessionChange != null)
			{
				SessionChange(resCode, changeData);
			}
		}

		private BdRecentSession ToRecentSession(SessionInfo info)
		{
			return new BdRecentSession() { Id = info.Id, senderId = info.SenderID, msgNumber = info.UnreadCount };
		}

		/// <summary>
		/// Asks for the names of the sessions and of their last senders other than this account,
		/// so the host can show them once they are known.
		/// </summary>
		private void QueryNames(List<BdRecentSession> listData)
		{
			List<string> ids = new List<string>();
			foreach (BdRecentSession data in listData)
			{
				if (!ids.Contains(data.Id))
				{
					ids.Add(data.Id);
				}
				if (data.senderId != null && data.senderId != _selfId && !ids.Contains(data.senderId))
				{
					ids.Add(data.senderId);
				}
			}
			if (OnQueryNicName != null)
			{
				OnQueryNicName(ids);
			}
		}
	}
}
