namespace fc_talking_managerlib
{
	using System.Linq;
	using NIM;
	using NIM.Team;
	using fc_talking_manager_org_datalib;

	/// <summary>
	/// Text of a team notification row, with the names taken from the name cache.
	/// </summary>
	public class fc_team_notify_builder
	{
		private string _selfId = "";

		public delegate void OnQueryNicNameDelegate(string Id);
		public event OnQueryNicNameDelegate OnQueryNicName;

		public void SetSelfID(string id)
		{
			_selfId = id;
		}

		/// <summary>
		/// Returns null for notifications that are not shown.
		/// </summary>
		public string getTeamNotificationText(NIMTeamNotificationMessage msg, string talkId)
		{
			string operatorName = GetName(msg.SenderID);
			string names = string.Join("、", msg.NotifyMsgData.Data.IdCollection.Select(GetName));
			switch (msg.NotifyMsgData.NotificationId)
			{
				case NIMNotificationType.kNIMNotificationIdTeamInvite:
					return operatorName + "邀请" + names + "加入了群";
				case NIMNotificationType.kNIMNotificationIdTeamKick:
					return names + "被" + operatorName + "移出了群";
				case NIMNotificationType.kNIMNotificationIdTeamLeave:
					return operatorName + "退出了群";
				case NIMNotificationType.kNIMNotificationIdTeamUpdate:
					return operatorName + "更新了群“" + GetName(talkId) + "”的资料";
			}
			return null;
		}

		/// <summary>
		/// "你" for this account; an id whose name is not known yet is shown as it is and its name
		/// is asked for.
		/// </summary>
		private string GetName(string id)
		{
			if (id == _selfId)
			{
				return "你";
			}
			string name = GlobalMethod._allUsersDictionary.GetOrAdd(id, new UserInfo() { userName = "" }).userName;
			if (name != "")
			{
				return name;
			}
			if (OnQueryNicName != null)
			{
				OnQueryNicName(id);
			}
			return id;
		}
	}
}
