using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NIM.Session;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;
using fc_talking_manager_org_datalib;

namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 最近消息列表：服务器给的系统消息、通知在前，云信的最近会话在后。
    /// </summary>
    public class NeLastMsgListViewModel : ViewModelBase
    {
        public ObservableCollection<NeLastMsgItemViewModel> Items { get; } = new ObservableCollection<NeLastMsgItemViewModel>();

        /// <summary>
        /// 清掉系统消息和通知，会话留着（它们只在登录时由云信给一次）；all 为 true 时全部清掉（退出聊天）。
        /// </summary>
        public void Reset(bool all = false)
        {
            // ToList copies the matches first; removing while enumerating the collection would
            // throw.
            foreach (var item in Items.Where(t => all || IsNotice(t)).ToList())
            {
                Items.Remove(item);
            }
        }

        /// <summary>
        /// 系统消息、通知排在会话前面，保持服务器给的顺序。
        /// </summary>
        public void AddMsgNotice(IList<NeNewsViewModel> list)
        {
            if (list == null)
            {
                return;
            }
            // Notices sit at the front, so their count is where sessions begin. With 2 notices and
            // 3 sessions, 2 new notices go to positions 2 and 3.
            var index = Items.Count(IsNotice);
            foreach (var news in list)
            {
                Items.Insert(index++, new NeLastMsgItemViewModel
                {
                    Type = (NeMsgType)news.TypeCode,
                    TypeName = news.TypeName,
                    NoSeeCount = news.NoSeeCount
                });
            }
        }

        /// <summary>
        /// 已有的会话只更新发送者和未读数，新的会话加在末尾。
        /// 会话类型按与聊天控件相同的规则判断：不足 32 位的帐号是群。
        /// </summary>
        public void Add(BdRecentSession session)
        {
            // Notices are excluded, so a session id never matches one.
            var item = Items.FirstOrDefault(t => !IsNotice(t) && t.NeAccId == session.Id);
            if (item == null)
            {
                // A null session id throws here.
                var isTeam = session.Id.Length < 32;
                item = new NeLastMsgItemViewModel
                {
                    NeAccId = session.Id,
                    Type = isTeam ? NeMsgType.Class : NeMsgType.Person,
                    SessionType = isTeam ? NIMSessionType.kNIMSessionTypeTeam : NIMSessionType.kNIMSessionTypeP2P
                };
                // New sessions go last, and TypeName stays empty until UpdateNickName.
                Items.Add(item);
            }
            item.SenderAccId = session.senderId;
            item.NoSeeCount = session.msgNumber;
        }

        public void Remove(string accId)
        {
            var item = Items.FirstOrDefault(t => !IsNotice(t) && t.NeAccId == accId);
            if (item != null)
            {
                Items.Remove(item);
            }
        }

        /// <summary>
        /// 云信帐号或群号 -> 名称
        /// </summary>
        public void UpdateNickName(Dictionary<string, string> names)
        {
            foreach (var item in Items)
            {
                string name;
                // Notices have a null NeAccId and are skipped. Ids missing from names keep their
                // old name.
                if (item.NeAccId != null && names.TryGetValue(item.NeAccId, out name))
                {
                    item.TypeName = name;
                }
            }
        }

        private static bool IsNotice(NeLastMsgItemViewModel item)
        {
            return item.Type == NeMsgType.System || item.Type == NeMsgType.Notice;
        }
    }
}
