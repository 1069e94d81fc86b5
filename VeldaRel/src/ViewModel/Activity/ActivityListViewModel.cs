using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Enum;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 云端活动记录列表
    /// </summary>
    public class ActivityListViewModel : BasePageList
    {
        public ObservableCollection<ActivityItemViewModel> Items { get; } = new ObservableCollection<ActivityItemViewModel>();

        public void Add(IList<ActivityListItemModel> list)
        {
            // A null or empty page leaves _pageIndex unchanged, so the same page is requested next
            // time.
            if (list == null || list.Count == 0) return;
            foreach (var t in list)
            {
                // Cloud items carry no Activity.
                Items.Add(new ActivityItemViewModel { Id = t.Id, Name = t.Name, SourceType = TestActivitySourceType.Cloud });
            }
            ++_pageIndex;
        }

        public void Reset()
        {
            Items.Clear();
            _pageIndex = 0;
        }
    }
}
