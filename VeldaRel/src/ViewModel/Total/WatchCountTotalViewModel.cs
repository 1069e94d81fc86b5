using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;

namespace VeldaRel.ViewModel.Total
{
    /// <summary>
    /// 观看次数统计
    /// </summary>
    public class WatchCountTotalViewModel
    {
        public ObservableCollection<WatchCountStatiModel> Items { get; } = new ObservableCollection<WatchCountStatiModel>();

        public void Add(IList<WatchCountStatiModel> list)
        {
            // The list must not be null. Items are appended, so call Reset first to replace them.
            foreach (var item in list)
            {
                Items.Add(item);
            }
        }

        public void Reset()
        {
            Items.Clear();
        }
    }
}
