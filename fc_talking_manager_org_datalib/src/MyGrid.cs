using System.Collections.Generic;
using System.Windows.Controls;

namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// The list row of one message bubble.
    /// </summary>
    public class MyGrid : Grid
    {
        public Message2DSP _msgItem;
        public List<MessageItem> _listMsg;
        public long timeStamp;
    }
}
