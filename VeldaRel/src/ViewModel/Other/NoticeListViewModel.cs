using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;
using VeldaRel.Views.Common.Notice;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 通知的分页列表（班级通知或学校通知）；每次 AddNotice 追加一页
    /// </summary>
    public class NoticeListViewModel : BasePageList
    {
        /// <summary>
        /// Minute precision; seconds are dropped from the shown date.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm";

        public ObservableCollection<NoticeInfos> Items { get; } = new ObservableCollection<NoticeInfos>();

        public void AddNotice(IList<NoticeModel> list)
        {
            // A null or empty page leaves the index unchanged, so the next request asks for the
            // same page again.
            if (list == null || list.Count == 0) return;
            foreach (var t in list)
            {
                Items.Add(new NoticeInfos { Id = t.Id, Content = t.Content, Date = t.CreateTime.ToString(DateFormat) });
            }
            // Advances only after a non-empty page has been added.
            _pageIndex++;
        }

        /// <summary>
        /// Same paging rule as the class-notice overload.
        /// </summary>
        public void AddNotice(IList<SchoolNoticeModel> list)
        {
            if (list == null || list.Count == 0) return;
            foreach (var t in list)
            {
                Items.Add(new NoticeInfos { Id = t.Id, Content = t.Content, Date = t.CreateTime.ToString(DateFormat) });
            }
            _pageIndex++;
        }

        public void Reset()
        {
            Items.Clear();
            _pageIndex = 0;
        }
    }
}
