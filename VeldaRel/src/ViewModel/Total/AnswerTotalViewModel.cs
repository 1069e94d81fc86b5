using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;

namespace VeldaRel.ViewModel.Total
{
    /// <summary>
    /// 作答统计（客观题正确率或主观题得分分段）
    /// </summary>
    public class AnswerTotalViewModel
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
