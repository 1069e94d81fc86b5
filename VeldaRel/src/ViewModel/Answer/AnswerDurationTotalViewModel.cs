using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;
using VeldaRel.Common.Other;

namespace VeldaRel.ViewModel.Answer
{
    /// <summary>
    /// 作答时长统计
    /// </summary>
    public class AnswerDurationTotalViewModel : BindableBase
    {
        private double _aveDuration;

        /// <summary>
        /// 平均作答时长
        /// </summary>
        public double AveDuration
        {
            get { return _aveDuration; }
            // SetProperty handles change notification for AveDuration. Items notifies on its own.
            set { SetProperty(ref _aveDuration, value); }
        }

        public ObservableCollection<WatchCountStatiModel> Items { get; } = new ObservableCollection<WatchCountStatiModel>();

        /// <summary>
        /// Appends to what is already there. A null list throws.
        /// </summary>
        public void Add(IList<WatchCountStatiModel> list)
        {
            foreach (var item in list)
            {
                Items.Add(item);
            }
        }

        public void Reset()
        {
            // Clears both the average and the list before a new load.
            AveDuration = 0;
            Items.Clear();
        }
    }
}
