using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Bridger.Activity;
using VeldaRel.Business.Enum;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Activity
{
    /// <summary>
    /// 本地活动记录列表，按位置分段读取活动管理器
    /// </summary>
    public class LocalActivityListViewModel : BasePageList
    {
        private DradarelActivityManager _manager;

        public ObservableCollection<ActivityItemViewModel> Items { get; } = new ObservableCollection<ActivityItemViewModel>();

        /// <summary>
        /// 下一次读取的起始位置
        /// </summary>
        public int Index { get; private set; }

        public void SetActivityManager(DradarelActivityManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// 从 start 起最多读取 count 个活动，返回读到的个数；参数无效时为 null
        /// </summary>
        public int? Get(int start, int count)
        {
            // Returns null before reading anything. Items and Index are unchanged.
            if (_manager == null || start < 0 || count <= 0) return null;
            var total = _manager.ItemCount();
            var read = 0;
            // Stops at the manager's end. A start past the end reads nothing and sets Index to
            // start.
            for (var i = start; i < total && read < count; i++, read++)
            {
                var activity = _manager.Item(i);
                Items.Add(new ActivityItemViewModel { Name = activity.Name(), SourceType = TestActivitySourceType.Local, Activity = activity });
            }
            // Start 20 and count 10 with 25 activities reads 5 and sets Index to 25.
            Index = start + read;
            return read;
        }

        /// <summary>
        /// Deletes only from the manager. Items and Index are not touched, so removed entries stay
        /// listed until reloaded.
        /// </summary>
        public void Remove(IList<ActivityItemViewModel> list)
        {
            foreach (var item in list)
            {
                _manager.Remove(item.Activity);
            }
        }

        /// <summary>
        /// Keeps the manager, so reading can restart from 0 without calling SetActivityManager
        /// again.
        /// </summary>
        public void Reset()
        {
            Items.Clear();
            Index = 0;
        }
    }
}
