using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;

namespace VeldaRel.ViewModel.Other
{
    /// <summary>
    /// 选择发布班级窗口中可选的班级
    /// </summary>
    public class CanPublishClassListViewModel
    {
        private readonly ObservableCollection<ClassInfosViewModel> _items = new ObservableCollection<ClassInfosViewModel>();

        public ObservableCollection<ClassInfosViewModel> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Appends without checking for duplicate ids, so call Reset before loading a fresh list.
        /// </summary>
        public void Add(IList<PublishClassListModel> list)
        {
            foreach (var t in list)
            {
                _items.Add(new ClassInfosViewModel { Id = t.Id, Name = t.Name });
            }
        }

        public void Reset()
        {
            _items.Clear();
        }
    }
}
