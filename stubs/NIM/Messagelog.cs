// Stand-in for the NIM IM SDK (not served by any package registry): only the members this project uses.
using System;
using System.Collections.Generic;
using System.Linq;
using NIM.Session;

namespace NIM.Messagelog
{
    public enum NIMMsgLogStatus
    {
        NIMMsgLogStatusRead,
        NIMMsgLogStatusUnRead,
        NIMMsgLogStatusSendFailed,
        NIMMsgLogStatusInvalid
    }

    public enum NIMMsgLogQueryRange
    {
        MsgLogQueryP2P,
        MsgLogQueryTeam,
        MsgLogQueryAll
    }

    public class MsglogQueryResult
    {
        public int Count { get; set; }
        public NIMIMMessage[] MsglogCollection { get; set; }
    }

    public delegate void QueryMsglogResultDelegate(ResponseCode code, string accountId, NIMSessionType sType, MsglogQueryResult result);

    /// <summary>
    /// Queries over the stored messages of the signed-in account. Without reverse the newest
    /// message comes first; a zero time bound means no bound; a zero limit means no limit.
    /// </summary>
    public static class MessagelogAPI
    {
        public static void SetMsglogStatus(string msgId, NIMMsgLogStatus status, Action<ResponseCode, string> handler)
        {
            ResponseCode code = ResponseCode.kNIMResNotExist;
            lock (NimStore.Lock)
            {
                NIMIMMessage msg = NimStore.Messages.FirstOrDefault(m => m.ClientMsgID == msgId);
                if (msg != null)
                {
                    msg.MsgLogStatus = status;
                    code = ResponseCode.kNIMResSuccess;
                }
            }
            if (handler != null)
            {
                handler(code, msgId);
            }
        }

        public static void QueryMsglogLocally(string accountId, NIMSessionType sType, int limit, long endTimeStamp, QueryMsglogResultDelegate handler)
        {
            Query(accountId, sType, m => NimStore.InSession(m, accountId, sType), limit, 0, endTimeStamp, false, handler);
        }

        public static void QueryMsglogOnline(string id, NIMSessionType sType, int limit, long startTimeStamp, long endTimeStamp, long endMsgId, bool reverse, bool saveLocal, QueryMsglogResultDelegate handler)
        {
            Query(id, sType, m => NimStore.InSession(m, id, sType), limit, startTimeStamp, endTimeStamp, reverse, handler);
        }

        public static void QueryMsglogByCustomCondition(NIMMsgLogQueryRange range, string[] ids, int limit, long fromTime, long endTime, string endClientMsgId, bool reverse, NIMMessageType msgType, string keyword, QueryMsglogResultDelegate handler)
        {
            NIMSessionType sType = range == NIMMsgLogQueryRange.MsgLogQueryTeam ? NIMSessionType.kNIMSessionTypeTeam : NIMSessionType.kNIMSessionTypeP2P;
            Func<NIMIMMessage, bool> match = m =>
                (range == NIMMsgLogQueryRange.MsgLogQueryAll ? ids.Any(id => NimStore.InSession(m, id, m.SessionType)) : ids.Any(id => NimStore.InSession(m, id, sType)))
                && m.MessageType == msgType
                && (string.IsNullOrEmpty(keyword) || (m is NIMTextMessage && ((NIMTextMessage)m).TextContent.Contains(keyword)));
            Query("", sType, match, limit, fromTime, endTime, reverse, handler);
        }

        private static void Query(string accountId, NIMSessionType sType, Func<NIMIMMessage, bool> match, int limit, long fromTime, long endTime, bool reverse, QueryMsglogResultDelegate handler)
        {
            NIMIMMessage[] found;
            lock (NimStore.Lock)
            {
                IEnumerable<NIMIMMessage> q = NimStore.Messages.Where(m => match(m) && (fromTime == 0 || m.TimeStamp > fromTime) && (endTime == 0 || m.TimeStamp < endTime));
                q = reverse ? q.OrderBy(m => m.TimeStamp) : q.OrderByDescending(m => m.TimeStamp);
                found = (limit > 0 ? q.Take(limit) : q).ToArray();
            }
            handler(ResponseCode.kNIMResSuccess, accountId, sType, new MsglogQueryResult { Count = found.Length, MsglogCollection = found });
        }
    }
}
