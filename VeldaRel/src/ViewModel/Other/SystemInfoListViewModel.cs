using System.Collections.ObjectModel;
using VeldaRel.Business.Model;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 系统消息列表（“更多”窗口持有，关闭时清空）。
    /// </summary>
    public class SystemInfoListViewModel
    {
        /// <summary>
        /// Holds the models directly; no change notification per item.
        /// </summary>
        public ObservableCollection<SystemNoticeModel> Items { get; } = new ObservableCollection<SystemNoticeModel>();
    }
}
