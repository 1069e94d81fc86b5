/*
 * Base for paged resource lists shown in one shared collection of objects. Subclasses convert a
 * page of models in Add and open their own query dialog in SelectQuery. The query starts as a
 * SchoolCourseQuery, along with an empty date filter and a keyword.
 */
using System.Collections.ObjectModel;
using VeldaRel.Common.Other;
using VeldaRel.Views.Student.MyClass;
using PlanDesignQuery = VeldaRel.Common.Other.PlanDesignQuery;

namespace VeldaRel.ViewModel.Other
{
    public abstract class ResourceListViewModel : BasePageList
    {
        private ObservableCollection<object> _items = new ObservableCollection<object>();
        /// <summary>
        /// Subclasses replace this only after a successful query dialog; SchoolCourseListViewModel
        /// casts it back to SchoolCourseQuery.
        /// </summary>
        public PlanDesignQuery Query { get; protected set; } = new SchoolCourseQuery();
        /// <summary>
        /// 时间选择过滤
        /// </summary>
        public DateFilterInfo FilterInfo { get; set; } = new DateFilterInfo(null, null);
        public string Keyword { get; set; }

        public abstract void Add(object list);
        public abstract bool SelectQuery();

        public virtual ObservableCollection<object> Items
        {
            get { return _items; }
            set { _items = value; OnPropertyChanged(() => Items); }
        }

        public virtual void Reset()
        {
            // The null check covers a null set through the Items setter; the page index is reset
            // either way.
            Items?.Clear();
            _pageIndex = 0;
        }
    }

}
