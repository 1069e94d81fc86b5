using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;

namespace VeldaRel.ViewModel.Total
{
    /// <summary>
    /// 有效观看统计（按日期）
    /// </summary>
    public class WatchTotalViewModel
    {
        public ObservableCollection<ClassCourseWatchModel> Items { get; } = new ObservableCollection<ClassCourseWatchModel>();

        public void Add(IList<ClassCourseWatchModel> list)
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
