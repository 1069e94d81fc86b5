using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 系统消息/通知的分页列表；每次 AddNotice 追加一页。
    /// </summary>
    public class NeMsgNoticeListViewModel : BasePageList
    {
        public ObservableCollection<NeMsgNoticeListItemViewModel> Items { get; } = new ObservableCollection<NeMsgNoticeListItemViewModel>();

        /// <summary>
        /// The raw Status number is cast straight to AuditStatus with no range check.
        /// </summary>
        public void AddNotice(IList<NeNoticeModel> list)
        {
            foreach (var model in list)
            {
                Items.Add(new NeMsgNoticeListItemViewModel
                {
                    ClassTeaStuId = model.ClassTeaStuId,
                    Status = (AuditStatus)model.Status
                });
            }
            // The page index advances once per call, even for an empty page.
            _pageIndex++;
        }

        /// <summary>
        /// Clears the rows and returns to page 0, so the next load starts from the first page.
        /// </summary>
        public void Reset()
        {
            Items.Clear();
            _pageIndex = 0;
        }
    }
}
