using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Ne
{
    /// <summary>
    /// 班级群/交流群的分页列表；每次 Add 追加一页。
    /// </summary>
    public class NeClassListViewModel : BasePageList
    {
        public ObservableCollection<NeClassListItemViewModel> Items { get; } = new ObservableCollection<NeClassListItemViewModel>();

        /// <summary>
        /// 刷新时调用方不先判空，空页也算一页。
        /// </summary>
        public void Add(IList<NeClassListModel> list, bool isClass)
        {
            if (list != null)
            {
                foreach (var model in list)
                {
                    // Every item of one page gets the same isClass.
                    Items.Add(new NeClassListItemViewModel
                    {
                        ClassId = model.ClassId,
                        ClassName = model.ClassName,
                        GroupId = model.GroupId,
                        NeSign = model.NESign,
                        IsClass = isClass
                    });
                }
            }
            // Counted even for a null list, so the next request still advances.
            _pageIndex++;
        }

        public void Reset()
        {
            Items.Clear();
            // After Reset, the first Add brings the index to 1.
            _pageIndex = 0;
        }
    }
}
