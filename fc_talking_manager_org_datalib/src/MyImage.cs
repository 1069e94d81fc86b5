using System.Windows.Controls;
using NIM;

namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// An image that carries its message: the head picture, a sent or received picture, or the
    /// error tip of a failed send.
    /// </summary>
    public class MyImage : Image
    {
        /// <summary>
        /// Empty until a failed send attaches its retry handler.
        /// </summary>
        public string ClientMsgId = "";
        public string localPath;
        public string orgName;
        public NIMIMMessage nimMsg;
        public Message2DSP msgItem;
    }
}
