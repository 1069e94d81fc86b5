using NIM.Session;
using VeldaRel.Business.Enum;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 最近消息列表中的一项：系统消息、通知，或一个云信会话（班级群或个人）。
    /// </summary>
    public class NeLastMsgItemViewModel : ViewModelBase
    {
        private string _typeName = string.Empty;
        private int _noSeeCount;

        /// <summary>
        /// Type, NeAccId and SessionType are fixed at creation. None of these plain properties
        /// notify, and that includes SenderAccId, which is updated later.
        /// </summary>
        public NeMsgType Type { get; set; }

        /// <summary>
        /// 会话的云信帐号或群号；系统消息和通知为空
        /// </summary>
        public string NeAccId { get; set; }

        /// <summary>
        /// 会话最后一条消息的发送者
        /// </summary>
        public string SenderAccId { get; set; }

        public NIMSessionType SessionType { get; set; }

        /// <summary>
        /// 显示的名称；会话在昵称查到之前为空串
        /// </summary>
        public string TypeName
        {
            get { return _typeName; }
            set
            {
                _typeName = value;
                OnPropertyChanged(() => TypeName);
            }
        }

        /// <summary>
        /// 未读数
        /// </summary>
        public int NoSeeCount
        {
            // Notifies because the list updates it on existing items.
            get { return _noSeeCount; }
            set
            {
                _noSeeCount = value;
                OnPropertyChanged(() => NoSeeCount);
            }
        }
    }
}
