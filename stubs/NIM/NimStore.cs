// Stand-in for the NIM IM SDK (not served by any package registry): the in-process store behind the APIs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NIM.Messagelog;
using NIM.Session;
using NIM.Team;
using NIM.User;
using NimUtility;

namespace NIM
{
    internal static class NimStore
    {
        internal static readonly object Lock = new object();
        internal static string AppDataDir = "";
        internal static string Account;
        internal static readonly List<NIMIMMessage> Messages = new List<NIMIMMessage>();
        internal static readonly Dictionary<string, List<SessionInfo>> Sessions = new Dictionary<string, List<SessionInfo>>();
        internal static readonly Dictionary<string, UserNameCard> Cards = new Dictionary<string, UserNameCard>();
        internal static readonly Dictionary<string, NIMTeamInfo> Teams = new Dictionary<string, NIMTeamInfo>();
        internal static readonly Dictionary<string, List<string>> Members = new Dictionary<string, List<string>>();

        /// <summary>
        /// Signs the account in; an account seen for the first time is registered with a name
        /// card carrying its id as nickname.
        /// </summary>
        internal static void SignIn(string account)
        {
            UserNameCard card = null;
            lock (Lock)
            {
                Account = account;
                if (!Cards.ContainsKey(account))
                {
                    card = new UserNameCard { AccountId = account, NickName = account };
                    Cards[account] = card;
                }
            }
            if (card != null)
            {
                UserAPI.RaiseChanged(card);
            }
        }

        internal static string MediaDir()
        {
            string dir = Path.Combine(AppDataDir, "nos");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Stamps and stores a message from the signed-in account, uploads its file, registers the
        /// team of a team message and updates the recent sessions of sender and receiver.
        /// </summary>
        internal static ResponseCode Send(NIMIMMessage msg)
        {
            ResponseCode code = ResponseCode.kNIMResSuccess;
            SessionInfo changed;
            int unread;
            lock (Lock)
            {
                msg.SenderID = Account;
                msg.TalkID = msg.ReceiverID;
                msg.TimeStamp = DateTimeConvert.ToTimetag(DateTime.Now);
                if (string.IsNullOrEmpty(msg.ClientMsgID))
                {
                    msg.ClientMsgID = ToolsAPI.GetUuid();
                }
                if (Account == null)
                {
                    return ResponseCode.kNIMResParameterError;
                }
                msg.SenderNickname = Cards.ContainsKey(Account) ? Cards[Account].NickName : "";
                if (string.IsNullOrEmpty(msg.ReceiverID))
                {
                    code = ResponseCode.kNIMResParameterError;
                }
                else if (msg.MediaFile != null)
                {
                    code = Upload(msg);
                }
                msg.MsgLogStatus = code == ResponseCode.kNIMResSuccess ? NIMMsgLogStatus.NIMMsgLogStatusRead : NIMMsgLogStatus.NIMMsgLogStatusSendFailed;
                // A resend replaces the stored copy with the same client id.
                Messages.RemoveAll(m => m.ClientMsgID == msg.ClientMsgID);
                Messages.Add(msg);
                if (msg.SessionType == NIMSessionType.kNIMSessionTypeTeam && !string.IsNullOrEmpty(msg.ReceiverID))
                {
                    if (!Teams.ContainsKey(msg.ReceiverID))
                    {
                        Teams[msg.ReceiverID] = new NIMTeamInfo { TeamId = msg.ReceiverID, Name = msg.ReceiverID };
                        Members[msg.ReceiverID] = new List<string>();
                    }
                    if (!Members[msg.ReceiverID].Contains(Account))
                    {
                        Members[msg.ReceiverID].Add(Account);
                    }
                }
                changed = Touch(Account, msg.ReceiverID, msg, false);
                if (msg.SessionType == NIMSessionType.kNIMSessionTypeP2P && msg.ReceiverID != Account)
                {
                    Touch(msg.ReceiverID, Account, msg, true);
                }
                unread = TotalUnread(Account);
            }
            SessionAPI.RaiseChanged(code, changed, unread);
            return code;
        }

        private static ResponseCode Upload(NIMIMMessage msg)
        {
            if (!File.Exists(msg.MediaFile) || msg.Media == null)
            {
                return ResponseCode.kNIMResNotExist;
            }
            string md5;
            using (FileStream fs = File.OpenRead(msg.MediaFile))
            {
                md5 = Convert.ToHexStringLower(System.Security.Cryptography.MD5.HashData(fs));
            }
            msg.Media.MD5 = md5;
            File.Copy(msg.MediaFile, Path.Combine(MediaDir(), md5), true);
            return ResponseCode.kNIMResSuccess;
        }

        private static SessionInfo Touch(string owner, string id, NIMIMMessage msg, bool bUnread)
        {
            List<SessionInfo> list;
            if (!Sessions.TryGetValue(owner, out list))
            {
                list = new List<SessionInfo>();
                Sessions[owner] = list;
            }
            SessionInfo info = list.FirstOrDefault(s => s.Id == id && s.SessionType == msg.SessionType);
            if (info == null)
            {
                info = new SessionInfo { Id = id, SessionType = msg.SessionType };
                list.Add(info);
            }
            info.MsgId = msg.ClientMsgID;
            info.SenderID = msg.SenderID;
            info.MsgTimetag = msg.TimeStamp;
            if (bUnread)
            {
                info.UnreadCount++;
            }
            return info;
        }

        internal static List<SessionInfo> MySessions()
        {
            List<SessionInfo> list;
            if (Account == null || !Sessions.TryGetValue(Account, out list))
            {
                return new List<SessionInfo>();
            }
            return list;
        }

        internal static int TotalUnread(string owner)
        {
            List<SessionInfo> list;
            return Sessions.TryGetValue(owner, out list) ? list.Sum(s => s.UnreadCount) : 0;
        }

        /// <summary>
        /// True when the message belongs to the session the signed-in account has with id.
        /// </summary>
        internal static bool InSession(NIMIMMessage m, string id, NIMSessionType type)
        {
            if (m.SessionType != type)
            {
                return false;
            }
            if (type == NIMSessionType.kNIMSessionTypeTeam)
            {
                return m.ReceiverID == id;
            }
            return (m.SenderID == Account && m.ReceiverID == id) || (m.SenderID == id && m.ReceiverID == Account);
        }
    }
}
