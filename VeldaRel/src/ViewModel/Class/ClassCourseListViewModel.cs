using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;

namespace VeldaRel.ViewModel.Class
{
    /// <summary>
    /// 班级课件列表
    /// </summary>
    public class ClassCourseListViewModel : BasePageList
    {
        public ObservableCollection<ClassCourseInfos> Items { get; } = new ObservableCollection<ClassCourseInfos>();

        public void AddCourseList(IList<ClassCourseListOfTeacherModel> list, ClassTypeCode classType)
        {
            // A null or empty page returns before _pageIndex is advanced, so the same page is
            // requested again.
            if (list == null || list.Count == 0)
            {
                return;
            }
            foreach (var t in list)
            {
                Items.Add(new ClassCourseInfos
                {
                    Id = t.Id,
                    Name = t.Name,
                    CourseContentType = t.Type,
                    ClassType = classType,
                    AllowWatch = t.IsWatch
                });
            }
            // Advances only after a non-empty page has been added.
            ++_pageIndex;
        }

        public void Reset()
        {
            Items.Clear();
            _pageIndex = 0;
        }
    }
}
