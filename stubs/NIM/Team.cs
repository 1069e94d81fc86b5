// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using System.Collections.Generic;
using System.Linq;
using NIM.User;

namespace NIM.Team
{
    public enum NIMNotificationType
    {
        kNIMNotificationIdTeamInvite,
        kNIMNotificationIdTeamKick,
        kNIMNotificationIdTeamLeave,
        kNIMNotificationIdTeamUpdate
    }

    public class NIMTeamInfo
    {
        public string TeamId { get; set; }
        public string Name { get; set; }
    }

    public class NIMTeamMemberInfo
    {
        public string AccountId { get; set; }
    }

    public class NIMTeamEvent
    {
        public ResponseCode ResponseCode { get; set; }
        public string TeamId { get; set; }
        public NIMTeamInfo TeamInfo { get; set; }
        public List<string> IdCollection { get; set; }
        public List<UserNameCard> OperatorNameCards { get; set; }
    }

    public class NIMTeamEventData
    {
        public NIMNotificationType NotificationId { get; set; }
        public NIMTeamEvent TeamEvent { get; set; }
    }

    public class NIMTeamEventArgs : EventArgs
    {
        public NIMTeamEventData Data { get; set; }
    }

    /// <summary>
    /// Teams registered in this process: a team is registered by the first message sent to it,
    /// and its senders become its members.
    /// </summary>
    public static class TeamAPI
    {
        public static event EventHandler<NIMTeamEventArgs> TeamEventNotificationHandler;

        public static void QueryMyTeamsInfo(Action<NIMTeamInfo[]> handler)
        {
            NIMTeamInfo[] teams;
            lock (NimStore.Lock)
            {
                teams = NimStore.Teams.Values.Where(t => NimStore.Members[t.TeamId].Contains(NimStore.Account)).ToArray();
            }
            handler(teams);
        }

        public static void QueryTeamMembersInfo(string teamId, Action<NIMTeamMemberInfo[]> handler)
        {
            NIMTeamMemberInfo[] members;
            lock (NimStore.Lock)
            {
                List<string> ids;
                members = NimStore.Members.TryGetValue(teamId, out ids) ? ids.Select(id => new NIMTeamMemberInfo { AccountId = id }).ToArray() : new NIMTeamMemberInfo[0];
            }
            handler(members);
        }

        public static void QueryTeamInfoOnline(string teamId, Action<NIMTeamEventData> handler)
        {
            NIMTeamInfo info;
            lock (NimStore.Lock)
            {
                NimStore.Teams.TryGetValue(teamId, out info);
            }
            handler(new NIMTeamEventData
            {
                TeamEvent = new NIMTeamEvent
                {
                    ResponseCode = info != null ? ResponseCode.kNIMResSuccess : ResponseCode.kNIMResNotExist,
                    TeamId = teamId,
                    TeamInfo = info
                }
            });
        }
    }
}
