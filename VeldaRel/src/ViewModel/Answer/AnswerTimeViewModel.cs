using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 作答时间统计（按日期）
    /// </summary>
    public class AnswerTimeViewModel
    {
        public ObservableCollection<ClassCourseWatchModel> Items { get; } = new ObservableCollection<ClassCourseWatchModel>();

        /// <summary>
        /// Appends to the existing items. Reset clears them. A null list throws.
        /// </summary>
        public void Add(IList<ClassCourseWatchModel> list)
        {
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
