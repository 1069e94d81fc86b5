// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NIM.Session
{
    /// <summary>
    /// Each type has two equal spellings, as the callers use both.
    /// </summary>
    public enum NIMSessionType
    {
        kNIMSessionTypeP2P = 0,
        P2P = 0,
        kNIMSessionTypeTeam = 1,
        Team = 1
    }

    public class SessionInfo
    {
        public string Id { get; set; }
        public NIMSessionType SessionType { get; set; }
        public string MsgId { get; set; }
        public string SenderID { get; set; }
        public long MsgTimetag { get; set; }
        public int UnreadCount { get; set; }
    }

    public class SessionChangedEventArgs : EventArgs
    {
        public ResponseCode ResponseCode { get; set; }
        public SessionInfo Info { get; set; }
        public int TotalUnreadCount { get; set; }
    }

    public delegate void SessionChangeHandler(int rescode, SessionInfo result, int totalUnreadCounts);
    public delegate void QueryRecentHandler(int totalUnreadCounts, List<SessionInfo> sessions);

    /// <summary>
    /// The signed-in account's recent sessions, kept up to date by every stored message.
    /// </summary>
    public static class SessionAPI
    {
        public static event EventHandler<SessionChangedEventArgs> RecentSessionChangedHandler;

        internal static void RaiseChanged(ResponseCode code, SessionInfo info, int totalUnread)
        {
            if (RecentSessionChangedHandler != null)
            {
                RecentSessionChangedHandler(null, new SessionChangedEventArgs { ResponseCode = code, Info = info, TotalUnreadCount = totalUnread });
            }
        }

        /// <summary>Newest session first.</summary>
        public static void QueryAllRecentSession(QueryRecentHandler handler)
        {
            List<SessionInfo> list;
            int unread;
            lock (NimStore.Lock)
            {
                list = NimStore.MySessions().OrderByDescending(s => s.MsgTimetag).ToList();
                unread = list.Sum(s => s.UnreadCount);
            }
            handler(unread, list);
        }

        public static void SetUnreadCountZero(NIMSessionType type, string id, SessionChangeHandler handler)
        {
            Apply(type, id, handler, (list, info) => info.UnreadCount = 0);
        }

        public static void DeleteRecentSession(NIMSessionType type, string id, SessionChangeHandler handler)
        {
            Apply(type, id, handler, (list, info) => list.Remove(info));
        }

        public static void DeleteAllRecentSession(Action<int> handler)
        {
            lock (NimStore.Lock)
            {
                NimStore.MySessions().Clear();
            }
            if (handler != null)
            {
                handler((int)ResponseCode.kNIMResSuccess);
            }
        }

        /// <summary>
        /// Runs the change on the session; a session that is not there is reported with
        /// kNIMResNotExist and a blank info of the requested id and type.
        /// </summary>
        private static void Apply(NIMSessionType type, string id, SessionChangeHandler handler, Action<List<SessionInfo>, SessionInfo> change)
        {
            ResponseCode code = ResponseCode.kNIMResNotExist;
            SessionInfo info;
            int unread;
            lock (NimStore.Lock)
            {
                List<SessionInfo> list = NimStore.MySessions();
                info = list.FirstOrDefault(s => s.Id == id && s.SessionType == type);
                if (info != null)
                {
                    change(list, info);
                    code = ResponseCode.kNIMResSuccess;
                }
                else
                {
                    info = new SessionInfo { Id = id, SessionType = type };
                }
                unread = list.Sum(s => s.UnreadCount);
            }
            if (handler != null)
            {
                handler((int)code, info, unread);
            }
        }
    }
}
