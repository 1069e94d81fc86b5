using System;
using NIM.Session;

namespace fc_talking_manager_org_datalib
{
    /// <summary>
    /// One row of the history search results.
    /// </summary>
    public class BindingListBoxData
    {
        public NIMSessionType sType { get; set; }
        public string Id { get; set; }
        public string sessionID { get; set; }
        public string content { get; set; }
        public string userName { get; set; }
        public string timeTag { get; set; }
        public string imagePath { get; set; }
        public string ClientMsgId { get; set; }
        /// <summary>
        /// These two are public fields, not properties, so WPF data binding cannot reach them.
        /// </summary>
        public DateTime _dateTime;
        public Message2DSP msg2DSP;
    }
}
