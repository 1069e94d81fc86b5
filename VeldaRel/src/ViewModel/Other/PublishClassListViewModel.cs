using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VeldaRel.Views;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 课件要发布到的班级：FixedItems 为已发布过的班级（也在 Items 的最前面），其后为本次选择追加的班级
    /// </summary>
    public class PublishClassListViewModel
    {
        private readonly ObservableCollection<PublishClassInfosViewModel> _items = new ObservableCollection<PublishClassInfosViewModel>();
        private readonly List<PublishClassInfosViewModel> _fixedItems = new List<PublishClassInfosViewModel>();

        public ObservableCollection<PublishClassInfosViewModel> Items
        {
            get { return _items; }
        }

        public IList<PublishClassInfosViewModel> FixedItems
        {
            get { return _fixedItems; }
        }

        /// <summary>
        /// 已发布的班级，发布时间取其原发布时间
        /// </summary>
        public void SetFixedClassList(IList<PublishClassInfos> classList)
        {
            if (classList == null) return;

            foreach (var t in classList)
            {
                var item = new PublishClassInfosViewModel { Id = t.Id, Name = t.Name, PublishTime = t.CreateTime };
                _fixedItems.Add(item);
                _items.Add(item);
            }
        }

        /// <summary>
        /// 追加选择窗口选中的班级（已在列表中的不重复添加），发布时间为当前时间
        /// </summary>
        public void AddPublishClassList(IList<ClassInfosViewModel> classList)
        {
            foreach (var t in classList)
            {
                // Checks against every item, fixed ones included, so an already listed class keeps
                // its earlier PublishTime. Duplicates within classList are skipped too, because
                // each added item is seen by the next check.
                if (_items.Any(i => i.Id == t.Id)) continue;
                _items.Add(new PublishClassInfosViewModel { Id = t.Id, Name = t.Name, PublishTime = DateTime.Now });
            }
        }

        public IList<ClassPublishTime> GetClassList()
        {
            // Order follows Items: fixed classes first, then the added ones in the order they were
            // chosen.
            return _items.Select(t => new ClassPublishTime { ClassId = t.Id, PublishTime = t.PublishTime }).ToList();
        }

        /// <summary>
        /// Clears both lists, so FixedItems and the front of Items stay in step.
        /// </summary>
        public void Reset()
        {
            _items.Clear();
            _fixedItems.Clear();
        }
    }
}
