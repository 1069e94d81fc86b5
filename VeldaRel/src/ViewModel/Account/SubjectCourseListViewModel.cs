using System.Collections.Generic;
using System.Collections.ObjectModel;
using VeldaRel.Business.Model;
using VeldaRel.ViewModel.Other;
using VeldaRel.Views.Student.MyClass;

namespace VeldaRel.ViewModel.Account
{
    /// <summary>
    /// 学生端某学科下的课程列表（分页加载）
    /// </summary>
    public class SubjectCourseListViewModel : BasePageList
    {
        /// <summary>
        /// Readonly, so bindings keep the same collection across Reset.
        /// </summary>
        private readonly ObservableCollection<SubjectCoursesInfos> _items = new ObservableCollection<SubjectCoursesInfos>();

        public ObservableCollection<SubjectCoursesInfos> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// 追加一页课程；classType 为所在班级的类型
        /// </summary>
        public void AddCourseList(IList<ClassCourseListOfStudentModel> list, ClassTypeCode classType)
        {
            // Every course in this page gets the same classType.
            foreach (var t in list)
            {
                _items.Add(new SubjectCoursesInfos
                {
                    Id = t.Id,
                    Name = t.Name,
                    Guid = t.Guid,
                    CourseContentType = t.Type,
                    CourseFileVersion = t.CourseFileVersion,
                    SourceFileUrl = t.SourceFileUrl,
                    QuestionCount = t.QuestionCount,
                    AnswerCount = t.AnswerCount,
                    IsNewCourse = t.IsNewCourse,
                    ClassType = classType
                });
            }
            // Advances one page per call, even when the list is empty. A null list throws before
            // this point.
            _pageIndex++;
        }

        /// <summary>
        /// Back to page 0, so the next load starts from the first page.
        /// </summary>
        public void Reset()
        {
            _items.Clear();
            _pageIndex = 0;
        }
    }
}
