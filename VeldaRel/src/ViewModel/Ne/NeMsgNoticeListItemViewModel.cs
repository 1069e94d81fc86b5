using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 系统消息或通知列表中的一项；入班申请可在此同意或拒绝。
    /// </summary>
    public class NeMsgNoticeListItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Changes come only through Status, so the row's audit state redraws after approve or
        /// reject.
        /// </summary>
        private AuditStatus _status;

        /// <summary>
        /// 入班申请记录的 id，审核时提交
        /// </summary>
        public int ClassTeaStuId { get; set; }

        public AuditStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                OnPropertyChanged(() => Status);
            }
        }
    }
}
